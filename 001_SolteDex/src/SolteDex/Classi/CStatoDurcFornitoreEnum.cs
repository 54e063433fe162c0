namespace SolteDex.Classi
{
    /// <summary>
    /// Stato del DURC di un fornitore.
    /// </summary>
    public enum CStatoDurcFornitoreEnum
    {
        MaiRichiesto,
        RichiestaNuova,
        RichiestaInLavorazione,
        RichiestaAnnullata,
        Scaduto,
        Valido,
        FileMancante_Database,
        FileMancante_Fisicamente,
        NonEvadibile,
        Evaso
    }
}
