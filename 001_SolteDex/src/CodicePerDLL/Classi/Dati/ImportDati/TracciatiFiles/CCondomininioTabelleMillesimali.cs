/*
 * Holds a building's millesimal tables for CSV export, with the CAnnotationPerCsv attributes
 * choosing which properties become columns and in what order. Each table in TabelleMillesimali
 * carries its own annotated name and code plus a list of detail rows.
 */
using CodicePerDLL.Classi.Dati.ImportDati.TracciatiFiles.CsvPerObridex;
using SolteDex.Classi;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CodicePerDLL.Classi.Dati.ImportDati.TracciatiFiles
{
    public class CCondomininioTabelleMillesimali
    {
        public List<CTabellaMillesimale> TabelleMillesimali { get; set; }  = new List<CTabellaMillesimale>();

        [CAnnotationPerCsv(Ordine = 10, Titolo = "Id_Bilancio")]
        public string id_bilancio { get; set; }
        [CAnnotationPerCsv(Ordine = 20, Titolo = "Id_Condominio")]
        public string CodCond { get; set; }
        [CAnnotationPerCsv(Ordine = 30, Titolo = "NomeBreveEsercizio")]
        public string NomeEsercizio { get; set; }
        /// <summary>
        /// Ordine 3 sorts CodEdificio before the properties above it, so it becomes the first
        /// column. TabelleMillesimali and IdCondominio carry no attribute and are never exported.
        /// </summary>
        [CAnnotationPerCsv(Ordine = 3, Titolo = "Cod_Edificio")]
        public string CodEdificio { get; set; }
        public object IdCondominio { get; set; }
    }
    public class CTabellaMillesimale
    {
        public string id { get; set; }
        [CAnnotationPerCsv(Ordine = 1, Titolo = "Nome_TabX")]
        public string NomeTab { get; set; }
        [CAnnotationPerCsv(Ordine = 2, Titolo = "Cod_TabX")]
        public string CodTab { get; set; }
        public string CodiceInterno { get; set; }
        public int Progressivo { get; set; }
        public List<CMillesimiDettaglio> Dettagli { get; set; } = new List<CMillesimiDettaglio>();
    }
}
