/*
 * Answers a PagoPA PDF download request per flow and per debt position. Each flow carries an
 * outcome, tax code and submission id, and each debt position carries its own outcome and the path
 * of its PDF.
 */
using System;
using System.Collections.Generic;
using SolteDex.Classi;

namespace MessaggiTrayObridex
{
    public class CMessaggioRispostaDownloadPdfPagoPA : CMessaggioNamedPipesBase
    {
        public List<CRispostaPdfDisposizioniPagoPA> flussi { get; set; } = new List<CRispostaPdfDisposizioniPagoPA>();

        public CMessaggioRispostaDownloadPdfPagoPA()
        {
            Action = TipoMessaggioEnum.RispostaPdfStatoPagoPA;
        }
    }

    public class CRispostaPdfDisposizioniPagoPA
    {
        public CEsitoOperazione Esito { get; set; }
        public string codice_fiscale_condominio { get; set; }
        public string submission_id { get; set; }
        public List<CRispostaPdfDisposizionePagoPA> disposizioni { get; set; } = new List<CRispostaPdfDisposizionePagoPA>();
    }

    /// <summary>
    /// The outcome property here is the lowercase esito, unlike Esito on the flow-level type, so
    /// code that reads it by name must use this spelling.
    /// </summary>
    public class CRispostaPdfDisposizionePagoPA
    {
        public string clientDebtPositionId { get; set; }
        public CEsitoOperazione esito { get; set; }
        /// <summary>
        /// Filled per debt position, so one failed PDF can be reported through esito without
        /// failing the whole flow.
        /// </summary>
        public string path_pdf { get; set; }
    }
}
