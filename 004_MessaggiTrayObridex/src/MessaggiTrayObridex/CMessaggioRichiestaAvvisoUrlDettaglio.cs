/*
 * Asks for the detail of one notice identified by IdWeb, tagged with the RichiestaAvvisiDettaglio
 * action.
 */
using System;

namespace MessaggiTrayObridex
{
    public class CMessaggioRichiestaAvvisoUrlDettaglio : CMessaggioNamedPipesBase
    {
        public string IdWeb { get; set; }

        public CMessaggioRichiestaAvvisoUrlDettaglio()
        {
            Action = TipoMessaggioEnum.RichiestaAvvisiDettaglio;
        }

    }
}
