// Stand-in for the WebView2 browser runtime (package Microsoft.Web.WebView2): the real runtime's
// loader is a Windows DLL and cannot load here. Used by the build on non-Windows machines; a
// Windows build keeps the real package.
//
// It loads no page. A navigation raises, each posted on its own to the SynchronizationContext
// captured when it was asked for (never inside the call), NavigationStarting, then SourceChanged
// (when the URL changes), then NavigationCompleted with IsSuccess false and CannotConnect, as a
// browser does for a host it cannot reach: Source still becomes the requested URL and the URL
// enters the history. No document is built, so DOMContentLoaded, WebMessageReceived,
// NewWindowRequested, DownloadStarting and WebResourceRequested are never raised, and a script
// gives what a browser gives for a script with no result: "null". Only location.href has a value
// on any page: about:blank before the first navigation, then about:pagina-non-caricata, the
// address the stand-in gives the page shown in place of one that could not be loaded.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2
    {
        private readonly List<string> _storia = new List<string>();
        private int _posizione = -1;
        private int _ultimoIdScript;
        private string _urlDocumento = "about:blank";

        internal CoreWebView2(CoreWebView2Environment environment)
        {
            Environment = environment;
        }

        public CoreWebView2Environment Environment { get; }
        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();
        public CoreWebView2CookieManager CookieManager { get; } = new CoreWebView2CookieManager();
        public string Source { get; private set; } = "about:blank";

        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<CoreWebView2SourceChangedEventArgs> SourceChanged;
        public event EventHandler<CoreWebView2DOMContentLoadedEventArgs> DOMContentLoaded;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;
        public event EventHandler<CoreWebView2DownloadStartingEventArgs> DownloadStarting;
        public event EventHandler<CoreWebView2WebResourceRequestedEventArgs> WebResourceRequested;

        public void Navigate(string uri)
        {
            if (!Uri.TryCreate(uri, UriKind.Absolute, out _))
                throw new ArgumentException("URI non assoluto", nameof(uri));
            AvviaNavigazione(uri, -1);
        }

        public bool CanGoBack => _posizione > 0;
        public bool CanGoForward => _posizione < _storia.Count - 1;

        public void GoBack()
        {
            if (CanGoBack)
                AvviaNavigazione(_storia[_posizione - 1], _posizione - 1);
        }

        public void GoForward()
        {
            if (CanGoForward)
                AvviaNavigazione(_storia[_posizione + 1], _posizione + 1);
        }

        public void Reload()
        {
            if (_posizione >= 0)
                AvviaNavigazione(_storia[_posizione], _posizione);
        }

        /// <summary>
        /// pIndiceStoria is the history entry being revisited, or -1 for a new entry (which drops
        /// the entries ahead of the current one).
        /// </summary>
        private void AvviaNavigazione(string pUri, int pIndiceStoria)
        {
            SynchronizationContext contesto = SynchronizationContext.Current ?? new SynchronizationContext();
            Posta(contesto, new Action[] {
                () => NavigationStarting?.Invoke(this, new CoreWebView2NavigationStartingEventArgs()),
                () =>
                {
                    if (pIndiceStoria < 0)
                    {
                        _storia.RemoveRange(_posizione + 1, _storia.Count - _posizione - 1);
                        _storia.Add(pUri);
                        _posizione = _storia.Count - 1;
                    }
                    else
                    {
                        _posizione = pIndiceStoria;
                    }
                    if (Source != pUri)
                    {
                        Source = pUri;
                        SourceChanged?.Invoke(this, new CoreWebView2SourceChangedEventArgs());
                    }
                },
                () =>
                {
                    _urlDocumento = "about:pagina-non-caricata";
                    NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(false, CoreWebView2WebErrorStatus.CannotConnect));
                } });
        }

        /// <summary>
        /// Posts the steps one after the other, each as its own message. As in a browser, the
        /// navigation goes on when a handler of one of its events throws.
        /// </summary>
        private static void Posta(SynchronizationContext pContesto, Action[] pPassi, int pIndice = 0)
        {
            if (pIndice < pPassi.Length)
                pContesto.Post(_ => { try { pPassi[pIndice](); } finally { Posta(pContesto, pPassi, pIndice + 1); } }, null);
        }

        public Task<string> ExecuteScriptAsync(string javaScript)
        {
            if (javaScript.Trim() == "location.href")
                return Risposta("\"" + _urlDocumento + "\"");
            return Risposta("null");
        }

        public Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript)
        {
            return Risposta((++_ultimoIdScript).ToString());
        }

        public Task<string> CallDevToolsProtocolMethodAsync(string methodName, string parametersAsJson)
        {
            return Risposta("{}");
        }

        public Task<bool> PrintToPdfAsync(string ResultFilePath, CoreWebView2PrintSettings printSettings = null)
        {
            return Risposta(false);
        }

        public void OpenDevToolsWindow() { }
        public void PostWebMessageAsString(string webMessageAsString) { }
        public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext ResourceContext) { }

        /// <summary>
        /// The answer comes back asynchronously, posted to the caller's SynchronizationContext,
        /// after a round trip of about a millisecond, as the browser's does: a caller polling in a
        /// loop still lets the message loop run, and does not flood it (under Mono each posted
        /// message writes a byte to a wake-up socket that DoEvents never drains; when it is full
        /// the UI thread spins forever).
        /// </summary>
        internal static async Task<T> Risposta<T>(T pValore)
        {
            await Task.Delay(1);
            return pValore;
        }
    }
}
