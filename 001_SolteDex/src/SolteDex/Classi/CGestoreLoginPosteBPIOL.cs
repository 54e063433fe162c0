/*
 * Drives a browser-based login for one web portal through the host's browser manager.
 * EseguiLoginSeNecessario first calls EseguiLogout, which clears the stored user name and all
 * cookies and loads the login page. It then reloads that page if the browser is elsewhere, waits
 * for the form and its fields, shows the browser window and waits for the post-login URL. No
 * credentials are typed by this code. Outcomes are returned as CEsitoOperazione values rather than
 * thrown.
 */
using CodicePerDLL;
using CodicePerDLL.Classi;
using CodicePerDLL.Classi.Gestori;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;

namespace SolteDex.Classi
{
	public class CGestoreLoginPosteBPIOL : CGestoreBase
	{
		/// <summary>
		/// Used both as a navigation target and for an exact comparison with the browser's current
		/// Source.
		/// </summary>
		public static readonly string C_URL_LOGIN = "https://idp-bpiol.poste.it/jod-idp-bpiol/cas/login.html";
		/// <summary>
		/// Reaching this URL is the only signal of a successful login.
		/// </summary>
		private readonly string C_URL_LOGINOK = "https://idp-bpiol.poste.it/jod-idp-bpiol/cas/select-account.html";
		/// <summary>
		/// CSS selectors passed to WaitForVisibility; the form is matched by both its action path
		/// and POST method.
		/// </summary>
		private string formSelector = "form[action='/jod-idp-bpiol/auth/login'][method='POST']";
		private string loginTextBoxId = "#username";
		private string passwordTextBoxId = "#password";
		private string aziendaTextBoxId = "#azienda";

		public CGestoreLoginPosteBPIOL(IBrowserHost pBrowserHost) : base(pBrowserHost)
		{
		}

		protected override void InizializzaDatiLogin(string pUser, string pPassword, string pPin, string pCodiceSegreto = "")
		{
			this.loginData = new CLoginDataPosteBPIOL(pUser, pPassword, pPin);
		}

		public async Task<CEsitoOperazione<bool>> VerificaSePaginaCaricata(int pTimeoutSeconds = 30)
		{
			CEsitoOperazione<bool> esito = new CEsitoOperazione<bool>(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");
			// The && chain stops at the first element that fails to appear, so the worst case is 5
			// + 30 + 30 + 30 = 95 seconds.
			if (
				await this.browserHost.GestoreBrowser.WaitForVisibility(this.formSelector, 5) &&
				await this.browserHost.GestoreBrowser.WaitForVisibility(this.loginTextBoxId, 30) &&
				await this.browserHost.GestoreBrowser.WaitForVisibility(this.passwordTextBoxId, 30) &&
				await this.browserHost.GestoreBrowser.WaitForVisibility(this.aziendaTextBoxId, 30)
				 )
			{

			}
			else
			{
				esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Errore durante la fase di login - Impossibile ottenere la form di login."), true);
				return esito;

			}
			return esito;
		}

		public async Task<CEsitoOperazione> EseguiLoginSeNecessario(bool pNonFareLoginSeGiaLoggato = true)
		{
			// Starts as an error so that a timeout on the URL wait is returned as a failure
			// without further changes.
			CEsitoOperazione risultato = new CEsitoOperazione(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, "Errore durante la fase di Login");

			try
			{
				Logga("Inizio procedura di login", LogGravitaEnum.dettagliato);

				// Effettua il logout
				this.Logga("Logout", LogGravitaEnum.dettagliato);
				// Logout runs on every call, so cookies are cleared before the login page is
				// checked.
				await this.EseguiLogout();
				this.Logga($"Il browser è attualmente su url: {this.browserHost.GestoreBrowser.getBrowser().Source}", LogGravitaEnum.dettagliato);

				// Se non sono certo di essere nella pagina di login, cambio pagina --> utile in caso di primo login
				if (this.browserHost.GestoreBrowser.getBrowser().Source == null || this.browserHost.GestoreBrowser.getBrowser().Source.ToString() != C_URL_LOGIN)
				{ await browserHost.GestoreBrowser.NavigaEAttendiPagina(C_URL_LOGIN); }

				CEsitoOperazione<bool> esitoCheckPagina = await this.VerificaSePaginaCaricata();
				if (!esitoCheckPagina.IsOk)
				{
					return esitoCheckPagina;
				}
				this.Logga("Pagina Login Caricata", LogGravitaEnum.dettagliato);

				this.Logga("utente non autenticato, necessario login", LogGravitaEnum.dettagliato);
				// Procedura di login

				{
					this.Logga("ok Login utente tramite app BPIOL Key...", LogGravitaEnum.dettagliato);

					browserHost.MostraFinestraBrowser(true, true);
					// Waits up to 300 seconds, five minutes, for the post-login URL; on timeout
					// risultato keeps its initial error.
					if (await browserHost.GestoreBrowser.WaitForUrl(C_URL_LOGINOK, 300))
					{
						risultato.esito = EsitoOperazioneEnum.ok;
						risultato.descrizione = $"Login effettuato";
					}


					return risultato;

				}
			}
			catch (OperationCanceledException)
			{
				this.SegnalaAnomalia("Operazione annullata dall'utente.");
				// Cancellation is reported as a warning, not an error.
				return new CEsitoOperazione(EsitoOperazioneEnum.avviso, "Operazione annullata dall'utente.");
			}
			catch (Exception ex)
			{
				// Uses the exception's ToString, so the message includes the stack trace.
				string errore = $"Errore imprevisto durante la fase di login - {ex}";
				SegnalaAnomalia(errore);
				return new CEsitoOperazione(EsitoOperazioneEnum.errore, errore);
			}
		}

		public async Task<bool> EseguiLogout()
		{
			// Recupero informazioni sul chiamante per log
			StackTrace stackTrace = new StackTrace();
			StackFrame callingFrame = stackTrace.GetFrame(1); // 0 = this frame, 1 = caller
			MethodBase callingMethod = callingFrame.GetMethod();
			string callerName = callingMethod.Name;
			this.Logga($"Effettua il logout. Chiamante: {callerName}", LogGravitaEnum.dettagliato);

			// Tenta un reset sulle piattaforme che lo richiedono
			this.browserHost.GestoreBrowser.LastLoggedUserName = "";
			// CoreWebView2 stays null until WebView2 is initialised, so cookies can only be
			// cleared after that point.
			if (this.browserHost.GestoreBrowser.getBrowser().CoreWebView2 != null)
				this.browserHost.GestoreBrowser.getBrowser().CoreWebView2.CookieManager.DeleteAllCookies();

			// Leaves the browser on the login page, so the caller's URL comparison usually skips a
			// second navigation.
			await browserHost.GestoreBrowser.NavigaEAttendiPagina(C_URL_LOGIN);

			return true;



		}

		public async Task<bool> VerificaSeUtenteGiaConnesso(string pUtente)
		{
			await Task.CompletedTask;
			return false;
		}
	}
}
