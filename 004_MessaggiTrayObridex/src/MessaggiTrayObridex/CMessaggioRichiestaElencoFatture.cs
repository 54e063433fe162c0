/*
 * Requests an invoice list for a date range, filtered by the lists of committenti and prestatori,
 * both of which start empty.
 */
using System;
using System.Collections.Generic;

namespace MessaggiTrayObridex
{
    public class CMessaggioRichiestaElencoFatture : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaElencoFatture()
        {
            Action = TipoMessaggioEnum.RichiestaElencoFatture;
        }
        /// <summary>
        /// Both bounds are non-nullable DateTime values, so any bound left unset is sent as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime data_inizio { get; set; }
        public DateTime data_fine { get; set; }
        public List<string> committenti { get; set; } = new List<string>();

        public List<string> prestatori { get; set; } = new List<string>();
    }
}
