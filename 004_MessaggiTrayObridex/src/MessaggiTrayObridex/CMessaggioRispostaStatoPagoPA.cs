/*
 * Answers a PagoPA status request per flow and per debt position, following the shape of
 * CStatoFlussoPagoPA in the request. Each debt position carries its own outcome, state, payment
 * data and transfer data.
 */
using System;
using System.Collections.Generic;
using SolteDex.Classi;

namespace MessaggiTrayObridex
{
    public class CMessaggioRispostaStatoPagoPA : CMessaggioNamedPipesBase
    {
        public List<CResInfoFlussoPagoPA> flussi { get; set; } = new List<CResInfoFlussoPagoPA>();
        public CMessaggioRispostaStatoPagoPA()
        {
            Action = TipoMessaggioEnum.RispostaStatoPagoPA;
        }
    }

    public class CResInfoFlussoPagoPA
    {
        public CEsitoOperazione Esito { get; set; }
        public string codice_fiscale_condominio { get; set; }
        public string submission_id { get; set; }
        public List<CRispostaInfoDisposizionePagoPA> disposizioni { get; set; } = new List<CRispostaInfoDisposizionePagoPA>();
    }

    /// <summary>
    /// The same type also fills stati_aggiornati in the status update response, so any change here
    /// affects both messages.
    /// </summary>
    public class CRispostaInfoDisposizionePagoPA
    {
        public CEsitoOperazione Esito { get; set; }
        public string clientDebtPositionId { get; set; }
        public string codice_posizione_debitoria { get; set; }
        /// <summary>
        /// Values of this enum are what CUtilityPagoPA.DescrizioneStatoToEnum returns, so a
        /// description it does not match arrives as Non_Definito.
        /// </summary>
        public eFlussoTelematicoStatoDisposizionePagoPA stato { get; set; }
        /// <summary>
        /// Both dates are non-nullable, so a position that is not yet paid or transferred carries
        /// DateTime.MinValue in them.
        /// </summary>
        public DateTime data_pagamento { get; set; }
        public string ricevuta_pagamento { get; set; }
        public DateTime data_riversamento { get; set; }
        public string codice_riversamento { get; set; }
    }
}
