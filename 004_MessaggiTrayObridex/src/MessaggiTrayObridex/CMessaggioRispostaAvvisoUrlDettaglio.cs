/*
 * Returns the detail URL for a notice in url, tagged with the InvioAvvisiDettaglio action.
 */
using System;

namespace MessaggiTrayObridex
{
    public class CMessaggioRispostaAvvisoUrlDettaglio : CMessaggioNamedPipesBase
    {
        public string url { get; set; }

        public CMessaggioRispostaAvvisoUrlDettaglio()
        {
            Action = TipoMessaggioEnum.InvioAvvisiDettaglio;
        }
    }
}
