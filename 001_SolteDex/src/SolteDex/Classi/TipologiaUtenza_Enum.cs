namespace SolteDex.Classi
{
    /// <summary>
    /// Profilo dell'utente: decide il portale e il tipo di accesso ai soggetti.
    /// </summary>
    public enum TipologiaUtenza_Enum
    {
        AmministratoreCondominio,
        CafCommercialista,
        AmministratoreDelegatoFornitore
    }
}
