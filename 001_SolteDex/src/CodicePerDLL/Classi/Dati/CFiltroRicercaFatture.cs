/*
 * Carries the optional criteria of an invoice search as settable properties. Every one is nullable
 * and starts as null, and nothing here checks or combines them.
 */
using CodicePerDLL.Classi.Dati;
using SolteDex.Classi;
using System;
using System.Data.SQLite;

namespace CodicePerDLL.Classi.Dati
{
    public class CFiltroRicercaFatture
    {
        public string? IdProfilo { get; set; }
        public DateTime? DataDa { get; set; }
        public DateTime? DataA { get; set; }
        public string? NumeroFattura { get; set; }
        public string? CedentePrestatore { get; set; }
        public string? CessionarioCommittente { get; set; }
        public string? EmesseRicevute { get; set; }
        public string? TipoDataFiltro { get; set; }
    }
}
