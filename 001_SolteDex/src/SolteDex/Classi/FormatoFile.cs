namespace SolteDex.Classi
{
    /// <summary>
    /// Formato del risultato richiesto (F24, certificazioni AU).
    /// </summary>
    public enum FormatoFile
    {
        Csv,
        Excel
    }
}
