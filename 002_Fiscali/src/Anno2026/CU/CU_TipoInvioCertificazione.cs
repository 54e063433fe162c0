/*
 * Send type of a certification: new (blank code), cancellation ("A") or replacement ("S"), with no
 * descriptions.
 */
namespace Fiscali.Anno2026.CU
{
    using Common.Annotazioni;

    /// <summary>
    /// Se invio -> vale Blank.
    /// </summary>
    public enum CU_TipoInvioCertificazione
    {
        [EnumMetadata(" ", null)]
        Nuova = 1,

        [EnumMetadata("A", null)]
        Annullamento = 2,

        [EnumMetadata("S", null)]
        Sostituzione = 3,
    }
}
