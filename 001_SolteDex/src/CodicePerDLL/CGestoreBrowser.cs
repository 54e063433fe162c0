/*
 * Automates web pages through the WebView2 control that an IBrowserHost supplies. It sets up the
 * shared core environment, navigates and waits for pages, polls the DOM with injected JavaScript,
 * fills and clicks form elements, and sends file downloads to a configured folder. Most wait
 * methods use the same loop: check the shared CancellationTokenSource, run one script probe, then
 * compare elapsed wall-clock time with a timeout given in seconds. InizializzaWebBrowser must run
 * before anything touches CoreWebView2; the navigation and download methods call it themselves,
 * while the query and wait methods do not. A static busy flag and operation name, set by
 * StartOperazioneSync and cleared by ResetOperazioneInCorso, track one running operation across
 * all instances.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using SolteDex.Classi;
using System;
using System.Collections.Generic;
using System.Runtime.Caching;
using System.Security.Policy;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms.VisualStyles;
using System.Text.Json;
using System.Security.AccessControl;
using System.Reflection;
using System.Net.Http;
using System.Net.Http.Headers;

namespace CodicePerDLL
{
    /// <summary>
    /// Holds no browser of its own: every call goes through the host's control, so a new instance
    /// built around the same host still sees the static operation state below.
    /// </summary>
    public class CGestoreBrowser
    {
        /// <summary>
        /// Provides the WebView2 control, anomaly reporting, the logger used in
        /// StartOperazioneSync, and the Show, Hide and IsVisible members used by the download wait
        /// and the window-closed check.
        /// </summary>
        IBrowserHost _host;
        /// <summary>
        /// Re-read from the host on every access, so if the host replaces its control, later calls
        /// act on the new one.
        /// </summary>
        private WebView2 _webBrowser => _host.BrowserControl;
        /// <summary>
        /// Optional; every log call goes through ?. so a null writer just turns logging off.
        /// </summary>
        private CLogWriter? _logWriter { get; set; }

        /// <summary>
        /// Read at initialization (cache clearing, forced re-initialization, dev tools), by the
        /// download folder logic and by the two authorization checks; only the constructor sets it.
        /// </summary>
        public COpzioniInizializzazione Opzioni { get; private set; }

        // per identificare il browser obridex
        public static Guid ChiaveObridex = Guid.Parse("615D334D-D7F5-4D1D-BF1B-8E881239C119");
        /// <summary>
        /// Compared by value in AbilitatoUsoCaf, which accepts only ChiaveObridex, and in
        /// Autorizzazione, which accepts either key.
        /// </summary>
        public static Guid ChiaveMelreno = Guid.Parse("C6C76D02-0FF6-42F0-AFB6-4557A7465A45");
        /// <summary>
        /// Shared by every wait loop; it stays null until SetCancellationToken is called, and each
        /// loop tests for null before reading it.
        /// </summary>
        private CancellationTokenSource _cancellationToken { get; set; }
        /// <summary>
        /// Static, so every CGestoreBrowser in the process reads and writes the same value through
        /// LastLoggedUserName.
        /// </summary>
        private static string _lastLoggedUserName = "";
        /// <summary>
        /// Static like the field above, so the busy state is process-wide: an operation started
        /// through one instance makes StartOperazioneSync refuse on every other instance until
        /// ResetOperazioneInCorso runs.
        /// </summary>
        private static string _operazioneInCorso = "";
        private static bool _taskConcluso = true;

        /// <summary>
        /// Raised only through OnLavoroCompletato.
        /// </summary>
        public event EventHandler LavoroCompletato;

        /// <summary>
        /// InizioLavoro replaces this with a new list instead of clearing it, so a reference taken
        /// earlier keeps its old entries.
        /// </summary>
        public List<string> Errori { get; set; } = new List<string>();

        /// <summary>
        /// Stores references only and does not touch the control, so the browser core is created
        /// later by InizializzaWebBrowser or VerificaSeBrowserPronto.
        /// </summary>
        public CGestoreBrowser(IBrowserHost host, COpzioniInizializzazione pOpzioni, CLogWriter? pLogWrite = null)
        {
            _host = host;
            _logWriter = pLogWrite;
            this.Opzioni = pOpzioni;
        }

        /// <summary>
        /// true means idle. SettaOperazioneInCorso sets it to false and ResetOperazioneInCorso sets
        /// it back to true.
        /// </summary>
        public bool TaskConcluso
        {
            get { return _taskConcluso; }
            set { _taskConcluso = value; }
        }

        /// <summary>
        /// Nome dell'operazione in corso per impedire esecuzioni multiple
        /// </summary>
        public string OperazioneInCorso
        {
            get { return _operazioneInCorso; }
            set { _operazioneInCorso = value; }
        }

        public string LastLoggedUserName
        {
            get { return _lastLoggedUserName; }
            set { _lastLoggedUserName = value; }
        }

        /// <summary>
        /// Reset to false by InizioLavoro, together with Errori and ContenutoFile.
        /// </summary>
        public bool PresenzaErrori
        {
            get;
            set;
        } = false;

        public string ContenutoFile
        {
            get;
            set;
        }

        public bool AutenticazioneConSPID { get; set; } = false;

        public bool GestioneCafInterno { get; set; } = false;


        /// <summary>
        /// Option bag read at initialization and download time. Only the properties with
        /// initializers have defaults other than the type defaults.
        /// </summary>
        public class COpzioniInizializzazione
        {
            public bool SvuotaCache { get; set; }
            /// <summary>
            /// When false and a core already exists, InizializzaWebBrowser returns an avviso and
            /// leaves the core alone. When true it re-applies subscriptions and settings to that
            /// core.
            /// </summary>
            public bool AncheSeGiaIstanziato { get; set; }
            /// <summary>
            /// When true, AttendiFineDownload saves into the folder the caller passes instead of
            /// CartellaDownloadFiles.
            /// </summary>
            public bool SeparaInCartellePerCondominio { get; set; } = false;
            /// <summary>
            /// Read only after a download that forced the host visible: if false, the host is
            /// hidden again.
            /// </summary>
            public bool MostraBrowser { get; set; }
            public bool DebugConsole { get; set; } = false;
            /// <summary>
            /// Must equal one of the two static keys for Autorizzazione to return ok.
            /// </summary>
            public Guid ChiaveAutorizzazione { get; set; } = Guid.Empty;
            /// <summary>
            /// Base folder for downloads; AttendiFineDownload creates it when it is missing.
            /// </summary>
            public string CartellaDownloadFiles { get; set; } = string.Empty;

            public bool AutenticazioneConCredenzialiCAFBPM { get; set; }
            public COpzioniInizializzazione()
            {

            }
        }
        // metodo per cambiare lo zoom dell'html, di default è 1.0
        public void ImpostaZoom(double pZoom)
        {

            // ZoomFactor is a plain multiplier: 1.25 shows the page at 125% and 1.0 at normal
            // size.
            _webBrowser.ZoomFactor = pZoom;

        }


        public bool AbilitatoUsoCaf()
        {
            // Only ChiaveObridex enables this; ChiaveMelreno is accepted by Autorizzazione but
            // returns false here.
            if (Opzioni.ChiaveAutorizzazione == ChiaveObridex)
            {
                return true;
            }
            return false;
        }
        public event EventHandler<string> UrlCambiato;

        /// <summary>
        /// Returns the host's control itself, so callers can run scripts or attach events outside
        /// this class; several methods below also run their scripts through it.
        /// </summary>
        public WebView2 getBrowser()
        {
            return this._webBrowser;
        }
        public void VaiIndietro()
        {

            // Checking CanGoBack first makes a call with no history do nothing instead of failing.
            if (_webBrowser.CanGoBack)
            {
                _webBrowser.GoBack();
            }
        }
        public void VaiAvanti()
        {
            // Same guard as VaiIndietro: with no forward history the call does nothing.
            if (_webBrowser.CanGoForward)
            {
                _webBrowser.GoForward();
            }
        }
        public void Ricarica()
        {

            // Starts the reload and returns at once; unlike NavigaEAttendiPagina it does not wait
            // for the page.
            _webBrowser.Reload();
        }


        public void InizioLavoro()
        {

            // Call at the start of each job. It clears the error flag, gives Errori a new empty
            // list and empties ContenutoFile, so results from the previous job do not carry over.
            this.PresenzaErrori = false;
            this.Errori = new List<string>();
            this.ContenutoFile = "";
        }

        public void OnLavoroCompletato(EventArgs e = null)
        {
            // Copying the delegate to a local before the null check means a handler removed
            // between the check and the call cannot cause a NullReferenceException; e may be null,
            // its default.
            EventHandler handler = LavoroCompletato;
            handler?.Invoke(this, e); // If not null, calls event handler, and passes it the arguments you pass it
        }

        public void Naviga(string url)
        {
            try
            {
                // Verifica se l'URL ha già un protocollo
                if (string.IsNullOrEmpty(url))
                {
                    // Null or empty input is ignored without logging anything.
                    return;
                }
                string urlCompleto = url;
                if (!urlCompleto.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                    !urlCompleto.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    urlCompleto = "https://" + urlCompleto;
                }

                // Setting Source starts navigation and returns at once. A malformed string makes
                // the Uri constructor throw, and the error is logged with the caller's original
                // input.
                Uri uri = new Uri(urlCompleto);

                _webBrowser.Source = uri;

            }
            catch (Exception ex)
            {
                this._logWriter?.LogWrite("Errore durante il tentativo di navigare all'url '" + url + "'. Dettagli: " + ex.Message, LogGravitaEnum.errore);
            }

        }
        public string GetVersioneWebView2()
        {
            try
            {
                // Before the core exists CoreWebView2 is null, so the null-conditional chain
                // yields null and the method returns an empty string instead of throwing.
                if (_webBrowser.CoreWebView2?.Environment?.BrowserVersionString != null)
                {
                    return _webBrowser.CoreWebView2.Environment.BrowserVersionString;
                }
                return "";
            }
            catch (Exception ex)
            {

                this._logWriter?.LogWrite("Errore durante recupero versione webView2 " + ex.Message, LogGravitaEnum.errore);
                return "";
            }
        }

        public void SetCancellationToken(CancellationTokenSource pCancellationToken)
        {

            // Passing null installs a new source that nobody else holds, so the wait loops then
            // stop only on their own timeouts. A caller's source is kept by reference, so
            // cancelling it from outside stops the loops here.
            _cancellationToken = pCancellationToken;
            if (_cancellationToken == null)
            {
                _cancellationToken = new CancellationTokenSource();
            }
        }


        /// <summary>
        /// Marks the process-wide state busy under the given name without checking whether another
        /// operation is running; StartOperazioneSync does the check before calling this.
        /// </summary>
        public void SettaOperazioneInCorso(string pNomeOperazione)
        {

            this.TaskConcluso = false;
            this.OperazioneInCorso = pNomeOperazione;

        }
        /// <summary>
        /// Must be called when an operation ends, failures included; until then
        /// VerificaSeOperazioniInCorso rejects every new operation.
        /// </summary>
        public void ResetOperazioneInCorso()
        {
            this.TaskConcluso = true;
            this.OperazioneInCorso = "";
        }


        /// <summary>
        /// Verifica se l'esecuzione di un'operazione è permessa usando le variabili in input TaskConcluso, OperazioneInCorso
        /// </summary>
        /// <returns></returns>
        public CEsitoOperazione VerificaSeOperazioniInCorso()
        {
            // Starts as ok. Only a busy state turns it into an error with the OperazioneInCorso
            // code and the running operation's name, which is also reported through the host.
            CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");
            if (this.TaskConcluso == false)
            {
                esito.esito = EsitoOperazioneEnum.errore;
                esito.descrizione = "E' in corso l'operazione '" + this.OperazioneInCorso + "', attendere che sia completata l'operazione prima di eseguirne un'altra.";
                esito.codiceErrore = TipoErroreEnum.OperazioneInCorso;
                this._host.SegnalaAnomalia(esito.descrizione);
                return esito;

            }
            return esito;
        }


        /// <summary>
        /// Verifica se essere disponibili per iniziare un'operazione via task e impostare l'operazione come in corso
        /// </summary>
        /// <param name="pDescrizioneOperazione">Il nome dell'operazione intrapresa</param>
        /// <returns></returns>
        public CEsitoOperazione StartOperazioneSync(string pDescrizioneOperazione)
        {
            try
            {
                // If busy, the check's error is returned unchanged; otherwise the named operation
                // is marked as running and the same ok result is returned.
                CEsitoOperazione esitoVerifica = this.VerificaSeOperazioniInCorso();
                if (esitoVerifica.esito != EsitoOperazioneEnum.ok)
                {
                    return esitoVerifica;
                }
                this.SettaOperazioneInCorso(pDescrizioneOperazione);
                return esitoVerifica;
            }
            catch (Exception e)
            {
                // Any exception is logged at per_utente level and turned into an error result
                // instead of propagating.
                this._host.logWriter?.LogWrite($"Errore imprevisto in {MethodBase.GetCurrentMethod()} - {e}", LogGravitaEnum.per_utente);
                return CEsitoOperazione<bool>.CreaEsitoErrore("Errore imprevisto in '" + CUtility.GetFunzioneChiamante("StartOperazioneSync") + "' - '" + e.ToString() + "'");
            }

        }

        /// <summary>
        /// Inizializza il browser senza navigare alcun url, usabile anche se il browser è già stato inizializzato
        /// </summary>
        /// <returns></returns>
        public async Task<CEsitoOperazione> VerificaSeBrowserPronto()
        {

            CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.ok, "Verifica se browser pronto");

            try
            {

                // Every instance passes the environment from the shared factory, so repeat calls
                // on a control that is already set up pass it the same environment.
                CoreWebView2Environment _environ = await CWebView2EvnFactory.GetSharedEnvironmentAsync();
                await _webBrowser.EnsureCoreWebView2Async(_environ);
                return esito;

            }
            catch (Exception ex)
            {
                // Failures come back in the result object instead of as an exception.
                esito.AssegnaEsitoDaEccezione(ex, "Errore inizializzazione browser");
                return esito;
            }
        }

        public void ApriDebugConsole()
        {
            try
            {
                // CoreWebView2 is null before initialization, so a call made too early throws here
                // and is only logged.
                this._webBrowser.CoreWebView2.OpenDevToolsWindow();
            }
            catch (Exception ex)
            {

                this._logWriter?.LogWrite("Errore durante apertura debug console " + ex.Message, LogGravitaEnum.errore);

            }
        }

        public async Task<CEsitoOperazione> InizializzaWebBrowser()
        {
            // Its description is kept only on the early 'already initialized' and failure paths;
            // success returns a new result.
            CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.ok, "Inizializza webBrowser");

            try
            {

                // Re-initialization is skipped when a core already exists, unless the options
                // force it. Forcing it keeps a single subscription per event handler and adds the
                // document-created script only once per core.
                bool coreGiaPresente = _webBrowser.CoreWebView2 != null;
                // An avviso here means nothing was changed on the existing core.
                if (_webBrowser.CoreWebView2 != null && !(Opzioni.AncheSeGiaIstanziato))
                {
                    esito.AssegnaEsito(EsitoOperazioneEnum.avviso, "Browser già inizializzato");
                    return esito;
                }

                // The runtime folder given by CUtility is created if missing; the Preferences file
                // checked later lives inside it.
                if (!System.IO.Directory.Exists(CUtility.GetPercorsoRuntimeWebView2()))
                {
                    System.IO.Directory.CreateDirectory(CUtility.GetPercorsoRuntimeWebView2());
                }
                // inizializzazione browser

                await this.VerificaSeBrowserPronto();

                if (Opzioni.SvuotaCache)
                {
                    // Sends the DevTools protocol command Network.clearBrowserCache with an empty
                    // parameter object; this empties the HTTP cache, not cookies.
                    await _webBrowser.CoreWebView2.CallDevToolsProtocolMethodAsync("Network.clearBrowserCache", "{}");
                }



                // Aggiornamento automatico Address Bar
                _webBrowser.CoreWebView2.WebMessageReceived -= UpdateAddressBar;
                // The document-created script added below posts document.URL, which arrives in
                // UpdateAddressBar and is passed on as UrlCambiato.
                _webBrowser.CoreWebView2.WebMessageReceived += UpdateAddressBar;
                _webBrowser.NavigationStarting -= WebBrowser_NavigationStarting;
                // NavigationStarting and SourceChanged both report the control's Source, so one
                // navigation can raise UrlCambiato several times, together with the web message
                // above.
                _webBrowser.NavigationStarting += WebBrowser_NavigationStarting;

                // eventuale gestione reload pagina automatica
                _webBrowser.SourceChanged -= _webBrowser_SourceChanged;
                _webBrowser.SourceChanged += _webBrowser_SourceChanged;

                // Runs JavaScript on every page load to send the current URL back to the host and post it along with an object.
                if (!coreGiaPresente)
                {
                    // Runs before the page's own scripts on each new document and posts the URL as
                    // a plain string, which is the form TryGetWebMessageAsString in
                    // UpdateAddressBar reads.
                    await _webBrowser.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(
                        "window.chrome.webview.postMessage(window.document.URL);"); ;
                }

                // Applied on every run, so a forced re-initialization also restores these settings
                // if they were changed.
                _webBrowser.CoreWebView2.Settings.IsStatusBarEnabled = true;
                _webBrowser.CoreWebView2.Settings.AreDefaultContextMenusEnabled = true;
                _webBrowser.CoreWebView2.Settings.AreDevToolsEnabled = true;
                _webBrowser.CoreWebView2.Settings.IsScriptEnabled = true;

                if (Opzioni.DebugConsole)
                {
                    _webBrowser.CoreWebView2.OpenDevToolsWindow();
                }

                // Returns a new ok result, so on success the caller does not get the description
                // set on esito at the top.
                return new CEsitoOperazione(EsitoOperazioneEnum.ok);

            }
            catch (Exception ex)
            {

                this._logWriter?.LogWrite($"Errore imprevisto in {nameof(InizializzaWebBrowser)}: {ex}", LogGravitaEnum.dettagliato);
                esito.AssegnaEsitoDaEccezione(ex, "Errore inizializzazione browser");
                return esito;

            }
        }

        public async Task<bool> querySelectorAllClick(string pID)
        {
            try
            {
                // Single quotes in the selector are escaped so it stays inside the JavaScript
                // string literal; only the first match is clicked.
                string script = "document.querySelectorAll('" + pID.Replace("'", "\\'") + "')[0].click();";
                await _webBrowser.ExecuteScriptAsync(script);
                // true only means the script call returned; it does not show that an element
                // existed or was clicked.
                return true;
            }
            catch (Exception e)
            {
                this._logWriter?.LogWrite($"Errore imprevisto in {CUtility.GetFunzioneChiamante(nameof(querySelectorAllClick))}: {e}", LogGravitaEnum.dettagliato);
            }
            return false;
        }



        /// <summary>
        /// async void event handler: WebView2 does not wait for it, so the delays below run after
        /// the event has been delivered, and the rethrow at the end does not reach any awaiting
        /// caller.
        /// </summary>
        private async void UpdateAddressBar(object sender, CoreWebView2WebMessageReceivedEventArgs args)
        {
            try
            {


                String uri = args.TryGetWebMessageAsString();
                this._logWriter?.LogWrite($"URL Cambiato: {uri}", LogGravitaEnum.dettagliato);

                // Raised before the special cases, so subscribers see every posted URL, including
                // the two pages handled below.
                this.UrlCambiato?.Invoke(this, uri);

                // Exact, case-sensitive string match, so the same page with a query string or
                // other casing skips this branch.
                if (uri == "https://ivaservizi.agenziaentrate.gov.it/common/fc-static-web/error-login.html")
                {
                    // idle automatico e click su reload
                    await Task.Delay(1000);
                    await this.querySelectorAllClick("a");

                }

                // This branch only logs an error and pauses one second; the URL is still echoed
                // back afterwards.
                if (uri == "https://telematici.agenziaentrate.gov.it/Servizi/CloseSession.jsp")
                {
                    this._logWriter?.LogWrite($"Attenzione, il sito Ade ha risposto con un errore di sessione non valida. " + uri, LogGravitaEnum.errore);
                    await Task.Delay(1000);
                }

                // Sends the URL back to the page as a string web message; scripts listening on
                // window.chrome.webview receive it.
                _webBrowser.CoreWebView2.PostWebMessageAsString(uri);
            }
            catch (Exception ex)
            {
                this._logWriter?.LogWrite($"Errore imprevisto in {CUtility.GetFunzioneChiamante(nameof(UpdateAddressBar))} {ex}", LogGravitaEnum.errore);
                throw;
            }
        }

        private void _webBrowser_SourceChanged(object? sender, CoreWebView2SourceChangedEventArgs e)
        {
            // Reports the control's Source after the change. Source is a Uri, so ToString returns
            // its normalized form, for example a bare host gains a trailing slash.
            this.UrlCambiato?.Invoke(this, _webBrowser.Source.ToString());
        }

        private void WebBrowser_NavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // Reads the control's Source property, not e.Uri, the target carried by the event
            // arguments.
            this.UrlCambiato?.Invoke(this, _webBrowser.Source.ToString());
        }

        public string GetTestoVersioneWebView2()
        {
            // recuperare versione di webview2 per confrontarla con bug conosciuti
            string sorgente = "Caronte";
            // Picks one of two label strings from the static CIstanzaScraping.eseguitoDaObridex
            // flag. The version is appended in brackets only when GetVersioneWebView2 returns
            // text; otherwise the result is just 'Browser ' plus the label.
            if (CIstanzaScraping.eseguitoDaObridex == true)
            {
                sorgente = "Obridex";
            }

            string testoVersione = this.GetVersioneWebView2();
            if (!string.IsNullOrEmpty(testoVersione))
            {
                testoVersione = " (webView2 version: " + testoVersione + ")";
            }
            else
            {
                testoVersione = "";
            }
            return $"Browser {sorgente}" + testoVersione;

        }

        public async Task<bool> NavigaEAttendiPagina(string pUrl, int pTimeoutSeconds = 30)
        {

            this._logWriter?.LogWrite($"NavigaEAttendiPagina {pUrl}", LogGravitaEnum.dettagliato);

            // Initialization runs on every call. With AncheSeGiaIstanziato false an existing core
            // is left as is, so after the first call this returns quickly with an avviso.
            CEsitoOperazione esitoInit = await this.InizializzaWebBrowser();
            if (esitoInit.IsErrore)
            {
                return false;
            }

            bool navigazioneCompletata = false;

            // Exact string comparison with the current Source: a target without the trailing slash
            // that Source carries does not match, so the page is loaded and awaited again. A match
            // returns true at once without reloading.
            if (pUrl == _webBrowser.CoreWebView2.Source)
            {
                return true;
            }
            var tempoStart = DateTime.Now;

            EventHandler<CoreWebView2DOMContentLoadedEventArgs> eventHandlerDOMNavigationCompleted = null;
            EventHandler<CoreWebView2NavigationCompletedEventArgs> eventHandlerNavigationCompleted = null;

            // A static flag chooses the completion signal. DOMContentLoaded fires once the HTML is
            // parsed, NavigationCompleted after the full load. Only the NavigationCompleted path
            // checks for failure.
            if (CIstanzaScraping.usaAttesaDOMInveceDiCompleted)
            {
                // Subscribe to the DOMContentLoaded event
                eventHandlerDOMNavigationCompleted = (sender, e) =>
                {
                    // The lambda captures navigazioneCompletata, so setting it here ends the
                    // polling loop below; the handler then removes itself so it runs only once.
                    navigazioneCompletata = true;
                    string url = ((CoreWebView2)sender).Source;
                    this._logWriter?.LogWrite($"URL completato: {url}", LogGravitaEnum.dettagliato);
                    _webBrowser.CoreWebView2.DOMContentLoaded -= eventHandlerDOMNavigationCompleted;
                };

                _webBrowser.CoreWebView2.DOMContentLoaded -= eventHandlerDOMNavigationCompleted;
                _webBrowser.CoreWebView2.DOMContentLoaded += eventHandlerDOMNavigationCompleted;
            }
            else
            {
                // Subscribe to the NavigationCompleted event
                eventHandlerNavigationCompleted = (sender, e) =>
                {
                    // A failed navigation is only logged and leaves the flag false, so the loop
                    // keeps waiting for a later successful completion or the timeout.
                    if (e.IsSuccess == true)
                    {
                        navigazioneCompletata = true;

                        // Unsubscribe from the event to prevent memory leaks
                        Uri validUri = ((WebView2)sender).Source;
                        this._logWriter?.LogWrite($"URL completato: {validUri.ToString()}", LogGravitaEnum.dettagliato);
                        _webBrowser.NavigationCompleted -= eventHandlerNavigationCompleted;
                        return;
                    }
                    this._logWriter?.LogWrite($"Errore in WebBrowser_NavigationCompleted per la pagina : {pUrl} errore: {e.WebErrorStatus}", LogGravitaEnum.dettagliato);
                };

                _webBrowser.NavigationCompleted -= eventHandlerNavigationCompleted;
                _webBrowser.NavigationCompleted += eventHandlerNavigationCompleted;
            }
            // Navigate is called only after the handler is attached, so a completion that arrives
            // quickly is not missed.
            _webBrowser.CoreWebView2.Navigate(pUrl);



            // Asynchronously wait for the flag to be set by the event handler
            // Durante l'attesa effettuo ciclo di attesa in start così non blocco la messagequeue
            while (!navigazioneCompletata)
            {
                // IsCancellationRequested is already true, so ThrowIfCancellationRequested throws
                // OperationCanceledException and the caller sees an exception, not false.
                if ((_cancellationToken != null) && _cancellationToken.IsCancellationRequested == true)
                {
                    this._logWriter?.LogWrite($"NavigaEAttendiPagina interrotta con cancellationToken", LogGravitaEnum.dettagliato);

                    _cancellationToken.Token.ThrowIfCancellationRequested();

                    // Uscita di default
                    return false;
                }
                if (navigazioneCompletata)
                {
                    break;
                }
                // Polls every 100 ms without blocking the UI thread; with the default 30 s timeout
                // that comes to about 300 checks.
                await CUtility.AttesaNonBloccante(100);
                if ((DateTime.Now - tempoStart).TotalSeconds > pTimeoutSeconds)
                {
                    // On timeout the handler for whichever event was chosen is removed so it
                    // cannot set the flag later, the host reports the anomaly, and false is
                    // returned.
                    if (CIstanzaScraping.usaAttesaDOMInveceDiCompleted)
                    {
                        _webBrowser.CoreWebView2.DOMContentLoaded -= eventHandlerDOMNavigationCompleted;
                    }
                    else
                    {
                        _webBrowser.NavigationCompleted -= eventHandlerNavigationCompleted;
                    }
                    this._host.SegnalaAnomalia("Timeout raggiunto durante l'attesa della pagina con url " + pUrl);
                    break;
                }
            }

            this._logWriter?.LogWrite($"NavigaEAttendiPagina {pUrl}....Finito.", LogGravitaEnum.dettagliato);
            return navigazioneCompletata;
        }
        /// <summary>
        /// Restituisco risultato prima di finire la pagina
        /// </summary>
        /// <param name="pUrl"></param>
        /// <param name="pTimeoutSeconds"></param>
        /// <returns></returns>
        public async Task<bool> NavigaVersoPagina(string pUrl, int pTimeoutSeconds = 30)
        {

            // Same initialization and same-URL shortcut as NavigaEAttendiPagina, but returns true
            // as soon as Navigate is called, before the page has loaded.
            CEsitoOperazione esitoInit = await this.InizializzaWebBrowser();
            if (esitoInit.IsErrore)
            {
                return false;
            }


            if (pUrl == _webBrowser.CoreWebView2.Source)
            {
                return true;
            }

            _webBrowser.CoreWebView2.Navigate(pUrl);

            return true;
        }

        public string GetPercorsoFilePreferenzeWebView2()
        {
            // Points at the Preferences JSON of the Default profile in the EBWebView data folder
            // under the runtime path. The backslashes in the literal fit Windows paths.
            return Path.Combine(CUtility.GetPercorsoRuntimeWebView2(),
                                "EBWebView\\Default\\Preferences");
        }

        public string getCurrentUrl()
        {

            if (_webBrowser.CoreWebView2 == null)
            {
                return "";
            }
            return _webBrowser.CoreWebView2?.Source?.ToString() ?? "";

        }

        public bool VerificaPreferenzeBrowser(bool pMessaggiErrore = true)
        {

            // With pMessaggiErrore true each failure also shows a blocking message box;
            // AttendiFineDownload passes false so its check stays silent.
            if (System.IO.File.Exists(this.GetPercorsoFilePreferenzeWebView2()) == false)
            {
                if (pMessaggiErrore == true)
                {
                    MessageBox.Show("Non trovato file preferenze in " + this.GetPercorsoFilePreferenzeWebView2());
                }
                return false;
            }
            // Leggi il contenuto del file JSON
            string jsonString = File.ReadAllText(this.GetPercorsoFilePreferenzeWebView2());
            JObject jsonObject = JObject.Parse(jsonString);

            // Accedi a 'automatic_downloads' dentro "exceptions"
            var automaticDownloads = jsonObject["profile"]?["content_settings"]?["exceptions"]?["automatic_downloads"] as JObject;

            // ora verifico se ci sono url che non appaiono nelle eccezioni
            string urlDaVerificareInPreferences = "";
            // The key depends on the page. A current URL containing 'ivaservizi' selects the first
            // key; anything else selects the second, including the empty URL returned before
            // initialization. Keys are an https origin with port followed by ',*'.
            if (this.getCurrentUrl().Contains("ivaservizi"))
            {
                urlDaVerificareInPreferences = "https://ivaservizi.agenziaentrate.gov.it:443,*";
            }
            else
            {
                urlDaVerificareInPreferences = "https://dichiarazioneprecompilata.agenziaentrate.gov.it:443,*";
            }

            if (automaticDownloads == null || !automaticDownloads.ContainsKey(urlDaVerificareInPreferences))
            {
                if (pMessaggiErrore == true)
                {
                    MessageBox.Show("Non trovate eccezioni/permessi per abilitare automaticamente il download dei file relativi ai siti dell'agenzia delle entrate nel file di preferenze in " + this.GetPercorsoFilePreferenzeWebView2());
                }
                return false;

            }
            return true;
        }


        public async Task<CEsitoOperazione> AttendiFineDownload(string pPrefissoNomeFile, string pNomeCartellaPersonalizzata = "", int pTimeoutSeconds = 120, bool pSalvaPdfFattura = false)
        {

            // Shared with the download callbacks: they store the error on interruption and the
            // saved path in datoAggiuntivo, and the method returns this object after the wait.
            CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.ok);
            CEsitoOperazione esitoInit = await this.InizializzaWebBrowser();
            if (esitoInit.IsErrore)
            {
                return new CEsitoOperazione(EsitoOperazioneEnum.errore);
            }
            bool downloadCompletato = false;

            // A local function, not a lambda, so it can remove itself from DownloadStarting by
            // name. It handles every download that starts while it is attached.
            void eventHandlerDownload(object sender, CoreWebView2DownloadStartingEventArgs args)
            {
                this._logWriter?.LogWrite($"DownloadStarting...", LogGravitaEnum.dettagliato);

                // Ottieni riferimento a CoreWebView2DownloadOperation quando lo stato cambia
                CoreWebView2DownloadOperation downloadOp = args.DownloadOperation;
                // StateChanged is attached per download. Both Completed and Interrupted set
                // downloadCompletato, so the wait loop ends either way. An interrupted download
                // sets esito to error.
                downloadOp.StateChanged += async (sender2, args2) =>
                {
                    this._logWriter?.LogWrite($"StateChanged...", LogGravitaEnum.dettagliato);

                    switch (downloadOp.State)
                    {
                        case CoreWebView2DownloadState.InProgress:
                            this._logWriter?.LogWrite($"Download StateChanged: InProgress", LogGravitaEnum.dettagliato);
                            break;

                        // Completion sets the flag that ends the wait loop and detaches the
                        // DownloadStarting handler, so later downloads go back to WebView2's
                        // default handling.
                        case CoreWebView2DownloadState.Completed:
                            this._logWriter?.LogWrite($"Download StateChanged: Completed", LogGravitaEnum.dettagliato);
                            downloadCompletato = true;
                            this._logWriter?.LogWrite($"download completato " + Path.GetFileName(args.ResultFilePath), LogGravitaEnum.successo);

                            _webBrowser.CoreWebView2.DownloadStarting -= eventHandlerDownload;
                            args.Handled = true;//ok sono riuscito a controllare la destinazione del file

                            this._logWriter?.LogWrite($"copio fattura firmata", LogGravitaEnum.dettagliato);

                            break;

                        case CoreWebView2DownloadState.Interrupted:
                            // The interrupt reason is logged here and copied into esito's
                            // description below, so the caller gets an error result.
                            this._logWriter?.LogWrite($"Download StateChanged: Interrupted, reason: " + downloadOp.InterruptReason, LogGravitaEnum.errore);
                            esito.esito = EsitoOperazioneEnum.errore;
                            esito.descrizione = "Download interrotto: " + downloadOp.InterruptReason;
                            downloadCompletato = true;                            
                            this._logWriter?.LogWrite($"download interrotto!", LogGravitaEnum.dettagliato);
                            _webBrowser.CoreWebView2.DownloadStarting -= eventHandlerDownload;

                            break;

                    }
                };

                // Garantisco che, se eseguo operazioni asincrone, non torno l'esecuzione al chiamante perchè non ho ancora destinazione file definita
                var deferral = args.GetDeferral();

                // Posting ensures that the continuation is scheduled on the
                // UI thread, since the DownloadStarting event happens on a
                // thread other than the UI thread.
                System.Threading.SynchronizationContext.Current.Post((_) =>
                {
                    // Disposing the deferral at the end of this block completes it. That tells
                    // WebView2 that Handled and ResultFilePath are final, and the download waits
                    // until then.
                    using (deferral)
                    {
                        // By default, WebView2 will save the file to the Downloads 
                        // folder with its suggested name. Specifying a ResultFilePath 
                        // prevents the download dialog from opening and lets you 
                        // save to an arbitrary location.
                        args.Handled = true;

                        // The new name is the prefix, four underscores, then the suggested file
                        // name: prefix 'F001' with a suggested path ending in fattura.pdf gives
                        // 'F001____fattura.pdf'.
                        string prefissoNomeFile = pPrefissoNomeFile + "____";
                        string newFileName = prefissoNomeFile + Path.GetFileName(args.ResultFilePath);

                        // accedo a opzioni e salvo cambiando la destinazione del file
                        string percorsoDownloadFiles = Path.Combine(this.Opzioni.CartellaDownloadFiles, "");

                        // OPZIONE PER CREARE CARTELLA CON NOME CONDOMINIO
                        if (this.Opzioni.SeparaInCartellePerCondominio == true)
                        {
                            // With per-folder separation the caller's folder replaces the base
                            // folder entirely; it is not combined with CartellaDownloadFiles.
                            percorsoDownloadFiles = Path.Combine(pNomeCartellaPersonalizzata, "");
                        }


                        if (System.IO.Directory.Exists(percorsoDownloadFiles) == false)
                        {
                            System.IO.Directory.CreateDirectory(percorsoDownloadFiles);
                        }

                        string percorsoFile = Path.Combine(percorsoDownloadFiles, newFileName);
                        // elimino vecchio file se esiste
                        if (File.Exists(percorsoFile))
                        {
                            // An existing file with the same name is deleted first so the download
                            // can be written to that exact path.
                            File.Delete(percorsoFile);
                        }


                        args.ResultFilePath = percorsoFile;

                        // Set inside the posted callback; the caller sees this path because the
                        // method returns only after the download state has changed.
                        esito.datoAggiuntivo = percorsoFile;
                    }
                }, null);


            }
            var tempoStart = DateTime.Now;

            bool forzaturaBrowserVisibile = false;


            // Attached after initialization and before the wait, so only downloads that start from
            // this point on are redirected.
            _webBrowser.CoreWebView2.DownloadStarting += eventHandlerDownload;

            // If the preferences lack the automatic-download exception, the host window is shown
            // during the wait. It is hidden again afterwards unless MostraBrowser is set.
            if (this.VerificaPreferenzeBrowser(false) == false)
            {
                forzaturaBrowserVisibile = true;
                this._host.Show();
            }

            // Ends on Completed or Interrupted, since both set downloadCompletato. Cancellation is
            // checked every 100 ms, and the loop gives up after pTimeoutSeconds, 120 by default.
            while (!downloadCompletato)
            {
                if ((_cancellationToken != null) && _cancellationToken.IsCancellationRequested == true)
                {

                    esito.esito = EsitoOperazioneEnum.avviso;
                    esito.descrizione = "AttendiFineDownload interrotta dall'utente";
                    this._logWriter?.LogWrite(esito.descrizione, LogGravitaEnum.dettagliato);

                    _cancellationToken.Token.ThrowIfCancellationRequested();

                    // Uscita di default
                    return esito;
                }
                if (downloadCompletato)
                {
                    break;
                }
                await CUtility.AttesaNonBloccante(100);
                if ((DateTime.Now - tempoStart).TotalSeconds > pTimeoutSeconds)
                {
                    // On timeout the handler is detached so a late download is no longer
                    // redirected, and the error is reported through the host.
                    _webBrowser.CoreWebView2.DownloadStarting -= eventHandlerDownload;
                    esito.esito = EsitoOperazioneEnum.errore;
                    esito.descrizione = "Timeout raggiunto durante l'attesa del download di un file";
                    this._host.SegnalaAnomalia(esito.descrizione);

                    return esito;
                }
            }

            // Runs only when the window was forced visible, and adds a 3-second pause after
            // hiding.
            if (forzaturaBrowserVisibile == true)
            {
                forzaturaBrowserVisibile = false;
                if (this.Opzioni.MostraBrowser == false)
                {
                    this._host.Hide();
                }
                // una pausa dopo aver mostrato e nascosto per dare modo al sito di abilitarsi
                await Task.Delay(3000);
            }
            return esito;
        }

        /// <summary>
        /// Attende che l'elemento sia visibile a schermo con timeout 
        /// </summary>
        /// <param name="pID"></param>
        /// <param name="pTimeoutSeconds"></param>
        /// <returns>true se l'elemento è diventato visibile, false se allo scadere del timeout non è ancora visibile</returns>
        public async Task<bool> WaitForVisibility(string pID, int pTimeoutSeconds = 30)
        {

            // Each pass runs one querySelectorAll probe with no added delay, so the polling rate
            // is set only by the script round-trip. The last probe decides the result, even when
            // the timeout check stops the loop right after it.
            var tempoStart = DateTime.Now;
            bool risultato = false;
            while (!risultato)
            {
                if ((_cancellationToken != null) && _cancellationToken.IsCancellationRequested == true)
                {
                    this._logWriter?.LogWrite($"WaitForVisibility interrotta con cancellationToken", LogGravitaEnum.dettagliato);

                    _cancellationToken.Token.ThrowIfCancellationRequested();

                    // Uscita di default
                    return false;
                }

                risultato = await this.querySelectorAll(pID);

                if ((DateTime.Now - tempoStart).TotalSeconds > pTimeoutSeconds)
                {
                    this._logWriter?.LogWrite("Timeout raggiunto durante l'attesa dell'elemento con id " + pID, LogGravitaEnum.dettagliato);
                    break;
                }
            }
            return risultato;
        }

        /// <summary>
        /// Attende che l'elemento sia visibile a schermo con timeout, senza chiudere il browser
        /// Interrompe attesa se l'utente ha chiuso la finestra del browser
        /// </summary>
        /// <param name="pID"></param>
        /// <param name="pTimeoutSeconds"></param>
        /// <returns>true se l'elemento è diventato visibile, false se allo scadere del timeout non è ancora visibile</returns>
        public async Task<bool> WaitForVisibilityConCheckChiusuraBrowser(string pID, int pTimeoutSeconds = 30)
        {

            // Same loop as WaitForVisibility, plus a check of the host window after the timeout
            // test on every pass.
            var tempoStart = DateTime.Now;
            bool risultato = false;
            while (!risultato)
            {
                if ((_cancellationToken != null) && _cancellationToken.IsCancellationRequested == true)
                {
                    this._logWriter?.LogWrite($"WaitForVisibility interrotta con cancellationToken", LogGravitaEnum.dettagliato);

                    _cancellationToken.Token.ThrowIfCancellationRequested();

                    // Uscita di default
                    return false;
                }

                risultato = await this.querySelectorAll(pID);

                if ((DateTime.Now - tempoStart).TotalSeconds > pTimeoutSeconds)
                {
                    this._logWriter?.LogWrite("Timeout raggiunto durante l'attesa dell'elemento con id " + pID, LogGravitaEnum.dettagliato);
                    break;
                }
                // A host that is no longer visible cancels the shared token source, so every later
                // wait on this instance throws as soon as it checks cancellation; this call
                // returns the last probe's result.
                if (CheckFinestraBrowserAperta() == false)
                {
                    this._logWriter?.LogWrite("L'utente ha chiuso la finestra del browser", LogGravitaEnum.dettagliato);
                    this._cancellationToken?.Cancel();
                    break;
                }
            }
            return risultato;
        }

        private bool CheckFinestraBrowserAperta()
        {
            // Treats the host's visibility as the sign that the browser window is still open.
            return this._host.IsVisible;
        }

        /// <summary>
        /// Attende che la condizione sul risultato della funzione javascript indicata sia vera con timeout
        /// </summary>
        /// <param name="javascript"></param>
        /// <param name="funcComparer"></param>
        /// <param name="pTimeoutSeconds"></param>
        /// <returns>true se la condizione è diventata vera, false se allo scadere del timeout non lo è ancora</returns>
        public async Task<bool> WaitForCondition(string javascript, Func<string, bool> funcComparer, int pTimeoutSeconds = 30)
        {

            var tempoStart = DateTime.Now;
            bool risultato = false;
            string resultHtml = "";
            while (!risultato)
            {
                if ((_cancellationToken != null) && _cancellationToken.IsCancellationRequested == true)
                {
                    this._logWriter?.LogWrite($"WaitForCondition interrotta con cancellationToken", LogGravitaEnum.dettagliato);

                    _cancellationToken.Token.ThrowIfCancellationRequested();

                    // Uscita di default
                    return false;
                }

                // The comparer sees the value fetched on the previous pass. On the first pass it
                // gets an empty string, so a comparer that accepts '' returns true before any
                // script has run.
                risultato = funcComparer(resultHtml);

                // ExecuteScriptAsync returns JSON, so a string result arrives quoted and is
                // decoded here. A JSON null becomes null, and a number or boolean result makes
                // Deserialize<string> throw.
                resultHtml = await this.getBrowser().ExecuteScriptAsync(javascript);
                resultHtml = System.Text.Json.JsonSerializer.Deserialize<string>(resultHtml);

                if ((DateTime.Now - tempoStart).TotalSeconds > pTimeoutSeconds)
                {
                    this._logWriter?.LogWrite("Timeout raggiunto durante WaitForCondition " + javascript, LogGravitaEnum.dettagliato);
                    break;
                }
            }
            return risultato;
        }


        /// <summary>
        /// Attende che l'elemento sia visibile a schermo , e che la sua proprietà sia uguale a un certo valore (es pID = '#formSceltaQuadri'; pTextProperty = 'innerHTML'; pText = 'Click in questo punto per selezionare lo stampato relativo al quadro o al modello di cui visualizzare o stampare il contenuto')
        /// </summary>
        /// <param name="pID"></param>
        /// <param name="pTextProperty"></param>
        /// <param name="pText"></param>
        /// <param name="pTimeoutSeconds"></param>
        /// <returns>true se l'elemento è diventato visibile, false se allo scadere del timeout non è ancora visibile</returns>
        public async Task<bool> WaitForVisibilityText(string pID, string pTextProperty, string pText, int pTimeoutSeconds = 30)
        {

            // Polls querySelectorAllWithText without clicking; the match is a case-insensitive
            // substring test on the named property.
            var tempoStart = DateTime.Now;
            bool risultato = false;
            while (!risultato)
            {
                if ((_cancellationToken != null) && _cancellationToken.IsCancellationRequested == true)
                {
                    this._logWriter?.LogWrite($"WaitForVisibilityText interrotta con cancellationToken", LogGravitaEnum.dettagliato);

                    _cancellationToken.Token.ThrowIfCancellationRequested();

                    // Uscita di default
                    return false;
                }

                risultato = await this.querySelectorAllWithText(pID, pTextProperty, pText);

                if ((DateTime.Now - tempoStart).TotalSeconds > pTimeoutSeconds)
                {
                    this._logWriter?.LogWrite("Timeout raggiunto durante l'attesa dell'elemento con id " + pID + " con proprietà " + pTextProperty + " = " + pText, LogGravitaEnum.dettagliato);
                    break;
                }
            }
            return risultato;
        }



        /// <summary>
        /// Attende che l'elemento sia visibile a schermo con timeout o che sia visibile un elemento alternativo indicato 
        /// </summary>
        /// <param name="pID"></param>
        /// <param name="pIDAlternativo"></param>
        /// <param name="pTimeoutSeconds"></param>
        /// <returns></returns>
        public async Task<bool> WaitForVisibilityAlternativeValues(string pID, string pIDAlternativo, int pTimeoutSeconds = 30)
        {
            var tempoStart = DateTime.Now;
            bool risultato = false;
            bool risultatoAlternativo = false;
            // Ends as soon as either selector matches; both are probed on every pass.
            while (!(risultato || risultatoAlternativo))
            {
                if ((_cancellationToken != null) && _cancellationToken.IsCancellationRequested == true)
                {
                    this._logWriter?.LogWrite($"WaitForVisibilityAlternativeValues interrotta con cancellationToken", LogGravitaEnum.dettagliato);

                    _cancellationToken.Token.ThrowIfCancellationRequested();

                    // Uscita di default
                    return false;
                }

                risultato = await this.querySelectorAll(pID);
                risultatoAlternativo = await this.querySelectorAll(pIDAlternativo);

                if ((DateTime.Now - tempoStart).TotalSeconds > pTimeoutSeconds)
                {
                    // Unlike the single-selector wait, a timeout here is reported through the
                    // host, not only logged.
                    this._host.SegnalaAnomalia("Timeout raggiunto durante l'attesa dell'elemento con id " + pID + " oppure " + pIDAlternativo);
                    break;
                }
            }
            return (risultato || risultatoAlternativo);
        }

        /// <summary>
        /// Attende che sia visibile un elemento della lista indicata con timeout e restituisce l'indice dell'elemento visualizzato
        /// </summary>
        /// <param name="pIDs"></param>
        /// <param name="pTimeoutSeconds"></param>
        /// <returns></returns>
        public async Task<int> WaitForVisibility(List<string> pIDs, int pTimeoutSeconds = 30)
        {
            // Returns the index of the first selector found, scanning in list order: for ['#a',
            // '#b'] with only #b present it returns 1. The outer loop ends only through one of its
            // return statements.
            var tempoStart = DateTime.Now;
            bool risultato = false;
            bool risultatoAlternativo = false;
            while (!(risultato || risultatoAlternativo))
            {
                if ((_cancellationToken != null) && _cancellationToken.IsCancellationRequested == true)
                {
                    this._logWriter?.LogWrite($"WaitForVisibilityAlternativeValues interrotta con cancellationToken", LogGravitaEnum.dettagliato);

                    _cancellationToken.Token.ThrowIfCancellationRequested();

                    // Uscita di default
                    return -1;
                }
                // An empty list returns -1 at once instead of looping until the timeout.
                if (pIDs.Count == 0)
                {
                    return -1;
                }
                for (int i = 0; i < pIDs.Count; i++)
                {
                    string pID = pIDs[i];

                    // The timeout is tested before each probe, so a long list can time out
                    // part-way through a scan.
                    if ((DateTime.Now - tempoStart).TotalSeconds > pTimeoutSeconds)
                    {
                        this._host.SegnalaAnomalia("Timeout raggiunto durante l'attesa di un elemento nella lista");
                        return -1;
                    }

                    risultato = await this.querySelectorAll(pID);

                    if (risultato)
                    {
                        return i;
                    }
                }

            }
            return -1;
        }

        public async Task<bool> querySelectorAll(string pID)
        {
            // The script returns the match count as JSON text; '0' means no match, and 'null' is
            // also treated as not found.
            string risultatoScript = await _webBrowser.ExecuteScriptAsync("document.querySelectorAll('" + pID.Replace("'", "\\'") + "').length");
            return (risultatoScript != "0" && risultatoScript != "null");
        }

        public async Task<string> getTextContent(string pID)
        {
            // Reads textContent of the first match. The result is still JSON-encoded: the \n and
            // \t escape sequences are removed and the text trimmed, but the quotes stay, so
            // 'Totale' comes back as '"Totale"'.
            string risultatoScript = await _webBrowser.ExecuteScriptAsync("document.querySelectorAll('" + pID.Replace("'", "\\'") + "')[0].textContent");

            // 'null' is the JSON text for a null or undefined script value; it is mapped to an
            // empty string.
            if (risultatoScript == null || risultatoScript == "null")
            {
                risultatoScript = "";
            }
            risultatoScript = risultatoScript.Replace("\\n", "").Replace("\\t", "").Trim();
            return risultatoScript;
        }

        public async Task<string> getTextValue(string pID)
        {
            // Same processing as getTextContent, applied to the value property, so the JSON quotes
            // are kept here too.
            string risultatoScript = await _webBrowser.ExecuteScriptAsync("document.querySelectorAll('" + pID.Replace("'", "\\'") + "')[0].value");

            if (risultatoScript == null || risultatoScript == "null")
            {
                risultatoScript = "";
            }
            risultatoScript = risultatoScript.Replace("\\n", "").Replace("\\t", "").Trim();
            return risultatoScript;
        }



        public async Task<string> getCurrentUrlAsync()
        {
            // location.href is a string, so the JSON result is decoded to plain text here.
            string risultatoScript = await _webBrowser.ExecuteScriptAsync("location.href");
            return System.Text.Json.JsonSerializer.Deserialize<string>(risultatoScript);
        }



        /// <summary>
        /// Attende che la proprietà window.location di un documentocorrisponda a quella indicata con timeout
        /// </summary>
        /// <param name="targetUrl"></param>
        /// <param name="timeoutSeconds"></param>
        /// <returns>true se il window location del document ha raggiunto la url indicata</returns>
        public async Task<bool> WaitForUrl(string targetUrl, int timeoutSeconds = 30)
        {
            // Compares the whole URL case-insensitively, query and fragment included, every 100
            // ms; a difference of one trailing slash counts as a mismatch.
            var startTime = DateTime.Now;

            while (true)
            {
                if ((_cancellationToken != null) && _cancellationToken.IsCancellationRequested == true)
                {
                    this._logWriter?.LogWrite($"WaitForUrl interrotta con cancellationToken", LogGravitaEnum.dettagliato);

                    _cancellationToken.Token.ThrowIfCancellationRequested();

                    // Uscita di default
                    return false;
                }
                string currentUrl = await this.getCurrentUrlAsync();

                if (currentUrl.Equals(targetUrl, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                if ((DateTime.Now - startTime).TotalSeconds > timeoutSeconds)
                {
                    this._logWriter?.LogWrite("Timeout raggiunto durante l'attesa dell'URL: " + targetUrl, LogGravitaEnum.dettagliato);
                    return false;
                }
                await Task.Delay(100); // Attendi 100ms prima di controllare di nuovo
            }
        }

        /// <summary>
        /// Attende la presenza dell'elemento indicato e restituisce il suo contenuto (se entro il timeout)
        /// </summary>
        /// <param name="pID"></param>
        /// <param name="pTimeoutSeconds"></param>
        /// <returns>la proprietà textContent dell'elemento oppure vuoto se non trovato</returns>
        public async Task<String> WaitForGetTextContent(string pID, int pTimeoutSeconds = 30)
        {

            var tempoStart = DateTime.Now;
            string risultato = "";
            // Because getTextContent keeps JSON quotes, an element with empty text returns '""',
            // which is not empty and ends the loop. Only a null result keeps it polling.
            while (string.IsNullOrEmpty(risultato))
            {
                if ((_cancellationToken != null) && _cancellationToken.IsCancellationRequested == true)
                {
                    this._logWriter?.LogWrite($"WaitForVisibility interrotta con cancellationToken", LogGravitaEnum.dettagliato);

                    _cancellationToken.Token.ThrowIfCancellationRequested();

                    // Uscita di default
                    return "";
                }

                risultato = await this.getTextContent(pID);

                if ((DateTime.Now - tempoStart).TotalSeconds > pTimeoutSeconds)
                {
                    this._logWriter?.LogWrite("Timeout raggiunto durante l'attesa del textContent dell'elemento con id " + pID, LogGravitaEnum.dettagliato);
                    break;
                }
            }
            return risultato;
        }


        /// <summary>
        /// Verifica se presente l'elemento con id indicato, se indicato TRUE effettua anche click sull'elemento trovato
        /// </summary>
        /// <param name="pID"></param>
        /// <param name="pEffettuaClick"></param>
        /// <returns></returns>
        public async Task<bool> querySelectorAllWithText(string pID, string pTextProperty, string pText, bool pEffettuaClick = false)
        {
            // ATTENZIONE ES SUDDIVIZIONE IN DUE RIGHE DEL TESTO ->non verificato...
            pText = pText.ToLower();

            // The search text is lowercased and its quotes escaped because the script lowercases
            // each element's property and compares it inside a single-quoted literal.
            pText = pText.Replace("'", "\\'");

            // Placeholders are filled by string replacement. pTextProperty goes in as is, so it
            // must be a property name such as innerHTML or textContent. Only the first matching
            // element is clicked, because the loop breaks after it.
            string textScript = @"
					function findElementsWithText(){
						var elements = document.querySelectorAll('<<pID>>');
						var found = false;
						for ( var i = 0; i < elements.length; i++ ) {
							if ( elements[i].<<pTextProperty>>.toLowerCase().indexOf('<<pText>>') >= 0 ) {
								found = true;
								<<effettuaClick>>
								break;
							}
						}           
						return found;
					};

					findElementsWithText();
				"
            .Replace("<<pID>>", pID.Replace("'", "\\'"))
            .Replace("<<pTextProperty>>", pTextProperty)
            .Replace("<<pText>>", pText);

            if (pEffettuaClick == true)
            {
                textScript = textScript.Replace("<<effettuaClick>>", "elements[i].click();");
            }
            else
            {
                textScript = textScript.Replace("<<effettuaClick>>", "");
            }


            string res = await this.getBrowser().ExecuteScriptAsync(textScript);
            // The script returns a boolean, which ExecuteScriptAsync serializes as 'true' or
            // 'false'.
            return (res == "true");
        }

        /// <summary>
        /// Verifica presenza nel html di un testo indicato
        /// </summary>
        /// <param name="pTesto"></param>
        /// <returns></returns>
        public async Task<bool> CercaTestoInHtml(string pTesto)
        {
            // outerHTML comes back as a JSON string. Regex.Unescape turns its escapes back into
            // characters, and the two Remove calls strip the enclosing quotes before the
            // case-insensitive Contains.
            string htmlDocument = await _webBrowser.ExecuteScriptAsync($"document.documentElement.outerHTML;");
            string html = Regex.Unescape(htmlDocument);
            html = html.Remove(0, 1);
            html = html.Remove(html.Length - 1, 1);

            return html.ToLower().Contains(pTesto.ToLower());
        }


        /// <summary>
        /// Attende che l'html del documento contenga la stinga indicata con timeout
        /// </summary>
        /// <param name="pTesto"></param>
        /// <param name="pTimeoutSeconds"></param>
        /// <returns>true se l'html del documento contiene il testo indicato</returns>
        public async Task<bool> WaitForTextInHtml(string pTesto, int pTimeoutSeconds = 30)
        {
            // Each pass serializes the whole document through CercaTestoInHtml, so on large pages
            // that cost sets the polling rate.
            DateTime startTime = DateTime.Now;

            bool risultato = false;
            while (!risultato)
            {
                if ((_cancellationToken != null) && _cancellationToken.IsCancellationRequested == true)
                {
                    this._logWriter?.LogWrite($"WaitForTextInHtml interrotta con cancellationToken", LogGravitaEnum.dettagliato);

                    _cancellationToken.Token.ThrowIfCancellationRequested();

                    // Uscita di default
                    return false;
                }

                risultato = await CercaTestoInHtml(pTesto);



                if ((DateTime.Now - startTime).TotalSeconds > pTimeoutSeconds)
                {
                    this._logWriter?.LogWrite("Timeout raggiunto durante l'attesa in WaitForTextInHtml, Id: " + pTesto, LogGravitaEnum.dettagliato);
                    break;
                }
            }
            return risultato;
        }

        public async Task<string> GetTestoHtml()
        {
            // Returns the raw JSON-encoded result with its quotes and escapes, unlike
            // CercaTestoInHtml, which decodes it.
            return await _webBrowser.ExecuteScriptAsync($"document.documentElement.outerHTML;");
        }

        public async Task ImpostaTestoCampoForm(string pID, string pTesto)
        {

            // The value is written as a JSON string literal, so quotes and line breaks in the text
            // cannot break the script, and null is written as an empty string. The element is
            // found by getElementById, not by a selector.
            await _webBrowser.ExecuteScriptAsync($"document.getElementById('" + pID.Replace("'", "\\'") + "').value = " + System.Text.Json.JsonSerializer.Serialize(pTesto ?? "") + ";");


        }

        /// <summary>
        /// Imposta testo all'elemento con id indicato 
        /// </summary>
        /// <param name="pID"></param>
        /// <param name="pTesto"></param>
        /// <returns></returns>
        public async Task<bool> ImpostaTestoCampoFormQuerySelectorAll(string pID, string pTesto)
        {

            // Sets value on the first match of the selector. The method returns true once the call
            // completes, whether or not anything matched.
            string script = "document.querySelectorAll('" + pID.Replace("'", "\\'") + "')[0].value = " + System.Text.Json.JsonSerializer.Serialize(pTesto ?? "");
            await _webBrowser.ExecuteScriptAsync(script);
            return true;
        }
        public static Uri GetUri(string s)
        {
            Uri uri = null;
            try
            {
                uri = new UriBuilder(s).Uri;
            }
            catch (Exception ex)
            {
                MessageBox.Show("L'url digitato non è un Url valido: " + s);
            }

            return uri;
        }

        public async Task<bool> checkIfElementIsVisible(string pID)
        {
            // Reads only the inline style: display '' counts as visible, while 'none' or any other
            // inline value such as 'block' does not. More than one match also returns false.
            string script = @"
					function isVisible() {						
						var elements = document.querySelectorAll('<<pID>>');
						if (!elements) return false;
						if (elements.length > 1) return false; 
						var elem = elements[0];
						if (elem.style['display'] == 'none') return false;
						if (elem.style['display'] == '') return true;
						return false;
					};
					
					isVisible();
				"
           .Replace("<<pID>>", pID.Replace("'", "\\'"));

            string risultato = await this.getBrowser().ExecuteScriptAsync(script);
            return (risultato == "true");

        }

        /// <summary>
        /// Polls checkIfElementIsVisible, so an element hidden by a stylesheet but with no inline
        /// display value still counts as visible.
        /// </summary>
        public async Task<bool> WaitForUserVisibility(string pID, int pTimeoutSeconds = 30)
        {
            var tempoStart = DateTime.Now;
            bool risultato = false;
            while (!risultato)
            {
                if ((_cancellationToken != null) && _cancellationToken.IsCancellationRequested == true)
                {
                    this._logWriter?.LogWrite($"WaitForUserVisibility interrotta con cancellationToken", LogGravitaEnum.dettagliato);

                    _cancellationToken.Token.ThrowIfCancellationRequested();

                    // Uscita di default
                    return false;
                }

                risultato = await checkIfElementIsVisible(pID);

                if ((DateTime.Now - tempoStart).TotalSeconds > pTimeoutSeconds)
                {
                    this._logWriter?.LogWrite("Timeout raggiunto durante l'attesa in WaitForUserVisibility, Id: " + pID, LogGravitaEnum.dettagliato);
                    break;
                }
            }
            return risultato;
        }

        public CEsitoOperazione Autorizzazione()
        {
            // Starts as ok and becomes an error only when the key matches neither static key;
            // nothing is thrown, so callers must read esito.
            CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "Verifica autorizzazione");
            // verifico se il chiamante ha fornito o meno chiave temporanea
            if (this.Opzioni.ChiaveAutorizzazione != CGestoreBrowser.ChiaveMelreno && this.Opzioni.ChiaveAutorizzazione != CGestoreBrowser.ChiaveObridex)
            {
                esito.esito = EsitoOperazioneEnum.errore;
                esito.descrizione = "Non autorizzato. Non indicata chiave software valida.";
                this._host.SegnalaAnomalia(esito.descrizione);
            }
            return esito;

        }

    }



}
