namespace SolteDex.Classi
{
    /// <summary>
    /// Credenziali predefinite in Base64 (decodificate con CUtility.Base64Decode). I valori reali non
    /// fanno parte del progetto: restano vuoti, e il chiamante segnala il parametro mancante.
    /// </summary>
    public static class CDefaultUserData
    {
        public static string UserName { get; set; } = "";
        public static string Password { get; set; } = "";
        public static string CodPin { get; set; } = "";
        public static string COD_SEG { get; set; } = "";
    }
}
