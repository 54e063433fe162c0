/*
 * Role of the obliged party, administrator or appointed condominium owner, with codes "A" and "B"
 * for values 0 and 1.
 */
namespace Fiscali.Anno2026.CS.SorgenteDati
{
    using Common.Annotazioni;

    /// <summary>
    /// Tipo soggetto obbligato.
    /// </summary>
    public enum CS_TipoSoggettoObbligato
    {
        [EnumMetadata("A", "Amministratore")]
        Amministratore = 0,

        [EnumMetadata("B", "Condomino Incaricato")]
        CondominoIncaricato = 1,
    }
}
