/*
 * Role code with one member, condominium administrator, whose value 13 equals its code string.
 */
namespace Fiscali.Anno2026.Modello770.SorgenteDati
{
    using Common.Annotazioni;

    /// <summary>
    /// Codice carica.
    /// </summary>
    public enum eCodiceCarica
    {
        [EnumMetadata("13", " Amministratore di condominio")]
        Amministratore = 13,
    }
}
