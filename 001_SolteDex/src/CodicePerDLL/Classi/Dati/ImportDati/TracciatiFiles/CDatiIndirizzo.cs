/*
 * Holds an address in parts and joins them for display.
 */
using System.Data.SQLite;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CodicePerDLL.Classi.Dati.ImportDati.TracciatiFiles
{
    public class CDatiIndirizzo
    {
        public string comune { get; set; }
        public string? codice_catastale_comune { get; set; }
        public string? provincia { get; set; }
        public string? sigla_provincia { get; set; }
        public string indirizzo { get; set; }
        public string? civico { get; set; }
        public string? piano { get; set; }
        public string GetIndirizzoCompleto()
        {
            // Parts are joined by single spaces, with the province code in parentheses, and null
            // parts print empty. So "Via A", "1", no piano, "B", "CC" gives "Via A 1  B (CC)".
            return this.indirizzo + " " + this.civico + " " + this.piano + " " + this.comune + " (" + this.sigla_provincia +")";
        }
    }
}
