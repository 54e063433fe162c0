/*
 * Answers a request to send a PagoPA flow with an outcome, the submission id and the integer flow
 * id. Esito starts null.
 */
using System;
using SolteDex.Classi;

namespace MessaggiTrayObridex
{
    public class CMessaggioRispostaInvioFlussoPA : CMessaggioNamedPipesBase
    {
        public CMessaggioRispostaInvioFlussoPA()
        {
            Action = TipoMessaggioEnum.RispostaInvioFlussoPA;
        }
        public CEsitoOperazione Esito { get; set; }
        public string SubmissionID { get; set; }
        public int IdFlusso { get; set; }
    }
}
