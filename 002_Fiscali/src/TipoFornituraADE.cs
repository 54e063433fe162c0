namespace Fiscali
{
    /// <summary>
    /// Tipi di fornitura dell'ADE.
    /// </summary>
    public enum TipoFornituraADE
    {
        /// <summary>
        /// Dati certificazione unica.
        /// </summary>
        CU,

        /// <summary>
        /// Withholding agent return.
        /// </summary>
        Mod770,

        /// <summary>
        /// Comunicazione Superbonus.
        /// </summary>
        CS,

        /// <summary>
        /// Payment form.
        /// </summary>
        F24,

        RPF,
    }
}
