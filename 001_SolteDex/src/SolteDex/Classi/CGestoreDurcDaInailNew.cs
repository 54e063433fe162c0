/*
 * Downloads DURC regularity certificates as PDF files from the INAIL portal by driving a WebView2
 * browser, with one lookup for each distinct tax code in the supplied request list.
 * EffettuaVerifica prepares the session and validates the input, then runs NavigazioneDurcDaInail
 * as a cancellable operation. That method opens the login page, selects the CNS tab, waits for the
 * logged-in menu and then loops over the tax codes on the search page. The PDF link opens a popup,
 * which is suppressed; injected JavaScript fetches its URL in the main page and posts the file
 * back as a base64 data URL. The message handler writes those bytes to the file name the loop
 * prepared and sets a flag the loop polls. Outcomes are recorded per tax code in the operation
 * result and copied onto the request rows, which are split into API and CSV result lists.
 */
using CodicePerDLL;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SolteDex;
using System.IO.Compression;
using System.Text.Json;
using System.Diagnostics.Eventing.Reader;
using System.Collections.Concurrent;
using System.Data.SQLite;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Policy;
using System.Drawing.Printing;

namespace SolteDex.Classi
{
    /// <summary>
    /// A partire dal 26/05/2025 passiamo da durc.lavoro.gov a nuovo sito Inail
    /// </summary>
    public class CGestoreDurcDaInailNew : CGestoreBase
    {
        #region Proprietà e metodi per INAIL

        //URL login Inail
        private readonly string C_URL_LOGIN_INAIL = "https://www.inail.it/app/iaa/IAA/public/login?TARGET=https:%2F%2Fwww.inail.it%2Fnso-access-page%2F";

        //URL pagina ricerca DURC
        private readonly string C_URL_RICERCA = "https://www.inail.it/nsol-durconline/consultaregolarita.do";

        /// <summary>
        /// Set by CoreWebView2_WebMessageReceived and polled by the download loop in
        /// NavigazioneDurcDaInail. It is reset to false just before each PDF click, so a value left
        /// over from the previous tax code cannot end the wait early.
        /// </summary>
        private bool _downloadCompletato = false;
        /// <summary>
        /// Lower bound of the randomised pause after each search submit. The upper bound is this
        /// value plus 1000, so with the default it lies between 1000 and 2000.
        /// </summary>
        private int _intervalloTraDueRichiesteMilliseconds = 1000;
        /// <summary>
        /// Target path for the next PDF received through a web message. The loop sets it before
        /// clicking the download link, and the message handler refuses to write anything while it
        /// is empty.
        /// </summary>
        private string _nomeFilePdfDaScaricare = "";

        /// <summary>
        /// Only forwards the host to the base class; the browserHost used throughout this class is
        /// reached through that base.
        /// </summary>
        public CGestoreDurcDaInailNew(IBrowserHost pBrowserHost) : base(pBrowserHost)
        {
        }

        /// <summary>
        /// Elenco file salvato per la pratica durc
        /// </summary>
        private List<CApiDurcElencoPraticheResponse> _listaDurcDaElaborare { get; set; }

        /// <summary>
        /// Elenco delle righe elaborate di cui sappiamo che l'origine è l'api
        /// </summary>
        public List<CApiDurcElencoPraticheResponse> ElaboratiPerApi { get; set; }

        /// <summary>
        /// Elenco delle righe elaborate di cui sappiamo che l'origine è CSV
        /// </summary>
        public List<CApiDurcElencoPraticheResponse> ElaboratiPerCsv { get; set; }


        /// <summary>
        /// Prepares the run in a fixed order: hide the browser, store the request interval,
        /// initialise the general and login data, check authorisation, start the browser work,
        /// store the list and validate it. Only after all of that does it run the navigation as a
        /// cancellable operation. Every early failure is returned as a result object instead of
        /// being thrown, and any exception is converted the same way by the catch block.
        /// </summary>
        public async Task<CEsitoOperazione> EffettuaVerifica(string pUserName
            , string pPassword
            , string pCodPin
            , string pCOD_SEG
            , List<CApiDurcElencoPraticheResponse> pDurcDaElaborare
            , CancellationToken pCancellationToken
            , string pUtenteLicenza
            , string pPasswordLicenza
            , bool pAttivaGestioneLicenze
            , bool pMostraBrowser = false
            , IProgress<CProgressoElaborazione> pProgress = null
            , int pIntervalloMilliseconds = 1000)
        {
            try
            {
                // The window starts hidden, and the navigation hides it again after the login tab
                // click; pMostraBrowser is only passed on to the general data.
                browserHost.MostraFinestraBrowser(false, false);
                _intervalloTraDueRichiesteMilliseconds = pIntervalloMilliseconds;
                // Must run before Validazione, because the license check reads CodiceLicenza and
                // PasswordLicenza, which these initialisers fill in.
                this.InizializzaDatiGenerali(pUtenteLicenza, pPasswordLicenza, pAttivaGestioneLicenze, pMostraBrowser, pCancellationToken, pProgress);
                this.InizializzaDatiLogin(pUserName, pPassword, pCodPin, pCOD_SEG);

                if (string.IsNullOrEmpty(pUtenteLicenza) && string.IsNullOrEmpty(pPasswordLicenza))
                {
                    //Al momento se non diversamente configurato nessun limite sul numero di richieste, comportamento da revisionare
                    //in caso si preveda l'attivazione licenza paganetica di questo gestore
                    pAttivaGestioneLicenze = false;
                }

                // An unauthorised browser host stops the run before InizioLavoro is called and
                // before the list is even stored.
                var checkAutorizzazione = browserHost.GestoreBrowser.Autorizzazione();
                if (checkAutorizzazione.esito != EsitoOperazioneEnum.ok)
                {
                    return checkAutorizzazione;
                }

                browserHost.GestoreBrowser.InizioLavoro();

                //Verifichiamo la licenza e l'elenco dei durc da elaborare
                _listaDurcDaElaborare = pDurcDaElaborare;
                // Validazione reads _listaDurcDaElaborare, so the list must be assigned on the
                // line above first.
                var checkParametri = Validazione();
                if (checkParametri.esito != EsitoOperazioneEnum.ok)
                {
                    return AssegnaEsitoErrore(TipoErroreEnum.erroreparametriLogin, $"Errore nei parametri di lancio {checkParametri}", "");
                }

                //Se parametri a posto eseguo la login
                //sarà poi scaricato il durc per ciascun codice fiscale
                this.esitoOperazione = await this.StartOperazioneAnnullabile(NavigazioneDurcDaInail);
                // The navigation's result is also kept in esitoOperazione, which the navigation
                // itself fills with per-subject outcomes.
                return this.esitoOperazione;
            }
            catch (Exception ex)
            {
                return AssegnaEsitoDaEccezione(ex, "CGestoreDurcDaInailNew - EffettuaVerifica");
            }
        }

        /// <summary>
        /// Runs the base validation first and returns its result object. It overwrites that result
        /// with an error when the license credentials differ from the fixed expected pair, or when
        /// the request list is null or empty. If both of these checks pass, whatever the base
        /// validation produced is returned unchanged.
        /// </summary>
        protected override CEsitoOperazione Validazione()
        {
            CEsitoOperazione rispostaOk = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");
            var esito = base.Validazione();
            // Either credential differing from its expected value is enough to reject the run;
            // both must match.
            if (this.CodiceLicenza != "<CODICE_LICENZA>" || this.PasswordLicenza != "<PASSWORD_LICENZA>")
            {
                return esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin, $"Questa operazione è disponibile solo per nostro Caf!", "");
            }

            // A null list and an empty list are rejected the same way, which keeps later LINQ
            // calls on the list from failing on null.
            if (_listaDurcDaElaborare == null || _listaDurcDaElaborare.Count == 0)
            {
                return esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin, $"Non fornito elenco di durc/cf da elaborare.", "");

            }

            return esito;
        }

        /// <summary>
        /// Copies one tax code's outcome onto every request row with that code, then files each row
        /// by its origin. Manual rows go to ElaboratiPerCsv and API rows to ElaboratiPerApi; rows
        /// of any other origin are left unchanged and stored nowhere. Each result list holds at
        /// most one row per tax code. For example, with two API rows for the same code, both
        /// receive the file name and flags, but only the first is added to ElaboratiPerApi.
        /// </summary>
        private void PopolaListeRisultati(string pCodiceFiscale, string pNomeFilePdf, bool pErroriDownloadPdf, bool pDurcDisponibile)
        {
            // ToList takes a snapshot of the matching rows before the loop runs, so the rows are
            // enumerated only once.
            var righeHoElemento = _listaDurcDaElaborare.Where(x => x.cf == pCodiceFiscale).ToList();
            foreach (var elemento in righeHoElemento)
            {
                if (elemento.origine == OrigineRichiestaDurcEnum.eseguito_manualmente)
                {
                    AggiungiARisultati(elemento, ElaboratiPerCsv);
                    continue;
                }

                if (elemento.origine == OrigineRichiestaDurcEnum.API)
                {
                    //Richiesta originaria da API
                    AggiungiARisultati(elemento, ElaboratiPerApi);
                    continue;
                }

                void AggiungiARisultati(CApiDurcElencoPraticheResponse pElemento, List<CApiDurcElencoPraticheResponse> pLista)
                {
                    // The flags are written to the row even when it is not added to the list, so a
                    // row that is not added still carries the latest outcome.
                    pElemento.linkFileDurc = pNomeFilePdf;
                    pElemento.durc_disponibile = pDurcDisponibile;
                    pElemento.erroriNelDownloadPdf = pErroriDownloadPdf;
                    var tmp = pLista.FirstOrDefault( x => x.cf == pCodiceFiscale );
                    if (tmp == null)
                    {
                        //Non dobbiamo aggiungerlo due volte
                        pLista.Add(pElemento);
                    }
                }
            }
        }

        //Dalla lista passata come argomento estraiamo i codici fiscali presenti
        private List<string> getElencoCFDaElaborare()
        {
            // Distinct ensures that a tax code shared by several request rows is searched only
            // once; PopolaListeRisultati then spreads the outcome back to all of those rows.
            var res = _listaDurcDaElaborare.Select(x => x.cf).Distinct().ToList();
            return res;
        }

        /// <summary>
        /// Runs the whole browser session. Failures during login, or on the search page's tax code
        /// field, abort the run with an error. Failures after the search is submitted are recorded
        /// for that tax code only, and the loop continues with the next code.
        /// </summary>
        private async Task<CEsitoOperazione> NavigazioneDurcDaInail()
        {
            // The result lists are recreated on every run, so rows from a previous run are
            // dropped.
            ElaboratiPerApi = new List<CApiDurcElencoPraticheResponse>();
            ElaboratiPerCsv = new List<CApiDurcElencoPraticheResponse>();

            #region 1) inizializzo la navigazione e eseguo autenticazione

            Logga($"Inizio navigazione su url {C_URL_LOGIN_INAIL}", LogGravitaEnum.dettagliato);
            await InizializzaWebBrowser(C_URL_LOGIN_INAIL);

            //Intercettiamo i new windows private per navigarli nella stessa pagina e poterci ritornare
            browserHost.GestoreBrowser.getBrowser().CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
            // WebMessageReceived is the only way the downloaded PDF reaches C#; see
            // LanciaDownloadViaPostMessage.
            browserHost.GestoreBrowser.getBrowser().CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;

            string domElem = "";
            var urlCorrente = await browserHost.GestoreBrowser.getCurrentUrlAsync();
            // If the browser is not already on the search page, it is sent to the login page; the
            // wait below then loads the login page in either case.
            if (urlCorrente != C_URL_RICERCA)
            {
                browserHost.GestoreBrowser.getBrowser().CoreWebView2.Navigate(C_URL_LOGIN_INAIL);
            }

            await browserHost.GestoreBrowser.NavigaEAttendiPagina(C_URL_LOGIN_INAIL, 30);
            // Selects the pill tab that points to #tab2, which the error text below identifies as
            // the CNS access choice.
            domElem = "a[data-toggle='pill'][href='#tab2']";
            var schedaCnsVisibile = await browserHost.GestoreBrowser.WaitForVisibility(domElem, 30);
            if (!schedaCnsVisibile)
            {
                //Segnalare l'anomalia
                esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, $"Non trovato elemento {domElem} scelta Accesso tramite CNS in pagina login", "");
                browserHost.SegnalaAnomalia(esitoOperazione.descrizione);
                return esitoOperazione;
            }

            await browserHost.GestoreBrowser.querySelectorAllClick(domElem);

            browserHost.MostraFinestraBrowser(false, false);

            //Verifico che la pagina ricarichi link consultazione regolarità
            string specialJs = $@"
                var funzioneTrovaConsult = function() {{
                    debugger;
                    var links = document.querySelectorAll('a');
                    for(var i = 0; i < links.length; i++) {{
                        if(links[i].textContent === 'Consultazione Regolarità') {{
                            return ""TROVATO"";
                        }}
                    }}
                    return ""NONTROVATO"" 
                }};
                funzioneTrovaConsult(); 
            ";
            // The script is re-evaluated until it reports that the 'Consultazione Regolarità' link
            // exists, which marks a completed login. The timeout argument is 120, four times the
            // 30 used for the page waits.
            if (!await browserHost.GestoreBrowser.WaitForCondition(specialJs, pTesto => pTesto == "TROVATO", 120))
            {
                esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, $"Non trovato elemento {domElem}, durante la fase di login. Non risolto login.", "");
                browserHost.SegnalaAnomalia(esitoOperazione.descrizione);
                return esitoOperazione;
            }

            //Proseguo nel flusso
            await CercaLinkConsultazioneRegolarita(true);


            #endregion


            int counterRichiesteDurc = 0;
            // The denominator for progress reporting; it counts distinct tax codes, not request
            // rows.
            int totaleCondomini = this.getElencoCFDaElaborare().Count;
            foreach (var codiceFiscaleDurc in this.getElencoCFDaElaborare())
            {
                // Cancellation is checked only at the start of each tax code, so a lookup already
                // in progress runs to its end before the run stops.
                if (cancellationToken.IsCancellationRequested)
                {
                    esitoOperazione.esito = EsitoOperazioneEnum.errore;
                    esitoOperazione.descrizione = $"Procedura interrotta dall'utente";
                    browserHost.GestoreBrowser.OnLavoroCompletato(null);
                    return esitoOperazione;
                }
                counterRichiesteDurc++;

                //Per comodità lavoriamo con l'avanzamento di progresso dell'operazione, da gestire in UI
                if (progress != null)
                {
                    // The percentage uses integer division. For example, the 3rd of 7 codes gives
                    // 300 / 7 = 42, and the last code always gives 100.
                    progress.Report(new CProgressoElaborazione()
                    {
                        NumeroElemento = counterRichiesteDurc,
                        PercentualeAvanzamento = ((counterRichiesteDurc * 100) / totaleCondomini),
                        TotaleElementi = totaleCondomini,
                        OggettoElaborato = codiceFiscaleDurc
                    });
                }

                //1) Navigo in pagina ricerca
                await browserHost.GestoreBrowser.NavigaEAttendiPagina(C_URL_RICERCA, 30);

                //2) Inserisci codice fiscale
                domElem = "#durconline_codiceFiscale";
                // Unlike the later per-subject checks, a missing tax code field aborts the whole
                // run rather than skipping one code.
                var ricercaCFVisibile = await browserHost.GestoreBrowser.WaitForVisibility(domElem, 60);
                if (!ricercaCFVisibile)
                {
                    esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, $"Non trovato elemento {domElem}, in pagina verifica regolarità durc, campo codice fiscale", "");
                    browserHost.SegnalaAnomalia(esitoOperazione.descrizione);
                    return esitoOperazione;
                }

                //Valorizza il campo codice fiscale con il cf, cosi' da scatenare gli eventi html necessari
                await ValorizzaInputAngular(domElem, codiceFiscaleDurc);

                //3) Consulta Regolarità
                domElem = "input[type='submit']";

                //Attendiamo il caricamento del elemento consulta regolarità
                if (!await browserHost.GestoreBrowser.WaitForVisibility(domElem, 30))
                {
                    //Segnalare l'anomalia
                    var esitoSoggetto1 = esitoOperazione.AggiungiEsitoSoggetto(codiceFiscaleDurc, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE
                        , $"Non trovato pulsante 'Consulta Regolarità' elemento: {domElem}"
                        , false, "", OperazioneSuFileEnum.Apri);
                    browserHost.SegnalaAnomalia(esitoSoggetto1.descrizione);
                    continue;
                }
                else
                {
                    await browserHost.GestoreBrowser.querySelectorAllClick(domElem);
                    await AttesaPseudoUmana(this._intervalloTraDueRichiesteMilliseconds, this._intervalloTraDueRichiesteMilliseconds + 1000);

                    // The first selector targets the Italian PDF download link, which appears when
                    // a certificate exists. The second targets the bottom message area, so
                    // reaching either one means the result page has loaded.
                    string domElemScaricaDurcITA = $"#it.regonline-scarica-pdf-ita";
                    string domElemDurcNonDisponibile = $"#bottomMsg";
                    //3.1) Attendiamo elemento html dove sarà mostrato url durc
                    var fineCaricamentoPaginaDurc = await browserHost.GestoreBrowser.WaitForVisibilityAlternativeValues(domElemScaricaDurcITA, domElemDurcNonDisponibile, 30);
                    if (!fineCaricamentoPaginaDurc)
                    {
                        //Segnalare l'anomalia
                        var esitoSoggetto2 = esitoOperazione.AggiungiEsitoSoggetto(codiceFiscaleDurc, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE
                            , $"Non trovato elemento {domElemScaricaDurcITA} o {domElemDurcNonDisponibile} in pagina verifica regolarità durc"
                            , false, "", OperazioneSuFileEnum.Apri);
                        browserHost.SegnalaAnomalia(esitoSoggetto2.descrizione);
                        continue;
                    }
                    //Se sono qui faccio un check se risultato visible or hidden
                    var risultato = await VerificaSeRisultatoPresente();
                    // When the result block is hidden, the outcome is recorded as a warning, not
                    // an error. The rows still enter the result lists, marked as not available,
                    // with no file.
                    if (!risultato)
                    {
                        var esitoSoggetto3 = esitoOperazione.AggiungiEsitoSoggetto(codiceFiscaleDurc, EsitoOperazioneEnum.avviso, TipoErroreEnum.nonDefinito
                            , $"Durc non disponibile per il soggetto"
                            , false, "", OperazioneSuFileEnum.Apri);
                        PopolaListeRisultati(codiceFiscaleDurc, string.Empty, false, false);
                        continue;
                    }

                    //4) Attendi elemento con numero protocollo.
                    var pageLoadCompleted2 = await browserHost.GestoreBrowser.WaitForVisibility("#numeroProtocollo", 30);
                    // This failure, and the ones at the protocol and link steps below, add a
                    // subject error without raising an anomaly. They also do not call
                    // PopolaListeRisultati, so the rows for this code stay out of both result
                    // lists.
                    if (!pageLoadCompleted2)
                    {
                        //Segnalare l'anomalia
                        var esitoSoggetto4 = esitoOperazione.AggiungiEsitoSoggetto(codiceFiscaleDurc, EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito
                            , $"Non riuscito il prelievo del numero protocollo"
                            , false, "", OperazioneSuFileEnum.Apri);
                        continue;
                    }

                    //5) Prelevo numero protocollo
                    //Non riesco a prelevarlo con questo tipo di browser scraping, utilizzo un altro approccio
                    string numeroProtocollo = await browserHost.GestoreBrowser.getTextValue("#numeroProtocollo");
                    // The text arrives as a JSON string literal, so it is deserialised to strip
                    // the quotes. A JSON null becomes null and is caught by the IsNullOrEmpty
                    // check below.
                    numeroProtocollo = JsonSerializer.Deserialize<string>(numeroProtocollo);
                    if (string.IsNullOrEmpty(numeroProtocollo))
                    {
                        //Segnalare l'anomalia
                        var esitoSoggetto5 = esitoOperazione.AggiungiEsitoSoggetto(codiceFiscaleDurc, EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito
                            , $"Non riuscito il prelievo del numero protocollo"
                            , false, "", OperazioneSuFileEnum.Apri);
                        continue;
                    }
                    //6) Clicco link elemento con url scarico PDF italiano
                    var pageLoadCompleted3 = await browserHost.GestoreBrowser.WaitForVisibility(".regonline-scarica-pdf-ita", 30);
                    if (!pageLoadCompleted3)
                    {
                        //Segnalare l'anomalia
                        var esitoSoggetto6 = esitoOperazione.AggiungiEsitoSoggetto(codiceFiscaleDurc, EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito
                            , $"Non trovato link da cui scaricare durc in italiano"
                            , false, "", OperazioneSuFileEnum.Apri);
                        continue;
                    }

                    //Il download avviene tramite apertura di popup che poi decora l'url puntato
                    //Prima di eseguire un click imposto il nome del file pdf e le rimozioni variabili che lo controllano
                    string folder = System.IO.Path.Combine(this.browserHost.GestoreBrowser.Opzioni.CartellaDownloadFiles ,"Durc");
                    System.IO.Directory.CreateDirectory(folder);
                    // The temporary name is stamped to the second (year through seconds) and is
                    // renamed after protocol number once the file is saved.
                    this._nomeFilePdfDaScaricare = System.IO.Path.Combine(folder, $"durc_{DateTime.Now.ToString("yyyyMMddHHmmss")}.pdf");
                    
                    // Must be reset before the click; the popup handler can post the file back
                    // before this method resumes.
                    this._downloadCompletato = false;

                    await browserHost.GestoreBrowser.querySelectorAllClick(".regonline-scarica-pdf-ita");
                    
                    // Attesa per Download
                    for (int timeoutCounter = 0; !_downloadCompletato && timeoutCounter < 300; timeoutCounter++)
                    {
                        await Task.Delay(100);
                    }

                    if (_downloadCompletato)
                    {
                        Logga("OK: File salvato.", LogGravitaEnum.dettagliato);
                    }
                    else
                    {
                        Logga($"ERRORE: Timeout download per la pratica {_nomeFilePdfDaScaricare}", LogGravitaEnum.dettagliato);
                        var esitoSoggetto6 = esitoOperazione.AggiungiEsitoSoggetto(codiceFiscaleDurc, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE,
                            $"ERRORE: Timeout download per la pratica {_nomeFilePdfDaScaricare}"
                            , false, "", OperazioneSuFileEnum.Apri);
                        browserHost.SegnalaAnomalia(esitoSoggetto6.descrizione);

                        // On a download timeout the rows are marked as available but with download
                        // errors and an empty file name.
                        PopolaListeRisultati(codiceFiscaleDurc, string.Empty, true, true);
                        continue;
                    }

                    //Dovremmo attendere l'intercettazione del messaggio in cui stiamo postando a c# il base64 del documento
                    //Con attesa di max 30 secondi
                    if (!await WaitForFile(_nomeFilePdfDaScaricare, 60))
                    {
                        var esitoSoggetto7 = esitoOperazione.AggiungiEsitoSoggetto(codiceFiscaleDurc, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, $"Errore durante fase salvataggio e rinomina file PDF durc", false, "", OperazioneSuFileEnum.Apri);
                        browserHost.SegnalaAnomalia(esitoSoggetto7.descrizione);
                        PopolaListeRisultati(codiceFiscaleDurc, string.Empty, true, true);
                        continue;
                    }
                    else
                    {
                        //Rinominiamo il file per renderlo più leggibile
                        var nuovoNomeFile = System.IO.Path.Combine((System.IO.Path.GetDirectoryName(_nomeFilePdfDaScaricare)),  $"certificato-{numeroProtocollo}.pdf");
                        // Any certificate already saved under the same protocol number is deleted
                        // first, so that File.Move does not fail because the destination exists.
                        if (System.IO.File.Exists(nuovoNomeFile))
                        {
                            System.IO.File.Delete(nuovoNomeFile);
                        }
                        System.IO.File.Move(_nomeFilePdfDaScaricare, nuovoNomeFile);
                        var esitoSoggetto8 = esitoOperazione.AggiungiEsitoSoggetto(codiceFiscaleDurc, EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, $"Pdf durc recuperato correttamente.", false, nuovoNomeFile, OperazioneSuFileEnum.Apri);
                        PopolaListeRisultati(codiceFiscaleDurc, nuovoNomeFile, false, true);
                    }
                }
            }

            // The overall result is ok even when single tax codes failed; those failures are only
            // in the per-subject entries added during the loop.
            esitoOperazione.esito = EsitoOperazioneEnum.ok;
            esitoOperazione.descrizione = "Operazione completata";
            browserHost.GestoreBrowser.OnLavoroCompletato(null);
            return esitoOperazione;
        }



        /// <summary>
        /// Receives every string posted by the injected scripts. Log lines, JavaScript errors and
        /// URLs are filtered out; what remains is decoded as base64, checked for a PDF header and
        /// written to _nomeFilePdfDaScaricare. Only a successful write, or an exception, raises
        /// _downloadCompletato. Non-PDF payloads and a missing file name return without raising it,
        /// so the download loop then waits out its timeout.
        /// </summary>
        private void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                string message = e.TryGetWebMessageAsString();
                if (message.StartsWith("LOG:"))
                {
                    return;
                }

                // 1. Gestione Errori JavaScript
                if (message.StartsWith("ERROR:"))
                {
                    // Questo è un errore interno di JS, è valido
                    Logga($"Errore da Javascript: {message}", LogGravitaEnum.dettagliato);
                    return;
                }

                // 3. Filtro di Sicurezza: Se è un URL, ignoriamolo
                if (message.StartsWith("https:") || message.StartsWith("http:"))
                {
                    // URL-shaped messages are dropped here, so they are never passed to the base64
                    // decoder.
                    Logga($"Messaggio da non gestire qui: {message}", LogGravitaEnum.dettagliato);
                    return;
                }

                // 4. Spezzettiamo solo se abbiamo il prefisso (es. "data:application/pdf;base64,")
                string base64str = message;
                if (message.Contains(","))
                {
                    // Splitting into at most two parts keeps everything after the first comma,
                    // which drops the data URL prefix written by FileReader.readAsDataURL.
                    base64str = message.Split(new char[] { ',' }, 2)[1];
                }

                // Text that is not valid base64 throws here and ends up in the catch block.
                byte[] pdfBytes = Convert.FromBase64String(base64str);

                // 5. Verifica Intestazione PDF (Magic Bytes)
                // Un vero PDF inizia sempre con il testo "%PDF"
                bool isPdf = false;
                if (pdfBytes.Length >= 5)
                {
                    string signature = System.Text.Encoding.ASCII.GetString(pdfBytes, 0, 5);
                    if (signature == "%PDF-")
                    {
                        isPdf = true;
                    }
                }

                if (!isPdf)
                {
                    // Se arriviamo qui, è un file scaricato ma non è un PDF valido (es. un HTML di errore convertito in base64)
                    Logga($"ATTENZIONE: Il file ricevuto NON è un PDF valido! Header: {(pdfBytes.Length >= 10 ? System.Text.Encoding.ASCII.GetString(pdfBytes, 0, Math.Min(10, pdfBytes.Length)) : BitConverter.ToString(pdfBytes))}", LogGravitaEnum.dettagliato);
                    return;
                }

                // SALVATAGGIO
                if (string.IsNullOrEmpty(_nomeFilePdfDaScaricare))
                {
                    Logga($"Nome file per salvataggio PDF non impostato.", LogGravitaEnum.dettagliato);
                    Debugger.Break();
                    return;
                }

                // Overwrites any existing file at that path.
                File.WriteAllBytes(_nomeFilePdfDaScaricare, pdfBytes);

                _downloadCompletato = true;
            }
            catch (Exception ex)
            {
                browserHost.SegnalaAnomalia($"Errore salvataggio messaggio con file pdf: {ex.Message}");
                // The flag is raised on failure too, so the polling loop stops at once;
                // WaitForFile then reports the failure when no file exists.
                _downloadCompletato = true;
            }
        }

        /// <summary>
        /// Serve a raccogliere i popup che tenta di aprire ma che invece non apriamo ma trasformeremo in messaggi da poter
        /// ricevere in c# e salvare il file pdf in locale
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            // The popup URL is the download address that the page tried to open in a new window.
            string urlPopup = e.Uri;
            Logga($"Popup intercettato verso: {urlPopup}", LogGravitaEnum.dettagliato);

            // BLOCCA IL POPUP NATIVO (Così non si scarica nulla lì dentro)
            e.Handled = true;

            // FORZA IL RECUPERO NEL CONTESTO PADRE
            await LanciaDownloadViaPostMessage(urlPopup);
        }

        // Inietta un fetch che usa la sessione della pagina padre
        private async Task LanciaDownloadViaPostMessage(string urlDaScaricare)
        {
            // Dobbiamo usare "window.chrome.webview.postMessage" perché il listener lato C# è impostato
            // solo per l'oggetto `window.chrome.webview`.
            string js = $@"
                    (async function() {{
                        try {{
                            const targetUrl = {JsonSerializer.Serialize(urlDaScaricare)};
                            window.chrome.webview.postMessage('LOG: Tentativo download da URL popup: ' + targetUrl);

                            // Fetch usando la sessione della pagina PADRE (che è valida!)
                            const response = await fetch(targetUrl);
                            if (!response.ok) throw new Error('HTTP ' + response.status);
                
                            const blob = await response.blob();
                
                            const reader = new FileReader();
                            reader.onloadend = function() {{
                                // SPEDISCI IL FILE A C#
                                window.chrome.webview.postMessage(reader.result);
                            }}
                            reader.onerror = function() {{
                                 window.chrome.webview.postMessage('ERROR: Errore conversione blob');
                            }}
                            reader.readAsDataURL(blob);

                        }} catch (err) {{
                            window.chrome.webview.postMessage('ERROR: ' + err.message);
                        }}
                    }})();
                ";

            // ExecuteScriptAsync returns once the async function has started, not when the fetch
            // finishes. The file arrives later through WebMessageReceived, which is why the caller
            // polls a flag instead of awaiting this task. JsonSerializer.Serialize embeds the URL
            // as a quoted, escaped JavaScript string literal.
            await browserHost.GestoreBrowser.getBrowser().CoreWebView2.ExecuteScriptAsync(js);
        }

        /// <summary>
        /// Trova link consultazione regolarità nel menu in alto
        /// Sarebbe preferibile caricarlo direttamente con l'url https://www.inail.it/nsol-durconline/consultaregolarita.do
        /// ma non mette a disposizione il form per l'attivazione dell'ajax di ricerca per codice fiscale
        /// se non caricando la pagina con il href da link interno
        /// </summary>
        /// <returns></returns>
        private async Task<bool> CercaLinkConsultazioneRegolarita(bool pFaiClick)
        {
            string jsTrovaConsultazione = $@"
                var funzioneTrovaConsult = function() {{
                    var links = document.querySelectorAll('a');
                    for(var i = 0; i < links.length; i++) {{
                        if(links[i].textContent === 'Consultazione Regolarità') {{
                            links[i].click();
                            return ""TROVATO"";
                        }}
                    }}
                    return ""NONTROVATO"" 
                }};
                funzioneTrovaConsult(); 
            ";
            // The script clicks the first anchor whose text exactly matches 'Consultazione
            // Regolarità'. The method returns true whether or not that link was found.
            string res = await browserHost.GestoreBrowser.getBrowser().CoreWebView2.ExecuteScriptAsync(jsTrovaConsultazione);


            // rimuovi le virgolette di JSON
            if (res != null)
            {
                string rispostaValore = JsonSerializer.Deserialize<string>(res);
            }

            return true;
        }

        private async Task<bool> WaitForFile(string filePath, int timeout)
        {
            // The timeout counts attempts, not seconds. Each attempt sleeps 500 ms, so a timeout
            // of 60 allows about 30 seconds. The method returns as soon as the file exists, even
            // if it is still being written.
            int attempts = 0;
            while (attempts < timeout)
            {
                if (System.IO.File.Exists(filePath))
                {
                    return true;
                }

                await Task.Delay(500);
                attempts++;
            }
            return false;
        }

        /// <summary>
        /// Verifica in pagina risultato se classe "hidden" è presente
        /// </summary>
        /// <returns></returns>
        private async Task<bool> VerificaSeRisultatoPresente()
        {
            // Reads the class list of the first #regonline-risultato element; the result is
            // VISIBILE unless that element carries the hidden class.
            string jsFunctionCheck = $@"
                var funzioneRisultatoHidden = function() {{
                    debugger;
                    var risultato = document.querySelectorAll(""#regonline-risultato"")[0].classList.contains(""hidden"");
                    if (risultato) {{
                        return ""NASCOSTO"";
                    }} else {{
                        return ""VISIBILE"";
                    }}
                }};
                funzioneRisultatoHidden(); 
            ";
            string res = await browserHost.GestoreBrowser.getBrowser().CoreWebView2.ExecuteScriptAsync(jsFunctionCheck);
            if (res != null)
            {
                string rispostaValore = JsonSerializer.Deserialize<string>(res);
                // Returns true only for the VISIBILE answer; a missing result also counts as not
                // present.
                return rispostaValore == "VISIBILE";
            }
            return false;
        }
        #endregion
    }
}
