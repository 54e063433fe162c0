/*
 * Automates, through an embedded browser, a comparison between property data held in a management
 * system and the cadastral lookup pages of the tax agency's online services. EffettuaVerifica
 * stores credentials and licence data, checks authorisation and the input, and then runs
 * NavigazioneVerificaCatasto as a cancellable operation. NavigazioneVerificaCatasto logs in, opens
 * the lookup start page and walks each condominium and each of its units. For every unit,
 * ElaboraUnitaImmobiliare fills the province, subject type, municipality, cadastre type and tax
 * code forms, and gathers the result rows of every matching subject through
 * OttieniTabellaDatiCatastali and getDatiTabellaCatastale. It then records one outcome per unit in
 * the shared esitoOperazione. The single browser page is shared state, so every step awaits the
 * previous one, and units the server refuses are queued and retried after the current
 * condominium's units.
 */
using CodicePerDLL;
using CodicePerDLL.Classi;
using CodicePerDLL.Classi.Dati.ImportDati.TracciatiFiles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace SolteDex.Classi
{
    /// <summary>
    /// Uses browserHost, loginData, esitoOperazione, cancellationToken, progress and the logging
    /// and reporting helpers of CGestoreBase; the private fields below carry state between the
    /// methods of a verification run.
    /// </summary>
    public class CGestoreDatiCatastali : CGestoreBase
    {
        /// <summary>
        /// Built on the same browser host as the lookups, so login and lookup drive the same
        /// browser session.
        /// </summary>
        private CGestoreLogin gestoreLogin {  get; set; }
		/// <summary>
		/// Entry page of the lookup; it may show a notice link before the province form, which
		/// NavigaInizioRichiestaCatasto handles.
		/// </summary>
		private readonly string C_URL_INIZIO_RICERCA = "https://telematici.agenziaentrate.gov.it/territorio/Avviso.do";
        /// <summary>
        /// Loaded at the start of every unit lookup; only the province select is expected there.
        /// </summary>
        private readonly string C_URL_NUOVA_RICERCA = "https://telematici.agenziaentrate.gov.it/territorio/Visure/NuovaRicerca.do";
        /// <summary>
        /// Units whose lookup hit the "server cannot satisfy the request" message;
        /// ElaboraUnitaImmobiliare adds to it and NavigazioneVerificaCatasto copies and clears it
        /// after each condominium's units.
        /// </summary>
        private List<CDatiCatastaliUI_Richiesta> _listaDaRiprovare { get; set; } = new List<CDatiCatastaliUI_Richiesta>();

        public CGestoreDatiCatastali(IBrowserHost pBrowserHost) : base(pBrowserHost)
        {
            // The login helper is created here so every run reuses it with the host passed to the
            // base class.
            gestoreLogin = new CGestoreLogin(pBrowserHost);
        }
        /// <summary>
        /// Set by EffettuaVerifica just before Validazione, which rejects null or an empty list;
        /// NavigazioneVerificaCatasto then iterates it.
        /// </summary>
        private List<CDatiCatastali_Richiesta> _richiestaVerificaDatiCatastali { get; set; }
        /// <summary>
        /// Returns the authorisation outcome if that is not ok, the accumulated outcome if
        /// validation fails, an outcome built from any exception, or otherwise the outcome of the
        /// whole navigation run.
        /// </summary>
        public async Task<CEsitoOperazione> EffettuaVerifica(string pUserName, string pPassword, string pCodPin, string pCOD_SEG,
            List< CDatiCatastali_Richiesta> pDatiDaVerificare, CancellationToken pCancellationToken,
            string pUtenteLicenza, string pPasswordLicenza, bool pAttivaGestioneLicenze,
             bool pMostraBrowser = false, IProgress<CProgressoElaborazione> pProgress = null)
        {
            try
            {
                // The browser window is shown only when requested; otherwise the automation runs
                // without it.
                if (pMostraBrowser)
                {
                    browserHost.MostraFinestraBrowser(false, false);
                }
                // These two calls fill base-class state (token, progress, loginData) that
                // Validazione and the navigation read, so they must run before either.
                InizializzaDatiGenerali(pUtenteLicenza, pPasswordLicenza, pAttivaGestioneLicenze,
                    pMostraBrowser, pCancellationToken, pProgress);

                InizializzaDatiLogin(pUserName, pPassword, pCodPin, pCOD_SEG);
                if (string.IsNullOrEmpty(pUtenteLicenza) && string.IsNullOrEmpty(pPasswordLicenza))
                {
                    pAttivaGestioneLicenze = false;
                }
                // Authorisation is checked before any browser work starts; a non-ok result is
                // returned unchanged and nothing else runs.
                CEsitoOperazione licenzaOperazione = browserHost.GestoreBrowser.Autorizzazione();
                    if (licenzaOperazione.esito != EsitoOperazioneEnum.ok)
                {
                    return licenzaOperazione;
                }
                browserHost.GestoreBrowser.InizioLavoro();
                // Must be assigned before Validazione, because that check reads this field.
                _richiestaVerificaDatiCatastali = pDatiDaVerificare;
                CEsitoOperazione esitoValidazione = Validazione();
                // Validation errors are merged into esitoOperazione and end the call before any
                // navigation takes place.
                esitoOperazione.AggiungiSottoEsito(esitoValidazione, true);
                if (esitoOperazione.IsErrore)
                {
                    return esitoOperazione;
                }
                // StartOperazioneAnnullabile runs the whole navigation; its result replaces
                // esitoOperazione as the value returned below.
                esitoOperazione = await StartOperazioneAnnullabile(NavigazioneVerificaCatasto);
            }
            catch (Exception ex)
            {
                // Any exception is turned into an outcome that carries the class and method name
                // as its location.
                return AssegnaEsitoDaEccezione(ex, $"{nameof(CGestoreDatiCatastali)} - EffettuaVerifica");
            }
            return esitoOperazione;
        }

        /// <summary>
        /// Runs the base checks first, then requires a user name and a non-empty request list;
        /// password and PIN are required only when login is not through SPID. The first failing
        /// check is the one returned.
        /// </summary>
        protected override CEsitoOperazione Validazione()
        {
            // This starting value is overwritten at once by the base result, which then carries
            // the remaining checks.
            CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");
            esito = base.Validazione();
            if (string.IsNullOrEmpty(loginData.UserName))
            {
                return esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin, "Non fornito parametro in ingresso 'Nome Utente'", "");
            }
            if(_richiestaVerificaDatiCatastali==null || _richiestaVerificaDatiCatastali.Count==0)
            {
                return esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin, "Non fornito elenco di condomini ed unità immobiliari su cui operare.", "");
            }
            // With SPID the password and PIN are not needed, so those two checks are skipped.
            if (!browserHost.GestoreBrowser.AutenticazioneConSPID)
            {
                if (string.IsNullOrEmpty(loginData.Password))
                {
                    return esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin, "Non fornito parametro in ingresso 'Password'", "");
                }
                if (string.IsNullOrEmpty(loginData.CodicePin))
                {
                    return esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin, "Non fornito parametro in ingresso 'Codice Pin'", "");
                }
            }

            return esito;
        }

        /// <summary>
        /// Records an outcome for one subject and reports it to the host. By default the outcome is
        /// a navigation error, does not alter the global outcome, and carries the generic
        /// temporary-connection message; the text shown is pMessaggioErroreRete, not
        /// pLogPerFileLog.
        /// </summary>
        private CEsitoSoggetto CreaEsitoErroreRete(string pChiaveSoggetto, string pLogPerFileLog,
            TipoErroreEnum pTipoErrore = TipoErroreEnum.erroreNavigazioneSitoAdE,
            EsitoOperazioneEnum pGravitaErrore = EsitoOperazioneEnum.errore, 
            string pMessaggioErroreRete="Temporanei problemi di connessione, riprovare più tardi",
            bool pModificaEsitoGlobale = false)
        {
            CEsitoSoggetto esitoSoggetto = esitoOperazione.AggiungiEsitoSoggetto(pChiaveSoggetto, pGravitaErrore, pTipoErrore, pMessaggioErroreRete,
                                            pModificaEsitoGlobale, "", OperazioneSuFileEnum.Apri);
            browserHost.SegnalaAnomalia(esitoSoggetto.descrizione);
            return esitoSoggetto;
        }

        /// <summary>
        /// Lets a value sit inside a single-quoted JavaScript literal. Backslashes are doubled
        /// before quotes are escaped, because the other order would double the backslash just
        /// added; for example, a'b becomes a\'b. A null value gives null.
        /// </summary>
        private static string EscapeJsString(string pValore)
        {
            return pValore?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Returns true only when the province select is finally visible. The first wait accepts
        /// either the notice link or the select; the link is clicked only if present, so both page
        /// variants lead to the same check.
        /// </summary>
        private async Task<bool> NavigaInizioRichiestaCatasto()
        {
            await browserHost.GestoreBrowser.NavigaEAttendiPagina(C_URL_INIZIO_RICERCA, 30);
            // If neither element appears within the wait, the start page is considered
            // unreachable.
            if (!await browserHost.GestoreBrowser.WaitForVisibilityAlternativeValues("a.link", "select[name='provincia']", 30))
            {
                return false;
            }
            if (await browserHost.GestoreBrowser.querySelectorAll("a.link"))
            {
                await browserHost.GestoreBrowser.querySelectorAllClick("a.link");
            }

            // After an optional click on the notice link, the province form must still appear.
            if (!await browserHost.GestoreBrowser.WaitForVisibility("select[name='provincia']", 30))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads the new-search page and reports whether the province select became visible within
        /// the wait.
        /// </summary>
        private async Task<bool> NavigaNuovaRichiesta()
        {
            await browserHost.GestoreBrowser.NavigaEAttendiPagina(C_URL_NUOVA_RICERCA, 30);
            if (!await browserHost.GestoreBrowser.WaitForVisibility("select[name='provincia']", 30))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks up one unit and records exactly one outcome for it in most paths. Returns true
        /// only when the comparison finished and 'Nuova ricerca' was clicked; every other path
        /// records an outcome or reports an anomaly and returns false. The caller does not use the
        /// returned value.
        /// </summary>
        private async Task<bool> ElaboraUnitaImmobiliare(CDatiCatastaliUI_Richiesta uiItem, CDatiCatastali_Richiesta condominio)
        {
            try
            {
                // Cancellation is checked before touching the page, and the interruption is
                // recorded under the unit's id.
                if (cancellationToken.IsCancellationRequested)
                {
                    CEsitoSoggetto esito = esitoOperazione.AggiungiEsitoSoggetto(uiItem.id_richiesta, 
						EsitoOperazioneEnum.errore, 
						TipoErroreEnum.erroreNavigazioneSitoAdE,
                        "Procedura interrotta dall'utente",
										false, "", OperazioneSuFileEnum.Apri);
                    browserHost.SegnalaAnomalia(esito.descrizione);
                    return false;
                }
                // A missing id becomes an empty key for the outcomes below.
                string chiaveSoggetto = uiItem.id_richiesta??"";
                string debugString = "";
                // Owner, share and unit type are appended to messages only in debug mode.
                if (CIstanzaScraping.modalitaDebug)
                {
                    debugString = $"  {uiItem.cf_proprietario} {uiItem.percentuale_proprieta} {uiItem.tipoUnita}";
                }
                Logga("Elaborazione soggetto " + condominio.cf_condominio + " (id=" + condominio.id_condominio + " Unità " + uiItem.cf_proprietario
                    + " coordinate catastali: sezione " + uiItem.sezione + " foglio " + uiItem.foglio + ", particella " + uiItem.particella + ", subalterno " + uiItem.sub
                    + debugString, LogGravitaEnum.per_utente);
                // Example: sezione "A", foglio 5, particella 120 and sub 3 give "(sezione: A
                // foglio: 5 - particella: 120 - subalterno: 3 )". This text is used only in the
                // final not-found message.
                string rifCatastaleRicerca = "";
                if (!string.IsNullOrEmpty(uiItem.sezione))
                {
                    rifCatastaleRicerca = $"(sezione: {uiItem.sezione} foglio: {uiItem.foglio} - particella: {uiItem.particella} - subalterno: {uiItem.sub} )";
                }
                else
                {
                    rifCatastaleRicerca = $"(foglio: {uiItem.foglio} - particella: {uiItem.particella} - subalterno: {uiItem.sub} )";
                }
                // Every unit starts from the new-search page, whatever page the previous unit left
                // open.
                if (!await NavigaNuovaRichiesta())
                {
                    CreaEsitoErroreRete(chiaveSoggetto, "Impossibile accedere alla pagina iniziale di consultazione dati catastali. (Nuova ricerca)");
                    return false;
                }
                if (!await browserHost.GestoreBrowser.WaitForVisibility("#tipoPersona", 30))
                {
                    CreaEsitoErroreRete(chiaveSoggetto, "Impossibile accedere alla pagina 'Risultanze Catastali', non trovato combo 'Tipo Soggetto' (#tipoPersona)");
                    return false;
                }

                // Maps the unit type, province code and municipality code to the province code the
                // cadastral site expects; on failure this unit stops here.
                CEsitoOperazione<string> esitoProv = CIstanzaScraping.MappingProvinceVsCatasto.GetProvinciaCatasto(uiItem.tipoUnita,
                    uiItem.sigla_provincia, uiItem.codice_catastale_comune);
                if (esitoProv.IsErrore)
                {
                    AggiungiSottoEsitoErrore(chiaveSoggetto, TipoErroreEnum.erroreNavigazioneSitoAdE,
                    "Impossibile ottenere la provincia catastale corrispondente alla provincia/comune: '" + uiItem.sigla_provincia
                    + "/" + uiItem.codice_catastale_comune + "' per il tipo unità '" + uiItem.tipoUnita + "' - Dettaglio errore: '" + esitoProv.descrizione + "'", true, "");
                    return false;
                }
                string provinciaCatasto = esitoProv.datoAggiuntivo;
                // Selects the option whose value, before its first comma, equals the code. If no
                // option matches, the selection is left unchanged, which the check below detects.
                string scriptProvinciaCatasto = @"
					function selezionaProvincia(sigla) {
						var select = document.querySelectorAll(""select[name='provincia']"")[0];
			
						for (var i = 0; i < select.options.length; i++) {
							var valueParts = select.options[i].value.split("","");
							if (valueParts[0] === sigla) {
								select.selectedIndex = i;
								break;
							}
						}
					}

						selezionaProvincia('||SIGLAPROVINCIA||');
					";
                // The province code is escaped so that a quote or backslash cannot break the
                // script literal.
                scriptProvinciaCatasto = scriptProvinciaCatasto.Replace("||SIGLAPROVINCIA||", EscapeJsString(provinciaCatasto));
				await browserHost.GestoreBrowser.getBrowser().CoreWebView2.ExecuteScriptAsync(scriptProvinciaCatasto);
                // A short pause gives the page time to apply the selection before it is read back.
                await Task.Delay(300);

                // The selected value must contain the code followed by a comma; for example, code
                // RM requires "RM," in the text read from the select.
                if (!(await browserHost.GestoreBrowser.getTextValue("select[name='provincia']")).Contains(provinciaCatasto + ","))
                {
                    AggiungiSottoEsitoErrore(chiaveSoggetto, TipoErroreEnum.erroreNavigazioneSitoAdE,
                    "Impossibile impostare la provincia  '" + provinciaCatasto + "' nella sezione 'Scelta provincia'", true, "");
                    return false;
                }

                // Tax codes made only of digits select "G"; any other code selects "F".
                string tipoPersona = CUtilityImportazione.IsNumeric(uiItem.cf_proprietario) ? "G" : "F";
                await browserHost.GestoreBrowser.ImpostaTestoCampoForm("tipoPersona", tipoPersona ?? "");
                string elConferma = "input[type='submit']";
                // The result of this wait is not checked; if the submit fails, the municipality
                // wait below catches it.
                await browserHost.GestoreBrowser.WaitForVisibility(elConferma, 30);
                Logga("Prima di click su conferma, dopo aver valorizzato provincia e tipo soggetto", LogGravitaEnum.dettagliato);
                await browserHost.GestoreBrowser.querySelectorAllClick(elConferma);
                Logga("Dopo di click su conferma, dopo aver valorizzato provincia e tipo soggetto", LogGravitaEnum.dettagliato);
                //  <select name="comune" onchange="chooseCity()">
                string elComune = "select[name='comune']";
                // The municipality select appears only after the province and subject type have
                // been submitted.
                if (!await browserHost.GestoreBrowser.WaitForVisibility(elComune, 30))
                {
                    CreaEsitoErroreRete(chiaveSoggetto, "Impossibile accedere alla pagina 'Riepilogo', non trovato combo 'comune'");
                    return false;
                }
                // Uses the same first-comma matching as the province script, with the selector and
                // the municipality code filled in below.
                string scriptComunecatasto = @"
					function selezionaComune(sigla) {
						var select = document.querySelectorAll(""||ELCOMUNE||"")[0];
			
						for (var i = 0; i < select.options.length; i++) {
							var valueParts = select.options[i].value.split("","");
							if (valueParts[0] === sigla) {
								select.selectedIndex = i;
								break;
							}
						}
					}
					selezionaComune('||CODICECOMUNE||');
					";
                scriptComunecatasto = scriptComunecatasto.Replace("||CODICECOMUNE||", EscapeJsString(uiItem.codice_catastale_comune))
                    .Replace("||ELCOMUNE||", elComune);
				await browserHost.GestoreBrowser.getBrowser().CoreWebView2.ExecuteScriptAsync(scriptComunecatasto);
                await Task.Delay(300);

                // As for the province, the selected value must contain the municipality code
                // followed by a comma.
                if (!(await browserHost.GestoreBrowser.getTextValue(elComune)).Contains(uiItem.codice_catastale_comune + ","))
                {
                    AggiungiSottoEsitoErrore(chiaveSoggetto, TipoErroreEnum.erroreNavigazioneSitoAdE,
                    "Impossibile impostare il comune  '" + uiItem.codice_catastale_comune + "' nella sezione 'Scelta comune'", true, "");
                    return false;
                }

                // Cadastre type and tax code are set by element id after each field becomes
                // visible; the wait results are not checked.
                await browserHost.GestoreBrowser.WaitForVisibility("#tipoCatasto", 30);
                await browserHost.GestoreBrowser.ImpostaTestoCampoForm("tipoCatasto", uiItem.tipoUnita ?? "");
                await browserHost.GestoreBrowser.WaitForVisibility("#codFisc", 30);
                await browserHost.GestoreBrowser.ImpostaTestoCampoForm("codFisc", uiItem.cf_proprietario ?? "");
                await browserHost.GestoreBrowser.WaitForVisibility("input[type='submit']", 30);
                Logga("Prima di click su conferma, dopo aver valorizzato comune,tipo catasto,codice fiscale soggetto", LogGravitaEnum.dettagliato);
                await browserHost.GestoreBrowser.querySelectorAllClick("input[type='submit']");
                Logga("Dopo di click su conferma, dopo aver valorizzato comune,tipo catasto,codice fiscale soggetto", LogGravitaEnum.dettagliato);

                // After submission the page shows either the 'Nuova ricerca' button of a result
                // page or an error span.
                string elNuovaRicerca = "input[type='submit'][value='Nuova ricerca']";
                string elErrore = "span.errore_txt";


                // If neither element appears within 30 seconds, the page is in an unexpected state
                // and the unit fails.
                if (!await browserHost.GestoreBrowser.WaitForVisibilityAlternativeValues(elNuovaRicerca, elErrore, 30))
                {
                    CreaEsitoErroreRete(chiaveSoggetto, $"Situazione anomala, non trovati elementi: {elNuovaRicerca} o {elErrore} ");
                    return false;
                }
                // Only this specific server message sends the unit to the retry queue; other error
                // texts fall through to the checks below.
                bool presenzaErrore = await browserHost.GestoreBrowser.querySelectorAllWithText(elErrore, "textContent", "Il server non è in grado di soddisfare la richiesta", false);
                await browserHost.GestoreBrowser.querySelectorAll(elNuovaRicerca);
                if (presenzaErrore)
                {
                    CreaEsitoErroreRete(chiaveSoggetto, $"Il server non è in grado di soddisfare la richiesta; questa richiesta è stata accodata per essere riprovata più tardi.");
                    // The unit is recorded as an error now and queued; a later retry adds another
                    // outcome under the same key.
                    _listaDaRiprovare.Add(uiItem);
                    return false;
                }

                // Qui siamo sulla pagina "Elaborazione scelta" - Nel Comune di X non sono stati trovati immobili per il soggetto... 
                string textElaborazione = await browserHost.GestoreBrowser.getTextContent(".riepilogo");
                string descrComune = CUtility.SubstringBetween(textElaborazione, "Comune: ", "Codice fiscale:", false);
                // A "no information found" page gives a warning, not an error, and returns without
                // clicking 'Nuova ricerca'; the next unit reloads the new-search page anyway.
                if (await browserHost.GestoreBrowser.CercaTestoInHtml("Nessuna informazione trovata a fronte della richiesta inoltrata."))
                {
                    string messaggio = "Nel comune di " + descrComune + " non sono stati trovati immobili/fabbricati riconducibili al soggetto.";
                    esitoOperazione.AggiungiEsitoSoggetto(chiaveSoggetto,
                                EsitoOperazioneEnum.avviso,
                                TipoErroreEnum.FoglioParticellaNonTrovati,
                                messaggio + debugString, false, "", OperazioneSuFileEnum.Apri);

                    return false;
                }

                // Anagrafica individuata
                if (!await browserHost.GestoreBrowser.WaitForVisibility("form[name='soggettoForm']", 30))
                {
                    CreaEsitoErroreRete(chiaveSoggetto, "Impossibile accedere alla pagina 'Risultanze Catastali', non trovata tabella 'Risultanze Catastali'");
                    return false;
                }

                // Only a short 5-second wait is used here. No #idSoggSelez radio button means no
                // subject holds property in that municipality, and that is recorded as an error.
                if (!await browserHost.GestoreBrowser.WaitForVisibility("#idSoggSelez", 5))
                {
                    CEsitoSoggetto esCatSogg = esitoOperazione.AggiungiEsitoSoggetto(chiaveSoggetto, EsitoOperazioneEnum.errore, TipoErroreEnum.DatiCatastaliNonTrovati,
                        "Nel Catasto Nazionale per il codice fiscale " + uiItem.cf_proprietario + " non sono stati trovati " +
                        "immobili/terreni nel comune di " + descrComune,
                        false, "", OperazioneSuFileEnum.Apri);

                    Logga("La ricerca non ha prodotto risultati. non trovato id #idSoggSelez", LogGravitaEnum.dettagliato);
                    browserHost.SegnalaAnomalia(esCatSogg.descrizione);
                    return false;
                }

                // ExecuteScriptAsync returns the JSON form of the result, so a count such as 2
                // comes back as "2" and parses directly.
                string scriptContaRisultati = "document.querySelectorAll(\"#idSoggSelez\").length";
                string risultatoScript = await browserHost.GestoreBrowser.getBrowser().CoreWebView2.ExecuteScriptAsync(scriptContaRisultati);
                int numeroRisultati = 0;
                if (!int.TryParse(risultatoScript, out numeroRisultati))
                {
                    CreaEsitoErroreRete(chiaveSoggetto, "Non riuscito conteggio posizioni catastali anagrafiche (#idSoggSelez)");
                    return false;
                }
                // Collects the rows of every listed subject; any page failure there has already
                // recorded an outcome, so this method just returns.
                var (esitoTabella , tabella) = await OttieniTabellaDatiCatastali(uiItem, chiaveSoggetto, debugString,
                    rifCatastaleRicerca, numeroRisultati);
                if(!esitoTabella) { return false; }
				// A row matches when its foglio passes VerificaFoglio and particella and sub are
				// equal; riga is the first match and tabellaFPS holds all matches, which are
				// attached to the outcome.
				var riga = tabella
					.Where(x => x.VerificaFoglio(uiItem) && x.particella == uiItem.particella && x.sub == uiItem.sub)
					.FirstOrDefault();
				var tabellaFPS = tabella.Where(x => x.VerificaFoglio(uiItem) && x.particella == uiItem.particella && x.sub == uiItem.sub).ToList();

				if (riga != null)
				{
					// Shares are summed over all matching rows, because several subjects can list
					// the same unit. For example, rows of 50 and 25 give 75, which is then
					// compared exactly with the management system's share.
					decimal sommaPercentuali = 0;
                    sommaPercentuali = tabella.Where(x =>  x.VerificaFoglio(uiItem) && x.particella == uiItem.particella && x.sub == uiItem.sub)
                        .Sum(x => x.percentuale_proprieta);

					// Only the first matching row's percentage parsing outcome is checked. If it
					// failed, that error is recorded instead of the share comparison.
					if (riga.esito_calcolo_percentuale.esito != EsitoOperazioneEnum.ok)
					{
						var eSott =  esitoOperazione.AggiungiEsitoSoggetto(chiaveSoggetto, riga.esito_calcolo_percentuale.esito, riga.esito_calcolo_percentuale.codiceErrore,
							riga.esito_calcolo_percentuale.descrizione, false, "", OperazioneSuFileEnum.Apri);
                        eSott.datoAggiuntivo = tabellaFPS;
                        browserHost.SegnalaAnomalia(eSott.descrizione);
					}
					else if (sommaPercentuali == uiItem.percentuale_proprieta)
					{
						esitoOperazione.AggiungiEsitoSoggetto(chiaveSoggetto, EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito,
												"Dati presenti nel gestionale corrispondenti a quelli del Catasto Nazionale." + debugString, true, "", OperazioneSuFileEnum.Apri)
                                                .datoAggiuntivo = tabellaFPS;
					}
					else
					{
						esitoOperazione.AggiungiEsitoSoggetto(chiaveSoggetto, EsitoOperazioneEnum.avviso, TipoErroreEnum.DatiCatastaliOkMaDiversaPercProprieta,
							"La percentuale presente nei dati del Catasto Nazionale " + $"({sommaPercentuali}%) è diversa da quella indicata nel gestionale " + $"({uiItem.percentuale_proprieta}%)" + debugString, true, "", OperazioneSuFileEnum.Apri)
													.datoAggiuntivo = tabellaFPS;
					}
				}
				else
				{
					// With no exact match, the checks narrow step by step: first same foglio and
					// particella but another sub, then same foglio and sub, then same particella
					// and sub, and finally not found.
					var countSoloFoglioParticella = tabella.Where(x => x.VerificaFoglio(uiItem) && x.particella == uiItem.particella && x.sub != uiItem.sub).Count();
					tabellaFPS = tabella.Where(x => x.VerificaFoglio(uiItem) && x.particella == uiItem.particella && x.sub != uiItem.sub).ToList();

					// Exactly one other sub on the same foglio and particella: the message names
					// that sub.
					if (countSoloFoglioParticella == 1)   // non ho trovato record con anche sub!= null hanno cf , particella, foglio  e diverso sub
					{
						esitoOperazione.AggiungiEsitoSoggetto(chiaveSoggetto, EsitoOperazioneEnum.avviso, TipoErroreEnum.FoglioParticellaOkSubalternoDiverso,
							"Nel Catasto Nazionale per questo codice fiscale (" + uiItem.cf_proprietario + ") è stato trovato un immobile/terreno con subalterno " +
							tabellaFPS.FirstOrDefault().sub + " mentre nel gestionale il subalterno è indicato come " + uiItem.sub + "." + debugString,
                                    true, "", OperazioneSuFileEnum.Apri).datoAggiuntivo = tabellaFPS;
					}
					else if (countSoloFoglioParticella > 1)
					{
						esitoOperazione.AggiungiEsitoSoggetto(chiaveSoggetto, EsitoOperazioneEnum.avviso, TipoErroreEnum.FoglioParticellaOkSubalternoDiverso,
							"Tra i subalterni presenti nel Catasto Nazionale (" + string.Join(", ", tabellaFPS.Select(p => p.sub)) + ") nessuno corrisponde a quello presente nel gestionale " + uiItem.sub + "." + debugString,
                                    true, "", OperazioneSuFileEnum.Apri).datoAggiuntivo = tabellaFPS;
                    }
					else if (countSoloFoglioParticella == 0)   // non ho trovato neanche record con solo sub
					{
						// No row shares foglio and particella, so the next check looks for the
						// same sub on the same foglio with any particella.
						countSoloFoglioParticella = tabella.Where(x =>  x.VerificaFoglio(uiItem) && x.sub == uiItem.sub).Count();
						tabellaFPS = tabella.Where(x =>  x.VerificaFoglio(uiItem) && x.sub == uiItem.sub).ToList();
						// A count of 0 or more than 1 goes on to the next check; only a single hit
						// is reported as a differing particella.
						if (countSoloFoglioParticella == 1) // Subalterno presente in catasto ma su una particella diversa
						{
							esitoOperazione.AggiungiEsitoSoggetto(chiaveSoggetto, EsitoOperazioneEnum.avviso, TipoErroreEnum.ParticellaDiversa,
								"Nel Catasto Nazionale per questo codice fiscale (" + uiItem.cf_proprietario + ") è stato trovato un immobile/terreno con particella " +
								tabellaFPS.FirstOrDefault().particella + " mentre nel gestionale la particella è indicata come " + uiItem.particella + "." + debugString,
                                        false, "", OperazioneSuFileEnum.Apri)
                                                .datoAggiuntivo = tabella;
						}
						else
						{
							// The last check looks for the same particella and sub with any
							// foglio.
							countSoloFoglioParticella = tabella.Where(x =>  x.particella == uiItem.particella && x.sub == uiItem.sub).Count();
							tabellaFPS = tabella.Where(x => x.particella == uiItem.particella && x.sub == uiItem.sub).ToList();
							if (countSoloFoglioParticella == 1) // Subalterno sulla particella indicata, ma foglio diverso
							{
								var r = tabellaFPS.FirstOrDefault();
								// A non-null value means a comparison through the sezione field
								// was also tried, and the message then mentions it.
								string valoreConfronto = r.ValoreConfrontoFoglioConSezione(uiItem);
								string textAggiunta = valoreConfronto == null ? "" : $" (tentato anche il confronto, in base al campo sezione \"{uiItem.sezione}\" del gestionale, come \"{valoreConfronto}\", anch'esso diverso dal foglio del Catasto)";
								esitoOperazione.AggiungiEsitoSoggetto(chiaveSoggetto, EsitoOperazioneEnum.avviso, TipoErroreEnum.FoglioDiverso,
									"Nel Catasto Nazionale per questo codice fiscale (" + uiItem.cf_proprietario + ") è stato trovato un immobile/terreno con foglio " + r.foglio +
									" mentre nel gestionale il foglio è indicato come " + uiItem.foglio + textAggiunta + "." + debugString,
                                        false, "", OperazioneSuFileEnum.Apri)
                                                .datoAggiuntivo = tabella;
							}
							else // Record non trovato
							{
								// Nothing matched at any level, so the message quotes the searched
								// reference built at the start of this method.
								esitoOperazione.AggiungiEsitoSoggetto(chiaveSoggetto, EsitoOperazioneEnum.avviso, TipoErroreEnum.FoglioParticellaNonTrovati,
									"Nel Catasto Nazionale questo codice fiscale (" + uiItem.cf_proprietario + ") non risulta associato ad un immobile/terreno" +
									" con questi dati catastali " + rifCatastaleRicerca + "." + debugString,
                                        false, "", OperazioneSuFileEnum.Apri)
                                                .datoAggiuntivo = tabella;
							}
						}
					}
				}
				// Returns to a new search; if the button is missing, an outcome is recorded and
				// the unit returns false.
				if (!await ClickSuNuovaRicerca(chiaveSoggetto))
				{
					return false;
				}

			}
            catch(Exception ex)
            {
                // Any exception is reported as an anomaly and the unit counts as failed, without a
                // per-subject outcome.
                SegnalaAnomalia($"Errore imprevisto in {nameof(ElaboraUnitaImmobiliare)} {ex}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Initialises the browser, logs in, selects the administrator user type and opens the
        /// lookup start page; any failure there ends the whole run with an error. Afterwards it
        /// processes units one by one, reporting progress, and retries queued units after each
        /// condominium.
        /// </summary>
        private async Task<CEsitoOperazione> NavigazioneVerificaCatasto()
        {
            await InizializzaWebBrowser("https://portale.agenziaentrate.gov.it/PortaleWeb/home");
            Logga("Esegui login se necessario", LogGravitaEnum.dettagliato);
            // The second argument is passed as true; a non-ok login ends the run and reports the
            // login description.
            CEsitoOperazione esitoLogin = await gestoreLogin.EseguiLoginSeNecessario(loginData, true);
            if (esitoLogin.esito != EsitoOperazioneEnum.ok)
            {
                esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin, esitoLogin.descrizione, "");
                browserHost.SegnalaAnomalia(esitoOperazione.descrizione);
                return esitoOperazione;
            }
            if (!await gestoreLogin.SelezionaTipoUtenzaAmministratore())
            {
                esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, esitoLogin.descrizione, "");
                browserHost.SegnalaAnomalia(esitoOperazione.descrizione);
                return esitoOperazione;
            }
            Logga("Inizio procedura Verifiche dati catastali", LogGravitaEnum.dettagliato);
            // Set to ok after login so that the per-unit outcomes decide the final result.
            esitoOperazione.esito = EsitoOperazioneEnum.ok;
            // Condominium-level outcomes use this key, which is empty before the first unit and
            // afterwards holds the id of the most recent unit.
            string chiaveSoggetto = "";
            int counterCondomini = 0;
            int counterUIGlobali = 0;
            // These totals drive the progress percentages. Validazione guarantees at least one
            // condominium, and unit progress is reported only inside a non-empty unit loop, so
            // neither division sees zero.
            int totaleUIGlobali = _richiestaVerificaDatiCatastali.Sum(x => x.listaUI.Count);
            int totaleCondomini = _richiestaVerificaDatiCatastali.Count;

            if (!await NavigaInizioRichiestaCatasto())
            {
                esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore,
                    TipoErroreEnum.erroreNavigazioneSitoAdE,
                    "Impossibile accedere alla pagina iniziale delle consultazioni catastali", "");
                return esitoOperazione;
            }

            foreach (CDatiCatastali_Richiesta condominio in _richiestaVerificaDatiCatastali)
            {
                counterCondomini++;
                // Cancellation between condominiums records one interruption and stops the outer
                // loop.
                if (cancellationToken.IsCancellationRequested)
                {
                    CEsitoSoggetto esito = esitoOperazione.AggiungiEsitoSoggetto(chiaveSoggetto,
                       EsitoOperazioneEnum.errore,
                       TipoErroreEnum.erroreNavigazioneSitoAdE,
                       "Procedura interrotta dall'utente",
                       false, "", OperazioneSuFileEnum.Apri);
                    browserHost.SegnalaAnomalia(esito.descrizione);
                    break;
                }
                if (progress != null)
                {
                    // Integer division: condominium 3 of 8 reports 300 / 8 = 37 percent.
                    progress.Report(new CProgressoElaborazione
                    {
                        NumeroElemento = counterCondomini,
                        PercentualeAvanzamento = (Int32)(counterCondomini * 100 / totaleCondomini),
                        TotaleElementi = totaleCondomini,
                        OggettoElaborato = condominio
                    }
                    );
                }

                // A condominium that fails its own validation is recorded and its units are
                // skipped.
                CEsitoSoggetto esitoValidazione = condominio.Validazione();
                if (esitoValidazione.esito != EsitoOperazioneEnum.ok)
                {
                    CEsitoSoggetto esito = esitoOperazione.AggiungiEsitoSoggetto(chiaveSoggetto, esitoValidazione.esito,
                        esitoValidazione.codiceErrore, esitoValidazione.descrizione, false, "", OperazioneSuFileEnum.Apri);
                    browserHost.SegnalaAnomalia(esito.descrizione);
                    continue;
                }
                Logga("Elaborazione condominio " + condominio.cf_condominio + " (id=" + condominio.id_condominio + ")", LogGravitaEnum.per_utente);
                foreach (var uiItem in condominio.listaUI)
                {
                    chiaveSoggetto = uiItem.id_richiesta;
                    // Cancellation here only breaks the unit loop; the outer loop sees the token
                    // at its next iteration and stops there.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        AggiungiSottoEsitoErrore(chiaveSoggetto, TipoErroreEnum.erroreNavigazioneSitoAdE,
                                "Procedura interrotta dall'utente", true, "");
                        break;
                    }
                    // The counter increases before unit validation, so skipped units still advance
                    // the progress count.
                    counterUIGlobali++;
                    CEsitoSoggetto esitoValidazioneUI = uiItem.Validazione();
                    if (esitoValidazioneUI.esito != EsitoOperazioneEnum.ok)
                    {
                        CEsitoSoggetto esito = esitoOperazione.AggiungiEsitoSoggetto(chiaveSoggetto, esitoValidazioneUI.esito,
                            esitoValidazioneUI.codiceErrore, esitoValidazioneUI.descrizione, false, "", OperazioneSuFileEnum.Apri);
                        browserHost.SegnalaAnomalia(esito.descrizione);
                        continue;
                    }
                    if (progress != null)
                    {
                        progress.Report(new CProgressoElaborazione
                        {
                            NumeroElemento = counterUIGlobali,
                            PercentualeAvanzamento = (Int32)(counterUIGlobali * 100 / totaleUIGlobali),
                            TotaleElementi = totaleUIGlobali,
                            OggettoElaborato = uiItem
                        }
                        );
                    }
                    // The result is not used; the unit has already written its outcome into
                    // esitoOperazione.
                    await ElaboraUnitaImmobiliare(uiItem, condominio);
                }
                // The queue is copied and then cleared, so units that fail again are re-queued for
                // the next pass instead of growing the list being iterated. Retries are processed
                // with the current condominium.
                if (_listaDaRiprovare.Count > 0)
                {
                    Logga($"Ulteriore tentativo di cercare dati di {_listaDaRiprovare.Count} fabbricati/terreni", LogGravitaEnum.dettagliato);
                    List<CDatiCatastaliUI_Richiesta> listaDaRiprovare = new List<CDatiCatastaliUI_Richiesta>(_listaDaRiprovare);
                    _listaDaRiprovare.Clear();
                    foreach (CDatiCatastaliUI_Richiesta uiDaRiprovare in listaDaRiprovare)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            AggiungiSottoEsitoErrore(chiaveSoggetto, TipoErroreEnum.erroreNavigazioneSitoAdE,
                            "Procedura interrotta dall'utente", true, "");
                            break;
                        }
                        await ElaboraUnitaImmobiliare(uiDaRiprovare, condominio);
                    }
                }
            }
            // Tells the browser manager that the work is finished, after both the normal loop and
            // a cancellation break.
            browserHost.GestoreBrowser.OnLavoroCompletato(null);

            return esitoOperazione;
        }

        /// <summary>
        /// Waits up to 30 seconds for the 'Nuova ricerca' button and clicks it; if the button is
        /// missing, an error outcome is recorded and false is returned.
        /// </summary>
        private async Task<bool> ClickSuNuovaRicerca(string chiaveSoggetto) 
        { 
            if(!await browserHost.GestoreBrowser.WaitForVisibility("input[type='submit'][value='Nuova ricerca']", 30))
            {
                CreaEsitoErroreRete(chiaveSoggetto, "Non trovato pulsante 'Nuova ricerca' per effettuare una nuova ricerca");
                return false;
            }
            await browserHost.GestoreBrowser.querySelectorAllClick("input[type='submit'][value='Nuova ricerca']");
            return true;
        }
        /// <summary>
        /// Same pattern as ClickSuNuovaRicerca, for the button that leads back from a property
        /// table to the subject list.
        /// </summary>
        private async Task<bool> ClickSuTornaAiSoggetti(string chiaveSoggetto)
        {
            if (!await browserHost.GestoreBrowser.WaitForVisibility("input[type='submit'][value='Torna ai soggetti']", 30))
            {
                CreaEsitoErroreRete(chiaveSoggetto, "Non trovato pulsante 'Torna ai soggetti'");
                return false;
            }
            await browserHost.GestoreBrowser.querySelectorAllClick("input[type='submit'][value='Torna ai soggetti']");
            return true;
        }

        /// <summary>
        /// Fills the tax code from the request and reads surname, name, birthplace and birth date
        /// from the cells marked header2 to header5, removing double quotes. Any exception, such as
        /// a null text, is reported and gives (false, null).
        /// </summary>
        private async Task<(bool esitoOK , CDatiAnagrafici dati)> CompletaDatiAnagrafici(CDatiCatastaliUI_Richiesta uiItem, int indice)
        {
            CDatiAnagrafici datiAnagrafici = new CDatiAnagrafici();
            try
            {
                datiAnagrafici.codice_fiscale = uiItem.cf_proprietario;
                datiAnagrafici.cognome = await browserHost.GestoreBrowser.getTextContent($"td[headers='header2']");
                datiAnagrafici.nome = await browserHost.GestoreBrowser.getTextContent($"td[headers='header3']");
                datiAnagrafici.luogo_di_nascita = await browserHost.GestoreBrowser.getTextContent($"td[headers='header4']");
                datiAnagrafici.data_di_nascita = await browserHost.GestoreBrowser.getTextContent($"td[headers='header5']");
                datiAnagrafici.cognome = datiAnagrafici.cognome.Replace("\"", "");
                datiAnagrafici.nome = datiAnagrafici.nome.Replace("\"", "");
                datiAnagrafici.luogo_di_nascita = datiAnagrafici.luogo_di_nascita.Replace("\"", "");
                datiAnagrafici.data_di_nascita = datiAnagrafici.data_di_nascita.Replace("\"", "");

            }
            catch (Exception ex)
            {
                SegnalaAnomalia($"Errore imprevisto in {nameof(CompletaDatiAnagrafici)} {ex}");
                return (false , null);
            }
            return (true , datiAnagrafici);
        }
        /// <summary>
        ///  ritorna la lista di righe  
        /// </summary>
        /// <param name="uiItem"></param>
        /// <param name="chiaveSoggetto"></param>
        /// <param name="debugString"></param>
        /// <param name="rifCatastaleRicerca"></param>
        /// <returns>  true se esito ok </returns>
        private async Task<(bool esitoOK , List<CRigaTabellaCatasto> tabella)> OttieniTabellaDatiCatastali(CDatiCatastaliUI_Richiesta uiItem,
            string chiaveSoggetto, string debugString,
            string rifCatastaleRicerca, int numeroRisultati)
        {

            // Rows from every subject selection are gathered here; for example, two subjects with
            // 3 and 2 rows give 5 rows.
            List<CRigaTabellaCatasto> tabella = new List<CRigaTabellaCatasto>();
            // numeroRisultati is the radio count read by the caller; each pass starts from, and
            // returns to, the subject list.
            for (int i = 0; i < numeroRisultati; i++)
            { 
                // The subject list must be visible again before the next subject is read.
                await browserHost.GestoreBrowser.WaitForVisibility("#idSoggSelez", 30);
                var datiAnagrafici = await CompletaDatiAnagrafici(uiItem, indice: i);
                // Checks the i-th radio button; i is an integer, so no escaping is needed.
                string scriptAffineAnagrafica = "document.querySelectorAll(\'#idSoggSelez\')[||INDICE||].checked = true;";
                scriptAffineAnagrafica = scriptAffineAnagrafica.Replace("||INDICE||", i.ToString());
				await browserHost.GestoreBrowser.getBrowser().CoreWebView2.ExecuteScriptAsync(scriptAffineAnagrafica);
                await browserHost.GestoreBrowser.querySelectorAllClick("input[type='submit'][value='Ricerca']");

                // A missing property table fails the whole call, and rows already gathered are
                // discarded.
                if (!await browserHost.GestoreBrowser.WaitForVisibility("table.listaIsp", 30))
                {
                    CreaEsitoErroreRete(chiaveSoggetto, "La ricerca non ha prodotto risultati. non trovata tabella table.listaIsp", TipoErroreEnum.DatiCatastaliNonTrovati);
                    return (false, null);
                }
                // The footer is awaited as a sign that the table page has finished loading before
                // it is read.
                await browserHost.GestoreBrowser.WaitForVisibility("#page-footer", 30);
                List < CRigaTabellaCatasto > tabellaParziale = await getDatiTabellaCatastale();
                // A null or empty table also fails the whole call, because every listed subject is
                // expected to have rows.
                if (tabellaParziale == null || tabellaParziale.Count == 0)
                {
                    CreaEsitoErroreRete(chiaveSoggetto, "La ricerca non ha prodotto risultati. tabella dati in un formato non corretto o vuota [getDatiTabellaCatastale]", TipoErroreEnum.DatiCatastaliNonTrovati);
                    return (false, null);
                }
                // Subject details are copied onto the rows only if they were read successfully;
                // otherwise the rows keep the values deserialised from the table.
                if(datiAnagrafici.esitoOK)
                {
                    foreach(var riga in tabellaParziale)
                    {
                        riga.codice_fiscale = datiAnagrafici.dati.codice_fiscale;
                        riga.cognome = datiAnagrafici.dati.cognome;
                        riga.nome = datiAnagrafici.dati.nome;
                        riga.luogo_di_nascita = datiAnagrafici.dati.luogo_di_nascita;
                        riga.data_di_nascita = datiAnagrafici.dati.data_di_nascita;
                    }
                }
                tabella.AddRange(tabellaParziale);

                // Returns to the subject list so that the next index can be selected; failure
                // there aborts the call.
                if (!await ClickSuTornaAiSoggetti(chiaveSoggetto))
                {
                    return (false, null);
                }
            }
            // The ownership share is parsed from the titolarita text of each row. On failure, the
            // anomaly is reported and the share is set to 0, while the parsing outcome stays on
            // the row for ElaboraUnitaImmobiliare to check.
            foreach(var riga in tabella)
            {
                CEsitoOperazione<decimal> percProp = CUtilityImportazione.EstraiPercentualeProprieta(riga.titolarita);
                riga.esito_calcolo_percentuale = percProp;
                if (percProp.esito != EsitoOperazioneEnum.ok)
                {
                    browserHost.SegnalaAnomalia(percProp.descrizione);
                    riga.percentuale_proprieta = 0;
                }
                else
                {
                    riga.percentuale_proprieta = percProp.datoAggiuntivo;
                }
            }

            return (true, tabella);
        }
        /// <summary>
        /// Runs a script that turns each data row of the .listaIsp table into an object with ten
        /// text fields, skipping the first row, which is the header. ExecuteScriptAsync returns
        /// that array as JSON, which is then deserialised into rows.
        /// </summary>
        public async Task<List<CRigaTabellaCatasto>> getDatiTabellaCatastale()
        {
            List<CRigaTabellaCatasto> result = new List<CRigaTabellaCatasto>();
            string script = @"
				function tabellaToJson() {
					var table = document.querySelector('.listaIsp');
					var righe = table.getElementsByTagName('tr');
					var dati = [];

					// Cicla attraverso le righe della tabella
					for (var i = 1; i < righe.length; i++) {
						var riga = righe[i];
						var colonne = riga.getElementsByTagName('td');
						var rigaJson = {};

						// Cicla attraverso le colonne della riga e aggiungi i dati all'oggetto JSON
						rigaJson.titolarita = colonne[0].textContent.trim();
						rigaJson.comune = colonne[1].textContent.trim();
						rigaJson.foglio = colonne[2].textContent.trim();
						rigaJson.particella = colonne[3].textContent.trim();
						rigaJson.sub = colonne[4].textContent.trim();
						rigaJson.indirizzo = colonne[5].textContent.trim();
						rigaJson.zona_categoria = colonne[6].textContent.trim();
						rigaJson.classe = colonne[7].textContent.trim();
						rigaJson.consistenza = colonne[8].textContent.trim();
						rigaJson.rendita = colonne[9].textContent.trim();

						// Aggiungi l'oggetto JSON all'array dei dati
						dati.push(rigaJson);
					}

					return dati;
				}


				tabellaToJson();
			";

            // The script's return value is JSON-serialised by the browser, so the array arrives as
            // a JSON string.
            string dati = await browserHost.GestoreBrowser.getBrowser().CoreWebView2.ExecuteScriptAsync(script);

            if (dati != null)
            {
                // With null options, System.Text.Json uses its defaults, so property names are
                // matched case-sensitively and the script's keys must match the property names of
                // CRigaTabellaCatasto exactly.
                result = JsonSerializer.Deserialize<List<CRigaTabellaCatasto>>(dati, (JsonSerializerOptions)null);
            }
            return result;
        }
    }
}
