/*
 * Requests cancellation of PagoPA flows: the message holds a list of flows, and each flow names
 * its condominium tax code, submission id, flow id and the debt position ids involved.
 */
using System;
using System.Collections.Generic;

namespace MessaggiTrayObridex
{
    public class CMessaggioRichiestaAnnullaPagoPA : CMessaggioNamedPipesBase
    {
        public List<CAnnullaFlussoPagoPA> flussi { get;set; } = new List<CAnnullaFlussoPagoPA>();
        public CMessaggioRichiestaAnnullaPagoPA()
        {
            Action = TipoMessaggioEnum.RichiestaAnnullaPagoPA;
        }

    }

    public class CAnnullaFlussoPagoPA
    {
        public string codice_fiscale_condominio { get; set; }
        public string submission_id { get; set; }
        public int IdFlusso { get; set; }
        /// <summary>
        /// Starts as an empty list, like the outer flussi list, so callers can add items without
        /// creating it first.
        /// </summary>
        public List<string> lista_clientDebtPositionId { get; set; } = new List<string>();
    }
}
