/*
 * Drives an embedded WebView2 browser through the revenue agency's web portal so that a
 * representative's account becomes the assigned manager of each fiscal subject in a list. Where a
 * subject is not yet registered, it requests that subject's PIN instead. AttivaCondomini stores
 * the parameters, runs the authorization and validation checks, and then runs Navigazione as a
 * cancellable operation. Navigazione logs in and selects the administrator account type. It then
 * makes two passes: one over every unprocessed subject, and one over subjects whose PIN request
 * reached the first part of the PIN. Each subject's outcome goes into the shared esitoOperazione,
 * and the Elaborato and RichiestaPINSuperata flags on each request decide what the second pass
 * retries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Text.Json;
using Microsoft.Web.WebView2.Core;
using System.IO;
using System.Threading;
using CodicePerDLL;

namespace SolteDex.Classi
{
	/// <summary>
	/// Per-run state lives in fields: loginData and esitoOperazione come from CGestoreBase, and
	/// listaCondomini and CartellaPdfRichiestaPin are set here. Each public call overwrites them
	/// before navigation starts.
	/// </summary>
	public class CGestoreAssociazioneCondomini : CGestoreBase
	{
		/// <summary>
		/// Built on the same browser host as this class, so its login and page-loaded checks act on
		/// the page that the association steps are driving.
		/// </summary>
		private CGestoreLogin gestoreLogin { get; set; }

		/// <summary>
		/// Replaced by the caller's list on each AttivaCondomini call; the list reference itself is
		/// stored. Validazione rejects a null or empty list, which also keeps the progress
		/// percentage from dividing by zero.
		/// </summary>
		public List<CRichiestaAttivazioneCondominio> listaCondomini { get; set; } = new List<CRichiestaAttivazioneCondominio>();

		/// <summary>
		/// When empty, RichiestaPinSoggetto skips saving the receipt PDF. When it names a folder
		/// that does not exist, the folder is created before printing.
		/// </summary>
		public string CartellaPdfRichiestaPin { get; set; }

		public CGestoreAssociazioneCondomini(IBrowserHost pBrowserHost) : base(pBrowserHost)
		{
			gestoreLogin = new CGestoreLogin(pBrowserHost);
		}

		/// <summary>
		/// Returns the authorization error, a parameter error, an error built from an exception, or
		/// the outcome left by Navigazione. In the last case, per-subject results are recorded as
		/// sub-outcomes rather than in the return flow.
		/// </summary>
		public async Task<CEsitoOperazione> AttivaCondomini(string pUserName, string pCodiceFiscale, string pPassword, string pCodPin, List<CRichiestaAttivazioneCondominio> pCondomini, CancellationToken pCancellationToken, string pUtenteLicenza, string pPasswordLicenza, bool pAttivaGestioneLicenze, bool pMostraBrowser = false, string pCartellaPdfRichiestaPin = "", IProgress<CProgressoElaborazione> pProgress = null)
		{
			try
			{
				if (pMostraBrowser)
				{
					browserHost.MostraFinestraBrowser(false, false);
				}
				// License handling is turned off only when both the license user and password are
				// empty. If just one is given, the caller's flag is kept.
				if (string.IsNullOrEmpty(pUtenteLicenza) && string.IsNullOrEmpty(pPasswordLicenza))
				{
					pAttivaGestioneLicenze = false;
				}
				// General data is set before the login data, and both are set before Validazione,
				// which reads loginData and listaCondomini.
				InizializzaDatiGenerali(pUtenteLicenza, pPasswordLicenza, pAttivaGestioneLicenze, pMostraBrowser, pCancellationToken, pProgress);
				InizializzaDatiLogin(pUserName, pPassword, pCodPin, "");
				// The representative's tax code is assigned directly after InizializzaDatiLogin,
				// whose fourth argument is passed empty.
				loginData.CodiceFiscale = pCodiceFiscale;
				listaCondomini = pCondomini;
				CartellaPdfRichiestaPin = pCartellaPdfRichiestaPin;
				// A failed authorization is returned as is, before any parameter check or
				// navigation.
				CEsitoOperazione eAutorizzazione = browserHost.GestoreBrowser.Autorizzazione();
				if (eAutorizzazione.esito != EsitoOperazioneEnum.ok)
				{
					return eAutorizzazione;
				}
				CEsitoOperazione eValidazione = Validazione();
				if (eValidazione.esito != EsitoOperazioneEnum.ok)
				{
					// The validation's own outcome is embedded in the message through string
					// interpolation, and the error type is always erroreparametriLogin.
					return AssegnaEsitoErrore(TipoErroreEnum.erroreparametriLogin, $"Errore nei parametri di lancio {eValidazione}");
				}
				browserHost.GestoreBrowser.InizioLavoro();
				// The outcome of Navigazione is kept in esitoOperazione and returned after the try
				// block.
				esitoOperazione = await StartOperazioneAnnullabile(Navigazione);
			}
			catch (Exception ex)
			{
				// Any exception from setup or navigation becomes an error outcome tagged with this
				// method's name instead of propagating.
				return AssegnaEsitoDaEccezione(ex, "CGestoreAssociazioneCondomini - AttivaCondomini ");
			}
			return esitoOperazione;
		}

		protected override CEsitoOperazione Validazione()
		{
			CEsitoOperazione cEsitoOperazione = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito);
			// The base result replaces the initial value. When every local check passes, whatever
			// the base returned, error or not, is what the method returns.
			cEsitoOperazione = base.Validazione();
			if (string.IsNullOrEmpty(loginData.UserName))
			{
				return cEsitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin, "Non fornito parametro in ingresso 'Nome Utente'");
			}
			if (string.IsNullOrEmpty(loginData.CodiceFiscale))
			{
				return cEsitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin, "Non fornito parametro in ingresso 'Codice fiscale' del rappresentante");
			}
			if (listaCondomini == null || listaCondomini.Count == 0)
			{
				return cEsitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin, "Non fornito elenco di soggetti fiscali da associare.");
			}
			// With SPID authentication, password and PIN are not needed; otherwise both must be
			// non-empty.
			if (!browserHost.GestoreBrowser.AutenticazioneConSPID)
			{
				if (string.IsNullOrEmpty(loginData.Password))
				{
					return cEsitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin, "Non fornito parametro in ingresso 'Password'");
				}
				if (string.IsNullOrEmpty(loginData.CodicePin))
				{
					return cEsitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin, "Non fornito parametro in ingresso 'Codice Pin'");
				}
			}
			return cEsitoOperazione;
		}

		/// <summary>
		/// Returns true only when the portal's reprint page shows a non-empty answer for this
		/// representative and subject that differs from the subject's own tax code. A missing form
		/// field records an error outcome and returns false. Any other failure just returns false,
		/// so the caller goes on to a fresh request.
		/// </summary>
		private async Task<bool> VerificaSeRichiestaPinGiaFatta(CRichiestaAttivazioneCondominio condominio)
		{
			string script = "";
			await browserHost.GestoreBrowser.NavigaEAttendiPagina("https://telematici.agenziaentrate.gov.it/Abilitazione/IRistampaPNF.jsp", 30);
			if (!await browserHost.GestoreBrowser.WaitForVisibility("#codFisc"))
			{
				CEsitoSoggetto cEsitoSoggetto = esitoOperazione.AggiungiEsitoSoggetto(condominio.CodiceFiscaleCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Non trovato campo 'Codice Fiscale del Rappresentante' nella pagina 'Ristampa' del sito Fisconline", pForzaInserimento: true);
				SegnalaAnomalia(cEsitoSoggetto.descrizione);
				return false;
			}
			// The placeholders are replaced by plain text substitution inside double-quoted
			// JavaScript string literals, and the script submits the form right after filling both
			// inputs.
			script = "\r\n\t\t\t\t\t\tdocument.querySelectorAll(\"input[name='codFisc']\")[0].value = \"<#CFAmministratore#>\";\r\n\t\t\t\t\t\tdocument.querySelectorAll(\"input[name='soc']\")[0].value = \"<#CFCondominio#>\";\r\n\t\t\t\t\t\tdocument.querySelectorAll(\"input[type='submit']\")[0].click();\r\n\t\t\t\t\t";
			script = script.Replace("<#CFAmministratore#>", loginData.CodiceFiscale);
			script = script.Replace("<#CFCondominio#>", condominio.CodiceFiscaleCondominio);
			await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(script);
			// The short pause gives the submit time to start loading the answer page before
			// visibility is polled.
			await Task.Delay(500);
			if (!await browserHost.GestoreBrowser.WaitForVisibility(".formrisp"))
			{
				return false;
			}
			// Reads the second .formrisp element and strips newlines and tabs before trimming. The
			// check on length only guards against there being no .formrisp element at all.
			script = "\r\n\t\t\t\t\t\tvar testoRichiesta = '';\r\n\t\t\t\t\t\tif ( document.querySelectorAll('.formrisp').length > 0 ) {\r\n\t\t\t\t\t\t\ttestoRichiesta = document.querySelectorAll('.formrisp')[1].textContent;\r\n\t\t\t\t\t\t\ttestoRichiesta = testoRichiesta.replace(/\\n/g, '').replace(/\\t/g, '').trim();\r\n\t\t\t\t\t\t}\r\n\t\t\t\t\t\ttestoRichiesta;\r\n\t\t\t\t\t";
			// ExecuteScriptAsync returns the script's last value encoded as JSON, so it is
			// deserialized to get the plain string.
			string text = JsonSerializer.Deserialize<string>(await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(script));
			// For example, if the answer text is just the subject's tax code after trimming, no
			// earlier request is counted. The same holds for empty or whitespace-only text.
			if (text == null || text.Trim().Length == 0 || text.Trim() == condominio.CodiceFiscaleCondominio)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Runs the portal's PIN request flow for one subject. It first checks for an earlier
		/// request, then for an existing registration. If neither is found, it submits the request
		/// and saves the receipt as a PDF in CartellaPdfRichiestaPin, when one is given. Every exit that adds an
		/// outcome uses pForzaInserimento.
		/// </summary>
		private async Task<bool> RichiestaPinSoggetto(CRichiestaAttivazioneCondominio condominio)
		{
			bool result = false;
			string script = "";
			string strResult = "";
			// An earlier request counts as success and adds an ok outcome, so no second request is
			// submitted.
			if (await VerificaSeRichiestaPinGiaFatta(condominio))
			{
				esitoOperazione.AggiungiEsitoSoggetto(condominio.CodiceFiscaleCondominio, EsitoOperazioneEnum.ok, TipoErroreEnum.condominioGiaAssociato, "Per il soggetto fiscale " + condominio.CodiceFiscaleCondominio + " e per il rappresentante " + loginData.CodiceFiscale + " è già stata inviata la richiesta del PIN", pForzaInserimento: true);
				return true;
			}
			await browserHost.GestoreBrowser.NavigaEAttendiPagina("https://telematici.agenziaentrate.gov.it/Abilitazione/Fisconline.jsp", 30);
			if (!await browserHost.GestoreBrowser.WaitForVisibility("#soc"))
			{
				CEsitoSoggetto cEsitoSoggetto = esitoOperazione.AggiungiEsitoSoggetto(condominio.CodiceFiscaleCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Non riuscito il caricamento della pagina https://telematici.agenziaentrate.gov.it/Abilitazione/Fisconline.jsp in cui registrare il PIN del soggetto fiscale", pForzaInserimento: true);
				SegnalaAnomalia(cEsitoSoggetto.descrizione);
				return false;
			}
			// Both checkboxes must be ticked before the submit on the first registration page; the
			// next page is recognised by the representative's code field.
			script = "\r\n\t\t\t\tdocument.querySelectorAll(\"#soc\")[0].checked = true;\r\n\t\t\t\tdocument.querySelectorAll(\"#informativa\")[0].checked = true;\r\n\t\t\t\tdocument.querySelectorAll(\"input[type = 'submit']\")[0].click();\r\n\t\t\t";
			await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(script);
			if (!await browserHost.GestoreBrowser.WaitForVisibility("input[name='codFiscRappr']"))
			{
				CEsitoSoggetto cEsitoSoggetto2 = esitoOperazione.AggiungiEsitoSoggetto(condominio.CodiceFiscaleCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Non riuscito il caricamento della pagina https://telematici.agenziaentrate.gov.it/Abilitazione/Fisconline.jsp in cui registrare il PIN del soggetto fiscale", pForzaInserimento: true);
				SegnalaAnomalia(cEsitoSoggetto2.descrizione);
				return false;
			}
			// The representative's code and PIN are rechecked here because under SPID, Validazione
			// does not require the PIN.
			if (string.IsNullOrEmpty(loginData.CodiceFiscale) || string.IsNullOrEmpty(loginData.CodicePin))
			{
				CEsitoSoggetto cEsitoSoggetto3 = esitoOperazione.AggiungiEsitoSoggetto(condominio.CodiceFiscaleCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Per la richiesta del PIN del soggetto fiscale sono necessari: Il codice fiscale ed il PIN del rappresentante. Verifica che questi dati siano stati compilati nella sezione relativa alle credenziali AdE", pForzaInserimento: true);
				SegnalaAnomalia(cEsitoSoggetto3.descrizione);
				return false;
			}
			// The representative's code and PIN are written by two separate scripts, followed by a
			// pause before the submit click.
			script = "\r\n\t\t\t\tdocument.querySelectorAll(\"input[name='codFiscRappr']\")[0].value = \"<#cfAmministratore#>\";".Replace("<#cfAmministratore#>", loginData.CodiceFiscale);
			await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(script);
			script = "document.querySelectorAll(\"input[name='pincode']\")[0].value = \"<#pinCode#>\";";
			script = script.Replace("<#pinCode#>", loginData.CodicePin);
			await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(script);
			await Task.Delay(500);
			script = "document.querySelectorAll(\"input[type='submit']\")[0].click();";
			await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(script);
			await Task.Delay(500);
			// The subject code field appears only after the representative's credentials are
			// accepted, so its absence is reported as a probable wrong PIN.
			if (!await browserHost.GestoreBrowser.WaitForVisibility("input[name='codFisc']"))
			{
				CEsitoSoggetto cEsitoSoggetto4 = esitoOperazione.AggiungiEsitoSoggetto(condominio.CodiceFiscaleCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Durante la procedura di richiesta PIN del condominio in fisconline si è verificato un errore; controllare che il codice PIN dell'amministratore di condominio sia corretto.", pForzaInserimento: true);
				SegnalaAnomalia(cEsitoSoggetto4.descrizione);
				return false;
			}
			script = "\r\n\t\t\t\t\t\tdocument.querySelectorAll(\"input[name='codFisc']\")[0].value = \"<#codFiscCondominio#>\";\r\n\t\t\t\t\t\tdocument.querySelectorAll(\"input[type='submit']\")[0].click();\r\n\t\t\t\t\t";
			script = script.Replace("<#codFiscCondominio#>", condominio.CodiceFiscaleCondominio);
			await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(script);
			await Task.Delay(200);
			// Counts the paragraphs whose lower-cased text contains the already-registered
			// message; the count is the script's result.
			script = "\r\n\t\t\t\tdebugger;\r\n\t\t\t\tconst paragraphs = document.querySelectorAll('p');\r\n\t\t\t\tlet targetElements = [];\r\n\t\t\t\tparagraphs.forEach(paragraph => {\r\n\t\t\t\t\tconsole.log(paragraph.textContent);\r\n\t\t\t\t\tif (paragraph.textContent.toLowerCase().includes(\"Il soggetto e' gia' stato registrato\".toLowerCase())) {\r\n\t\t\t\t\ttargetElements.push(paragraph);\r\n\t\t\t\t\t}\r\n\t\t\t\t});\r\n\t\t\t\ttargetElements.length;\r\n\t\t\t";
			strResult = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(script);
			// The result is the JSON text of a number, so "0" means no matching paragraph. Any
			// other value ends the request as a warning and returns true.
			if (strResult != "0")
			{
				esitoOperazione.AggiungiEsitoSoggetto(condominio.CodiceFiscaleCondominio, EsitoOperazioneEnum.avviso, TipoErroreEnum.condominioGiaAssociato, "il soggetto fiscale " + condominio.CodiceFiscaleCondominio + " risulta già registrato in fisconline per il rappresentante legale " + loginData.CodiceFiscale, pForzaInserimento: true);
				return true;
			}
			if (!await browserHost.GestoreBrowser.WaitForVisibility("input[type='submit']"))
			{
				CEsitoSoggetto cEsitoSoggetto5 = esitoOperazione.AggiungiEsitoSoggetto(condominio.CodiceFiscaleCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Si è verificato un errore durante la richiesta del PIN del soggetto fiscale.", pForzaInserimento: true);
				SegnalaAnomalia(cEsitoSoggetto5.descrizione);
				return false;
			}
			// The request is submitted only after the page shows the explanatory text that opens
			// the request form.
			if (!await browserHost.GestoreBrowser.WaitForVisibilityText("p", "textContent", "La domanda che sta presentando, se accettata, le permetterà di accedere"))
			{
				CEsitoSoggetto cEsitoSoggetto6 = esitoOperazione.AggiungiEsitoSoggetto(condominio.CodiceFiscaleCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreRichiestaPin, "Impossibile completare la procedura di richiesta PIN", pForzaInserimento: true);
				SegnalaAnomalia(cEsitoSoggetto6.descrizione);
				return false;
			}
			script = "\r\n\t\t\t\t\t\tdocument.querySelectorAll(\"input[type='submit']\")[0].click();\r\n\t\t\t\t\t";
			strResult = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(script);
			await Task.Delay(1000);
			// The portal can still report the subject as registered after the final submit. The
			// PDF path is then cleared, so the later association outcome attaches no receipt.
			if (await browserHost.GestoreBrowser.CercaTestoInHtml("Il soggetto e' gia' stato registrato"))
			{
				condominio.NomeFilePdfRichiestaPin = "";
				esitoOperazione.AggiungiEsitoSoggetto(condominio.CodiceFiscaleCondominio, EsitoOperazioneEnum.avviso, TipoErroreEnum.erroreRichiestaPin, "Il pin del soggetto fiscale è già stato registrato", pForzaInserimento: true);
				return true;
			}
			string pTesto = "La prima parte del Codice PIN per utilizzare \ni servizi dell'Agenzia delle Entrate è";
			if (await browserHost.GestoreBrowser.CercaTestoInHtml(pTesto))
			{
				// Set as soon as the first-part text is found, before the PIN is read or the PDF
				// is saved. This flag alone puts the subject into the second pass of Navigazione.
				condominio.RichiestaPINSuperata = true;
				// The second strong element on the receipt page is read. The raw JSON result is
				// checked, so "null" or any text containing ATTENZIONE goes to the failure branch.
				script = "document.querySelectorAll(\"strong\")[1].textContent;";
				strResult = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(script);
				if (strResult != "null" && !strResult.Contains("ATTENZIONE"))
				{
					string text = JsonSerializer.Deserialize<string>(strResult);
					text = text.Trim();
					Logga("Registrato soggetto fiscale " + condominio.CodiceFiscaleCondominio + " per il rappresentante legale " + loginData.CodiceFiscale + " La prima parte del PIN è stata ottenuta", LogGravitaEnum.successo);
					string cartellaPdfRichiestaPin = CartellaPdfRichiestaPin;
					if (string.IsNullOrEmpty(cartellaPdfRichiestaPin))
					{
						return result;
					}
					if (!Directory.Exists(cartellaPdfRichiestaPin))
					{
						Directory.CreateDirectory(cartellaPdfRichiestaPin);
					}
					// The file name is the representative's code, the subject's code and the
					// current local date as yyyyMMdd, joined by underscores, with a .pdf
					// extension.
					string nomeFileCompleto = Path.Combine(cartellaPdfRichiestaPin, loginData.CodiceFiscale + "_" + condominio.CodiceFiscaleCondominio + "_" + DateTime.Now.ToString("yyyyMMdd") + ".pdf");
					await browserHost.GestoreBrowser.getBrowser().CoreWebView2.PrintToPdfAsync(nomeFileCompleto, null);
					// The PDF is confirmed by checking for the file on disk after printing.
					if (!File.Exists(nomeFileCompleto))
					{
						CEsitoSoggetto cEsitoSoggetto7 = esitoOperazione.AggiungiEsitoSoggetto(condominio.CodiceFiscaleCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreRichiestaPin, "La stampa del pdf con il pin non ha prodotto il file:" + nomeFileCompleto, pForzaInserimento: true);
						SegnalaAnomalia(cEsitoSoggetto7.descrizione);
						return false;
					}
					// Stored on the request so that a later successful association in the second
					// pass can attach this file to its outcome.
					condominio.NomeFilePdfRichiestaPin = nomeFileCompleto;
				}
				else
				{
					CEsitoSoggetto cEsitoSoggetto8 = esitoOperazione.AggiungiEsitoSoggetto(condominio.CodiceFiscaleCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreRichiestaPin, "La richiesta della prima parte del PIN è fallita. Con errore:" + strResult, pForzaInserimento: true);
					SegnalaAnomalia(cEsitoSoggetto8.descrizione);
					return false;
				}
			}
			else
			{
				CEsitoSoggetto cEsitoSoggetto9 = esitoOperazione.AggiungiEsitoSoggetto(condominio.CodiceFiscaleCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreRichiestaPin, "La richiesta della prima parte del PIN è fallita. " + strResult, pForzaInserimento: true);
				SegnalaAnomalia(cEsitoSoggetto9.descrizione);
				return false;
			}
			return result;
		}

		/// <summary>
		/// Associates one subject with the representative through the portal's assigned-manager
		/// pages. Every exit except the blank-code one adds an outcome or a log entry. Elaborato
		/// becomes true only for a blank code or a confirmed association, so every other subject
		/// stays eligible for the second pass when RichiestaPINSuperata is set.
		/// </summary>
		private async Task<bool> ElaboraUnCondominio(CRichiestaAttivazioneCondominio condominio)
		{
			string script = "";
			string testo = "";

			string cfCondominio = condominio.CodiceFiscaleCondominio;
			// A blank tax code is marked processed and counted as success, which keeps it out of
			// both passes.
			if (cfCondominio.Trim() == "")
			{
				condominio.Elaborato = true;
				return true;
			}

			CEsitoSoggetto err;
			if ( string.IsNullOrEmpty(loginData.CodiceFiscale) )
			{
				err = esitoOperazione.AggiungiEsitoSoggetto(condominio.CodiceFiscaleCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile procedere senza il codice fiscale del legale rappresentante/incaricato", pForzaInserimento: true);
				SegnalaAnomalia(err.descrizione);
				return false;
			}

			Logga("inizio elaborazione per il soggetto fiscale " + cfCondominio, LogGravitaEnum.per_utente);

			// Each navigation is followed by the login helper's page check, first to the
			// assignments page and then to the representative-management page.
			await browserHost.GestoreBrowser.NavigaEAttendiPagina("https://portale.agenziaentrate.gov.it/PortaleWeb/profilo/incarichi");
			await gestoreLogin.VerificaSePaginaCaricata();
			await browserHost.GestoreBrowser.NavigaEAttendiPagina("https://portale.agenziaentrate.gov.it/PortaleWeb/profilo/incarichi/gestioneRappresentante");
			await gestoreLogin.VerificaSePaginaCaricata();
			if (!await browserHost.GestoreBrowser.WaitForVisibilityText("h1", "textContent", "Funzioni per la gestione degli incaricati (riservate ai rappresentanti legali)"))
			{
				err = esitoOperazione.AggiungiEsitoSoggetto(condominio.CodiceFiscaleCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile raggiungere la pagina 'Profilo utente' / 'Incarichi' / 'Gestisci incaricati' del rappresentante legale.", pForzaInserimento: true);
				SegnalaAnomalia(err.descrizione);
				return false;
			}
			// The value is written through the input prototype's native setter and followed by a
			// bubbling input event. Scripts that listen for input events on the field then see the
			// new value, which a plain assignment may not trigger.
			script = "\r\n\t\t\t\tvar element = document.getElementById('codicefiscale');\r\n\t\t\t\tvar nativeInputValueSetter = Object.getOwnPropertyDescriptor(window.HTMLInputElement.prototype, \"value\").set;\r\n\t\t\t\tnativeInputValueSetter.call(element, '<<cfCondominio>>');\r\n\t\t\t\tvar ev2 = new Event('input', { bubbles: true});\r\n\t\t\t\telement.dispatchEvent(ev2);\r\n\t\t\t".Replace("<<cfCondominio>>", cfCondominio);
			await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(script);
			await browserHost.GestoreBrowser.querySelectorAllWithText("button.btn.btn-primary", "textContent", "Avanti", pEffettuaClick: true);
			string idDomErrore = "div.alert.alert-danger";
			string idDomBottoneAggiungiIncaricato = "button.btn.btn-primary[data-bs-target='#modalAggiungiIncaricato']";
			// Either the add-manager button or the danger alert is accepted here; which one is
			// present is checked next.
			if (!await browserHost.GestoreBrowser.WaitForVisibilityAlternativeValues(idDomBottoneAggiungiIncaricato, idDomErrore))
			{
				err = esitoOperazione.AggiungiEsitoSoggetto(condominio.CodiceFiscaleCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Errore dopo l'inserimento del codice fiscale del soggetto fiscale: non è possibile raggiungere la pagina in cui si specifica l'incaricato", pForzaInserimento: true);
				SegnalaAnomalia(err.descrizione);
				return false;
			}
			// If neither the button nor the alert is found now, control falls through to the
			// info-alert check below, which then records an error.
			if (!await browserHost.GestoreBrowser.querySelectorAll(idDomBottoneAggiungiIncaricato))
			{
				if (await browserHost.GestoreBrowser.querySelectorAll(idDomErrore))
				{
					testo = await browserHost.GestoreBrowser.WaitForGetTextContent(idDomErrore);
					// These messages mean the subject is not registered with the online service,
					// so the branch decides between a PIN request and a warning.
					if (testo.Contains("Nessuna sede trovata per la società indicata") || testo.Contains("L'operazione non è effettuabile perchè la società/l'ente indicati non risultano registrati ai servizi Fisconline o Entratel") || testo.Contains("non risultano registrati ai servizi Fisconline o Entratel"))
					{
                        // In the second pass, a subject whose PIN request already succeeded but
                        // which is still unregistered is only logged and left unprocessed.
                        if(condominio.RichiestaPINSuperata)
                        {
							Logga("La richiesta PIN è già stata fatta per il soggetto fiscale " + condominio.CodiceFiscaleCondominio, LogGravitaEnum.per_utente);
							return false;
                        }
						else if (loginData.CodiceFiscale != "" && loginData.CodicePin != "")
						{
							Logga("Procedo alla richiesta PIN del soggetto fiscale " + condominio.CodiceFiscaleCondominio, LogGravitaEnum.per_utente);
							// The result of RichiestaPinSoggetto is not checked, and Elaborato stays
							// false. Whether the subject is retried depends only on
							// RichiestaPINSuperata.
							await RichiestaPinSoggetto(condominio);
							return true;
						}
						err = esitoOperazione.AggiungiEsitoSoggetto(condominio.CodiceFiscaleCondominio, EsitoOperazioneEnum.avviso, TipoErroreEnum.erroreMancaPin, "Il soggetto fiscale " + cfCondominio + " non è ancora registrato su 'fiscoOnline', occorre fare la procedura di registrazione: https://telematici.agenziaentrate.gov.it/Abilitazione/Fisconline.jsp , per completarla servirà il tuo PIN. Se non ce l'hai e non sai come ottenerlo richiedilo qui: https://telematici.agenziaentrate.gov.it/Abilitazione/SceltaAbil.do", pForzaInserimento: true);
						SegnalaAnomalia(err.descrizione);
						return false;
					}
					else if (testo.Contains("Il CF dell'utenza di lavoro non risulta essere legale rappresentante della") || testo.Contains("Il codice fiscale dell'utenza di lavoro non risulta essere legale rappresentante della"))
					{
						// This case has its own error type because the representative is not
						// recorded as legal representative of the subject.
						err = esitoOperazione.AggiungiEsitoSoggetto(condominio.CodiceFiscaleCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.necessitaModuloA5_6, "Il Codice Fiscale dell'amministratore non risulta essere legale rappresentante del Condominio. ( Verificare che sia stato inviato all'Agenzia delle entrate il modello AA5/6 )", pForzaInserimento: true);
						SegnalaAnomalia(err.descrizione);
						return false;
					}
					err = esitoOperazione.AggiungiEsitoSoggetto(condominio.CodiceFiscaleCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Errore da parte del sito ADE dopo l'inserimento del codice fiscale del soggetto fiscale. Errore: " + testo, pForzaInserimento: true);
					SegnalaAnomalia(err.descrizione);
					return false;
				}
			}
			// The info alert must name the subject. For example, with subject code X, the text
			// must contain "Stai operando come rappresentante legale di X".
			testo = await browserHost.GestoreBrowser.WaitForGetTextContent("div.alert.alert-info");
			if (!testo.Contains("Stai operando come rappresentante legale di <#cfCondominio#>".Replace("<#cfCondominio#>", cfCondominio)))
			{
				err = esitoOperazione.AggiungiEsitoSoggetto(condominio.CodiceFiscaleCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Dopo l'inserimento del codice fiscale del soggetto fiscale non è stato possibile raggiungere la pagina corretta:" + testo, pForzaInserimento: true);
				SegnalaAnomalia(err.descrizione);
				return false;
			}
			await browserHost.GestoreBrowser.querySelectorAllWithText("button.btn.btn-primary[data-bs-target='#modalAggiungiIncaricato']", "textContent", "Aggiungi gestore incaricato", pEffettuaClick: true);
			if (!await browserHost.GestoreBrowser.WaitForVisibility("#codicefiscaleModal"))
			{
				err = esitoOperazione.AggiungiEsitoSoggetto(condominio.CodiceFiscaleCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Non trovato campo in cui inserire codice fiscale del rappresentante legale", pForzaInserimento: true);
				SegnalaAnomalia(err.descrizione);
				return false;
			}
			// The representative's code is entered in the modal dialog using the same
			// native-setter and input-event technique as the subject code.
			script = "\r\n\t\t\t\t\tvar element = document.getElementById('codicefiscaleModal');\r\n\t\t\t\t\tvar nativeInputValueSetter = Object.getOwnPropertyDescriptor(window.HTMLInputElement.prototype, \"value\").set;\r\n\t\t\t\t\tnativeInputValueSetter.call(element, '<<cfAmministratore>>');\r\n\t\t\t\t\tvar ev2 = new Event('input', { bubbles: true});\r\n\t\t\t\t\telement.dispatchEvent(ev2);\r\n\t\t\t\t".Replace("<<cfAmministratore>>", loginData.CodiceFiscale);
			await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(script);
			// The label searched for includes four no-break spaces on each side of "Ok".
			await browserHost.GestoreBrowser.querySelectorAllWithText("button.btn.btn-outline-primary[data-bs-target='#modalAggiungiIncaricato']", "textContent", "\u00A0\u00A0\u00A0\u00A0Ok\u00A0\u00A0\u00A0\u00A0", pEffettuaClick: true);
			if (!await browserHost.GestoreBrowser.WaitForVisibilityAlternativeValues(".alert.alert-danger", ".alert.alert-success"))
			{
				err = esitoOperazione.AggiungiEsitoSoggetto(condominio.CodiceFiscaleCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Errore dopo l'inserimento del codice fiscale del legale rappresentante: non è possibile raggiungere la pagina in cui si specifica l'incaricato", pForzaInserimento: true);
				SegnalaAnomalia(err.descrizione);
				return false;
			}
			// Both alerts are read after the wait. The danger alert is checked first, so it
			// decides the outcome when both are present.
			bool presenzaErrore = await browserHost.GestoreBrowser.querySelectorAll(".alert.alert-danger");
			bool presenzaSucesso = await browserHost.GestoreBrowser.querySelectorAll(".alert.alert-success");
			if (presenzaErrore)
			{
				testo = await browserHost.GestoreBrowser.getTextContent(".alert.alert-danger");
				Logga("Verifica Errori dopo conferma cf rappresentante legale, testoErrore =" + testo, LogGravitaEnum.dettagliato);
				// An already-present manager gives only a warning, but the method still returns
				// false and leaves Elaborato unset, as any error does.
				if (testo.Contains("Gestore Incaricato gia' presente"))
				{
					err = esitoOperazione.AggiungiEsitoSoggetto(condominio.CodiceFiscaleCondominio, EsitoOperazioneEnum.avviso, TipoErroreEnum.soggettoGiaAssociato, "Il soggetto risulta già associato all'utente Fisconline", pForzaInserimento: true);
				}
				else
				{
					err = esitoOperazione.AggiungiEsitoSoggetto(condominio.CodiceFiscaleCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Errore dopo conferma rappresentante legale: " + testo, pForzaInserimento: true);
				}
				SegnalaAnomalia(err.descrizione);
				return false;
			}
			if (!presenzaSucesso)
			{
				err = esitoOperazione.AggiungiEsitoSoggetto(condominio.CodiceFiscaleCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Anomalia dopo conferma rappresentante legale: Impossibile determinareil risultato dell'operazione di associazione", pForzaInserimento: true);
				SegnalaAnomalia(err.descrizione);
				return false;
			}
			else
			{
				testo = await browserHost.GestoreBrowser.getTextContent(".alert.alert-success");
				// Success needs both the success alert and its confirmation text; an alert without
				// that text is treated as an anomaly.
				if (!testo.Contains("Operazione eseguita con successo"))
				{
					err = esitoOperazione.AggiungiEsitoSoggetto(condominio.CodiceFiscaleCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Anomalia dopo conferma rappresentante legale: Impossibile determinareil risultato dell'operazione di associazione", pForzaInserimento: true);
					SegnalaAnomalia(err.descrizione);
					return false;
				}
				else
				{
					CEsitoSoggetto cEsitoSoggetto = esitoOperazione.AggiungiEsitoSoggetto(condominio.CodiceFiscaleCondominio, EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "Richiesta di associazione avvenuta con successo per soggetto fiscale " + cfCondominio + " e rappresentante legale " + loginData.CodiceFiscale, pForzaInserimento: true);
					// When this subject's PIN receipt was saved earlier in the run, the outcome
					// carries the file path and asks for it to be opened.
					if (!string.IsNullOrEmpty(condominio.NomeFilePdfRichiestaPin))
					{
						cEsitoSoggetto.datoAggiuntivo = condominio.NomeFilePdfRichiestaPin;
						cEsitoSoggetto.percorsoFile = condominio.NomeFilePdfRichiestaPin;
						cEsitoSoggetto.operazioneSuFile = OperazioneSuFileEnum.Apri;
					}
					Logga(cEsitoSoggetto.descrizione, LogGravitaEnum.successo);
					// Marking the subject processed excludes it from the second pass.
					condominio.Elaborato = true;
					return true;
				}
			}
		}

		/// <summary>
		/// The counter argument is the zero-based position; it is incremented locally before
		/// reporting, so the first subject is shown as 1.
		/// </summary>
		private void ProgressoElaborazione(int counter, CRichiestaAttivazioneCondominio condominio, bool pPassoDue)
		{
			counter++;
			if (progress != null)
			{
				string pMessaggioPersonalizzato = "Elaborazione soggetto fiscale {0} ({1} di {2})";
				if (pPassoDue)
				{
					pMessaggioPersonalizzato = "Elaborazione soggetto fiscale - Passo 2 {0} ({1} di {2})";
				}
				// The percentage uses integer division over the whole list. For example, with 3
				// subjects the reports read 33, 66 and 100. In the second pass the counter
				// restarts, so 2 retried subjects out of 10 report 1 of 10 at 10% and 2 of 10 at
				// 20%.
				progress.Report(new CProgressoElaborazione
				{
					NumeroElemento = counter,
					PercentualeAvanzamento = counter * 100 / listaCondomini.Count,
					TotaleElementi = listaCondomini.Count,
					MessaggioPersonalizzato = string.Format(pMessaggioPersonalizzato, condominio.CodiceFiscaleCondominio, counter, listaCondomini.Count)
				});
			}
		}

		/// <summary>
		/// Runs inside StartOperazioneAnnullabile and returns the shared esitoOperazione, whose
		/// sub-outcomes hold each subject's result.
		/// </summary>
		private async Task<CEsitoOperazione> Navigazione()
		{
			Logga("Inizio navigazione associazione condomini", LogGravitaEnum.dettagliato);
			await InizializzaWebBrowser("https://portale.agenziaentrate.gov.it/PortaleWeb/home");
			// On a login failure, the login's message becomes the overall error and no subject is
			// processed.
			CEsitoOperazione esitoLogin = await gestoreLogin.EseguiLoginSeNecessario(loginData);
			if (esitoLogin.esito != EsitoOperazioneEnum.ok)
			{
				esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin, esitoLogin.descrizione);
				SegnalaAnomalia(esitoOperazione.descrizione);
				return esitoOperazione;
			}
			// The administrator account type must be selected before the assigned-manager pages
			// are used; otherwise the run stops with a navigation error.
			if (!await gestoreLogin.SelezionaTipoUtenzaAmministratore())
			{
				esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, esitoLogin.descrizione);
				SegnalaAnomalia(esitoOperazione.descrizione);
				return esitoOperazione;
			}
			int counter = 0;
			// The filtered list is copied with ToList before iterating, so changes to Elaborato
			// during the loop do not affect which subjects this pass visits. The return value of
			// ElaboraUnCondominio is not used; results come only from the recorded outcomes and
			// flags.
			foreach (CRichiestaAttivazioneCondominio condominio in listaCondomini.Where((CRichiestaAttivazioneCondominio c) => !c.Elaborato).ToList())
			{
				_ = cancellationToken;
				// A cancellation adds an error for the subject about to be processed and ends the
				// first pass.
				if (cancellationToken.IsCancellationRequested)
				{
					AggiungiSottoEsitoErrore(condominio.CodiceFiscaleCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, "procedura interrotta dall'utente", true);
					break;
				}
				ProgressoElaborazione(counter++, condominio, pPassoDue: false);
				await ElaboraUnCondominio(condominio);
			}
			counter = 0;
			// The second pass retries only subjects that are still unprocessed and whose PIN
			// request reached the first part of the PIN, so the association is attempted again
			// after the registration done in the first pass.
			foreach (CRichiestaAttivazioneCondominio condominio2 in listaCondomini.Where((CRichiestaAttivazioneCondominio c) => !c.Elaborato && c.RichiestaPINSuperata).ToList())
			{
				ProgressoElaborazione(counter++, condominio2, pPassoDue: true);
				await ElaboraUnCondominio(condominio2);
			}
			// Completion is signalled to the browser manager only after both passes; the early
			// login-failure returns skip this call.
			browserHost.GestoreBrowser.OnLavoroCompletato();
			return esitoOperazione;
		}
	}
}
