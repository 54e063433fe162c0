using CodicePerDLL;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace SolteDex.Classi
{
    //Contiene il codice che gestisce la fase di login con il portale AdE
    public class CGestoreLogin : CGestoreBase
    {
        /// <summary>
        /// Read only at the end of a successful credential-form login, where true makes that login
        /// also read the password expiry date. It is an instance field set by
        /// VerificaAutenticazione, so its value carries over to later logins on the same instance.
        /// </summary>
        private bool _determinaScadenzaPwd = false;

        /// <summary>
        /// The login branch runs only when this form becomes visible within 10 seconds. Otherwise
        /// EseguiLoginSeNecessario returns its default error result without touching the page.
        /// </summary>
        private string formSelector = "form[action='https://cns.agenziaentrate.gov.it/pi'][method='post']";
        /// <summary>
        /// These three ids are passed bare to ValorizzaInputReactAntiBot, while the existence check
        /// on the username box adds the leading "#" itself.
        /// </summary>
        private string loginTextBoxId = "username-fo-ent";
        private string passwordTextBoxId = "password-fo-ent-1";
        private string pinTextBoxId = "pin-fo-ent";
        /// <summary>
        /// The first paragraph of this container holds the logged-in user's text. It first shows
        /// "()" and later "SURNAME NAME (CF)", which is the format AspettaPresenzaUtente and the
        /// interactive branch poll for.
        /// </summary>
        private string utenteLoggatoContainerSelector = "#user-info-data-container";
        /// <summary>
        /// If this tab does not appear, the page is not the expected credential login page and the
        /// login aborts with a navigation error.
        /// </summary>
        private string tabCredenzialiSelector = "a[href='#tab-4'].nav-link";
        /// <summary>
        /// These two selectors are the alternatives waited on after submitting the form: the
        /// user-info element means success and the error message means rejection.
        /// </summary>
        private string utenteLoggatoSelector = "#user-info";
        private string errorSelector = "#error-msg";
        /// <summary>
        /// This exact sentence is searched in the raw HTML right after submit, so an expired
        /// password is caught before waiting for either outcome element.
        /// </summary>
        private string errorPwdScaduta = "La password del tuo account è scaduta. Effettua l'operazione di cambio password.";

        /// <summary>
        /// The constructor only passes the host to the base class; all browser access goes through
        /// browserHost.GestoreBrowser.
        /// </summary>
        public CGestoreLogin(IBrowserHost pBrowserHost) : base(pBrowserHost)
        {
        }

        /// <summary>
        /// esegue la procedura di login al sito dell'Agenzia delle Entrate, se necessario, usando le credenziali passate come parametro
        /// </summary>
        public async Task<CEsitoOperazione> EseguiLoginSeNecessario(CLoginData pDatiLogin, bool pNonFareLoginSeGiaLoggato = true)
        {
            // The method starts from a generic error result. That result is returned unchanged
            // when the credential form never appears or when interactive authentication fails.
            CEsitoOperazione risultato = new CEsitoOperazione(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, "Errore durante la fase di Login");
            try
            {
                Logga("Inizio procedura di login", LogGravitaEnum.dettagliato);
                Logga("Il browser è attualmente su url: " + browserHost.GestoreBrowser.getBrowser().Source, LogGravitaEnum.dettagliato);

                // Navigation is skipped only when the current address is exactly the home URL as a
                // string. A trailing slash or a query string still causes a fresh navigation.
                if (browserHost.GestoreBrowser.getBrowser().Source ==null || 
                    browserHost.GestoreBrowser.getBrowser().Source.ToString()!= "https://portale.agenziaentrate.gov.it/PortaleWeb/home")
                {
                    await browserHost.GestoreBrowser.NavigaEAttendiPagina("https://portale.agenziaentrate.gov.it/PortaleWeb/home");
                }

                //aspetta se pagina è caricata, asp.net impiega tempo a caricare...
                bool oK = await VerificaSePaginaCaricata();
                // The result of VerificaSePaginaCaricata is only logged. A false value caused by
                // the 30-second timeout does not stop the login.
                Logga("Pagina Login Caricata: " + oK, LogGravitaEnum.dettagliato);

                // A fixed one-second pause follows the render check before any selector is
                // queried.
                await Task.Delay(1000);

                // Only the username is logged in clear, and only on the machine whose key matches
                // the constant inside the helper.
                LoggaCredenzialiSoloPCDebug(pDatiLogin.UserName, pDatiLogin.Password, pDatiLogin.CodicePin);

                // Passing false skips session reuse entirely. VerificaAutenticazione and
                // CambioPassword do this after an explicit logout, so the form is always filled
                // again.
                if (pNonFareLoginSeGiaLoggato)
                {
                    // The user-info container exists only when a session is open, so its presence
                    // is the test for an existing login.
                    if(await browserHost.GestoreBrowser.querySelectorAll(utenteLoggatoContainerSelector))
                    {
                        // This wait lets the name replace the "()" placeholder before the name
                        // comparison. Its boolean result is ignored, and a timeout just leads into
                        // the comparison.
                        await AspettaPresenzaUtente();

                        // The match is a substring search for the requested username inside the
                        // displayed user text.
                        if (await VerificaSeUtenteGiaConnesso(pDatiLogin.UserName))
                        {
                            Logga("utente già loggato, non c'è bisogno di login", LogGravitaEnum.dettagliato);
                            return new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");
                        }
                        else
                        {
                            Logga("utente già loggato,  ma non è l'utente corrente, faccio logout", LogGravitaEnum.dettagliato);
                            // Logout clears cookies and LastLoggedUserName before the retry. The
                            // recursive call uses the default true flag, so it runs the whole
                            // procedure again from navigation onward.
                            await EseguiLogout();

                            Logga("utente già loggato,  ma non è l'utente corrente, ri-faccio login", LogGravitaEnum.dettagliato);
                            return await EseguiLoginSeNecessario(pDatiLogin);
                        }
                    }
                }
                
                Logga("utente non loggato,  c'è bisogno di login", LogGravitaEnum.dettagliato);

                //se c'è la form delle credenziali, se c'è viene compilata
                bool presenteForm = await browserHost.GestoreBrowser.WaitForVisibility(formSelector, 10);

                //Gestione SPID, CNS e utente (user interaction)
                if (presenteForm)
                {
                    // A missing username textbox inside the form means the page offers only SPID
                    // or card-based access, so credentials cannot be typed automatically.
                    bool esisteTextBoxCredenziali = await browserHost.GestoreBrowser.querySelectorAll("#" + loginTextBoxId); 
                    // Either condition hands control to the user: the textbox is missing, or the
                    // browser manager is configured for SPID authentication.
                    if (!esisteTextBoxCredenziali || browserHost.GestoreBrowser.AutenticazioneConSPID)
                    {
                        // The window is maximised and shown so the user can complete
                        // authentication by hand.
                        this.browserHost.MassimizzaFinestra();
                        browserHost.MostraFinestraBrowser(false);

                        //interazione dall'utente aspetta massimo 5 minuti quindi....
                        bool risultatoAutoLogin = await browserHost.GestoreBrowser.WaitForVisibilityConCheckChiusuraBrowser(utenteLoggatoContainerSelector, 300);
                        // The wait lasts up to 300 seconds, long enough for manual authentication,
                        // and also ends early if the browser window is closed.
                        if (risultatoAutoLogin)
                        {
                            Logga("ok Login utente tramite sPID, carta servizi, credenziali inserite manualmente...", LogGravitaEnum.dettagliato);

                            // A second wait and a short delay let the container settle after it
                            // first appears.
                            await browserHost.GestoreBrowser.WaitForVisibility(utenteLoggatoContainerSelector, 30);
                            await Task.Delay(600);

                            //Al'inizio è vuoto poi prende il valore corretto
                            string sNomeUtenteLoggato = "()";
                            // The loop repeats while the text still contains "()". It has no
                            // timeout or delay of its own and ends only when the text changes or a
                            // script call throws, which the outer catch handles.
                            while (sNomeUtenteLoggato.Contains("()"))
                            {
                                string sJsNomeUtenteConnesso = @"document.querySelectorAll('" + this.utenteLoggatoContainerSelector + @" p')[0].textContent;";
                                sNomeUtenteLoggato = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(sJsNomeUtenteConnesso);
                                // ExecuteScriptAsync returns JSON, so the string arrives quoted
                                // and escaped. Deserializing turns "\"SURNAME NAME (CF)\"" into
                                // SURNAME NAME (CF).
                                sNomeUtenteLoggato = (JsonSerializer.Deserialize<string>(sNomeUtenteLoggato));
                            }

                            // The caller's CLoginData is changed in place. After an interactive
                            // login, UserName holds the displayed name and code instead of the
                            // value that was passed in.
                            pDatiLogin.UserName = sNomeUtenteLoggato.Trim();

                            Logga("UserName = " + pDatiLogin.UserName, LogGravitaEnum.dettagliato);

                            // The window shown for user interaction is hidden again unless the
                            // options ask for the browser to stay visible.
                            if (!browserHost.GestoreBrowser.Opzioni.MostraBrowser)
                            {
                                browserHost.Hide();
                            }
                            risultato = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito , "");

                        } else
                        {
                            // The result keeps the default error value set at the start, so the
                            // caller gets the generic login error.
                            SegnalaAnomalia("Login fallito, o errore generico durante la fase di login");
                        }
                    } 
                    else
                    {
                        Logga("cerco form con credenziali", LogGravitaEnum.dettagliato);

                        //attende che esista tab corretto, se non esiste è una pagina html errata
                        bool presenteTab = await browserHost.GestoreBrowser.WaitForVisibility(tabCredenzialiSelector);
                        // If the credentials tab is missing, the page is treated as wrong HTML and
                        // the method returns at once with both a user message and a technical log
                        // message.
                        if (!presenteTab)
                        {
                            return AssegnaEsitoErroreConLogTecnico(TipoErroreEnum.erroreNavigazioneSitoAdE, "Non trovata form con credenziali nella pagina html","Non trovata form 'credenziali'");
                        }

                        //clicca sul tab delle credenziali
                        String sClickTabCredenziali = "document.querySelectorAll(\"" + this.tabCredenzialiSelector + "\")[0].click();";
                        // The tab is clicked through script so that the credential inputs behind
                        // it become the active panel before they are filled.
                        await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync( sClickTabCredenziali);


                        //riempie la form delle credenziali
                        Logga("riempio form con credenziali con user,password,pin", LogGravitaEnum.dettagliato);

                        // The fields are filled in order (username, password, PIN) through the
                        // shared helper instead of a plain value assignment, which the input
                        // framework might not register.
                        await ValorizzaInputReactAntiBot(loginTextBoxId, pDatiLogin.UserName);
                        await ValorizzaInputReactAntiBot(passwordTextBoxId, pDatiLogin.Password);
                        await ValorizzaInputReactAntiBot(pinTextBoxId, pDatiLogin.CodicePin);

                        LoggaCredenzialiSoloPCDebug(pDatiLogin.UserName, pDatiLogin.Password, pDatiLogin.CodicePin);

                        //prosegui con il login....
                        Logga("submit form con credenziali", LogGravitaEnum.dettagliato);
                        // Submit clicks the first large primary submit button on the page. The
                        // checks below read the page that results.
                        await SubmitDiFormAccediConCredenziali();


                        // A 403 page is checked first because it means a session error, not a
                        // credential problem.
                        bool esisteErrore403 = await browserHost.GestoreBrowser.CercaTestoInHtml("403 Forbidden");
                        if (esisteErrore403)
                        {
                            return AssegnaEsitoErroreConLogTecnico(TipoErroreEnum.erroreNavigazioneSitoAdE, "Errore durante la fase di login - Errore sessione (403 Forbidden).");
                        }

                        // The expired-password sentence is checked before the outcome wait because
                        // that page may show neither the success element nor the error element.
                        bool esistePwdScaduta = await browserHost.GestoreBrowser.CercaTestoInHtml(errorPwdScaduta);
                        if (esistePwdScaduta)
                        {
                            return AssegnaEsitoErroreConLogTecnico(TipoErroreEnum.erroreNavigazioneSitoAdE, "Errore durante la fase di login - Password scaduta.");

                        }


                        // This waits until either the success element or the error element is
                        // visible. False means neither appeared, so the outcome is unknown.
                        bool esitoWaitLoginSuccessOrError = await browserHost.GestoreBrowser.WaitForVisibilityAlternativeValues(utenteLoggatoSelector, errorSelector);
                        if(!esitoWaitLoginSuccessOrError)
                        {
                            return AssegnaEsitoErroreConLogTecnico(TipoErroreEnum.erroreNavigazioneSitoAdE, "Errore durante la fase di login - Impossibile ottenere l'esito del login.");

                        }
                        //esiste errore?
                        if (await browserHost.GestoreBrowser.querySelectorAll(errorSelector))
                        {
                            // In debug mode the browser window is shown so the error can be seen.
                            if(CIstanzaScraping.modalitaDebug)
                            {
                                this.browserHost.MostraFinestraBrowser(false);
                            }
                            // The error text is matched by substring in a fixed order.
                            // "Credenziali errate" comes first, then the about-to-expire warning,
                            // then any text containing "scaduta". Every case returns
                            // credenzialiErrate, and any other text is passed through inside the
                            // message.
                            string descErrore = await browserHost.GestoreBrowser.getTextContent(this.errorSelector);
                            Logga("Errore durante la fase di login: '" + descErrore + "'", LogGravitaEnum.per_utente);

                            if (descErrore.Contains("Credenziali errate"))
                            {
                                return AssegnaEsitoErroreConLogTecnico(TipoErroreEnum.credenzialiErrate, "Credenziali Errate.");
                            }
                            else if (descErrore.Contains("la tua password sta per scadere"))
                            {
                                return AssegnaEsitoErroreConLogTecnico(TipoErroreEnum.credenzialiErrate, "La password sta per scadere. Effettuare la procedura di cambio password.");
                            }
                            else if (descErrore.Contains("scaduta"))
                            {
                                return AssegnaEsitoErroreConLogTecnico(TipoErroreEnum.credenzialiErrate, "La password è scaduta. Effettuare la procedura di cambio password.");
                            }
                            else
                            {
                                return AssegnaEsitoErroreConLogTecnico(TipoErroreEnum.credenzialiErrate, "Errore durante la fase di login '" + descErrore + "'");
                            }
                            
                        }
                        
                        // The error branch did not fire, so the success element is awaited
                        // explicitly. This confirms the outcome wait ended on success rather than
                        // on a transient error element.
                        bool okUtenteIsConnected = await browserHost.GestoreBrowser.WaitForVisibility(utenteLoggatoSelector);
                        if (!okUtenteIsConnected)
                        {
                            return AssegnaEsitoErroreConLogTecnico(TipoErroreEnum.erroreNavigazioneSitoAdE, "Errore durante la fase di login - Impossibile ottenere l'elemento contenente le informazioni dell'utente loggato (" + utenteLoggatoSelector + ").");
                        }

                        // The browser manager records who is logged in. EseguiLogout resets this
                        // value to an empty string.
                        browserHost.GestoreBrowser.LastLoggedUserName = pDatiLogin.UserName;

                        risultato = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");
                        // Reading the expiry is optional. If it fails, the login still succeeds,
                        // just without datoAggiuntivo set.
                        if(_determinaScadenzaPwd)
                        {
                            CEsitoOperazione<DateTime> esitoScadenzaPwd = await this.DeterminaScadenzaPassword();
                            if(esitoScadenzaPwd.IsOk )
                            {
                                // The expiry DateTime travels back to the caller in datoAggiuntivo
                                // of the successful result.
                                risultato.datoAggiuntivo = esitoScadenzaPwd.datoAggiuntivo;     
                            }
                        }
                    }
                }

                // Both the interactive path and the path where no form appeared return from here,
                // with ok or with the default error.
                return risultato;
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation thrown by the polling loops through ThrowIfCancellationRequested
                // ends here and becomes a warning result, not an error. This catch must stay
                // before the general one.
                SegnalaAnomalia("Operazione annullata dall'utente.");
                return new CEsitoOperazione(EsitoOperazioneEnum.avviso, "Operazione annullata dall'utente.");
            }
            catch (Exception ex)
            {
                // The whole exception, including its stack trace, is placed in the description
                // shown to the caller.
                var descErrore = $"Errore imprevisto durante la fase di login - {ex}";
                SegnalaAnomalia(descErrore);
                return new CEsitoOperazione(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, descErrore);
            }
        }

        public async Task<bool> EseguiLogout()
        {
            StackTrace stackTrace = new StackTrace();
            // Frame 1 of the current stack is read only to name the caller in the log line below.
            var metodoChiamante = stackTrace.GetFrame(1).GetMethod().Name;

            Logga("Effettua il logout. Chiamante: " + metodoChiamante, LogGravitaEnum.dettagliato);
            
            // Navigating to the logout URL ends the server session. The waiting navigation makes
            // sure it completes before the state is cleared.
            await browserHost.GestoreBrowser.NavigaEAttendiPagina("https://iampe.agenziaentrate.gov.it/sam/UI/Logout?realm=/agenziaentrate");

            browserHost.GestoreBrowser.LastLoggedUserName = "";

            // Deleting every WebView2 cookie makes the next portal navigation start with no
            // session. The method then always returns true.
            browserHost.GestoreBrowser.getBrowser().CoreWebView2.CookieManager.DeleteAllCookies();
            return true;

        }

        /// <summary>
        /// The check searches the trimmed username inside the first paragraph's HTML with indexOf,
        /// and the script returns that index as a JSON number string. For "SURNAME NAME (CF)" and
        /// pUtente "CF", the index is 14, "14" is not "-1", and the result is true. Any occurrence
        /// counts, including a partial one.
        /// </summary>
        public async Task<bool> VerificaSeUtenteGiaConnesso(string pUtente)
        {
            DateTime tempo_start = DateTime.Now;
            string risultato = "-1";

            //tramite javascript valorizzo variabile risultato
            risultato = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync( @"document.querySelectorAll('" + this.utenteLoggatoContainerSelector + @" p')[0].innerHTML.indexOf('" + pUtente.Trim() + @"')");
            Logga("VerificaSeUtenteGiaConnesso risultato =" + risultato, LogGravitaEnum.dettagliato);
            
            // A "null" script result is treated as not connected, just like -1.
            if (risultato == "null")
            {
                return false;
            } 
            return (risultato != "-1");
            
        }

        
        /// <summary>
        /// Attende che nel contenitore dell'utente loggato compaia il nome dell'utente. 
        /// </summary>
        /// <param name="pTimeoutSeconds">tempo massimo di attesa</param>
        /// <returns></returns>
        public async Task<bool> AspettaPresenzaUtente(int pTimeoutSeconds = 30)
        {
            // This polls with no pause between rounds: it reads the positions of "(" and ")" in
            // the first paragraph, then checks the timeout. Cancellation throws
            // OperationCanceledException, so the return after the throw is never reached.
            DateTime tempoStart = DateTime.Now;
            bool risultato = false;

            while (!risultato)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    return false;
                }

                String openPar = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(@"document.querySelectorAll('" + utenteLoggatoContainerSelector + @" p')[0].innerHTML.indexOf('(')");
                String closePar = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(@"document.querySelectorAll('" + utenteLoggatoContainerSelector + @" p')[0].innerHTML.indexOf(')')");
                
                // If either value does not parse, for example when the script returns "null"
                // because the paragraph is missing, risultato stays false and polling continues.
                var okOpen = int.TryParse(openPar, out var intOpen);
                var okClose = int.TryParse(closePar, out var intClose);

                if (okOpen && okClose)
                {
                    // A ")" right after "(" means the empty "()" placeholder. For "()", open is 0
                    // and close is 1, so the user is not ready yet. For "NAME (CF)", open is 5 and
                    // close is 8, so the user is present. Text with no parentheses gives -1 and
                    // -1, and since -1 is not 0 it also counts as present.
                    if (intClose == (intOpen + 1))
                    {
                        risultato = false; //(())
                    }
                    else
                    {
                        risultato = true; //COGNOME NOME (CF)
                    }
                }


                // Controlla se è stato superato il timeout
                if ((DateTime.Now - tempoStart).TotalSeconds > pTimeoutSeconds)
                {
                    // The timeout is checked after every poll, so the method can overrun
                    // pTimeoutSeconds by one script round trip.
                    SegnalaAnomalia("Timeout raggiunto durante l'attesa in AspettaPresenzaUtente");
                    return false;
                }

            }

            // In practice this is reached only with true, because the loop exits only when
            // risultato becomes true.
            return risultato;
        }

        /// <summary>
        /// legge il dato relativo alla scadenza della password
        /// </summary>
        /// <returns></returns>
        public async Task<CEsitoOperazione<DateTime>> DeterminaScadenzaPassword()
        {
            CEsitoOperazione<DateTime> esitoFunzione = new CEsitoOperazione<DateTime>();
            try
            {
                // One second is allowed for the home page to settle before the change-password
                // link is searched for, with a 2-second wait.
                await Task.Delay(1000);
                if (!await browserHost.GestoreBrowser.WaitForVisibility("a[href='/PortaleWeb/profilo/credenziali-certificati/cambioPassword']", 2))
                {
                    return CEsitoOperazione<DateTime>.CreaEsitoErrore("Impossibile determinare scadenza password", TipoErroreEnum.nonDefinito);
                }
                
                // The script returns the visible text of the first paragraph that contains the
                // change-password link, or an empty string when there is none.
                String sJsScadenzaPassword = @"
                      var fnGetScadenzaPwd = function() {
                          var result = """";
                          var pwdParagraphs =document.querySelectorAll('p:has(a[href=""/PortaleWeb/profilo/credenziali-certificati/cambioPassword""])');
                          if (pwdParagraphs.length === 0){
                            return result;
                          }
                          result = pwdParagraphs[0].innerText;
                          return result;
                      }

                      fnGetScadenzaPwd();
                ";

                string risultatoJsScadenzaPassword = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(sJsScadenzaPassword);
                // A null or "null" result becomes an empty string so the cleanup and regex below
                // always get a string.
                if(risultatoJsScadenzaPassword == null || risultatoJsScadenzaPassword == "null")
                {
                    risultatoJsScadenzaPassword = "";
                }

                //undefine, \n, \t, ecc....
                risultatoJsScadenzaPassword = risultatoJsScadenzaPassword.Replace("\\n","").Replace("\\t", "").Trim();

                // Only a message of the form "tra N giorni" gives a date. For example, "...scade
                // tra 15 giorni..." yields 15, and the expiry is now plus 15 days, keeping the
                // current time of day.
                Regex regex_DeterminaScadenzaPassword = new Regex(@"tra (\d+) giorni");
                Match matchScadenzaPassword = regex_DeterminaScadenzaPassword.Match(risultatoJsScadenzaPassword);
                if (matchScadenzaPassword.Success)
                {
                    int numeroGiorni = -1;
                    // TryParse fails only when the digit run is too long for an int, and that case
                    // is reported as an error like a missing match.
                    if (int.TryParse(matchScadenzaPassword.Groups[1].Value, out numeroGiorni))
                    {
                        esitoFunzione = CEsitoOperazione<DateTime>.CreaEsitoOK(DateTime.Now.AddDays(numeroGiorni));
                    }
                    else
                    {
                        esitoFunzione = CEsitoOperazione<DateTime>.CreaEsitoErrore("Impossibile determinare scadenza password", TipoErroreEnum.nonDefinito);
                    }
                }
                else
                {
                    esitoFunzione = CEsitoOperazione<DateTime>.CreaEsitoErrore("Impossibile determinare scadenza password", TipoErroreEnum.nonDefinito);
                }
            }
            catch (Exception ex)
            {
                // Every exception becomes an erroreImprevisto result, so the caller in the login
                // flow just skips setting datoAggiuntivo.
                esitoFunzione = CEsitoOperazione<DateTime>.CreaEsitoErrore($"Errore imprevisto durante la determinazione della scadenza della password: {ex}", TipoErroreEnum.erroreImprevisto);
            }

            return esitoFunzione;
        }

        private void LoggaCredenzialiSoloPCDebug(string pUserName, string pPassword, string pPin)
        {
            try
            {

                //log le credenziali solo nel pc di sviluppo
                string chiaveUnivocaMacchina = CUtility.GetChiaveUnivocaMacchina(false);

                // Logging happens only on the one machine whose key equals this constant. There
                // the username is logged in clear, while password and PIN are written as
                // asterisks.
                if (chiaveUnivocaMacchina == "PC-SVILUPPO_00000000__0000000000000000_0000000000000000")
                {
                    Logga("user:" + pUserName, LogGravitaEnum.dettagliato);
                    Logga("pwd:***", LogGravitaEnum.dettagliato);
                    Logga("pin***", LogGravitaEnum.dettagliato);
                    
                }

            }
            catch (Exception)
            {
                //non fa nulla....
                //ignora , serve solo per il logging
            }
        }

        //preme il bottone per fare login
        private async Task SubmitDiFormAccediConCredenziali()
        {

            // The button is clicked through script, targeting the first large primary submit
            // button. The method does not wait for the next page.
            string sJsClickButtonAccedi = @"document.querySelectorAll(""button.btn.btn-primary.btn-lg[type='submit']"")[0].click();";

            await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(sJsClickButtonAccedi);
        }

        /// <summary>
        /// Attende che la pagina sia caricata, cioè che l'elemento con id root contenga degli elementi figli.
        /// </summary>
        /// <param name="pTimeoutSeconds">tempo massimo di attesa</param>
        /// <returns></returns>
        public async Task<bool> VerificaSePaginaCaricata(int pTimeoutSeconds = 30)
        {
            DateTime tempoStart = DateTime.Now;
            // The loop runs while the script returns "0", meaning the root element has no children
            // yet. Any other returned string ends the loop and counts as loaded.
            string risultato = "0";

            while (risultato == "0")
            {
                // Cancellation throws OperationCanceledException, so the return false after the
                // throw is never reached.
                if (cancellationToken.IsCancellationRequested)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    return false;
                }

                try
                {
                    // A failing script call, for example while the page is still navigating, is
                    // logged and the poll is retried. There is no pause between attempts.
                    risultato = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync("document.getElementById('root').children.length");
                }
                catch (Exception ex)
                {
                    Logga("errore in VerificaSePaginaCaricata: " + ex.Message, LogGravitaEnum.dettagliato);
                }

                // Controlla se è stato superato il timeout
                if ((DateTime.Now - tempoStart).TotalSeconds > pTimeoutSeconds)
                {
                    // After the timeout the method reports an anomaly and returns false. Callers
                    // such as the login and GetInformazioniAnagraficheSoggettiIncaricati continue
                    // anyway.
                    SegnalaAnomalia("Timeout raggiunto durante l'attesa dell'elemento con id root");
                    return false;
                }
            }

            Logga("VerificaSePaginaCaricata risultato figli=" + risultato, LogGravitaEnum.dettagliato);
            return true;
        }

        /// <summary>
        /// Verifica se le informazioni di login sono corrette, ma non ottiene l'elenco dei certificati nè scarica gli F24
        /// </summary>
        /// <param name="pUserName"></param>
        /// <param name="pPassword"></param>
        /// <param name="pCodPin"></param>
        /// <param name="pCancellationToken"></param>
        /// <param name="pMostraBrowser"></param>
        /// <returns></returns>
        public async Task<CEsitoOperazione> VerificaAutenticazione(string pUserName, string pPassword, string pCodPin,
            CancellationToken pCancellationToken, bool pMostraBrowser = false, bool pDeterminaScadenzaPwd = false)
        {
            // The window is shown only on request. The flag below must be set before
            // NavigazioneVerificaAutenticazione runs the login that reads it.
            if(pMostraBrowser)
            {
                browserHost.MostraFinestraBrowser(false);
            }
            this._determinaScadenzaPwd=pDeterminaScadenzaPwd;

            // The token is stored in the base field that the polling loops check, so it has to be
            // assigned before any navigation.
            cancellationToken = pCancellationToken;
            // The shared result is reset to ok, because esitoOperazione is an instance field and
            // may hold an earlier call's outcome.
            esitoOperazione.esito = EsitoOperazioneEnum.ok;
            browserHost.GestoreBrowser.InizioLavoro();

            bool okParametri = true;

            try
            {
                // The credentials are stored in loginData, which NavigazioneVerificaAutenticazione
                // passes to the login. The fourth value is an empty string.
                InizializzaDatiLogin(pUserName, pPassword, pCodPin, "");
               

                if (!okParametri)
                {
                    esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin, "Errore nei parametri di login");
                    SegnalaAnomalia(esitoOperazione.descrizione);
                    return esitoOperazione;
                }

                try
                {
                    // The shared field is replaced by the login result, so later reads of
                    // esitoOperazione on this instance see this verification outcome.
                    esitoOperazione = await NavigazioneVerificaAutenticazione();
                    return esitoOperazione;
                }
                catch (Exception ex)
                {
                    // The inner and outer catches produce the same message. The inner one covers
                    // navigation and login, and the outer one covers setup.
                    esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreImprevisto, "Errore imprevisto. Eccezione: " + ex.Message + " - StackTrace: " + ex.StackTrace);
                    SegnalaAnomalia(esitoOperazione.descrizione);
                    return esitoOperazione;
                }
            }
            catch (Exception ex)
            {
                esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreImprevisto, "Errore imprevisto. Eccezione: " + ex.Message + " - StackTrace: " + ex.StackTrace);
                SegnalaAnomalia(esitoOperazione.descrizione);
                return esitoOperazione;
            }
        }

        private async Task<CEsitoOperazione> NavigazioneVerificaAutenticazione()
        {

            Logga("procedura di verifica dati di login", LogGravitaEnum.dettagliato);

            // Opening the home page and logging out first guarantees that the credentials are
            // really tested rather than accepted through a surviving session.
            await InizializzaWebBrowser("https://portale.agenziaentrate.gov.it/PortaleWeb/home");

            await EseguiLogout();

            // False disables session reuse, so the credential form is always filled and submitted.
            return await EseguiLoginSeNecessario(loginData, false);


        }

        /// <summary>
        /// se media il tipo utenza dell'utente, a seguito del login, per capire se l'utente è un amministratore condominiale.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SelezionaTipoUtenzaAmministratore()
        {
            Logga("Selezionare l'utenza dell'amministratore", LogGravitaEnum.dettagliato);
            string risultatoTipoUtenza= "-1";

            //tramite javascript valorizzo variabile risultato
            risultatoTipoUtenza = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(@"document.querySelectorAll('" + utenteLoggatoContainerSelector + @" p').length");
            // Index 1 is the second paragraph of the user container. It holds the delegating
            // subject's text only when the account works on behalf of someone else.
            string risultatoJsSoggettoIncaricante = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(@"document.querySelectorAll('" + utenteLoggatoContainerSelector + @" p')[1].textContent");
            risultatoJsSoggettoIncaricante = (JsonSerializer.Deserialize<string>(risultatoJsSoggettoIncaricante));

            Logga("risultatoSoggettoSelezionato=" + risultatoJsSoggettoIncaricante, LogGravitaEnum.dettagliato);

            // Switching happens only when the container has exactly two paragraphs and the second
            // has at least 10 characters. In every other case the method returns true without
            // touching the page.
            Logga("SelezionaTipoUtenzaAmministratore risultato =" + risultatoTipoUtenza, LogGravitaEnum.dettagliato);
            
            //se è/sono presenti incarichi, allora si tratta di un amministratore
            if ((risultatoTipoUtenza=="2") && (risultatoJsSoggettoIncaricante.Length >= 10))
            {
                // The change-user page is opened and allowed to render before its title is
                // checked.
                await browserHost.GestoreBrowser.NavigaEAttendiPagina("https://portale.agenziaentrate.gov.it/PortaleWeb/cambiautenza");
                await VerificaSePaginaCaricata();
                
                
                //aspetta che appaia il titolo della maschera "Cambia utenza di lavoro" presente solo da amministratore....
                bool okTitoloMaschera = await browserHost.GestoreBrowser.WaitForVisibilityText("h1","textContent","Cambia utenza di lavoro");
                // Each failed check records the error in the shared esitoOperazione, reports an
                // anomaly and returns false, so the caller must read esitoOperazione for the
                // reason.
                if (!okTitoloMaschera)
                {
                    esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile raggiungere la pagina 'Cambio Utenza' dove si seleziona il soggetto fiscale");
                    SegnalaAnomalia(esitoOperazione.descrizione);
                    return false;
                }
                                
                //alcune pagine che dovrebbero ci mettono un pò di tempo a caricare , quindi mi assicuro di attendere.
                bool okValueMeStesso = await browserHost.GestoreBrowser.WaitForVisibilityText("label", "textContent", "Me stesso", 30);
                // The "Me stesso" label is waited on for up to 30 seconds because this page can
                // load slowly.
                if (!okValueMeStesso)
                {
                    esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Non è possibile scegliere la voce 'Me stesso' nel cambio utenza, nella fase in cui si deve scegliere l'utenza dell'amministratore.");
                    SegnalaAnomalia(esitoOperazione.descrizione);
                    return false;
                }

                
                //aspetta che esista checkbox "Me stesso"
                string selDOMCheckBoxMeStesso = ".form-check-input[name='ruoloType']";
                // The radio input of the role group must be visible before it is clicked.
                if(!await browserHost.GestoreBrowser.WaitForVisibility(selDOMCheckBoxMeStesso))
                {
                    esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Nella form di selezione tipo utenza non trovato checkbox 'Me stesso'");
                    SegnalaAnomalia(esitoOperazione.descrizione);
                    return false;
                }

                // The same selector is clicked twice in a row before the confirm button is looked
                // for.
                await browserHost.GestoreBrowser.querySelectorAllClick(selDOMCheckBoxMeStesso);
                await browserHost.GestoreBrowser.querySelectorAllClick(selDOMCheckBoxMeStesso);

                //aspetta che esista Btn "Conferma"
                string selDomBtnConferma = "button.btn.btn-primary[type='submit']";
                // The confirm button is awaited for up to 10 seconds and then clicked through
                // script, which targets the first primary submit button.
                if (!await browserHost.GestoreBrowser.WaitForVisibility(selDomBtnConferma, 10))
                {
                    esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Nella form di selezione tipo utenza non trovato bottone 'Conferma'");
                    SegnalaAnomalia(esitoOperazione.descrizione);
                    return false;
                }

                //click su bottone ok
                Logga("click su ok...dopo selezione utenza amministratore", LogGravitaEnum.dettagliato);

                string sJsClickButtonOK = @"document.querySelectorAll('button.btn.btn-primary[type=""submit""]')[0].click();";

                await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(sJsClickButtonOK);

                string checkHomePageIsLoaded_selector = "input[type='text'][name='cerca']";
                // The home page's search box is the sign that the new identity is active. If it is
                // missing, the switch counts as failed.
                if (!await browserHost.GestoreBrowser.WaitForVisibility(checkHomePageIsLoaded_selector))
                {
                    esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Dopo conferma tipo utenza amministratore, non raggiunta la pagina iniziale dell'utenza.");
                    SegnalaAnomalia(esitoOperazione.descrizione);
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Ottiene dalle pagine dell'Agenzia delle Entrate i dati anagrafici (ragione sociale, codice fiscale, indirizzo del soggetto fiscale)
        /// </summary>
        /// <returns></returns>
        public async Task<(CEsitoOperazione, List<CDatiAnagraficiProfilo>)> GetInformazioniAnagraficheSoggettiIncaricati(CConfigurazioneProfilo pProfilo, bool pMostraBrowser, CancellationToken pCancellationToken, IProgress<CProgressoElaborazione> pProgress = null)
        {
            // The result starts as ok, and each failure below overwrites it before returning.
            CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");
            List<CDatiAnagraficiProfilo> listaDati = new List<CDatiAnagraficiProfilo>();

            try
            {
                //prepara dati di login
                InizializzaDatiLogin(pProfilo.utente, pProfilo.password, pProfilo.pin, pProfilo.codiceSegreto);
                // The loop below reads the base fields cancellationToken and progress, not the
                // method parameters.
                InizializzaDatiGenerali(pProfilo.codice_licenza, pProfilo.password_licenza, false, pMostraBrowser, pCancellationToken, pProgress);


                //login
                CEsitoOperazione esitoFunzioneLogin = await this.EseguiLoginSeNecessario(loginData);
                // Any login failure is reported as a login-parameter error, keeping the login's
                // own description.
                if(esitoFunzioneLogin.esito!=EsitoOperazioneEnum.ok)
                {
                    esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin, esitoFunzioneLogin.descrizione);
                    browserHost.SegnalaAnomalia(esito.descrizione);
                    return (esito, listaDati);
                }

                // The page after login is allowed to render before navigating away, and the
                // change-user page gets the same check.
                await VerificaSePaginaCaricata();

                //Navigazione verso pagina cambia utenza
                await browserHost.GestoreBrowser.NavigaEAttendiPagina("https://portale.agenziaentrate.gov.it/PortaleWeb/cambiautenza");
                await VerificaSePaginaCaricata();

                // Missing the "Cambia utenza di lavoro" title means the account cannot switch
                // identity, so no subjects can be read.
                bool okTitoloMaschera = await browserHost.GestoreBrowser.WaitForVisibilityText("h1", "textContent", "Cambia utenza di lavoro");
                if (!okTitoloMaschera)
                {
                    esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile raggiungere la pagina di Cambio Utenza");
                    browserHost.SegnalaAnomalia(esito.descrizione);
                    return (esito, listaDati);
                }

                //estrazione dei codici fiscali dei soggetti
                var esitoEstrazioneCondomini = await this.EstrazioneElencoCondomini();
                // Only the error result from the extraction is checked. Its message is replaced by
                // a generic one for the caller.
                if (esitoEstrazioneCondomini.Item1.esito != EsitoOperazioneEnum.ok)
                {
                    esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE,  "Impossibile estrarre l'elenco dei codici fiscali dei soggetti");
                    browserHost.SegnalaAnomalia(esito.descrizione);
                    return (esito, listaDati);
                }

                //itero tutta la lista dei soggetti
                //per ognuno di essi navigo verso il profilo e ne estraggo le informazioni.
                bool okDettagliProfiloDaAdE = true;
                // The counter is 1-based and used only for progress reporting.
                int counter = 0;
                // When a debugger is attached, only the first 10 fiscal codes are processed.
                if (CIstanzaScraping.IsDebugging)
                {
                    esitoEstrazioneCondomini.Item2 = esitoEstrazioneCondomini.Item2.Take(10).ToList() ;
                    Logga("In debug, mi limito ai primi 10", LogGravitaEnum.warning);
                }
                // For each code, cancellation is checked first, then progress is reported, then
                // the profile is read.
                foreach (string soggettoCF in esitoEstrazioneCondomini.Item2)
                {
                    counter++;

                    // Cancellation returns an error with the partial list, skipping the fallback
                    // below.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.operazioneAnnullata, "Operazione annullata dall'utente");
                        okDettagliProfiloDaAdE = false;
                        this.browserHost.SegnalaAnomalia(esito.descrizione);
                        return (esito, listaDati);
                    }

                    //progress + 1 nella gui...
                    if (progress!=null)
                    {
                        // The percentage uses integer division. Item 3 of 7 gives 300 / 7 = 42,
                        // and the last item always gives 100.
                        CProgressoElaborazione progressoEstrazione = new CProgressoElaborazione
                        {
                            NumeroElemento = counter,
                            PercentualeAvanzamento = ((counter * 100) / esitoEstrazioneCondomini.Item2.Count),
                            TotaleElementi = esitoEstrazioneCondomini.Item2.Count,
                            MessaggioPersonalizzato = $"Elaborazione '{soggettoCF}'\n({counter} di {esitoEstrazioneCondomini.Item2.Count})"
                        };
                        progress.Report(progressoEstrazione);
                    }

                    //estrae i dati anagrafici di un singolo incaricato
                    CEsitoOperazione resOttienidatiSoggettoIncaricato = await this.OttieniDatiAnagraficiIncaricante(soggettoCF, listaDati);
                    // The first subject that cannot be read stops the loop, and the fallback below
                    // replaces everything collected so far.
                    if (resOttienidatiSoggettoIncaricato.esito != EsitoOperazioneEnum.ok)
                    {
                        esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile estrarre i dati anagrafici del soggetto " + soggettoCF);
                        okDettagliProfiloDaAdE = false;
                        this.browserHost.SegnalaAnomalia(esito.descrizione);
                        break;
                    }
                }


                //Se il profilo AdE (fase facoltativa) non si riesce ad avere allora il programma gestirà i soggetti a partire
                //solo dalle informazioni disponibili (possibiles incompatibilità con il sistema di gestione dello studio e conseguenti
                //difficoltà nel recupero anagrafico dei soggetti)
                if (!okDettagliProfiloDaAdE)
                {
                    // In the fallback, the list is rebuilt with one entry per extracted code
                    // holding only codice_fiscale. The result is forced back to ok, so callers see
                    // success with a list that lacks personal details.
                    listaDati.Clear();
                    foreach (var item in esitoEstrazioneCondomini.Item2)
                    {
                        var datiSoggettoPulite = new CDatiAnagraficiProfilo { codice_fiscale = item };
                        listaDati.Add(datiSoggettoPulite);
                    }
                    esito.esito = EsitoOperazioneEnum.ok;
                    return (esito, listaDati); //restituisco lista senza dati anagrafici.
                }
            }
            catch (Exception ex)
            {
                // An exception keeps whatever listaDati already holds and returns it together with
                // the error result.
                esito.AssegnaEsitoDaEccezione(ex, "Errore imprevisto in CGestoreLoginGetInformazioniAnagraficheSoggettiIncaricati");
            }
            
            return (esito, listaDati);
        }

        private async Task<CEsitoOperazione> OttieniDatiAnagraficiIncaricante(string codiceFiscaleSoggetto, List<CDatiAnagraficiProfilo> listaDati)
        {
            CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");

            try
            {
                //seleziona nella combo di selezione soggetto, quello di cui voglio avere le informazioni anagrafiche
                CGestoreCassettoFiscale cGestoreCassettoFiscale = new CGestoreCassettoFiscale(this.browserHost);

                // The portal's working identity is switched to the subject, so that the profile
                // page opened next shows this subject's data. The switch result is not checked.
                await cGestoreCassettoFiscale.SelezionaTipoUtenzaComeIncaricato(codiceFiscaleSoggetto);

                //navigo verso la pagina relativa al profilo del soggetto
                await browserHost.GestoreBrowser.NavigaVersoPagina("https://portale.agenziaentrate.gov.it/PortaleWeb/profilo");

                //aspetta che la pagina del profilo sia caricata
                bool esistePagina = await browserHost.GestoreBrowser.WaitForVisibility(".table");
                // The presence of any .table element is taken to mean the profile page has been
                // reached.
                if (!esistePagina)
                {
                    esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile raggiungere la pagina del profilo");
                    this.browserHost.SegnalaAnomalia(esito.descrizione);
                    return esito;
                }

                // The script finds the responsive table whose header says "Cognome, nome". It
                // returns "TROVATA" only if a cell equals the subject's fiscal code, which shows
                // the table now belongs to this subject and not the previous one.
                string jsCaricaTabellaAnagrafica = @"
                        var cercaTabellaAnagrafici = function (cfCondominio) {
                            var tables = document.querySelectorAll("".table-responsive"");
                            var tabella_trovata = false;
                            var tabella_el;
                            //cerca la tabella , siccome ce ne sono due o tre
                            //capisce se è quella giusta se ha un'intestazione ""Cognome, nome""
                            tables.forEach(function (table) {
                                var headers = table.querySelectorAll(""th"");
                                headers.forEach(function (header) {
                                    if (header.textContent.trim() === ""Cognome, nome"") {
                                        tabella_trovata = true;
                                        tabella_el = table;
                                    }
                                });

                                if (tabella_trovata) {
                                    // Do something if the header is found
                                    return;
                                }
                            });
                            if (!tabella_trovata)
                                return ""NON_TROVATA"";

                            //Per capire se la tabella è caricata , 
                            //cerca se c'è valorizzato il campo cf del condominio
                            var codiceFiscaleColumnExists = false;
                            var headers = tabella_el.querySelectorAll(""th"");
                            headers.forEach(function (header) {
                                if (header.textContent.trim() === ""Codice fiscale"") {
                                    codiceFiscaleColumnExists = true;
                                }
                            });

                            if (codiceFiscaleColumnExists) {
                                var codiceFiscaleValueExists = false;
                                var rows = tabella_el.querySelectorAll(""tr"");
                                rows.forEach(function (row) {
                                    var cells = row.querySelectorAll(""td"");
                                    cells.forEach(function (cell) {
                                        if (cell.textContent.trim() === cfCondominio) {
                                            codiceFiscaleValueExists = true;
                                        }
                                    });
                                });

                                if (codiceFiscaleValueExists) {
                                    return ""TROVATA"";
                                } else {
                                    return ""NON_TROVATA"";
                                }
                            } else {
                                return ""NON_TROVATA"";
                            }

                        }
                        cercaTabellaAnagrafici(""||CF_CONDOMINIO||"");
                     ";
                // The placeholder is replaced with the fiscal code before the script is evaluated
                // repeatedly for up to the given limit of 20.
                jsCaricaTabellaAnagrafica = jsCaricaTabellaAnagrafica.Replace("||CF_CONDOMINIO||", codiceFiscaleSoggetto);
                bool okProfiloAperto = await browserHost.GestoreBrowser.WaitForCondition(jsCaricaTabellaAnagrafica,
                    (string pTesto) => pTesto == "TROVATA", 20);
                if (!okProfiloAperto)
                {
                    esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile trovare la tabella con i dati anagrafici del soggetto");
                    this.browserHost.SegnalaAnomalia(esito.descrizione);
                    return esito;
                }


                // This script reads the document's first .table. Each tbody contributes one th/td
                // pair, and only three header texts fill fields, so any other row is ignored and
                // missing rows leave empty strings.
                string jsEstraiInfoAnagrafiche = @"
                            function estraiDatiDaTabella() {
                                var tabella = document.querySelector('.table');
                                var dati = {
                                    ragione_sociale: '',
                                    codice_fiscale: '',
                                    indirizzo_esteso: ''
                                };
                                var righe = tabella.querySelectorAll('tbody');
                                righe.forEach(function (riga) {
                                    var titolo = riga.querySelector('th').textContent.trim();
                                    var valore = riga.querySelector('td').textContent.trim();
                                    switch (titolo) {
                                        case 'Cognome, nome':
                                            dati.ragione_sociale = valore;
                                            break;
                                        case 'Codice fiscale':
                                            dati.codice_fiscale = valore;
                                            break;
                                        case 'Domicilio fiscale':
                                            dati.indirizzo_esteso = valore;
                                            break;
                                    }
                                });
                                return dati;
                            }
                            estraiDatiDaTabella();
                        ";

                string resTabella = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(jsEstraiInfoAnagrafiche);
                // The returned object's property names (ragione_sociale, codice_fiscale,
                // indirizzo_esteso) must match CDatiAnagraficiProfilo exactly, because
                // System.Text.Json matches names case-sensitively by default.
                CDatiAnagraficiProfilo datiSoggetto = JsonSerializer.Deserialize<CDatiAnagraficiProfilo>(resTabella);

                //effettua il parsing dell'indirizzo per estrarre informazioni utili quali: provincia, comune, cap, ecc....
                ParsingIndirizzo(datiSoggetto);

                // A null result is reported as an extraction error. Otherwise the subject is
                // appended to the caller's list.
                if (datiSoggetto == null)
                {
                    esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile estrarre i dati anagrafici del soggetto");
                    this.browserHost.SegnalaAnomalia(esito.descrizione);
                    return esito;
                }

                //aggiunge alla lista di soggetti AdE
                listaDati.Add(datiSoggetto);


            }
            catch (Exception ex)
            {
                // Exceptions, including those thrown while parsing the address, become the error
                // result that stops the caller's loop.
                esito.AssegnaEsitoDaEccezione(ex, "Errore imprevisto in CGestoreLoginGetInformazioniAnagraficheSoggettiIncaricati");
            }

            return esito;
        }

        private async Task<(CEsitoOperazione, List<string>)> EstrazioneElencoCondomini()
        {
            // Item1 holds the outcome and Item2 the fiscal codes. On failure Item2 may be empty or
            // partly filled.
            var output = (new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, ""), new List<string>());

            try
            {

                // Without an "Incaricato" label within 10 seconds, the account has no delegated
                // subjects. This case gets its own error type and no anomaly report.
                bool esisteLabelIncaricato = await browserHost.GestoreBrowser.WaitForVisibilityText("label", "textContent", "Incaricato", 10);
                if (!esisteLabelIncaricato)
                {
                    output.Item1.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.nonEsistonoIncaricati, "Non esistono soggetti fiscali associati alle credenziali dell'utente. Verificare di aver associato uno o più soggetti fiscali.");
                    return output;
                }

                //aspetta che esista combo id = utenza, se l'utente non è un amministratore allora non esiste
                bool okComboEsiste = await browserHost.GestoreBrowser.WaitForVisibility("#utenza");
                // The #utenza combo lists the subjects. Its absence is reported as a navigation
                // error.
                if (!okComboEsiste)
                {
                    output.Item1.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile leggere l'elenco dei condomini amministrati (id: #utenza)");
                    this.browserHost.SegnalaAnomalia(output.Item1.descrizione);
                    return output;
                }

                //cerca lista dei soggetti fiscali con cui si opera.
                string jsLeggiOptionComboIncarichi = @" var comboOptions = document.querySelectorAll('#utenza')[0].options;
                        var condomini = [];
                        for ( var i = 0; i < comboOptions.length; i++ ) {
                            if (i == 0) { 
                                continue; 
                            }
                            condomini.push(comboOptions[i].text);
                        };
                        condomini;";
                // The script skips option 0 and returns the text of every other option as a JSON
                // array of strings.
                string risLeggiCondomini = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(jsLeggiOptionComboIncarichi);
                output.Item2 = JsonSerializer.Deserialize<List<string>>(risLeggiCondomini);

                // After this null check, only 11-character entries are kept, so option texts of
                // any other length, such as 16-character personal codes, are dropped.
                if (output.Item2 == null)
                {
                    output.Item1.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile leggere l'elenco dei soggetti amministrati");
                    this.browserHost.SegnalaAnomalia(output.Item1.descrizione);
                    return output;
                }

                //mantiene solo i codici fiscali di 11 caratteri
                //dei condomini da gestire...
                output.Item2.RemoveAll(x => x.Length != 11);
            }
            catch (Exception ex)
            {
                // Any exception, including a JSON deserialization failure, is turned into the
                // error result.
                output.Item1.AssegnaEsitoDaEccezione(ex, "Errore imprevisto in CGestoreLoginEstrazioneElencoCondomini");
            }

            return output;
        }

        /// <summary>
        /// effettua parsing dell'indirizzo AdE in modo da avere provincia, comune, cap, ecc....
        /// </summary>
        /// <param name="pInput"></param>
        private void ParsingIndirizzo(CDatiAnagraficiProfilo pInput)
        {
            // The full address is expected as "street and number - CAP town (PROV)". A null
            // indirizzo_esteso makes Split throw, and the caller's catch handles that.
            string input = pInput.indirizzo_esteso;

            // Pattern per estrarre via e numero civico
            string s_pattern1 = @"^(.*?)(\d+\S*)?$";
            // Pattern per estrarre CAP, comune e provincia
            string s_pattern2 = @"(\d+)\s+(.*)\s+\(([^)]+)\)$";

            // Dividi la stringa in due parti: CAP, comune e provincia / Via e numero civico
            string s_delimiter = " - ";
            // Splitting on " - " separates the two halves. "VIA ROMA 12 - 00100 ROMA (RM)" gives
            // "VIA ROMA 12" and "00100 ROMA (RM)", and any parts after the second are ignored.
            string[] s_parts = input.Split(new string[] { s_delimiter }, StringSplitOptions.None);

            #region estrazione della via e del numero civico

            // Estrai la via e il numero civico
            string s_viaNumeroCivico = s_parts[0].Trim();
            // Match con il pattern della via e del numero civico
            Match s_matchViaNumeroCivico = Regex.Match(s_viaNumeroCivico, s_pattern1, RegexOptions.IgnoreCase);

            // The first pattern always matches, because its lazy first group can take the whole
            // text. "VIA ROMA 12/A" gives street "VIA ROMA" and number "12/A". "VIA ROMA 12 B"
            // gives street "VIA ROMA 12 B" and an empty number, because the trailing number must
            // reach the end with no space in it.
            if (s_matchViaNumeroCivico.Success)
            {
                // Ottieni la via e il numero civico dalla corrispondenza
                string s_via = s_matchViaNumeroCivico.Groups[1].Value.Trim();
                string s_numeroCivico = s_matchViaNumeroCivico.Groups[2].Value.Trim();
                pInput.indirizzo = s_via;
                pInput.numero_civico = s_numeroCivico;
                
            }

            #endregion estrazione della via e del numero civico

            #region estrazione di cap, comune, provincia.....

            // With no " - " separator, only street and number are set, and cap, comune and
            // sigla_provincia keep their previous values.
            if (s_parts.Length < 2)
            {
                return;
            }

            string s_capComuneProvincia = s_parts[1];

            // The second pattern is not anchored at the start, so text before the first digits is
            // skipped. "00100 SAN DONATO (MI)" gives cap "00100", comune "SAN DONATO" and
            // provincia "MI". If it does not match, those fields stay unchanged.
            Match s_match = Regex.Match(s_capComuneProvincia, s_pattern2);
            if (s_match.Success)
            {
                string s_cap = s_match.Groups[1].Value;
                string s_comune = s_match.Groups[2].Value.Trim();
                string s_provincia = s_match.Groups[3].Value;
                pInput.cap = s_cap;
                pInput.comune = s_comune;
                pInput.sigla_provincia = s_provincia;
            }



            #endregion estrazione di cap, comune, provincia.....
        }

        /// <summary>
        /// dato una userName password e pin effettua il cambio password ed il relativo controllo che non possa essere
        /// la stessa pwd o un tentativo di riproporre una della precedenti.
        /// </summary>
        /// <param name="pUserName"></param>
        /// <param name="pPassword"></param>
        /// <param name="pCodPin"></param>
        /// <param name="pNuovaPassword"></param>
        /// <param name="pCancellationToken"></param>
        /// <param name="pMostraBrowser"></param>
        /// <returns></returns>
        public async Task<CEsitoOperazione> CambioPassword(string pUserName, string pPassword, string pCodPin, string pNuovaPassword,
            CancellationToken pCancellationToken, bool pMostraBrowser = false)
        {
            // Unlike VerificaAutenticazione, the window is also shown whenever a debugger is
            // attached. This method does not change _determinaScadenzaPwd.
            if (pMostraBrowser || CIstanzaScraping.IsDebugging)
            {
                browserHost.MostraFinestraBrowser(false);
            }

            // The token, a reset shared result and the start of browser work must all be set
            // before the navigation, as in VerificaAutenticazione.
            cancellationToken = pCancellationToken;
            esitoOperazione.esito = EsitoOperazioneEnum.ok;
            browserHost.GestoreBrowser.InizioLavoro();

            bool okParametri = true;
            
            try
            {

                // loginData holds the current password, which the change form uses as the old
                // password.
                InizializzaDatiLogin(pUserName, pPassword, pCodPin, "");
                

                if (!okParametri)
                {
                    esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin, "Errore nei parametri di login");
                    SegnalaAnomalia(esitoOperazione.descrizione);
                    return esitoOperazione;
                }

                try
                {
                    // The navigation result replaces the shared esitoOperazione field.
                    esitoOperazione = await NavigazioneCambioPassword(pNuovaPassword);
                    return esitoOperazione;
                }
                catch (Exception ex)
                {
                    esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreImprevisto, "Errore imprevisto. Eccezione: " + ex.Message + " - StackTrace: " + ex.StackTrace);
                    SegnalaAnomalia(esitoOperazione.descrizione);
                    return esitoOperazione;
                }
            }
            catch (Exception ex)
            {
                esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreImprevisto , "Errore imprevisto. Eccezione: " + ex.Message + " - StackTrace: " + ex.StackTrace);
                SegnalaAnomalia(esitoOperazione.descrizione);
                return esitoOperazione;
            }
        }

        private async Task<CEsitoOperazione> NavigazioneCambioPassword(string pNuovaPassword)
        {

            // The result starts as ok and is replaced by the login result. A successful change is
            // confirmed only when the success title is found below.
            CEsitoOperazione risultato = new CEsitoOperazione( EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");
            try
            {
                Logga("procedura di cambio password", LogGravitaEnum.dettagliato);

                // A logout and a forced credential login come first, so the change always runs in
                // a fresh session for these credentials.
                await InizializzaWebBrowser("https://portale.agenziaentrate.gov.it/PortaleWeb/home");
                await EseguiLogout();
                risultato = await EseguiLoginSeNecessario(loginData, false);
                // Failures record a per-user entry through AggiungiEsitoSoggetto, keyed by
                // loginData.UserName, with the reason text.
                if (!risultato.IsOk)
                {
                    //in caso di errore....
                    risultato.AggiungiEsitoSoggetto(loginData.UserName, EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, risultato.descrizione,
                            true, "", OperazioneSuFileEnum.Apri);
                    return risultato;
                }

                // The change page is opened directly. Its current-password field must appear
                // within 5 seconds, or the page counts as not reached.
                await browserHost.GestoreBrowser.NavigaEAttendiPagina("https://portale.agenziaentrate.gov.it/PortaleWeb/profilo/credenziali-certificati/cambioPassword");

                //aspetta la presenza del campo pwd corrente
                bool okValueForm = await browserHost.GestoreBrowser.WaitForVisibility("#valuePasswordCorrente",5);
                if (!okValueForm)
                {
                    //in caso di errore....
                    risultato.AggiungiEsitoSoggetto(loginData.UserName, EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, "Non raggiunta pagina cambio password" ,
                            true, "", OperazioneSuFileEnum.Apri);
                    return risultato;
                }

                //valorizza la form di cambio password
                await ValorizzaInputAngular("#valuePasswordCorrente", loginData.Password);
                // The Angular helper takes full selectors with "#", unlike the React helper used
                // at login. The new password is entered twice, in the new and confirm fields.
                await ValorizzaInputAngular("#valueNuovaPassword", pNuovaPassword);
                await ValorizzaInputAngular("#valueConfermaPassword", pNuovaPassword);

                //aspetta e controlla la presenza del bottone
                bool okBtn = await browserHost.GestoreBrowser.WaitForVisibilityText("button.btn.btn-primary","textContent","Salva",5);
                // Among the primary buttons, the one whose text is "Salva" must be visible within
                // 5 seconds. This failure uses AssegnaEsito instead of a per-user entry.
                if (!okBtn)
                {
                    //in caso di errore....
                    risultato.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, "Non trovato bottone 'Salva'");
                    return risultato;
                }

                //clicca su bottone Salva
                string jsBtnSalva = @"
                     function clickSaveButton() {
                        const buttons = document.querySelectorAll(""button.btn.btn-primary"");
                        const saveButton = Array.from(buttons).find(button => button.textContent.trim() === ""Salva"");

                        if (saveButton) {
                            saveButton.click();
                            console.log(""Bottone 'Salva' cliccato."");
                        } else {
                            console.log(""Bottone 'Salva' non trovato."");
                        }
                    }

                    clickSaveButton();
                ";
                // The script clicks the first primary button whose trimmed text is exactly
                // "Salva", and only logs to the console if none exists.
                await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(jsBtnSalva);


                //controlla se c'è presenza di errore...
                string selettorePresenzaErrore = "li[role='alert']";
                //..o presenza di positività
                string selettoreOK = "h3.alert-title";

                // This waits up to 5 seconds for either an alert list item, which means rejection,
                // or an alert title, which means success.
                bool esitoLettura = await browserHost.GestoreBrowser.WaitForVisibilityAlternativeValues(selettorePresenzaErrore, selettoreOK,5);
                if (!esitoLettura)
                {
                    //in caso di errore....
                    risultato.AggiungiEsitoSoggetto(loginData.UserName, EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, "Impossibile determinare esito dell'operazione",
                            true, "", OperazioneSuFileEnum.Apri);
                    return risultato;
                }

                //caso di errore?
                if (await browserHost.GestoreBrowser.querySelectorAll(selettorePresenzaErrore))
                {
                    // The error is checked before success, so if both elements are present the
                    // alert text is recorded as a failure.
                    string descErrore = await browserHost.GestoreBrowser.getTextContent(selettorePresenzaErrore);
                   
                    risultato.AggiungiEsitoSoggetto(loginData.UserName, EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, descErrore,
                            true, "", OperazioneSuFileEnum.Apri);
                    return risultato;
                }

                //caso di successo?
                if (await browserHost.GestoreBrowser.querySelectorAll(selettoreOK))
                {
                    // The success title text becomes the per-user message, and the overall outcome
                    // is set to ok.
                    string descrizioneOk = await browserHost.GestoreBrowser.getTextContent(selettoreOK);
                    risultato.AggiungiEsitoSoggetto(loginData.UserName, EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, descrizioneOk,
                            true, "", OperazioneSuFileEnum.Apri);
                    risultato.esito = EsitoOperazioneEnum.ok;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are converted with an empty context message.
                risultato.AssegnaEsitoDaEccezione(ex, "");
            }


            // If neither selector matches after the wait, the result is whatever the login
            // returned.
            return risultato;
        }
    }
}
