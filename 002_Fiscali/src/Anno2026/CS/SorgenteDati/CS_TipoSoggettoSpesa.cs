/*
 * Title by which a subject bears the expense: owner, holder of a real or a personal right of
 * enjoyment, or other. Codes run one below the values, so Altro = 4 carries "3", and NonDefinibile
 * = 0 carries a blank.
 */
namespace Fiscali.Anno2026.CS.SorgenteDati
{
    using Common.Annotazioni;

    /// <summary>
    /// Tabella Superbonus TipoSoggettoSpesa.
    /// </summary>
    public enum CS_TipoSoggettoSpesa
    {
        [EnumMetadata(" ", "Soggetto di spesa non definibile (Situazione Particolare)")]
        NonDefinibile = 0,

        [EnumMetadata("0", "Proprietario (compresa la nuda proprietà e la proprietà superficiaria)")]
        Proprietario = 1,

        [EnumMetadata("1", "Titolare di un diritto reale di godimento (usufrutto, uso o abitazione)")]
        TitolareDirittoReale = 2,

        [EnumMetadata("2", "Titolare di un diritto personale di godimento (conduttore o comodatario) o familiare convivente")]
        TitolareDirittoPersonale = 3,

        [EnumMetadata("3", "Altro soggetto")]
        Altro = 4,
    }
}
