namespace Fiscali.Anno2026.CU
{
    using Common.Annotazioni;

    /// <summary>
    /// Tipologia di importo che non costituisce reddito.
    /// </summary>
    public enum CU_TipologiaImportoCheNonCostituisceReddito
    {
        /// <summary>
        /// The text sits in the code slot and the description is null.
        /// </summary>
        [EnumMetadata("Erogazione di redditi esenti ovvero di somme che non costituiscono reddito", null)]
        RedditiEsenti = 1,
    }
}
