 namespace SolteDex.Classi
{
    /// <summary>
    /// The order sets the underlying values 0 to 4.
    /// </summary>
    public enum LogGravitaEnum
    {
        dettagliato,
        per_utente,
        successo,
        warning,
        errore
    }
}
