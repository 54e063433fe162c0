/*
 * Requests service information. Both the servizi and condomini flags start true, so a caller must
 * set one to false explicitly to change it.
 */
using System;

namespace MessaggiTrayObridex
{
    public class CMessaggioRichiestaInfoServizi : CMessaggioNamedPipesBase
    {
        public bool servizi { get; set; } = true;
        public bool condomini { get; set; } = true;

        public CMessaggioRichiestaInfoServizi()
        {
            Action = TipoMessaggioEnum.RichiestaInfoServizi;
        }

    }
}
