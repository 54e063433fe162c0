/*
 * Returns the notice list as one string in ContenutoRisposta, tagged with the InvioAvvisiElencoSw
 * action.
 */
using System;

namespace MessaggiTrayObridex
{
    public class CMessaggioRispostaElencoSw : CMessaggioNamedPipesBase
    {
        public string ContenutoRisposta { get; set; }

        public CMessaggioRispostaElencoSw()
        {
            Action = TipoMessaggioEnum.InvioAvvisiElencoSw;
        }

    }
}
