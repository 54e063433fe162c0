/*
 * Returns service information as one string in DatiServizi, tagged with the InvioInfoServizi
 * action.
 */
using System;

namespace MessaggiTrayObridex
{
    public class CMessaggioRispostaInfoServizi : CMessaggioNamedPipesBase
    {
        public string DatiServizi { get;set; }

        public CMessaggioRispostaInfoServizi()
        {
            Action = TipoMessaggioEnum.InvioInfoServizi;
        }

    }
}
