/*
 * Defines the request for the client list, tagged with RichiestaGetClientiCaronte and carrying no
 * fields.
 */
using System;

namespace MessaggiTrayObridex
{
    public class CMessaggioRichiestaGetClientiCaronte :  CMessaggioNamedPipesBase
    {

        public CMessaggioRichiestaGetClientiCaronte()
        {
            Action = TipoMessaggioEnum.RichiestaGetClientiCaronte;
        }
    }
}
