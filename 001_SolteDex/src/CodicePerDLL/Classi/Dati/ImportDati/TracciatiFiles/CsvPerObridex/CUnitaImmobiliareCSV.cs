/*
 * Carries one row of the real-estate-unit CSV, ui.csv. Annotated string columns run from Ordine 10
 * to 340 in steps of 10: identifiers, building and stair location, cadastral data, the holder's
 * role and percentages, and the holder's personal data. Unannotated properties after them are
 * working values with typed ids, decimal amounts and flags. Two keys are computed for matching:
 * ChiaveCalcolataBrainware for the millesimal tables and GetChiave for the cadastral check.
 */
using System;

namespace CodicePerDLL.Classi.Dati.ImportDati.TracciatiFiles.CsvPerObridex
{
    //TRACCIATO UNITA' IMMOBILIARI (ui.csv)
    public class CUnitaImmobiliareCSV
    {
        /// <summary>
        /// Le intestazioni del tracciato Obridex non sono note: Titolo è il nome del campo, Ordine segue
        /// l'ordine dei campi. I campi senza CAnnotationPerCsv sono di lavoro e non vanno nel CSV.
        /// </summary>
        [CAnnotationPerCsv(Ordine = 10, Titolo = "Id")] public string Id { get; set; }
        /// <summary>
        /// The same condominium id also has an untyped working copy, IdCondominio; this class never
        /// copies values between the two.
        /// </summary>
        [CAnnotationPerCsv(Ordine = 20, Titolo = "id_condominio")] public string id_condominio { get; set; }
        [CAnnotationPerCsv(Ordine = 30, Titolo = "cod_edificio")] public string cod_edificio { get; set; }
        [CAnnotationPerCsv(Ordine = 40, Titolo = "nome_edificio")] public string nome_edificio { get; set; }
        [CAnnotationPerCsv(Ordine = 50, Titolo = "cod_scala")] public string cod_scala { get; set; }
        [CAnnotationPerCsv(Ordine = 60, Titolo = "nome_scala")] public string nome_scala { get; set; }
        [CAnnotationPerCsv(Ordine = 70, Titolo = "piano")] public string piano { get; set; }
        [CAnnotationPerCsv(Ordine = 80, Titolo = "interno")] public string interno { get; set; }
        [CAnnotationPerCsv(Ordine = 90, Titolo = "Progressivo")] public string Progressivo { get; set; }
        [CAnnotationPerCsv(Ordine = 100, Titolo = "codice_unita")] public string codice_unita { get; set; }
        [CAnnotationPerCsv(Ordine = 110, Titolo = "tipo_cat")] public string tipo_cat { get; set; }     //"F" fabbricati, "T" terreni
        [CAnnotationPerCsv(Ordine = 120, Titolo = "tipo_ui")] public string tipo_ui { get; set; }
        [CAnnotationPerCsv(Ordine = 130, Titolo = "tipo_abit")] public string tipo_abit { get; set; }     //"A"/"B"
        /// <summary>
        /// Millesimi stay as text, like every annotated column; the decimal working values are
        /// separate properties.
        /// </summary>
        [CAnnotationPerCsv(Ordine = 140, Titolo = "mill_pr")] public string mill_pr { get; set; }
        /// <summary>
        /// sezione is also part of GetChiave, where it takes the place of the comune.
        /// </summary>
        [CAnnotationPerCsv(Ordine = 150, Titolo = "sezione")] public string sezione { get; set; }
        [CAnnotationPerCsv(Ordine = 160, Titolo = "foglio")] public string foglio { get; set; }
        [CAnnotationPerCsv(Ordine = 170, Titolo = "particella")] public string particella { get; set; }
        [CAnnotationPerCsv(Ordine = 180, Titolo = "est_particella")] public string est_particella { get; set; }
        [CAnnotationPerCsv(Ordine = 190, Titolo = "sub")] public string sub { get; set; }
        [CAnnotationPerCsv(Ordine = 200, Titolo = "categoria")] public string categoria { get; set; }
        [CAnnotationPerCsv(Ordine = 210, Titolo = "classe")] public string classe { get; set; }
        [CAnnotationPerCsv(Ordine = 220, Titolo = "consistenza")] public string consistenza { get; set; }
        [CAnnotationPerCsv(Ordine = 230, Titolo = "rendita")] public string rendita { get; set; }
        [CAnnotationPerCsv(Ordine = 240, Titolo = "partita_catastale")] public string partita_catastale { get; set; }
        [CAnnotationPerCsv(Ordine = 250, Titolo = "ruolo")] public string ruolo { get; set; }     //PR, IN, USU, NP
        /// <summary>
        /// These three percentages are strings; percentuale_proprieta below is a separate decimal
        /// that this class never fills from them.
        /// </summary>
        [CAnnotationPerCsv(Ordine = 260, Titolo = "percent_reg")] public string percent_reg { get; set; }
        [CAnnotationPerCsv(Ordine = 270, Titolo = "percent_det")] public string percent_det { get; set; }
        [CAnnotationPerCsv(Ordine = 280, Titolo = "percent_bil")] public string percent_bil { get; set; }
        [CAnnotationPerCsv(Ordine = 290, Titolo = "id_nominativo")] public string id_nominativo { get; set; }
        [CAnnotationPerCsv(Ordine = 300, Titolo = "cognome")] public string cognome { get; set; }
        [CAnnotationPerCsv(Ordine = 310, Titolo = "nome")] public string nome { get; set; }
        [CAnnotationPerCsv(Ordine = 320, Titolo = "ragione_sociale")] public string ragione_sociale { get; set; }
        /// <summary>
        /// codice_fiscale is the first part of GetChiave.
        /// </summary>
        [CAnnotationPerCsv(Ordine = 330, Titolo = "codice_fiscale")] public string codice_fiscale { get; set; }
        [CAnnotationPerCsv(Ordine = 340, Titolo = "partita_iva")] public string partita_iva { get; set; }

        /// <summary>
        /// These two ids are typed as object, so they can hold whatever key type the caller uses.
        /// </summary>
        public object IdCondominio { get; set; }
        public object IdUnitaImmobiliare { get; set; }
        /// <summary>
        /// Both decimals default to 0 until a caller sets them.
        /// </summary>
        public decimal percentuale_proprieta { get; set; }
        public decimal importo_spesa { get; set; }
        /// <summary>
        /// The three flags start false; nothing in this class sets them.
        /// </summary>
        public bool CodiceFiscalePresente { get; set; }
        public bool AggiuntaDaElaborazione { get; set; }
        public bool CompletatoDaCatastoAdE { get; set; }

        /// <summary>
        /// Il codice dell'unità come lo riportano le tabelle millesimali Brainware
        /// </summary>
        public string ChiaveCalcolataBrainware
        {
            // A null codice_unita becomes "", so the key is never null, but a null code and an
            // empty code give the same key.
            get { return codice_unita ?? ""; }
        }

        /// <summary>
        /// Chiave dell'unità per la verifica al catasto, come CRigaTabellaCatasto.GetChiave():
        /// codice fiscale, sezione (al posto del comune, che l'unità non ha), foglio, particella e sub uniti da '|'.
        /// </summary>
        public string GetChiave()
        {
            // Nulls concatenate as empty text. For example codice_fiscale "CF1", sezione null,
            // foglio "12", particella "345" and sub "6" give "CF1||12|345|6".
            return this.codice_fiscale + "|" + this.sezione + "|" + this.foglio + "|" + this.particella + "|" + this.sub;
        }
    }
}
