/*
 * Answers a PagoPA cancellation request in the same shape as the request. Each flow carries its
 * outcome, tax code and submission id, and each debt position carries an outcome of its own.
 */
using System;
using System.Collections.Generic;
using SolteDex.Classi;

namespace MessaggiTrayObridex
{
    public class CMessaggioRispostaAnnullaPagoPA : CMessaggioNamedPipesBase
    {
        public List<CResAnnullaFlussoPagoPA> flussi { get; set; } = new List<CResAnnullaFlussoPagoPA>();

        public CMessaggioRispostaAnnullaPagoPA()
        {
            Action = TipoMessaggioEnum.RispostaAnnullaPagoPA;
        }
    }

    public class CResAnnullaFlussoPagoPA
    {
        public CEsitoOperazione Esito { get; set; }
        public string codice_fiscale_condominio { get; set; }
        public string submission_id { get; set; }

        /// <summary>
        /// One entry per debt position, matched to the request's lista_clientDebtPositionId by
        /// clientDebtPositionId rather than by position in the list.
        /// </summary>
        public List<CResAnnullaDisposizionePagoPA> disposizioni { get; set; } = new List<CResAnnullaDisposizionePagoPA>();
    }

    public class CResAnnullaDisposizionePagoPA
    {
        public CEsitoOperazione Esito { get; set; }
        public string clientDebtPositionId { get; set; }
    }
}
