/*
 * Kind of supplier for the CU supply; values 1 and 2 carry codes "01" and "10", the same pairs as
 * CS_TipoFornitore.
 */
namespace Fiscali.Anno2026.CU
{
    using Common.Annotazioni;

    /// <summary>
    /// Tipo fornitore.
    /// </summary>
    public enum TipoFornitore
    {
        [EnumMetadata("01", "Soggetti che inviano le proprie dichiarazioni")]
        SoggettiCheInvianoLeProprieDichiarazioni = 1,

        [EnumMetadata("10", "Inviato da intermediario abilitato")]
        InviatoDaIntermediarioAbilitato = 2,
    }
}
