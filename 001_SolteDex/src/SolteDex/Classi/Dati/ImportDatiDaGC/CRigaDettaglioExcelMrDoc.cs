/*
 * Describes one row of CSV data as a flat set of properties, each a string except the decimal
 * PercentualeProprieta. Every property carries a CAnnotationPerCsv attribute with an Ordine number
 * and a Titolo header text. The Ordine values are unique and rise in declaration order from 10 to
 * 170.
 */
using CodicePerDLL.Classi.Dati.ImportDati;

namespace SolteDex.Classi.Dati.ImportDatiDaGC
{
    /// <summary>
    /// Viene usata per creare un file csv di tipo 'ImportMrDoc' da caricare sulla piattaforma ImportMr-Doc
    /// </summary>
    public class CRigaDettaglioExcelMrDoc
    {
        /// <summary>
        /// Ordine values mostly step by ten, and columns added next to an existing one take the
        /// numbers in between, such as Civico and Piano at 51 and 52 after Indirizzo at 50.
        /// </summary>
        [CAnnotationPerCsv(Ordine = 10, Titolo = "Num")]
        public string Num { get; set; }

        [CAnnotationPerCsv(Ordine = 20, Titolo = "Foglio")]
        public string Foglio { get; set; }

        [CAnnotationPerCsv(Ordine = 30, Titolo = "Particella")]
        public string Particella { get; set; }

        [CAnnotationPerCsv(Ordine = 40, Titolo = "Sub")]
        public string Sub { get; set; }

        [CAnnotationPerCsv(Ordine = 50, Titolo = "Indirizzo")]
        public string Indirizzo { get; set; }

        [CAnnotationPerCsv(Ordine = 51, Titolo = "Civico")]
        public string Civico { get; set; }

        [CAnnotationPerCsv(Ordine = 52, Titolo = "Piano")]
        public string Piano { get; set; }

        [CAnnotationPerCsv(Ordine = 60, Titolo = "Zona cens")]
        public string ZonaCens { get; set; }

        [CAnnotationPerCsv(Ordine = 70, Titolo = "Categoria")]
        public string Categoria { get; set; }

        [CAnnotationPerCsv(Ordine = 80, Titolo = "Classe")]
        public string Classe { get; set; }

        [CAnnotationPerCsv(Ordine = 90, Titolo = "Consistenza")]
        public string Consistenza { get; set; }

        [CAnnotationPerCsv(Ordine = 100, Titolo = "Rendita")]
        public string Rendita { get; set; }

        [CAnnotationPerCsv(Ordine = 110, Titolo = "Partita")]
        public string Partita { get; set; }

        [CAnnotationPerCsv(Ordine = 120, Titolo = "Altri Dati")]
        public string AltriDati { get; set; }

        /// <summary>
        /// The personal fields follow this column at 131 to 135, before Codice fiscale at 140.
        /// </summary>
        [CAnnotationPerCsv(Ordine = 130, Titolo = "Nominativo o denominazione")]
        public string NominativoODenominazione { get; set; }

        [CAnnotationPerCsv(Ordine = 131, Titolo = "Nome")]
        public string Nome { get; set; }

        [CAnnotationPerCsv(Ordine = 132, Titolo = "Cognome")]
        public string Cognome { get; set; }

        [CAnnotationPerCsv(Ordine = 133, Titolo = "Comune nascita")]
        public string ComuneNascita { get; set; }

        [CAnnotationPerCsv(Ordine = 134, Titolo = "Provincia nascita")]
        public string ProvinciaNascita { get; set; }

        [CAnnotationPerCsv(Ordine = 135, Titolo = "Data nascita")]
        public string DataNascita { get; set; }

        [CAnnotationPerCsv(Ordine = 140, Titolo = "Codice fiscale")]
        public string CodiceFiscale { get; set; }

        [CAnnotationPerCsv(Ordine = 150, Titolo = "Titolarità")]
        public string Titolarita { get; set; }

        [CAnnotationPerCsv(Ordine = 160, Titolo = "Quota")]
        public string Quota { get; set; }

        /// <summary>
        /// The only decimal property, so unlike the others it defaults to 0 instead of null.
        /// </summary>
        [CAnnotationPerCsv(Ordine = 161, Titolo = "% Proprietà")]
        public decimal PercentualeProprieta { get; set; }

        /// <summary>
        /// Its Titolo 'Altri dati' differs from that of AltriDati, 'Altri Dati', only in letter
        /// case, so the two headers collide under a case-insensitive comparison.
        /// </summary>
        [CAnnotationPerCsv(Ordine = 170, Titolo = "Altri dati")]
        public string AltriDati2 { get; set; }

    }
}
