/*
 * Drives an embedded browser through an online banking portal to export account files for a list
 * of condominiums and copy the downloaded content to output paths. DownloadDatiBPIOL checks
 * authorization and the request, sizes the progress total and runs Navigazione through
 * StartOperazioneAnnullabile. Navigazione logs in and passes each valid condominium to
 * ElaboraCondominio, which selects it on the company list and hands each valid account to
 * ElaboraContoCorrente. That method picks one of three export paths by TipoFile; each fills a form
 * inside iframes with injected JavaScript and, on success, ends in ElaboraFilesScaricati. Scripts
 * are built with JSHelper.SetTemplate followed by ApplyReplacements, while _request and _response
 * hold state for the run.
 */
using CodicePerDLL;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// gestore poste business parteners online
/// </summary>
namespace SolteDex.Classi
{
    /// <summary>
    /// One instance serves one run at a time. The request and response live in instance fields that
    /// DownloadDatiBPIOL replaces on each call, and several private steps read them from there
    /// rather than taking them as arguments.
    /// </summary>
    public class CGestorePosteBPIOL : CGestoreBase
    {
        /// <summary>
        /// Set by DownloadDatiBPIOL before validation and null until then. _listaCondomini,
        /// Validazione and CalcoloTotaleUnitaLavoroProgress all dereference it, so none of them can
        /// run before the first request is stored.
        /// </summary>
        private CBPIOLRichiesta _request;
        /// <summary>
        /// Created anew for each run once the request check has passed. Navigazione adds one entry
        /// per valid condominium and ElaboraCondominio adds each account whose processing
        /// succeeded; the finished object is handed back in esitoOperazione.datoAggiuntivo.
        /// </summary>
        private CBPIOLRisposta _response;

        /// <summary>
        /// Built in the constructor on the same browser host, so the login takes place in the
        /// browser that the extraction steps later drive.
        /// </summary>
        CGestoreLoginPosteBPIOL gestoreLogin { get; set; }

        /// <summary>
        /// Address of the account-selection page. ElaboraCondominio first waits to see whether the
        /// browser is already on it, and only then opens openUrlElencoCondomini.
        /// </summary>
        string urlElencoCondomini = "https://idp-bpiol.poste.it/jod-idp-bpiol/cas/select-account.html";
        /// <summary>
        /// Opened directly when the wait for urlElencoCondomini fails. It gets a longer limit (10)
        /// than that wait (3).
        /// </summary>
        string openUrlElencoCondomini = "https://idp-bpiol.poste.it/jod-idp-bpiol/auth/selectaccount";

        /// <summary>
        /// Compared with the current address by plain string inequality in ElaboraContoCorrente.
        /// Any difference, even a query string, makes the code navigate here again and wait for the
        /// home marker text.
        /// </summary>
        string urlHome = "https://bancopostaimpresaonline.poste.it/ng-bpiol-home/home";

        // fa partire la richiesta di esportazione per i file RH
        string linkEstrazione_RH = "#YCC > a";
        // fa partire la richiesta di esportazione per i file 896/CBI
        string linkEstrazione_896cbi = "#XEB > a";
        // fa partire la richiesta di esportazione per la lista movimenti
        string linkEstrazione_ListaMovimenti = "#LMF > a";


        /// <summary>
        /// costruttore
        /// </summary>
        public CGestorePosteBPIOL(IBrowserHost pBrowserHost) : base(pBrowserHost)
        {
            // The login helper gets the same browser host as the base constructor, so both act on
            // one browser session.
            gestoreLogin = new CGestoreLoginPosteBPIOL(pBrowserHost);
        }

        /// <summary>
        /// elenco condomini su cui elaborare
        /// </summary>
        private List<CBPIOLRichiestaCondominio> _listaCondomini { get { return _request.GetCondomini(); } }


        /// <summary>
        /// scaricamento estratto conto
        /// </summary>
        public async Task<CEsitoOperazione> DownloadDatiBPIOL(CBPIOLRichiesta pRequest,
                                               CancellationToken pCancellationToken,
                                               string pUtenteLicenza,
                                               string pPasswordLicenza,
                                               bool pAttivaGestioneLicenze,
                                               bool pMostraBrowser = false,
                                               IProgress<CProgressoElaborazione> pProgress = null)
        {
            // Any exception thrown below is turned into the returned result by
            // AssegnaEsitoDaEccezione. On that path ComunicaFineProgresso is not reached.
            try
            {
                // Runs first so that this call's licence data, browser visibility, cancellation
                // token and progress sink are handed over before authorization, logging or
                // progress calls take place.
                InizializzaDatiGenerali(pUtenteLicenza, pPasswordLicenza, pAttivaGestioneLicenze, pMostraBrowser, pCancellationToken, pProgress);
                // The flag is cleared only when both user and password are null or empty. When
                // just one of them is given, the value passed by the caller stays as it is.
                if (string.IsNullOrEmpty(pUtenteLicenza) && string.IsNullOrEmpty(pPasswordLicenza))
                {
                    // se non ho mandato utente e password, non devo verificare abilitazione.
                    // senza la parte di chiamata alla licenza, se non ci sono certificati non sarei neanche riuscito a mandare la richiesta web
                    pAttivaGestioneLicenze = false; // questo nonè vero, ma indica al framework di procedere come se fosse false
                }
                // The opening entry is recorded as a sub-result before anything can fail, so even
                // an early return carries it.
                esitoOperazione.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.ok, "Inizio download poste BPIOL..."), true);

                // Authorization of the browser manager is checked before the request is looked at
                // at all.
                esitoOperazione.AggiungiSottoEsito(browserHost.GestoreBrowser.Autorizzazione(), true);
                if (!esitoOperazione.IsOk)
                {
                    // Returning here happens before InizioLavoro, so no browser work has been
                    // started.
                    return esitoOperazione;
                }

                // The matching OnLavoroCompletato is called at the end of Navigazione. Navigazione
                // runs only if the request and validation checks below pass.
                browserHost.GestoreBrowser.InizioLavoro();

                // Stored before validation because _listaCondomini, used by Validazione and by the
                // progress count, reads its list from this field.
                _request = pRequest;
                // A null request or a null list stops here. An empty list passes this check and is
                // rejected by Validazione instead.
                if (_request == null || _request.GetCondomini() == null)
                {
                    // The error is written into the shared esitoOperazione, which is returned as
                    // the call's result.
                    return esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin, $"Non fornito elenco di condomini BPIOL su cui operare.", "");
                }
                // A fresh response per call keeps condominiums and accounts from an earlier run
                // out of this result.
                _response = new CBPIOLRisposta();

                // Validation of every condominium and every account runs before any browsing.
                esitoOperazione.AggiungiSottoEsito(Validazione(), true);
                if (!esitoOperazione.IsOk)
                {
                    // If the combined validation result is not ok, the run ends here, before the
                    // browser is opened on the login page.
                    return esitoOperazione;
                }
                // Counted after validation, which has already made sure the list is neither null
                // nor empty.
                CalcoloTotaleUnitaLavoroProgress();

                // Navigazione is run through StartOperazioneAnnullabile, and whatever that returns
                // replaces esitoOperazione.
                esitoOperazione = await StartOperazioneAnnullabile(Navigazione);
                // The response is attached to the final result so the caller receives the
                // per-condominium and per-account details with it.
                esitoOperazione.datoAggiuntivo = _response;

            }
            catch (Exception e)
            {
                // The label passed here becomes part of the text of the result built from the
                // exception.
                return AssegnaEsitoDaEccezione(e, $"CGestoreDatiCatastali - DownloadDatiBPIOL");
            }
            // Reached only when no exception escaped, after the navigation result has been stored.
            ComunicaFineProgresso();

            return esitoOperazione;
        }

        /// <summary>
        /// navigazione
        /// </summary>
        private async Task<CEsitoOperazione> Navigazione()
        {

            Logga("Inizio procedura Poste BPIOL", LogGravitaEnum.dettagliato);

            // The browser is first opened on the login address, and the login helper then decides
            // whether a login is actually needed.
            Logga("Esegui login se necessario", LogGravitaEnum.dettagliato);
            // senza popup
            await InizializzaWebBrowser(CGestoreLoginPosteBPIOL.C_URL_LOGIN);


            // The login result is appended but not checked. The loop below runs whatever the login
            // outcome.
            CEsitoOperazione esitoLogin = await gestoreLogin.EseguiLoginSeNecessario(true);
            esitoOperazione.AggiungiSottoEsito(esitoLogin, true);

            // Null company codes are replaced by an empty string, so the log lines and the
            // cancellation entry never receive null.
            string codiceAzienda = "";
            Logga($"Inizio ciclo su {_listaCondomini.Count} condomini", LogGravitaEnum.dettagliato);
            foreach (CBPIOLRichiestaCondominio condominio in _listaCondomini)
            {
                codiceAzienda = condominio.CodiceAzienda ?? "";
                Logga("Elaboro condominio " + codiceAzienda, LogGravitaEnum.dettagliato);
                // Cancellation is checked once per condominium, before its work starts.
                // Cancellation inside a condominium's own steps is handled there through
                // OperationCanceledException instead.
                if (cancellationToken != null
                    && cancellationToken.IsCancellationRequested)
                {
                    // The error entry is tied to the current company code, so the report shows
                    // where the run stopped.
                    CEsitoSoggetto esSogg = esitoOperazione.AggiungiEsitoSoggetto(codiceAzienda, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Procedura interrotta dall'utente");
                    browserHost.SegnalaAnomalia(esSogg.descrizione);
                    // Leaving the loop means later condominiums get no entry at all, neither in
                    // the result nor in the response.
                    break;
                }

                // First of the three progress steps counted per condominium in
                // CalcoloTotaleUnitaLavoroProgress.
                ComunicaAggiornamentoProgresso(true, condominio);

                // controllo se posso archiviare il risultato dell'elaborazione ( codici fiscali, valorizzati e se in modo massivo, chiavi predefinite)          
                CEsitoOperazione esitoValidazioneCondominio = condominio.Validazione();
                esitoOperazione.AggiungiSottoEsito(esitoValidazioneCondominio, true);
                // The condominium is validated again here, even though Validazione has already
                // checked it. When the check fails, its error is kept and the condominium is
                // skipped without touching the browser.
                if (esitoValidazioneCondominio.IsOk)
                {
                    //aggiungi alla risposta i dati del cliente
                    _response.AggiungiCondominio(condominio.CodiceAzienda, condominio.CodiceFiscale, condominio.Descrizione);

                    // The response entry was added just above under CodiceAzienda.
                    // ElaboraCondominio looks it up under that same code when it records
                    // successful accounts, so the two steps must stay in this order.
                    CEsitoOperazione esitoElaborazioneCondominio = await ElaboraCondominio(condominio);
                    esitoOperazione.AggiungiSottoEsito(esitoElaborazioneCondominio, true);
                }
            }

            // Called after the loop ends, whether it ran to completion or stopped through the
            // cancellation break.
            browserHost.GestoreBrowser.OnLavoroCompletato();

            return esitoOperazione;
        }

        /// <summary>
        /// Starts from the base class result and adds each condominium's and each account's own
        /// Validazione as sub-results. It does not stop at the first problem, so all invalid
        /// entries are reported together. A null or empty list returns an error before the loops
        /// run.
        /// </summary>
        protected override CEsitoOperazione Validazione()
        {
            CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "Validazione");
            esito = base.Validazione();

            // _listaCondomini re-reads the request on each access, so this check and the loops
            // below see the same list as Navigazione.
            if (_listaCondomini == null || _listaCondomini.Count == 0)
            {
                return esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin, $"Non fornito elenco di condomini su cui operare.", "");
            }
            foreach (CBPIOLRichiestaCondominio condominio in _listaCondomini)
            {
                esito.AggiungiSottoEsito(condominio.Validazione(), true);
                // Every account of the condominium is checked as well, so an invalid account is
                // reported before any login takes place.
                foreach (CBPIOLRichiestaContoCorrente cc in condominio.ContiCorrenti)
                {
                    esito.AggiungiSottoEsito(cc.Validazione(), true);
                }
            }
            return esito;
        }


        /// <summary>
        /// Resets the counter first so that a second run on the same instance does not add to the
        /// previous total. For example, two condominiums with one and three accounts give (3 + 4) +
        /// (3 + 12) = 22 units. These counts equal the ComunicaAggiornamentoProgresso calls on a
        /// complete path: per condominium one in Navigazione and two in ElaboraCondominio; per
        /// account one each in ElaboraCondominio, ElaboraContoCorrente, the Estrazione method and
        /// its ValorizzaForm method.
        /// </summary>
        protected override void CalcoloTotaleUnitaLavoroProgress()
        {
            ResettaContatoreUnitaLavoroProgress();
            foreach (CBPIOLRichiestaCondominio condominio in _listaCondomini)
            {
                // 3 unità per condominio:
                // - login
                // - cerca condominio
                // - clicca condominio
                //
                // 4 unità per conto corrente:
                // - click su link 'estra file'
                // - valorizzazione form
                // - click su 'Indietro'
                // - download file
                int nrLavoriCondominio = 3;
                // Four units per account whatever its TipoFile, since all three export paths make
                // the same number of progress calls.
                int nrLavoriContoCorrente = condominio.ContiCorrenti.Count * 4;
                // The units of every condominium are summed into a single total for the whole run.
                NrTotaleUnitaDaElaborare += nrLavoriCondominio + nrLavoriContoCorrente;
            }
        }

        /// <summary>
        /// Starts the RH export from the condominium home page. After a one-second pause it waits
        /// for the RH link, clicks it, waits until the filter form has loaded three iframes deep,
        /// and then passes the account to ValorizzaFormRH. A missing link or frame ends the method
        /// with an error sub-result. Cancellation becomes a warning and any other exception becomes
        /// an error description, so nothing is thrown to ElaboraContoCorrente.
        /// </summary>
        private async Task<CEsitoOperazione> EstrazioneFileRH(CBPIOLRichiestaContoCorrente pContoCorrente)
        {
            // The result is identified by the IBAN and titled with the account's text, so each
            // account appears on its own in the final report.
            CEsitoOperazione esito = new CEsitoOperazione()
            {
                esito = EsitoOperazioneEnum.ok,
                descrizione = $"Elaborazione file RH {pContoCorrente}",
                identificativo = pContoCorrente.Iban,
                titolo = pContoCorrente.ToString()
            };
            try
            {
                // Gives the page time to settle after the home page is reached, before the link is
                // searched for.
                await Task.Delay(1000);

                // verifico visibilità del link per estrazione file RH
                if (!await browserHost.GestoreBrowser.WaitForVisibility(linkEstrazione_RH, 5))
                {
                    // The selector is put into the message so the failing element can be
                    // identified in the logs.
                    string msgErr = $"Non trovato link per estrazione file RH ({linkEstrazione_RH})";
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, msgErr), true);
                    // Returning here skips the form step entirely, so no export is requested for
                    // this account.
                    return esito;
                }
                // clicco su link estrazione file RH
                await browserHost.GestoreBrowser.querySelectorAllClick(linkEstrazione_RH);

                // attendo presenza iframe corretto
                if (!await AttendiPresenzaFrameFiltriRH())
                {
                    string msgErr = $"Non trovato frame corretto per estrazione file RH";
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, msgErr), true);
                    return esito;
                }

                // dichiara inizio caricamenteo dati RH
                ComunicaAggiornamentoProgresso(true, pContoCorrente, "Inizio estrazione dati RH " + pContoCorrente.Iban);
                // The form filling, export, download and file copy all happen inside
                // ValorizzaFormRH; its outcome becomes a sub-result of this one.
                CEsitoOperazione esitoEstrazioneRH = await ValorizzaFormRH(pContoCorrente);
                esito.AggiungiSottoEsito(esitoEstrazioneRH, true);
                return esito;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is turned into a warning rather than an error.
                esito.esito = EsitoOperazioneEnum.avviso;
                esito.descrizione = "Operazione annullata dall'utente.";
                return esito;
            }
            catch (Exception ex)
            {
                // Interpolating the exception inserts its full text, stack trace included, not
                // only the message.
                string msgError = $"Errore imprevisto in {nameof(ElaboraCondominio)} {ex}";
                esito.esito = EsitoOperazioneEnum.errore;
                esito.descrizione = msgError;
                return esito;
            }
        }
        /// <summary>
        /// Same flow as EstrazioneFileRH, but the form lives in a single iframe and needs a date
        /// type. A plain account object is first converted into the 896 variant, so
        /// ValorizzaForm896CBI receives a TipoData value either way.
        /// </summary>
        private async Task<CEsitoOperazione> EstrazioneFile896CBI(CBPIOLRichiestaContoCorrente pContoCorrente)
        {
            // se mi hanno passato un oggetto del tipo basico convertilo in quello corretto
            CBPIOLRichiestaContoCorrente896 richiesta = null;
            // A caller may already pass the derived type with TipoData set, and it is then used as
            // is. Otherwise a new object copies Iban, TipoFile, the two dates and FileOutput and
            // sets TipoData to Data_accredito; no other property of the original is copied.
            if (pContoCorrente is CBPIOLRichiestaContoCorrente896 tipoP896)
            {
                richiesta = tipoP896;
            }
            else
            {
                // in questo caso assegna un valore predefinito
                richiesta = new CBPIOLRichiestaContoCorrente896()
                {
                    Iban = pContoCorrente.Iban,
                    TipoFile = pContoCorrente.TipoFile,
                    DallaData = pContoCorrente.DallaData,
                    AllaData = pContoCorrente.AllaData,
                    FileOutput = pContoCorrente.FileOutput,
                    TipoData = EnumTipoDataEstrazioneListaMovimenti.Data_accredito
                };
            }


            // The result is built from the argument as passed, so its identifier and title do not
            // depend on whether a converted copy was made.
            CEsitoOperazione esito = new CEsitoOperazione()
            {
                esito = EsitoOperazioneEnum.ok,
                descrizione = $"Elaborazione file 896/CBI {pContoCorrente}",
                identificativo = pContoCorrente.Iban,
                titolo = pContoCorrente.ToString()
            };
            try
            {
                // The same one-second settling pause as in the RH path.
                await Task.Delay(1000);

                // verifico visibilità del link per estrazione file 896/CBI
                if (!await browserHost.GestoreBrowser.WaitForVisibility(linkEstrazione_896cbi, 5))
                {
                    string msgErr = $"Non trovato link per estrazione file 896/CBI ({linkEstrazione_896cbi})";
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, msgErr), true);
                    // A missing link ends this account's export before any click is made.
                    return esito;
                }
                // clicco su link estrazione file 896/CBI
                await browserHost.GestoreBrowser.querySelectorAllClick(linkEstrazione_896cbi);

                // attendo presenza iframe corretto
                if (!await AttendiPresenzaFrameFiltri896CBI())
                {
                    string msgErr = $"Non trovato frame corretto per estrazione file 896/CBI";
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, msgErr), true);
                    return esito;
                }

                // dichiara inizio caricamento dati 896/CBI
                ComunicaAggiornamentoProgresso(true, pContoCorrente, "Inizio estrazione dati 896/CBI " + pContoCorrente.Iban);
                // The converted request is passed, not the original argument, so the date type
                // reaches the form.
                CEsitoOperazione esitoEstrazioneRH = await ValorizzaForm896CBI(richiesta);
                esito.AggiungiSottoEsito(esitoEstrazioneRH, true);
                return esito;
            }
            catch (OperationCanceledException)
            {
                esito.esito = EsitoOperazioneEnum.avviso;
                esito.descrizione = "Operazione annullata dall'utente.";
                return esito;
            }
            catch (Exception ex)
            {
                string msgError = $"Errore imprevisto in {nameof(ElaboraCondominio)} {ex}";
                esito.esito = EsitoOperazioneEnum.errore;
                esito.descrizione = msgError;
                return esito;
            }
        }
        /// <summary>
        /// Same structure for the movement list. Its form sits three iframes deep and is recognised
        /// by the #DD-dataIni field rather than by an Esporta button.
        /// </summary>
        private async Task<CEsitoOperazione> EstrazioneFileListaMovimenti(CBPIOLRichiestaContoCorrente pContoCorrente)
        {
            CEsitoOperazione esito = new CEsitoOperazione()
            {
                esito = EsitoOperazioneEnum.ok,
                descrizione = $"Elaborazione file lista movimenti {pContoCorrente}",
                identificativo = pContoCorrente.Iban,
                titolo = pContoCorrente.ToString()
            };
            try
            {
                await Task.Delay(1000);

                // verifico visibilità del link per estrazione lista movimenti
                if (!await browserHost.GestoreBrowser.WaitForVisibility(linkEstrazione_ListaMovimenti, 5))
                {
                    string msgErr = $"Non trovato link per estrazione file lista movimenti ({linkEstrazione_ListaMovimenti})";
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, msgErr), true);
                    return esito;
                }
                // clicco su link estrazione lista movimenti
                await browserHost.GestoreBrowser.querySelectorAllClick(linkEstrazione_ListaMovimenti);

                // attendo presenza iframe corretto
                if (!await AttendiPresenzaFrameFiltriListaMovimenti())
                {
                    string msgErr = $"Non trovato frame corretto per estrazione file lista movimenti";
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, msgErr), true);
                    return esito;
                }

                // dichiara inizio caricamento dati lista movimenti
                ComunicaAggiornamentoProgresso(true, pContoCorrente, "Inizio estrazione dati lista movimenti " + pContoCorrente.Iban);
                // ValorizzaFormListaMovimenti takes the base account type, since this path needs
                // no date type.
                CEsitoOperazione esitoEstrazioneRH = await ValorizzaFormListaMovimenti(pContoCorrente);
                esito.AggiungiSottoEsito(esitoEstrazioneRH, true);
                return esito;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is treated as in the other two Estrazione methods.
                esito.esito = EsitoOperazioneEnum.avviso;
                esito.descrizione = "Operazione annullata dall'utente.";
                return esito;
            }
            catch (Exception ex)
            {
                string msgError = $"Errore imprevisto in {nameof(ElaboraCondominio)} {ex}";
                esito.esito = EsitoOperazioneEnum.errore;
                esito.descrizione = msgError;
                return esito;
            }
        }
        /// <summary>
        /// Waits until the first span.block element of the page contains the text shown on an
        /// account's home page. The WaitForCondition limit is 180, the largest used in this class.
        /// The script returns 'NO' when there is no span or when anything throws, so a half-loaded
        /// page just keeps the condition false.
        /// </summary>
        private async Task<bool> AttendiRaggiungimentoHomeCondominio()
        {
            #region javascript

            // JSHelper holds one template at a time. SetTemplate must be followed directly by
            // ApplyReplacements, because any later SetTemplate in the class replaces the stored
            // template.
            JSHelper.SetTemplate(@"
                  var cercaHome = function() {
                        try {
                            <<DEBUGGER>>                           
                            var trovati = document.querySelectorAll(""span.block"");
                            if (trovati.length == 0)
                                return 'NO';    
                            var testo = trovati[0].textContent;
                            if (testo.includes('Stai operando per conto di')) {
                                return 'TROVATA_HOME';
                            } else {
                                return 'NO';
                            }

                        } catch (e) {
                            return 'NO';
                        }
                };

                cercaHome();
                ");
            #endregion
            // No replacement values are passed, since this template has no value placeholders.
            string js = JSHelper.ApplyReplacements(null);
            // Succeeds only when the script's text result is exactly TROVATA_HOME.
            bool okTrovata = await browserHost.GestoreBrowser.WaitForCondition(js, (pTesto) => pTesto == "TROVATA_HOME", 180);
            return okTrovata;
        }
        /// <summary>
        /// Checks for the RH filter page by walking the first iframe of each document three levels
        /// down and looking for an input with id buttonOk whose value is Esporta. Optional chaining
        /// makes a missing level return 'NO' instead of throwing, and the catch covers frames whose
        /// contentDocument cannot be read.
        /// </summary>
        private async Task<bool> AttendiPresenzaFrameFiltriRH()
        {
            #region javascript
            JSHelper.SetTemplate(@"
                    var cercaFrame = function() {
                        try {
                            <<DEBUGGER>>
                            var frame1 = document.querySelectorAll('iframe')[0]?.contentDocument;
                            if (!frame1) return 'NO';

                            var frame2 = frame1.querySelectorAll('iframe')[0]?.contentDocument;
                            if (!frame2) return 'NO';

                            var frame3 = frame2.querySelectorAll('iframe')[0]?.contentDocument;
                            if (!frame3) return 'NO';

                            var bottoneEsporta = frame3.querySelectorAll('input#buttonOk[value=""Esporta""]').length > 0;
                            if (!bottoneEsporta) return 'NO';

                            return 'TROVATO';
                        } catch (e) {
                            return 'NO';
                        }
                   };

                   cercaFrame();
                ");
            #endregion
            // The predicate accepts only the exact text TROVATO, with a limit of 30.
            bool okTrovata = await browserHost.GestoreBrowser.WaitForCondition(JSHelper.ApplyReplacements(), (pTesto) => pTesto == "TROVATO", 30);
            // The one-second pause follows the wait whether or not the frame was found.
            await Task.Delay(1000);
            return okTrovata;
        }
        /// <summary>
        /// The 896/CBI filter form is one iframe deep, so the check reads the first iframe only and
        /// waits for the #dataIniG day field.
        /// </summary>
        private async Task<bool> AttendiPresenzaFrameFiltri896CBI()
        {
            #region javascript
            JSHelper.SetTemplate(@"
                    var cercaFrame = function() {
                        try {
                            <<DEBUGGER>>
                            var frame1 = document.querySelectorAll('iframe')[0]?.contentDocument;
                            if (!frame1) return 'NO';

                            var casellagiorno = frame1.querySelectorAll('#dataIniG').length > 0;
                            if (!casellagiorno) return 'NO';

                            return 'TROVATO';
                        } catch (e) {
                            return 'NO';
                        }
                   };

                   cercaFrame();
                ");
            #endregion
            // Same TROVATO predicate and limit as the RH check.
            bool okTrovata = await browserHost.GestoreBrowser.WaitForCondition(JSHelper.ApplyReplacements(), (pTesto) => pTesto == "TROVATO", 30);
            await Task.Delay(1000);
            return okTrovata;
        }
        /// <summary>
        /// Checks for the movement-list filter page with the same three-level walk as RH, but the
        /// marker is the #DD-dataIni day field.
        /// </summary>
        private async Task<bool> AttendiPresenzaFrameFiltriListaMovimenti()
        {
            #region javascript
            JSHelper.SetTemplate(@"
                    var cercaFrame = function() {
                        try {
                            <<DEBUGGER>>
                            var frame1 = document.querySelectorAll('iframe')[0]?.contentDocument;
                            if (!frame1) return 'NO';

                            var frame2 = frame1.querySelectorAll('iframe')[0]?.contentDocument;
                            if (!frame2) return 'NO';

                            var frame3 = frame2.querySelectorAll('iframe')[0]?.contentDocument;
                            if (!frame3) return 'NO';

                            var bottoneEsporta = frame3.querySelectorAll('#DD-dataIni').length > 0;
                            if (!bottoneEsporta) return 'NO';

                            return 'TROVATO';
                        } catch (e) {
                            return 'NO';
                        }
                   };

                   cercaFrame();
                ");
            #endregion
            // The pause after the wait lets the form settle before ValorizzaFormListaMovimenti
            // writes into it.
            bool okTrovata = await browserHost.GestoreBrowser.WaitForCondition(JSHelper.ApplyReplacements(), (pTesto) => pTesto == "TROVATO", 30);
            await Task.Delay(1000);
            return okTrovata;
        }
        /// <summary>
        /// Waits for the page shown after the movement-list export. Three iframe levels deep, it
        /// needs at least one a.paginabaselink anchor, which ValorizzaFormListaMovimenti clicks
        /// next.
        /// </summary>
        private async Task<bool> AttendiPresenzaPaginaEsitoListaMovimenti()
        {
            #region javascript
            JSHelper.SetTemplate(@"
                    var cercaFrame = function() {
                        try {
                            <<DEBUGGER>>
                            var frame1 = document.querySelectorAll('iframe')[0]?.contentDocument;
                            if (!frame1) return 'NO';

                            var frame2 = frame1.querySelectorAll('iframe')[0]?.contentDocument;
                            if (!frame2) return 'NO';

                            var frame3 = frame2.querySelectorAll('iframe')[0]?.contentDocument;
                            if (!frame3) return 'NO';

                            var bottoneEsporta = frame3.querySelectorAll('a.paginabaselink').length > 0;
                            if (!bottoneEsporta) return 'NO';

                            return 'TROVATO';
                        } catch (e) {
                            return 'NO';
                        }
                   };

                   cercaFrame();
                ");
            #endregion
            bool okTrovata = await browserHost.GestoreBrowser.WaitForCondition(JSHelper.ApplyReplacements(), (pTesto) => pTesto == "TROVATO", 30);
            await Task.Delay(1000);
            return okTrovata;
        }
        /// <summary>
        /// Waits for the RH download list, recognised by an input with id Aggiorna three frames
        /// deep.
        /// </summary>
        private async Task<bool> AttendiPresenzaFrameFilesDaScaricareRH()
        {
            #region javascript
            JSHelper.SetTemplate(@"
                    var cercaFrame = function() {
                        try {
                            <<DEBUGGER>>
                            var frame1 = document.querySelectorAll('iframe')[0]?.contentDocument;
                            if (!frame1) return 'NO';

                            var frame2 = frame1.querySelectorAll('iframe')[0]?.contentDocument;
                            if (!frame2) return 'NO';

                            var frame3 = frame2.querySelectorAll('iframe')[0]?.contentDocument;
                            if (!frame3) return 'NO';

                            var bottoneAggiorna = frame3.querySelectorAll('input#Aggiorna').length > 0;
                            if (!bottoneAggiorna) return 'NO';

                            return 'TROVATO';
                        } catch (e) {
                            return 'NO';
                        }
                   };

                   cercaFrame();
                ");
            #endregion
            bool okTrovata = await browserHost.GestoreBrowser.WaitForCondition(JSHelper.ApplyReplacements(), (pTesto) => pTesto == "TROVATO", 30);
            await Task.Delay(1000);
            return okTrovata;
        }
        /// <summary>
        /// The same Aggiorna check for 896/CBI, but one frame deep, to match where that form lives.
        /// </summary>
        private async Task<bool> AttendiPresenzaFrameFilesDaScaricare896CBI()
        {
            #region javascript
            JSHelper.SetTemplate(@"
                    var cercaFrame = function() {
                        try {
                            <<DEBUGGER>>
                            var frame1 = document.querySelectorAll('iframe')[0]?.contentDocument;
                            if (!frame1) return 'NO';

                            var bottoneAggiorna = frame1.querySelectorAll('input#Aggiorna').length > 0;
                            if (!bottoneAggiorna) return 'NO';

                            return 'TROVATO';
                        } catch (e) {
                            return 'NO';
                        }
                   };

                   cercaFrame();
                ");
            #endregion
            // The result decides whether ValorizzaForm896CBI goes on to read file names or stops
            // with an error.
            bool okTrovata = await browserHost.GestoreBrowser.WaitForCondition(JSHelper.ApplyReplacements(), (pTesto) => pTesto == "TROVATO", 30);
            await Task.Delay(1000);
            return okTrovata;
        }
        /// <summary>
        /// Fills and submits the RH filter form for one account, then goes back to the filter page
        /// to press Scarica. It reads the zip names listed on the download page, clicks every
        /// Scarica link and hands the names to ElaboraFilesScaricati. Each step that fails adds an
        /// error sub-result and returns; exceptions are caught and added the same way.
        /// </summary>
        private async Task<CEsitoOperazione> ValorizzaFormRH(CBPIOLRichiestaContoCorrente pContoCorrente)
        {
            var esito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, nameof(ValorizzaFormRH));
            try
            {
                // The pause comes before the script reaches into the nested frames.
                await Task.Delay(1000);
                // Last of the four progress calls counted for each account.
                ComunicaAggiornamentoProgresso(true, pContoCorrente, "Estrazione dati RH " + pContoCorrente.Iban);

                // pulisci lo 0 iniziale
                var conto = CUtility.EstraiCoordinateDaIban(pContoCorrente.Iban);
                // The IBAN is split into ABI, CAB and account number. If that fails, the utility's
                // own result is returned in place of this method's result.
                if (!conto.IsOk)
                {
                    return conto;
                }
                // Leading zeros are stripped from the account number before it is compared with
                // the option ids. For example, number 000012345 is matched as ABI|CAB|12345.
                var coordinate = conto.datoAggiuntivo;
                coordinate.Conto = coordinate.Conto.TrimStart('0');

                #region javascript 
                // The script takes the first option of the rapporti select whose id starts with
                // ABI|CAB|number, sets the tipoData select to C and writes the six date parts. It
                // fires change or blur after each value so the page's own handlers run. It returns
                // false without pressing Esporta when no account matched, because the select would
                // otherwise stay on the all-accounts choice; otherwise it clicks Esporta and
                // returns true.
                JSHelper.SetTemplate(@"    
    
                    // per selezionare 'Data saldo'
                    var selezionaTipoDataSaldo = function(frame3) {
                        const select = frame3.getElementById(""tipoData"");
                        select.value = ""C"";
                        select.dispatchEvent(new Event('change'));
                    }


                    // per selezionare il conto nell'elenco dei cc possibili
                    var selezionaConto = function(frame3,abi, cab, conto) {
                        <<DEBUGGER>>
                        const ibanIdPrefix = `${abi}|${cab}|${conto}`;
                        const select = frame3.getElementById(""rapporti"");

                        var trovato = false;
                        for (const option of select.options) {
                            if (option.id.startsWith(ibanIdPrefix)) {
                                trovato = true;
                                select.value = option.value;
                                select.dispatchEvent(new Event('change'));
                                break;
                            }
                        }
                        return trovato;
                    }


                    var valorizzaFormRH = function(abi,cab,conto,ggDa,mmDa,aaaaDa,ggA,mmA,aaaaA) {
                        <<DEBUGGER>>
                        debugger;
                        var frame1 = document.querySelectorAll(""iframe"")[0].contentDocument;
                        var frame2 = frame1.querySelectorAll(""iframe"")[0].contentDocument;
                        var frame3 = frame2.querySelectorAll(""iframe"")[0].contentDocument;

                        // seleziona il CC tramite l'iban
                        var trovatoConto = selezionaConto(frame3,abi,cab,conto);

                        // seleziona ""Data Saldo"" nel combo
                        selezionaTipoDataSaldo(frame3);

                        // data da
                        frame3.querySelectorAll(""#dataIniG"")[0].value = ggDa;
                        frame3.querySelectorAll(""#dataIniG"")[0].dispatchEvent(new Event('blur'));

                        frame3.querySelectorAll(""#dataIniM"")[0].value = mmDa;
                        frame3.querySelectorAll(""#dataIniM"")[0].dispatchEvent(new Event('blur'));

                        frame3.querySelectorAll(""#dataIniA"")[0].value = aaaaDa;
                        frame3.querySelectorAll(""#dataIniA"")[0].dispatchEvent(new Event('blur'));

                        // data a   
                        frame3.querySelectorAll(""#dataFinG"")[0].value = ggA;
                        frame3.querySelectorAll(""#dataFinG"")[0].dispatchEvent(new Event('blur'));

                        frame3.querySelectorAll(""#dataFinM"")[0].value = mmA;
                        frame3.querySelectorAll(""#dataFinM"")[0].dispatchEvent(new Event('blur'));

                        frame3.querySelectorAll(""#dataFinA"")[0].value = aaaaA;
                        frame3.querySelectorAll(""#dataFinA"")[0].dispatchEvent(new Event('blur'));

                        // se non ho trovato il cc, non clicco nemmeno su esporta
                        // (altrimenti la selezione cc rimarrebbe 'TUTTI i CC'
                        if (!trovatoConto)
                            return false;

                        // click su 'Esporta'
                        frame3.querySelectorAll('input#buttonOk[value=""Esporta""]')[0].click();
                        
                        return true;
                    };

    				valorizzaFormRH('<<abi>>','<<cab>>','<<conto>>','<<ggDa>>','<<mmDa>>','<<aaaaDa>>','<<ggA>>','<<mmA>>','<<aaaaA>>');

	    		");
                #endregion

                // Dates are zero padded to fit the separate day, month and year boxes: day 5
                // becomes 05, month 3 becomes 03, and the year is written with four digits.
                string js = JSHelper.ApplyReplacements(new Dictionary<string, string>()
                {
                        {"abi",coordinate.Abi},
                        {"cab",coordinate.Cab},
                        {"conto",coordinate.Conto},
                        {"ggDa",pContoCorrente.DallaData.Day.ToString("D2")},
                        {"mmDa",pContoCorrente.DallaData.Month.ToString("D2")},
                        {"aaaaDa",pContoCorrente.DallaData.Year.ToString("D4")},
                        {"ggA",pContoCorrente.AllaData.Day.ToString("D2")},
                        {"mmA",pContoCorrente.AllaData.Month.ToString("D2")},
                        {"aaaaA",pContoCorrente.AllaData.Year.ToString("D4")},
                    });
                // The script's boolean return value comes back in datoAggiuntivo. A not-ok result
                // means the script itself could not run or threw.
                CEsitoOperazione<bool> esitoJs = await EseguiJavascript<bool>(js);
                if (!esitoJs.IsOk)
                {
                    var descErr = "Errore durante l'esecuzione del codice javascript per valorizzare il form RH: " + esitoJs.descrizione;
                    // An error here means the form may be partly filled, and no export was
                    // confirmed.
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, descErr), true);
                    return esito;
                }
                // False means the account was not among the selectable ones, so nothing was
                // exported for it.
                if (!esitoJs.datoAggiuntivo)
                {
                    var descErr = $"Non trovato conto corrente " + pContoCorrente.Iban + " " + $"nell'elenco conti correnti del condominio {pContoCorrente.GetCondominio()}";
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, descErr), true);
                    return esito;
                }
                // A fixed two-second wait gives the export request time before the code leaves the
                // page.
                await Task.Delay(2000);
                // Going back returns to the filter form, where the Scarica button is. Without
                // browser history the method stops with a navigation error.
                if (browserHost.GestoreBrowser.getBrowser().CanGoBack)
                {
                    browserHost.GestoreBrowser.getBrowser().GoBack();
                    // The wait result is not checked. The script below expects the three frames
                    // and the Scarica button to be present.
                    await AttendiPresenzaFrameFiltriRH();

                    #region javascript
                    // Clicks the input with id buttonOk and value Scarica on the restored filter
                    // page.
                    JSHelper.SetTemplate(@"    
                            var clickSuScarica = function() {
                                <<DEBUGGER>>

                                var frame1 = document.querySelectorAll(""iframe"")[0].contentDocument;
                                var frame2 = frame1.querySelectorAll(""iframe"")[0].contentDocument;
                                var frame3 = frame2.querySelectorAll(""iframe"")[0].contentDocument;

                                // click su 'Scarica'
                                frame3.querySelectorAll('input#buttonOk[value=""Scarica""]')[0].click();                       
                            };

    				        clickSuScarica();
	    		        ");
                    #endregion

                    // The click's result is not inspected. The following wait for the Aggiorna
                    // frame is what shows that the download list opened.
                    await EseguiJavascript<string>(JSHelper.ApplyReplacements());
                }
                else
                {
                    // Without a previous page the Scarica button cannot be reached, so the account
                    // ends here.
                    return esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, $"Non posso tornare indietro per scaricare il file RH", "");
                }

                // attendo cambio di frame
                if (!await AttendiPresenzaFrameFilesDaScaricareRH())
                {
                    // Reached when the download list with its Aggiorna button did not appear
                    // within the limit.
                    string msgErr = $"Non trovato frame corretto per scaricare file RH";
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, msgErr), true);
                    return esito;
                }
                // A further pause before the table rows are read.
                await Task.Delay(1000);

                #region javascript
                // Reads the first cell of each tr.sfondotabella row and keeps the texts that end
                // in .zip. These are the names ElaboraFilesScaricati will look for in the
                // Downloads folder.
                JSHelper.SetTemplate(@"
                             function getNomiFiles() {
                                 <<DEBUGGER>>
                                 // accedi all'iframe corretto...
                                 var frame1 = document.querySelectorAll(""iframe"")[0].contentDocument;
                                 var frame2 = frame1.querySelectorAll(""iframe"")[0].contentDocument;
                                 var frame3 = frame2.querySelectorAll(""iframe"")[0].contentDocument;
                                 // cerca di estrarre i nomi dei files
                                 const righe = frame3.querySelectorAll(""tr.sfondotabella"");
                                 const nomiFile = [];
                                 
                                 righe.forEach(riga => {
                                 const primaCella = riga.querySelector(""td"");
                                 if (primaCella) {
                                     const testo = primaCella.textContent.trim();
                                     if (testo.endsWith("".zip"")) {
                                     nomiFile.push(testo);
                                     }
                                 }
                                 });
                                 // ritorna elenco nomi files
                                 return nomiFile;
                             }

                             // Avvio della funzione
                             getNomiFiles();
                ");
                #endregion
                // The returned array is read as a list of strings.
                CEsitoOperazione<List<string>> esitoGetNomiFiles = await EseguiJavascript<List<string>>(JSHelper.ApplyReplacements());
                if (!esitoGetNomiFiles.IsOk)
                {
                    var descErr = "Errore durante l'esecuzione del codice javascript per estrarre i nomi dei file scaricati: " + esitoGetNomiFiles.descrizione;
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, descErr), true);
                    return esito;
                }
                List<string> elencoNomiFiles = esitoGetNomiFiles.datoAggiuntivo;
                // Each name is recorded as an ok sub-result. When none could be read, only a
                // warning is added and the method goes on, and ElaboraFilesScaricati then reports
                // that no file was downloaded.
                if (elencoNomiFiles != null && elencoNomiFiles.Count > 0)
                {
                    foreach (string nome in elencoNomiFiles)
                    {
                        esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.ok, "File da scaricare: " + nome), true);
                    }
                }
                else
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.avviso, "Non sono riuscito ad ottenere i nomi dei files scaricati."), true);
                }


                #region javascript
                // Clicks every anchor whose trimmed text is exactly Scarica, waiting three seconds
                // between clicks inside the page.
                JSHelper.SetTemplate(@"
                             async function clickScaricaLinksConDelay() {
                                 <<DEBUGGER>>
                                 // accedi all'iframe corretto...
                                 var frame1 = document.querySelectorAll(""iframe"")[0].contentDocument;
                                 var frame2 = frame1.querySelectorAll(""iframe"")[0].contentDocument;
                                 var frame3 = frame2.querySelectorAll(""iframe"")[0].contentDocument;
                                 // fai click su ""scarica"" di ogni file presente
                                 const scaricaLinks = Array.from(frame3.querySelectorAll(""a""))
                                     .filter(el => el.textContent.trim() === ""Scarica"");

                                 for (const link of scaricaLinks) {
                                     link.click();// clicca il link
                                     await new Promise(r => setTimeout(r, 3000)); // aspetta 3 secondi
                                 }
                             }

                             // Avvio della funzione
                             clickScaricaLinksConDelay();
                ");
                #endregion
                // Only the script's success is checked here; the page gives no per-file
                // confirmation.
                CEsitoOperazione<object> esitoClickScarica = await EseguiJavascript<object>(JSHelper.ApplyReplacements());
                if (!esitoClickScarica.IsOk)
                {
                    var descErr = "Errore durante l'esecuzione del codice javascript per scaricare i file: " + esitoClickScarica.descrizione;
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, descErr), true);
                    return esito;
                }
                // An extra wait before the Downloads folder is searched.
                await Task.Delay(2000);
                // Passes the list read from the page, which may be null or empty.
                var esitoElaboraFiles = ElaboraFilesScaricati(elencoNomiFiles, pContoCorrente);
                esito.AggiungiSottoEsito(esitoElaboraFiles, true);

                return esito;
            }
            catch (Exception ex)
            {
                // Only the exception message is kept here, whereas the Estrazione methods keep the
                // full exception text.
                esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, ex.Message), true);
                return esito;
            }
        }
        /// <summary>
        /// Same sequence as ValorizzaFormRH, adapted to the 896/CBI page. The form is in the first
        /// iframe only, the date type comes from the request, and the account is chosen by option
        /// text. The download list is one frame deep, and its links have the class
        /// paginabaselinklowercase.
        /// </summary>
        private async Task<CEsitoOperazione> ValorizzaForm896CBI(CBPIOLRichiestaContoCorrente896 pContoCorrente)
        {
            var esito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, nameof(ValorizzaForm896CBI));
            try
            {
                // The pause and progress call match the RH path, so the unit count stays at four
                // per account.
                await Task.Delay(1000);
                ComunicaAggiornamentoProgresso(true, pContoCorrente, "Estrazione dati 896/CBI " + pContoCorrente.Iban);

                var conto = CUtility.EstraiCoordinateDaIban(pContoCorrente.Iban);
                if (!conto.IsOk)
                {
                    return conto;
                }
                // Leading zeros are dropped because the script compares the number with the start
                // of the option text.
                var coordinate = conto.datoAggiuntivo;
                coordinate.Conto = coordinate.Conto.TrimStart('0');

                #region javascript 
                // The date type is selected before the account. An option of the idAccount select
                // matches when its text starts with the account number and the next character is
                // not a digit: 12345 matches text starting with 12345 and a space, but not 123456.
                // The match uses the account number alone, and the rest mirrors the RH script,
                // including returning false without exporting.
                JSHelper.SetTemplate(@"    

                    // per selezionare tipo data ( ricezione o accredito)
                    var selezionaTipoData = function(frame3,tipoData) {
                        const select = frame3.getElementById(""tipoData"");
                        select.value = tipoData;
                        select.dispatchEvent(new Event('change'));
                    }
    
                    // per selezionare il conto nell'elenco dei cc possibili
                    var selezionaConto = function(frame3,abi, cab, conto) {
                        <<DEBUGGER>>
                        const ibanIdPrefix = `${conto}`;
                        const select = frame3.getElementById(""idAccount"");

                        var trovato = false;
                        for (const option of select.options) {
                            if (option.textContent.startsWith(ibanIdPrefix) && !/[0-9]/.test(option.textContent.charAt(ibanIdPrefix.length))) {
                                trovato = true;
                                select.value = option.value;
                                select.dispatchEvent(new Event('change'));
                                break;
                            }
                        }
                        return trovato;
                    }


                    var valorizzaFormRH = function(abi,cab,conto,ggDa,mmDa,aaaaDa,ggA,mmA,aaaaA, tipoData) {
                        <<DEBUGGER>>

                        var frame3 = document.querySelectorAll(""iframe"")[0].contentDocument;

                        selezionaTipoData(frame3,tipoData);

                        // seleziona il CC tramite l'iban
                        var trovatoConto = selezionaConto(frame3,abi,cab,conto);

                        frame3.querySelectorAll(""#dataIniG"")[0].value = ggDa;
                        frame3.querySelectorAll(""#dataIniG"")[0].dispatchEvent(new Event('blur'));

                        frame3.querySelectorAll(""#dataIniM"")[0].value = mmDa;
                        frame3.querySelectorAll(""#dataIniM"")[0].dispatchEvent(new Event('blur'));

                        frame3.querySelectorAll(""#dataIniA"")[0].value = aaaaDa;
                        frame3.querySelectorAll(""#dataIniA"")[0].dispatchEvent(new Event('blur'));

                        frame3.querySelectorAll(""#dataFinG"")[0].value = ggA;
                        frame3.querySelectorAll(""#dataFinG"")[0].dispatchEvent(new Event('blur'));

                        frame3.querySelectorAll(""#dataFinM"")[0].value = mmA;
                        frame3.querySelectorAll(""#dataFinM"")[0].dispatchEvent(new Event('blur'));

                        frame3.querySelectorAll(""#dataFinA"")[0].value = aaaaA;
                        frame3.querySelectorAll(""#dataFinA"")[0].dispatchEvent(new Event('blur'));                        

                        // se non ho trovato il cc, non clicco nemmeno su esporta
                        // (altrimenti la selezione cc rimarrebbe 'TUTTI i CC'
                        if (!trovatoConto)
                            return false;

                        // click su 'Esporta'
                        frame3.querySelectorAll('input#buttonOk[value=""Esporta""]')[0].click();
                        
                        return true;
                    };

    				valorizzaFormRH('<<abi>>','<<cab>>','<<conto>>','<<ggDa>>','<<mmDa>>','<<aaaaDa>>','<<ggA>>','<<mmA>>','<<aaaaA>>','<<tipoData>>');

	    		");
                #endregion

                // TipoData Data_ricezione maps to R, and any other value maps to C, the code the
                // RH form always uses.
                string js = JSHelper.ApplyReplacements(new Dictionary<string, string>()
                {
                        {"abi",coordinate.Abi},
                        {"cab",coordinate.Cab},
                        {"conto",coordinate.Conto},
                        {"ggDa",pContoCorrente.DallaData.Day.ToString("D2")},
                        {"mmDa",pContoCorrente.DallaData.Month.ToString("D2")},
                        {"aaaaDa",pContoCorrente.DallaData.Year.ToString("D4")},
                        {"ggA",pContoCorrente.AllaData.Day.ToString("D2")},
                        {"mmA",pContoCorrente.AllaData.Month.ToString("D2")},
                        {"aaaaA",pContoCorrente.AllaData.Year.ToString("D4")},
                        {"tipoData",pContoCorrente.TipoData == EnumTipoDataEstrazioneListaMovimenti.Data_ricezione?"R":"C"}
                    });
                // The boolean result says whether an account option was found and Esporta clicked.
                CEsitoOperazione<bool> esitoJs = await EseguiJavascript<bool>(js);
                if (!esitoJs.IsOk)
                {
                    var descErr = "Errore durante l'esecuzione del codice javascript per valorizzare il form: " + esitoJs.descrizione;
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, descErr), true);
                    return esito;
                }
                // False leaves the page without an export for this account.
                if (!esitoJs.datoAggiuntivo)
                {
                    var descErr = $"Non trovato conto corrente " + pContoCorrente.Iban + " " + $"nell'elenco conti correnti del condominio {pContoCorrente.GetCondominio()}";
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, descErr), true);
                    return esito;
                }
                await Task.Delay(2000);
                // As in RH, the previous page holds the Scarica button for the export just
                // requested.
                if (browserHost.GestoreBrowser.getBrowser().CanGoBack)
                {
                    browserHost.GestoreBrowser.getBrowser().GoBack();
                    // The wait result is ignored, as in the RH path.
                    await AttendiPresenzaFrameFiltri896CBI();

                    #region javascript
                    // Presses Scarica in the single iframe of this form.
                    JSHelper.SetTemplate(@"    
                            var clickSuScarica = function() {
                                <<DEBUGGER>>

                                var frame3 = document.querySelectorAll(""iframe"")[0].contentDocument;

                                // click su 'Scarica'
                                frame3.querySelectorAll('input#buttonOk[value=""Scarica""]')[0].click();                       
                            };

    				        clickSuScarica();
	    		        ");
                    #endregion

                    await EseguiJavascript<string>(JSHelper.ApplyReplacements());
                }
                else
                {
                    // Without browser history the 896/CBI download cannot be reached, so the
                    // account ends with a navigation error.
                    return esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, $"Non posso tornare indietro per scaricare il file 896/CBI", "");
                }

                // attendo cambio di frame
                if (!await AttendiPresenzaFrameFilesDaScaricare896CBI())
                {
                    // Reached when the one-frame download list did not appear in time.
                    string msgErr = $"Non trovato frame corretto per scaricare file 896/CBI";
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, msgErr), true);
                    return esito;
                }
                await Task.Delay(1000);

                #region javascript
                // The same zip-name read as in RH, but from the first iframe only.
                JSHelper.SetTemplate(@"
                             function getNomiFiles() {
                                 <<DEBUGGER>>
                                 // accedi all'iframe corretto...
                                 var frame3 = document.querySelectorAll(""iframe"")[0].contentDocument;
                                 // cerca di estrarre i nomi dei files
                                 const righe = frame3.querySelectorAll(""tr.sfondotabella"");
                                 const nomiFile = [];
                                 
                                 righe.forEach(riga => {
                                 const primaCella = riga.querySelector(""td"");
                                 if (primaCella) {
                                     const testo = primaCella.textContent.trim();
                                     if (testo.endsWith("".zip"")) {
                                     nomiFile.push(testo);
                                     }
                                 }
                                 });
                                 // ritorna elenco nomi files
                                 return nomiFile;
                             }

                             // Avvio della funzione
                             getNomiFiles();
                ");
                #endregion
                // A failing script stops the method before any download click.
                CEsitoOperazione<List<string>> esitoGetNomiFiles = await EseguiJavascript<List<string>>(JSHelper.ApplyReplacements());
                if (!esitoGetNomiFiles.IsOk)
                {
                    var descErr = "Errore durante l'esecuzione del codice javascript per estrarre i nomi dei file scaricati: " + esitoGetNomiFiles.descrizione;
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, descErr), true);
                    return esito;
                }
                List<string> elencoNomiFiles = esitoGetNomiFiles.datoAggiuntivo;
                if (elencoNomiFiles != null && elencoNomiFiles.Count > 0)
                {
                    foreach (string nome in elencoNomiFiles)
                    {
                        esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.ok, "File da scaricare: " + nome), true);
                    }
                }
                else
                {
                    // Missing names only raise a warning; ElaboraFilesScaricati then reports that
                    // no file was found.
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.avviso, "Non sono riuscito ad ottenere i nomi dei files scaricati."), true);
                }


                #region javascript
                // Unlike RH, every anchor with class paginabaselinklowercase is clicked, whatever
                // its text.
                JSHelper.SetTemplate(@"
                             async function clickScaricaLinksConDelay() {
                                 <<DEBUGGER>>
                                 // accedi all'iframe corretto...
                                 var frame3 = document.querySelectorAll(""iframe"")[0].contentDocument;
                                 // fai click su ""scarica"" di ogni file presente
                                 const scaricaLinks = Array.from(frame3.querySelectorAll(""a.paginabaselinklowercase""));    

                                 for (const link of scaricaLinks) {
                                     link.click();// clicca il link
                                     await new Promise(r => setTimeout(r, 3000)); // aspetta 3 secondi
                                 }
                             }

                             // Avvio della funzione
                             clickScaricaLinksConDelay();
                ");
                #endregion
                CEsitoOperazione<object> esitoClickScarica = await EseguiJavascript<object>(JSHelper.ApplyReplacements());
                if (!esitoClickScarica.IsOk)
                {
                    var descErr = "Errore durante l'esecuzione del codice javascript per scaricare i file: " + esitoClickScarica.descrizione;
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, descErr), true);
                    return esito;
                }
                // Here the wait before looking for files is one second, against two in the RH
                // path.
                await Task.Delay(1000);
                var esitoElaboraFiles = ElaboraFilesScaricati(elencoNomiFiles, pContoCorrente);
                esito.AggiungiSottoEsito(esitoElaboraFiles, true);

                // The result combines the file names found and the outcome of copying each file.
                return esito;
            }
            catch (Exception ex)
            {
                esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, ex.Message), true);
                return esito;
            }
        }
        /// <summary>
        /// Fills the PDF export form three frames deep and presses the buttonEsporta input. It then
        /// waits for the confirmation page, opens that page's first link and clicks every link
        /// reading DISPONIBILE on the list page that follows. The file name is not read from the
        /// page; a single name is built from the company code for ElaboraFilesScaricati.
        /// </summary>
        private async Task<CEsitoOperazione> ValorizzaFormListaMovimenti(CBPIOLRichiestaContoCorrente pContoCorrente)
        {
            var esito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, nameof(ValorizzaFormListaMovimenti));
            try
            {
                await Task.Delay(1000);
                ComunicaAggiornamentoProgresso(true, pContoCorrente, "Estrazione dati " + pContoCorrente.Iban);

                var conto = CUtility.EstraiCoordinateDaIban(pContoCorrente.Iban);
                if (!conto.IsOk)
                {
                    return conto;
                }
                // The coordinates object is left unchanged here; the trimmed number is kept in a
                // separate local below.
                var coordinate = conto.datoAggiuntivo;

                #region javascript 
                // Account matching uses the same ABI|CAB|number id prefix as RH. There is no date
                // type select; the PDF radio button is checked, and the date fields use ids
                // starting with DD-, MM- and YYYY-. The script returns false without exporting
                // when the account was not found.
                JSHelper.SetTemplate(@"    
    
                    // per selezionare il conto nell'elenco dei cc possibili
                    var selezionaConto = function(frame3,abi, cab, conto) {
                        <<DEBUGGER>>
                        const ibanIdPrefix = `${abi}|${cab}|${conto}`;
                        const select = frame3.getElementById(""rapporti"");

                        var trovato = false;
                        for (const option of select.options) {
                            if (option.id.startsWith(ibanIdPrefix)) {
                                trovato = true;
                                select.value = option.value;
                                select.dispatchEvent(new Event('change'));
                                break;
                            }
                        }
                        return trovato;
                    }


                    var valorizzaFormRH = function(abi,cab,conto,ggDa,mmDa,aaaaDa,ggA,mmA,aaaaA) {
                        <<DEBUGGER>>

                        var frame1 = document.querySelectorAll(""iframe"")[0].contentDocument;
                        var frame2 = frame1.querySelectorAll(""iframe"")[0].contentDocument;
                        var frame3 = frame2.querySelectorAll(""iframe"")[0].contentDocument;

                        // seleziona il CC tramite l'iban
                        var trovatoConto = selezionaConto(frame3,abi,cab,conto);

                        // seleziona ""PDF"" come tipo documento
                        frame3.querySelectorAll('input[name=""radioSel""][value=""PDF""]')[0].checked = true;

                        frame3.querySelectorAll(""#DD-dataIni"")[0].value = ggDa;
                        frame3.querySelectorAll(""#DD-dataIni"")[0].dispatchEvent(new Event('blur'));

                        frame3.querySelectorAll(""#MM-dataIni"")[0].value = mmDa;
                        frame3.querySelectorAll(""#MM-dataIni"")[0].dispatchEvent(new Event('blur'));

                        frame3.querySelectorAll(""#YYYY-dataIni"")[0].value = aaaaDa;
                        frame3.querySelectorAll(""#YYYY-dataIni"")[0].dispatchEvent(new Event('blur'));

                        frame3.querySelectorAll(""#DD-dataFin"")[0].value = ggA;
                        frame3.querySelectorAll(""#DD-dataFin"")[0].dispatchEvent(new Event('blur'));

                        frame3.querySelectorAll(""#MM-dataFin"")[0].value = mmA;
                        frame3.querySelectorAll(""#MM-dataFin"")[0].dispatchEvent(new Event('blur'));

                        frame3.querySelectorAll(""#YYYY-dataFin"")[0].value = aaaaA;
                        frame3.querySelectorAll(""#YYYY-dataFin"")[0].dispatchEvent(new Event('blur'));

                        // se non ho trovato il cc, non clicco nemmeno su esporta
                        // (altrimenti la selezione cc rimarrebbe 'TUTTI i CC'
                        if (!trovatoConto)
                            return false;

                        // click su 'Esporta'
                        frame3.querySelectorAll('input#buttonEsporta[value=""Esporta""]')[0].click();
                        
                        return true;
                    };

    				valorizzaFormRH('<<abi>>','<<cab>>','<<conto>>','<<ggDa>>','<<mmDa>>','<<aaaaDa>>','<<ggA>>','<<mmA>>','<<aaaaA>>');

	    		");
                #endregion

                // pulisci lo 0 iniziale
                string contoPulito = coordinate.Conto.TrimStart('0');

                // contoPulito is the account number without leading zeros, and the dates are
                // padded as in RH.
                string js = JSHelper.ApplyReplacements(new Dictionary<string, string>()
                {
                        {"abi",coordinate.Abi},
                        {"cab",coordinate.Cab},
                        {"conto",contoPulito},
                        {"ggDa",pContoCorrente.DallaData.Day.ToString("D2")},
                        {"mmDa",pContoCorrente.DallaData.Month.ToString("D2")},
                        {"aaaaDa",pContoCorrente.DallaData.Year.ToString("D4")},
                        {"ggA",pContoCorrente.AllaData.Day.ToString("D2")},
                        {"mmA",pContoCorrente.AllaData.Month.ToString("D2")},
                        {"aaaaA",pContoCorrente.AllaData.Year.ToString("D4")},
                    });
                // The result comes back as a boolean in the same way as for the other two forms.
                CEsitoOperazione<bool> esitoJs = await EseguiJavascript<bool>(js);
                if (!esitoJs.IsOk)
                {
                    var descErr = "Errore durante l'esecuzione del codice javascript per valorizzare il form: " + esitoJs.descrizione;
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, descErr), true);
                    return esito;
                }
                // False means the account is not selectable on this page, so no export request was
                // made.
                if (!esitoJs.datoAggiuntivo)
                {
                    var descErr = $"Non trovato conto corrente " + pContoCorrente.Iban + " " + $"nell'elenco conti correnti del condominio {pContoCorrente.GetCondominio()}";
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, descErr), true);
                    return esito;
                }
                // Waits two seconds after the export click, then waits for the page whose
                // a.paginabaselink anchor leads on.
                await Task.Delay(2000);

                // attendo che appaia la pagina esito
                if (!await AttendiPresenzaPaginaEsitoListaMovimenti())
                {
                    string msgErr = $"Non trovato frame corretto per scaricare file lista movimenti";
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, msgErr), true);
                    return esito;
                }

                #region javascript
                // Clicks the first a.paginabaselink in the third frame to open the list of
                // requested exports.
                JSHelper.SetTemplate(@"
                             function clickListaPrenotazioni() {
                                 <<DEBUGGER>>
                                 // accedi all'iframe corretto...
                                 var frame1 = document.querySelectorAll(""iframe"")[0].contentDocument;
                                 var frame2 = frame1.querySelectorAll(""iframe"")[0].contentDocument;
                                 var frame3 = frame2.querySelectorAll(""iframe"")[0].contentDocument;
                                 // fai click su ""scarica"" di ogni file presente
                                 frame3.querySelectorAll(""a.paginabaselink"")[0].click();
                             }

                             // Avvio della funzione
                             clickListaPrenotazioni();
                ");
                #endregion
                // The result is not checked; the Aggiorna wait below shows whether the list
                // opened.
                await EseguiJavascript<object>(JSHelper.ApplyReplacements());

                // attendo cambio di frame
                if (!await AttendiPresenzaFilesDaScaricare())
                {
                    // Reached when the list of requested exports did not appear within the limit.
                    string msgErr = $"Non trovato frame corretto per scaricare file";
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, msgErr), true);
                    return esito;
                }
                await Task.Delay(1000);

                #region javascript
                // Clicks each anchor whose trimmed text is exactly DISPONIBILE, with a
                // three-second gap between clicks.
                JSHelper.SetTemplate(@"
                             async function clickScaricaLinksConDelay() {
                                 <<DEBUGGER>>
                                 // accedi all'iframe corretto...
                                 var frame1 = document.querySelectorAll(""iframe"")[0].contentDocument;
                                 var frame2 = frame1.querySelectorAll(""iframe"")[0].contentDocument;
                                 var frame3 = frame2.querySelectorAll(""iframe"")[0].contentDocument;
                                 // fai click su ""scarica"" di ogni file presente
                                 const scaricaLinks = Array.from(frame3.querySelectorAll(""a""))
                                    .filter(el => el.textContent.trim() === ""DISPONIBILE"");

                                 for (const link of scaricaLinks) {
                                     link.click();// clicca il link
                                     await new Promise(r => setTimeout(r, 3000)); // aspetta 3 secondi
                                 }
                             }

                             // Avvio della funzione
                             clickScaricaLinksConDelay();
                ");
                #endregion
                CEsitoOperazione<object> esitoClickScarica = await EseguiJavascript<object>(JSHelper.ApplyReplacements());
                if (!esitoClickScarica.IsOk)
                {
                    var descErr = "Errore durante l'esecuzione del codice javascript per scaricare i file: " + esitoClickScarica.descrizione;
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, descErr), true);
                    return esito;
                }
                // Short wait before the Downloads folder is searched.
                await Task.Delay(1000);

                // elaborazione file: trova in downloads il file, estrai il contenuto e piazzalo nel path di output corretto
                List<string> filesScaricabili = new List<string>();
                // The expected name is the company code of the account's condominium followed by
                // _CCO_XLM_PDF, and it is handed to CUtility.TrovaFilePiuRecente by
                // ElaboraFilesScaricati.
                filesScaricabili.Add(pContoCorrente.GetCondominio().CodiceAzienda + "_CCO_XLM_PDF");
                var esitoElaboraFiles = ElaboraFilesScaricati(filesScaricabili, pContoCorrente);
                esito.AggiungiSottoEsito(esitoElaboraFiles, true);

                return esito;
            }
            catch (Exception ex)
            {
                // As in the other ValorizzaForm methods, only the exception message is kept.
                esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, ex.Message), true);
                return esito;
            }
        }

        /// <summary>
        /// For each expected name, asks CUtility for the most recent zip in the Windows Downloads
        /// folder, passing today's date, reads the first entry inside and writes that content to
        /// the account's FileOutput. A missing or unreadable file adds an error, and the loop moves
        /// on to the next name. Every name writes to the same FileOutput path. A null or empty list
        /// gives a warning and no file work.
        /// </summary>
        private CEsitoOperazione ElaboraFilesScaricati(List<string> pElencoFiles, CBPIOLRichiestaContoCorrente pContoCorrente)
        {
            var esito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, nameof(ElaboraFilesScaricati));
            try
            {
                if (pElencoFiles == null || pElencoFiles.Count == 0)
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.avviso, "Nessun file scaricato"), true);
                    return esito;
                }
                // accedi alla cartella di downloads 
                var downloads = CUtility.GetCartellaDownloadWindows();
                // Without a Downloads folder none of the names can be looked up, so the method
                // returns at once.
                if (!downloads.IsOk)
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, downloads.descrizione), true);
                    return esito;
                }
                // The folder path is searched for each name in turn.
                string path = downloads.datoAggiuntivo;

                // per ogni file indicato ....
                foreach (var f in pElencoFiles)
                {
                    // prova a trovarlo
                    var trovato = CUtility.TrovaFilePiuRecente(path, f, "zip", DateTime.Today);
                    // A name that resolves to no file becomes an error below, and the loop goes
                    // on.
                    if (trovato.IsOk)
                    {
                        // estrai il contenuto dallo zip
                        var zip = trovato.datoAggiuntivo;
                        var contenutoDaZip = CUtility.LeggiContenutoPrimoFileDaZip(zip);
                        // An unreadable zip is reported and skipped, so the remaining names are
                        // still processed.
                        if (!contenutoDaZip.IsOk)
                        {
                            string err = "Errore durante la lettura del file zip " + zip + " : " + contenutoDaZip.descrizione;
                            esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, err), true);
                            continue;
                        }

                        // metti il contenuto su disco nel path necessario
                        var replacements = CUtility.ScriviFileSuDisco(pContoCorrente.FileOutput, contenutoDaZip.datoAggiuntivo);
                        esito.AggiungiSottoEsito(replacements, true);
                    }
                    else
                    {
                        // The message carries the expected name, which for the movement list is
                        // the one built from the company code.
                        string err = "Non trovato file scaricato " + f;
                        esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, err), true);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop, so names after the failing one are not handled.
                esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, ex.Message), true);
            }

            return esito;
        }

        /// <summary>
        /// Makes sure the browser is on the condominium home page, then calls the extraction method
        /// for the account's TipoFile. NonDefinito and any value not handled end as error
        /// sub-results, the latter also reported as an anomaly. Cancellation and other exceptions
        /// are caught as in the Estrazione methods, so ElaboraCondominio receives a result instead
        /// of an exception.
        /// </summary>
        private async Task<CEsitoOperazione> ElaboraContoCorrente(CBPIOLRichiestaContoCorrente pContoCorrente)
        {
            CEsitoOperazione esito = new CEsitoOperazione()
            {
                esito = EsitoOperazioneEnum.ok,
                descrizione = $"Elaborazione conto corrente {pContoCorrente}",
                identificativo = pContoCorrente.Iban,
                titolo = pContoCorrente.ToString()
            };
            try
            {
                // se non sono nella pagina home, naviga a quella
                if (await browserHost.GestoreBrowser.getCurrentUrlAsync() != this.urlHome)
                {
                    // Reached when the current address differs from urlHome. The navigation limit
                    // is 3, and afterwards the home marker text must appear.
                    if (!await browserHost.GestoreBrowser.NavigaEAttendiPagina($"{this.urlHome}", 3))
                    {
                        esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Errore durante la navigazione alla pagina home"), true);
                        return esito;
                    }

                    // Arriving at the address is not enough; the page must also show the home
                    // marker text.
                    if (!await AttendiRaggiungimentoHomeCondominio())
                    {
                        esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, $"Non riuscito accesso alla pagina 'home' del condominio/azienda '{pContoCorrente.GetCondominio()}'"), true);
                        return esito;
                    }
                }

                // Third of the four progress calls made for each account.
                ComunicaAggiornamentoProgresso(true, pContoCorrente, "Vai alla pagina estrazione dati " + pContoCorrente.Iban);

                // Holds the text of the two error branches of the switch.
                string msgErr = "";
                switch (pContoCorrente.TipoFile)
                {
                    // A TipoFile left at NonDefinito is an error rather than a default choice.
                    case PosteBPIOLTipoDocumento.NonDefinito:
                        msgErr = $"TipoFile non definito!!";
                        esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, msgErr), true);
                        break;
                    case PosteBPIOLTipoDocumento.FileRH:
                        var esitoRH = await EstrazioneFileRH(pContoCorrente);
                        esito.AggiungiSottoEsito(esitoRH, true);
                        break;
                    case PosteBPIOLTipoDocumento.File896CBI:
                        var esito896 = await EstrazioneFile896CBI(pContoCorrente);
                        esito.AggiungiSottoEsito(esito896, true);
                        break;
                    case PosteBPIOLTipoDocumento.ListaMovimenti:
                        var esitoLstMov = await EstrazioneFileListaMovimenti(pContoCorrente);
                        esito.AggiungiSottoEsito(esitoLstMov, true);
                        break;
                    // Any value not listed above also becomes an error.
                    default:
                        msgErr = $"TipoFile non implementato!! ({pContoCorrente.TipoFile})";
                        // The anomaly is raised as well as the error sub-result.
                        SegnalaAnomalia(msgErr);
                        esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, msgErr), true);
                        break;
                }


                return esito;
            }
            catch (OperationCanceledException)
            {
                esito.esito = EsitoOperazioneEnum.avviso;
                esito.descrizione = "Operazione annullata dall'utente.";
                return esito;
            }
            catch (Exception ex)
            {
                string msgError = $"Errore imprevisto in {nameof(ElaboraCondominio)} {ex}";
                esito.esito = EsitoOperazioneEnum.errore;
                esito.descrizione = msgError;
                return esito;
            }
        }
        /// <summary>
        /// elabora la navigazione per uno specifico condominio
        /// </summary>
        private async Task<CEsitoOperazione> ElaboraCondominio(CBPIOLRichiestaCondominio pCondominio)
        {
            // The result is identified by company code and titled with the fiscal code.
            CEsitoOperazione esito = new CEsitoOperazione()
            {
                esito = EsitoOperazioneEnum.ok,
                descrizione = $"Elaborazione condominio {pCondominio}",
                identificativo = pCondominio.CodiceAzienda,
                titolo = pCondominio.CodiceFiscale
            };
            try
            {
                // Second of the three progress calls made for each condominium.
                ComunicaAggiornamentoProgresso(true, pCondominio, $"Selezione condominio {pCondominio}");

                // naviga alla pagina degli aggregati
                if (!await browserHost.GestoreBrowser.WaitForUrl(urlElencoCondomini, 3))
                {
                    // Reached when the account-selection page did not appear within 3; the page is
                    // then opened directly with a limit of 10. The condominium ends with an error
                    // only if that also fails.
                    if (!await browserHost.GestoreBrowser.NavigaEAttendiPagina($"{openUrlElencoCondomini}", 10))
                    {
                        esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Errore durante la navigazione alla pagina elenco"), true);
                        return esito;
                    }
                }

                // The visibility result is ignored. An absent table shows up as an empty list from
                // getTabellaElencoCondomini.
                await browserHost.GestoreBrowser.WaitForVisibility("table.table-bordered.table-striped tbody", 5);

                ComunicaAggiornamentoProgresso(true, pCondominio, $"Preleva elenco condomini");
                List<CRigaElencoCondomini> condominiPresentiWeb = await getTabellaElencoCondomini();
                // A null or empty table is treated as a failed navigation to the list page.
                if (condominiPresentiWeb == null || condominiPresentiWeb.Count == 0)
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Errore durante la navigazione alla pagina elenco"), true);
                    return esito;
                }
                // In debugging mode every row is logged as code;description, so it can be compared
                // with the request.
                if (CIstanzaScraping.IsDebugging)
                {
                    foreach (var c in condominiPresentiWeb)
                    {
                        Logga($"{c.Azienda};{c.Descrizione}", LogGravitaEnum.dettagliato);
                    }
                }

                // The code must equal a row's Azienda text exactly, after the trim done in the
                // page script. Otherwise the condominium is reported as not selectable and nothing
                // is clicked.
                if (condominiPresentiWeb.FirstOrDefault(x => x.Azienda == pCondominio.CodiceAzienda) == null)
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, $"Condominio {pCondominio.CodiceAzienda} non trovato in aziende selezionabili nella pagina web"), true);
                    return esito;
                }

                // clickSuAzienda returns true whatever the outcome, so success is judged only by
                // the home page wait that follows.
                await clickSuAzienda(pCondominio.CodiceAzienda);

                // attendi raggiungimento home condominio
                if (!await AttendiRaggiungimentoHomeCondominio())
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, $"Non riuscito accesso alla pagina 'home' del condominio/azienda '{pCondominio}'"), true);
                    return esito;
                }

                // Each account is validated again. Invalid ones keep their error and are skipped;
                // the others are processed one after another in the same browser.
                foreach (CBPIOLRichiestaContoCorrente contoCorrente in pCondominio.ContiCorrenti)
                {
                    CEsitoOperazione esitoValidazioneContoCorrente = contoCorrente.Validazione();
                    esito.AggiungiSottoEsito(esitoValidazioneContoCorrente, true);
                    if (esitoValidazioneContoCorrente.IsOk)
                    {
                        ComunicaAggiornamentoProgresso(true, contoCorrente, "Elabora conto corrente " + contoCorrente.Iban);

                        var esitoElaboraContoCorrente = await ElaboraContoCorrente(contoCorrente);
                        esito.AggiungiSottoEsito(esitoElaboraContoCorrente, true);
                        // Only accounts whose processing result is ok are added to the response.
                        if (esitoElaboraContoCorrente.IsOk)
                        {
                            // Looks up the entry that Navigazione added under the same company
                            // code.
                            _response.GetCondominio(contoCorrente.GetCondominio().CodiceAzienda)
                                .AggiungiContoCorrente(contoCorrente.Iban, contoCorrente.TipoFile, contoCorrente.FileOutput, esitoElaboraContoCorrente);
                        }
                    }
                }

                return esito;
            }
            catch (OperationCanceledException)
            {
                // Cancellation here is also reported as an anomaly, unlike in
                // ElaboraContoCorrente.
                SegnalaAnomalia("Operazione annullata dall'utente.");
                esito.esito = EsitoOperazioneEnum.avviso;
                esito.descrizione = "Operazione annullata dall'utente.";
                return esito;
            }
            catch (Exception ex)
            {
                // The full exception text is used both for the anomaly report and for the result
                // description.
                string msgError = $"Errore imprevisto in {nameof(ElaboraCondominio)} {ex}";
                SegnalaAnomalia(msgError);
                esito.esito = EsitoOperazioneEnum.errore;
                esito.descrizione = msgError;
                return esito;
            }
        }

        /// <summary>
        /// In the company table, clicks every link in the first column whose trimmed text equals
        /// the code; the code is placed inside a double-quoted JavaScript string. When nothing
        /// matches, the script only writes to the browser console, and the method returns true in
        /// both cases.
        /// </summary>
        private async Task<bool> clickSuAzienda(string pCodiceAzienda)
        {
            #region javascript 
            JSHelper.SetTemplate(@"                
				var verificaECliccaCodice = function (codiceDaCercare) {
                  <<DEBUGGER>>    
                  const linksAzienda = document.querySelectorAll('table.table-bordered.table-striped tbody tr td:first-child a.list-pointer');
                  let trovato = false;

                  linksAzienda.forEach(link => {
                    if (link.textContent.trim() === codiceDaCercare) {
                      console.log(`Codice ""${codiceDaCercare}"" trovato. Cliccando...`);
                      link.click(); // Simula il click sull'elemento <a>
                      trovato = true;
                    }
                  });

                  if (!trovato) {
                    console.error(`Errore: Il codice ""${codiceDaCercare}"" non è stato trovato nella colonna ""Azienda"".`);
                  }
                }

				verificaECliccaCodice(""<<CODICEAZIENDA>>"");
			");
            #endregion
            string js = JSHelper.ApplyReplacements(new Dictionary<string, string>()
            {
                {"CODICEAZIENDA",pCodiceAzienda},
            });
            // The script's string result is not used.
            await EseguiJavascript<string>(js);
            return true;
        }

        /// <summary>
        /// prelevo l'elenco aziende proposto dalla pagina web
        /// </summary>
        /// <returns></returns>
        private async Task<List<CRigaElencoCondomini>> getTabellaElencoCondomini()
        {
            // Starts as an empty list, so a script failure returns an empty list rather than null.
            List<CRigaElencoCondomini> result = new List<CRigaElencoCondomini>();

            #region javascript 
            // Turns each row of the first matching tbody into an object, with Azienda taken from
            // the first cell and Descrizione from the second, both trimmed. A row with fewer than
            // two cells throws inside the script, which has no catch.
            JSHelper.SetTemplate(@"                
				function tabellaToJson() {
                    <<DEBUGGER>>
					var table = document.querySelector('table.table-bordered.table-striped tbody');
					var righe = table.getElementsByTagName('tr');
					var dati = [];

					// Cicla attraverso le righe della tabella
					for (var i = 0; i < righe.length; i++) {
						var riga = righe[i];
						var colonne = riga.getElementsByTagName('td');
						var rigaJson = {};

						// Cicla attraverso le colonne della riga e aggiungi i dati all'oggetto JSON
						rigaJson.Azienda = colonne[0].textContent.trim();
						rigaJson.Descrizione = colonne[1].textContent.trim();

						// Aggiungi l'oggetto JSON all'array dei dati
						dati.push(rigaJson);
					}

					return dati;
				}


				tabellaToJson();
			");
            #endregion
            // The returned array is read as a list of CRigaElencoCondomini.
            var esito = await EseguiJavascript<List<CRigaElencoCondomini>>(JSHelper.ApplyReplacements());
            if (!esito.IsOk)
            {
                var msgErr = "Errore durante l'esecuzione del codice javascript per estrarre i condomini: " + esito.descrizione;
                // The failure is reported as an anomaly, and the caller sees only the empty list.
                SegnalaAnomalia(msgErr);
                return result;
            }
            // datoAggiuntivo may itself be null; ElaboraCondominio checks for both null and empty.
            result = esito.datoAggiuntivo;
            return result;
        }

        /// <summary>
        /// One row of the company table. Its property names match the keys the page script builds.
        /// </summary>
        private class CRigaElencoCondomini
        {
            public string Azienda { get; set; } = "";
            public string Descrizione { get; set; } = "";

        }

        /// <summary>
        /// Waits for the movement-list download page. The check is the same three-level Aggiorna
        /// search as in AttendiPresenzaFrameFilesDaScaricareRH.
        /// </summary>
        private async Task<bool> AttendiPresenzaFilesDaScaricare()
        {
            #region javascript
            JSHelper.SetTemplate(@"
                    var cercaFrame = function() {
                        try {
                            <<DEBUGGER>>
                            var frame1 = document.querySelectorAll('iframe')[0]?.contentDocument;
                            if (!frame1) return 'NO';

                            var frame2 = frame1.querySelectorAll('iframe')[0]?.contentDocument;
                            if (!frame2) return 'NO';

                            var frame3 = frame2.querySelectorAll('iframe')[0]?.contentDocument;
                            if (!frame3) return 'NO';

                            var bottoneAggiorna = frame3.querySelectorAll('input#Aggiorna').length > 0;
                            if (!bottoneAggiorna) return 'NO';

                            return 'TROVATO';
                        } catch (e) {
                            return 'NO';
                        }
                   };

                   cercaFrame();
                ");
            #endregion
            // Same TROVATO predicate and limit of 30 as the other frame checks, followed by the
            // same one-second pause.
            bool okTrovata = await browserHost.GestoreBrowser.WaitForCondition(JSHelper.ApplyReplacements(), (pTesto) => pTesto == "TROVATO", 30);
            await Task.Delay(1000);
            return okTrovata;
        }



    }
}
