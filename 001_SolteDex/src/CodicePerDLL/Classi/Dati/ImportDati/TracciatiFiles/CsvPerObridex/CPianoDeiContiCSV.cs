/*
 * Describes one row of the chart-of-accounts CSV, piano_dei_conti.csv, as a flat set of settable
 * properties. Each column carries CAnnotationPerCsv, with Titolo equal to the property name and
 * Ordine rising in steps of 10 from 10 to 130 in declaration order.
 */
namespace CodicePerDLL.Classi.Dati.ImportDati.TracciatiFiles.CsvPerObridex
{
    //TRACCIATO PIANO DEI CONTI (piano_dei_conti.csv)
    public class CPianoDeiContiCSV
    {
        /// <summary>
        /// Le intestazioni del tracciato Obridex non sono note: Titolo è il nome del campo, Ordine segue
        /// l'ordine dei campi.
        /// </summary>
        [CAnnotationPerCsv(Ordine = 10, Titolo = "id_bilancio")] public string id_bilancio { get; set; }
        /// <summary>
        /// The gaps of 10 between Ordine values let a column be placed between two others, for
        /// example at 25, without renumbering the rest.
        /// </summary>
        [CAnnotationPerCsv(Ordine = 20, Titolo = "CodCond")] public string CodCond { get; set; }
        [CAnnotationPerCsv(Ordine = 30, Titolo = "NomeBreveEsercizio")] public string NomeBreveEsercizio { get; set; }
        [CAnnotationPerCsv(Ordine = 40, Titolo = "Tipo")] public string Tipo { get; set; }     //"GEN"
        [CAnnotationPerCsv(Ordine = 50, Titolo = "id_capitolo")] public string id_capitolo { get; set; }
        [CAnnotationPerCsv(Ordine = 60, Titolo = "NomeCapitolo")] public string NomeCapitolo { get; set; }
        [CAnnotationPerCsv(Ordine = 70, Titolo = "id_tabella")] public string id_tabella { get; set; }
        [CAnnotationPerCsv(Ordine = 80, Titolo = "CodiceTabella")] public string CodiceTabella { get; set; }
        [CAnnotationPerCsv(Ordine = 90, Titolo = "id_sottocapitolo")] public string id_sottocapitolo { get; set; }
        [CAnnotationPerCsv(Ordine = 100, Titolo = "NomeSottocapitolo")] public string NomeSottocapitolo { get; set; }
        /// <summary>
        /// ImportoPrev is kept as text, so any number format in the file passes through unchanged.
        /// </summary>
        [CAnnotationPerCsv(Ordine = 110, Titolo = "ImportoPrev")] public string ImportoPrev { get; set; }
        /// <summary>
        /// Codice and CodiceSottocapitolo are the only int columns; they default to 0 when never
        /// set.
        /// </summary>
        [CAnnotationPerCsv(Ordine = 120, Titolo = "Codice")] public int Codice { get; set; }
        [CAnnotationPerCsv(Ordine = 130, Titolo = "CodiceSottocapitolo")] public int CodiceSottocapitolo { get; set; }
    }
}
