/*
 * Defines the request for workstation information, tagged with the RichiestaInfoPostazioni action
 * and carrying no data of its own.
 */
using System;

namespace MessaggiTrayObridex
{
    public class CMessaggioInfoPostazioni : CMessaggioNamedPipesBase
    {
        public CMessaggioInfoPostazioni()
        {
            Action = TipoMessaggioEnum.RichiestaInfoPostazioni;

        }
    }
}
