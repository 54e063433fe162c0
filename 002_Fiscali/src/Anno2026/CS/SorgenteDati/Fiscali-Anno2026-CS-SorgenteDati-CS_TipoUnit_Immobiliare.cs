/*
 * Residential ("A") or non-residential ("B") unit.
 * CCS_SoggettiSpesa.DefinisciSituazioneParticolare returns 0 for any subject of an Abitativa unit.
 */
namespace Fiscali.Anno2026.CS.SorgenteDati
{
    using Common.Annotazioni;

    /// <summary>
    /// UnitàImmobiliare è abitativa o no.
    /// </summary>
    public enum CS_TipoUnitàImmobiliare
    {
        [EnumMetadata("A", "Unità abitativa con eventuali relative pertinenze")]
        Abitativa = 0,

        [EnumMetadata("B", "Unità non abitativa")]
        NonAbitativa = 1,
    }
}
