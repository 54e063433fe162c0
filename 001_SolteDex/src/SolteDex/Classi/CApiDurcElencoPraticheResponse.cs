/*
 * Plain data holder for a DURC request summary, carrying counts, flags, a file link and the
 * request origin.
 */
using System;

namespace SolteDex.Classi
{
    public class CApiDurcElencoPraticheResponse
    {
        public String cf { get; set; }
        public int numero_richieste { get; set; }
        /// <summary>
        /// Kept as text, so no date parsing or format check happens here.
        /// </summary>
        public String data_richiesta_piu_vecchia { get; set; }
        public bool durc_disponibile { get; set; }

        public string linkFileDurc { get; set; }
        public bool erroriNelDownloadPdf { get; set; }

        public OrigineRichiestaDurcEnum origine { get; set; }

    }
}
