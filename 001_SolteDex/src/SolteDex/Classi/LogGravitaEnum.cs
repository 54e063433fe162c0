 namespace SolteDex.Classi
{
    /// <summary>
    /// The order sets the underlying values 0, 1, 2.
    /// </summary>
    public enum LogGravitaEnum
    {
        testo,
        avviso,
        errore
    }
}
