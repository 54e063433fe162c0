/*
 * Asks to confirm a single PagoPA flow identified by the integer idFlusso, which stays 0 until
 * set.
 */
using System;

namespace MessaggiTrayObridex
{
    public class CMessaggioRichiestaConfermaFlussoPagoPA : CMessaggioNamedPipesBase
    {

        public CMessaggioRichiestaConfermaFlussoPagoPA()
        {
            Action = TipoMessaggioEnum.RichiestaConfermaFlussoPagoPA;
        }

        public int idFlusso { get; set; }
    }
}
