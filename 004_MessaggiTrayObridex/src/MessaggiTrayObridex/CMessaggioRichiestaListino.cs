/*
 * Defines the request for the price list, tagged with RichiestaListino and carrying no fields.
 */
using System;

namespace MessaggiTrayObridex
{
    public class CMessaggioRichiestaListino : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaListino()
        {
            Action = TipoMessaggioEnum.RichiestaListino;
        }

    }
}
