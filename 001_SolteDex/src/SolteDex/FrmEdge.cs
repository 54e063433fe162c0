using SolteDex.Classi;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
namespace SolteDex
{
    /// <summary>
    /// Copiato da BrowserForm ma utilizzante Edge WebView2 e non piu CefSharp
    /// </summary>
    public partial class FrmEdge : Form, CodicePerDLL.IBrowserHost
    {
        /// <summary>
        /// Built in the constructor with this form as its argument; SegnalaAnomalia and every input
        /// check in the operation methods report their messages through it.
        /// </summary>
        public SolteDex.Classi.CUtility utility { get; set; }

        public Guid ChiaveAutorizzazione { get; set; } = Guid.Empty;

        /// <summary>
        /// Read-only access to the browser manager that the constructor creates once. Every
        /// operation method reaches the browser state through it: the operation claim, the
        /// completion flag, the shared options and the authorization check.
        /// </summary>
        public CodicePerDLL.CGestoreBrowser GestoreBrowser { get { return _gestoreBrowser; } }
        private CodicePerDLL.CGestoreBrowser _gestoreBrowser;

        /// <summary>
        /// IBrowserHost member that reports the form's Visible flag. This flag turns false when the
        /// user-close handler hides the window.
        /// </summary>
        public bool IsVisible { get { return this.Visible; } }
        /// <summary>
        /// The explicit interface Show calls Form.Show through base, so code that holds only the
        /// IBrowserHost interface can still display the window.
        /// </summary>
        void CodicePerDLL.IBrowserHost.Show() { base.Show(); }
        /// <summary>
        /// Inside the class, this.Hide() binds to the public Hide that the form inherits and not to
        /// this explicit interface member, so the call does not recurse.
        /// </summary>
        void CodicePerDLL.IBrowserHost.Hide() { this.Hide(); }

        /// <summary>
        /// Shared by all entry points. SetCancellationToken overwrites it at the start of each
        /// operation, the polling loops test it, and the managers receive its Token. It is null
        /// until the first SetCancellationToken call, so reading Token before that call would
        /// throw.
        /// </summary>
        private CancellationTokenSource cancellationToken { get; set; }
        /// <summary>
        /// Created in the constructor and also handed to the browser manager. The operation methods
        /// change its AttivaLogSuFile flag to the caller's value before they start their work.
        /// </summary>
        public Classi.CLogWriter logWriter { get; set; }

        /// <summary>
        /// Profilo disponibile per l'accesso usato per selezionare fra i cookie salvati disponibili per l'accesso ai servizi Agenzia Entrate
        /// </summary>
        public TipologiaUtenza_Enum TipoProfilo { get; set; }

        /// <summary>
        /// Exposes the WebView2 control that InitializeComponent creates to code outside the form.
        /// </summary>
        public Microsoft.Web.WebView2.WinForms.WebView2 BrowserControl { get { return webBrowser; } }

        /// <summary>
        /// Invia una segnalazione di anomalie al chiamante poiché la segnalazione sotto Edge che in alcuni casi
        /// non arriva mai al chiamante o arriva in ritardo
        /// </summary>
        /// <param name="pTestoAnomalia"></param>
        public void SegnalaAnomalia(string pTestoAnomalia)
        {
            // Forwards to the CUtility created in the constructor. Because utility has a public
            // setter, replacing it changes where these reports go.
            utility.SegnalaAnomalia(pTestoAnomalia);
        }

        public void MassimizzaFinestra()
        {
            // If the form is hidden, the window opens maximized the next time it is shown.
            WindowState = FormWindowState.Maximized;
        }

        public void SetCancellationToken(CancellationTokenSource pCancellationToken)
        {
            // A null argument is replaced by a new source that only this form and the browser
            // manager hold. As a result, cancellationToken.Token is always readable after this
            // method runs.
            cancellationToken = pCancellationToken;
            if (cancellationToken == null)
            {
                cancellationToken = new CancellationTokenSource();
            }
            // The browser manager receives the same source, so a cancellation made through either
            // one is seen both by the polling loops here and by the manager.
            GestoreBrowser.SetCancellationToken(cancellationToken);
        }

        public void SetTitolo(string pTitolo)
        {
            this.Text = pTitolo;
        }

        /// <summary>
        /// Questo metodo e' necessario per evitare che la chiusura del form comporti la fine
        /// del programma nel caso in cui il browser venga aperto per effettuare azioni dopo il riconoscimento dell'utente
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FrmEdge_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a close started by the user becomes a hide. Closes for other reasons, such as
            // Windows shutdown or Application.Exit, go ahead and dispose the form together with
            // its WebView2.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Cancelling the close keeps the form and its browser instance alive so that later
                // operations can reuse them. After the hide, IsVisible reports false.
                e.Cancel = true;
                (sender as Form).Hide();
            }
        }

        /// <summary>
        /// Imposta il titolo del form
        /// </summary>
        public void ImpostaTitoloForm()
        {

            // The static flag CIstanzaScraping.eseguitoDaObridex chooses which of the two labels
            // appears in the title.
            string tipoEsecuzione = CIstanzaScraping.eseguitoDaObridex ? "Obridex" : "Caronte";
            // When the version is null or empty, only the label is used, giving "Browser Caronte"
            // or "Browser Obridex". Otherwise the version is added in parentheses after the label.
            string webView2Version = GestoreBrowser.GetVersioneWebView2();
            if (!string.IsNullOrEmpty(webView2Version))
            {
                webView2Version = " (webView2 version: " + webView2Version + ")";
            }
            else
            {
                webView2Version = "";
            }
            this.SetTitolo("Browser " + tipoEsecuzione + webView2Version);
        }

        /// <summary>
        /// Mostra, eventualmente massimizzata, la finestra del browser
        /// </summary>
        /// <param name="pMassimizzata"></param>
        public void MostraFinestraBrowser(bool pMassimizzata = false, bool suAltroMonitor = false)
        {
            // The title is rebuilt on every call, so it always shows the WebView2 version that the
            // manager reports at that moment.
            ImpostaTitoloForm();

            // The form is shown only when it is hidden, so calling this again on a visible window
            // does not show it a second time.
            if (!Visible) this.Show();

            // With a single monitor the flag has no effect, and only the final window state below
            // is applied.
            if (suAltroMonitor && Screen.AllScreens.Length > 1)
            {
                Screen schermoAttuale = Screen.FromControl(this);
                // Picks the first screen in AllScreens whose device name differs from the current
                // one. With three monitors this is simply the first other entry in that list.
                Screen schermoAlt = Screen.AllScreens.FirstOrDefault(s => s.DeviceName != schermoAttuale.DeviceName);
                if (schermoAlt != null)
                {
                    // A manual start position makes the form keep the Location assigned below.
                    this.StartPosition = FormStartPosition.Manual;
                    // The Location and Size below are meant to place the window on the other
                    // screen, so a maximized window is first returned to Normal. The requested
                    // final state is applied after the move.
                    if (this.WindowState == FormWindowState.Maximized)
                    {
                        this.WindowState = FormWindowState.Normal;
                    }
                    // Processes the pending messages so the change of state is handled before the
                    // window is moved.
                    Application.DoEvents();
                    // Fills the working area of the other screen, which leaves out its taskbar. If
                    // the final state is Maximized, the window then maximizes on that screen.
                    this.Location = schermoAlt.WorkingArea.Location;
                    this.Size = schermoAlt.WorkingArea.Size;

                    // Processes the move and resize before the window state is changed again.
                    Application.DoEvents();
                }
            }

            // The state is always assigned, so a call with pMassimizzata set to false returns a
            // maximized window to Normal.
            this.WindowState = (pMassimizzata) ? FormWindowState.Maximized : FormWindowState.Normal;
            // BringToFront, Activate and Focus together raise the browser window above the others
            // and try to give it keyboard focus.
            this.BringToFront();
            this.Activate();
            this.Focus();
        }

        /// <summary>
        /// Naviga verso l'url impostato
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdNaviga_Click(object sender, EventArgs e)
        {
            // GetUri turns the typed text into a Uri. When it returns null, the click has no
            // effect.
            Uri uri= CodicePerDLL.CGestoreBrowser.GetUri(txtUrl.Text);
            if (uri != null)
            {
                // Setting Source starts a WebView2 navigation. Any later UrlCambiato event from
                // the manager overwrites the text box.
                webBrowser.Source = uri;
            }
           
        }

        #region Metodi che usano threads

        /// <summary>
        /// Nel caso il browser non risulta istanziato, prova ad istanziarlo
        /// se la pagina del browser era stata caricata (tramite usesavedcredentials, firimafacile o selezione certificato)
        /// non viene fatto nessun refresh
        /// </summary>
        /// <returns></returns>
        private async Task<bool> IstanziaBrowserSeNull()
        {
            try
            {
                // CoreWebView2 stays null until WebView2 initialization has finished, so this test
                // decides whether the manager must create it. An existing core is left as it is.
                if (webBrowser.CoreWebView2 == null)
                {
                    await GestoreBrowser.InizializzaWebBrowser();
                }
                return true;
            }
            catch (Exception e)
            {
                // The exception is logged at the detailed level and not rethrown. Callers learn of
                // the failure only through the false return value.
                logWriter.LogWrite(String.Format("Errore imprevisto in {0} : {1}", nameof(IstanziaBrowserSeNull), e), LogGravitaEnum.dettagliato);
                return false;
            }
        }
        #endregion
        /// <summary>
        /// A missing or unparsable key leaves ChiaveAutorizzazione as Guid.Empty. Note that the
        /// browser manager is given CGestoreBrowser.ChiaveObridex, not this value.
        /// </summary>
        public FrmEdge(string pChiaveAutorizzazione="")
        {

            // The controls must exist before the browser manager is built, because the manager
            // receives this form as its host.
            InitializeComponent();
            if (Guid.TryParse(pChiaveAutorizzazione, out Guid chiave))
            {
                ChiaveAutorizzazione = chiave;
            }
            else
            {
                ChiaveAutorizzazione = Guid.Empty;
            }
            // utility and logWriter are created before the manager, since the manager takes
            // logWriter as its logger.
            utility = new CUtility(this);
            logWriter = new CLogWriter("", "");

            // Attached in code rather than in the designer. Every instance therefore turns user
            // closes into hides.
            FormClosing += FrmEdge_FormClosing;

            // Starting options. Because the download folder is empty, OttieniFattureXMLSync
            // requires a folder argument unless a caller fills Opzioni.CartellaDownloadFiles
            // first. The browser also starts hidden, and the cache is not cleared.
            CodicePerDLL.CGestoreBrowser.COpzioniInizializzazione opzioniInit = new CodicePerDLL.CGestoreBrowser.COpzioniInizializzazione()
            {
                AncheSeGiaIstanziato = true,
                CartellaDownloadFiles = "",
                ChiaveAutorizzazione = CodicePerDLL.CGestoreBrowser.ChiaveObridex,
                MostraBrowser = false,
                SeparaInCartellePerCondominio = false,
                SvuotaCache = false
            };
            _gestoreBrowser = new CodicePerDLL.CGestoreBrowser(this, opzioniInit, logWriter);
            // Keeps the address box in step with each URL that the manager reports.
            _gestoreBrowser.UrlCambiato += _gestoreBrowser_UrlCambiato;
        }

        private void _gestoreBrowser_UrlCambiato(object sender, string e)
        {
            // Overwrites whatever the user may be typing in the address box.
            txtUrl.Text = e;
        }

        public void ImpostaZoom(double pZoom)
        {
            // A value of 1.0 means 100 percent. The operation methods use 0.7, which is 70
            // percent, when they display the browser.
            webBrowser.ZoomFactor = pZoom;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Writes the window state to standard output on every resize, for example "OnResize:
            // Maximized".
            Console.WriteLine("OnResize: " + WindowState.ToString());
        }

        #region Metodi per Obridex windows
        /// <summary>
        /// Estraggo fatture ricevute dal portale Agenzia Entrate. 
        /// Se il modulo di Obridex Windows si accorge che pDataDa e pDataA sono minori di una certa soglia (attualmente antecedenti al 01/02/2022)
        /// avrà già provveduto lui a scegliere le date a cui trovandosi mi richiederà solo di specificare le date dei singoli periodi
        /// </summary>
        /// <param name="pUserName"></param>
        /// <param name="pPassword"></param>
        /// <param name="pCodPin"></param>
        /// <param name="pCartellaDownloadFileFatture"></param>
        /// <param name="pDataDa">Non considerato se il return date from non risulta configurato</param>
        /// <param name="pDataA">Non considerato se il return date from non risulta configurato</param>
        /// <param name="pEstraiSoloListaCondomini"></param>
        /// <returns></returns>
        public CEsitoOperazione OttieniFattureXMLSync(string pUserName, string pPassword, string pCodPin,DateTime pDataDa, DateTime pDataA
            , List<string> pCondomini, List<string> pFiltroPivaFornitore, List<string> pFattureDaEscludere
            , CancellationTokenSource pCancellationToken
            , string pUtenteLicenza, string pPasswordLicenza, bool pAttivaGestioneLicenze
            , int pTempoMassimoInattivita = 30
            , List<string> plistaSdiEsclusi = null
            , bool pMostraBrowser = false, bool pAdesioneAutomaticaServizio = false, bool pEscludiSDITMax = true
            , bool pEstraiSoloListaCondomini = false
            , bool pCreaSottoCartellaCondominio = true
            , TipoLoginEnum pTipoLogin = TipoLoginEnum.conCredenziali
            , string pCartellaDownloadFileFatture = ""
            , bool pAttivaLogSuFile = true
            , bool pVerificaCondomini = false)
        {
            // The label passed to StartOperazioneSync depends on whether the caller wants only the
            // list of fiscal subjects or a full invoice download.
            string operazione = pEstraiSoloListaCondomini ? "Verifica incarichi" : "Scarico fatture AdE";

            CEsitoOperazione risultato = new CEsitoOperazione();

            // StartOperazioneSync claims the browser for this operation. If it refuses, its result
            // is returned before the try block, so ResetOperazioneInCorso is not called and any
            // operation already running keeps its claim.
            CEsitoOperazione esitoStart = GestoreBrowser.StartOperazioneSync(operazione);
            if (!esitoStart.IsOk) return esitoStart;

            // From this point on, every return runs the finally block that releases the claim.
            // This includes validation errors, cancellation and exceptions.
            try
            {
                // Verifico autorizzazione al servizio
                CEsitoOperazione esitoAuth = GestoreBrowser.Autorizzazione();
                // A non-ok authorization result is returned unchanged. In that case the return
                // happens before the cancellation source and the log flag are updated.
                if (esitoAuth.esito != EsitoOperazioneEnum.ok)
                {
                    return esitoAuth;
                }

                // This must run before a manager starts, because each manager is given
                // cancellationToken.Token. The field is null until the first call, so skipping
                // this step would make that read throw.
                SetCancellationToken(pCancellationToken);
                logWriter.AttivaLogSuFile = pAttivaLogSuFile;

                // Every login type other than conCredenziali is treated as SPID.
                GestoreBrowser.AutenticazioneConSPID = pTipoLogin != TipoLoginEnum.conCredenziali;
                // Username, password and PIN are checked only for credential login, and only when
                // Opzioni.AutenticazioneConCredenzialiCAFBPM is false.
                if (pTipoLogin == TipoLoginEnum.conCredenziali && !GestoreBrowser.Opzioni.AutenticazioneConCredenzialiCAFBPM)
                {
                    // Only empty strings fail this test. A null argument is not equal to "" and
                    // therefore passes.
                    if (pUserName == "" || pPassword == "" || pCodPin == "")
                    {
                        risultato.esito = EsitoOperazioneEnum.errore;
                        risultato.descrizione = "Inserire utente,password e codice pin.";
                        this.utility.SegnalaAnomalia(risultato.descrizione);
                        return risultato;
                    }
                }
                // Saved in the shared options before the manager starts, so the manager works with
                // the caller's choice.
                GestoreBrowser.Opzioni.MostraBrowser = pMostraBrowser;
                if (pMostraBrowser)
                {
                    // The zoom is set to 70 percent before the form is displayed.
                    ImpostaZoom(0.7);
                    this.Show();
                }

                Task<CEsitoOperazione> tOperazione;
                // Both managers are created whichever branch runs. After completion, the
                // verification manager is read for its listaCondomini.
                CGestoreVerificaIncarichi gestoreVerificaIncarichi = new CGestoreVerificaIncarichi(this);
                CGestoreFatture gestoreFatture = new CGestoreFatture(this);

                if (pEstraiSoloListaCondomini)
                {
                    logWriter.LogWrite("Inizio Estrazione Soggetti Fiscali associati", LogGravitaEnum.per_utente);
                    // The verification task receives the Token of the source set above, not
                    // pCancellationToken itself. A null argument therefore still produces a usable
                    // token.
                    tOperazione = gestoreVerificaIncarichi.VerificaIncarichi(pUserName, pPassword, pCodPin, cancellationToken.Token, pUtenteLicenza, pPasswordLicenza, pAttivaGestioneLicenze, pMostraBrowser);
                }
                else
                {
                    // A download folder passed as parameter replaces the one in the options; the
                    // parameter is only required when the options have none.
                    if (!string.IsNullOrEmpty(pCartellaDownloadFileFatture) || string.IsNullOrEmpty(GestoreBrowser.Opzioni.CartellaDownloadFiles))
                    {
                        // This point is reached with an empty argument only when the options hold
                        // no folder either, and the result is this error. An empty argument while
                        // the options already hold a folder skips the whole block and keeps that
                        // folder.
                        if (pCartellaDownloadFileFatture == "")
                        {
                            risultato.esito = EsitoOperazioneEnum.errore;
                            risultato.descrizione = "Specifica un percorso in cui scaricare le fatture";
                            this.utility.SegnalaAnomalia(risultato.descrizione);
                            return risultato;
                        }
                        GestoreBrowser.Opzioni.CartellaDownloadFiles = pCartellaDownloadFileFatture;
                    }

                    // Stored in the shared options, so later operations on this form inherit the
                    // value.
                    GestoreBrowser.Opzioni.SeparaInCartellePerCondominio = pCreaSottoCartellaCondominio;

                    // Both dates are written to the log in day/month/year form.
                    logWriter.LogWrite("Inizio Scarico Fatture dalla data " + pDataDa.ToString("dd/MM/yyyy")
                        + " alla data " + pDataA.ToString("dd/MM/yyyy"), LogGravitaEnum.per_utente);
                    gestoreFatture.aderisciAutomaticamenteServizio = pAdesioneAutomaticaServizio;
                    gestoreFatture.escludiSDITMax = pEscludiSDITMax;
                    // This branch runs only when pEstraiSoloListaCondomini is false, so the flag
                    // is always set to false here.
                    gestoreFatture.estraiSoloCondominiAmministrati = pEstraiSoloListaCondomini;


                    // TipoProfilo, the form's property, is passed as the user type that selects
                    // the saved profile.
                    tOperazione = gestoreFatture.OttieniFattureXML(pUserName, pPassword, pCodPin
                        , pDataDa, pDataA,
                        pCondomini, pFiltroPivaFornitore, pFattureDaEscludere,
                       cancellationToken.Token, pUtenteLicenza, pPasswordLicenza, pAttivaGestioneLicenze
                       , plistaSdiEsclusi
                       , pMostraBrowser
                       , pVerificaCondomini,
                       pTipologiaUtente: TipoProfilo);
                }

                // A busy loop on the calling UI thread. It blocks the caller until the browser
                // manager sets TaskConcluso, while Application.DoEvents keeps handling window
                // messages. The WebView2 control, and any continuation posted to the form's
                // synchronization context, need those messages in order to move forward.
                while (!GestoreBrowser.TaskConcluso)
                {
                    // Cancellation is checked before each pump. On cancellation the method returns
                    // operazioneAnnullata without waiting for tOperazione, and the finally block
                    // then resets the operation.
                    if (cancellationToken != null && cancellationToken.IsCancellationRequested)
                    {
                        risultato.esito = EsitoOperazioneEnum.errore;
                        risultato.descrizione = "Operazione '" + GestoreBrowser.OperazioneInCorso + "' interrotta";
                        risultato.codiceErrore = TipoErroreEnum.operazioneAnnullata;
                        this.utility.SegnalaAnomalia(risultato.descrizione);
                        return risultato;
                    }

                    // Without this pump, no work that depends on the UI thread's message queue
                    // could run while the loop spins.
                    Application.DoEvents();

                    // If TaskConcluso becomes true before the task is seen as complete, the loop
                    // stops and the empty result created at the top of the method is returned.
                    if (tOperazione.IsCompleted)
                    {
                        logWriter.LogWrite("Fine operazione " + GestoreBrowser.OperazioneInCorso, LogGravitaEnum.dettagliato);

                        // Result does not block here because the task has already completed. If
                        // the task faulted, Result throws an AggregateException, which leaves the
                        // method after the finally block runs.
                        risultato = tOperazione.Result;
                        if (pEstraiSoloListaCondomini)
                        {
                            // The fiscal subjects collected by the verification manager are
                            // attached to the result as extra data.
                            risultato.datoAggiuntivo = gestoreVerificaIncarichi.listaCondomini;
                        }
                        break;
                    }
                }

                return risultato;
            }
            finally
            {
                // Runs on every exit that follows a successful start, including exits caused by
                // exceptions.
                GestoreBrowser.ResetOperazioneInCorso();
            }
        }

        /// <summary>
        /// Estraggo i file F24 dal portale Agenzia Entrate nel periodo indicato
        /// </summary>
        /// <param name="pUserName"></param>
        /// <param name="pPassword"></param>
        /// <param name="pCodPin"></param>
        /// <param name="pDataDa"></param>
        /// <param name="pDataA"></param>
        /// <returns></returns>
        public CEsitoOperazione OttieniFileF24Sync(string pUserName, string pPassword, string pCodPin,string pPIVA, string pCOD_SEG
            , DateTime pDataDa, DateTime pDataA
            , TipoFileF24Enum pTipoFileRichiesto
            , FormatoFile pFormatoRisultato
            , CancellationTokenSource pCancellationToken
            , string pUtenteLicenza, string pPasswordLicenza, bool pAttivaGestioneLicenze
            , TipoLoginEnum pTipoLogin = TipoLoginEnum.conCredenziali
            , bool pMostraBrowser = false
            , bool pAttivaLogSuFile = true
            , int pTempoMassimoInattivita = 30)
        {
            string operazione = "Prelievo dati F24";
            CEsitoOperazione risultato = new CEsitoOperazione();

            CEsitoOperazione esitoStart = GestoreBrowser.StartOperazioneSync(operazione);
            if (!esitoStart.IsOk) return esitoStart;

            try
            {
                // Here the cancellation source and the log flag are set before authorization,
                // unlike in the invoice method. A refused authorization still replaces the shared
                // source.
                SetCancellationToken(pCancellationToken);
                logWriter.AttivaLogSuFile = pAttivaLogSuFile;

                // The log text takes the operation name from the browser manager, not from the
                // local variable.
                logWriter.LogWrite("Inizio " + GestoreBrowser.OperazioneInCorso
                + " dalla data " + pDataDa.ToString("dd/MM/yyyy")
                + " alla data " + pDataA.ToString("dd/MM/yyyy"), LogGravitaEnum.per_utente);


                CEsitoOperazione esitoAuth = GestoreBrowser.Autorizzazione();
                if (esitoAuth.esito != EsitoOperazioneEnum.ok)
                {
                    return esitoAuth;
                }


                // Only the SPID flag is set here. No credential check takes place in this method.
                GestoreBrowser.AutenticazioneConSPID = pTipoLogin != TipoLoginEnum.conCredenziali;

                // The form is shown without changing the zoom, unlike in the invoice and
                // delegation methods.
                if (pMostraBrowser)
                {
                    this.Show();
                }

                CGestoreFileF24 gestore = new CGestoreFileF24(this);
                // The task is started but not awaited. The loop below detects when it completes.
                Task<CEsitoOperazione> tOperazione = gestore.OttieniFileF24(pUserName, pPassword, pCodPin, pPIVA,pCOD_SEG
                , pDataDa, pDataA
                , pTipoFileRichiesto
                , pFormatoRisultato
                , cancellationToken.Token
               , pUtenteLicenza, pPasswordLicenza, pAttivaGestioneLicenze
               , pMostraBrowser);


                // The same polling loop as in OttieniFattureXMLSync: a cancellation check, then a
                // message pump, then a completion check.
                while (!GestoreBrowser.TaskConcluso)
                {
                    if (cancellationToken != null && cancellationToken.IsCancellationRequested)
                    {
                        risultato.esito = EsitoOperazioneEnum.errore;
                        risultato.descrizione = "Operazione '" + GestoreBrowser.OperazioneInCorso + "' interrotta";
                        risultato.codiceErrore = TipoErroreEnum.operazioneAnnullata;
                        this.utility.SegnalaAnomalia(risultato.descrizione);
                        return risultato;
                    }

                    Application.DoEvents();

                    if (tOperazione.IsCompleted)
                    {
                        logWriter.LogWrite("Fine operazione " + GestoreBrowser.OperazioneInCorso, LogGravitaEnum.dettagliato);
                        risultato = tOperazione.Result;
                        break;
                    }

                }

                return risultato;
            }
            finally
            {
                GestoreBrowser.ResetOperazioneInCorso();
            }
        }
        #endregion

        #region Metodi esposti SX Rest per GestionaleCondominiale  (Obridex)

        /// <summary>
        /// Metodo per l'estrazione delle fatture pubblicato su SX Rest.Presuppone che l'utente sia 
        /// gia registrato al servizio quindi non fa nessun click su condomini e soggetti presumendo
        /// che li presenta tutti in maschera
        /// </summary>
        /// <param name="pUserName"></param>
        /// <param name="pPassword"></param>
        /// <param name="pCodPin"></param>
        /// <param name="pCartellaDownloadFileFatture"></param>
        /// <param name="pDataDa"></param>
        /// <param name="pDataA"></param>
        /// <returns></returns>
        public Task<CEsitoOperazione> OttieniFattureXMLAsync(string pUserName, string pPassword, string pCodPin, DateTime pDataDa, DateTime pDataA
            , List<string> pCondomini, List<string> pFiltroPivaFornitore, List<string> pFattureDaEscludere
            , CancellationTokenSource pCancellationToken
            , string pUtenteLicenza, string pPasswordLicenza, bool pAttivaGestioneLicenze
            , int pTempoMassimoInattivita = 30
            , List<string> plistaSdiEsclusi = null
            , bool pMostraBrowser = false
            , IProgress<CProgressoElaborazione> pProgress = null
            , bool pAdesioneAutomaticaServizio = false, bool pEscludiSDITMax = true
            , bool pEstraiSoloListaCondomini = false
            , bool pCreaSottoCartellaCondominio = true
            , TipoLoginEnum pTipoLogin = TipoLoginEnum.conCredenziali
            , string pCartellaDownloadFileFatture = ""
            , bool pAttivaLogSuFile = true
            , bool pVerificaCondomini = false)
        {
            // Sets the shared state and returns the manager's task without claiming the browser.
            // The catch sees only exceptions raised during setup or before OttieniFattureXML
            // returns its task. It does not see failures that occur inside the task.
            try
            {
                SetCancellationToken(pCancellationToken);
                logWriter.AttivaLogSuFile = pAttivaLogSuFile;

                CEsitoOperazione risultato = new CEsitoOperazione();
                GestoreBrowser.AutenticazioneConSPID = pTipoLogin != TipoLoginEnum.conCredenziali;
                CGestoreFatture gestore = new CGestoreFatture(this);
                gestore.aderisciAutomaticamenteServizio = pAdesioneAutomaticaServizio;
                gestore.escludiSDITMax = pEscludiSDITMax;
                gestore.estraiSoloCondominiAmministrati = pEstraiSoloListaCondomini;
                // Unlike the Sync variant, this forwards the progress reporter and does not apply
                // the download folder or subfolder options.
                return gestore.OttieniFattureXML(pUserName, pPassword, pCodPin, pDataDa, pDataA,
                pCondomini, pFiltroPivaFornitore, pFattureDaEscludere,
               cancellationToken.Token, pUtenteLicenza, pPasswordLicenza, pAttivaGestioneLicenze
               , plistaSdiEsclusi, pMostraBrowser, pVerificaCondomini, pProgress, TipoProfilo);
            }
            catch (Exception e)
            {
                // MethodBase.GetCurrentMethod provides this method's signature for the message.
                // Formatting e uses its ToString, which includes the stack trace.
                string errore = string.Format("Errore imprevisto in {0} - {1}", MethodBase.GetCurrentMethod(), e);
                logWriter.LogWrite(errore, LogGravitaEnum.per_utente);
                return Task.FromResult(new CEsitoOperazione()
                {
                    esito = EsitoOperazioneEnum.errore,
                    descrizione = errore
                });
            }
        }


        /// <summary>
        /// Metodo per l'invio delle richieste deleghe pubblicato su SX Rest
        /// </summary>
        /// <param name="pUserName"></param>
        /// <param name="pPassword"></param>
        /// <param name="pCodPin"></param>
        /// <param name="pListaRichieste"></param>
        /// <returns></returns>
        public CEsitoOperazione InviaRichiesteDelegheSync(string pUserName, string pPassword, string pCodPin, string pPIVA, string pCOD_SEG, List<SolteDex.Classi.CRichiestaDelega> pListaRichieste
            , CancellationTokenSource pCancellationToken
            , int pTempoMassimoInattivita = 30, bool pMostraBrowser = false, bool pAttivaLogSuFile = true)
        {
            string operazione = "Invio richieste deleghe";


            CEsitoOperazione risultato = new CEsitoOperazione();

            // Claims the browser. A refusal returns before the try block, so the running operation
            // keeps its claim.
            CEsitoOperazione esitoStart = GestoreBrowser.StartOperazioneSync(operazione);
            if (!esitoStart.IsOk) return esitoStart;

            try
            {

                // This method has no authorization check. It goes straight from the claim to the
                // setup steps.
                SetCancellationToken(pCancellationToken);
                logWriter.AttivaLogSuFile = pAttivaLogSuFile;

                logWriter.LogWrite("Inizio " + GestoreBrowser.OperazioneInCorso, LogGravitaEnum.per_utente);

                if (pMostraBrowser)
                {
                    ImpostaZoom(0.7);
                    this.Show();
                }
                CGestoreFatture gestoreFatture = new CGestoreFatture(this);
                // The last argument is always false. pMostraBrowser only decides whether the form
                // is shown here and is not passed to the manager.
                Task<CEsitoOperazione> tOperazione = gestoreFatture.InviaRichiesteDelegheAsync(pUserName, pPassword, pCodPin, pPIVA, pCOD_SEG, pListaRichieste
                    , cancellationToken.Token, false);

                // Polls the task as the other Sync methods do, until TaskConcluso is set,
                // cancellation is requested or the task completes.
                while (!GestoreBrowser.TaskConcluso)
                {
                    if (cancellationToken != null && cancellationToken.IsCancellationRequested)
                    {
                        risultato.esito = EsitoOperazioneEnum.errore;
                        risultato.descrizione = "Operazione '" + GestoreBrowser.OperazioneInCorso + "' interrotta";
                        risultato.codiceErrore = TipoErroreEnum.operazioneAnnullata;
                        this.utility.SegnalaAnomalia(risultato.descrizione);
                        return risultato;
                    }

                    Application.DoEvents();

                    if (tOperazione.IsCompleted)
                    {
                        logWriter.LogWrite("Fine operazione " + GestoreBrowser.OperazioneInCorso, LogGravitaEnum.dettagliato);

                        risultato = tOperazione.Result;
                        break;
                    }

                }

                return risultato;
            }
            finally
            {
                GestoreBrowser.ResetOperazioneInCorso();
            }
        }

        /// <summary>
        /// Claims the browser, checks authorization and inputs, and then runs
        /// CGestoreAssociazioneCondomini.AttivaCondomini, polling it as the other Sync methods do.
        /// The result is either the manager's outcome or an error built in this method.
        /// </summary>
        public CEsitoOperazione AssociazioneCondominiSync(string pUserName, string pCodiceFiscale, string pPassword, string pCodPin
            , List<CRichiestaAttivazioneCondominio> pListaRichieste
            , CancellationTokenSource pCancellationToken
            , string pUtenteLicenza, string pPasswordLicenza, bool pAttivaGestioneLicenze
            , int pTempoMassimoInattivita = 30
            , bool pMostraBrowser = false
            , string pCartellaPdfRichiestaPin = ""
            , TipoLoginEnum pTipoLogin = TipoLoginEnum.conCredenziali
            , bool pAttivaLogSuFile = true)
        {
            string operazione = "Richieste Associazione Soggetti Fiscali";

            CEsitoOperazione risultato = new CEsitoOperazione();
            CEsitoOperazione esitoStart = GestoreBrowser.StartOperazioneSync(operazione);
            if (!esitoStart.IsOk) return esitoStart;

            try
            {
                // Verifico autorizzazione al servizio
                CEsitoOperazione esitoAuth = GestoreBrowser.Autorizzazione();
                if (esitoAuth.esito != EsitoOperazioneEnum.ok)
                {
                    return esitoAuth;
                }

                logWriter.AttivaLogSuFile = pAttivaLogSuFile;

                // An empty folder argument defaults to a RichiestaPIN folder under the
                // application's base directory. The folder is created if it does not exist.
                if (pCartellaPdfRichiestaPin == "")
                {
                    //In effetti quella attuale è la directory usata dagli eseguibili di scraping
                    //non so se e' meglio lasciarlo o se meglio usare quella del chiamante.exe che
                    //comuqnue non ho come ricavarla
                    string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    pCartellaPdfRichiestaPin = Path.Combine(baseDirectory, "RichiestaPIN");
                    if (!Directory.Exists(pCartellaPdfRichiestaPin))
                    {
                        Directory.CreateDirectory(pCartellaPdfRichiestaPin);
                    }
                }

                GestoreBrowser.AutenticazioneConSPID = pTipoLogin != TipoLoginEnum.conCredenziali;
                // Credential login needs all four values to be non-empty. Any other login type
                // needs only the PIN.
                if (pTipoLogin == TipoLoginEnum.conCredenziali)
                {


                    if (pUserName == "" || pCodiceFiscale == "" || pPassword == "" || pCodPin == "")
                    {
                        risultato.esito = EsitoOperazioneEnum.errore;
                        risultato.descrizione = "Inserire utente,codice fiscale,password e codice pin.";
                        this.utility.SegnalaAnomalia(risultato.descrizione);
                        return risultato;
                    }
                }
                else
                {
                    if (pCodPin == "")
                    {
                        risultato.esito = EsitoOperazioneEnum.errore;
                        risultato.descrizione = "Specificare il codice PIN";
                        this.utility.SegnalaAnomalia(risultato.descrizione);
                        return risultato;
                    }
                }

                // Set only after the inputs pass validation. A failed check therefore leaves the
                // previous cancellation source in the shared field.
                SetCancellationToken(pCancellationToken);

                //Login e riconoscimento utente nella prima pagina 'Attivazione Condomini'
                logWriter.LogWrite("Inizio " + GestoreBrowser.OperazioneInCorso, LogGravitaEnum.per_utente);
                if (pMostraBrowser)
                {
                    ImpostaZoom(0.7);
                    this.Show();
                }




                // The manager is started with the folder resolved above, so it always receives a
                // non-empty path.
                CGestoreAssociazioneCondomini gestore = new CGestoreAssociazioneCondomini(this);
                Task<CEsitoOperazione> tOperazione = gestore.AttivaCondomini(pUserName, pCodiceFiscale, pPassword, pCodPin, pListaRichieste
                    , cancellationToken.Token, pUtenteLicenza, pPasswordLicenza, pAttivaGestioneLicenze, pMostraBrowser, pCartellaPdfRichiestaPin);


                // Same polling loop: cancellation returns operazioneAnnullata, and completion
                // copies the task's result.
                while (!GestoreBrowser.TaskConcluso)
                {
                    if (cancellationToken != null && cancellationToken.IsCancellationRequested)
                    {
                        risultato.esito = EsitoOperazioneEnum.errore;
                        risultato.descrizione = "Operazione '" + GestoreBrowser.OperazioneInCorso + "' interrotta";
                        risultato.codiceErrore = TipoErroreEnum.operazioneAnnullata;
                        this.utility.SegnalaAnomalia(risultato.descrizione);
                        return risultato;
                    }

                    Application.DoEvents();

                    if (tOperazione.IsCompleted)
                    {
                        logWriter.LogWrite("Fine operazione " + GestoreBrowser.OperazioneInCorso, LogGravitaEnum.dettagliato);

                        risultato = tOperazione.Result;
                        break;
                    }

                }

                return risultato;
            }
            finally
            {
                GestoreBrowser.ResetOperazioneInCorso();
            }
        }

        /// <summary>
        /// Blocking credential check. It follows the same claim, authorization, validation and
        /// polling steps as the other Sync methods, with CGestoreLogin.VerificaAutenticazione as
        /// the task.
        /// </summary>
        public CEsitoOperazione VerificaAutenticazioneSync(string pUserName, string pPassword, string pCodPin
            , CancellationTokenSource pCancellationToken
            , int pTempoMassimoInattivita = 30, bool pMostraBrowser = false
            , TipoLoginEnum pTipoLogin = TipoLoginEnum.conCredenziali
            , bool pAttivaLogSuFile = true)
        {
            string operazione = "Verifica credenziali";

            CEsitoOperazione risultato = new CEsitoOperazione();

            CEsitoOperazione esitoStart = GestoreBrowser.StartOperazioneSync(operazione);
            if (!esitoStart.IsOk) return esitoStart;

            try
            {
                // Verifico autorizzazione al servizio
                CEsitoOperazione esitoAuth = GestoreBrowser.Autorizzazione();
                if (esitoAuth.esito != EsitoOperazioneEnum.ok)
                {
                    return esitoAuth;
                }

                SetCancellationToken(pCancellationToken);
                logWriter.AttivaLogSuFile = pAttivaLogSuFile;
                GestoreBrowser.AutenticazioneConSPID = pTipoLogin != TipoLoginEnum.conCredenziali;

                if (pTipoLogin == TipoLoginEnum.conCredenziali)
                {
                    if (pUserName == "" || pPassword == "" || pCodPin == "")
                    {
                        risultato.esito = EsitoOperazioneEnum.errore;
                        risultato.descrizione = "Inserire utente,password e codice pin.";
                        this.utility.SegnalaAnomalia(risultato.descrizione);
                        return risultato;
                    }
                }
                // Saved in the options before the login manager starts, just as in the invoice
                // method.
                GestoreBrowser.Opzioni.MostraBrowser = pMostraBrowser;
                if (pMostraBrowser)
                {
                    // Has the same effect as ImpostaZoom(0.7).
                    webBrowser.ZoomFactor = 0.7;
                    this.Show();
                }
                CGestoreLogin gestoreLogin = new CGestoreLogin(this);
                // The scadenza flag is not passed here, so only the async variant can ask the
                // manager for it.
                Task<CEsitoOperazione> tOperazione = gestoreLogin.VerificaAutenticazione(pUserName, pPassword, pCodPin, cancellationToken.Token, pMostraBrowser);
                // Pumps messages until the manager sets TaskConcluso or the caller cancels.
                while (!GestoreBrowser.TaskConcluso)
                {
                    if (cancellationToken != null && cancellationToken.IsCancellationRequested)
                    {
                        risultato.esito = EsitoOperazioneEnum.errore;
                        risultato.descrizione = "Operazione '" + GestoreBrowser.OperazioneInCorso + "' interrotta";
                        risultato.codiceErrore = TipoErroreEnum.operazioneAnnullata;
                        this.utility.SegnalaAnomalia(risultato.descrizione);
                        return risultato;
                    }

                    Application.DoEvents();

                    if (tOperazione.IsCompleted)
                    {
                        logWriter.LogWrite("Fine operazione " + GestoreBrowser.OperazioneInCorso, LogGravitaEnum.dettagliato);

                        risultato = tOperazione.Result;
                        break;
                    }

                }

                return risultato;
            }
            finally
            {
                GestoreBrowser.ResetOperazioneInCorso();
            }
        }

        /// <summary>
        /// E' stato necessario creare una versione asyn per risolvere il blocco tra i metodi asyncronon di CGestoreLogin
        /// non so se sia necessario creare overrides per ogni metodo
        /// </summary>
        /// <param name="pUserName"></param>
        /// <param name="pPassword"></param>
        /// <param name="pCodPin"></param>
        /// <param name="pCancellationToken"></param>
        /// <param name="pTempoMassimoInattivita"></param>
        /// <param name="pMostraBrowser"></param>
        /// <param name="pTipoLogin"></param>
        /// <returns></returns>
        public async Task<CEsitoOperazione> VerificaAutenticazioneAsync(string pUserName, string pPassword, string pCodPin
            , CancellationTokenSource pCancellationToken
            , int pTempoMassimoInattivita = 30, bool pMostraBrowser = false
            , TipoLoginEnum pTipoLogin = TipoLoginEnum.conCredenziali
            , bool pAttivaLogSuFile = true
           , bool pDeterminaScadenzaPwd = false)
        {
            CEsitoOperazione risultato = new CEsitoOperazione();

            // Unlike the Sync version, no authorization check follows the claim.
            CEsitoOperazione esitoStart = GestoreBrowser.StartOperazioneSync("Verifica credenziali");
            if (!esitoStart.IsOk) return esitoStart;

            try
            {
                SetCancellationToken(pCancellationToken);
                logWriter.AttivaLogSuFile = pAttivaLogSuFile;
                GestoreBrowser.AutenticazioneConSPID = pTipoLogin != TipoLoginEnum.conCredenziali;

                if (pTipoLogin == TipoLoginEnum.conCredenziali)
                {
                    if (pUserName == "" || pPassword == "" || pCodPin == "")
                    {
                        risultato.esito = EsitoOperazioneEnum.errore;
                        risultato.descrizione = "Inserire utente,password e codice pin.";
                        this.utility.SegnalaAnomalia(risultato.descrizione);
                        return risultato;
                    }
                }
                GestoreBrowser.Opzioni.MostraBrowser = pMostraBrowser;
                if (pMostraBrowser)
                {
                    ImpostaZoom(0.7);
                    this.Show();
                }
                CGestoreLogin gestoreLogin = new CGestoreLogin(this);
                // The task is awaited rather than polled, so no DoEvents loop runs.
                // pDeterminaScadenzaPwd reaches the login manager only through this variant.
                risultato = await gestoreLogin.VerificaAutenticazione(pUserName, pPassword, pCodPin, cancellationToken.Token, pMostraBrowser, pDeterminaScadenzaPwd);

                return risultato;
            }
            catch (Exception e)
            {
                // Any exception from setup or from the login task becomes an error result. The
                // finally block still releases the claim.
                risultato.AssegnaEsitoDaEccezione(e);

                return risultato;
            }
            finally
            {
                GestoreBrowser.ResetOperazioneInCorso();
            }

        }

        /// <summary>
        /// Follows the common Sync pattern: claim, cancellation source and log flag, authorization,
        /// SPID flag, manager task, polling loop.
        /// </summary>
        public CEsitoOperazione OttieniFileCertificazioniSync(string pUserName, string pPassword, string pCodPin, string pCOD_SEG
            , List<CSoggettoFiscale> pCondomini
            , int pAnno
            , FormatoFile pFormatoRisultato
            , CancellationTokenSource pCancellationToken
            , string pUtenteLicenza, string pPasswordLicenza, bool pAttivaGestioneLicenze
            , TipoLoginEnum pTipoLogin = TipoLoginEnum.conCredenziali
            , bool pMostraBrowser = false
            , bool pAttivaLogSuFile = true
            , int pTempoMassimoInattivita = 30)
        {
            string operazione = "Prelievo dati certificazione unica";

            CEsitoOperazione risultato = new CEsitoOperazione();
            CEsitoOperazione esitoStart = GestoreBrowser.StartOperazioneSync(operazione);
            if (!esitoStart.IsOk) return esitoStart;

            try
            {
                SetCancellationToken(pCancellationToken);
                logWriter.AttivaLogSuFile = pAttivaLogSuFile;
                // The year is added to the start message in the user log.
                logWriter.LogWrite("Inizio " + GestoreBrowser.OperazioneInCorso
                    + " Anno:" + pAnno.ToString(), LogGravitaEnum.per_utente);

                CEsitoOperazione esitoAuth=GestoreBrowser.Autorizzazione();
                if (esitoAuth.esito!= EsitoOperazioneEnum.ok)
                {
                    return esitoAuth;
                }

                GestoreBrowser.AutenticazioneConSPID = pTipoLogin != TipoLoginEnum.conCredenziali;
                if (pMostraBrowser)
                {
                    this.Show();
                }


                // The condomini list is passed after the year, in the order the manager's
                // OttieniFile signature expects.
                CGestoreFileCertificazioniAU gestore = new CGestoreFileCertificazioniAU(this);
                Task<CEsitoOperazione> tOperazione = gestore.OttieniFile(pUserName, pPassword, pCodPin, pCOD_SEG
                , pAnno, pCondomini
                , pFormatoRisultato
                , cancellationToken.Token
               , pUtenteLicenza, pPasswordLicenza, pAttivaGestioneLicenze
               , pMostraBrowser);


                // Polls until TaskConcluso, cancellation or task completion, then returns.
                while (!GestoreBrowser.TaskConcluso)
                {
                    if (cancellationToken != null && cancellationToken.IsCancellationRequested)
                    {
                        risultato.esito = EsitoOperazioneEnum.errore;
                        risultato.descrizione = "Operazione '" + GestoreBrowser.OperazioneInCorso + "' interrotta";
                        risultato.codiceErrore = TipoErroreEnum.operazioneAnnullata;
                        this.utility.SegnalaAnomalia(risultato.descrizione);
                        return risultato;
                    }

                    Application.DoEvents();

                    if (tOperazione.IsCompleted)
                    {
                        logWriter.LogWrite("Fine operazione " + GestoreBrowser.OperazioneInCorso, LogGravitaEnum.dettagliato);

                        risultato = tOperazione.Result;
                        break;
                    }

                }

                return risultato;
            }
            finally
            {
                GestoreBrowser.ResetOperazioneInCorso();
            }
        }

        /// <summary>
        /// Follows the common Sync pattern. It also forwards pProgress so the cadastral manager can
        /// report progress while the loop pumps messages.
        /// </summary>
        public CEsitoOperazione VerificaDatiCatastaliSync(string pUserName, string pPassword, string pCodPin, string pCOD_SEG
            , List<CDatiCatastali_Richiesta> pDatiDaVerificare
            , CancellationTokenSource pCancellationToken
            , string pUtenteLicenza, string pPasswordLicenza, bool pAttivaGestioneLicenze
            , TipoLoginEnum pTipoLogin = TipoLoginEnum.conCredenziali
            , bool pMostraBrowser = false
            , bool pAttivaLogSuFile = true
           , IProgress<SolteDex.Classi.CProgressoElaborazione> pProgress = null
            , int pTempoMassimoInattivita = 30)
        {
            string operazione = "Verifica dati catastali";

            CEsitoOperazione risultato = new CEsitoOperazione();

            CEsitoOperazione esitoStart = GestoreBrowser.StartOperazioneSync(operazione);
            if (!esitoStart.IsOk) return esitoStart;

            try
            {
                SetCancellationToken(pCancellationToken);
                logWriter.AttivaLogSuFile = pAttivaLogSuFile;
                logWriter.LogWrite("Inizio " + GestoreBrowser.OperazioneInCorso, LogGravitaEnum.per_utente);

                CEsitoOperazione esitoAuth = GestoreBrowser.Autorizzazione();
                if (esitoAuth.esito != EsitoOperazioneEnum.ok)
                {
                    return esitoAuth;
                }

                GestoreBrowser.AutenticazioneConSPID = pTipoLogin != TipoLoginEnum.conCredenziali;
                if (pMostraBrowser)
                {
                    this.Show();
                }


                CGestoreDatiCatastali gestore = new CGestoreDatiCatastali(this);
                // The verification task receives the shared Token and the progress reporter. It is
                // started without awaiting.
                Task<CEsitoOperazione> tOperazione = gestore.EffettuaVerifica(pUserName, pPassword, pCodPin, pCOD_SEG
                , pDatiDaVerificare
               , cancellationToken.Token
               , pUtenteLicenza, pPasswordLicenza, pAttivaGestioneLicenze
               , pMostraBrowser
               , pProgress
               );


                // Same polling loop as the other Sync methods.
                while (!GestoreBrowser.TaskConcluso)
                {
                    if (cancellationToken != null && cancellationToken.IsCancellationRequested)
                    {
                        risultato.esito = EsitoOperazioneEnum.errore;
                        risultato.descrizione = "Operazione '" + GestoreBrowser.OperazioneInCorso + "' interrotta";
                        risultato.codiceErrore = TipoErroreEnum.operazioneAnnullata;
                        this.utility.SegnalaAnomalia(risultato.descrizione);
                        return risultato;
                    }

                    Application.DoEvents();

                    if (tOperazione.IsCompleted)
                    {
                        logWriter.LogWrite("Fine operazione " + GestoreBrowser.OperazioneInCorso, LogGravitaEnum.dettagliato);

                        risultato = tOperazione.Result;
                        break;
                    }

                }

                return risultato;
            }
            finally
            {
                GestoreBrowser.ResetOperazioneInCorso();
            }
        }


        public Task<CEsitoOperazione> VerificaDatiCatastaliAsync(string pUserName, string pPassword, string pCodPin, string pCOD_SEG
            , List<CDatiCatastali_Richiesta> pDatiDaVerificare
            , CancellationTokenSource pCancellationToken
            , string pUtenteLicenza, string pPasswordLicenza, bool pAttivaGestioneLicenze
            , TipoLoginEnum pTipoLogin = TipoLoginEnum.conCredenziali
            , bool pMostraBrowser = false
            , bool pAttivaLogSuFile = true
           , IProgress<SolteDex.Classi.CProgressoElaborazione> pProgress = null
            , int pTempoMassimoInattivita = 30)
        {
            // No StartOperazioneSync claim and no reset afterwards. The shared state is set and
            // the manager's task is returned directly, so exceptions raised before that point
            // reach the caller.
            SetCancellationToken(pCancellationToken);
            logWriter.AttivaLogSuFile = pAttivaLogSuFile;
            CEsitoOperazione risultato = new CEsitoOperazione();
            GestoreBrowser.AutenticazioneConSPID = pTipoLogin != TipoLoginEnum.conCredenziali;


            CGestoreDatiCatastali gestore = new CGestoreDatiCatastali(this);

            // The caller awaits this task. Its outcome is entirely the manager's, since nothing
            // here wraps or watches it.
            return gestore.EffettuaVerifica(pUserName, pPassword, pCodPin, pCOD_SEG, pDatiDaVerificare
               , cancellationToken.Token
               , pUtenteLicenza, pPasswordLicenza, pAttivaGestioneLicenze
               , pMostraBrowser
               , pProgress
               );
        }

        public Task<CEsitoOperazione> OttieniStatoAssociazioneSDIAsync(string pUserName, string pPassword, string pCodPin
            , List<CSoggettoFiscale> pSoggettiDaVerificare
            , CancellationTokenSource pCancellationToken
            , string pUtenteLicenza, string pPasswordLicenza, bool pAttivaGestioneLicenze
            , TipoLoginEnum pTipoLogin = TipoLoginEnum.conCredenziali
            , bool pMostraBrowser = false
            , bool pAttivaLogSuFile = true
           , IProgress<SolteDex.Classi.CProgressoElaborazione> pProgress = null
            , int pTempoMassimoInattivita = 30)
        {
            // Same pattern as VerificaDatiCatastaliAsync: shared state, SPID flag, and then the
            // manager's task returned without a claim.
            SetCancellationToken(pCancellationToken);
            logWriter.AttivaLogSuFile = pAttivaLogSuFile;
            CEsitoOperazione risultato = new CEsitoOperazione();
            GestoreBrowser.AutenticazioneConSPID = pTipoLogin != TipoLoginEnum.conCredenziali;


            CGestoreAssociazioneSDI gestore = new CGestoreAssociazioneSDI(this);



            // Only reads the association state of the listed subjects, with progress going to
            // pProgress.
            return gestore.OttieniStatoAssociazioneSDI(pUserName, pPassword, pCodPin, pSoggettiDaVerificare
               , cancellationToken.Token
               , pUtenteLicenza, pPasswordLicenza, pAttivaGestioneLicenze
               , pMostraBrowser
               , pProgress
               );
        }

        public Task<CEsitoOperazione> SettaAssociazioneSDIAsync(string pUserName, string pPassword, string pCodPin
        , List<CSoggettoFiscale> pSoggettiDaVerificare
        , string pCodiceSDIDaAssociare
        , CancellationTokenSource pCancellationToken
        , string pUtenteLicenza, string pPasswordLicenza, bool pAttivaGestioneLicenze
        , TipoLoginEnum pTipoLogin = TipoLoginEnum.conCredenziali
        , bool pMostraBrowser = false
        , bool pAttivaLogSuFile = true
       , IProgress<SolteDex.Classi.CProgressoElaborazione> pProgress = null
        , int pTempoMassimoInattivita = 30)
        {
            // Same shared setup as the read variant. The code to associate is the only extra
            // input.
            SetCancellationToken(pCancellationToken);
            logWriter.AttivaLogSuFile = pAttivaLogSuFile;
            CEsitoOperazione risultato = new CEsitoOperazione();
            GestoreBrowser.AutenticazioneConSPID = pTipoLogin != TipoLoginEnum.conCredenziali;


            CGestoreAssociazioneSDI gestore = new CGestoreAssociazioneSDI(this);

            // Hands the subjects and the SDI code to CGestoreAssociazioneSDI.AssociaSDI and
            // returns its task as is.
            return gestore.AssociaSDI(pUserName, pPassword, pCodPin, pSoggettiDaVerificare, pCodiceSDIDaAssociare
               , cancellationToken.Token
               , pUtenteLicenza, pPasswordLicenza, pAttivaGestioneLicenze
               , pMostraBrowser
               , pProgress
               );
        }

        public Task<CEsitoOperazione> ImportazioneDatiGCAsync(string pPercorsoFileSQLite
        , string pPercorsoDirectoryOutputCsv
        , string pUtenteLicenza, string pPasswordLicenza, bool pAttivaGestioneLicenze
        , CancellationTokenSource pCancellationToken
        , IProgress<CProgressoElaborazione> pProgress = null, bool pAttivaLogSuFile = false)
        {
            // No login type or SPID flag is set. The import manager receives only file paths,
            // licence data, the Token and the progress reporter.
            SetCancellationToken(pCancellationToken);
            logWriter.AttivaLogSuFile = pAttivaLogSuFile;
            CEsitoOperazione risultato = new CEsitoOperazione();


            CGestoreImportDatiDaGC gestore = new CGestoreImportDatiDaGC(this);

            // The SQLite file path and the CSV output directory are passed through unchanged.
            return gestore.EffettuaImportazione(pPercorsoFileSQLite, pPercorsoDirectoryOutputCsv
               , pUtenteLicenza, pPasswordLicenza, pAttivaGestioneLicenze
               , cancellationToken.Token
               , pProgress
               );
        }

        /// <summary>
        /// Metodo per il cambio password, pubblicato su SX Rest
        /// </summary>
        /// <param name="pUserName"></param>
        /// <param name="pPassword"></param>
        /// <param name="pCodPin"></param>
        /// <param name="pNuovaPassword"></param>
        /// <returns></returns>
        public async Task<CEsitoOperazione> CambioPasswordAsync(string pUserName, string pPassword, string pCodPin
            , string pNuovaPassword, CancellationTokenSource pCancellationToken
            , int pTempoMassimoInattivita = 30, bool pMostraBrowser = false
            , TipoLoginEnum pTipoLogin = TipoLoginEnum.conCredenziali
            , bool pAttivaLogSuFile = true)
        {
            CEsitoOperazione risultato = new CEsitoOperazione();

            // As in VerificaAutenticazioneAsync, the start check is before the try, so a refused
            // start leaves the running operation's lock in place.
            CEsitoOperazione esitoStart = GestoreBrowser.StartOperazioneSync("Cambio password");
            if (!esitoStart.IsOk) return esitoStart;

            try
            {
                SetCancellationToken(pCancellationToken);
                logWriter.AttivaLogSuFile = pAttivaLogSuFile;
                // Password change is refused for any login other than credentials, and this check
                // comes before the inputs are validated.
                if (pTipoLogin != TipoLoginEnum.conCredenziali)
                {
                    risultato.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, "Il cambio password può essere effettuato solo se il profilo ha accesso tramite credenziali.", "");
                    return risultato;
                }
                if (pUserName == "" || pPassword == "" || pCodPin == "")
                {
                    risultato.esito = EsitoOperazioneEnum.errore;
                    risultato.descrizione = "Inserire utente,password e codice pin.";
                    this.utility.SegnalaAnomalia(risultato.descrizione);
                    return risultato;
                }
                GestoreBrowser.Opzioni.MostraBrowser = pMostraBrowser;
                if (pMostraBrowser)
                {
                    ImpostaZoom(0.7);
                    this.Show();
                }
                CGestoreLogin gestore = new CGestoreLogin(this);
                // Awaited, so the finally block releases the claim only after the password change
                // has finished or failed.
                risultato = await gestore.CambioPassword(pUserName, pPassword, pCodPin, pNuovaPassword, cancellationToken.Token, pMostraBrowser);
                return risultato;
            }
            catch (Exception e)
            {
                // An exception becomes an error result instead of propagating to the caller.
                risultato.AssegnaEsitoDaEccezione( e);
                return risultato;
            }
            finally
            {
                GestoreBrowser.ResetOperazioneInCorso();
            }
        }

        /// <summary>
        /// The default login here is SPID, so AutenticazioneConSPID is true unless the caller
        /// passes conCredenziali.
        /// </summary>
        public Task<CEsitoOperazione> DownloadDatiBPIOLAsync(CBPIOLRichiesta pDatiRichiesta
            , CancellationTokenSource pCancellationToken
            , string pUtenteLicenza, string pPasswordLicenza, bool pAttivaGestioneLicenze
            , TipoLoginEnum pTipoLogin = TipoLoginEnum.conSPID
            , bool pMostraBrowser = false
            , bool pAttivaLogSuFile = false
           , IProgress<SolteDex.Classi.CProgressoElaborazione> pProgress = null
            , int pTempoMassimoInattivita = 30)
        {
            // Same shared setup as the other Task-returning methods, with no browser claim.
            SetCancellationToken(pCancellationToken);
            logWriter.AttivaLogSuFile = pAttivaLogSuFile;
            CEsitoOperazione risultato = new CEsitoOperazione();
            GestoreBrowser.AutenticazioneConSPID = pTipoLogin != TipoLoginEnum.conCredenziali;


            CGestorePosteBPIOL gestore = new CGestorePosteBPIOL(this);

            // The request object and the progress reporter go straight to the CGestorePosteBPIOL
            // manager, and its task is returned.
            return gestore.DownloadDatiBPIOL(pDatiRichiesta
               , cancellationToken.Token
               , pUtenteLicenza, pPasswordLicenza, pAttivaGestioneLicenze
               , pMostraBrowser
               , pProgress
               );
        }

        #endregion //Metodi esposti SX Rest per GestionaleCondominiale
    }
}
