/*
 * How the credit of an expense subject was handled.
 * CCS_SoggettiSpesa.DefinisciSituazioneParticolare returns these values as ints: 0 for residential
 * units, 1 for NonCedibileNonApplicabile or NonCedutoNonCorrisposto, otherwise 2, so renumbering
 * changes its results.
 */
namespace Fiscali.Anno2026.CS.SorgenteDati
{
    using Common.Annotazioni;

    /// <summary>
    /// Tabella Superbonus ImpostazioneCredito.
    /// </summary>
    public enum CS_ImpostazioneCredito
    {
        /// <summary>
        /// The intervention types "29", "31" and "33" named here equal the values of
        /// ArredoRistrutturaz, RecuperoPatrimonioEdilizio and
        /// SostituzioneDelGruppoElettrogenoDiEmergenza in CS_TipoIntervento.
        /// </summary>
        [EnumMetadata(" ", "Credito non cedibile o sconto non applicabile (Tipologia intervento uguale a \"29\" , \"31\" o \"33\")")]
        NonCedibileNonApplicabile = 0,

        [EnumMetadata("0", "Credito non ceduto o non corrisposto come contributo mediante sconto")]
        NonCedutoNonCorrisposto = 1,

        [EnumMetadata("1", "Credito ceduto a soggetti diversi dai fornitori")]
        CedutoSoggettiDiversiFornitori = 2,

        [EnumMetadata("2", "Credito corrisposto come contributo mediante sconto o ceduto a fornitori")]
        CedutoFornitoriOCorrispostoContributo = 3,

        [EnumMetadata("3", "Credito corrisposto in parte come contributo mediante sconto o ceduto a fornitori, in parte ceduto a soggetti diversi dai fornitori")]
        ParzialmenteCedutoOCorrisposto = 4,
    }
}
