/*
 * Downloads the Certificazione Unica (CU) records of one tax year for a list of fiscal subjects by
 * driving an embedded WebView2 browser through the tax agency portal. OttieniFile stores the run
 * parameters, validates them and starts NavigazioneCertificazioniAU as a cancellable operation.
 * For each subject, that method logs in, opens the subject's fiscal drawer and reads the CU list
 * for the year. For each CU it reads the withholding agent's name and the "Quadro AU" table, can
 * optionally download the PDF, and builds one output row. Rows are checkpointed every 20 new items
 * to JSON files in a temp folder, so an interrupted run for the same subject and year can be
 * resumed. The final row list is returned in esitoOperazione.datoAggiuntivo.
 */
using CodicePerDLL;
using CodicePerDLL.Classi;
using CodicePerDLL.Classi.Dati.ImportDati.TracciatiFiles;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SolteDex.Classi
{
    /// <summary>
    /// Holds the year, subject list and PDF options as instance state that OttieniFile fills before
    /// navigation starts; the navigation and helper methods read it from there.
    /// </summary>
    public class CGestoreFileCertificazioniAU : CGestoreBase
    {

        /// <summary>
        /// Performs the portal login; it shares the browser host passed to the constructor.
        /// </summary>
        CGestoreLogin gestoreLogin { get; set; }
        /// <summary>
        /// Opens each subject's fiscal drawer, including choosing the user profile, on the same
        /// browser host.
        /// </summary>
        CGestoreCassettoFiscale gestoreCassettoFiscale { get; set; }

        /// <summary>
        /// Replaced wholesale by OttieniFile with the caller's list; Validazione rejects a null or
        /// empty list.
        /// </summary>
        public List<CSoggettoFiscale> listaSoggettiFiscali { get; set; } = new List<CSoggettoFiscale>();

        public CGestoreFileCertificazioniAU(IBrowserHost pBrowserHost) : base(pBrowserHost)
        {
            gestoreLogin = new CGestoreLogin(pBrowserHost);
            gestoreCassettoFiscale = new CGestoreCassettoFiscale(pBrowserHost);
}


		public int Anno { get; set; }
        public bool ScaricaPdfCU { get; set; }
		public string CartellaDownloadPdfCU { get; set; }


        /// <summary>
        /// Entry point. The order matters: the browser authorization is checked first, the general
        /// and login data are set, the run parameters are stored, then Validazione reads them, and
        /// only then does navigation start. Any exception is converted into an error result instead
        /// of propagating.
        /// </summary>
        public async Task<CEsitoOperazione> OttieniFile(string pUserName, string pPassword, string pCodPin, string pCOD_SEG, int pAnno, List<CSoggettoFiscale> pCondomini, FormatoFile pFormatoRisultato, CancellationToken pCancellationToken, string pUtenteLicenza, string pPasswordLicenza, bool pAttivaGestioneLicenze, bool pMostraBrowser = false,  bool pScaricaPdfCU = false, 
			string pCartellaDownloadPdfCU = "",
			IProgress<CProgressoElaborazione> pProgress=null)
        {

            try
            {
				if (pMostraBrowser)
				{
					this.browserHost.MostraFinestraBrowser(false, false);
				}

                // Licence handling is switched off only when both licence user and licence
                // password are missing; if just one is given, the caller's flag is kept.
                if ((string.IsNullOrEmpty(pUtenteLicenza)) && (string.IsNullOrEmpty(pPasswordLicenza)))
                {
                    pAttivaGestioneLicenze = false;
                }


                
                
                // A failed browser authorization is returned as is, before any state is touched or
                // the browser work starts.
                CEsitoOperazione esitoAutorizzazione = this.browserHost.GestoreBrowser.Autorizzazione();
                if (esitoAutorizzazione.esito != EsitoOperazioneEnum.ok)
                {
                    return esitoAutorizzazione;
                }

                this.InizializzaDatiGenerali(pUtenteLicenza, pPasswordLicenza, pAttivaGestioneLicenze, pMostraBrowser, pCancellationToken, pProgress);

                this.browserHost.GestoreBrowser.InizioLavoro();

                this.Anno = pAnno;
                this.listaSoggettiFiscali = pCondomini;
                this.ScaricaPdfCU = pScaricaPdfCU;
                this.CartellaDownloadPdfCU = pCartellaDownloadPdfCU;

                // Must run before Validazione, which checks loginData fields such as UserName,
                // Password, CodicePin and CodiceSegreto.
                this.InizializzaDatiLogin(pUserName, pPassword, pCodPin, pCOD_SEG);


                CEsitoOperazione esito = Validazione();
                if (esito.esito != EsitoOperazioneEnum.ok)
                {
                    // The nested result is embedded through string.Format, so the message shows
                    // that object's string form.
                    return AssegnaEsitoErrore(TipoErroreEnum.erroreparametriLogin, string.Format("Errore nei parametri di lancio {0}", esito), "");
                }

                // The whole portal walk runs through StartOperazioneAnnullabile, and its result
                // becomes the value returned below.
                this.esitoOperazione = await StartOperazioneAnnullabile(() => NavigazioneCertificazioniAU());

            }
            catch (Exception ex)
            {
                return AssegnaEsitoDaEccezione(ex, "CGestoreFileCertificazioniAU - OttieniFile ");
            }

            return this.esitoOperazione;
        }




		/// <summary>
		/// Starts from the base class result and returns the first local failure it finds. If no
		/// local check fails, the base result is returned unchanged, whatever it says.
		/// </summary>
		protected override CEsitoOperazione Validazione()
        {
            CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");

            esito = base.Validazione();

            if (string.IsNullOrEmpty(this.loginData.UserName)) { return esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin, "Non fornito parametro in ingresso 'Nome Utente'", ""); }
            if ((this.listaSoggettiFiscali == null) || (this.listaSoggettiFiscali.Count == 0)) { return esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin, "Non fornito elenco di soggetti fiscali su cui operare", ""); }
            
			// Password and PIN are required only when the browser is not set up for SPID
			// authentication.
			if (!this.browserHost.GestoreBrowser.AutenticazioneConSPID)
            {
                if (string.IsNullOrEmpty(this.loginData.Password)) { return esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin, "Non fornito parametro in ingresso 'Password'", ""); }
                if (string.IsNullOrEmpty(this.loginData.CodicePin)) { return esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin, "Non fornito parametro in ingresso 'Codice Pin'", ""); }
            }

            // The secret code is needed as soon as any single subject is accessed as Delegato,
            // even if all the others are not.
            if (this.listaSoggettiFiscali.Any(x => x.accedi_comeEnum == AccediCome_Enum.Delegato) && string.IsNullOrEmpty(this.loginData.CodiceSegreto)) { return esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin, "Non fornito parametro in ingresso 'Codice Segreto'", ""); }

            // Zero is the default for an unset int, so a missing year is caught here as a
            // date-range error.
            if ((Anno == 0)) { return esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreIntervalloDate, "Non fornito anno di riferimento", ""); }

            return esito;
        }

		public async Task<String> OttieniDatiAnagraficiSoggetto()
		{
			// Returns the full textContent of the first #body_correlato element. If that element
			// is missing, the script fails on the null reference.
			string scriptSoggetto = $@"
				 function OttieniDatiAnagraficiSoggetto() {{ 
					var grandeDiv = document.querySelectorAll('#body_correlato')[0];
					var testo = grandeDiv.textContent;
					return testo;
				}}
				OttieniDatiAnagraficiSoggetto();
			";
			// ExecuteScriptAsync returns the script's value encoded as JSON, so deserializing to
			// string removes the surrounding quotes and escapes.
			string result = System.Text.Json.JsonSerializer.Deserialize<string>(
					await this.browserHost.GestoreBrowser.getBrowser().CoreWebView2.ExecuteScriptAsync(scriptSoggetto)
				);

			return result;
		}

		/// <summary>
		/// Opens the agent's detail panel and extracts the name text. Every failure is recorded as
		/// a warning for the subject, never as an error, and returns an error result; the caller
		/// then falls back to the agent's bare code.
		/// </summary>
		private async Task<CEsitoOperazione<string>> GetDatiAnagraficiSoggetto( CCertificazioneAU_RigaElenco cu_item, string piva_cf)
		{
			try
			{
				string messaggioErrore = "impossibile raggiungere la pagina con le informazioni anagrafiche del soggetto " + cu_item.sostituto_imposta;
				Logga("click su link dati anagrafici soggetto fiscale " + cu_item.sostituto_imposta, LogGravitaEnum.dettagliato);
				// The panel is opened by a button whose value attribute equals the withholding
				// agent code taken from the CU list.
				string elDOMModalDatiSostituto = $"button[value='{cu_item.sostituto_imposta}']";
				if (!await this.browserHost.GestoreBrowser.WaitForVisibility(elDOMModalDatiSostituto,5))
				{
					AggiungiSottoEsitoWarning(piva_cf,TipoErroreEnum.erroreNavigazioneSitoAdE, messaggioErrore);
					return CEsitoOperazione<string>.CreaEsitoErrore(messaggioErrore);
				}
				await this.browserHost.GestoreBrowser.querySelectorAllClick(elDOMModalDatiSostituto);
				// Short fixed pause after the click, so the panel can start rendering before the
				// text wait below.
				await Task.Delay(500);
				// Expected heading of the panel; the double space is part of the text matched
				// against span.text-primary.
				string textModalDatiSostituto = $"Dati Identificativi  del soggetto {cu_item.sostituto_imposta}";

				

				if (!await this.browserHost.GestoreBrowser.WaitForVisibilityText("span.text-primary", "textContent", textModalDatiSostituto, 2))
				{
					AggiungiSottoEsitoWarning(piva_cf, TipoErroreEnum.erroreNavigazioneSitoAdE, messaggioErrore);
					return CEsitoOperazione<string>.CreaEsitoErrore(messaggioErrore);
				}

				// A visible danger alert means the panel loaded with an error, so no anagraphic
				// text is read.
				if (await this.browserHost.GestoreBrowser.querySelectorAll($".alert.alert-danger"))
				{
					var testo = await this.browserHost.GestoreBrowser.getTextContent($".alert.alert-danger");
					AggiungiSottoEsitoWarning(piva_cf, TipoErroreEnum.erroreNavigazioneSitoAdE, messaggioErrore);
					return CEsitoOperazione<string>.CreaEsitoErrore(messaggioErrore);
				}

				// ll keeps only the text before the first "Codice fiscale"; for example "ROSSI SRL
				// Codice fiscale ..." becomes "ROSSI SRL ". The result is then cleaned for CSV
				// output.
				string textSottoErrore = CUtilityImportazione.PulisciTestoPerCsv(ll(await OttieniDatiAnagraficiSoggetto())); 
				return CEsitoOperazione<string>.CreaEsitoOK(textSottoErrore);
			}
			catch (Exception ex)
			{
				return CEsitoOperazione<string>.CreaEsitoErrore(string.Format("Errore imprevisto in '{0}' - '{1}'", System.Reflection.MethodBase.GetCurrentMethod(), ex), TipoErroreEnum.nonDefinito);
			}
		}



		/// <summary>
		/// Walks the portal once per subject. Login happens once, then each subject goes through
		/// drawer, Consultazioni, Dichiarazioni fiscali, Certificazioni uniche, the year page and
		/// then each CU. A failed step records an error and uses continue to skip the rest of that
		/// subject, which also leaves its temp files in place.
		/// </summary>
		private async Task<CEsitoOperazione> NavigazioneCertificazioniAU()
        {
			await InizializzaWebBrowser("https://portale.agenziaentrate.gov.it/PortaleWeb/home");

			// The temp folder must exist before VerificaTemporaneo, SalvaTemporaneo and
			// EliminaTemporaneo use it.
			CreaTemporaneo();

			this.browserHost.GestoreBrowser.GestioneCafInterno = true;
			esitoOperazione.esito = EsitoOperazioneEnum.ok;
            await this.browserHost.GestoreBrowser.NavigaVersoPagina("https://portale.agenziaentrate.gov.it/PortaleWeb/home");

            // If login fails, the method returns here without calling OnLavoroCompletato.
            CEsitoOperazione esitoLogin = await this.gestoreLogin.EseguiLoginSeNecessario(this.loginData);
            if (esitoLogin.esito != EsitoOperazioneEnum.ok)
            {
                return AssegnaEsitoErrore(TipoErroreEnum.erroreparametriLogin,esitoLogin.descrizione);
            }

            Logga("inizio procedura CertificazioniAU", LogGravitaEnum.dettagliato);
            List<CCertificazioneAU_RigaExcel> elencoRigheExcelTotale = new List<CCertificazioneAU_RigaExcel>();
            foreach (CSoggettoFiscale soggettoFiscale in this.listaSoggettiFiscali)
            {
                string piva_cf = soggettoFiscale.getPivaCFInBaseATipo();
                // A subject without an identifier stops the whole loop with break, so the subjects
                // after it are not processed either.
                if (string.IsNullOrEmpty(piva_cf))
                {
                    AggiungiSottoEsitoErrore(piva_cf, TipoErroreEnum.erroreNavigazioneSitoAdE, "Specificare partita iva (se azienda) o codice fiscale (se condominio) per il soggetto fiscale. ");
                    break;
                }

                Logga("tratto soggetto " + piva_cf, LogGravitaEnum.dettagliato);
                // Cancellation is checked once per subject here and once per new CU item inside
                // the inner loop.
                if (this.cancellationToken.IsCancellationRequested)
                {
                    AggiungiSottoEsitoErrore(piva_cf, TipoErroreEnum.erroreNavigazioneSitoAdE, "procedura interrotta dall'utente");
                    break;
                }

				await this.gestoreCassettoFiscale.VerificaSePaginaCaricata();

				List<CCertificazioneAU_RigaExcel> elenco_cu_temp = new List<CCertificazioneAU_RigaExcel>();
				// Asks the user whether to resume when a checkpoint exists. Yes gives the saved
				// rows, No gives an empty list, and Cancel gives null, which ends the whole run.
				elenco_cu_temp = VerificaTemporaneo(piva_cf, Anno);
				if (elenco_cu_temp == null)
				{
					AggiungiSottoEsitoErrore(piva_cf, TipoErroreEnum.erroreNavigazioneSitoAdE, "procedura interrotta dall'utente");
					break;
				}


				// Incaricato subjects must have their user profile selected before the drawer can
				// be opened; a failed selection skips the subject.
				if (soggettoFiscale.accedi_comeEnum == AccediCome_Enum.Incaricato)
				{
					var esito_selUser = await this.gestoreCassettoFiscale.SelezionaTipoUtenzaComeIncaricato(piva_cf, false);
					if (esito_selUser.esito != EsitoOperazioneEnum.ok)
					{
						AggiungiSottoEsitoErrore(piva_cf, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile accedere al cassetto fiscale del soggetto " + piva_cf + " " + soggettoFiscale.nome + " " + esito_selUser.descrizione);
						continue;
					}

				}

				Logga("prima di accesso cassetto fiscale " + piva_cf, LogGravitaEnum.dettagliato);
                CEsitoOperazione esitoCassetto = await this.gestoreCassettoFiscale.AccediCassettoFiscale(soggettoFiscale, this.loginData);

				// Only an explicit error result skips the subject; any other outcome goes on with
				// navigation.
				if ( esitoCassetto.esito == EsitoOperazioneEnum.errore)
                {
                    AggiungiSottoEsitoErrore(piva_cf, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile accedere al cassetto fiscale del soggetto " + piva_cf + " " + soggettoFiscale.nome + " " + esitoCassetto.descrizione);
                    continue;
                }

				// Paused between navigation steps with AttesaPseudoUmana, here given the bounds
				// 200 and 1500, so each page can settle.
				await AttesaPseudoUmana(200, 1500);
				Logga("ok accesso cassetto fiscale " + piva_cf + " come " + soggettoFiscale.accedi_comeEnum.DescrizioneAccediCome(), LogGravitaEnum.dettagliato);

				string elDomConsultazioni = $"a[href='https://cassetto.agenziaentrate.gov.it/cassfisc-web']";
				if (!await this.browserHost.GestoreBrowser.WaitForVisibility(elDomConsultazioni, 30))
				{
					AggiungiSottoEsitoErrore(piva_cf, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile accedere al cassetto fiscale del soggetto " + piva_cf + " " + soggettoFiscale.nome + " non trovato bottone 'Consultazioni'");
					continue;
				}
				await this.browserHost.GestoreBrowser.querySelectorAllClick(elDomConsultazioni);
				await AttesaPseudoUmana(200, 1500);


				string elDomDichiarazioniFiscali = $".h4.card-title";
				// The card title with text "Dichiarazioni fiscali" confirms the Consultazioni page
				// has loaded before its REDD link is looked up.
				if (!await this.browserHost.GestoreBrowser.WaitForVisibilityText(elDomDichiarazioniFiscali, "textContent", "Dichiarazioni fiscali", 30))
				{
					AggiungiSottoEsitoErrore(piva_cf, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile accedere al cassetto fiscale " + piva_cf + " " + soggettoFiscale.nome + " : non trovato bottone 'Dichiarazioni fiscali' (" + elDomDichiarazioniFiscali + ")");
					continue;
				}

				string elLinkDichiarazioniFiscali = $"a[href='/cassfisc-web/CassettoFiscaleServlet?Ric=REDD']";
				await AttesaPseudoUmana(200, 1500);
				if (!await this.browserHost.GestoreBrowser.WaitForVisibility(elLinkDichiarazioniFiscali, 30))
				{
					AggiungiSottoEsitoErrore(piva_cf, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile accedere al cassetto fiscale " + piva_cf + " " + soggettoFiscale.nome + " : non trovato bottone 'Dichiarazioni fiscali' (" + elLinkDichiarazioniFiscali + ")");
					continue;
				}
				await this.browserHost.GestoreBrowser.querySelectorAllClick(elLinkDichiarazioniFiscali);
				await AttesaPseudoUmana(200, 1500);

				string elDomCertificazioniUniche = $"a[href='/cassfisc-web/CassettoFiscaleServlet?Ric=CUK']";
				if (!await this.browserHost.GestoreBrowser.WaitForVisibility(elDomCertificazioniUniche, 30))
				{
					AggiungiSottoEsitoErrore(piva_cf, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile accedere al cassetto fiscale " + piva_cf + " " + soggettoFiscale.nome + " : non trovato bottone 'Certificazioni uniche'");
					continue;
				}
				await this.browserHost.GestoreBrowser.querySelectorAllClick(elDomCertificazioniUniche);
				await AttesaPseudoUmana(200, 1500);


				string elDOMSezioneAnnidisponibili = $".section-anni";
				// The "Annualità disponibili" section confirms the CU page loaded; the year page
				// itself is then opened directly by URL instead of clicking a year.
				if (!await this.browserHost.GestoreBrowser.WaitForVisibilityText(elDOMSezioneAnnidisponibili, "textContent", "Annualità disponibili", 30))
				{
					AggiungiSottoEsitoErrore(piva_cf, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile accedere alla pagina 'Certificazioni uniche' del cassetto fiscale " + piva_cf + " " + soggettoFiscale.nome);
					continue;
				}
				
				string annoUrl = "https://cassetto.agenziaentrate.gov.it/cassfisc-web/CassettoFiscaleServlet?Ric=CUK&Anno=" + Anno;
				Logga("prima di click anno " + piva_cf + " " + annoUrl, LogGravitaEnum.dettagliato);
				await this.browserHost.GestoreBrowser.NavigaVersoPagina(annoUrl);
				Logga("ok click anno " + piva_cf + " " + annoUrl, LogGravitaEnum.dettagliato);
				await AttesaPseudoUmana(200, 1500);


				string elBodyDOM = $".card-body";
				string elAlertDOM = $".alert-content";
				// Waits for whichever of body or alert shows up first. A timeout is not treated as
				// a failure here, because the checks below decide.
				if (await browserHost.GestoreBrowser.WaitForVisibilityAlternativeValues(elBodyDOM,elAlertDOM , 30))
				{
					Logga(string.Format("trovato " +  elBodyDOM + " oppure " + elAlertDOM), LogGravitaEnum.dettagliato);
                }

				await AttesaPseudoUmana(200, 1500);

				// Any non-empty alert text means the portal refused the year page, and its text is
				// reported as the error for the subject.
				string valoreElAlert = await this.browserHost.GestoreBrowser.getTextContent(elAlertDOM);
				if (!string.IsNullOrEmpty(valoreElAlert))
				{
					AggiungiSottoEsitoErrore(piva_cf, TipoErroreEnum.erroreNavigazioneSitoAdE, "Errore durante navigazione verso i dati CU del sito AdE: la pagina web ha risposto " + valoreElAlert.Trim());
					continue;
				}
				if (!await this.browserHost.GestoreBrowser.WaitForVisibility(elBodyDOM, 30))
				{
					AggiungiSottoEsitoErrore(piva_cf, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile accedere alla pagina 'Dichiarazioni' (" + elBodyDOM + ")");
					continue;
				}


				string elUL = $"ul";
				if (!await this.browserHost.GestoreBrowser.WaitForVisibility(elUL, 30))
				{
					AggiungiSottoEsitoErrore(piva_cf, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile accedere alla pagina 'Dichiarazioni' (" + elUL + ")");
					continue;
				}


                Logga("ottieni elenco cu " + piva_cf, LogGravitaEnum.dettagliato);
				// A null list from the script is treated as zero CUs, so the subject completes
				// with only its restored rows.
				List<CCertificazioneAU_RigaElenco> elenco_cu = await this.getElencoCU();
				if (elenco_cu == null)
				{
					elenco_cu = new List<CCertificazioneAU_RigaElenco>();
                    Logga("non trovato elenco cu " + piva_cf, LogGravitaEnum.dettagliato);
                }
                Logga("ok ottieni elenco cu " + piva_cf + " rilevate " + elenco_cu.Count + " Certificazioni", LogGravitaEnum.dettagliato);

                // Briefly holds the raw CU list; it is replaced by the cumulative row list once
                // the subject finishes.
                this.esitoOperazione.datoAggiuntivo = elenco_cu;

				List<CCertificazioneAU_RigaExcel> elencoRigheExcel = new List<CCertificazioneAU_RigaExcel>();
				// Restored checkpoint rows go first, so the next checkpoint and the final output
				// include them together with the new ones.
				if (elenco_cu_temp.Count > 0)
				{
					foreach (var cttemp in elenco_cu_temp)
					{
						elencoRigheExcel.Add(cttemp);
					}
                }

				// In debug builds the counter is incremented before the limit check, so with limit
				// 10 the tenth item breaks and only nine are processed.
				int limiteDebug = -1;
				int counter = 0;
				int counterBatchTemp = 0;
				int batchLength = 20;

				if (CIstanzaScraping.IsDebugging)
				{
					limiteDebug = 10;
				}

				foreach (CCertificazioneAU_RigaElenco cu_item in elenco_cu)
                {
                    Logga("elaborazione cu " + piva_cf + " soggetto fiscale " + cu_item.sostituto_imposta, LogGravitaEnum.dettagliato);
					counter++;
					if (limiteDebug > 0)
					{
						if (counter >= limiteDebug)
						{
							break;
						}
					}

					if (progress != null)
					{
						// Integer percentage. For example, item 3 of 7 gives 300 / 7 = 42.
						// Restored items are counted too, because the counter advances for every
						// item.
						progress.Report(new CProgressoElaborazione()
						{
							NumeroElemento = counter,
							PercentualeAvanzamento = (counter * 100) / elenco_cu.Count,
							TotaleElementi = elenco_cu.Count
						});
					}


					// Resume rule: an item is skipped when a row restored from the temporary file
					// has the same protocol number (with or without the "(*) " prefix) and the same
					// withholding agent code. Only new items count toward the batch save below.
					if (!elenco_cu_temp.Where(x => (x.numero_protocollo == cu_item.numero_protocollo || x.numero_protocollo == "(*) " + cu_item.numero_protocollo) && x.codice_fiscale_soggetto == cu_item.sostituto_imposta).Any())
					{
						// The checkpoint is written when the twentieth new item starts, before
						// that item is processed, so it holds the restored rows plus the new rows
						// completed so far.
						counterBatchTemp++;
						if (counterBatchTemp >= batchLength)
						{
							counterBatchTemp = 0;
							SalvaTemporaneo(piva_cf, elencoRigheExcel, Anno);
						}
						if (this.cancellationToken.IsCancellationRequested)
						{
							AggiungiSottoEsitoErrore(piva_cf, TipoErroreEnum.erroreNavigazioneSitoAdE, "Procedura interrotta dall'utente");
							break;
						}

						Logga("click su link cu " + piva_cf + "  soggetto fiscale " + cu_item.sostituto_imposta, LogGravitaEnum.dettagliato);
						await Task.Delay(500);
						// Each CU is opened by navigating straight to the link read from the list,
						// not by clicking it.
						await this.browserHost.GestoreBrowser.NavigaVersoPagina(cu_item.link_cu);

						// The h3 heading must match this exact text, including the double space,
						// with the protocol number and year, to confirm the right CU is shown.
						var textattesoModal = $@"Certificazione n. {cu_item.numero_protocollo}  per l'anno d'imposta {Anno}";
						if (!await this.browserHost.GestoreBrowser.WaitForVisibilityText("h3","textContent",textattesoModal, 30))
						{
							AggiungiSottoEsitoErrore(piva_cf, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile accedere alla pagina/sezione con i dati della CU");
							continue;
						}

						// Falls back to the bare agent code when the name lookup fails.
						string datiAnagraficiSoggetto = cu_item.sostituto_imposta;
						var esitoDatiSoggetto = await GetDatiAnagraficiSoggetto(cu_item, piva_cf);
						if (esitoDatiSoggetto.esito!=EsitoOperazioneEnum.ok)
						{
							AggiungiSottoEsitoWarning(piva_cf, TipoErroreEnum.erroreNavigazioneSitoAdE, esitoDatiSoggetto.descrizione);
						} else
						{
							datiAnagraficiSoggetto = esitoDatiSoggetto.datoAggiuntivo;
						}

						if (ScaricaPdfCU)
						{
							// A failed PDF download is recorded as an error, but the CU data is
							// still collected.
							var esito_scaricaPdfCU = await ScaricaPDF_CU(piva_cf, cu_item);
							if (esito_scaricaPdfCU.esito != EsitoOperazioneEnum.ok)
							{
								AggiungiSottoEsitoErrore(piva_cf, TipoErroreEnum.erroreNavigazioneSitoAdE, esito_scaricaPdfCU.descrizione);
							}
						}
						List<CCertificazioneAU_Valori> elenco_valori_quadroAU = new List<CCertificazioneAU_Valori>();
						bool okPresenzaQuadroAU = false;

						// An empty link means the CU has no "Quadro AU" anchor. In that case the
						// row is still written, with empty values and a "(*) " prefix on its
						// protocol number.
						string linkQuadroAU = await this.OttieniLinkQuadroAU();
						if (!string.IsNullOrEmpty(linkQuadroAU))
						{
							okPresenzaQuadroAU = true;
							Logga("click su quadroAU " + piva_cf + "  soggetto fiscale " + cu_item.sostituto_imposta + " link " + linkQuadroAU, LogGravitaEnum.dettagliato);
							await this.browserHost.GestoreBrowser.NavigaVersoPagina(linkQuadroAU);

							// If the table does not appear, continue drops this CU without a row,
							// so a later resume will try it again.
							if (!await this.browserHost.GestoreBrowser.WaitForVisibility( ".table-responsive", 30))
							{
								string messaggioErrore = "Non trovato il 'quadroAU' per il soggetto " + cu_item.sostituto_imposta;
								AggiungiSottoEsitoErrore(piva_cf, TipoErroreEnum.erroreNavigazioneSitoAdE, messaggioErrore);
								continue;
							}

							elenco_valori_quadroAU = await this.getValoriQuadroAU();
							if (elenco_valori_quadroAU == null)
							{
								elenco_valori_quadroAU = new List<CCertificazioneAU_Valori>();
								Logga("non trovato elenco valori quadro AU " + piva_cf + " " + cu_item.sostituto_imposta, LogGravitaEnum.dettagliato);
							}

							Logga("Completata acquisizione dati sostituto d'imposta " + cu_item.sostituto_imposta + " Cu " + cu_item.numero_protocollo, LogGravitaEnum.successo);
						} else
						{
							string warn = "impossibile ottenere il link al quadro CU per sostituto imposta " + cu_item.sostituto_imposta;
							AggiungiSottoEsitoWarning(piva_cf, TipoErroreEnum.erroreNavigazioneSitoAdE, warn);
						}

						CCertificazioneAU_RigaExcel ce_excel = new CCertificazioneAU_RigaExcel();
						ce_excel.numero_protocollo = cu_item.numero_protocollo;
						// The "(*) " marker is also accepted by the resume rule, so marked rows
						// are not fetched again on resume.
						if (!okPresenzaQuadroAU)
						{
							ce_excel.numero_protocollo = "(*) " + ce_excel.numero_protocollo;
						}
						ce_excel.data = cu_item.data;
						ce_excel.codice_fiscale_soggetto = cu_item.sostituto_imposta;
						ce_excel.nome_soggetto = datiAnagraficiSoggetto;
						ce_excel.valoriDaSito = elenco_valori_quadroAU;

						
						// A row is kept only if its boxes can be filled from the scraped values;
						// otherwise an error is recorded and the row is left out.
						if (ce_excel.valorizzaCaselleDaValoriSito().esito != EsitoOperazioneEnum.ok)
						{
							AggiungiSottoEsitoErrore(piva_cf, TipoErroreEnum.erroreNavigazioneSitoAdE, "Errore durante l'acquisizione dei dati del quadro AU per il soggetto " + piva_cf + " sostituto " + cu_item.sostituto_imposta);
						} else
						{
							elencoRigheExcel.Add(ce_excel);   
						}

					}
				}

				

				// Each subject's rows are added to the total, so after the loop it holds the rows
				// of all processed subjects.
				elencoRigheExcelTotale.AddRange(elencoRigheExcel);
				this.esitoOperazione.datoAggiuntivo = elencoRigheExcelTotale;
				// Called on every completed subject; it returns without deleting anything when
				// cancellation was requested, so the checkpoint survives for a resume.
				EliminaTemporaneo(piva_cf, Anno);
			}



			// Signals that the browser work is finished; this is reached on the normal return path
			// only.
			browserHost.GestoreBrowser.OnLavoroCompletato(null);

			return this.esitoOperazione;

        }

        private void CoreWebView2_WebResourceResponseReceived(object sender, CoreWebView2WebResourceResponseReceivedEventArgs e)
        {
            var awaiter = e.Response.GetContentAsync().GetAwaiter();
            awaiter.OnCompleted(() =>
            {
                try
                {
                    var responseStream = awaiter.GetResult();
                    var responseText = new StreamReader(responseStream).ReadToEnd();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            });
        }


        private void CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            CoreWebView2HttpRequestHeaders headers = e.Request.Headers;

            // Per il contenuto della richiesta, se è disponibile:
            Stream contentStream = e.Request.Content;
            string contentText = "";
            if (contentStream != null)
            {
                using (var memoryStream = new MemoryStream())
                {
                    contentStream.CopyTo(memoryStream);
                    memoryStream.Position = 0;
                    contentText = Encoding.UTF8.GetString(memoryStream.ToArray());
                }
            }

            string uri = e.Request.Uri.ToString();
            StringBuilder headersSb = new StringBuilder();
            foreach (var header in headers)
            {
                headersSb.AppendLine($"{header.Key}: {header.Value}");
            }
        }


		/// <summary>
		/// Reads the CU list from the first .card-body. Each li gives the first anchor's text and
		/// href as protocol and link, and the first child text of the first span.correlato as agent
		/// code. An li without an anchor makes the script fail.
		/// </summary>
		public async Task<List<CCertificazioneAU_RigaElenco>> getElencoCU()
		{
			var result = new List<CCertificazioneAU_RigaElenco>();
			string scriptElCU = $@"
				 function CatturaElencoCU() {{ 
					var pulisci = function(testo) {{
						testo = testo.replaceAll('\t','');
						testo = testo.replaceAll('\n','');
						testo = testo.replaceAll('&nbsp;','');
						testo = testo.trim();
						return testo;
					}};
 
					var data = [];
					var datiContenuto = document.querySelectorAll('.card-body')[0];
					var righe = datiContenuto.querySelectorAll('li');
					for (var j=0; j<righe.length; j++) {{
						var liElement = datiContenuto.querySelectorAll('li')[j];
						
						var rowData = {{
								numero_protocollo:'',
								data:'',
								link_cu:'',
								sostituto_imposta:'',
								link_sostituto_imposta:''
						}};		
						rowData.numero_protocollo =  pulisci(liElement.querySelectorAll('a')[0].textContent);
						rowData.link_cu = liElement.querySelectorAll('a')[0].href;
						var elementoSostituto = liElement.querySelectorAll('span.correlato')[0];
		                if (elementoSostituto && elementoSostituto.firstChild) {{
							var testoSostituto = elementoSostituto.firstChild.textContent.trim();
							rowData.sostituto_imposta = pulisci(testoSostituto);
						}}
						rowData.link_sostituto_imposta = '';
						data.push(rowData);
					}}
						
					return data;
				}}


				CatturaElencoCU();
			";            
			// Returns the data array as JSON. System.Text.Json matches property names
			// case-sensitively by default, so the script's keys must match how
			// CCertificazioneAU_RigaElenco binds them.
			string retval = await this.browserHost.GestoreBrowser.getBrowser().CoreWebView2.ExecuteScriptAsync(scriptElCU);

			if (retval != null)
			{
				result = System.Text.Json.JsonSerializer.Deserialize<List<CCertificazioneAU_RigaElenco>>(retval);
			}

			return result;
		}

		/// <summary>
		/// Downloads the printable PDF of one CU outside the browser, with HttpClient, reusing the
		/// browser's cookies. Any exception is stored in the result instead of being thrown, and
		/// the caller records it as an error.
		/// </summary>
		public async Task<CEsitoOperazione> ScaricaPDF_CU(string pPivaCF, CCertificazioneAU_RigaElenco cu_item)
		{
			CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");
			// The print options and the agent code are appended as query parameters to the CU link
			// read from the list.
			string urlStampaCU = string.Format(cu_item.link_cu + "&CF={0}&stampa=P&Fascicoli=SI&TipoStampa=C", cu_item.sostituto_imposta);
			try
			{
				// The WebView2 session cookies for this URL are copied so the HTTP request is sent
				// with the same portal session as the browser.
				var cookies = await browserHost.GestoreBrowser.getBrowser().CoreWebView2.CookieManager.GetCookiesAsync(urlStampaCU);

				// Builds a file-name-safe protocol: spaces and slashes are removed, then "-" and
				// "del" become "_". For example "12345-67 del 01/03" becomes "12345_67_0103".
				string nr = cu_item.numero_protocollo.Replace(" ", "").Replace("/", "").Replace("-", "_").Replace("del","_");
				string dt = cu_item.data.Replace("/", "");
				string nomeFilePdf = $"certificazione_unica_{nr}_{cu_item.sostituto_imposta}.pdf";
				nomeFilePdf = System.IO.Path.Combine(this.CartellaDownloadPdfCU, nomeFilePdf);

				var _url = new Uri(urlStampaCU);

				var _cookieContainer = new CookieContainer();
				foreach (var cookie in cookies)
				{
					// Each cookie is bound to the request host, so the container sends it with
					// this request.
					_cookieContainer.Add(new System.Net.Cookie(cookie.Name, cookie.Value)
					{
						Domain = _url.Host
					});
				}

				using (var _handler = new HttpClientHandler
				{
					CookieContainer = _cookieContainer
				})
				using (var _client = new HttpClient(_handler)
				{
					BaseAddress = _url
				})
				{
					var _response = await _client.GetAsync(_url);
					// A non-success HTTP status throws here, before any file is created.
					_response.EnsureSuccessStatusCode();

					// File.Create overwrites an existing PDF with the same name.
					using (var fs = System.IO.File.Create(nomeFilePdf))
					{
						var responseStream = await _response.Content.ReadAsStreamAsync();
						Logga($"Download file pdf {nomeFilePdf}", LogGravitaEnum.dettagliato);
						await responseStream.CopyToAsync(fs);
						Logga("download completato " + Path.GetFileName(nomeFilePdf), LogGravitaEnum.successo);
					}
				}
			}
			catch (Exception ex)
			{
				esito.AssegnaEsitoDaEccezione(ex, "Download pdf certificazione");
			}
			return esito;
		}
		/// <summary>
		/// Returns the href of the first anchor whose text matches "Quadro AU" as a regular
		/// expression, or an empty string when there is none.
		/// </summary>
		public async Task<string> OttieniLinkQuadroAU()
		{			
			string script = $@"
				 function OttieniLinkQuadroAU() {{ 

					function contains(selector, text) {{
										var elements = document.querySelectorAll(selector);
										return Array.prototype.filter.call(elements, function(element){{
										return RegExp(text).test(element.textContent);
										}});
									}}

					var linksQuadroAU = contains('a','Quadro AU');
					var href = '';
					if (linksQuadroAU.length > 0) {{
						href = linksQuadroAU[0].href;
					}}
					return href;
				}}


				OttieniLinkQuadroAU();
			";
			string result = System.Text.Json.JsonSerializer.Deserialize<string>(
					await this.browserHost.GestoreBrowser.getBrowser().CoreWebView2.ExecuteScriptAsync(script)
				);

			return result;
		}

		/// <summary>
		/// Reads every tr in the document as riga (first th) plus colonna, descrizione and valore
		/// (first three td). A row with fewer cells makes the script fail.
		/// </summary>
		public async Task<List<CCertificazioneAU_Valori>> getValoriQuadroAU()
		{
			var result = new List<CCertificazioneAU_Valori>();
			string scriptElCU = $@"
				 function getValoriQuadroAU() {{ 
 
					var pulisci = function(testo) {{
						testo = testo.replaceAll('\t','');
						testo = testo.replaceAll('\n','');
						testo = testo.replaceAll('&nbsp;','');
						testo = testo.trim();
						return testo;
					}};
 
					var data = [];
					var righe = document.querySelectorAll('tr');
					for (var j=0; j<righe.length; j++) {{					
						var trElement = righe[j];
						var rowData = {{
								riga:'',
								colonna:'',
								descrizione:'',
								valore:'',
						}};		
						rowData.riga =  pulisci(trElement.querySelectorAll('th')[0].textContent);
						rowData.colonna = pulisci(trElement.querySelectorAll('td')[0].textContent);
						rowData.descrizione = pulisci(trElement.querySelectorAll('td')[1].textContent);
						rowData.valore = pulisci(trElement.querySelectorAll('td')[2].textContent);	
						data.push(rowData);
					}}
						
					return data;
				}}


				getValoriQuadroAU();
			";            
			// The JSON array is bound to CCertificazioneAU_Valori; a null result becomes an empty
			// list in the caller.
			string retval = await this.browserHost.GestoreBrowser.getBrowser().CoreWebView2.ExecuteScriptAsync(scriptElCU);

			if (retval != null)
			{
				result = System.Text.Json.JsonSerializer.Deserialize<List<CCertificazioneAU_Valori>>(retval);
			}

			return result;
		}


		#region Temporaneo


		/// <summary>
		/// crea la cartella per le certificazioni AU nella cartella Temp
		/// </summary>
		private void CreaTemporaneo()
		{
			string cartellaTemp = PercorsoTemporaneo();
			if (!Directory.Exists(cartellaTemp))
			{
				Directory.CreateDirectory(cartellaTemp);
			}
		}

		private string PercorsoTemporaneo()
		{
			// The path is the Windows user folder, then Temp, then CertificazioniAU. The same path
			// is shared by every subject and year, and the file names keep them apart.
			string cartellaTemp = System.IO.Path.Combine(System.IO.Path.Combine(CUtility.GetPercorsoCartellaUtenteWindows(), "Temp"), "CertificazioniAU");
			return cartellaTemp;
		}

		/// <summary>
		/// salva temporaneo
		/// </summary>
		private void  SalvaTemporaneo(string piva_cf, List<CCertificazioneAU_RigaExcel> elencoRigheExcel, int Anno)
		{
            string cartellaTemp = PercorsoTemporaneo();
			CParametriTemporaneo parametriT = new CParametriTemporaneo()
			{
				Anno = Anno,
				piva_cf = piva_cf,
			};
			// The params file records subject and year alongside the rows file; VerificaTemporaneo
			// only checks whether the rows file exists.
			string stringaParams = JsonConvert.SerializeObject(parametriT);
			string nomeFileParams = string.Format("certificazioniAU_tmp_{0}_{1}_params.json", piva_cf, Anno);
			File.WriteAllText(System.IO.Path.Combine(cartellaTemp, nomeFileParams), stringaParams);

			//Salvataggio array del progressivo temporaneo
			string stringaProgressivi = JsonConvert.SerializeObject(elencoRigheExcel);
			nomeFileParams = string.Format("certificazioniAU_tmp_{0}_{1}.json", piva_cf, Anno);
            // Overwrites the rows file on each checkpoint, so it always holds the latest full
            // list, not an increment.
            File.WriteAllText(System.IO.Path.Combine(cartellaTemp, nomeFileParams), stringaProgressivi);
		}

		private void  EliminaTemporaneo(string piva_cf, int Anno)
		{
			// On cancellation the checkpoint is kept on purpose, so the next run for the same
			// subject and year can offer to resume.
			if (cancellationToken.IsCancellationRequested)
			{
				return;
			}

			//Elimina i file temporanei
			DirectoryInfo diTemp = new DirectoryInfo(PercorsoTemporaneo());
			foreach (FileInfo cFile in diTemp.GetFiles())
			{
				string nomeFileParams = string.Format("certificazioniAU_tmp_{0}_{1}_params.json", piva_cf, Anno);
				string nomeFileRiepilogo = string.Format("certificazioniAU_tmp_{0}_{1}.json", piva_cf, Anno);

				// Only the two files of this subject and year are deleted; checkpoints of other
				// subjects or years in the folder are left alone.
				if (cFile.Name == nomeFileRiepilogo || cFile.Name ==  nomeFileParams)
				{
					cFile.Delete();
				}
			}
		}

		private List<CCertificazioneAU_RigaExcel>  VerificaTemporaneo(string piva_cf, int Anno)
		{
			List<CCertificazioneAU_RigaExcel> elencoRigheExcel = new List<CCertificazioneAU_RigaExcel>();

			string nomeFileParams = string.Format("certificazioniAU_tmp_{0}_{1}_params.json", piva_cf, Anno);
			string nomeFileRiepilogo = string.Format("certificazioniAU_tmp_{0}_{1}.json", piva_cf, Anno);


			string cartellaTemp = PercorsoTemporaneo();
			string fullnameParam = System.IO.Path.Combine(cartellaTemp, nomeFileParams);
			string fullnameRiepilogo = System.IO.Path.Combine(cartellaTemp, nomeFileRiepilogo);
			// The dialog appears only when the rows file exists, and the params file is not needed
			// for it.
			if (File.Exists(fullnameRiepilogo))
			{
				DialogResult dlr = MessageBox.Show("Ho trovato un'operazione sospesa/interrotta con gli stessi parametri di avvio:" + Environment.NewLine +
					"    Soggetto fiscale: " + piva_cf + Environment.NewLine +
					$"    Anno: {Anno}{Environment.NewLine}" + Environment.NewLine +
					$" Vuoi proseguire dal punto in cui l'operazione si è interrotta?{Environment.NewLine}" +
					$" Rispondendo sì l'elaborazione proseguirà dal punto d'interruzione{Environment.NewLine}" +
					$" Rispondendo no l'elaborazione ricomincerà dall'inizio {Environment.NewLine}", 
					"Recupero operazione sospesa", 
					MessageBoxButtons.YesNoCancel );
				if (dlr == DialogResult.Yes)
				{
					var stringaProgressivi = File.ReadAllText(fullnameRiepilogo);
					elencoRigheExcel = JsonConvert.DeserializeObject<List<CCertificazioneAU_RigaExcel>>(stringaProgressivi);
				} else if (dlr == DialogResult.Cancel)
                {
					// Null is the signal for Cancel; the caller checks for it and stops processing
					// all subjects.
					elencoRigheExcel = null;
                }

            }
            return elencoRigheExcel;
		}

		#endregion



		/// <summary>
		/// Per pulire i valori che provengono da 
		///
		/// &nbsp;Codice fiscale - Denominazione - Codice carica&nbsp;
		/// </summary>
		/// <param name="testo"></param>
		/// <returns></returns>
		internal static string ll(string testo)
		{
            // The non-greedy group captures everything before the first "Codice fiscale"; if that
            // phrase is missing, an empty string is returned rather than the input.
            Regex rx = new Regex(@"^(.*?)(Codice fiscale)");
            var m = rx.Match(testo);
            if (m.Success)
            {
				return m.Groups[1].Value;
			}
			else
			{
				return "";
			}
        }


	}
}
