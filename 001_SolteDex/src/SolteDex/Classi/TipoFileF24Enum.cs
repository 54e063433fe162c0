namespace SolteDex.Classi
{
    /// <summary>
    /// Tabella F24 da leggere: Tutti legge sia i versamenti che le compensazioni.
    /// </summary>
    public enum TipoFileF24Enum
    {
        Tutti,
        Versamenti,
        Compensazioni
    }
}
