namespace SolteDex.Classi
{
    /// <summary>
    /// Modalità di accesso al sito: ogni valore diverso da conCredenziali comporta l'autenticazione con SPID.
    /// </summary>
    public enum TipoLoginEnum
    {
        conCredenziali,
        conSPID
    }
}
