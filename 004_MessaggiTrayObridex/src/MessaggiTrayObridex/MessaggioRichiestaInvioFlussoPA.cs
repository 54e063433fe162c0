/*
 * Requests sending a PagoPA flow for one condominium: a header with id, description, date and
 * time, plus a list of debt positions to create. Two flags default to false.
 */
using System;
using System.Collections.Generic;

namespace MessaggiTrayObridex
{
    public class CMessaggioRichiestaInvioFlussoPA : CMessaggioNamedPipesBase
    {
		public CMessaggioRichiestaInvioFlussoPA()
		{
			Action = TipoMessaggioEnum.RichiestaInvioFlussoPA;
		}
		public string codice_fiscale_condominio { get; set; }
		public string identificativo { get; set; }
		public string descrizione { get; set; }
		/// <summary>
		/// The date sits in data and the time in ora as a separate string, so they are set apart.
		/// </summary>
		public DateTime data { get; set; }
		public string ora { get; set; }
		/// <summary>
		/// Unlike most lists in these messages, disposizioni has no initializer and starts null, so
		/// a caller must assign it before adding positions.
		/// </summary>
		public List<CDisposizionePagoPA> disposizioni { get; set; }
        public bool simula_errore { get; set; }
        public bool doppia_conferma { get; set; } = false;
    }

    /// <summary>
    /// Describes one debt position with its amount, due date, debtor and IBAN.
    /// </summary>
    public class CDisposizionePagoPA
    {
        public string clientDebtPositionId { get; set; }
        /// <summary>
        /// amount is a decimal, so currency values keep exact cents, for example 12.30 stays 12.30.
        /// </summary>
        public decimal amount { get; set; }
        public DateTime dueDate { get; set; }
        public string description { get; set; }
        public string taxCodeOrVATNumber { get; set; }
        public string name { get; set; }
        public string address { get; set; }
        public bool isLegalEntity { get; set; }
        public bool switchToExpired { get; set; }
        public string category { get; set; }
        public int entityId { get; set; }
        public string iban { get; set; }
        public string codice_pdf { get; set; }

    }
}
