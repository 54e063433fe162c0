/*
 * Land or building, with letter codes "T" and "F" for values 0 and 1.
 */
namespace Fiscali.Anno2026.CS.SorgenteDati
{
    using Common.Annotazioni;

    /// <summary>
    /// Tabella Superbonus TipoImmobile.
    /// </summary>
    public enum CS_TipoImmobile
    {
        [EnumMetadata("T", "Terreno")]
        Terreno = 0,

        [EnumMetadata("F", "Fabbricato")]
        Fabbricato = 1,
    }
}
