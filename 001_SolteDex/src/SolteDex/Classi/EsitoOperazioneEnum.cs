namespace SolteDex.Classi
{
    /// <summary>
    /// Gravità dell'esito: l'ordine conta, perché l'esito peggiore si tiene con &gt;. I numeri passano anche sul collegamento con il servizio.
    /// </summary>
    public enum EsitoOperazioneEnum
    {
        nonDefinito = 0,
        ok = 1,
        avviso = 2,
        errore = 3
    }
}
