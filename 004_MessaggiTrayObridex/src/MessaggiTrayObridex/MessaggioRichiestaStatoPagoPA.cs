/*
 * Requests PagoPA status for a list of flows. Each flow gives its condominium tax code, submission
 * id and the debt position ids to check, and both lists start empty.
 */
using System;
using System.Collections.Generic;

namespace MessaggiTrayObridex
{
    public class CMessaggioRichiestaStatoPagoPA : CMessaggioNamedPipesBase
    {
        public List<CStatoFlussoPagoPA> flussi { get; set; } = new List<CStatoFlussoPagoPA>();
        public CMessaggioRichiestaStatoPagoPA()
        {
            Action = TipoMessaggioEnum.RichiestaStatoPagoPA;
        }

    }

    public class CStatoFlussoPagoPA
    {
        public string codice_fiscale_condominio { get;set; }
        public string submission_id { get; set; }
        public List<string> lista_clientDebtPositionId { get; set; } = new List<string>();
    }
}
