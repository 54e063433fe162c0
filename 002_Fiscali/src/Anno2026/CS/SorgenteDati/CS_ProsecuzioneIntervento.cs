/*
 * Whether an intervention began in the reference year or continues from earlier ones. There is no
 * member for 0, so an unassigned CCS_Intervento.FlagProsecuzioneIntervento holds an unnamed value.
 */
namespace Fiscali.Anno2026.CS.SorgenteDati
{
    using Common.Annotazioni;

    /// <summary>
    /// Tabella Superbonus FlagProsecuzioneIntervento.
    /// </summary>
    public enum CS_ProsecuzioneIntervento
    {
        [EnumMetadata(null, "L'intervento ha avuto inizio nell'anno di riferimento")]
        InizioNellAnnoDiRiferimento = 1,

        [EnumMetadata(null, "L'intervento ha avuto inizio in anni precedenti e prosegue nell'anno di riferimento")]
        ProsegueNellAnnoDiRiferimento = 2,
    }
}
