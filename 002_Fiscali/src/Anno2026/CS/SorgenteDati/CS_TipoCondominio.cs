/*
 * Normal or minimal condominium, whose code strings "0" and "1" match the values.
 */
namespace Fiscali.Anno2026.CS.SorgenteDati
{
    using Common.Annotazioni;

    /// <summary>
    /// Tabella Superbonus TipoCondominio.
    /// </summary>
    public enum CS_TipoCondominio
    {
        [EnumMetadata("0", "Condominio normale")]
        Normale = 0,

        [EnumMetadata("1", "Condominio minimo (con o senza codice fiscale o amministratore)")]
        Minimo = 1,
    }
}
