/*
 * Requests a download of invoices whose ids are listed in ListaIdFatture, naming the zip file in
 * NomeFileZip and choosing the p7m handling with DecodificaP7m.
 */
using System;
using System.Collections.Generic;

namespace MessaggiTrayObridex
{
    public class CMessaggioRichiestaDownloadFatture : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaDownloadFatture()
        {
            Action = TipoMessaggioEnum.RichiestaDownloadFatture;
        }
        /// <summary>
        /// A plain bool with no initializer, so it is false unless the caller sets it.
        /// </summary>
        public bool DecodificaP7m { get;set; }
        public string NomeFileZip { get; set; }
        public List<string> ListaIdFatture { get; set; } = new List<string>();

    }
}
