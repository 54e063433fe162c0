/*
 * Drives each FrmEdge browser job through JobBrowser.ConForm when no portal page ever arrives, and
 * checks its outcome. The jobs covered are invoice download, subject listing, adhesion check,
 * registry data, F24, certifications and the cadastral check. Every test asserts the result fields
 * (esito, codiceErrore, descrizione, listaEsitiSoggetti, datoAggiuntivo) together with the
 * manager's shared state: Errori, TaskConcluso, OperazioneInCorso and Opzioni. The window test
 * initialises the browser and then follows the address box through typed, navigated, back, forward
 * and reloaded pages. The second region checks rules every job relies on: the authorisation key,
 * input checks before the browser starts, and one operation at a time with cancellation through
 * the caller's token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using CodicePerDLL;
using Microsoft.Web.WebView2.Core;
using SolteDex.Classi;
using Xunit;

namespace SolteDex.Tests
{
    /// <summary>
    /// These browser jobs run as a host runs them, on the WebView2 stand-in (it loads no
    /// page): each reaches its own outcome. Where no page comes, the login gives up after its own
    /// short waits (about 11 s); a job waiting on a longer one is ended through its token, as its
    /// caller's Cancel would end it.
    /// </summary>
    public class BrowserJobs1Tests
    {
        /// <summary>
        /// Home page the browser is expected to show after a failed login; AssertLoginFallito
        /// compares it with the control's Source.
        /// </summary>
        private const string UrlHomeAdE = "https://portale.agenziaentrate.gov.it/PortaleWeb/home";
        /// <summary>
        /// Description that both the result and the manager's Errori list carry when the login
        /// fails; the certification job appends "\n\r" to it.
        /// </summary>
        private const string LoginFallito = "Errore durante la fase di Login";
        /// <summary>
        /// Refusal text expected both from a call on the form and from a call on a manager built
        /// from it when the key is wrong.
        /// </summary>
        private const string NonAutorizzato = "Non autorizzato. Non indicata chiave software valida.";
        /// <summary>
        /// A one-month period with the start before the end; passing them swapped (Al, Dal)
        /// triggers the date check in DatiInIngressoErrati_RifiutatiPrimaDelBrowser.
        /// </summary>
        private static readonly DateTime Dal = new DateTime(2024, 1, 1), Al = new DateTime(2024, 1, 31);

        /// <summary>
        /// A new empty list on each call, used for the three string-list arguments of the invoice
        /// jobs.
        /// </summary>
        private static List<string> Nessuno() => new List<string>();
        /// <summary>
        /// One subject with an 11-digit tax code, enough to pass the certification job's check for
        /// a non-empty subject list.
        /// </summary>
        private static List<CSoggettoFiscale> Condominio() => new List<CSoggettoFiscale> { new CSoggettoFiscale("80012345678", "Condominio") };

        /// <summary>
        /// One request for condominium 80012345678 with a single unit (foglio 1, particella 2, sub
        /// 3), enough to pass the cadastral job's check for a non-empty list.
        /// </summary>
        private static List<CDatiCatastali_Richiesta> UnitaDaVerificare()
        {
            var richiesta = new CDatiCatastali_Richiesta("1", "80012345678");
            richiesta.listaUI.Add(new CDatiCatastaliUI_Richiesta { id_richiesta = "ui1", cf_proprietario = "RSSMRA80A01H501U", foglio = "1", particella = "2", sub = "3", tipoUnita = "F" });
            return new List<CDatiCatastali_Richiesta> { richiesta };
        }

        /// <summary>
        /// Shared checks for a login that gave up: error kind erroreparametriLogin, the same
        /// description in the result and in Errori, the browser left on the home page, and
        /// TaskConcluso set. pDescrizione changes for a cancelled job and for the certification
        /// job.
        /// </summary>
        private static void AssertLoginFallito(CEsitoOperazione pEsito, FrmEdge pForm, string pDescrizione = LoginFallito)
        {
            Assert.Equal(EsitoOperazioneEnum.errore, pEsito.esito);
            Assert.Equal(TipoErroreEnum.erroreparametriLogin, pEsito.codiceErrore);
            Assert.Equal(pDescrizione, pEsito.descrizione);
            Assert.Contains(pDescrizione, pForm.GestoreBrowser.Errori);
            Assert.Equal(UrlHomeAdE, pForm.BrowserControl.Source.ToString());
            Assert.True(pForm.GestoreBrowser.TaskConcluso);
        }

        #region un lavoro per test

        [Fact]
        public void FattureXML_SenzaPaginaDelPortaleIlLoginFallisce()
        {
            // The folder gets a unique name, so the final assert can show that a failed login
            // never creates it.
            string cartella = Path.Combine(Path.GetTempPath(), "fatture_" + Guid.NewGuid().ToString("N"));
            JobBrowser.ConForm(form =>
            {
                CEsitoOperazione esito = form.OttieniFattureXMLSync("utente", "password", "12345", Dal, Al, Nessuno(), Nessuno(), Nessuno(),
                    new CancellationTokenSource(), "", "", false, pCartellaDownloadFileFatture: cartella, pAttivaLogSuFile: false);

                AssertLoginFallito(esito, form);
                Assert.Empty(esito.listaEsitiSoggetti);
                // The folder given to the call is stored in the manager's options even though
                // nothing is downloaded.
                Assert.Equal(cartella, form.GestoreBrowser.Opzioni.CartellaDownloadFiles);

                // a second call on the same form saves into its own folder
                form.OttieniFattureXMLSync("utente", "password", "12345", Dal, Al, Nessuno(), Nessuno(), Nessuno(),
                    new CancellationTokenSource(), "", "", false, pCartellaDownloadFileFatture: cartella + "_2", pAttivaLogSuFile: false);
                Assert.Equal(cartella + "_2", form.GestoreBrowser.Opzioni.CartellaDownloadFiles);
            });
            // Checked after ConForm returns: the job stopped at the login before any download, so
            // the folder must not exist.
            Assert.False(Directory.Exists(cartella));
        }

        [Fact]
        public void VerificaIncarichi_RestituisceLaListaVuotaDeiSoggetti()
        {
            JobBrowser.ConForm(form =>
            {
                // pEstraiSoloListaCondomini turns the invoice call into a listing of subjects, so
                // no download folder is passed.
                CEsitoOperazione esito = form.OttieniFattureXMLSync("utente", "password", "12345", Dal, Al, Nessuno(), Nessuno(), Nessuno(),
                    new CancellationTokenSource(), "", "", false, pEstraiSoloListaCondomini: true, pAttivaLogSuFile: false);

                AssertLoginFallito(esito, form);
                // In this mode datoAggiuntivo holds a List<string> of subjects; it is empty
                // because the login never succeeded.
                Assert.Empty(Assert.IsType<List<string>>(esito.datoAggiuntivo));
                // the invoice folder is not asked for when only the subjects are listed
                Assert.Equal("", form.GestoreBrowser.Opzioni.CartellaDownloadFiles);
            });
        }

        /// <summary>
        /// The adhesion check needs no dates (the download refuses the same call); it is cancelled
        /// by its caller while it waits for the login form.
        /// </summary>
        [Fact]
        public void VerificaAdesione_SenzaDate_AnnullataDalChiamanteDuranteIlLogin()
        {
            JobBrowser.ConForm(form =>
            {
                // Same call with no dates and without pVerificaCondomini: the date check refuses
                // it, and CoreWebView2 stays null because the browser never started.
                CEsitoOperazione senzaDate = JobBrowser.Attendi(form.OttieniFattureXMLAsync("utente", "password", "12345", DateTime.MinValue, DateTime.MinValue,
                    Nessuno(), Nessuno(), Nessuno(), new CancellationTokenSource(), "", "", false, pAttivaLogSuFile: false), 10);
                Assert.Equal(EsitoOperazioneEnum.errore, senzaDate.esito);
                Assert.Contains("Non fornita data iniziale e/o data finale", senzaDate.descrizione);
                Assert.Null(form.BrowserControl.CoreWebView2);

                // With pVerificaCondomini the missing dates are accepted and the job reaches the
                // login; the token from AnnullaDopo(1.5) ends it while it waits, giving the
                // cancellation text instead of the login failure.
                CEsitoOperazione esito = JobBrowser.Attendi(form.OttieniFattureXMLAsync("utente", "password", "12345", DateTime.MinValue, DateTime.MinValue,
                    Nessuno(), Nessuno(), Nessuno(), JobBrowser.AnnullaDopo(1.5), "", "", false, pAttivaLogSuFile: false, pVerificaCondomini: true), 20);

                AssertLoginFallito(esito, form, "Operazione annullata dall'utente.");
                Assert.Empty(esito.listaEsitiSoggetti);
            });
        }

        /// <summary>
        /// DatiAnagraficiIncaricati is called on the manager, as a host does, after giving the form its token: the page of
        /// the portal does not come (its wait is 30 s), and the caller cancels.
        /// </summary>
        [Fact]
        public void DatiAnagraficiIncaricati_AnnullataDalChiamanteInAttesaDellaPagina()
        {
            JobBrowser.ConForm(form =>
            {
                // The same source is given to the form and, through its Token, to the manager
                // call, so cancelling it reaches both.
                CancellationTokenSource token = JobBrowser.AnnullaDopo(1.5);
                form.SetCancellationToken(token);
                var profilo = new CConfigurazioneProfilo { utente = "utente", password = "password", pin = "12345" };

                // The call returns a tuple of result and data list; the list stays empty because
                // the cancellation comes before any page.
                var (esito, dati) = JobBrowser.Attendi(new CGestoreLogin(form).GetInformazioniAnagraficheSoggettiIncaricati(profilo, false, token.Token), 20);

                Assert.Equal(EsitoOperazioneEnum.errore, esito.esito);
                Assert.Equal(TipoErroreEnum.erroreparametriLogin, esito.codiceErrore);
                Assert.Equal("Operazione annullata dall'utente.", esito.descrizione);
                Assert.Empty(dati);
                // Here the string Source of CoreWebView2 is compared, whereas AssertLoginFallito
                // reads the Uri Source of the control.
                Assert.Equal(UrlHomeAdE, form.BrowserControl.CoreWebView2.Source);
            });
        }

        [Fact]
        public void F24_SenzaPaginaDelPortaleIlLoginFallisce()
        {
            JobBrowser.ConForm(form =>
            {
                // Payments (Versamenti) in CSV for one condominium; the job stops at the login, so
                // datoAggiuntivo is never filled.
                CEsitoOperazione esito = form.OttieniFileF24Sync("utente", "password", "12345", "80012345678", "", Dal, Al,
                    TipoFileF24Enum.Versamenti, FormatoFile.Csv, new CancellationTokenSource(), "", "", false, pAttivaLogSuFile: false);

                AssertLoginFallito(esito, form);
                Assert.Null(esito.datoAggiuntivo);
                Assert.Empty(esito.listaEsitiSoggetti);
            });
        }

        [Fact]
        public void CertificazioniAU_SenzaPaginaDelPortaleIlLoginFallisce()
        {
            JobBrowser.ConForm(form =>
            {
                CEsitoOperazione esito = form.OttieniFileCertificazioniSync("utente", "password", "12345", "", Condominio(), 2023,
                    FormatoFile.Csv, new CancellationTokenSource(), "", "", false, pAttivaLogSuFile: false);

                // This job's description ends with "\n\r", so the expected text is LoginFallito
                // plus those two characters.
                AssertLoginFallito(esito, form, LoginFallito + "\n\r");
                Assert.Null(esito.datoAggiuntivo);
                // With the form's default key, GestioneCafInterno is true after this job.
                Assert.True(form.GestoreBrowser.GestioneCafInterno);
            });
        }

        [Fact]
        public void DatiCatastali_SenzaPaginaDelPortaleIlLoginFallisce()
        {
            JobBrowser.ConForm(form =>
            {
                // Cadastral check of the single unit from UnitaDaVerificare; like the other jobs
                // it ends at the login with no per-subject results.
                CEsitoOperazione esito = form.VerificaDatiCatastaliSync("utente", "password", "12345", "", UnitaDaVerificare(),
                    new CancellationTokenSource(), "", "", false, pAttivaLogSuFile: false);

                AssertLoginFallito(esito, form);
                Assert.Empty(esito.listaEsitiSoggetti);
                Assert.Null(esito.datoAggiuntivo);
            });
        }

        /// <summary>
        /// The window: its title, zoom, the address box with "Vai", the navigation commands (the
        /// address box follows every page the browser goes to), and closing it.
        /// </summary>
        [Fact]
        public void FinestraDelBrowser_BarraIndirizziEComandiDiNavigazione()
        {
            JobBrowser.ConForm(form =>
            {
                // The address box and its button are looked up by control name through all nested
                // containers (searchAllChildren true).
                var indirizzo = (TextBox)form.Controls.Find("txtUrl", true)[0];
                var vai = (Button)form.Controls.Find("cmdNaviga", true)[0];
                // Polls the address box for up to 5 s while pumping messages, because the box
                // changes only after the browser reports the navigation.
                void AttendiIndirizzo(string pUrl)
                {
                    DateTime limite = DateTime.Now.AddSeconds(5);
                    while (indirizzo.Text != pUrl && DateTime.Now < limite) JobBrowser.Pompa(10);
                    Assert.Equal(pUrl, indirizzo.Text);
                }

                // Shown with no title set, the window has the default title.
                form.MostraFinestraBrowser();
                Assert.True(form.Visible);
                Assert.Equal("Browser Caronte", form.Text);
                form.ImpostaZoom(0.7);
                Assert.Equal(0.7, form.BrowserControl.ZoomFactor);

                // The browser must be initialised before Vai or Naviga can work; IsOk on the
                // awaited result confirms it.
                Assert.True(JobBrowser.Attendi(form.GestoreBrowser.InizializzaWebBrowser(), 10).IsOk);
                indirizzo.Text = "example.org/a";
                vai.PerformClick();
                AttendiIndirizzo("http://example.org/a");
                form.GestoreBrowser.Naviga("example.org/b");
                AttendiIndirizzo("https://example.org/b");
                // Back and forward move between the two pages, and the box follows each move.
                form.GestoreBrowser.VaiIndietro();
                AttendiIndirizzo("http://example.org/a");
                form.GestoreBrowser.VaiAvanti();
                AttendiIndirizzo("https://example.org/b");
                // A reload keeps the current page; the fixed pump gives it time, and CanGoForward
                // is false because the last page is the current one.
                form.GestoreBrowser.Ricarica();
                JobBrowser.Pompa(200);
                Assert.Equal("https://example.org/b", form.BrowserControl.CoreWebView2.Source);
                Assert.False(form.BrowserControl.CanGoForward);

                // With an empty title the window shows the default title followed by the available
                // WebView2 runtime version.
                form.SetTitolo("");
                form.MostraFinestraBrowser();
                Assert.Equal("Browser Caronte (webView2 version: " + CoreWebView2Environment.GetAvailableBrowserVersionString() + ")", form.Text);

                // closing the window only hides it (a login waiting for the user sees it closed)
                form.Close();
                Assert.False(form.Visible);
                Assert.False(form.IsDisposed);
            });
        }

        /// <summary>
        /// The stand-in counts as an installed runtime: its version is reported, and the browser's
        /// own version appears once the browser has started.
        /// </summary>
        [Fact]
        public void VersioneDelRuntimeWebView2()
        {
            // Checked outside any form: the install info reports the same version as
            // CoreWebView2Environment, with the WebView2 install type.
            InstallInfo info = WebView2Install.GetInfo();
            Assert.Equal(CoreWebView2Environment.GetAvailableBrowserVersionString(), info.Version);
            Assert.Equal(InstallType.WebView2, info.InstallType);

            JobBrowser.ConForm(form =>
            {
                // Before initialisation the manager reports an empty version; after it, the
                // runtime version read above.
                Assert.Equal("", form.GestoreBrowser.GetVersioneWebView2());
                Assert.True(JobBrowser.Attendi(form.GestoreBrowser.InizializzaWebBrowser(), 10).IsOk);
                Assert.Equal(info.Version, form.GestoreBrowser.GetVersioneWebView2());
            });
        }

        #endregion

        #region regole su cui poggiano i lavori

        /// <summary>
        /// A browser manager whose key is neither of the two known ones: a job, called on the form or
        /// on its manager, refuses before the browser starts, and releases the operation.
        /// </summary>
        [Fact]
        public void Autorizzazione_ChiaveErrata_RifiutaPrimaDelBrowser()
        {
            JobBrowser.ConForm(form =>
            {
                // A random Guid matches neither known key, so every job is refused by the
                // authorisation check.
                form.GestoreBrowser.Opzioni.ChiaveAutorizzazione = Guid.NewGuid();
                var token = new CancellationTokenSource();

                // One Sync job called on the form and one job called on a
                // CGestoreVerificaIncarichi built from the form, both with the same token.
                var esiti = new List<CEsitoOperazione>
                {
                    form.OttieniFattureXMLSync("utente", "password", "12345", Dal, Al, Nessuno(), Nessuno(), Nessuno(), token, "", "", false, pCartellaDownloadFileFatture: "x", pAttivaLogSuFile: false),
                    JobBrowser.Attendi(new CGestoreVerificaIncarichi(form).VerificaIncarichi("utente", "password", "12345", token.Token, "", "", false)),
                };

                Assert.All(esiti, esito =>
                {
                    Assert.Equal(EsitoOperazioneEnum.errore, esito.esito);
                    Assert.Equal(NonAutorizzato, esito.descrizione);
                });
                // Each refusal adds exactly one entry to Errori, so the count of the refusal text
                // equals the number of calls.
                Assert.Equal(esiti.Count, form.GestoreBrowser.Errori.FindAll(e => e == NonAutorizzato).Count);
                Assert.Null(form.BrowserControl.CoreWebView2);
                Assert.True(form.GestoreBrowser.TaskConcluso);
            });
        }

        /// <summary>
        /// Both keys pass the authorisation; only the Obridex one enables the built-in CAF account
        /// (whose values are not in the project, so the user name is still missing).
        /// </summary>
        [Fact]
        public void Autorizzazione_SoloLaChiaveObridexAbilitaIlCaf()
        {
            JobBrowser.ConForm(form =>
            {
                // Both known keys are tried in turn on the same form; the assert shows
                // GestioneCafInterno is set on every call, not kept from the previous key.
                foreach (Guid chiave in new[] { CGestoreBrowser.ChiaveMelreno, CGestoreBrowser.ChiaveObridex })
                {
                    form.GestoreBrowser.Opzioni.ChiaveAutorizzazione = chiave;
                    Assert.True(form.GestoreBrowser.Autorizzazione().IsOk);

                    // Empty credentials stop the F24 job at its parameter check; the message shows
                    // the built-in CAF account does not supply the user name.
                    CEsitoOperazione esito = form.OttieniFileF24Sync("", "", "", "80012345678", "", Dal, Al, TipoFileF24Enum.Tutti, FormatoFile.Csv,
                        new CancellationTokenSource(), "", "", false, pAttivaLogSuFile: false);

                    Assert.Equal("Parametro mancante: Nome Utente per login AdE", esito.descrizione);
                    Assert.Equal(chiave == CGestoreBrowser.ChiaveObridex, form.GestoreBrowser.GestioneCafInterno);
                }
                Assert.Null(form.BrowserControl.CoreWebView2);
            });
        }

        /// <summary>
        /// Bad input is refused by the job's own checks before the browser starts.
        /// </summary>
        [Fact]
        public void DatiInIngressoErrati_RifiutatiPrimaDelBrowser()
        {
            JobBrowser.ConForm(form =>
            {
                var token = new CancellationTokenSource();
                // Matches against GetTestoCompleto rather than descrizione alone.
                void Rifiuto(CEsitoOperazione pEsito, string pDescrizione)
                {
                    Assert.Equal(EsitoOperazioneEnum.errore, pEsito.esito);
                    Assert.Contains(pDescrizione, pEsito.GetTestoCompleto());
                }

                // Empty user name: refused for missing credentials.
                Rifiuto(form.OttieniFattureXMLSync("", "password", "12345", Dal, Al, Nessuno(), Nessuno(), Nessuno(), token, "", "", false, pAttivaLogSuFile: false),
                    "Inserire utente,password e codice pin.");
                // Valid credentials but no pCartellaDownloadFileFatture: refused for the missing
                // download folder.
                Rifiuto(form.OttieniFattureXMLSync("utente", "password", "12345", Dal, Al, Nessuno(), Nessuno(), Nessuno(), token, "", "", false, pAttivaLogSuFile: false),
                    "Specifica un percorso in cui scaricare le fatture");
                // The Async call with the dates reversed, so the start is after the end.
                Rifiuto(JobBrowser.Attendi(form.OttieniFattureXMLAsync("utente", "password", "12345", Al, Dal, Nessuno(), Nessuno(), Nessuno(), token, "", "", false, pAttivaLogSuFile: false)),
                    "La data iniziale è successiva alla data finale");
                // F24 job with no condominium tax code, then with the dates reversed.
                Rifiuto(form.OttieniFileF24Sync("utente", "password", "12345", "", "", Dal, Al, TipoFileF24Enum.Tutti, FormatoFile.Csv, token, "", "", false, pAttivaLogSuFile: false),
                    "Parametro mancante: codice fiscale condominio.");
                Rifiuto(form.OttieniFileF24Sync("utente", "password", "12345", "80012345678", "", Al, Dal, TipoFileF24Enum.Tutti, FormatoFile.Csv, token, "", "", false, pAttivaLogSuFile: false),
                    "La data iniziale è successiva alla data finale");
                // Certifications with an empty subject list, then with year 0, which counts as no
                // year.
                Rifiuto(form.OttieniFileCertificazioniSync("utente", "password", "12345", "", new List<CSoggettoFiscale>(), 2023, FormatoFile.Csv, token, "", "", false, pAttivaLogSuFile: false),
                    "Non fornito elenco di soggetti fiscali su cui operare");
                Rifiuto(form.OttieniFileCertificazioniSync("utente", "password", "12345", "", Condominio(), 0, FormatoFile.Csv, token, "", "", false, pAttivaLogSuFile: false),
                    "Non fornito anno di riferimento");
                // Cadastral check with an empty password, then with an empty list of requests.
                Rifiuto(form.VerificaDatiCatastaliSync("utente", "", "12345", "", UnitaDaVerificare(), token, "", "", false, pAttivaLogSuFile: false),
                    "Non fornito parametro in ingresso 'Password'");
                Rifiuto(form.VerificaDatiCatastaliSync("utente", "password", "12345", "", new List<CDatiCatastali_Richiesta>(), token, "", "", false, pAttivaLogSuFile: false),
                    "Non fornito elenco di condomini ed unità immobiliari su cui operare.");

                // None of the refused calls started the browser, and each one released the
                // operation.
                Assert.Null(form.BrowserControl.CoreWebView2);
                Assert.True(form.GestoreBrowser.TaskConcluso);
            });
        }

        /// <summary>
        /// While a Sync job runs (the host pumps its messages), a second Sync call is refused
        /// without releasing the first; the caller's Cancel, while the login pauses for a second,
        /// makes the first return at once and frees the lock (the job itself then notices the
        /// token and ends).
        /// </summary>
        [Fact]
        public void UnaOperazioneAllaVolta_LaSecondaRifiutata_LaPrimaAnnullabile()
        {
            JobBrowser.ConForm(form =>
            {
                // Both are written by the queued action and read only after the first job has
                // returned.
                CEsitoOperazione seconda = null;
                bool primaAncoraInCorso = false;
                // Queued with BeginInvoke so that it runs on the UI thread while the first Sync
                // job is pumping messages, that is, while the first job still holds the lock.
                form.BeginInvoke(new Action(() =>
                {
                    seconda = form.VerificaDatiCatastaliSync("utente", "password", "12345", "", UnitaDaVerificare(),
                        new CancellationTokenSource(), "", "", false, pAttivaLogSuFile: false);
                    // Read right after the refusal: the first job must still be running, which
                    // shows the refusal did not release it.
                    primaAncoraInCorso = !form.GestoreBrowser.TaskConcluso;
                }));

                // The token from AnnullaDopo(0.5) is cancelled during the login's pause, so this
                // Sync call returns with operazioneAnnullata.
                CEsitoOperazione prima = form.OttieniFattureXMLSync("utente", "password", "12345", Dal, Al, Nessuno(), Nessuno(), Nessuno(),
                    JobBrowser.AnnullaDopo(0.5), "", "", false, pCartellaDownloadFileFatture: "x", pAttivaLogSuFile: false);
                // Pumps for 1.5 s so that the job, still running after the Sync call returned, can
                // notice the token and finish before TaskConcluso and OperazioneInCorso are
                // checked.
                JobBrowser.Pompa(1500);

                Assert.Equal(EsitoOperazioneEnum.errore, seconda.esito);
                Assert.Equal(TipoErroreEnum.OperazioneInCorso, seconda.codiceErrore);
                // The refusal names the running operation by the invoice job's label, 'Scarico
                // fatture AdE'.
                Assert.StartsWith("E' in corso l'operazione 'Scarico fatture AdE'", seconda.descrizione);
                Assert.True(primaAncoraInCorso);

                Assert.Equal(EsitoOperazioneEnum.errore, prima.esito);
                Assert.Equal(TipoErroreEnum.operazioneAnnullata, prima.codiceErrore);
                Assert.Equal("Operazione 'Scarico fatture AdE' interrotta", prima.descrizione);
                Assert.Contains(prima.descrizione, form.GestoreBrowser.Errori);
                Assert.True(form.GestoreBrowser.TaskConcluso);
                Assert.Equal("", form.GestoreBrowser.OperazioneInCorso);
            });
        }

        #endregion
    }
}
