/*
 * Whether the unit is the main home of the subject the expense is attributed to. Codes run one
 * below the values: NO = 1 carries "0", SI = 2 carries "1", and NonApplicabile carries a blank.
 */
namespace Fiscali.Anno2026.CS.SorgenteDati
{
    using Common.Annotazioni;

    /// <summary>
    /// Tabella Superbonus TipoAbitazionePrincipale.
    /// </summary>
    public enum CS_TipoAbitazionePrincipale
    {
        [EnumMetadata(" ", "Informazione non disponibile o non definibile (Situazione Particolare)")]
        NonApplicabile = 0,

        [EnumMetadata("0", "Unità immobiliare non adibita ad abitazione principale per il soggetto cui è attribuita la spesa.")]
        NO = 1,

        [EnumMetadata("1", "Unità immobiliare adibita ad abitazione principale per il soggetto cui è attribuita la spesa.")]
        SI = 2,
    }
}
