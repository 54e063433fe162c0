/*
 * Automates the tax agency's fiscal drawer pages on top of the shared browser helpers.
 * AccediCassettoFiscale opens the drawer menu and, for a delegated subject, fills and submits the
 * form that opens the principal's drawer, checking the confirmation banner afterwards.
 * SelezionaTipoUtenzaComeIncaricato switches the portal's working identity to a given tax code
 * through the change-user form. It waits for the page with VerificaSePaginaCaricata and can read
 * the working identity's name with getNomeCondominio. Every step navigates or runs scripts on the
 * one browser owned by the host, so these calls must run one after another.
 */
using SolteDex;
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Security.Policy;
using System.Threading;
using System.Threading.Tasks;
using SolteDex.Classi;

namespace SolteDex.Classi
{
	/// <summary>
	/// Adds the drawer-specific page steps; every result and anomaly still goes through the base
	/// helpers and the host browser.
	/// </summary>
	public class CGestoreCassettoFiscale : CGestoreBase
	{				
		public CGestoreCassettoFiscale(CodicePerDLL.IBrowserHost pBrowserHost):base(pBrowserHost)
		{
            
        }
		#region WEBSCRAPING

		/// <summary>
		/// Funzione utilizzata per accedere al cassetto fiscale prima di chiamare 'ScaricaListaConsultazioni'
		/// La pagina web iniziale è il menù del Cassetto Fiscale dove si può scegliere se consultare il Cassetto Fiscale (utenza) o quello delegato
		/// </summary>
		/// <returns></returns>
		public async Task<CEsitoOperazione> AccediCassettoFiscale(CSoggettoFiscale pSoggettoFiscale, CLoginData pDatiLogin)
		{
			// Local result, separate from the shared esitoOperazione; each failure returns it with
			// the error written in.
			var esito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito);

			// Always reloads the drawer home, so the checks below see the current page state.
			await browserHost.GestoreBrowser.NavigaVersoPagina("https://cassetto.agenziaentrate.gov.it/CassHomeWeb/home");

			//controlla pagina caricata
			string selBottoneAccesso = "a[href='https://cassetto.agenziaentrate.gov.it/cassfisc-web']";
			// The link to the drawer application is the sign that the menu page has loaded; its
			// presence also decides the outcome of the non-delegated path.
			bool okContenitoreCassettoFiscale = await browserHost.GestoreBrowser.WaitForVisibility(selBottoneAccesso);
			// The delegated form is handled only when the menu loaded; if it did not, the code
			// falls through to the generic error at the end.
			if (okContenitoreCassettoFiscale == true && pSoggettoFiscale.accedi_comeEnum == AccediCome_Enum.Delegato)
			{
				//Se c'è il testo contenuto nel body della pagina che indica che c'è una lista consultazioni, 
				//il soggetto è già loggato come delegato e non c'è bisogno di rieffettuare la scelta, ci sta già in pagina
				if (await browserHost.GestoreBrowser.CercaTestoInHtml(pSoggettoFiscale.cf_piva))
				{
					// The tax code found anywhere in the page HTML is taken as proof that this
					// principal's drawer is already open, so the form is skipped.
					Logga($"AccediCassettoFiscale: Accesso a cassetto fiscale di {pSoggettoFiscale.cf_piva} come delegato. Soggetto già loggato.", LogGravitaEnum.dettagliato);
					return esito; //il cassetto del delegato è già in pagina prima dell'accesso al cassetto fiscale. 
				}

				// Button that opens the form for choosing the principal taxpayer.
				string selBottoneCassettoDelegato = "button.btn.btn-info[title='cassetto delegato']";
				okContenitoreCassettoFiscale = await browserHost.GestoreBrowser.WaitForVisibility(selBottoneCassettoDelegato);
				if (!okContenitoreCassettoFiscale)
				{
					return esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, $"AccediCassettoFiscale: Accesso a cassetto fiscale di {pSoggettoFiscale.cf_piva} come delegato. Impossibile trovare l'elemento '{selBottoneCassettoDelegato}' (Cassetto del contribuente delegante) in pagina Cassetto Fiscale.");
				}

				// The click result is not checked here; the waits for the form fields that follow
				// detect whether the form opened.
				await browserHost.GestoreBrowser.querySelectorAllClick(selBottoneCassettoDelegato);  //apro pagina contribuente delegante
				string selCFCliente = "#cf";
				string selBottoneConferma = "button[type='submit']";
				// Only the submit button's visibility decides success; this wait for the tax code
				// field just gives it time to appear.
				await browserHost.GestoreBrowser.WaitForVisibility(selCFCliente);
				if (!await browserHost.GestoreBrowser.WaitForVisibility(selBottoneConferma))
				{
					Logga($"AccediCassettoFiscale: Accesso a cassetto fiscale di {pSoggettoFiscale.cf_piva} come delegato. Impossibile trovare uno degli elementi della form di scelta delegato (cf,codice segreto,bottone conferma)", LogGravitaEnum.dettagliato);
					return esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, $"AccediCassettoFiscale: Accesso a cassetto fiscale di {pSoggettoFiscale.cf_piva} come delegato. Impossibile scegliere dati delegante'.");
				}

				await browserHost.GestoreBrowser.WaitForVisibility(selCFCliente);
				// The field is filled through the framework-aware setter; a plain value assignment
				// might not be picked up by the form.
				if (!await ValorizzaInputAngular(selCFCliente, pSoggettoFiscale.cf_piva))
				{
					Logga($"AccediCassettoFiscale: Accesso a cassetto fiscale di {pSoggettoFiscale.cf_piva} come delegato. Impossibile valorizzare il campo 'codice fiscale delegante'.", LogGravitaEnum.dettagliato);
					return esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, $"AccediCassettoFiscale: Accesso a cassetto fiscale di {pSoggettoFiscale.cf_piva} come delegato. Impossibile valorizzare il campo 'codice fiscale delegante'.");
				}
				// The click helper's boolean result decides whether the form was submitted.
				if (!await browserHost.GestoreBrowser.querySelectorAllClick(selBottoneConferma))
				{
					Logga($"AccediCassettoFiscale: Accesso a cassetto fiscale di {pSoggettoFiscale.cf_piva} come delegato. Impossibile cliccare il bottone 'conferma'.", LogGravitaEnum.dettagliato);
					return esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, $"AccediCassettoFiscale: Accesso a cassetto fiscale di {pSoggettoFiscale.cf_piva} come delegato. Impossibile cliccare il bottone 'conferma'.");
				}

				//dopo la submit mi aspetto un riquadro con un header div recante testo 'sei nel cassetto delegato di <cf delegante>'
				//verifica del testo deve essere nel posto giusto anche per evitare messaggi d'errore tipo: Errore nei parametri inseriti: verificare codice fiscale contribuente e codice di accesso riservato
				if (!await browserHost.GestoreBrowser.WaitForTextInHtml($"sei nel cassetto delegato di:<strong> {pSoggettoFiscale.cf_piva}", 5))
				{
					// When the banner is missing, a visible error box lets the page's own message
					// become the error text; otherwise a generic failure is returned.
					string selErrore = ".alert-danger";
					if (await browserHost.GestoreBrowser.querySelectorAll(selErrore))
					{
						// Reads the error box text with a wait limit of 15.
						string errore = await browserHost.GestoreBrowser.WaitForGetTextContent(selErrore,15);
						return esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, $"La pagina web del sito dell'Agenzia delle Entrate ha segnalato questo errore: {errore}");
					}
					return esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, $"AccediCassettoFiscale: Accesso a cassetto fiscale di {pSoggettoFiscale.cf_piva} come delegato non riuscito.");
				}
				return esito;
			}

			// Reached by the non-delegated path, or when the menu link never appeared: the outcome
			// depends only on whether that link was found.
			esito.esito = (okContenitoreCassettoFiscale) ? EsitoOperazioneEnum.ok : EsitoOperazioneEnum.errore;
			esito.descrizione = (okContenitoreCassettoFiscale) ? "" : "AccediCassettoFiscale: Impossibile trovare l'elemento 'Consultazioni' in pagina Cassetto Fiscale.";
			return esito;
		}

		/// <summary>
		/// Verifica che la pagina sia stata completamente caricata prima di procedere con l'interazione javascript
		/// Il problema di questa pagina è che sostanzialmente rimane bianca per un po' di secondi anche se una parte del caricamento è effettuata velocemente e quindi il controllo WaitForVisibility rileva
		/// correttamente uno dei suoi elementi (cliccabile) ma non sempre la pagina ha completato il caricamento.
		/// </summary>
		/// <param name="pTimeoutSeconds"></param>
		/// <returns></returns>
		public async Task<bool> VerificaSePaginaCaricata(int pTimeoutSeconds = 30)
		{

			// Start time for the timeout, measured with the wall clock.
			DateTime tempoStart = DateTime.Now;
			string risultatoJS = "0";

			// ExecuteScriptAsync returns the child count of the root element as JSON text, so "0"
			// means the page has not rendered its content yet and polling continues.
			while (risultatoJS == "0")
			{
				// Controlla se è stata richiesta l'annullamento
				if (cancellationToken.IsCancellationRequested)
				{
					// When cancellation has been requested, this throws OperationCanceledException
					// to the caller, which StartOperazioneAnnullabile can turn into a warning.
					cancellationToken.ThrowIfCancellationRequested();
					return false;
				}
				// The script reads the children of the element with id root; any count other than
				// 0 ends the loop.
				risultatoJS = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync($@"document.getElementById('root').children.length");

				// Short pause between polls so the loop does not fire scripts back to back.
				await CUtility.AttesaNonBloccante(10);

				// Timeout di sicurezza
				if ((DateTime.Now - tempoStart).TotalSeconds > pTimeoutSeconds)
				{
					// After the timeout (30 seconds by default) an anomaly is reported and false
					// is returned, but the caller below ignores that value.
					SegnalaAnomalia($"Timeout raggiunto durante l'attesa dell'elemento con id root");
					return false;
				}
			}
			Logga($"VerificaSePaginaCaricata risultato figli={risultatoJS}", LogGravitaEnum.dettagliato);
			return true;

		}
		/// <summary>
		/// Switches the working identity to the given tax code; when asked, the returned result
		/// also carries the identity's display name in datoAggiuntivo.
		/// </summary>
		public async Task<CEsitoOperazione> SelezionaTipoUtenzaComeIncaricato(string pCFCondominio, bool pOttieniAncheNome = false)
		{
			CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito);

			Logga("procedura di selezione tipo utenza", LogGravitaEnum.dettagliato);

			// Opens the change-user page; the checks below then confirm the page before the form
			// is touched.
			await browserHost.GestoreBrowser.NavigaVersoPagina("https://portale.agenziaentrate.gov.it/PortaleWeb/cambiautenza");

			// The returned flag is ignored: the heading check that follows decides whether the
			// page is usable.
			await VerificaSePaginaCaricata();

			// Each failed check records a sub-result on the local result without changing its
			// outcome, but returns a new error result carrying only that description.
			if (!await browserHost.GestoreBrowser.WaitForVisibilityText("h1", "textContent", "Cambia utenza di lavoro"))
			{
				CEsitoSoggetto sottoesitoErrore = esito.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile raggiungere la pagina di cambio utenza", false);
				SegnalaAnomalia(sottoesitoErrore.descrizione);
				return new CEsitoOperazione(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito,sottoesitoErrore.descrizione);

			}
			// The "Incaricato" label is present only when this login can act for managed subjects.
			if (!await browserHost.GestoreBrowser.WaitForVisibilityText("label", "textContent", "Incaricato", 10))
			{
				CEsitoSoggetto sottoesitoErrore = esito.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Nella form di selezione tipo utenza non trovata possibilità di scegliere 'incaricato', verificare che il cassetto fiscale sia configurato per poter vedere i soggetti fiscali amministrati", false);
				SegnalaAnomalia(sottoesitoErrore.descrizione);
				return new CEsitoOperazione(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito,sottoesitoErrore.descrizione);
			}
			// The radio input with value 2 is the appointed-user choice; it is checked directly by
			// script just below.
			if (!await browserHost.GestoreBrowser.WaitForVisibility("input[value='2']"))
			{
				CEsitoSoggetto sottoesitoErrore = esito.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Nella form di selezione tipo utenza non trovato checkbox 'incaricato'", false);
				SegnalaAnomalia(sottoesitoErrore.descrizione);
				return new CEsitoOperazione(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito,sottoesitoErrore.descrizione);
			}
			// The radio is checked by direct assignment, with no change event fired.
			string JScode = $@"document.querySelectorAll('input[value=""2""]')[0].checked = true;";
			await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(JScode);

			//testa se la select contiene il cf passato come parametro
			bool trovatoIncaricato = true, trovatoMeStesso = true;
			// Looks for an option whose text is exactly the tax code; the script's last expression
			// is the boolean, so the result arrives as "true" or "false".
			JScode = $@"
                var comboEl = document.getElementById('utenza');
                var trovato = false;
                for (var i = 0; i < comboEl.options.length; i++)
                {{
                    if (comboEl.options[i].text == '<<CFCONDOMINIO>>')
                    {{                                                  
                           trovato = true;
                           break;                                         
                    }}                                                  
                }};                                                        
                trovato;
            ".Replace("<<CFCONDOMINIO>>",pCFCondominio);
			// Only the exact text "false" clears the flag, so any other result, such as an error,
			// keeps it true.
			if (await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(JScode) == "false")
				trovatoIncaricato = false;

			// Second search for the same code followed by " - 000", the form the list uses when
			// the code is shown that way.
			JScode = $@"
                    var comboEl = document.getElementById('utenza');
                    var trovato = false;
                    for (var i = 0; i < comboEl.options.length; i++)
                    {{
                        if (comboEl.options[i].text == '<<CFCONDOMINIO>> - 000')
                        {{                                                  
                               trovato = true;
                               break;                                         
                        }}                                                  
                    }};                                                        
                    trovato;
                    ".Replace("<<CFCONDOMINIO>>", pCFCondominio);
			if (await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(JScode) == "false")
				trovatoMeStesso = false;
			// The subject is rejected only when neither form of the code is in the list.
			if (!trovatoIncaricato && !trovatoMeStesso)
			{
				CEsitoSoggetto sottoesitoErrore = esito.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.soggettoNonCollegato, $"Il soggetto fiscale scelto ( {pCFCondominio} ) non è presente tra gli incaricati disponibili per questa utenza.", false);
				SegnalaAnomalia(sottoesitoErrore.descrizione);
				return new CEsitoOperazione(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito,sottoesitoErrore.descrizione);
			}

			Logga("prima di seleziona soggetto fiscale", LogGravitaEnum.dettagliato);

			// The plain code is preferred; the " - 000" form is used only when that is the only
			// one found, for example searching 12345 with only "12345 - 000" listed selects the
			// latter.
			string cfDaCercare = pCFCondominio;
			if (trovatoMeStesso == true && trovatoIncaricato == false)
				cfDaCercare = $"{pCFCondominio} - 000";

			await browserHost.GestoreBrowser.WaitForVisibility("#utenza");
			// The select value is set with the native setter and a bubbling change event is
			// dispatched, so the page framework registers the selection.
			JScode = $@"
                var element = document.getElementById('utenza');
                var trigger = Object.getOwnPropertyDescriptor(window.HTMLSelectElement.prototype,'value').set;
                trigger.call(element, '<<CFCONDOMINIO>>');
                var event = new Event('change', {{ bubbles: true }});
                element.dispatchEvent(event);
            ".Replace("<<CFCONDOMINIO>>", cfDaCercare);
			// The script result is not checked; the confirmation of the switch comes from the user
			// info check further down.
			await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(JScode);

			// attendi che il destinatario scelto abbia completato la selezione
			await browserHost.GestoreBrowser.WaitForVisibility("#utenza");

			if (!await browserHost.GestoreBrowser.WaitForVisibility("button.btn.btn-primary[type='submit']", 10))
			{
				CEsitoSoggetto sottoesitoErrore = esito.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Nella form di selezione tipo utenza non trovato bottone 'Conferma'", false);
				SegnalaAnomalia(sottoesitoErrore.descrizione);
				return new CEsitoOperazione(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, sottoesitoErrore.descrizione);
			}

			Logga("click su ok...dopo selezione soggetto fiscale", LogGravitaEnum.dettagliato);

			// fai il submit del form di cambio utenza automatico con il click
			JScode = $@"document.querySelectorAll('button.btn.btn-primary[type=""submit""]')[0].click();";
			// The submit click runs through script; its result is not checked.
			await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(JScode);

			// The switch counts as done only when the user info area shows the requested tax code.
			if (!await browserHost.GestoreBrowser.WaitForVisibilityText("#user-info","textContent", pCFCondominio))
			{
				CEsitoSoggetto sottoesitoErrore = esito.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, $"Cambio utenza non riuscito. Verificare funzionamento rete e connettività sito AdE. Soggetto: {pCFCondominio}", false);
				SegnalaAnomalia(sottoesitoErrore.descrizione);
				// While debugging, the browser window is shown so the failed page can be
				// inspected.
				if (CIstanzaScraping.IsDebugging)
					browserHost.MostraFinestraBrowser(false, false);
				return new CEsitoOperazione(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, sottoesitoErrore.descrizione);
			}
			// A failed name lookup does not fail the switch; the name is simply left unset.
			if (pOttieniAncheNome == true)
			{
				CEsitoOperazione esitoMetodo= await getNomeCondominio();
				if(esitoMetodo.esito == EsitoOperazioneEnum.ok)
				{
                    esito.datoAggiuntivo = esitoMetodo.datoAggiuntivo;
                }
			}
			return esito;
		}
		/// <summary>
		/// Ottiene il nome del condominio in uso per il cassetto in uso -- RIEPILOGO UTENZA DI LAVORO
		/// </summary>
		/// <returns></returns>
		public async Task<CEsitoOperazione> getNomeCondominio()
		{
			// Starts as ok; only an exception changes the outcome.
			CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito);

			try
			{			
				//trova nel dom testo 'utenza di lavoro'
				string JScode = $@"
				 function estraiInfoCondominio() {{
                    // Utilizziamo un'espressione regolare per estrarre il nome del condominio e il codice fiscale
	                var testo = document.querySelectorAll(""#user-info-data-container"")[0].textContent;
                    var regex = /Utenza di lavoro:\s*([\s\S]+?)\s*(\d+)/;
                    var match = regex.exec(testo);

                    if (match) {{
                        var nomeCondominio = match[1].trim();
                        var codiceFiscale = match[2];

                        // Restituisci i risultati o esegui ulteriori azioni
                        return nomeCondominio;
                    }} else {{
                        return """";
                    }}
                }}

				estraiInfoCondominio();
			    ";
				// The regular expression takes the lazy text after "Utenza di lavoro:" up to the
				// first run of digits, so "Utenza di lavoro: CONDOMINIO ALFA 12345" yields
				// "CONDOMINIO ALFA"; with no match the script returns an empty string.
				var risultato = await browserHost.GestoreBrowser.getBrowser().CoreWebView2.ExecuteScriptAsync(JScode);
				if (risultato != null)
				{
					// The result is JSON text, so it is deserialized to remove the quotes; a
					// "null" result becomes a null name.
					esito.datoAggiuntivo = System.Text.Json.JsonSerializer.Deserialize<string>(risultato);
				}
			}
			catch (Exception ex)
			{
				// Exceptions turn the local result into an error; the base shared result and
				// anomaly channel are not involved.
				esito.AssegnaEsitoDaEccezione(ex, "getNomeCondominio");
			}
			return esito;
		}
		#endregion

	}
}
