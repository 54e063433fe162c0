/*
 * Kind of supplier sending the file, held in CCS_SorgenteDati.TipoFornitore; values 1 and 2 carry
 * the codes "01" and "10".
 */
namespace Fiscali.Anno2026.CS.SorgenteDati
{
    using Common.Annotazioni;

    /// <summary>
    /// Tabella Superbonus TipoSoggetto.
    /// </summary>
    public enum CS_TipoFornitore
    {
        [EnumMetadata("01", "Soggetti che inviano le proprie dichiarazioni")]
        SoggettiCheInvianoLeProprieDichiarazioni = 1,

        [EnumMetadata("10", "Inviato da intermediario abilitato")]
        InviatoDaIntermediarioAbilitato = 2,
    }
}
