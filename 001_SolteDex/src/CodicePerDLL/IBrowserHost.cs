using SolteDex.Classi;

namespace CodicePerDLL
{
    /// <summary>
    /// La finestra che ospita il controllo WebView2: i gestori pilotano il browser solo tramite
    /// GestoreBrowser e segnalano tramite SegnalaAnomalia e logWriter. L'unica implementazione è FrmEdge.
    /// </summary>
    public interface IBrowserHost
    {
        CGestoreBrowser GestoreBrowser { get; }

        Microsoft.Web.WebView2.WinForms.WebView2 BrowserControl { get; }

        bool IsVisible { get; }

        CLogWriter logWriter { get; }

        void Show();

        void Hide();

        void MassimizzaFinestra();

        void SegnalaAnomalia(string pTestoAnomalia);

        void MostraFinestraBrowser(bool pMassimizzata = false, bool suAltroMonitor = false);
    }
}
