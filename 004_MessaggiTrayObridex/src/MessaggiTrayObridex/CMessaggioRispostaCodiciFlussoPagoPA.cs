/*
 * Answers a flow-code request with one CInfoFlussoPagoPA per flow plus an overall Esito. The
 * Flussi list starts empty, while Esito starts null.
 */
using System;
using System.Collections.Generic;
using SolteDex.Classi;

namespace MessaggiTrayObridex
{
    public class CMessaggioRispostaCodiciFlussoPagoPA : CMessaggioNamedPipesBase
    {
        public List<CInfoFlussoPagoPA> Flussi {  get; set; } = new List<CInfoFlussoPagoPA>();

        public CMessaggioRispostaCodiciFlussoPagoPA()
        {
            Action = TipoMessaggioEnum.RispostaCodiciFlussoPagoPA;
        }
        public CEsitoOperazione Esito { get; set; }
    }

    /// <summary>
    /// Pairs an integer flow id with its submission id and an Eliminato flag, which defaults to
    /// false.
    /// </summary>
    public class CInfoFlussoPagoPA 
    {
        public int IdFlusso {  get; set; }
        public string SubmissionId { get; set; }
        public bool Eliminato { get; set; }


    }
}
