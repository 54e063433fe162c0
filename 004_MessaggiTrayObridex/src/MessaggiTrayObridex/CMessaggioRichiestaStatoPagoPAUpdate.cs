/*
 * Asks for PagoPA state updates and sends data_ultima_richiesta, which is DateTime.MinValue when
 * left unset.
 */
using System;

namespace MessaggiTrayObridex
{
    public class CMessaggioRichiestaStatoPagoPAUpdate : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaStatoPagoPAUpdate()
        {
            Action = TipoMessaggioEnum.RichiestaStatoPagoPAUpdate;
        }

        public DateTime data_ultima_richiesta { get;set; }
    }
}
