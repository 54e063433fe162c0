/*
 * Returns the price list as one string in ContenutoRisposta, tagged with the InvioListino action.
 */
using System;

namespace MessaggiTrayObridex
{
    public class CMessaggioRispostaListino : CMessaggioNamedPipesBase
    {
        public CMessaggioRispostaListino()
        {
            Action = TipoMessaggioEnum.InvioListino;
        }
        public string ContenutoRisposta { get;set; }

    }
}
