namespace SolteDex.Classi
{
    /// <summary>
    /// Modalità di accesso al cassetto di un soggetto; i numeri seguono gli id dei radio #tipoutenza-0..3 della pagina 'Cambia utenza'.
    /// </summary>
    public enum AccediCome_Enum
    {
        MeStesso = 0,
        Incaricato = 1,
        Delegato = 2,
        Intermediario = 3
    }
}
