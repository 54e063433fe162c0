/*
 * Requests PagoPA PDFs grouped by flow: each flow names its tax code, submission id and target
 * folder, and each debt position names its PDF file. A simula_errore flag, false by default, is
 * carried alongside.
 */
using System;
using System.Collections.Generic;

namespace MessaggiTrayObridex
{
    public class CMessaggioRichiestaDownloadPdfPagoPA : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaDownloadPdfPagoPA()
        {
            Action = TipoMessaggioEnum.RichiestaPdfStatoPagoPA;
        }

        public List<CDisposizioniPdfPagoPA> flussi { get; set; } = new List<CDisposizioniPdfPagoPA>();
        public bool simula_errore { get; set; }

    }

    /// <summary>
    /// Mirrors CRispostaPdfDisposizioniPagoPA in the response, which matches these entries back by
    /// codice_fiscale_condominio and submission_id.
    /// </summary>
    public class CDisposizioniPdfPagoPA
    {
        public string codice_fiscale_condominio { get; set; }
        public string submission_id { get; set; }
        public List<CDownloadDisposizionePagoPA> disposizioni { get; set; } = new List<CDownloadDisposizionePagoPA>();
        public string nome_cartella_pdf { get; set; }

    }

    /// <summary>
    /// Pairs one debt position with the file name its PDF should get.
    /// </summary>
    public class CDownloadDisposizionePagoPA
    {
        public string clientDebtPositionId { get; set; }
        public string nome_file_pdf { get; set; }

    }

}
