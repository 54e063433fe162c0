/*
 * Describes a fixed-position record layout as a list of field rows, each with 1-based start and
 * end positions, length, description and type code. InizializzaTracciatoRecord builds the nine
 * fields of one record type, which cover positions 1 to 168 without gaps.
 */
using System.Collections.Generic;

namespace CodicePerDLL.Classi.Dati.ImportDati.TracciatiFiles
{
    /// <summary>
    /// One field of the layout. posizione_a is inclusive, so lunghezza equals posizione_a minus
    /// posizione_da plus one.
    /// </summary>
    public class CRigaTracciatoRecord
    {
        public int id { get; set; }
        public int posizione_da { get; set; }
        public int posizione_a { get; set; }
        public int lunghezza { get; set; }
        public string descrizione_campo { get; set; }
        public string tipo_di_dato { get; set; }
        public string valori { get; set; }
        public string note { get; set; }

        public CRigaTracciatoRecord(int pId, int pPosizioneDa, int pPosizioneA, int pLunghezza, string pDescrizioneCampo, string pTipoDiDato
            , string pValori, string pNote)
        {
            this.id = pId;
            this.posizione_da = pPosizioneDa;
            this.posizione_a = pPosizioneA;
            this.lunghezza = pLunghezza;
            this.descrizione_campo = pDescrizioneCampo;
            this.tipo_di_dato = pTipoDiDato;
            this.valori = pValori;
            this.note = pNote;
        }
    }
    public static class CHelpTracciatiPosizionali
    {
        /// <summary>
        /// Builds a new list on each call, so a caller may change it without affecting others.
        /// </summary>
        public static List<CRigaTracciatoRecord> InizializzaTracciatoRecord()
        {
            var righeTracciato = new List<CRigaTracciatoRecord>();
            righeTracciato.Clear();
            // Each field starts one past the previous field's end: field 2 ends at 15 and field 3
            // runs from 16 to 20 for 5 characters. When adding a field, keep this chain and the
            // length in step.
            righeTracciato.Add(new CRigaTracciatoRecord(1, 1, 1, 1, "Tipo Record", "AN", "", ""));
            righeTracciato.Add(new CRigaTracciatoRecord(2, 2, 15, 14, "Filler", "AN", "", ""));
            righeTracciato.Add(new CRigaTracciatoRecord(3, 16, 20, 5, "Codice identificativo della fornitura", "AN", "", ""));
            righeTracciato.Add(new CRigaTracciatoRecord(4, 21, 22, 2, "Tipo fornitore", "NU", "", ""));
            righeTracciato.Add(new CRigaTracciatoRecord(5, 23, 38, 16, "Codice fiscale fornitore", "AN", "", ""));
            // Positions 39-54 are 16 characters, matching the length; the next field starts at
            // 55.
            righeTracciato.Add(new CRigaTracciatoRecord(6, 39, 54, 16, "Codice fiscale soggetto obbligato", "CF", "", ""));
            righeTracciato.Add(new CRigaTracciatoRecord(7, 55, 151, 97, "Filler", "AN", "", ""));
            righeTracciato.Add(new CRigaTracciatoRecord(8, 152, 167, 16, "Codice fiscale dell'intermediario che effettua la trasmissione", "CF", "", ""));
            righeTracciato.Add(new CRigaTracciatoRecord(9, 168, 168, 1, "Impegno a trasmettere in via telematica la fornitura", "NU", "", ""));
            return righeTracciato;
        }

    }

}
