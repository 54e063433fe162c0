using Common.Tracciati.Record;

namespace Fiscali.Anno2026
{
    /// <summary>
    /// Classe base per i campi non posizionali dell'identificativo del campo nei range numerici
    /// <pre>| Nome campo | Descrizione | Tipo | Dimensione | Codifica | Cardinalità | Occorrenze | Note | Sintassi |
    /// <br/>| S03   | Indica se il condomino è sostituto d’imposta per l’anno   | N | 1 | 1 se sostituto d’imposta 0 diversamente | (1,1) |  |  | YNN: 1 se sostituto d’imposta 0 diversamente | |
    /// </pre>
    /// </summary>
    public abstract class COggettoNonPosizionaleADE : COggettoConCampi
    {
        /// <summary>
        /// Two-character prefix of every non-positional id of this object. Readers match slots
        /// against it, so it must stay two characters and be unique within a record.
        /// </summary>
        public abstract string Sigla { get; }
    }
}
