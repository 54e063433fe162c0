/*
 * Automates the tax agency web portal through a shared browser host to read or change the SDI
 * channel registered for each fiscal subject in a list. Each public entry point claims the browser
 * and stores its inputs in a CParametriLancio. It then checks the license, validates login data
 * and runs NavigazioneLoopSoggetti, which logs in, opens the change-of-user page and processes the
 * subjects one by one. For each subject, NavigaAPaginaRegistrazioneSDI switches the working user
 * and opens the registration form. The read path reports the current code; the write path compares
 * it with the requested code and deletes, adds or keeps it, with results gathered on the inherited
 * esitoOperazione.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Security.Cryptography;
using static System.Collections.Specialized.BitVector32;
using CodicePerDLL;



namespace SolteDex.Classi
{
    /// <summary>
    /// Keeps per-run state in _parametriLancio, _counter and the inherited esitoOperazione, so each
    /// public call overwrites what the previous one stored. Each public call first asks
    /// StartOperazioneSync for the browser and stops if it is refused.
    /// </summary>
    public class CGestoreAssociazioneSDI : CGestoreBase
    {
        /// <summary>
        /// Set by the public entry point and read by NavigazioneLoopSoggetti to pick the
        /// per-subject routine.
        /// </summary>
        enum TipoOperazioneEnum { OttieniStatoAssociazioneSDI = 0, AssociaSDI = 1}

        /// <summary>
        /// One-based position of the subject being processed; reset to 0 at the start of each loop
        /// and used only for progress reports.
        /// </summary>
        private int _counter;

        /// <summary>
        /// Inputs of the current run; replaced by each public method before Validazione and the
        /// loop read it.
        /// </summary>
        private CParametriLancio _parametriLancio { get; set; }

        private CGestoreLogin _gestoreLogin { get; set; }
        private CGestoreFatture _gestoreFatture { get; set; }

        /// <summary>
        /// Both helper managers are built on the same browser host, so login and user switching act
        /// on the same browser this class drives.
        /// </summary>
        public CGestoreAssociazioneSDI(CodicePerDLL.IBrowserHost pBrowserHost) : base(pBrowserHost)
        {
            _gestoreLogin = new CGestoreLogin(pBrowserHost);
            _gestoreFatture = new CGestoreFatture(pBrowserHost); 
        }


        /// <summary>
        /// Read-only run. For each subject it records an OK sub-outcome carrying the code shown on
        /// the registration page, or a warning when no code is found. The loop runs through
        /// StartOperazioneAnnullabile.
        /// </summary>
        public async Task<CEsitoOperazione> OttieniStatoAssociazioneSDI(
            string pUserName, string pPassword, string pCodPin,
            List<CSoggettoFiscale> pCondomini, CancellationToken pCancellationToken,
            string pUtenteLicenza, string pPasswordLicenza, bool pAttivaGestioneLicenze,            
            bool pMostraBrowser = false, IProgress<CProgressoElaborazione> pProgress = null, string pTipologiaUtente = "")
        {
            // Refuses to start while another operation holds the browser, and returns that
            // outcome unchanged. The try/finally begins only after a successful start, so a
            // refused start leaves the other operation's lock in place.
            CEsitoOperazione lEsito = browserHost.GestoreBrowser.StartOperazioneSync("Visualizza indirizzo telematico");
            if (!lEsito.IsOk) { return lEsito; }

            try
            {
                if (pMostraBrowser) { browserHost.MostraFinestraBrowser(false, false); }
                InizializzaDatiGenerali(pUtenteLicenza, pPasswordLicenza, pAttivaGestioneLicenze, pMostraBrowser, pCancellationToken, pProgress);

                // Stores the credentials in loginData, which Validazione may replace with defaults
                // and NavigazioneLoopSoggetti passes to the login step.
                InizializzaDatiLogin(pUserName, pPassword, pCodPin);

                // Built after the login data and before Validazione, which reads
                // listaSoggettiFiscali from it.
                _parametriLancio = new CParametriLancio()
                {
                    tipologiaUtente = pTipologiaUtente,
                    listaSoggettiFiscali = pCondomini,
                    tipoOperazione = TipoOperazioneEnum.OttieniStatoAssociazioneSDI
                };

                // controlla stato licenza
                CEsitoOperazione lEsitoAutorizzazione = browserHost.GestoreBrowser.Autorizzazione();
                // A license failure returns its own outcome, so InizioLavoro is not reached, but
                // finally still releases the browser.
                if (lEsitoAutorizzazione.esito != EsitoOperazioneEnum.ok) return lEsitoAutorizzazione;
                // Sets the shared outcome's status to ok before the run; per-subject entries added
                // later are recorded on this same object.
                esitoOperazione.esito = EsitoOperazioneEnum.ok;
                
                // inizio elaborazione
                browserHost.GestoreBrowser.InizioLavoro();

                // validazione parametri in ingresso
                CEsitoOperazione esitoValidazione = Validazione();
                // Any validation failure, including an empty subject list, is reported as
                // erroreparametriLogin with the validation outcome formatted into the message.
                if (esitoValidazione.esito != EsitoOperazioneEnum.ok) { return AssegnaEsitoErrore(TipoErroreEnum.erroreparametriLogin, $"Errore nei parametri di lancio {esitoValidazione}"); };


                // il cuore dell'applicazione
                esitoOperazione = await StartOperazioneAnnullabile(NavigazioneLoopSoggetti);

            }
            catch (Exception ex)
            {
                // Any exception from the steps above, for instance Count on a null subject list
                // inside Validazione, is turned into the returned outcome.
                return AssegnaEsitoDaEccezione(ex, "CGestoreFatture - OttieniStatoAssociazioneSDI ");
            }
            finally
            {
                // Runs on every path after a successful start, including the early license and
                // validation returns.
                browserHost.GestoreBrowser.ResetOperazioneInCorso();
            }

            return esitoOperazione;
        }


        /// <summary>
        /// Write run: for each subject, makes the SDI code on the portal equal to
        /// pCodiceSDIDaAssociare, and an empty code removes the existing association. Here the loop
        /// is awaited directly instead of through StartOperazioneAnnullabile. The loop itself still
        /// checks the cancellation token between subjects.
        /// </summary>
        public async Task<CEsitoOperazione> AssociaSDI(
            string pUserName, string pPassword, string pCodPin,
            List<CSoggettoFiscale> pCondomini, string pCodiceSDIDaAssociare,
            CancellationToken pCancellationToken, 
            string pUtenteLicenza, string pPasswordLicenza, bool pAttivaGestioneLicenze,
            bool pMostraBrowser = false, IProgress<CProgressoElaborazione> pProgress = null, string pTipologiaUtente = "")
        {
            CEsitoOperazione lEsito = browserHost.GestoreBrowser.StartOperazioneSync("Assegna indirizzo telematico");
            if (!lEsito.IsOk) { return lEsito; }

            try
            {
                if (pMostraBrowser) { browserHost.MostraFinestraBrowser(false, false); }
                InizializzaDatiGenerali(pUtenteLicenza, pPasswordLicenza, pAttivaGestioneLicenze, pMostraBrowser, pCancellationToken, pProgress);

                InizializzaDatiLogin(pUserName, pPassword, pCodPin);

                // CodiceSDIDaAssociare is stored as given; null or empty selects the removal path
                // in ElaborazioneDiUnSingoloCondominioAssociaSDI.
                _parametriLancio = new CParametriLancio()
                {
                    tipologiaUtente = pTipologiaUtente,
                    listaSoggettiFiscali = pCondomini,
                    CodiceSDIDaAssociare = pCodiceSDIDaAssociare,
                    tipoOperazione = TipoOperazioneEnum.AssociaSDI
                };

                // controlla stato licenza
                CEsitoOperazione lEsitoAutorizzazione = browserHost.GestoreBrowser.Autorizzazione();
                if (lEsitoAutorizzazione.esito != EsitoOperazioneEnum.ok) return lEsitoAutorizzazione;
                esitoOperazione.esito = EsitoOperazioneEnum.ok;

                // inizio elaborazione
                browserHost.GestoreBrowser.InizioLavoro();

                // validazione parametri in ingresso
                CEsitoOperazione esitoValidazione = Validazione();
                if (esitoValidazione.esito != EsitoOperazioneEnum.ok) { return AssegnaEsitoErrore(TipoErroreEnum.erroreparametriLogin, $"Errore nei parametri di lancio {esitoValidazione}"); };


                // il cuore dell'applicazione
                esitoOperazione = await NavigazioneLoopSoggetti();
            }
            catch (Exception ex)
            {
                return AssegnaEsitoDaEccezione(ex, "CGestoreFatture - OttieniStatoAssociazioneSDI ");
            }
            finally
            {
                browserHost.GestoreBrowser.ResetOperazioneInCorso();
            }

            return esitoOperazione;
        }


        /// <summary>
        /// Extends the base checks. It fills default credentials when the caller gave none and CAF
        /// use is allowed, then requires a user name and a non-empty subject list. The first
        /// failing check returns at once.
        /// </summary>
        protected override CEsitoOperazione Validazione()
        {
            CEsitoOperazione lEsitoVerifica = base.Validazione();

            // se non è stata abilitata l'autenticazione tramite SPID, 
            // e non sono stati inseriti NOME UTENTE, PASSWORD e COD. PIN
            // e CAF, allora utilizzo quello predefinito
            if (!browserHost.GestoreBrowser.AutenticazioneConSPID &&
                string.IsNullOrEmpty(loginData.UserName) &&
                string.IsNullOrEmpty(loginData.Password) &&
                string.IsNullOrEmpty(loginData.CodicePin) &&
                browserHost.GestoreBrowser.AbilitatoUsoCaf())
            {
                // Evaluated before UserName is overwritten, so the comparison uses the caller's
                // value, not the default.
                browserHost.GestoreBrowser.GestioneCafInterno = loginData.UserName != CUtility.Base64Decode(CDefaultUserData.UserName);
                // Each default field goes through CUtility.Base64Decode before use; CodiceSegreto
                // is set only on this path.
                loginData.UserName = CUtility.Base64Decode(CDefaultUserData.UserName);
                loginData.Password = CUtility.Base64Decode(CDefaultUserData.Password);
                loginData.CodicePin = CUtility.Base64Decode(CDefaultUserData.CodPin);
                loginData.CodiceSegreto = CUtility.Base64Decode(CDefaultUserData.COD_SEG);
            }

            // Also reached when SPID is enabled and no user name was given, so SPID runs still
            // need a user name here.
            if (string.IsNullOrEmpty(loginData.UserName))
            {
                return lEsitoVerifica.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, "Non fornito parametro in ingresso 'Nome Utente'");
            }


            // A null list is not handled here: Count throws, and the caller's catch turns the
            // exception into an error outcome.
            if (_parametriLancio.listaSoggettiFiscali.Count == 0)
            {
                return lEsitoVerifica.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, "Non fornito parametro in ingresso 'Lista Soggetti Fiscali'");
            }

            return lEsitoVerifica;
        }

        /// <summary>
        /// Shared by both runs. It opens the portal home, logs in if needed and opens the
        /// change-of-user page, then calls one per-subject routine for each entry. A login or page
        /// failure stops the run before any subject is processed.
        /// </summary>
        private async Task<CEsitoOperazione> NavigazioneLoopSoggetti()
        {
            Logga($"inizio Navigazione", LogGravitaEnum.dettagliato);
            await InizializzaWebBrowser("https://portale.agenziaentrate.gov.it/PortaleWeb/home");

            CEsitoOperazione lEsito = await _gestoreLogin.EseguiLoginSeNecessario(loginData);
            if (lEsito.esito != EsitoOperazioneEnum.ok)
            {
                // A login failure is filed under erroreparametriLogin, using the login step's own
                // description.
                esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin, lEsito.descrizione);
                SegnalaAnomalia(esitoOperazione.descrizione);
                return esitoOperazione;
            }

            // vado direttamente a pagina cambia utenza
            await browserHost.GestoreBrowser.NavigaEAttendiPagina("https://portale.agenziaentrate.gov.it/PortaleWeb/cambiautenza");
            await _gestoreLogin.VerificaSePaginaCaricata(); // verifica anche domandetrabocchetto, nel caso intervenga
            // The page counts as reached only when an h1 element shows this exact text.
            if (!await browserHost.GestoreBrowser.WaitForVisibilityText("h1", "textContent", "Cambia utenza di lavoro"))
            {
                esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile raggiungere la pagina di Cambio Utenza");
                SegnalaAnomalia(esitoOperazione.descrizione);
                return esitoOperazione;
            }

            _counter = 0;
            if (_parametriLancio.listaSoggettiFiscali != null)
            {

                foreach (CSoggettoFiscale lCondominio in _parametriLancio.listaSoggettiFiscali)
                {
                    // Checked only between subjects: a subject already in progress finishes first.
                    // The next one is then marked as cancelled, and the loop returns without
                    // calling OnLavoroCompletato.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        CEsitoSoggetto esitoInterruzione = esitoOperazione.AggiungiEsitoSoggetto(lCondominio.cf_piva, EsitoOperazioneEnum.errore, TipoErroreEnum.operazioneAnnullata, "procedura interrotta dall'utente", false, "", OperazioneSuFileEnum.Apri);
                        SegnalaAnomalia(esitoInterruzione.descrizione);
                        return esitoOperazione;
                    }

                    _counter++;

                    if (progress != null)
                    {
                        // Integer division rounds down: 3 of 7 gives 300 / 7 = 42, and the last
                        // subject gives 100. The count is non-zero here because Validazione
                        // rejects empty lists.
                        progress.Report(new CProgressoElaborazione()
                        {
                            NumeroElemento = _counter,
                            PercentualeAvanzamento = _counter * 100 / _parametriLancio.listaSoggettiFiscali.Count,
                            TotaleElementi = _parametriLancio.listaSoggettiFiscali.Count,
                            MessaggioPersonalizzato = $"Elaborazione soggetto fiscale {lCondominio.cf_piva} ({_counter} di {_parametriLancio.listaSoggettiFiscali.Count})"
                        });
                    }

                    // The per-subject boolean results are ignored. Each routine records its own
                    // outcome on esitoOperazione, so one failing subject does not stop the loop.
                    if (_parametriLancio.tipoOperazione == TipoOperazioneEnum.OttieniStatoAssociazioneSDI)
                    {
                        await ElaborazioneDiUnSingoloCondominioVerificaStato(lCondominio);
                    }
                    else if (_parametriLancio.tipoOperazione == TipoOperazioneEnum.AssociaSDI)
                    {
                        await ElaborazioneDiUnSingoloCondominioAssociaSDI(lCondominio);
                    }


               }
            }

			// Reached only when every subject was visited without cancellation.
			browserHost.GestoreBrowser.OnLavoroCompletato(null);

			return esitoOperazione;
            
        }


        /// <summary>
        /// Switches to the subject, opens its registration page and reads the current code. Returns
        /// true only when a code was found; a missing code is a warning, not an error.
        /// </summary>
        private async Task<bool> ElaborazioneDiUnSingoloCondominioVerificaStato(CSoggettoFiscale pCondominio)
        {
            // seleziono delega se previsto
            if (!await NavigaAPaginaRegistrazioneSDI(pCondominio))
            {
                // NavigaAPaginaRegistrazioneSDI has already recorded its own detailed error, so a
                // failed subject gets two entries: that one and this generic one.
                CEsitoSoggetto esitoNavigaPaginaRegistrazioneSDI = esitoOperazione.AggiungiEsitoSoggetto(pCondominio.cf_piva, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile raggiungere pagina web indirizzo telematico", false, "", OperazioneSuFileEnum.Apri);
                SegnalaAnomalia(esitoNavigaPaginaRegistrazioneSDI.descrizione);
                return false;
            }

            // An empty result is treated the same whether no code is registered or the page simply
            // lacks the label.
            string lCodiceSDIAssociato = await CercaSDI_Associato();
            if (string.IsNullOrEmpty(lCodiceSDIAssociato))
            {
                AggiungiSottoEsitoWarning(pCondominio.cf_piva, TipoErroreEnum.SoggettoSenzaSDIAssociato, "Nessun canale SDI associato al soggetto fiscale " + pCondominio.cf_piva, false, "");
                return false;
            }

            CEsitoSoggetto lEsito1 = AggiungiSottoEsitoOK(pCondominio.cf_piva, "Soggetto fiscale " + pCondominio.cf_piva + " associato a canale SDI '" + lCodiceSDIAssociato + "'.", true, "");
            // The OK entry is retagged SoggettoConSDIAssociato and carries the found code in
            // datoAggiuntivo, so callers can read the code without parsing the message.
            lEsito1.codiceErrore = TipoErroreEnum.SoggettoConSDIAssociato;
            lEsito1.datoAggiuntivo = lCodiceSDIAssociato;
            return true;
        }

        /// <summary>
        /// Finds the code by searching for label text rather than with a fixed selector. Returns an
        /// empty string when no matching paragraph with a bold child exists.
        /// </summary>
        private async Task<string> CercaSDI_Associato()
        {
            // Only the first paragraph that has both the label and a <b> child counts. A paragraph
            // with the label but no <b> is skipped, and the search goes on. The final expression,
            // sdiCatturato, is the script's result value.
            string script = @"
				// Seleziona tutti gli elementi <p> nella pagina
                var paragrafi = document.getElementsByTagName('p');
                var sdiCatturato = '';

                // Itera attraverso gli elementi <p>
                for (var i = 0; i < paragrafi.length; i++) {
                    // Controlla se il testo del paragrafo corrente contiene la stringa desiderata
                    if (paragrafi[i].textContent.includes(""L'ultimo indirizzo inserito è:"")) {
                        // Se trovi il paragrafo corretto, cerca l'elemento <b> all'interno di esso
                        var elementoB = paragrafi[i].querySelector('b');
                        // Controlla se è stato trovato l'elemento <b>
                        if (elementoB) {
                            // Ottieni il testo contenuto nell'elemento <b>
                            sdiCatturato = elementoB.textContent;
                            // Puoi interrompere il ciclo for se hai trovato la corrispondenza desiderata
                            break;
                        }
                    }
                }
                // Restituisci il risultato 
                sdiCatturato;
			";

            // The script result arrives as JSON text, so a code comes back as a quoted string, and
            // Deserialize<string> unwraps it. Nothing is trimmed, so spaces inside the <b> text
            // are kept.
            return System.Text.Json.JsonSerializer.Deserialize<string>(await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(script));
        }

        /// <summary>
        /// Each failure records an error for the subject and returns false. Exceptions are caught
        /// here, so a page error for one subject does not reach the loop.
        /// </summary>
        private async Task<bool> NavigaAPaginaRegistrazioneSDI(CSoggettoFiscale pCondominio)
        {
            try
            {
                Logga($"Inizio elaborazione per il soggetto fiscale {pCondominio.cf_piva}", LogGravitaEnum.per_utente);     
                // seleziono il condominio
                if (!await _gestoreFatture.SelezionaTipoUtenza(pCondominio.cf_piva))
                {
                    esitoOperazione.AggiungiEsitoSoggetto(pCondominio.cf_piva, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Cambio utenza non riuscito. Verificare che il soggetto fiscale '" + pCondominio.cf_piva + "' sia associato correttamente all'account fisconline.", false, "", OperazioneSuFileEnum.Apri);
                    return false;
                }

                // The switch counts only once the user info box shows the subject's tax code.
                if (!await browserHost.GestoreBrowser.WaitForVisibilityText("#user-info-data-container", "textContent", pCondominio.cf_piva))
                {
                    CEsitoSoggetto errore1 = esitoOperazione.AggiungiEsitoSoggetto(pCondominio.cf_piva, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Cambio utenza non riuscito. Verificare funzionamento rete e connettività sito AdE.", false, "", OperazioneSuFileEnum.Apri);
                    SegnalaAnomalia(errore1.descrizione);
                    return false;
                }

                // From the invoicing access page, the registration form is opened by clicking its
                // link rather than by navigating to it directly.
                await browserHost.GestoreBrowser.NavigaEAttendiPagina("https://portale.agenziaentrate.gov.it/PortaleWeb/servizi/accessoFatturazione");

                if (!await browserHost.GestoreBrowser.WaitForVisibility("a[href='/FattureWeb/regIndTelematico']"))
                {
                    AggiungiSottoEsitoErrore(pCondominio.cf_piva, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile raggiungere la pagina di Registrazione Indirizzo Telematico", false, "");
                    return false;
                }

                // The link is checked, then checked again after a 300 ms pause, before it is
                // clicked; both checks must pass.
                await Task.Delay(300);

                if (!await browserHost.GestoreBrowser.WaitForVisibility("a[href='/FattureWeb/regIndTelematico']"))
                {
                    AggiungiSottoEsitoErrore(pCondominio.cf_piva, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile raggiungere la pagina di Registrazione Indirizzo Telematico", false, "");
                    return false;
                }

                // clicko link registrazione indirizzo telematico
                await browserHost.GestoreBrowser.querySelectorAllClick("a[href='/FattureWeb/regIndTelematico']");                

                // Both waits run before the check, so a missing select still waits for the address
                // field too. The form counts as ready only when both are visible.
                bool okComboTipoIndirizzo = await browserHost.GestoreBrowser.WaitForVisibility("#tipoIndirizzo");
                bool okIndirizzo = await browserHost.GestoreBrowser.WaitForVisibility("#indirizzo");
                if (!okComboTipoIndirizzo || !okIndirizzo)
                {
                    AggiungiSottoEsitoErrore(pCondominio.cf_piva, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile raggiungere la pagina di Registrazione Indirizzo Telematico", false, "");
                    return false;
                }

                return true;

            }
            catch (Exception ex)
            {
                AggiungiSottoEsitoErrore(pCondominio.cf_piva, TipoErroreEnum.erroreNavigazioneSitoAdE, $"Impossibile raggiungere la pagina di Registrazione Indirizzo Telematico {ex}", false, "");
                return false;
            }
        }

        /// <summary>
        /// Succeeds if at least one element matches the Elimina button selector. Every match is
        /// clicked, and an OK entry is added right after the click without reading any page
        /// response.
        /// </summary>
        private async Task<bool> EliminaAssociazioneSDI(CSoggettoFiscale pCondominio)
        {
            string btnEliminaElem = "button[title=\"Elimina\"]";

            if (!await browserHost.GestoreBrowser.querySelectorAll(btnEliminaElem))
            {
                // Tagged SoggettoConSDIAssociato because a code was found but its delete button
                // was not.
                AggiungiSottoEsitoErrore(pCondominio.cf_piva, TipoErroreEnum.SoggettoConSDIAssociato, "Impossibile eliminare il canale SDI associato al soggetto fiscale " + pCondominio.cf_piva, false, "");
                return false;
            }
            await browserHost.GestoreBrowser.querySelectorAllClick(btnEliminaElem);
            AggiungiSottoEsitoOK(pCondominio.cf_piva, "Eliminata associazione canale SDI per il soggetto fiscale " + pCondominio.cf_piva, false, "");

            return true;
        }

        /// <summary>
        /// Fills and submits the registration form with CodiceSDIDaAssociare, then decides success
        /// from what the page shows: a notification title with the success text, an alert message,
        /// or neither.
        /// </summary>
        private async Task<bool> AssociaSDI(CSoggettoFiscale pCondominio)
        {

            // Sets the select through the HTMLSelectElement prototype setter and fires a bubbling
            // change event, so the page's own listeners see 'CODICE' as a chosen value. Assigning
            // the value alone would raise no event.
            string scriptSelectChange = @"
                var element = document.getElementById('tipoIndirizzo');
                var trigger = Object.getOwnPropertyDescriptor(window.HTMLSelectElement.prototype,'value').set;
                trigger.call(element, 'CODICE');
                var event = new Event('change', { bubbles: true });
                element.dispatchEvent(event);
            ";
            await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(scriptSelectChange);

            // popolo campo indirizzo
            await ValorizzaInputAngular("#indirizzo", _parametriLancio.CodiceSDIDaAssociare);

            // devo premere il tasto conferma submit
            await browserHost.GestoreBrowser.querySelectorAllClick("button[type='submit']");

            // Waits until either the alert text or the notification title is visible; if neither
            // appears, the attempt fails.
            if (!(await browserHost.GestoreBrowser.WaitForVisibilityAlternativeValues("p.alert-content", "h3.notification-title"))) 
            {
                AggiungiSottoEsitoErrore(pCondominio.cf_piva, TipoErroreEnum.erroreNavigazioneSitoAdE, "Errore nella fase di associazione canale SDI", false, "");
                return false;

            }


            bool okEsitoErrore = await browserHost.GestoreBrowser.querySelectorAll("p.alert-content");
            bool okEsitoConferma = await browserHost.GestoreBrowser.querySelectorAll("h3.notification-title");            

            if (okEsitoConferma)   // se esiste il titolo della sezione notifiche, allora devo verificare anche il testo del testo notifica
            {
                // Reads the text inside '.alert-content p'. Success depends only on that text
                // containing 'Operazione avvenuta con successo'; an empty read fails with an empty
                // reason.
                string scriptVerificaAssociazioneOK = @"
                (function() {
                    var element = document.querySelector('.alert-content p');
                    return element ? element.innerText : '';
                })();";

                string resultVerificaAssociazioneOK = System.Text.Json.JsonSerializer.Deserialize<string>(await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(scriptVerificaAssociazioneOK));
                if (resultVerificaAssociazioneOK.Contains("Operazione avvenuta con successo"))
                {
                    return true;
                }
                AggiungiSottoEsitoErrore(pCondominio.cf_piva, TipoErroreEnum.erroreNavigazioneSitoAdE, "Errore nella fase di associazione canale SDI: " + resultVerificaAssociazioneOK, false, "");
                return false;
            }

            // Reached only when there is no notification title; the alert text becomes the error
            // reason.
            if (okEsitoErrore)
            {
                string mex = await browserHost.GestoreBrowser.getTextContent("p.alert-content");
                AggiungiSottoEsitoErrore(pCondominio.cf_piva, TipoErroreEnum.erroreNavigazioneSitoAdE, "Errore nella fase di associazione canale SDI: " + mex, false, "");
                return false;
            }
            // If the wait succeeded but neither element is found by the later queries, the submit
            // counts as successful.
            return true;
        }

        /// <summary>
        /// With current code C and requested code R: R empty and C empty gives an OK entry; R empty
        /// and C set deletes. R set and C empty associates; R equal to C gives an OK entry;
        /// otherwise it deletes, then associates. Returns false on any failed step.
        /// </summary>
        private async Task<bool> ElaborazioneDiUnSingoloCondominioAssociaSDI(CSoggettoFiscale pCondominio)
        {
            // seleziono delega se previsto
            if (!await NavigaAPaginaRegistrazioneSDI(pCondominio))
            {
                CEsitoSoggetto esitoNavigaPaginaRegistrazioneSDI = esitoOperazione.AggiungiEsitoSoggetto(pCondominio.cf_piva, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile raggiungere pagina web indirizzo telematico", false, "", OperazioneSuFileEnum.Apri);
                SegnalaAnomalia(esitoNavigaPaginaRegistrazioneSDI.descrizione);
                return false;
            }

            string lCodiceSDIAssociato = await CercaSDI_Associato();

            if (string.IsNullOrEmpty(_parametriLancio.CodiceSDIDaAssociare))  
            {
                // il parametro in ingresso non prevede alcun dato => vuole eliminare l'associazione esistente
                if (string.IsNullOrEmpty(lCodiceSDIAssociato))
                {
                    // il soggetto non ha alcun canale SDI associato 
                    CEsitoSoggetto esito1 = AggiungiSottoEsitoOK(pCondominio.cf_piva, "Soggetto fiscale " + pCondominio.cf_piva + " non ha alcun canale SDI associato.", true, "");
                    // Retagged SoggettoSenzaSDIAssociato, so the OK entry still shows that no code
                    // exists.
                    esito1.codiceErrore = TipoErroreEnum.SoggettoSenzaSDIAssociato;
                    return true;
                }
                else
                {
                    // il soggetto ha un canale SDI associato - Devo eliminare l'associazione
                    return await EliminaAssociazioneSDI(pCondominio);
                }
            }

            // il parametro in ingresso prevede un canale SDI da associare
            if (string.IsNullOrEmpty(lCodiceSDIAssociato))
            {
                // il soggetto non ha alcun canale SDI associato => posso procedere con l'asssociazione
                bool result = await AssociaSDI(pCondominio);
                // This OK sub-outcome is added only when AssociaSDI succeeded.
                if (result)
                {
                    CEsitoSoggetto esito1 = AggiungiSottoEsitoOK(pCondominio.cf_piva, "Soggetto fiscale " + pCondominio.cf_piva + " associato a canale SDI '" + _parametriLancio.CodiceSDIDaAssociare + "'.", true, "");
                }
                return result;
            }

            // Ordinal comparison: 'ABC1234' and 'abc1234' count as different, which leads to
            // deletion and a new association.
            if (lCodiceSDIAssociato == _parametriLancio.CodiceSDIDaAssociare)
            {
                // il soggetto ha già il codice sdi associato => non devo fare nulla
                CEsitoSoggetto esito1 = AggiungiSottoEsitoOK(pCondominio.cf_piva, "Soggetto fiscale " + pCondominio.cf_piva + " già associato a canale SDI '" + _parametriLancio.CodiceSDIDaAssociare + "'.", true, "");
                esito1.codiceErrore = TipoErroreEnum.SoggettoConSDIAssociato;
                return true;
            }

            // il soggetto ha un codice SDI associato diverso dal codice SDI che vuole assegnare => devo eliminare la vecchia associazione ed asssociare una nuova
            if (await EliminaAssociazioneSDI(pCondominio))
            {
                bool result = await AssociaSDI(pCondominio);
                if (result)
                {
                    CEsitoSoggetto esito1 = AggiungiSottoEsitoOK(pCondominio.cf_piva, "Soggetto fiscale " + pCondominio.cf_piva + " associato a canale SDI '" + _parametriLancio.CodiceSDIDaAssociare + "'.", true, "");
                }
                return result;
            }

            return false;
        }

        /// <summary>
        /// Per-run inputs. tipoOperazione picks the loop branch, and CodiceSDIDaAssociare is read
        /// only on the write path.
        /// </summary>
        class CParametriLancio
        {
            public string tipologiaUtente { get; set; }

            public List<CSoggettoFiscale> listaSoggettiFiscali { get; set; }
            public bool accessoCommercialista { get; set; }

            public string CodiceSDIDaAssociare { get; set; }

            public TipoOperazioneEnum tipoOperazione { get; set; }

            public CParametriLancio()
            {
            }
        }

    }
}
