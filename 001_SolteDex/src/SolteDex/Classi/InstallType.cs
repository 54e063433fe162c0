namespace SolteDex.Classi
{
    /// <summary>
    /// Canale del runtime WebView2 installato.
    /// </summary>
    public enum InstallType
    {
        WebView2,
        EdgeChromiumBeta,
        EdgeChromiumDev,
        EdgeChromiumCanary,
        NotInstalled
    }
}
