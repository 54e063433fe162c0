/*
 * Income type of self-employment payments, with codes "A", "M" and "W" for values 1 to 3.
 */
namespace Fiscali.Anno2026.CU
{
    using Common.Annotazioni;

    /// <summary>
    /// Tipologia reddituale.
    /// </summary>
    public enum CU_TipologiaRedittuale
    {
        [EnumMetadata("A", "Prestazioni di lavoro autonomo abituale (Arte o Professione)")]
        PrestazioneAbitualeArteProfessione = 1,

        [EnumMetadata("M", "Prestazioni di lavoro autonomo occasionale (Non abituale)")]
        PrestazioneOccasionale = 2,

        [EnumMetadata("W", "Corrispettivi per prestazioni relative a contratti d'appalto")]
        ContrattiAppalto = 3,

        [EnumMetadata("ZO", "Redditi soggetti a regime forfettario (Legge 190/2014)")]
        RegimeForfettario = 4,

        /// <summary>
        /// Shares the code "ZO" with RegimeForfettario, so the two differ only by value and
        /// description.
        /// </summary>
        [EnumMetadata("ZO", "Compensi corrisposti a soggetti non residenti in Italia")]
        ContribuentiEstero = 5,
    }
}
