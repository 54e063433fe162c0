/*
 * Intervention types for CCS_Intervento.TipoIntervento, numbered 1 to 33 with no members for 18,
 * 26 or 27; casting one of those numbers yields an unnamed value. Only IsolamentoTermico carries
 * EnumMetadata, a description with no code string.
 */
namespace Fiscali.Anno2026.CS.SorgenteDati
{
    using Common.Annotazioni;

    /// <summary>
    /// Tabella Superbonus TipoIntervento.
    /// </summary>
    public enum CS_TipoIntervento
    {
        [EnumMetadata(null, "Intervento di isolamento termico delle superfici opache verticali, orizzontali e inclinate che interessano l'involucro dell'edificio con un'incidenza superiore al 25%")]
        IsolamentoTermico = 1,
        SostituzClimatizzazInvernale = 2,
        RiqualificazEnergetica = 3,
        InterventoSuInvolucro_NoInfissi = 4,
        InterventoSuInvolucro_SiInfissi = 5,
        SostituzClimatizzazInvernale_Caldaie = 6,
        SostituzClimatizzazInvernale_Caldaie_Termoregolaz = 7,
        PannelliSolari = 8,
        SchermatureSolari = 9,
        ClimatizzazInvernale_Biomasse = 10,
        SostituzMicrocogeneraz = 11,
        SistemiMultimediaRemoti = 12,
        InterventoAntisismico_Zone123 = 13,
        InterventoAntisismico_RiduzioneUnaClasse = 14,
        InterventoAntisismico_RiduzioneDueClassi = 15,
        EfficientamentoEnergetico = 16,
        ManutenzioneERistrutturazioneEdilizia = 17,
        PannelliSolari_ReteElettrica = 19,
        PannelliSolari_SistemiAccumulo = 20,
        SistemiRicarica_EV = 21,
        EfficientamentoEnergetico_Isolamento = 22,
        EfficientamentoEnergetico_Miglioramento = 23,
        InterventoAntisismico_RiqualificazEnergetica_RiduzioneUnaClasse = 24,
        InterventoAntisismico_RiqualificazEnergetica_RiduzioneDueClassi = 25,
        /// <summary>
        /// Numbering jumps here from 25 to 28.
        /// </summary>
        RimozBarriereArchitettoniche = 28,
        /// <summary>
        /// Values 29, 31 and 33 are the intervention types that
        /// CS_ImpostazioneCredito.NonCedibileNonApplicabile names for credit that cannot be ceded.
        /// </summary>
        ArredoRistrutturaz = 29,
        BonusVerde = 30,
        RecuperoPatrimonioEdilizio = 31,
        SuperamentoBarriereArchitettoniche = 32,
        SostituzioneDelGruppoElettrogenoDiEmergenza = 33,
    }
}
