/*
 * State of the subject: normal activity, liquidation for cessation, or bankruptcy or judicial
 * liquidation. Values 1 to 3 equal their code strings.
 */
namespace Fiscali.Anno2026.Modello770.SorgenteDati
{
    using Common.Annotazioni;

    /// <summary>
    /// Stato del soggetto.
    /// </summary>
    public enum Stato
    {
        [EnumMetadata("1", "Soggetto in normale attività ")]
        NormaleAttività = 1,

        [EnumMetadata("2", "Soggetto in liquidazione per cessazione di attività")]
        Liquidazione = 2,

        [EnumMetadata("3", "Soggetto in fallimento o liquidazione giudiziale")]
        Fallimento = 3,
    }
}
