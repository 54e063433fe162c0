/*
 * Drives a WebView2 browser through the tax portal to collect F24 tax-payment rows for one or more
 * taxpayers and turn them into CSV text. Both public OttieniFileF24 overloads load login data and
 * a CParametriLancio, run ValidazioneParametri, and then hand NavigazioneF24 to
 * StartOperazioneAnnullabile. NavigazioneF24 logs in once and calls
 * ElaborazioneDiUnSingoloSoggettoFiscale for each taxpayer in turn. That method reaches the F24
 * search page and calls PrelevaFileCsv, which reads the result table through
 * getTributiF24FromTable. Each taxpayer's CSV is then either written to a file or returned
 * Base64-encoded in esitoOperazione.datoAggiuntivo, depending on _salvaFileCsv.
 */
using CodicePerDLL;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Text.Json;
using Microsoft.Web.WebView2.Core;
using System.Security.Policy;
using System.Threading;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace SolteDex.Classi {
    public class CParametriTemporaneo {
        public string? piva_cf { get; set; }
        public int Anno { get; set; }
    }

    /// <summary>
    /// Holds its run state in instance fields that are shared by the navigation methods, so one
    /// instance should run one OttieniFileF24 call at a time.
    /// </summary>
    public class CGestoreFileF24 : CGestoreBase {
        /// <summary>
        /// Parameters for one run, read by NavigazioneF24 and PrelevaFileCsv. The constructor
        /// replaces the default list with the list it is given, so the multi-subject overload works
        /// on the caller's own list object.
        /// </summary>
        private class CParametriLancio {
            public List<CSoggettoFiscale> listaSoggettiFiscali { get; set; } = new List<CSoggettoFiscale>();

            public DateTime pDataDa { get; set; }
            public DateTime pDataA { get; set; }
            public TipoFileF24Enum pTipoFileRichiesto { get; set; }
            public FormatoFile pFormatoRisultato { get; set; }

            public CParametriLancio(List<CSoggettoFiscale> pListaSoggettiFiscali, DateTime pDataDa, DateTime pDataA, TipoFileF24Enum pTipoFileRichiesto, FormatoFile pFormatoRisultato) {
                this.listaSoggettiFiscali = pListaSoggettiFiscali;
                this.pDataDa = pDataDa;
                this.pDataA = pDataA;
                this.pTipoFileRichiesto = pTipoFileRichiesto;
                this.pFormatoRisultato = pFormatoRisultato;
            }
        }

        private CGestoreLogin _gestoreLogin { get; set; }
        private CGestoreCassettoFiscale _gestoreCassettoFiscale { get; set; }
        /// <summary>
        /// True in the multi-subject overload, which writes one CSV file per taxpayer. False in the
        /// single-subject overload, which puts the CSV Base64-encoded into
        /// esitoOperazione.datoAggiuntivo instead.
        /// </summary>
        private bool _salvaFileCsv { get; set; }
        /// <summary>
        /// One-based position of the taxpayer being processed, used only for progress reports. It
        /// is reset to 0 before each loop.
        /// </summary>
        private int _counter { get; set; }
        private CParametriLancio _parametriLancio { get; set; }
        /// <summary>
        /// Public despite the underscore prefix. ValidazioneParametri switches it to
        /// CafCommercialista in internal-CAF mode, and the single-subject overload never resets it,
        /// so a value set by an earlier call carries over.
        /// </summary>
        public TipologiaUtenza_Enum _tipologiaUtente { get; set; } = TipologiaUtenza_Enum.AmministratoreCondominio;

        /// <summary>
        /// Collects every row read by PrelevaFileCsv across all taxpayers. Only the single-subject
        /// overload clears it; the multi-subject overload keeps appending to it across calls.
        /// </summary>
        public List<CTributiF24> DatiF24Scaricati { get; set; } = new List<CTributiF24>();


        /// <summary>
        /// Both helpers share the same browser host, so login and fiscal-drawer navigation act on
        /// the same page this class later scripts.
        /// </summary>
        public CGestoreFileF24(IBrowserHost pBrowserHost) : base(pBrowserHost) {
            _gestoreLogin = new CGestoreLogin(pBrowserHost);
            _gestoreCassettoFiscale = new CGestoreCassettoFiscale(pBrowserHost);
        }

        /// <summary>
        /// Genera un file per condominio con tutti i dati di versamenti e compensazioni tributi f24
        /// </summary>
        /// <param name="pUserName"></param>
        /// <param name="pPassword"></param>
        /// <param name="pCodPin"></param>
        /// <param name="pPIVA"></param>
        /// <param name="pCOD_SEG"></param>
        /// <param name="pDataDa"></param>
        /// <param name="pDataA"></param>
        /// <param name="pTipoFileRichiesto"></param>
        /// <param name="pFormatoRisultato"></param>
        /// <param name="pCancellationToken"></param>
        /// <param name="pUtenteLicenza"></param>
        /// <param name="pPasswordLicenza"></param>
        /// <param name="pAttivaGestioneLicenze"></param>
        /// <param name="pMostraBrowser"></param>
        /// <returns></returns>
        public async Task<CEsitoOperazione> OttieniFileF24(string pUserName, string pPassword, string pCodPin, string pPIVA, string pCOD_SEG, DateTime pDataDa, DateTime pDataA, TipoFileF24Enum pTipoFileRichiesto, FormatoFile pFormatoRisultato, CancellationToken pCancellationToken, string pUtenteLicenza, string pPasswordLicenza, bool pAttivaGestioneLicenze, bool pMostraBrowser = false) {
            // Single-taxpayer entry point. It builds a one-element subject list from pPIVA and
            // returns the CSV Base64-encoded rather than saving it.
            if (pMostraBrowser) {
                browserHost.MostraFinestraBrowser(false, false);
            }

            // No progress reporter is passed here (null), so NavigazioneF24 sends no progress
            // reports for this overload.
            InizializzaDatiGenerali(pUtenteLicenza, pPasswordLicenza, pAttivaGestioneLicenze, pMostraBrowser, pCancellationToken, null);
            InizializzaDatiLogin(pUserName, pPassword, pCodPin, pCOD_SEG);

            _parametriLancio = new CParametriLancio(new List<CSoggettoFiscale>(), pDataDa, pDataA, pTipoFileRichiesto, pFormatoRisultato);

            _salvaFileCsv = false;

            DatiF24Scaricati.Clear();
            browserHost.GestoreBrowser.InizioLavoro();

            try {
                browserHost.GestoreBrowser.GestioneCafInterno = false;
                // Passing true makes the P.IVA mandatory. Validation runs before the subject is
                // built because it may switch _tipologiaUtente to CafCommercialista.
                CEsitoOperazione vEsito = ValidazioneParametri(pDataDa, pDataA, true, pPIVA);
                if (vEsito.esito != EsitoOperazioneEnum.ok) {
                    return vEsito;
                }

                // The same value is used for both constructor arguments. In CAF/commercialista
                // mode, including the internal-CAF case chosen by validation just above, the
                // subject is marked as Delegato.
                CSoggettoFiscale soggetto = new CSoggettoFiscale(pPIVA, pPIVA);
                if (_tipologiaUtente == TipologiaUtenza_Enum.CafCommercialista) {
                    soggetto.accedi_comeEnum = AccediCome_Enum.Delegato;
                }
                _parametriLancio.listaSoggettiFiscali.Add(soggetto);

                // NavigazioneF24 stores its results in the inherited esitoOperazione, which is
                // returned below once the operation completes or is cancelled through the base
                // class.
                esitoOperazione = await StartOperazioneAnnullabile(NavigazioneF24);
            } catch (Exception ex) {
                // Any exception thrown during setup, validation or navigation becomes an error
                // result instead of propagating to the caller.
                return AssegnaEsitoDaEccezione(ex, "CGestoreFileF24 - OttieniFileF24 ");
            }

            return esitoOperazione;
        }

        /// <summary>
        /// Genera un file che può contenere molteplici dati tributo fp24 di più soggetti fiscali
        /// </summary>
        /// <param name="pUserName"></param>
        /// <param name="pPassword"></param>
        /// <param name="pCodPin"></param>
        /// <param name="pDataDa"></param>
        /// <param name="pDataA"></param>
        /// <param name="pListaSoggettiFiscali"></param>
        /// <param name="pTipoFileRichiesto"></param>
        /// <param name="pFormatoRisultato"></param>
        /// <param name="pCancellationToken"></param>
        /// <param name="pUtenteLicenza"></param>
        /// <param name="pPasswordLicenza"></param>
        /// <param name="pAttivaGestioneLicenze"></param>
        /// <param name="pMostraBrowser"></param>
        /// <param name="pProgress"></param>
        /// <param name="pTipologiaUtente"></param>
        /// <returns></returns>
        public async Task<CEsitoOperazione> OttieniFileF24(string pUserName, string pPassword, string pCodPin, string pCOD_SEG,
                                    DateTime pDataDa, DateTime pDataA,
                                    List<CSoggettoFiscale> pListaSoggettiFiscali,
                                    TipoFileF24Enum pTipoFileRichiesto, FormatoFile pFormatoRisultato,
                                    CancellationToken pCancellationToken, string pUtenteLicenza,
                                    string pPasswordLicenza, bool pAttivaGestioneLicenze, bool pMostraBrowser = false,
                                    IProgress<CProgressoElaborazione>? pProgress = null,
                                    TipologiaUtenza_Enum pTipologiaUtente = TipologiaUtenza_Enum.AmministratoreCondominio) {
            // Multi-taxpayer entry point. It processes every subject in pListaSoggettiFiscali,
            // writes one CSV file per subject and reports progress through pProgress.
            try {
                if (pMostraBrowser) {
                    browserHost.MostraFinestraBrowser(false, false);
                }

                InizializzaDatiGenerali(pUtenteLicenza, pPasswordLicenza, pAttivaGestioneLicenze, pMostraBrowser, pCancellationToken, pProgress);
                InizializzaDatiLogin(pUserName, pPassword, pCodPin, pCOD_SEG);
                _salvaFileCsv = true;
                // The user type is set before validation, which may still override it to
                // CafCommercialista in internal-CAF mode.
                _tipologiaUtente = pTipologiaUtente;

                _parametriLancio = new CParametriLancio(pListaSoggettiFiscali, pDataDa, pDataA, pTipoFileRichiesto, pFormatoRisultato);

                base.progress = pProgress;

                browserHost.GestoreBrowser.InizioLavoro();

                // Called without the P.IVA flag, so no single tax code is required; the subjects
                // come from the list.
                CEsitoOperazione vEsito = ValidazioneParametri(pDataDa, pDataA);
                if (vEsito.esito != EsitoOperazioneEnum.ok) {
                    return vEsito;
                }

                esitoOperazione = await StartOperazioneAnnullabile(NavigazioneF24);
            } catch (Exception ex) {
                return AssegnaEsitoDaEccezione(ex, "CGestoreFileF24 - OttieniFileF24 ");
            }

            return esitoOperazione;
        }

        /// <summary>
        /// Checks credentials and dates in a fixed order and returns the first failure, which is
        /// also reported through SegnalaAnomalia. If every check passes, it returns an ok result.
        /// </summary>
        private CEsitoOperazione ValidazioneParametri(DateTime pDataDa, DateTime pDataA, bool pChiamataDaObridex = false, string pPIVA = "") {

            CEsitoOperazione vEsito = new CEsitoOperazione();

            // Clears internal-CAF mode so that a value left over from an earlier run cannot skip
            // the condition below.
            browserHost.GestoreBrowser.GestioneCafInterno = false;

            // Internal-CAF mode applies only when SPID is off, username, password and PIN are all
            // empty, and CAF use is enabled. The login fields are then filled from
            // CDefaultUserData after Base64 decoding.
            if (!browserHost.GestoreBrowser.AutenticazioneConSPID
                && string.IsNullOrEmpty(loginData.UserName) && string.IsNullOrEmpty(loginData.Password) && string.IsNullOrEmpty(loginData.CodicePin)
                && browserHost.GestoreBrowser.AbilitatoUsoCaf()) {
                // Gestione caso FO
                browserHost.GestoreBrowser.GestioneCafInterno = true;
                _tipologiaUtente = TipologiaUtenza_Enum.CafCommercialista;
                loginData.UserName = CUtility.Base64Decode(CDefaultUserData.UserName);
                loginData.Password = CUtility.Base64Decode(CDefaultUserData.Password);
                loginData.CodicePin = CUtility.Base64Decode(CDefaultUserData.CodPin);
                loginData.CodiceSegreto = CUtility.Base64Decode(CDefaultUserData.COD_SEG);
            }

            // A username is required in every mode, including SPID.
            if (string.IsNullOrEmpty(loginData.UserName)) {
                vEsito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin,
                                            "Parametro mancante: Nome Utente per login AdE");
                browserHost.SegnalaAnomalia(vEsito.descrizione);
                return vEsito;
            }

            // Password and PIN are required only when SPID authentication is not used.
            if (!browserHost.GestoreBrowser.AutenticazioneConSPID) {
                if (string.IsNullOrEmpty(loginData.Password)) {
                    vEsito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin,
                                                "Parametro mancante: Password per login AdE");
                    browserHost.SegnalaAnomalia(vEsito.descrizione);
                    return vEsito;
                }
                if (string.IsNullOrEmpty(loginData.CodicePin)) {
                    vEsito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin,
                                                "Parametro mancante: Codice Pin per login AdE");
                    browserHost.SegnalaAnomalia(vEsito.descrizione);
                    return vEsito;
                }
            }
            // The secret code and, for the single-subject call, the P.IVA are checked here only in
            // internal-CAF mode. The later P.IVA check covers the other modes.
            if (browserHost.GestoreBrowser.GestioneCafInterno) {
                if (string.IsNullOrEmpty(loginData.CodiceSegreto)) {
                    vEsito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin,
                                                "Parametro mancante: Codice Segreto per login AdE");
                    browserHost.SegnalaAnomalia(vEsito.descrizione);
                    return vEsito;
                }
                if (pChiamataDaObridex && string.IsNullOrEmpty(pPIVA)) {
                    vEsito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin,
                                                "Parametro mancante: Codice Fiscale/P.IVA");
                    browserHost.SegnalaAnomalia(vEsito.descrizione);
                    return vEsito;
                }
            }

            // default(DateTime) means a date was not supplied. Equal start and end dates pass, so
            // a one-day range is valid.
            if (pDataDa == default(DateTime) || pDataA == default(DateTime)) {
                vEsito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreIntervalloDate,
                                                "Data iniziale e/o finale non fornita");
                browserHost.SegnalaAnomalia(vEsito.descrizione);
                return vEsito;
            }

            if (pDataDa > pDataA) {
                vEsito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreIntervalloDate,
                                                "La data iniziale è successiva alla data finale");
                browserHost.SegnalaAnomalia(vEsito.descrizione);
                return vEsito;
            }

            if (pDataA > DateTime.Today) {
                pDataA = DateTime.Today;
            }

            if (pChiamataDaObridex && string.IsNullOrEmpty(pPIVA)) {
                vEsito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreIntervalloDate,
                                                "Parametro mancante: codice fiscale condominio.");
                browserHost.SegnalaAnomalia(vEsito.descrizione);
                return vEsito;
            }

            // Parametri ok
            vEsito.esito = EsitoOperazioneEnum.ok;

            return vEsito;
        }

        /// <summary>
        /// Precondizione: siamo nella pagina di Ricerca Tributi F24.
        /// </summary>
        /// <param name="pTipoFile"></param>
        /// <param name="pIntestazioni"></param>
        /// <returns></returns>
        private async Task<(string, CEsitoOperazione)> PrelevaFileCsv(TipoFileF24Enum pTipoFile, bool pIntestazioni) {
            // Returns the CSV text together with an outcome. The text is empty whenever the
            // outcome is an error, or an avviso when no rows are found. Rows that are read are
            // also appended to DatiF24Scaricati.
            CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");

            try {
                // Gestione versamenti o compensazioni
                var versamentiCompensazioni = "";
                var script = "";
                // Selects the debit or credit radio button on the search form. Any other
                // TipoFileF24Enum value leaves the form's current choice in place.
                if (pTipoFile == TipoFileF24Enum.Versamenti) {
                    versamentiCompensazioni = "Tipologia tributo: Debito";
                    script = "document.querySelectorAll(\"#D1_1\")[0].checked = true;";
                    await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(script);
                } else if (pTipoFile == TipoFileF24Enum.Compensazioni) {
                    versamentiCompensazioni = "Tipologia tributo: Credito";
                    script = "document.querySelectorAll(\"#C1_1\")[0].checked = true;";
                    await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(script);
                }

                // Built only to add the search criteria to the error message if the portal rejects
                // the search.
                string debugCriteri = $"Criteri di ricerca, dalla data: {_parametriLancio.pDataDa} alla data: {_parametriLancio.pDataA} {versamentiCompensazioni}";

                // Fills both date inputs in two-digit day, two-digit month, four-digit year form,
                // separated by slashes, and then submits the form.
                script = @"
            document.querySelectorAll(""#dataDal_1"")[0].value = """ + _parametriLancio.pDataDa.ToString("dd/MM/yyyy") + @""";
            document.querySelectorAll(""#dataAl_1"")[0].value = """ + _parametriLancio.pDataA.ToString("dd/MM/yyyy") + @""";
        ";
                await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(script);
                await browserHost.GestoreBrowser.querySelectorAllClick(".btn.btn-primary[type='submit']");

                var idElemDialogoErrore = ".notification.alert.alert-warning";
                // After submitting, the page shows either a results table or a warning box. If
                // neither appears within the timeout of 5, the call returns an error.
                if (!await browserHost.GestoreBrowser.WaitForVisibilityAlternativeValues("table.table", idElemDialogoErrore, 5)) {
                    esito.esito = EsitoOperazioneEnum.errore;
                    esito.descrizione = "Non trovata tabella risultati né messaggio errore dopo ricerca";
                    browserHost.SegnalaAnomalia(esito.descrizione);
                    return ("", esito);
                }

                // The warning box is checked first because the wait above succeeds on either
                // element.
                if (await browserHost.GestoreBrowser.querySelectorAll(idElemDialogoErrore)) {
                    // Errore ricerca
                    string errore = (JsonSerializer.Deserialize(await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync("document.querySelectorAll('.notification.alert.alert-warning > div > p')[0].textContent;"), typeof(string)) ?? "").ToString();
                    errore = errore.Replace("\n", "").Replace("\t", "");
                    esito.esito = EsitoOperazioneEnum.errore;
                    esito.descrizione = $"Errore ricerca tributi f24: {debugCriteri} {errore}";
                    Logga(esito.descrizione, LogGravitaEnum.warning);
                    return ("", esito);
                }

                // Sembra che a volte l'intestazione di tabella finisca per comparire, ma senza contenuto, fra i dati
                await browserHost.GestoreBrowser.WaitForVisibilityText("h3.h4 em", "textContent", "Totale versato", 30);

                // Se arrivato qui la tabella risultati è stata trovata
                List<CTributiF24>? vDatiF24 = await getTributiF24FromTable();
                // An empty table is reported as an avviso rather than an error. Callers treat any
                // non-ok outcome as "no data" for this type.
                if (vDatiF24 == null || vDatiF24.Count == 0) {
                    esito.esito = EsitoOperazioneEnum.avviso;
                    esito.descrizione = $"Nel periodo indicato non risultano versamenti di ritenuta";
                    return (string.Empty, esito);
                }

                // Rows are accumulated before the CSV is built, so DatiF24Scaricati grows even
                // when the caller later discards the CSV.
                DatiF24Scaricati.AddRange(vDatiF24);
                string fileCsvF24 = CTributiF24.GeneraFileCsv(vDatiF24, pIntestazioni);

                return (fileCsvF24, esito);

            } catch (Exception ex) {
                esito.esito = EsitoOperazioneEnum.errore;
                esito.descrizione = $"Eccezione in PrelevaFileCsv tipo {pTipoFile}: {ex.Message} {ex.StackTrace}";
                browserHost.SegnalaAnomalia(esito.descrizione);
                return ("", esito);
            }
        }

        /// <summary>
        /// Runs once per call. It loads the portal home page, logs in, waits for the fiscal drawer
        /// page, and then processes every subject in order. A failure for one subject is recorded
        /// on that subject and does not stop the loop; only a failed login ends the run with an
        /// overall error.
        /// </summary>
        private async Task<CEsitoOperazione> NavigazioneF24() {
            await InizializzaWebBrowser("https://portale.agenziaentrate.gov.it/PortaleWeb/home");
            // The overall outcome starts as ok. Per-subject results are added to it through
            // AggiungiEsitoSoggetto as the loop runs.
            esitoOperazione.esito = EsitoOperazioneEnum.ok;

            // Attende caricamento portale adE
            await browserHost.GestoreBrowser.NavigaEAttendiPagina("https://portale.agenziaentrate.gov.it/PortaleWeb/home", 30);

            // Esegue LOGIN
            CEsitoOperazione vEsitoLogin = await _gestoreLogin.EseguiLoginSeNecessario(loginData, true);
            if (vEsitoLogin.esito != EsitoOperazioneEnum.ok) {
                esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin, vEsitoLogin.descrizione);
                browserHost.SegnalaAnomalia(esitoOperazione.descrizione);
                return esitoOperazione;
            }

            // Login and the page check happen once, before the loop, so every subject reuses the
            // same session.
            await _gestoreCassettoFiscale.VerificaSePaginaCaricata(30);

            _counter = 0;

            // Elabora un condominio alla volta
            foreach (CSoggettoFiscale soggettoFiscale in _parametriLancio.listaSoggettiFiscali) {
                // Counting starts at 1. With 3 subjects, integer division gives 33, 66 and 100
                // percent.
                _counter++;
                if (progress != null && _parametriLancio.listaSoggettiFiscali != null) {
                    progress.Report(new CProgressoElaborazione {
                        NumeroElemento = _counter,
                        PercentualeAvanzamento = (_counter * 100) / _parametriLancio.listaSoggettiFiscali.Count,
                        TotaleElementi = _parametriLancio.listaSoggettiFiscali.Count,
                        MessaggioPersonalizzato = $"Elaborazione soggetto fiscale {soggettoFiscale.ToString()} ({_counter} di {_parametriLancio.listaSoggettiFiscali.Count})"
                    });
                }

                // The boolean result is not used, because each subject's outcome is already stored
                // in esitoOperazione.
                await ElaborazioneDiUnSingoloSoggettoFiscale(soggettoFiscale);
            }

            // Signals that the browser work has finished; this runs even when some subjects have
            // failed.
            browserHost.GestoreBrowser.OnLavoroCompletato(null);

            return esitoOperazione;
        }

        /// <summary>
        /// Creates the subfolder only when the SeparaInCartellePerCondominio option is set. A
        /// failure is recorded as an error for that subject instead of being thrown.
        /// </summary>
        private void CreaCartellaPerSoggettoFiscale(string cfSoggettoFiscale) {
            try {
                if (browserHost.GestoreBrowser.Opzioni.SeparaInCartellePerCondominio) {
                    // Creo cartella condominio
                    string vNomeFolderCondominio = Path.Combine(browserHost.GestoreBrowser.Opzioni.CartellaDownloadFiles, cfSoggettoFiscale);
                    if (!Directory.Exists(vNomeFolderCondominio)) {
                        Directory.CreateDirectory(vNomeFolderCondominio);
                    }
                }
            } catch (Exception ex) {
                esitoOperazione.AggiungiEsitoSoggetto(cfSoggettoFiscale, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreImprevisto, "Impossibile creare la cartella per il soggetto fiscale: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Navigates for one subject from the fiscal drawer to the F24 search page, then collects
        /// the CSV and saves or returns it. It returns true only when a CSV containing the header
        /// columns is produced; every failure path records a per-subject result and returns false.
        /// </summary>
        private async Task<bool> ElaborazioneDiUnSingoloSoggettoFiscale(CSoggettoFiscale pSoggettoFiscale) {
            Logga("inizio elaborazione per il soggetto fiscale " + pSoggettoFiscale?.ToString(), LogGravitaEnum.per_utente);

            // pSoggettoFiscale is dereferenced here, so a null subject would throw at this point.
            CreaCartellaPerSoggettoFiscale(pSoggettoFiscale.cf_piva);

            // An Incaricato subject must first be selected as the utenza being acted for;
            // otherwise the drawer would open for the logged-in user.
            if (pSoggettoFiscale.accedi_comeEnum == AccediCome_Enum.Incaricato) {
                CEsitoOperazione vEsitoSelAsIncarico = await _gestoreCassettoFiscale.SelezionaTipoUtenzaComeIncaricato(pSoggettoFiscale.cf_piva, false);
                if (vEsitoSelAsIncarico.esito != EsitoOperazioneEnum.ok) {
                    CEsitoSoggetto vEsitoS = esitoOperazione.AggiungiEsitoSoggetto(pSoggettoFiscale.cf_piva, EsitoOperazioneEnum.errore, TipoErroreEnum.licenzaCondominioNonPresente, vEsitoSelAsIncarico.descrizione, false);
                    browserHost.SegnalaAnomalia(vEsitoS.descrizione);
                    return false;
                }
            }

            // Accesso cassetto fiscale
            CEsitoOperazione vEsito = await _gestoreCassettoFiscale.AccediCassettoFiscale(pSoggettoFiscale, loginData);
            // Only an errore outcome stops processing; an avviso from the drawer access lets
            // navigation continue.
            if (vEsito.esito == EsitoOperazioneEnum.errore) {
                CEsitoSoggetto vEsitoS = esitoOperazione.AggiungiEsitoSoggetto(pSoggettoFiscale.cf_piva, EsitoOperazioneEnum.errore, TipoErroreEnum.licenzaCondominioNonPresente,
                        "Errore durante l'accesso al cassetto fiscale del soggetto " + pSoggettoFiscale?.ToString() + " : " + vEsito.descrizione, true);
                browserHost.SegnalaAnomalia(vEsitoS.descrizione);
                return false;
            }

            // Click link "Consultazioni"
            await AttesaPseudoUmana();
            string elConsultazioniDOM = "a[href='https://cassetto.agenziaentrate.gov.it/cassfisc-web']";
            if (!await browserHost.GestoreBrowser.WaitForVisibility(elConsultazioniDOM)) {
                AggiungiSottoEsitoErrore(pSoggettoFiscale.cf_piva, TipoErroreEnum.erroreNavigazioneSitoAdE, "Non trovato pulsante 'Consultazioni' nella pagina del cassetto fiscale", true);
                return false;
            }
            await browserHost.GestoreBrowser.querySelectorAllClick(elConsultazioniDOM);

            // Click link "Versamenti"            
            await AttesaPseudoUmana();
            string elVersamentiDOM = "a[href='/cassfisc-web/CassettoFiscaleServlet?Ric=VERS']";
            if (!await browserHost.GestoreBrowser.WaitForVisibility(elVersamentiDOM)) {
                AggiungiSottoEsitoErrore(pSoggettoFiscale.cf_piva, TipoErroreEnum.erroreNavigazioneSitoAdE, "Non trovato pulsante 'Versamenti' nella pagina del cassetto fiscale", true);
                return false;
            }
            await browserHost.GestoreBrowser.querySelectorAllClick(elVersamentiDOM);

            // Click link "Ricerche tributi f24"
            await AttesaPseudoUmana();
            string elRicercheTributiF24DOM = "a[href='/cassfisc-web/CassettoFiscaleServlet?Ric=F24Sel']";
            string elMessaggioErrore = "h3.notification-title";
            // Waits up to 10 for either the search link or a notification heading. The heading is
            // checked next, because the wait succeeds on either one.
            if (!await browserHost.GestoreBrowser.WaitForVisibilityAlternativeValues(elRicercheTributiF24DOM, elMessaggioErrore, 10)) {
                AggiungiSottoEsitoErrore(pSoggettoFiscale.cf_piva, TipoErroreEnum.erroreNavigazioneSitoAdE, "Non trovato pulsante 'Ricerche tributi f24' nella pagina del cassetto fiscale", true);
                return false;
            }
            await browserHost.GestoreBrowser.WaitForVisibility(elRicercheTributiF24DOM);

            // This notification text means the portal has no data for this subject, so no search
            // is attempted.
            if (await browserHost.GestoreBrowser.querySelectorAllWithText(elMessaggioErrore, "textContent", "Informazioni non presenti", false)) {
                CEsitoSoggetto vEsitoS = esitoOperazione.AggiungiEsitoSoggetto(pSoggettoFiscale.cf_piva, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE,
                    $"Dati non presenti  per il soggetto fiscale {pSoggettoFiscale}", false
                );
                browserHost.SegnalaAnomalia(vEsitoS.descrizione);
                return false;
            }

            await browserHost.GestoreBrowser.querySelectorAllClick(elRicercheTributiF24DOM);

            await AttesaPseudoUmana();

            string idElemDataVersamento = "#tabf-1 > h2";
            // The search page counts as loaded only when the date-search heading shows this exact
            // text within 6.
            if (!await browserHost.GestoreBrowser.WaitForVisibilityText(idElemDataVersamento, "textContent", "Ricerca per data versamento", 6)) {
                CEsitoSoggetto vEsitoS = esitoOperazione.AggiungiEsitoSoggetto(pSoggettoFiscale.cf_piva, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE,
                    $"Dati non presenti  per il soggetto fiscale {pSoggettoFiscale}", false
                );
                browserHost.SegnalaAnomalia(vEsitoS.descrizione);
                return false;
            }

            // Only the first CSV block carries the header row, so that the two blocks can be
            // joined into one file.
            var creaRigaIntestazioniCSV = true;

            string fileInCsv = "";

            // Preleva i dati in csv
            if (_parametriLancio.pTipoFileRichiesto != TipoFileF24Enum.Tutti) {
                (string csv, CEsitoOperazione esito) = await PrelevaFileCsv(_parametriLancio.pTipoFileRichiesto, creaRigaIntestazioniCSV);
                // With a single requested type, any non-ok outcome, including the "no rows"
                // avviso, ends processing for this subject with that outcome.
                if (esito.esito != EsitoOperazioneEnum.ok) {
                    esitoOperazione.AggiungiEsitoSoggetto(pSoggettoFiscale.cf_piva, esito.esito, TipoErroreEnum.nonDefinito, esito.descrizione + " per il soggetto " + pSoggettoFiscale?.ToString(), true);
                    Logga(esito.descrizione, LogGravitaEnum.per_utente);
                    return false;
                }

                fileInCsv = csv;
            } else {

                #region Gestione Tributi F24 Versamenti e Compensazioni

                string fileCsvVersamenti = "";
                string fileCompensazioni = "";

                (string csv, CEsitoOperazione esito) = await PrelevaFileCsv(TipoFileF24Enum.Versamenti, creaRigaIntestazioniCSV);
                // The compensation block omits the header only if the payment block actually
                // produced text. If payments are missing, the header moves to the compensation
                // block.
                if (esito.esito == EsitoOperazioneEnum.ok) {
                    fileCsvVersamenti = csv;
                    if (!string.IsNullOrEmpty(fileCsvVersamenti)) {
                        // ho scritto le righe con i dati => NON serve una ulteriore riga di intestazione nel file delle compensazioni
                        creaRigaIntestazioniCSV = false;
                    }
                } else {
                    AggiungiSottoEsitoWarning(pSoggettoFiscale.cf_piva, TipoErroreEnum.nonDefinito, "Versamenti non disponibili: " + esito.descrizione, false);
                }

                (string csvCom, CEsitoOperazione esitoCom) = await PrelevaFileCsv(TipoFileF24Enum.Compensazioni, creaRigaIntestazioniCSV);
                if (esitoCom.esito == EsitoOperazioneEnum.ok) {
                    fileCompensazioni = csvCom;
                } else {
                    AggiungiSottoEsitoWarning(pSoggettoFiscale.cf_piva, TipoErroreEnum.nonDefinito, "Compensazioni non disponibili: " + esitoCom.descrizione, false);
                }

                // Concatenated as is: the payment block with its header, followed by compensation
                // rows without a header.
                fileInCsv = fileCsvVersamenti + fileCompensazioni;

                #endregion
            }

            // The header columns mark the text as real F24 data. If both blocks failed, or the
            // text lacks the header, the subject is recorded as having no data.
            if (!string.IsNullOrEmpty(fileInCsv) && fileInCsv.Contains($"\"selezione\";\"data\";\"tributo\"")) {
                // I dati f24 ci sono: ora il file f24.csv è pronto, lo salvo su file se mi è stato ordinato

                if (_salvaFileCsv) {
                    // Imposto il path dove salvare il file csv
                    string PATH_DOWNLOAD_FILES = Path.Combine(browserHost.GestoreBrowser.Opzioni.CartellaDownloadFiles, pSoggettoFiscale.cf_piva);
                    // The file always goes in a subfolder named after cf_piva, so the folder is
                    // created here whatever the SeparaInCartellePerCondominio setting.
                    if (!Directory.Exists(PATH_DOWNLOAD_FILES)) {
                        Directory.CreateDirectory(PATH_DOWNLOAD_FILES);
                    }

                    // The name includes the current day, so a second run on the same day
                    // overwrites the earlier file.
                    string nomeFileCompleto = GetNomeFileCsv(pSoggettoFiscale);
                    PATH_DOWNLOAD_FILES = Path.Combine(PATH_DOWNLOAD_FILES, nomeFileCompleto);

                    try {
                        File.WriteAllText(PATH_DOWNLOAD_FILES, fileInCsv);
                    } catch (Exception ex) {
                        string message = "Errore durante il salvataggio del file " + nomeFileCompleto + " " +
                                            $"per il soggetto fiscale {pSoggettoFiscale} : {ex.Message}";
                        CEsitoSoggetto vEsitoS = esitoOperazione.AggiungiEsitoSoggetto(pSoggettoFiscale.cf_piva, EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, message, true);
                        browserHost.SegnalaAnomalia(vEsitoS.descrizione);
                        return false;
                    }


                    Logga($"Completata generazione file dati f24 {nomeFileCompleto}", LogGravitaEnum.successo);
                    esitoOperazione.AggiungiEsitoSoggetto(pSoggettoFiscale.cf_piva, EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, $"Completata generazione file dati f24 {nomeFileCompleto}", false, PATH_DOWNLOAD_FILES);


                    return true;
                } else {
                    // In single-subject mode, the CSV text is returned to the caller
                    // Base64-encoded, and the overall outcome is marked ok.
                    esitoOperazione.datoAggiuntivo = CUtility.Base64Encode(fileInCsv);
                    esitoOperazione.esito = EsitoOperazioneEnum.ok;
                    return true;
                }
            }

            // Reached when no CSV text was produced, or when the text lacks the header columns.
            CEsitoSoggetto vEsitoSogg = esitoOperazione.AggiungiEsitoSoggetto(pSoggettoFiscale.cf_piva, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE,
                $"Dati non presenti  per il soggetto fiscale {pSoggettoFiscale}", false
            );
            browserHost.SegnalaAnomalia(vEsitoSogg.descrizione);
            return false;
        }

        /// <summary>
        /// Precondition: the F24 results table is on the page. It reads the first table.table
        /// element through a script and maps each row to a CTributiF24.
        /// </summary>
        public async Task<List<CTributiF24>> getTributiF24FromTable() {
            List<CTributiF24> result = new List<CTributiF24>();

            // Skips row 0, the header. Each cell is assigned by column index 0 to 6: data,
            // tributo, descrtributo, rateazione, anno, debito, credito. Tabs, newlines, " €" and
            // &nbsp; are stripped from each cell's innerHTML. selezione is the row index as text,
            // so the third data row gets "3". Rows whose first cell is "Totali" are dropped.
            string vScript = @"
                 function tableToJson(table) { 
                        var data = [];
                        for (var i=1; i<table.rows.length; i++) { 
                            var tableRow = table.rows[i]; 
                            var rowData = {
                              selezione:'',
                              data:'',
                              tributo:'',
                              descrtributo:'',
                              rateazione:'',
                              anno:'',
                              debito:'',
                              credito:'',                            
                            }; 
                            for (var j=0; j<tableRow.cells.length; j++) {
                            	var valore = tableRow.cells[j].innerHTML;
                                valore = valore.replaceAll('\t','');
                                valore = valore.replaceAll('\n','');
                                valore = valore.replaceAll(' €','');
                                valore = valore.replaceAll('&nbsp;','');
                            	rowData.selezione = i+'';
                                rowData.data = (j==0) ? valore : rowData.data;
                                rowData.tributo = (j==1) ? valore : rowData.tributo;
                                rowData.descrtributo = (j==2) ? valore : rowData.descrtributo;
                                rowData.rateazione = (j==3) ? valore : rowData.rateazione;
                                rowData.anno = (j==4) ? valore : rowData.anno;
                                rowData.debito = (j==5) ? valore : rowData.debito;
                                rowData.credito = (j==6) ? valore : rowData.credito;
                            } 
                            if (rowData.data == 'Totali')
                                continue;
                            data.push(rowData); 
                        } 
                        return data; 
                    }


                    var tabella = document.querySelectorAll('table.table')[0];
                    tableToJson(tabella);                    
            ";

            // The returned array is JSON-encoded by ExecuteScriptAsync, and its property names
            // match what is deserialized into CTributiF24 below.
            string? strJson = await browserHost.GestoreBrowser.getBrowser().CoreWebView2.ExecuteScriptAsync(vScript);

            // A null script result leaves the list empty.
            if (strJson != null) {

                result = JsonSerializer.Deserialize<List<CTributiF24>>(strJson);
            }

            return result;
        }

        /// <summary>
        /// Builds the subject's text form, then "_tributiF24_", the current date as yyyyMMdd, and
        /// ".csv". CleanFileName runs on the whole name so the subject text can be used as a file
        /// name.
        /// </summary>
        private string GetNomeFileCsv(CSoggettoFiscale pSoggettoFiscale) {
            return CUtility.CleanFileName(pSoggettoFiscale?.ToString() + "_tributiF24_" + DateTime.Now.ToString("yyyyMMdd") + ".csv");
        }
    }
}
