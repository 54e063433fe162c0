namespace SolteDex.Classi
{
    /// <summary>
    /// Origine di una richiesta DURC.
    /// </summary>
    public enum OrigineRichiestaDurcEnum
    {
        API,
        eseguito_manualmente
    }
}
