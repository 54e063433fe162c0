/*
 * How the withholding agent sends the 770 data: one stream with all income types (1) or separate
 * sends per income type (2). Values equal codes.
 */
namespace Fiscali.Anno2026.Modello770.SorgenteDati
{
    using Common.Annotazioni;

    /// <summary>
    /// Tipologia di invio.
    /// </summary>
    public enum TipologiaInvio
    {
        [EnumMetadata("1", "Il sostituto trasmette un unico flusso contenente i dati riferiti ai diversi redditi gestiti nel modello 770")]
        TrasmettereUnUnicoFlusso = 1,

        [EnumMetadata("2", "Il sostituto invia separatamente i dati relativi ai diversi redditi gestiti nel modello 770")]
        InviareSeparatamente = 2,
    }
}
