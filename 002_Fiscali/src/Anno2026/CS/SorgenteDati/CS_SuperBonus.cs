/*
 * Whether an intervention uses the Superbonus and at which rate, 65% or 110%. Each code string is
 * one below its value, with a blank for NonApplicabile.
 */
namespace Fiscali.Anno2026.CS.SorgenteDati
{
    using Common.Annotazioni;

    public enum CS_SuperBonus
    {
        [EnumMetadata(" ", "L'intervento non è tra quelli ammessi ad usufruire del SuperBonus a nessuna condizione")]
        NonApplicabile = 0,

        [EnumMetadata("0", "Intervento non usufruisce del SuperBonus")]
        No = 1,

        [EnumMetadata("1", "SuperBonus 65%")]
        SI_65 = 2,

        [EnumMetadata("2", "SuperBonus 110%")]
        SI_110 = 3,
    }
}
