/*
 * Returns the invoice list as one string in DatiFatture, tagged with the InvioElencoFatture
 * action.
 */
using System;

namespace MessaggiTrayObridex
{
    public class CMessaggioRispostaElencoFatture : CMessaggioNamedPipesBase
    {
        public string DatiFatture { get; set; }
        public CMessaggioRispostaElencoFatture()
        {
            Action = TipoMessaggioEnum.InvioElencoFatture;
        }
    }
}
