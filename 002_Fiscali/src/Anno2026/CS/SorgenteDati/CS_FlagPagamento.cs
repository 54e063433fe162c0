/*
 * Payment flag of an expense subject: whether the amount was fully paid in the reference year.
 * Each code string is one below its value, so ImportoInteramenteCorrisposto = 2 carries "1", and
 * NonApplicabile = 0 carries a blank.
 */
namespace Fiscali.Anno2026.CS.SorgenteDati
{
    using Common.Annotazioni;

    /// <summary>
    /// Tabella Superbonus FlagPagamento.
    /// </summary>
    public enum CS_FlagPagamento
    {
        [EnumMetadata(" ", "Informazione non disponibile o non definibile (Situazione Particolare)")]
        NonApplicabile = 0,

        [EnumMetadata("0", "Importo non interamente corrisposto nell'anno di riferimento")]
        ImportoNonInteramenteCorrisposto = 1,

        [EnumMetadata("1", "Importo interamente corrisposto nell'anno di riferimento")]
        ImportoInteramenteCorrisposto = 2,
    }
}
