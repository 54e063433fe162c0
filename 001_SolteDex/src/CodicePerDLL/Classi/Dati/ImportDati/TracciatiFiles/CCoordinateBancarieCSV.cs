/*
 * Holds one set of bank coordinates; Iban and the optional strings start as empty strings rather
 * than null, and Predefinito starts false.
 */
using System.Data.SQLite;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CodicePerDLL.Classi.Dati.ImportDati.TracciatiFiles
{
    public class CCoordinateBancarieCSV
    {
        public string Iban { get; set; } = "";
        public string? Sia { get; set; } = "";
        public string? Cuc { get; set; } = "";
        public bool Predefinito { get; set; }
        public string? Swift { get; set; } = "";


    }
}
