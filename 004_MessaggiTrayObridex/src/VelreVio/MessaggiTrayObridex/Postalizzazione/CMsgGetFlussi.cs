/*
 * Requests postal flow states for a condominium tax code over a Dal to Al range, with optional
 * StatoInvio and TipoCanale filters.
 */
using System;

namespace VelreVio.MessaggiTrayObridex.Postalizzazione
{
    public class CMsgGetFlussi : CMsgRicBase
    {
        public string CodiceFiscaleCondominio { get; set; } = "";
        public CMsgGetFlussi()
        {
            // global:: makes the name resolve to the top-level MessaggiTrayObridex namespace
            // instead of the enclosing VelreVio.MessaggiTrayObridex namespace.
            Action = global::MessaggiTrayObridex.TipoMessaggioEnum.RichiestaStatoFlussiPostalizzazione;
        }
        public DateTime Dal { get; set; }
        public DateTime Al { get; set; }

        /// <summary>
        /// Nullable ints, so an unset value is sent as null, which is distinct from 0.
        /// </summary>
        public int? StatoInvio { get; set; }

        public int? TipoCanale { get; set; }
    }
}
