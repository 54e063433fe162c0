/*
 * Kind of communication: ordinary, replacing or cancelling. No code string is given, so only the
 * values 0 to 2 and the descriptions tell them apart.
 */
namespace Fiscali.Anno2026.CS.SorgenteDati
{
    using Common.Annotazioni;

    /// <summary>
    /// Tabella Superbonus TipoComunicazione.
    /// </summary>
    public enum CS_TipoComunicazione
    {
        [EnumMetadata(null, "Comunicazione ordinaria")]
        Ordinaria = 0,

        [EnumMetadata(null, "Comunicazione sostitutiva")]
        Sostitutiva = 1,

        [EnumMetadata(null, "Comunicazione di annullamento")]
        Annullamento = 2,
    }
}
