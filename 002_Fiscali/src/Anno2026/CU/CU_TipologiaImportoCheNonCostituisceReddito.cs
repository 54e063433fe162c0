namespace Fiscali.Anno2026.CU
{
    using Common.Annotazioni;

    /// <summary>
    /// Tipologia di importo che non costituisce reddito.
    /// </summary>
    public enum CU_TipologiaImportoCheNonCostituisceReddito
    {
        /// <summary>
        /// Code 2 of point 6 (self-employment section of the CU instructions); the enum value is not the code.
        /// </summary>
        [EnumMetadata("2", "Erogazione di redditi esenti ovvero di somme che non costituiscono reddito")]
        RedditiEsenti = 1,
    }
}
