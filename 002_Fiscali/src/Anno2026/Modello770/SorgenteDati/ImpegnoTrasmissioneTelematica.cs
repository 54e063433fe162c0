/*
 * Who prepared the 770 supply: the taxpayer (1) or the sender (2). It has the same members as the
 * CU enum of this name and no code strings.
 */
namespace Fiscali.Anno2026.Modello770.SorgenteDati
{
    using Common.Annotazioni;

    /// <summary>
    /// Impegno alla trasmissione telematica.
    /// </summary>
    public enum ImpegnoTrasmissioneTelematica
    {
        [EnumMetadata(null, "Predisposta dal contribuente")]
        PredispostaDalContribuente = 1,

        [EnumMetadata(null, "Predisposta da chi invia")]
        PredispostaDaChiLaInvia = 2,
    }
}
