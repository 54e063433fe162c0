namespace SolteDex.Classi
{
    /// <summary>
    /// Tipo del file di ingresso per l'importazione dati.
    /// </summary>
    public enum TipoFileCLPC_MRDOC
    {
        nonDefinito,
        FileCLPLC,
        FileMrDoc
    }
}
