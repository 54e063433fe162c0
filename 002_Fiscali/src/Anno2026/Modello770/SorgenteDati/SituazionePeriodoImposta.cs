/*
 * Situation of the tax period for the 770 declaration: start, continuation or end of liquidation,
 * a change between IRES and non-IRES company, or a normal period. Each value equals its code
 * string.
 */
namespace Fiscali.Anno2026.Modello770.SorgenteDati
{
    using Common.Annotazioni;

    /// <summary>
    /// Situazione del periodo d'imposta.
    /// </summary>
    public enum SituazionePeriodoImposta
    {
        [EnumMetadata("1", "Periodo d'imposta in cui ha avuto inizio la liquidazione per cessazione di attività, per fallimento/liquidazione giudiziale o per liquidazione coatta amministrativa")]
        PeriodoImpostaInizioLiquidazione = 1,

        [EnumMetadata("2", "Periodo d'imposta successivo a quello di dichiarazione di fallimento/liquidazione giudiziale o di messa in liquidazione")]
        PeriodoImpostaSuccessivoLiquidazione = 2,

        [EnumMetadata("3", "Periodo d'imposta in cui ha avuto termine la liquidazione per cessazione di attività, per fallimento/liquidazione giudiziale o per liquidazione coatta amministrativa")]
        PeriodoImpostaTermineLiquidazione = 3,

        /// <summary>
        /// There is no member for 4, so codes jump from "3" to "5".
        /// </summary>
        [EnumMetadata("5", "Periodo d'imposta in cui è avvenuta la trasformazione da società soggetta ad IRES in società non soggetta ad IRES o viceversa")]
        TrasformazioneIRES = 5,

        /// <summary>
        /// PeriodoNormale is 6, not 0, so an unassigned field of this type holds an unnamed value
        /// rather than the normal period.
        /// </summary>
        [EnumMetadata("6", "Periodo normale di imposta")]
        PeriodoNormale = 6,
    }
}
