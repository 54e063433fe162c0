using Common.Tracciati.Record;

namespace Fiscali.Anno2026
{
    /// <summary>
    /// Attributo custom per identificare i campi che sono nei range numerici (esempio quadratura)
    /// <pre>| Nome campo | Descrizione | Tipo | Dimensione | Codifica | Cardinalità | Occorrenze | Note | Sintassi |
    /// <br/>| S03   | Indica se il condomino è sostituto d’imposta per l’anno   | N | 1 | 1 se sostituto d’imposta 0 diversamente | (1,1) |  |  | YNN: 1 se sostituto d’imposta 0 diversamente | |
    /// </pre>
    /// </summary>
    public class NonPosizionaleADEAttribute : NonPosizionaleAttribute
    {
        /// <summary>
        /// pOrdine is the 3-digit field number written in the id. Non-positional fields are padded
        /// with spaces unless the padding is set otherwise.
        /// </summary>
        public NonPosizionaleADEAttribute(int pOrdine) : base(pOrdine)
        {
            CarattereRiempimento = ' '; //non posizionali hanno default a spazio
        }
    }
}
