/*
 * Answers a status update request with an overall Esito and a list of changed debt positions. The
 * list starts empty and Esito starts null.
 */
using System;
using System.Collections.Generic;
using SolteDex.Classi;

namespace MessaggiTrayObridex
{
    public class CMessaggioRispostaStatoPagoPAUpdate : CMessaggioNamedPipesBase
    {
        public CMessaggioRispostaStatoPagoPAUpdate()
        {
            Action = TipoMessaggioEnum.RispostaStatoPagoPAUpdate;
        }

        public CEsitoOperazione Esito { get; set; }
        public List<CRispostaInfoDisposizionePagoPA> stati_aggiornati { get; set; } = new List<CRispostaInfoDisposizionePagoPA>();
    }
}
