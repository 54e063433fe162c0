/* CAMPI =================================================================== */
namespace Common.Json.DaSpostare { 
    /// <summary>
    /// Three visibility states; Auto has value 0, so it is the default.
    /// </summary>
    public enum EVisibilità {
        Auto = 0,
        Nascosta = 1,
        Visibile = 2
    }
}
