 namespace SolteDex.Classi
{
    /// <summary>
    /// The order sets the underlying values 0 to 6.
    /// </summary>
    public enum LogGravitaEnum
    {
        testo,
        avviso,
        dettagliato,
        per_utente,
        successo,
        warning,
        errore
    }
}
