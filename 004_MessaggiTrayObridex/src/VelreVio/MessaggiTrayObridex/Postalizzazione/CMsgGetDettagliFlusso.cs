/*
 * Requests the details of one postal flow identified by IdInvio, with the licence carried through
 * CMsgRicBase.
 */
using MessaggiTrayObridex;
using System;

namespace VelreVio.MessaggiTrayObridex.Postalizzazione
{
    public class CMsgGetDettagliFlusso : CMsgRicBase
    {
        public CMsgGetDettagliFlusso()
        {
            Action = TipoMessaggioEnum.RichiestaDettagliFlussoPostalizzazione;
        }

        public string IdInvio { get; set; }
    }
}
