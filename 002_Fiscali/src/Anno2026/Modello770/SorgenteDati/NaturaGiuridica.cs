/*
 * Legal nature, with a single member for condominiums whose value 51 equals its code string.
 */
namespace Fiscali.Anno2026.Modello770.SorgenteDati
{
    using Common.Annotazioni;

    /// <summary>
    /// Natura giuridica.
    /// </summary>
    public enum NaturaGiuridica
    {
        [EnumMetadata("51", "Riporta il valore indicato nella tabella SB (natura giuridica) per i Condomìni")]
        Condomìni = 51,
    }
}
