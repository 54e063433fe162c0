namespace SolteDex.Classi
{
    /// <summary>
    /// Cosa deve fare il chiamante con il file indicato in CEsitoSoggetto.percorsoFile.
    /// </summary>
    public enum OperazioneSuFileEnum
    {
        Apri
    }
}
