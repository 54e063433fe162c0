using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Text.Unicode;
using System.Threading;
using System.Threading.Tasks;
using SolteDex.Classi.Dati;
using SolteDex.Classi.Varie;
using CodicePerDLL.Classi.Dati;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json.Linq;
using static SolteDex.CEnum;

namespace SolteDex.Classi
{
	/// <summary>
	/// Per-run state lives in instance fields (_parametriLancio, _tipoProfiloAccesso, _counter,
	/// _numeroFattureScaricate and the captured tokens). The public entry points overwrite it at
	/// the start, and the private navigation methods read it without further checks, so they depend
	/// on an entry point having run first.
	/// </summary>
	public class CGestoreFatture : CGestoreBase
	{
		/// <summary>
		/// Selects the DOM selectors, paging labels and regex casing used by the shared paging
		/// helpers. It is set at the start of NavigazioneAmministratori and
		/// NavigazioneCommercialisti, and it changes to Commercialisti when the admin path with a
		/// VAT number hands over to NavigazioneCommercialisti.
		/// </summary>
		private enum EnumTipoProfiloAccesso
		{
			Amministratori = 10,
			Commercialisti = 20
		}
		/// <summary>
		/// When true, the SDI code of each invoice that reaches the download step is read from its
		/// detail page. Invoices whose code appears in CIstanzaScraping.ElencoSDITMax are skipped.
		/// Setting it also forces that SDI read even when separaPerSDI is false.
		/// </summary>
		public bool escludiSDITMax { get; set; } = true;
		/// <summary>
		/// Snapshot of one launch's options. OttieniFattureXML and InviaRichiesteDelegheAsync each
		/// build a fresh instance, so nothing carries over between runs except through the public
		/// properties of the outer class.
		/// </summary>
		private class CParametriLancio
		{
			public DateTime pDataDa { get; set; }
			public DateTime pDataA { get; set; }
			/// <summary>
			/// Not taken from the caller. NavigazioneFatture derives it from TipologiaUtente, and
			/// ElaborazioneDiUnSingoloCondominio uses it to choose between the admin change-user
			/// flow and the commercialisti wizard.
			/// </summary>
			public bool accessoPortaleCommercialistiEAmmDelegati { get; set; }
			public bool verificaCondomini { get; set; }
			/// <summary>
			/// Adds an SDI_&lt;code&gt; subfolder in getNomeFileFattura. The real SDI code is only
			/// known after the detail page is read, so the on-disk duplicate check is postponed
			/// until then, and the listaSdiEsclusi filter is bypassed.
			/// </summary>
			public bool separaPerSDI { get; set; }
			public bool verificaDurc { get; set; }
			public bool salvaPdfFattura { get; set; }
			public bool convertiP7mInXml { get; set; }
			public bool fattureAcquisto { get; set; }
			public TipologiaUtenza_Enum TipologiaUtente { get; set; }
			public List<CRichiestaDelega> listaRichiesteDelega { get; set; } = new List<CRichiestaDelega>();
			/// <summary>
			/// Matched by containment in the API path: a row is skipped when any entry contains the
			/// row's Sdi text. The filter applies only when separaPerSDI is false and the list is
			/// non-empty.
			/// </summary>
			public List<string> listaSdiEsclusi { get; set; } = new List<string>();

			/// <summary>
			/// An empty list disables the supplier filter. The API path keeps a row when the
			/// supplier id contains any entry as a substring, while the table path needs an exact
			/// match with the whole supplier id.
			/// </summary>
			public List<string> listaPIVAFornitori { get; set; } = new List<string>();

			/// <summary>
			/// Null means the caller passed no subjects. EsecuzioneDaObridex reports that case, and
			/// NavigazioneFatture then builds the list from listaCondomini.
			/// </summary>
			public List<CSoggettoFiscale>? ListaSoggettiFiscali { get; set; } = null;
			public IFatturaStorage? FatturaStorage { get; set; } = null;
			/// <summary>
			/// Each entry is the concatenation NumeroFattura + DataEmissione +
			/// IdentificativoFornitore with no separators, in the same shape as
			/// CRigaElencoFatture.ChiaveFattura.
			/// </summary>
			public List<string> listaFattureDaEscludere { get; set; } = new List<string>();
			/// <summary>
			/// Filled by SuddividiIntervalliDate during Validazione. In verificaCondomini mode
			/// Validazione skips the split, so the list stays empty and the period loops of both
			/// navigation paths do nothing.
			/// </summary>
			public List<CDateInterval> listaPeriodi { get; set; } = new List<CDateInterval>();

            /// <summary>
            /// With the default true, FatturaInStorageAsync returns false at once and no archive
            /// lookup is made. Only false together with a non-null FatturaStorage enables the
            /// lookup.
            /// </summary>
            public bool ScaricaAncheSeInStorage { get; set; } = true;

             // vero (default): se il file e` gia stato scaricato sul disco rigido, scarica ugualmente i files
             // falso: se il file e` gia stato scaricato sul disco rigido, non scarica + i files
            public bool ScaricaAncheSeFileEsiste { get; set; } = true;
        }
		/// <summary>
		/// One invoice row as the rest of the class sees it. It is built either by deserialising
		/// the object returned by the script in EstraiCampiRiga, whose keys must keep the same
		/// names as these properties, or by MappaFatturaApiCommercialistiInRiga for the API path.
		/// </summary>
		private class CRigaElencoFatture
		{
			public string TipoDocumento { get; set; }
			public string NumeroFattura { get; set; }
			public string DataEmissione { get; set; }
			public string IdentificativoFornitore { get; set; }
			public string NomeFornitore { get; set; }
			public string Imponibile { get; set; }
			public string Imposta { get; set; }
			public string Sdi { get; set; }
			public string FattureConsegnate { get; set; }
			public string Link { get; set; }
			public string UrlDettaglioDiretto { get; set; }
			/// <summary>
			/// Key compared with listaFattureDaEscludere in the table path. Null parts become
			/// "N/A". For example, number "12", no date and supplier "X" give "12N/AX".
			/// </summary>
			public string ChiaveFattura
			{
				get
				{
					return (NumeroFattura ?? "N/A") + (DataEmissione ?? "N/A") + (IdentificativoFornitore ?? "N/A");
				}
			}
			/// <summary>
			/// Same three parts joined with " - ", used only in log and error text so the key stays
			/// readable.
			/// </summary>
			public string ChiaveFatturaPerLog
			{
				get
				{
					return (NumeroFattura ?? "N/A") + " - " + (DataEmissione ?? "N/A") + " - " + (IdentificativoFornitore ?? "N/A");
				}
			}
		}

		/// <summary>
		/// Shape of the JSON returned by the commercialisti list endpoint. It is read with
		/// System.Text.Json, which matches the JsonPropertyName names exactly by default, so a
		/// renamed server field leaves the property at its default.
		/// </summary>
		private class CRispostaElencoFattureApiCommercialisti
		{
			[JsonPropertyName("totaleFatture")]
			public int TotaleFatture { get; set; }
			[JsonPropertyName("limiteBloccoTotaleFatture")]
			public int LimiteBloccoTotaleFatture { get; set; }
			[JsonPropertyName("fatture")]
			public List<CFatturaApiCommercialisti> Fatture { get; set; } = new List<CFatturaApiCommercialisti>();
		}

		/// <summary>
		/// One invoice of the API list. Emitter and client fields are both present, and
		/// MappaFatturaApiCommercialistiInRiga picks one side according to the direction of the
		/// request.
		/// </summary>
		private class CFatturaApiCommercialisti
		{
			[JsonPropertyName("idFattura")]
			public string IdFattura { get; set; }
			[JsonPropertyName("tipoDocumento")]
			public string TipoDocumento { get; set; }
			[JsonPropertyName("numeroFattura")]
			public string NumeroFattura { get; set; }
			[JsonPropertyName("dataFattura")]
			public string DataFattura { get; set; }
			[JsonPropertyName("pivaEmittente")]
			public string PivaEmittente { get; set; }
			[JsonPropertyName("cfEmittente")]
			public string CfEmittente { get; set; }
			[JsonPropertyName("denominazioneEmittente")]
			public string DenominazioneEmittente { get; set; }
			[JsonPropertyName("pivaCliente")]
			public string PivaCliente { get; set; }
			[JsonPropertyName("cfCliente")]
			public string CfCliente { get; set; }
			[JsonPropertyName("denominazioneCliente")]
			public string DenominazioneCliente { get; set; }
			[JsonPropertyName("imponibile")]
			public string Imponibile { get; set; }
			[JsonPropertyName("imposta")]
			public string Imposta { get; set; }
			[JsonPropertyName("tipoInvio")]
			public string TipoInvio { get; set; }
			[JsonPropertyName("testoFattureConsegnate")]
			public string TestoFattureConsegnate { get; set; }
			[JsonPropertyName("fileDownload")]
			public CFileDownloadApiCommercialisti FileDownload { get; set; }
		}

		/// <summary>
		/// Nested fileDownload object of the API invoice; only idInvio is mapped.
		/// </summary>
		private class CFileDownloadApiCommercialisti
		{
			[JsonPropertyName("idInvio")]
			public string IdInvio { get; set; }
		}
		/// <summary>
		/// Subject codes to process. An empty list makes NavigazioneFatture read them from the
		/// change-user combo, normalised by NormalizzaChiaveSoggetto and without duplicates.
		/// </summary>
		public List<string> listaCondomini { get; set; } = new();
		/// <summary>
		/// Receives the records of downloaded invoices through
		/// CUtilityFattureXML.AggiungiFatturaAdElencoScaricate, which gets this list by reference.
		/// </summary>
		public List<CDatiFattura> listaFatture { get; set; } = new();
		/// <summary>
		/// Used only when _lavoroFattureCS is true: if non-empty, API rows whose number is not in
		/// it are skipped.
		/// </summary>
		private List<string> _listaFattureCSDaScaricare = new();
		/// <summary>
		/// Pager navigation selector in the admin invoice list, also used after returning from a
		/// detail page to confirm the list is back.
		/// </summary>
		private string _idElementoPaginazione { get; } = "nav[aria-label='Paginazione ...']";
		private string _idElementoErroriRicerca { get; } = "p.alert-content";
		/// <summary>
		/// Selector of the page-number elements. It is set per profile at the start of each
		/// navigation path, and EstrazioneNumeroTotalePaginePaginazione counts these elements and
		/// reads the last one.
		/// </summary>
		private string _idElementoPaginazionePagina = "";
		private EnumTipoProfiloAccesso _tipoProfiloAccesso;

		public CGestoreFatture(CodicePerDLL.IBrowserHost pBrowserHost)
			: base(pBrowserHost)
		{
			// The login helper shares the same browser host, so its navigation and cookies are the
			// ones later reused by the HTTP downloads.
			_gestoreLogin = new CGestoreLogin(pBrowserHost);
		}
		public bool aderisciAutomaticamenteServizio { get; set; }
		public bool estraiSoloCondominiAmministrati { get; set; }
		private CParametriLancio? _parametriLancio { get; set; }
		private CGestoreLogin _gestoreLogin { get; set; }

		private int _numeroFattureScaricate { get; set; }
		/// <summary>
		/// Tokens captured from request headers by CoreWebView2_WebResourceRequested. They stay
		/// null until the page sends a request carrying them, and the latest non-empty value
		/// replaces the earlier one.
		/// </summary>
		private string? _preComToken { get; set; }
		private string? _xToken { get; set; }
		private string? _xB2BToken { get; set; }
		/// <summary>
		/// Read from the page's localStorage by getXAppl before each admin download and sent as the
		/// x-appl header.
		/// </summary>
		private string? _xAppl { get; set; }
		/// <summary>
		/// True while _parametriLancio.ListaSoggettiFiscali is null. NavigazioneFatture replaces a
		/// null list with one built from listaCondomini, so from that point on this returns false;
		/// reading it before _parametriLancio is assigned throws.
		/// </summary>
		private bool EsecuzioneDaObridex
		{
			get
			{
				return _parametriLancio.ListaSoggettiFiscali == null;
			}

		}
		/// <summary>
		/// 1-based position of the subject being processed. It is incremented in NavigazioneFatture
		/// before each subject and used in progress reports as _counter * 100 / total.
		/// </summary>
		private int _counter;
		/// <summary>
		/// When true, OttieniFattureXML forces the CS options and the API loop keeps only invoices
		/// whose number starts with "CS".
		/// </summary>
		private	bool _lavoroFattureCS;


		/// <summary>
		/// Public entry point for downloading invoices. The order matters: the CS overrides are
		/// applied before the options are copied, the base state is initialised before Validazione
		/// reads loginData, and Validazione splits the periods before NavigazioneFatture iterates
		/// them. Exceptions are turned into an error result instead of propagating.
		/// </summary>
		public async Task<CEsitoOperazione> OttieniFattureXML(string pUserName,
															  string pPassword,
															  string pCodPin,
															  DateTime pDataDa,
															  DateTime pDataA,
															  List<string> pCondomini,
															  List<string> pFiltroPivaFornitore,
															  List<string> pFattureDaEscludere,
															  CancellationToken pCancellationToken,
															  string pUtenteLicenza,
															  string pPasswordLicenza,
															  bool pAttivaGestioneLicenze,
															  List<string>? plistaSdiEsclusi = null,
															  bool pMostraBrowser = false,
															  bool pVerificaCondomini = false,
															  IProgress<CProgressoElaborazione>? pProgress = null,
															  TipologiaUtenza_Enum pTipologiaUtente = TipologiaUtenza_Enum.AmministratoreCondominio,
															  List<CSoggettoFiscale>? pListaSoggettiFiscali = null,
															  bool pSeparaPerSDI = false,
															  bool pVerificaDurc = false,
															  bool pSalvaPdfFattura = false,
															  bool pFattureAcquisto = false,
															  bool pConvertiP7mInXml = false,
			IFatturaStorage? pFatturaStorage = null,
			bool pScaricaAncheSeInStorage = true,
			bool pScaricaAncheSeFileEsiste = true)
		{
			try
			{
                // The overrides replace the caller's arguments before they are copied into
                // _parametriLancio, so in the CS flow PDF saving is off, p7m conversion is on and
                // the browser window is shown whatever was passed.
                if ( _lavoroFattureCS ) {
					pSalvaPdfFattura = false;
					pConvertiP7mInXml = true;
					pMostraBrowser = true;
				}

				if (pMostraBrowser)
				{
					browserHost.MostraFinestraBrowser(false, false);
				}

				// Passes the cancellation token and progress reporter in to the base class; the
				// navigation code later reads them as cancellationToken and progress.
				InizializzaDatiGenerali(pUtenteLicenza, pPasswordLicenza, pAttivaGestioneLicenze, pMostraBrowser, pCancellationToken, pProgress);
				InizializzaDatiLogin(pUserName, pPassword, pCodPin, "");
		
				_parametriLancio = new CParametriLancio()
				{
					pDataDa = pDataDa,
					pDataA = pDataA,
					verificaCondomini = pVerificaCondomini,
					TipologiaUtente = pTipologiaUtente,
					ListaSoggettiFiscali = pListaSoggettiFiscali,
					separaPerSDI = pSeparaPerSDI,
					verificaDurc = pVerificaDurc,
					salvaPdfFattura = pSalvaPdfFattura,
					convertiP7mInXml = pConvertiP7mInXml,
					fattureAcquisto = pFattureAcquisto,
					listaSdiEsclusi = plistaSdiEsclusi ?? new List<string>(),
					listaPIVAFornitori = pFiltroPivaFornitore,
					listaFattureDaEscludere = pFattureDaEscludere,
					FatturaStorage = pFatturaStorage,
					ScaricaAncheSeInStorage = pScaricaAncheSeInStorage,
					ScaricaAncheSeFileEsiste = pScaricaAncheSeFileEsiste
				};
				// An empty list here makes NavigazioneFatture extract the subjects from the site.
				listaCondomini = pCondomini;

				// The authorisation result is returned unchanged, before any navigation starts.
				CEsitoOperazione esitoAutorizzazione = browserHost.GestoreBrowser.Autorizzazione();
				if (esitoAutorizzazione.esito != EsitoOperazioneEnum.ok)
				{
					return esitoAutorizzazione;
				}

				// download fatture
				esitoOperazione.esito = EsitoOperazioneEnum.ok;
				browserHost.GestoreBrowser.InizioLavoro();
				// Validazione changes _parametriLancio: it may clamp pDataA, fills listaPeriodi
				// and may replace empty credentials with defaults.
				CEsitoOperazione esitoValidazione = Validazione();
				if (esitoValidazione.esito != EsitoOperazioneEnum.ok)
				{
					return AssegnaEsitoErrore(TipoErroreEnum.erroreparametriLogin, $"Errore nei parametri di lancio {esitoValidazione}", "");
				}
				// The cancellable wrapper runs NavigazioneFatture, and its result replaces
				// esitoOperazione.
				esitoOperazione = await StartOperazioneAnnullabile(NavigazioneFatture);

			}
			catch (Exception ex)
			{
				return AssegnaEsitoDaEccezione(ex, "CGestoreFatture - OttieniFattureXML ");
			}

			return esitoOperazione;
		}

		/// <summary>
		/// Same rule as the JavaScript norm functions used on the page, so C# keys and combo
		/// entries compare equal. It trims and cuts at the first '-' when that is not the first
		/// character: " 01234567890 - NOME " gives "01234567890", while "-X" stays "-X". Null or
		/// blank input gives an empty string.
		/// </summary>
		private static string NormalizzaChiaveSoggetto(string input)
		{
			if (string.IsNullOrWhiteSpace(input)) return string.Empty;

			string codice = input.Trim();
			int idx = codice.IndexOf('-');
			if (idx > 0)
				return codice.Substring(0, idx).Trim();

			return codice;
		}

		/// <summary>
		/// Public entry point for sending delegation requests. Only listaRichiesteDelega is set in
		/// the options and Validazione is not called, so no date checks or default credentials
		/// apply on this path.
		/// </summary>
		public async Task<CEsitoOperazione> InviaRichiesteDelegheAsync(string pUserName,
																	   string pPassword,
																	   string pCodPin,
																	   string pPIVA,
																	   string pCOD_SEG,
																	   List<CRichiestaDelega> pListaRichieste,
																	   CancellationToken pCancellationToken,
																	   bool pMostraBrowser = false,
																	   string pUtenteLicenza = "",
																	   string pPasswordLicenza = "",
																	   bool pAttivaGestioneLicenze = false,
																	   IProgress<CProgressoElaborazione>? pProgress = null)
		{
			try
			{
				if (pMostraBrowser)
				{
					browserHost.MostraFinestraBrowser(false, false);
				}

				InizializzaDatiGenerali(pUtenteLicenza, pPasswordLicenza, pAttivaGestioneLicenze, pMostraBrowser, pCancellationToken, pProgress);
				InizializzaDatiLogin(pUserName, pPassword, pCodPin, pCOD_SEG);
                _parametriLancio = new CParametriLancio()
                {
                    listaRichiesteDelega = pListaRichieste
				};

                esitoOperazione.esito = EsitoOperazioneEnum.ok;
				_parametriLancio.listaRichiesteDelega = pListaRichieste;
					browserHost.GestoreBrowser.InizioLavoro();

				int quanteCredenziali=1;
				if (quanteCredenziali > 0)
				{
					// Trimmed credentials replace loginData only when all three are non-empty;
					// otherwise loginData keeps what InizializzaDatiLogin stored.
					if (!string.IsNullOrEmpty(pUserName) && !string.IsNullOrEmpty(pPassword) && !string.IsNullOrEmpty(pCodPin)) {

						loginData.UserName = pUserName.Trim();
						loginData.Password = pPassword.Trim();
						loginData.CodicePin = pCodPin.Trim();
					}
				}
				else
				{
					esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin, "Errore nei parametri d'ingresso. Login, password, codice pin", "");
					SegnalaAnomalia(esitoOperazione.descrizione);
					return esitoOperazione;
				}
				// NavigazioneRichiesteDelega does the form work under the same cancellable wrapper
				// used for invoices.
				esitoOperazione = await StartOperazioneAnnullabile(NavigazioneRichiesteDelega);
			}
			catch (Exception ex)
			{
				return AssegnaEsitoDaEccezione(ex, "CGestoreFatture - InviaRichiesteDelegheAsync ");
			}
			return esitoOperazione;
		}
		/// <summary>
		/// Validates and prepares the launch options, then returns the base result or an error
		/// result. It has side effects on _parametriLancio and loginData, so it must run once,
		/// after both are assigned and before navigation starts.
		/// </summary>
		protected override CEsitoOperazione Validazione()
		{
			CEsitoOperazione esitoBase = base.Validazione();

			// In verificaCondomini mode no dates are needed, so the date checks and the period
			// split are skipped.
			if (!_parametriLancio.verificaCondomini)
			{
				// DateTime.MinValue, the default of an unassigned DateTime, counts as a missing
				// date.
				if (_parametriLancio.pDataDa == DateTime.MinValue || _parametriLancio.pDataA == DateTime.MinValue)
				{
					return esitoBase.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, "Non fornita data iniziale e/o data finale", "");
				}
				if (_parametriLancio.pDataDa > _parametriLancio.pDataA)
				{
					return esitoBase.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, "La data iniziale è successiva alla data finale", "");
				}
				// se richiesto intervallo di date in cui l'ultima data parte da ore 0.00 fino a data attuale ore 24
				// modifico la data di fine intervallo con data attuale ore 23:59
				if (_parametriLancio.pDataA > DateTime.Today && _parametriLancio.pDataDa < DateTime.Today)
				{
					// Applies only when the range spans today: a future end date becomes
					// DateTime.Today. A range that starts today or later is left as given.
					_parametriLancio.pDataA = DateTime.Today;
				}
				// The portal searches are run per window, so the requested range becomes a list of
				// consecutive windows logged below.
				SuddividiIntervalliDate(_parametriLancio.pDataDa, _parametriLancio.pDataA);
				Logga("periodi ottenuti:", LogGravitaEnum.dettagliato);
				foreach (CDateInterval periodo in _parametriLancio.listaPeriodi)
				{
					Logga("periodo: " + periodo.Inizio.ToString("dd/MM/yyyy") + " - " + periodo.Fine.ToString("dd/MM/yyyy"), LogGravitaEnum.dettagliato);
				}
			}

            // se stai girando su ObriDex Web non e previsto che manchi login, password e codice pin
            // se stai girando dentro ObriDex, deve essere sempre presente per forza il caf... rappresenta l'utente di gecoweb.
            if (!browserHost.GestoreBrowser.AutenticazioneConSPID
                && string.IsNullOrEmpty(loginData.UserName)
                && string.IsNullOrEmpty(loginData.Password)
                && string.IsNullOrEmpty(loginData.CodicePin))
			{
				// gestione Credenziali di Default per il Caf, se le credenziali non fornite
				if ( browserHost.GestoreBrowser.AbilitatoUsoCaf())
				{
                    // Defaults apply only when SPID is not in use, all three login fields are
                    // empty and CAF use is enabled. GestioneCafInterno is computed from
                    // loginData.UserName before the decoded default overwrites it.
                    browserHost.GestoreBrowser.GestioneCafInterno = ( loginData.UserName != CUtility.Base64Decode(CDefaultUserData.UserName));
					loginData.UserName = CUtility.Base64Decode(CDefaultUserData.UserName);
					loginData.Password = CUtility.Base64Decode(CDefaultUserData.Password);
					loginData.CodicePin = CUtility.Base64Decode(CDefaultUserData.CodPin);
					loginData.CodiceSegreto = CUtility.Base64Decode(CDefaultUserData.COD_SEG);
				}
			}

			// An empty user name fails validation on every path, including SPID, once the defaults
			// have had their chance.
			if (string.IsNullOrEmpty(loginData.UserName))
			{
				return esitoBase.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, "Non fornito parametro in ingresso 'Nome Utente'", "");
			}
			return esitoBase;
		}

		/// <summary>
		/// Splits [pInizio, pFine] into consecutive inclusive windows of three calendar months
		/// minus a day. A start on the 1st of month M gives a window ending on the last day of
		/// month M+2, then the next starts on the 1st of M+3. The last window is cut at pFine, and
		/// pInizio after pFine gives an empty list.
		/// </summary>
		public void SuddividiIntervalliDate(DateTime pInizio, DateTime pFine)
		{
			_parametriLancio.listaPeriodi.Clear();
			DateTime inizioPeriodo = pInizio;
			DateTime finePeriodo = pInizio;
			while (inizioPeriodo <= pFine)
			{
				// AddMonths keeps the day of month when it can and otherwise uses the last day of
				// the target month, so windows that start late in a month can be a few days
				// shorter.
				finePeriodo = inizioPeriodo.AddMonths(3).AddDays(-1);
				if (finePeriodo > pFine)
				{
					finePeriodo = pFine;
				}

				_parametriLancio.listaPeriodi.Add(new CDateInterval(inizioPeriodo, finePeriodo));
				// The next window starts the day after this one ends; once the end has been
				// clamped to pFine the start passes pFine and the loop stops.
				inizioPeriodo = finePeriodo.AddDays(1);
			}
		}
		/// <summary>
		/// Checks the admin list page after a search. It returns true only when no message text is
		/// found, and false for the row-limit banner, for "documenti non trovati" (nothing in the
		/// period, no error recorded) and for any other message, which is recorded as a site error.
		/// </summary>
		public async Task<bool> VerificaEsitoRicercaFatture(string cfCondominio, CDateInterval periodo)
		{
			if (await VerificaPresenzaAvvisoLimiteNumeroFatture(cfCondominio))
			{
				return false;
			}

			// Short pause so that any message rendered after the search is present when the script
			// reads it.
			await Task.Delay(800);

			string jsVerifica = @"
				   var risultato = '';
				   var elems = document.querySelectorAll('.alert.ng-binding');
				   if (elems.length > 0) {
						risultato += elems[0].textContent;
				   }
				   elems = document.querySelectorAll('li.ng-binding');
				   if (elems.length > 0) {
						risultato += elems[0].textContent;
				   }
				   elems = document.querySelectorAll('p.alert-content');
				   if (elems.length > 0) {
						risultato += elems[0].textContent;
				   }
				   risultato;
				";

			// The script joins the text of the first element of three message selectors.
			// ExecuteScriptAsync returns it JSON-encoded, so an empty result is the literal "\"\""
			// and a missing value is "null".
			string risultatoRicerca = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(jsVerifica);
			if (risultatoRicerca == "null" || risultatoRicerca == "\"\"")
			{
				return true;
			}

			// The check runs on the lower-cased JSON text, which still contains the message words.
			if (risultatoRicerca.ToLower().Contains("documenti non trovati"))
			{
				return false;
			}
			// se arrivo qui c'è sicuramente un errore scatenato dall'Agenzia delle Entrate
			AggiungiSottoEsitoErrore(cfCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, "Errore durante la ricerca delle fatture per il soggetto fiscale " + cfCondominio + ", Errore sito AdE: '" + risultatoRicerca + "'", false);
			return false;
		}

		/// <summary>
		/// Reads the total from a text such as "... su 9123 totali", which gives 9123; with no
		/// match it returns -1.
		/// </summary>
		int EstraiNumeroFattureTotaliOltre8000(string input)
		{
			// Usa una regex per estrarre il numero totale delle fatture
			string pattern = @"su (\d+) totali";
			Match match = Regex.Match(input, pattern);

			if (match.Success)
			{
				return int.Parse(match.Groups[1].Value);
			}

			// Restituisci -1 se non è stato possibile estrarre il numero delle fatture totali
			return -1;
		}

		/// <summary>
		/// Counts the detail links on the current list page, using a relative href for admins and a
		/// hash route for commercialisti. A result that does not parse as an int records a
		/// sub-error and returns -1, which callers treat as "stop".
		/// </summary>
		private async Task<int> determinaQuanteFattureInPaginaCorrente(string cfCondominio, int pPagina)
		{
			string jsQuanteFatture = "debugger;";
			if (_tipoProfiloAccesso == EnumTipoProfiloAccesso.Amministratori)
			{
				jsQuanteFatture = @"document.querySelectorAll('[href*=""../fatture/dettaglio\""]').length;";
			}
			else
			{
				jsQuanteFatture = @"document.querySelectorAll('[href*=""#/fatture/dettaglio\""]').length;";
			}

			if (!int.TryParse(await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(jsQuanteFatture), out int quanteFatture))
			{
				AggiungiSottoEsitoErrore(cfCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, $"Impossibile ottenere il numero di fatture presenti nella pagina {pPagina} dell'elenco fatture");
				return -1;
			}
			return quanteFatture;
		}

		/// <summary>
		/// Looks for an info alert containing the "sono visualizzate le prime" text. The script
		/// returns a string, so the JSON result is decoded before comparing with "TROVATO", and a
		/// match records an error for the subject.
		/// </summary>
		private async Task<bool> VerificaPresenzaAvvisoLimiteNumeroFatture(string cfCondominio)
		{
			string jsVerificaPresenzaAvvisoLimiteNumeroFatture = @"
                var trovaAvvisoPaginazione = function() {
                  var risultato = false;
                  var domEl = ""p.alert.alert-info.ng-binding"";
                  var quanti = document.querySelectorAll(domEl).length;
                  for (let i = 0; i < quanti; i++) {
                    var elemento = document.querySelectorAll(domEl)[i];
                    risultato = elemento.textContent.includes(""sono visualizzate le prime"");
                    if (risultato)
                      break;
                  }
                  return risultato;
                }
                trovaAvvisoPaginazione() ? 'TROVATO' : 'NONTROVATO';
            ";

			string strResult = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(jsVerificaPresenzaAvvisoLimiteNumeroFatture);
			bool presenzaAvvisoLimiteNumeroFatture = JsonSerializer.Deserialize<string>(strResult) == "TROVATO";
			if (presenzaAvvisoLimiteNumeroFatture)
			{
				AggiungiSottoEsitoErrore(cfCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, "Il numero di fatture in questo intervallo di date è troppo elevato ( maggiore di 8000) limitarsi ad un periodo più breve.", true);
			}
			return presenzaAvvisoLimiteNumeroFatture;
		}


		/// <summary>
		/// Moves the list to its last page. Commercialisti click the setPage(totalPages) link if it
		/// shows up within 10; admins click the a.page-link whose text is exactly 'Ultima pagina'.
		/// </summary>
		private async Task<bool> VaiAllUltimaPagina(string cfCondominio)
		{
			if (_tipoProfiloAccesso == EnumTipoProfiloAccesso.Commercialisti)
			{
				string domEl = "a[data-ng-click='vm.setPage(vm.pager.totalPages)']";
				if ( await browserHost.GestoreBrowser.WaitForVisibility(domEl, 10)){
                    await browserHost.GestoreBrowser.querySelectorAllClick(domEl);
				};

				return true;
			}

			string jsBottoneUltimaPagina = @"
                    var trovaBottoneUltimaPagina = function() {
                      var risultato = false;
                      var quanti = document.querySelectorAll(""a.page-link"").length;
                      for (let i = 0; i < quanti; i++) {
                        var elemento = document.querySelectorAll(""a.page-link"")[i];
                        risultato = elemento.textContent === 'Ultima pagina';
                        if (risultato) {
                          elemento.click();
                          break;
                        }   
                      }
                      return risultato;
                    }

                    trovaBottoneUltimaPagina() ? 'TROVATO' : 'NONTROVATO';
                ";

			string strResult = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(jsBottoneUltimaPagina);
			bool trovatoBottoneUltimaPagina = JsonSerializer.Deserialize<string>(strResult) == "TROVATO";
			return true;
		}



		/// <summary>
		/// Returns (total pages, total invoices) or (-1, -1). It goes to the last page, counts the
		/// page-number elements, reads the last one's label, parses the page number, counts the
		/// invoices shown there and returns to the first page so the caller's page loop starts from
		/// the top.
		/// </summary>
		private async Task<(int, int)> EstrazioneNumeroTotalePaginePaginazione(string cfCondominio)
		{
			if (!await VaiAllUltimaPagina(cfCondominio))
			{
				AggiungiSottoEsitoErrore(cfCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile determinare numero totale pagine dell'elenco fatture. Non trovato pulsante che rimanda all'ultima pagina");
				return (-1, -1);
			}

			// Commercialisti pages load behind a spinner, so the counts are read only after it
			// hides.
			if (_tipoProfiloAccesso == EnumTipoProfiloAccesso.Commercialisti)
			{
				if (!await AttesaCheSpinnerSparisca())
				{
					AggiungiSottoEsitoErrore(cfCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, "Errore durante l'attesa della conclusione del caricamento dell'elenco fatture.");
					return (-1, -1);
				}
			}

			// The count is used as the index of the last page-number element in the next script;
			// with zero elements that index is -1.
			string jsQuantePagine = "document.querySelectorAll(\"" + _idElementoPaginazionePagina + "\").length";
			if (!int.TryParse(await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(jsQuantePagine), out int quantePagine))
			{
				AggiungiSottoEsitoErrore(cfCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, "Errore durante la determinazione del numero totale di pagine dell'elenco fatture");
				return (-1, -1);
			}

			jsQuantePagine = string.Format("document.querySelectorAll(\"{0}\")[{1}].textContent", _idElementoPaginazionePagina, quantePagine - 1);
			string strDatiRiga = JsonSerializer.Deserialize<string>(await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(jsQuantePagine));
			string regexParsing = "";
			// Regex.Match is case-sensitive, so the capital "Pagina" for admins and the lower-case
			// "pagina" for commercialisti must match the labels shown on each portal.
			if (_tipoProfiloAccesso == EnumTipoProfiloAccesso.Amministratori)
			{
				regexParsing = @"Pagina (\d+)";
			}
			else
			{
				regexParsing = @"pagina (\d+)";
			}

			Match match = Regex.Match(strDatiRiga, regexParsing);
			if (!match.Success)
			{
				AggiungiSottoEsitoErrore(cfCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, "Errore nel parsing del testo dell'ultima pagina presente in elenco.");
				return (-1, -1);
			}

			if (!int.TryParse(match.Groups[1].Value, out int numeroTotalePagine))
			{
				AggiungiSottoEsitoErrore(cfCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, "Errore durante la determinazione del numero totale di pagine dell'elenco fatture");
				return (-1, -1);
			}
			// The total assumes 50 rows on each earlier page. For example, last label "Pagina 4"
			// with 17 links on that page gives (4 - 1) * 50 + 17 = 167, returned as (4, 167).
			int quanteFatture = await determinaQuanteFattureInPaginaCorrente(cfCondominio, numeroTotalePagine);
			if (quanteFatture == -1)
			{
				AggiungiSottoEsitoErrore(cfCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, $"Errore nel conteggio delle fatture presenti nella pagina {numeroTotalePagine}.");
				return (-1, -1);
			}
			quanteFatture = (numeroTotalePagine - 1) * 50 + quanteFatture; // le pagine precedenti hanno 50 righe di dati, quella corrente ha un numero inferiore di fatture, che si trovano nella variabile quanteFatture

			// The caller's page loop starts from the first page, so the list must be reset here;
			// the navigation result is not checked.
			await VaiAllaPrimaPagina();

			return (numeroTotalePagine, quanteFatture);
		}

		/// <summary>
		/// Polls the spinner element's display style until it reads "none", with 30 as the timeout
		/// passed to WaitForCondition.
		/// </summary>
		private async Task<bool> AttesaCheSpinnerSparisca()
		{
			return await browserHost.GestoreBrowser.WaitForCondition("document.getElementById(\"spinner\").style.display", pTesto => pTesto == "none", 30);
		}


		/// <summary>
		/// Handles the service-enrolment state of the current subject. It probes three things
		/// first: the list link becoming visible within 4, the enrolment link, and a "Hai aderito"
		/// success banner. In verificaCondomini mode it reports the status and returns true;
		/// otherwise it may enrol automatically, and it returns false when the caller should stop
		/// processing this subject.
		/// </summary>
		private async Task<bool> RisolviRichiestaAdesione(string cfCondominio, string idElencoFatture)
		{
			string strInput = "";

			bool presenzaLinkElencoFatture = await browserHost.GestoreBrowser.WaitForVisibility(idElencoFatture, 4);
			bool presenzaAdesione = await browserHost.GestoreBrowser.querySelectorAll("[href='#/home/adesione'].ng-scope");
			bool presenzaAdesioneEffettuata = await browserHost.GestoreBrowser.querySelectorAllWithText(".alert.alert-success.ng-binding.ng-scope", "textContent", "Hai aderito", false);

			Logga("presenzaLinkElencoFatture=" + presenzaLinkElencoFatture.ToString(), LogGravitaEnum.dettagliato);
			Logga("presenzaAdesioneEffettuata=" + presenzaAdesioneEffettuata.ToString(), LogGravitaEnum.dettagliato);
			Logga("presenzaAdesione=" + presenzaAdesione.ToString(), LogGravitaEnum.dettagliato);

			// A second, shorter wait for a late enrolment link; its result is discarded, so
			// presenzaAdesione keeps the value of the first probe.
			if (!presenzaAdesione)
			{
				await browserHost.GestoreBrowser.WaitForVisibility("[href='#/home/adesione'].ng-scope", 2);
			}

            // la procedura seguente serve sia in verifica condomini, che in scarica fatture
            if (_parametriLancio.verificaCondomini && (presenzaLinkElencoFatture || presenzaAdesione))
			{
				// In verify mode a subject with only the enrolment link is reported as not
				// enrolled, yet true is returned so the caller treats the check itself as done.
				if (!presenzaLinkElencoFatture && presenzaAdesione)
				{
					AggiungiSottoEsitoErrore(cfCondominio, TipoErroreEnum.adesioneFattureNonEffettuata, "Non è stata effettuata l'adesione al servizio di consultazione e acquisizione delle fatture elettroniche");
					return true;
				}
				// Without a p.alert.ng-binding element GestioneMessaggioAdesione would have no
				// message to read, so the state is reported as undeterminable.
				if (!await browserHost.GestoreBrowser.querySelectorAll("p.alert.ng-binding"))
				{
					AggiungiSottoEsitoErrore(cfCondominio, TipoErroreEnum.adesioneFattureNonEffettuata, "Non è possibile determinare lo stato dell'adesione al servizio di consultazione e acquisizione delle fatture elettroniche.");
					return true;
				}
				// The alert text is classified as in progress, enrolled or plain ok by
				// GestioneMessaggioAdesione in commercialisti mode.
				await GestioneMessaggioAdesione(cfCondominio, true);
				return true;
			}

			// Enrolment runs only when the link is present, no "Hai aderito" banner is shown and
			// aderisciAutomaticamenteServizio is set.
			if (presenzaAdesione && ! presenzaAdesioneEffettuata )
			{
				// Without the automatic-enrolment option a subject that needs enrolment is
				// recorded as an error and skipped.
				if (!aderisciAutomaticamenteServizio)
				{
					AggiungiSottoEsitoErrore(cfCondominio, TipoErroreEnum.adesioneFattureNonEffettuata, "Non è stata effettuata l'adesione al servizio di consultazione e acquisizione delle fatture elettroniche");
					return false;
				}
				// adesione al servizio
				Logga("l'elaborazione del soggetto fiscale '" + cfCondominio + "' richiede adesione al servizio", LogGravitaEnum.per_utente);
				// Enrolment wizard steps: open the enrolment page, open the modal, tick the "ho
				// letto" checkbox, confirm, then wait for the success text. Each wait up to 30
				// fails the subject with a specific message.
				strInput = "document.querySelectorAll(\"[href='#/home/adesione'].ng-scope\")[0].click();";
				await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);

				if (!await browserHost.GestoreBrowser.WaitForVisibility("[data-target='#modale-adesione']", 30))
				{
					browserHost.MostraFinestraBrowser(false, false);
					AggiungiSottoEsitoErrore(cfCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, "Non è stato possibile trovare il bottone per aderire al servizio fatturazione");
					return false;
				}

				bool okAdesioneServizio = false;

				strInput = "document.querySelectorAll(\"[data-target='#modale-adesione']\")[0].click();";
				await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);
				if (!await browserHost.GestoreBrowser.WaitForVisibility("[data-ng-model='vm.checkboxAdesione']", 30))
				{
					AggiungiSottoEsitoErrore(cfCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, "Non è stato possibile trovare il flag 'ho letto' in accettazione adesione");
					return false;
				}
				strInput = "document.querySelectorAll(\"[data-ng-model='vm.checkboxAdesione']\")[0].click();";
				await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);

				// window.confirm is replaced with a function that returns true so the browser
				// confirmation dialog does not stop the script before the button click is handled.
				strInput = @"                              
							window.confirm = function(){ return true; };     
							document.querySelectorAll(""#button-adesione"")[0].click();";

				await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);

				// Success is detected only from the "presa in carico" text; without it false is
				// returned and nothing more is recorded here.
				okAdesioneServizio = await browserHost.GestoreBrowser.WaitForVisibilityText("p.alert-success.ng-binding", "textContent", "La richiesta di adesione è stata presa in carico in data", 30);

				if (okAdesioneServizio)
				{
					Logga("L'adesione al servizio di fatturazione elettronica per il soggetto fiscale " + cfCondominio + " è avvenuta con successo", LogGravitaEnum.successo);
					await GestioneMessaggioAdesione(cfCondominio, true);
					return true;
				}
				else
				{
					return okAdesioneServizio;
				}
			}
			else
			{
				// Reached when there is no enrolment link, or when the "Hai aderito" banner is
				// shown; only the case where neither the list link nor the enrolment link was
				// found fails.
				if (!presenzaLinkElencoFatture && !presenzaAdesione)
				{
					AggiungiSottoEsitoErrore(cfCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, "Non è stato possibile trovare il link all'elenco delle fatture e nemmeno il link per aderire al servizio fatturazione");
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Dispatches to the profile-specific first-page action using _tipoProfiloAccesso.
		/// </summary>
		private async Task<bool> VaiAllaPrimaPagina()
		{
			if (_tipoProfiloAccesso == EnumTipoProfiloAccesso.Commercialisti)
			{
				return await VaiAllaPrimaPaginaCommercialisti();
			}
			else
			{
				return await VaiAllaPrimaPaginaAmministratori();
			}
		}

		/// <summary>
		/// Dispatches to the profile-specific next-page action using _tipoProfiloAccesso.
		/// </summary>
		private async Task<bool> VaiAllaProssimaPagina()
		{
			if (_tipoProfiloAccesso == EnumTipoProfiloAccesso.Commercialisti)
			{
				return await VaiAllaProssimaPaginaCommercialisti();
			}
			else
			{
				return await VaiAllaProssimaPaginaAmministratori();
			}
		}

		/// <summary>
		/// Clicks the setPage(1) link and waits for the spinner; false when the link is not visible
		/// within 30 or the spinner stays.
		/// </summary>
		private async Task<bool> VaiAllaPrimaPaginaCommercialisti()
		{
			string domId = "a[data-ng-click='vm.setPage(1)']";
			if (! await browserHost.GestoreBrowser.WaitForVisibility(domId, 30))
			{
				return false;
			}

			string strInput= "document.querySelectorAll(\"" + domId + "\")[0].click();";
			await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);
			if (!await AttesaCheSpinnerSparisca())
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Clicks the a.page-link whose text is exactly 'Prima Pagina', with a capital P unlike the
		/// 'Ultima pagina' label used by VaiAllUltimaPagina. It returns true whether or not such a
		/// link was found.
		/// </summary>
		private async Task<bool> VaiAllaPrimaPaginaAmministratori()
		{
			string jsBottonePrimaPagina = @"
                    var trovaBottonePrimaPagina = function() {
                      var risultato = false;
                      var quanti = document.querySelectorAll(""a.page-link"").length;
                      for (let i = 0; i < quanti; i++) {
                        var elemento = document.querySelectorAll(""a.page-link"")[i];
                        risultato = elemento.textContent === 'Prima Pagina';
                        if (risultato) {
                          elemento.click();
                          break;
                        }   
                      }
                      return risultato;
                    }

                    trovaBottonePrimaPagina() ? 'TROVATO' : 'NONTROVATO';
                ";

			string strResult = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(jsBottonePrimaPagina);
			bool trovatoBottonePrimaPagina = JsonSerializer.Deserialize<string>(strResult) == "TROVATO";

			return true;
		}
		/// <summary>
		/// Clicks the currentPage + 1 link and waits for the spinner; false when the link does not
		/// appear within 30.
		/// </summary>
		private async Task<bool> VaiAllaProssimaPaginaCommercialisti()
		{
			string domId = "a[data-ng-click='vm.setPage(vm.pager.currentPage + 1)']";
			if (!await browserHost.GestoreBrowser.WaitForVisibility(domId, 30))
			{
				return false;
			}
			string? strInput = "document.querySelectorAll(\"" + domId + "\")[0].click();";
			await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);
			if (!await AttesaCheSpinnerSparisca())
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Same selector and spinner wait as the commercialisti version.
		/// </summary>
		private async Task<bool> VaiAllaProssimaPaginaAmministratori()
		{
			string domId = "a[data-ng-click='vm.setPage(vm.pager.currentPage + 1)']";
			if (!await browserHost.GestoreBrowser.WaitForVisibility(domId, 30))
			{
				return false;
			}
			string strInput = "document.querySelectorAll(\"" + domId + "\")[0].click();";
			await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);
			if (!await AttesaCheSpinnerSparisca())
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Waits up to 30 for an a.btn whose text contains "Fatture elettroniche e altri dati IVA".
		/// The script goes through JSHelper so the &lt;&lt;DEBUGGER&gt;&gt; placeholders are
		/// replaced by ApplyReplacements, and errors inside the script return 'NO' so polling
		/// continues.
		/// </summary>
		private async Task<bool> AttendiPresenzaLinkFattureIvaComm()
		{
			JSHelper.SetTemplate(@"
                    var cercaElemento = function() {
                        try {
                            <<DEBUGGER>>
                            const linkFatture = Array.from(document.querySelectorAll('a.btn'))
                                .find(el => el.textContent.includes(""Fatture elettroniche e altri dati IVA""));

                            if (linkFatture) {
                                 return 'TROVATO';
                            }
                            return 'NO';                           
                           
                        } catch (e) {
                            <<DEBUGGER>>
                            return 'NO';
                        }
                   };

                   cercaElemento();
                ");
			return await browserHost.GestoreBrowser.WaitForCondition(JSHelper.ApplyReplacements(), pTesto => pTesto == "TROVATO", 30);
		}

		/// <summary>
		/// Processes one period of the commercialisti list through the JSON API and downloads the
		/// matching invoices. The result has three states: null when the user cancelled (the caller
		/// aborts the subject), false when the list could not be read or exceeded the limit (the
		/// caller stops the remaining periods), and true when the period was handled, even if
		/// single invoices failed.
		/// </summary>
		private async Task<bool?> ElaboraPeriodoElencoFattureCommercialistiViaApi(string cfCondominio, CDateInterval periodo, string urlElenco, string referer, string descrizioneDirezione, bool pEmesse)
		{
			CRispostaElencoFattureApiCommercialisti? rispostaApi;
			CookieContainer cookieContainer;
			HttpResponseMessage response;

			try
			{
				var baseAddress = new Uri(urlElenco);
				// Cookies are copied from WebView2 so the HttpClient requests run in the same
				// authenticated session as the browser.
				cookieContainer = await OttieniCookies(urlElenco, baseAddress);
				// Each period gets its own handler and client, disposed at the end of the try
				// block before the rows are processed.
				using var handler = new HttpClientHandler { CookieContainer = cookieContainer };
				using var loggingHandler = new CLoggingHandler(handler);
				using var client = new HttpClient(loggingHandler) { BaseAddress = baseAddress };

				// The captured x-b2bcookie and x-token values go into the default headers together
				// with Referer and Content-Type.
				AggiungiTutteLeHeaderCommercialisti(client);
				AggiungiHeader(client, "Referer", referer);
				AggiungiHeader(client, "Content-Type", "application/json");

				response = await client.GetAsync(baseAddress);
				// Only 200 is accepted; any other status records a sub-error and ends the period
				// with false.
				if (response.StatusCode != HttpStatusCode.OK)
				{
					AggiungiSottoEsitoErrore(cfCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, $"Errore durante la richiesta dell'elenco fatture {descrizioneDirezione} via API ({response.StatusCode})");
					return false;
				}

				var rispostaJson = await response.Content.ReadAsStringAsync();
				// Deserialisation returns null for a JSON null body and throws on malformed JSON,
				// which the catch turns into false.
				rispostaApi = JsonSerializer.Deserialize<CRispostaElencoFattureApiCommercialisti>(rispostaJson);
			}
			catch (Exception ex)
			{
				AggiungiSottoEsitoErrore(cfCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, $"Errore imprevisto durante l'ottenimento dell'elenco fatture {descrizioneDirezione} via API: {ex.Message}");
				return false;
			}

			if (rispostaApi == null)
			{
				AggiungiSottoEsitoErrore(cfCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, $"Risposta dell'API elenco fatture {descrizioneDirezione} non interpretabile");
				return false;
			}

			// The server reports its own limit. For example, TotaleFatture 9000 with
			// LimiteBloccoTotaleFatture 8000 rejects the period, and the false result makes the
			// caller skip the remaining periods of this subject.
			if (rispostaApi.TotaleFatture > rispostaApi.LimiteBloccoTotaleFatture)
			{
				AggiungiSottoEsitoErrore(cfCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, "Il numero di fatture in questo intervallo di date è troppo elevato " + $"( maggiore di {rispostaApi.LimiteBloccoTotaleFatture}) limitarsi ad un periodo più breve.", false);
				return false;
			}

			// Each API invoice is mapped to a CRigaElencoFatture so the filters and download
			// helpers below work on the same shape as the table path.
			var righeApi = rispostaApi.Fatture.Select(f => MappaFatturaApiCommercialistiInRiga(f, pEmesse)).ToList();
			Logga($"Numero fatture trovate: {righeApi.Count} nel periodo " + periodo.Inizio.ToString("dd/MM/yyyy") + " - " + periodo.Fine.ToString("dd/MM/yyyy"), LogGravitaEnum.per_utente);

			for (int indiceFattura = 0; indiceFattura < righeApi.Count; indiceFattura++)
			{
				// Cancellation is checked before each invoice; the null result tells
				// NavigazioneCommercialisti to return false for this subject.
				if (cancellationToken.IsCancellationRequested)
				{
					var errorAnnu = this.esitoOperazione.AggiungiEsitoSoggetto(cfCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "procedura interrotta dall'utente");
					SegnalaAnomalia(errorAnnu.descrizione);
					return null;
				}

				var riga = righeApi[indiceFattura];

				// Integer percentage over subjects, not invoices: subject 2 of 5 gives 2 * 100 / 5
				// = 40. ListaSoggettiFiscali is non-null here because NavigazioneFatture fills it
				// before processing subjects.
				if (progress != null)
				{
					progress.Report(new CProgressoElaborazione()
					{
						NumeroElemento = this._counter,
						PercentualeAvanzamento = (this._counter * 100) / _parametriLancio.ListaSoggettiFiscali.Count,
						TotaleElementi = _parametriLancio.ListaSoggettiFiscali.Count,
						MessaggioPersonalizzato = $"Elaborazione soggetto fiscale {cfCondominio} " + string.Format(@"({0} di {1}) Fattura {2} di {3}", _counter, _parametriLancio.ListaSoggettiFiscali.Count, indiceFattura + 1, righeApi.Count)

					});
				}


				// save files in case of CS flow
				if (_lavoroFattureCS)
				{
                    // CS flow filter: only numbers that start with "CS" are kept, and a non-empty
                    // _listaFattureCSDaScaricare further limits them to the listed numbers.
                    if ( ! riga.NumeroFattura.StartsWith("CS") )
					{
                        Logga("scarto la fattura perché il numero non inizia con 'CS'", LogGravitaEnum.dettagliato);
                        continue;
                    }
					if (_listaFattureCSDaScaricare.Count > 0)
					{
						if (! _listaFattureCSDaScaricare.Contains(riga.NumeroFattura))
						{
							Logga("Fattura non elaborata perché non è nell'elenco delle fatture CS da scaricare", LogGravitaEnum.dettagliato);
							continue;
						}
					}
				}

				// Containment test on the listing's Sdi text: an entry that contains it excludes
				// the row, and an empty Sdi is contained in every entry.
				if (!_parametriLancio.separaPerSDI && _parametriLancio.listaSdiEsclusi.Count > 0 && _parametriLancio.listaSdiEsclusi.Any(e => e.Contains(riga.Sdi)))
				{
					Logga("Fattura non elaborata perché lo Sdi '" + riga.Sdi + "' è da escludere", LogGravitaEnum.dettagliato);
					continue;
				}

				if (_parametriLancio.listaFattureDaEscludere.Count > 0)
				{
					// Same concatenation as ChiaveFattura but without the "N/A" fallbacks, so a
					// null part contributes an empty string here.
					var chiaveFattura = riga.NumeroFattura + riga.DataEmissione + riga.IdentificativoFornitore;
					if (_parametriLancio.listaFattureDaEscludere.Contains(chiaveFattura))
					{
						Logga("Fattura non elaborata perché in elenco fatture da non scaricare", LogGravitaEnum.dettagliato);
						continue;
					}
				}
				// Substring test: an entry "0123" keeps a supplier id "X0123Y". A null supplier id
				// throws here, because Contains is called on it.
				if (_parametriLancio.listaPIVAFornitori.Count > 0 && !_parametriLancio.listaPIVAFornitori.Any(e => riga.IdentificativoFornitore.Contains(e)))
				{
					Logga("Fattura non elaborata perché la partiva iva del fornitore (" + riga.IdentificativoFornitore + ") non è da includere", LogGravitaEnum.dettagliato);
					continue;
				}

				// The archive check runs first. The disk check is deferred when separaPerSDI is
				// set, because the target folder depends on the SDI code read later from the
				// detail page.
				if (await FatturaInStorageAsync(riga, cfCondominio))
				{
					continue;
				}

				if (!_parametriLancio.separaPerSDI && await FatturaGiaScaricataAsync(riga, cfCondominio))
				{
					continue;
				}

				// The detail URL built during mapping is opened directly instead of clicking in
				// the list.
				if (!await browserHost.GestoreBrowser.NavigaEAttendiPagina(riga.UrlDettaglioDiretto, 30))
				{
					AggiungiSottoEsitoErrore(cfCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile raggiungere la pagina di dettaglio della fattura '" + riga.ChiaveFatturaPerLog + "'");
					continue;
				}

				// Without the download button the reason has already been recorded, so the row is
				// skipped.
				if (!await CercaDiAccedereADownloadFatturaCommercialisti(cfCondominio, riga))
				{
					continue;
				}

				// The SDI code is read when it is needed, either for the ElencoSDITMax filter or
				// for the SDI subfolder.
				if (escludiSDITMax || _parametriLancio.separaPerSDI) // se escludo sditmax però non leggo il file sdi... leggo lo stesso il file sdi
				{
					string SDISdiFattura = string.Empty;
					var esitoPrelievoSDI = await PrelievoCodiceSDICommercialisti(cfCondominio, riga);
					if (!esitoPrelievoSDI.IsOk)
					{
						Logga(esitoPrelievoSDI.descrizione, LogGravitaEnum.warning);
						// l'errore viene segnalato come errore nell'acquisizione dell'elenco delle fatture disponibili, se non è stato possibile effettuare lo scarico del file della fattura, il motivo viene riportato più chiaramente nella segnalazione dell'errore relativo allo scarico del file
						this.esitoOperazione.AggiungiEsitoSoggetto(cfCondominio, EsitoOperazioneEnum.avviso, TipoErroreEnum.licenzaCondominioNonPresente, esitoPrelievoSDI.descrizione);
					}
					else
					{
						// PrelievoCodiceSDICommercialisti also wrote the code into riga.Sdi, so
						// getNomeFileFattura now uses the real code for the SDI subfolder.
						SDISdiFattura = esitoPrelievoSDI.datoAggiuntivo as string;

						if ( escludiSDITMax)
						{
							// Codes in CIstanzaScraping.ElencoSDITMax are skipped and no download
							// is attempted.
							if (CIstanzaScraping.ElencoSDITMax.Contains(SDISdiFattura))
							{
								Logga($"Scarto la fattura '{riga.NumeroFattura} - {riga.DataEmissione}' perché si tratta di una fattura già archiviata/gestita da ObriDex. Sdi Fattura: {SDISdiFattura}", LogGravitaEnum.dettagliato);
								continue;
							}
						}
					}
					// Deferred duplicate check, now that the SDI subfolder of the target file is
					// known.
					if (_parametriLancio.separaPerSDI && await FatturaGiaScaricataAsync(riga, cfCondominio))
					{
						continue;
					}
				}

				// A failed download is only logged; the loop moves on to the next invoice.
				CEsitoOperazione downloadFileFatturaEsito = await ScaricaFileFatturaCommercialisti(cfCondominio, riga);
				if (downloadFileFatturaEsito.esito != EsitoOperazioneEnum.ok)
				{
					Logga("Errore download fattura " + riga.NumeroFattura + " - " + riga.DataEmissione + " : " + downloadFileFatturaEsito.descrizione, LogGravitaEnum.errore);
					continue;
				}

				int quanteSono = _numeroFattureScaricate;
				// Run-wide count of downloaded files; NavigazioneFatture uses it to report a
				// period with no invoices.
				_numeroFattureScaricate++;

				// The saved file path travels in datoAggiuntivo of the download result.
				await AggiungiFatturaAdElencoScaricate(riga, downloadFileFatturaEsito.datoAggiuntivo as string, cfCondominio);
				Logga("fine download fattura", LogGravitaEnum.dettagliato);
			}

			// True even when some invoices were skipped or failed; those cases are recorded one by
			// one.
			return true;
		}

		/// <summary>
		/// List URL for received invoices, with both dates in ddMMyyyy and v set from
		/// CIstanzaScraping.GetUnixTime(). pEmesse false makes the mapping take the emitter as
		/// counterpart.
		/// </summary>
		private Task<bool?> ElaboraPeriodoFattureRicevuteCommercialistiViaApi(string cfCondominio, CDateInterval periodo)
		{
            string url = string.Format("https://ivaservizi.agenziaentrate.gov.it/cons/cons-services/rs/fe/ricevute/dal/{0:ddMMyyyy}/al/{1:ddMMyyyy}/ricerca/ricezione?v={2}",
                periodo.Inizio,
                periodo.Fine,
                CIstanzaScraping.GetUnixTime());

			return ElaboraPeriodoElencoFattureCommercialistiViaApi(cfCondominio, periodo, url, "https://ivaservizi.agenziaentrate.gov.it/cons/cons-web/fatture/ricevute", "ricevute", false);
		}
		/// <summary>
		/// List URL for emitted invoices, without the "ricerca/ricezione" segment of the received
		/// one. pEmesse true makes the mapping take the client as counterpart.
		/// </summary>
		private Task<bool?> ElaboraPeriodoFattureEmesseCommercialistiViaApi(string cfCondominio, CDateInterval periodo)
		{
            string url = string.Format("https://ivaservizi.agenziaentrate.gov.it/cons/cons-services/rs/fe/emesse/dal/{0:ddMMyyyy}/al/{1:ddMMyyyy}?v={2}",
                periodo.Inizio,
                periodo.Fine,
                CIstanzaScraping.GetUnixTime());

			return ElaboraPeriodoElencoFattureCommercialistiViaApi(cfCondominio, periodo, url, "https://ivaservizi.agenziaentrate.gov.it/cons/cons-web/fatture/emesse", "emesse", true);
		}

		/// <summary>
		/// Converts an API invoice into a list row for either direction; IdentificativoFornitore
		/// and NomeFornitore hold the counterparty, which is the client for emitted invoices.
		/// </summary>
		private CRigaElencoFatture MappaFatturaApiCommercialistiInRiga(CFatturaApiCommercialisti pFattura, bool pEmesse)
		{
			// The id is "0" + TipoInvio + IdFattura. For example, TipoInvio "T" and IdFattura
			// "123" give "0T123"; getUrlDownloadFattura later cuts it back with offset 1, giving
			// "T123".
			string idInvio = "0" + pFattura.TipoInvio + pFattura.IdFattura;
			// A date the converter cannot parse keeps its raw API text, and getNomeFileFattura
			// later uses that text in the file name.
			var dataFatturaConvertita = CUtility.ConvertiStringInDateTimeFormatoInglese(pFattura.DataFattura);
			// The conditional operator binds looser than ??, so this is pEmesse ? (PivaCliente ??
			// CfCliente) : (PivaEmittente ?? CfEmittente): the VAT number first, the fiscal code
			// as fallback.
			string? identificativoFornitore = pEmesse ? pFattura.PivaCliente ?? pFattura.CfCliente : pFattura.PivaEmittente ?? pFattura.CfEmittente;
			string? nomeFornitore = pEmesse ? pFattura.DenominazioneCliente : pFattura.DenominazioneEmittente;
			string percorsoFiltro = pEmesse ? "emesse" : "ricevute";

			// Link uses the hash-route prefix that getUrlDownloadFattura strips for
			// commercialisti, and UrlDettaglioDiretto is the page opened before the download.
			return new CRigaElencoFatture
			{
				TipoDocumento = pFattura.TipoDocumento,
				NumeroFattura = pFattura.NumeroFattura,
				DataEmissione = dataFatturaConvertita?.ToString("dd/MM/yyyy") ?? pFattura.DataFattura,
				IdentificativoFornitore = identificativoFornitore,
				NomeFornitore = nomeFornitore,
				Imponibile = pFattura.Imponibile,
				Imposta = pFattura.Imposta,
				Sdi = pFattura.TipoInvio,
				FattureConsegnate = pFattura.TestoFattureConsegnate,
				Link = "#/fatture/dettaglio/" + idInvio,
				UrlDettaglioDiretto = "https://ivaservizi.agenziaentrate.gov.it/cons/cons-web/fatture/" + percorsoFiltro + "/" + idInvio
			};
		}

		/// <summary>
		/// Commercialisti navigation for one subject: open the IVA services link, wait for the
		/// received or emitted link, recover from the login-error page, settle enrolment, open the
		/// list until the #dal field appears, then process each period through the API. It returns
		/// false to make the caller record a site error.
		/// </summary>
		private async Task<bool> NavigazioneCommercialisti(string cfCondominio)
		{
			_tipoProfiloAccesso = EnumTipoProfiloAccesso.Commercialisti;
			// Paging selector for this profile, read by the shared paging helpers.
			_idElementoPaginazionePagina = "a[data-ng-click='vm.setPage(page)']";
			string strInput = "";

			// attendi comparsa del bottone Fatture Elettroniche e altri dati IVA
			if (!await AttendiPresenzaLinkFattureIvaComm())
			{
				AggiungiSottoEsitoErrore(cfCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile trovare link 'Fatture elettroniche e altri dati IVA'");
				return false;
			}

			// click su Fatture elettroniche e altri dati IVA
			strInput = @"
                // Cerca il link il cui testo contiene la dicitura richiesta.
                const linkFatture = Array.from(document.querySelectorAll('a.btn'))
                    .find(el => el.textContent.includes(""Fatture elettroniche e altri dati IVA""));

                if (linkFatture) {
                    linkFatture.click();
                }

                ";
			// The click result is not read; the visibility wait below decides whether navigation
			// succeeded.
			await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);

			// piu` possibile errori: ad esempio l'impresa in questione si non completata l'adesione
			// devo quindi verificare la presenza della dicitura 'Hai aderito in data
			var dataLink = "a[href='/cons/cons-web/fatture/ricevute']:has(i)";
			// With fattureAcquisto set, the "emesse" link is used, consistent with the period loop
			// below, which then calls the emitted-invoice API.
			if (_parametriLancio.fattureAcquisto)
			{
				dataLink = "a[href='/cons/cons-web/fatture/emesse']:has(i)";
			}

			// The same link is passed to RisolviRichiestaAdesione and clicked afterwards, so it
			// must be visible here.
			if (!await browserHost.GestoreBrowser.WaitForVisibility(dataLink, 30))
			{
				AggiungiSottoEsitoErrore(cfCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile raggiungere pagina 'Home Consultazione' fatture. (non trovato link con dicitura 'le tue fatture ricevute' )");
				return false;
			}

			// se il sito evidenzia un errore di login
			if (browserHost.GestoreBrowser.getCurrentUrl() == "https://ivaservizi.agenziaentrate.gov.it/common/fc-static-web/error-login.html")
			{
				// On the login-error page the first anchor is clicked, and the consultation home
				// heading must come back within 30, otherwise the session is treated as expired.
				strInput = @"document.querySelectorAll(""a"")[0].click();";
				await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);
				if (!await browserHost.GestoreBrowser.WaitForVisibilityText("h1.ng-scope", "textContent", "Home Consultazione", 30))
				{
					AggiungiSottoEsitoErrore(cfCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, "Sessione scaduta");
					return false;
				}
			}
			// potrebbe improvvisamente apparire richiesta di adesione, questa attesa nasce perché non trovavo elemento , poi comparso e mandava errore
			if (! await RisolviRichiestaAdesione(cfCondominio, dataLink))
			{
				return false;
			}

			Logga("click su fatture ricevute", LogGravitaEnum.dettagliato);
			// Opens the invoice list by clicking the link waited for above.
			strInput = "document.querySelectorAll(\"" + dataLink + "\")[0].click();";
			await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);

			// #dal is the start-date field, used only as a sign that the list page loaded; dates
			// are sent through the API, not typed in.
			var okDataDal = await browserHost.GestoreBrowser.WaitForVisibility("#dal", 30);

			if (!okDataDal)
			{

				AggiungiSottoEsitoErrore(cfCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile raggiungere pagina elenco fatture. (non trovato id '#dal' )");
				return false;
			}

			// The URL is checked again because the click can land on the login-error page.
			if (browserHost.GestoreBrowser.getCurrentUrl() == "https://ivaservizi.agenziaentrate.gov.it/common/fc-static-web/error-login.html")
			{
				AggiungiSottoEsitoErrore(cfCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, "Sessione scaduta");
				return false;
			}

			Logga("dopo click su fatture ricevute o emesse", LogGravitaEnum.dettagliato);
			// A second wait, with a fallback that clicks the 'ricevute' tab and waits once more
			// for #dal.
			okDataDal = await browserHost.GestoreBrowser.WaitForVisibility("#dal", 30);
			if (!okDataDal)
			{
				if ( await browserHost.GestoreBrowser.WaitForVisibility("a.show[href='#/fatture/ricevute']", 10))
				{
                    await browserHost.GestoreBrowser.querySelectorAllClick("a.show[href='#/fatture/ricevute']");
                    await Task.Delay(600);
                    okDataDal = await browserHost.GestoreBrowser.WaitForVisibility("#dal", 10);
				}
				

				if (!okDataDal)
				{
					AggiungiSottoEsitoErrore(cfCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile trovare #dal (data inizio estrazione dati)");
					return false;
				}
			}

			// Periods run in order. A null result (cancelled) ends the subject with false, while
			// false stops the remaining periods but the subject still counts as processed.
			foreach (var periodo in _parametriLancio.listaPeriodi)
			{
				bool? esitoRisoluzionePeriodo;
				if (!_parametriLancio.fattureAcquisto)
				{
					esitoRisoluzionePeriodo = await ElaboraPeriodoFattureRicevuteCommercialistiViaApi(cfCondominio, periodo);
				}
				else
				{
					esitoRisoluzionePeriodo = await ElaboraPeriodoFattureEmesseCommercialistiViaApi(cfCondominio, periodo);
				}

				if (!esitoRisoluzionePeriodo.HasValue)
				{
					return false;
				}
				if (esitoRisoluzionePeriodo == false)
				{
					break;
				}
			}

			return true;
		}

		/// <summary>
		/// Builds the CDatiFattura record for storage and the downloaded list. The counterpart goes
		/// into the cessionario fields for emitted invoices and into the cedente fields for
		/// received ones, unparsable dates and amounts fall back to DateTime.MinValue and 0, and
		/// EmessaRicevuta is "E" or "R".
		/// </summary>
		private CDatiFattura CreaCDatiFatturaDaRigaAdE(CRigaElencoFatture pRiga, string pCfSoggetto)
		{
			return new CDatiFattura
			{
				IdProfilo = CodiceLicenza,
				IdSoggettoFiscale = pCfSoggetto,
				TipoFattura = pRiga.TipoDocumento,
				TipoDocumento = pRiga.TipoDocumento,
				NumeroFattura = pRiga.NumeroFattura,
				DataEmissione = CUtility.ConvertiStringInDateTime(pRiga.DataEmissione) ?? DateTime.MinValue,
				IdCessionarioCommittente = _parametriLancio.fattureAcquisto ? pRiga.IdentificativoFornitore : null,
				RagSocCessionarioCommittente = _parametriLancio.fattureAcquisto ? pRiga.NomeFornitore : null,
				IdCedentePrestatore = _parametriLancio.fattureAcquisto ? null : pRiga.IdentificativoFornitore,
				RagSocCedentePrestatore = _parametriLancio.fattureAcquisto ? null : pRiga.NomeFornitore,
				Imponibile = CUtility.ConvertiStringInDecimal(pRiga.Imponibile) ?? 0,
				Imposta = CUtility.ConvertiStringInDecimal(pRiga.Imposta) ?? 0,
				FattureConsegnate = pRiga.FattureConsegnate,
				SdiFile = pRiga.Sdi,
				EmessaRicevuta = _parametriLancio.fattureAcquisto ? "E" : "R",
				InConservazioneSuServer = false
			};
		}

		/// <summary>
		/// Records a downloaded file. It returns false when skipped or when the record cannot be
		/// built, and true otherwise, including when the XML conversion fails (that failure is
		/// recorded as a sub-error). Callers ignore the value.
		/// </summary>
		private async Task<bool> AggiungiFatturaAdElencoScaricate(CRigaElencoFatture pRiga, string pPercorsoFileXml, string pCfSoggetto)
		{
			// Recording is skipped while EsecuzioneDaObridex is true. The file is already on disk
			// at this point.
			if (EsecuzioneDaObridex) return false;
			CDatiFattura? datiFattura = null;

			try
			{
				// Building the record can throw, for example on unexpected row text, so it is
				// isolated and logged.
				datiFattura = CreaCDatiFatturaDaRigaAdE(pRiga, pCfSoggetto);
			}
			catch (Exception ex)
			{
				Logga($"Errore imprevisto nella creazione dell'oggetto CDatiFattura: {ex}", LogGravitaEnum.errore);
				return false;
			}

			// The helper gets the shared listaFatture, the storage and the PDF and p7m options,
			// and returns its own result.
			var esitoOperazione = await CUtilityFattureXML.AggiungiFatturaAdElencoScaricate(
				pPercorsoFileXml,
				pCfSoggetto,
				_parametriLancio.salvaPdfFattura,
				_parametriLancio.convertiP7mInXml,
				datiFattura,
				this.listaFatture,
				_parametriLancio.FatturaStorage
				);

			if (!esitoOperazione.IsOk)
			{
				var esito = AggiungiSottoEsitoErrore(
					pCfSoggetto,
					TipoErroreEnum.nonDefinito,
					"Errore durante la conversione del file xml e lettura dei dettagli da xml: " + pPercorsoFileXml + " " + esitoOperazione.descrizione
				);
				Logga(esito.descrizione, LogGravitaEnum.errore);
			}

			return true;
		}


		/// <summary>
		/// Clicks #tornaIndietro and waits for the admin pager, then pauses 500 ms before the next
		/// row's link is clicked. It returns false with a sub-error when the button or the pager is
		/// missing.
		/// </summary>
		private async Task<bool> TornaAElencoFatture(string cfCondominio)
		{
			string elemButton = "#tornaIndietro";
			if (await browserHost.GestoreBrowser.WaitForVisibility(elemButton, 30))
			{
				Logga("torno indietro a elenco fatture", LogGravitaEnum.dettagliato);
				await browserHost.GestoreBrowser.querySelectorAllClick(elemButton);

				if (!await browserHost.GestoreBrowser.WaitForVisibility(_idElementoPaginazione, 30))
				{
					AggiungiSottoEsitoErrore(cfCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, "Non trovato elemento paginazione in elenco fatture, dopo ritorno a elenco fatture");
					return false;
				}

				await Task.Delay(500);
				return true;
			}
			AggiungiSottoEsitoErrore(cfCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, "Non trovato link per ritorno a elenco fatture");
			return false;
		}

		/// <summary>
		/// Returns false when the first two visible message containers hold any text, true
		/// otherwise.
		/// </summary>
		private async Task<bool> VerificaErroriFattura()
		{
			string strInput = @"
								var result = '';
								var arr = document.querySelectorAll(""[data-ng-if='msgCtrl.messages'].ng-show"");
								const[alert1,alert2] = arr;
								if (arr.length > 0) {
									if (alert1) {
										result += alert1.innerText;
									}
									if (alert2) {
										result += alert2.innerText;
									}                                                            
								}
								result;
							";
			string strResult = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);

			string messaggioErroriPresenti = JsonSerializer.Deserialize<string>(strResult);
			if (!string.IsNullOrEmpty(messaggioErroriPresenti))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Reads the first alert paragraph (selector chosen by pCommercialisti) and removes
		/// newlines and tabs. In verify mode it always records a status for the subject; otherwise
		/// it records a warning only when the "Lo stato sarà aggiornato" text is found.
		/// </summary>
		private async Task<bool> GestioneMessaggioAdesione(string cfCondominio, bool pCommercialisti = false)
		{
			Logga("Inizio GestioneMessaggioAdesione per il soggetto fiscale " + cfCondominio, LogGravitaEnum.dettagliato);
			string strInput = "";
			if (pCommercialisti)
			{
				strInput = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(@"document.querySelectorAll('p.alert.ng-binding')[0].textContent;");
			}
			else
			{
				strInput = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync("document.querySelectorAll('p.alert-content.ng-binding')[0].textContent;");
			}
			string messaggio = JsonSerializer.Deserialize<string>(strInput); ;
			if (messaggio == null)
			{
				messaggio = "";
			}
			messaggio = messaggio.Replace("\n", "");
			messaggio = messaggio.Replace("\t", "");

			if (_parametriLancio.verificaCondomini)
			{
				// The text from "Vai all'adesione" onwards is dropped; position 0 is not cut,
				// because of the > 0 test.
				int posFound = messaggio.IndexOf("Vai all'adesione");
				if (posFound > 0)
				{
					messaggio = messaggio.Substring(0, posFound);
				}

				// With neither phrase, the status is ok with nonDefinito; both phrases are
				// compared in lower case.
				var esitoAdesione = EsitoOperazioneEnum.ok;
				TipoErroreEnum tipoErrorAdesione = TipoErroreEnum.nonDefinito;

				if (messaggio.ToLower().Contains("in corso di elaborazione".ToLower()))
				{
					esitoAdesione = EsitoOperazioneEnum.avviso;
					tipoErrorAdesione = TipoErroreEnum.adesioneFattureInElaborazioneAde;
				}
				else if (messaggio.ToLower().Contains("Hai aderito in data".ToLower()))
				{
					esitoAdesione = EsitoOperazioneEnum.ok;
					tipoErrorAdesione = TipoErroreEnum.adesioneFattureEffettuata;
				}
				esitoOperazione.AggiungiEsitoSoggetto(cfCondominio, esitoAdesione, tipoErrorAdesione, messaggio);
				Logga("Fine GestioneMessaggioAdesione per il soggetto fiscale " + cfCondominio + " messaggio = " + messaggio, LogGravitaEnum.dettagliato);
				return true;
			}

			// Keeps only the text before "Lo stato sarà aggiornato" as the warning; with no match
			// (or a match at position 0) nothing is recorded.
			int posMessaggio = messaggio.IndexOf("Lo stato sarà aggiornato");
			if (posMessaggio > 0)
			{
				messaggio = messaggio.Substring(0, posMessaggio);
				AggiungiSottoEsitoWarning(cfCondominio, TipoErroreEnum.adesioneFattureInElaborazioneAde, messaggio);
				Logga("Fine GestioneMessaggioAdesione per il soggetto fiscale '" + cfCondominio + "' messaggio: '" + messaggio + "'", LogGravitaEnum.dettagliato);
			}
			return true;
		}

		/// <summary>
		/// Sets both date fields through the native HTMLInputElement value setter followed by a
		/// bubbling input event, so listeners that track the field see the change. It rereads the
		/// fields and repeats until both match dd/MM/yyyy or 60 seconds pass; an attempt takes
		/// about a second.
		/// </summary>
		private async Task<bool> ImpostazioneIntervalloDate(CDateInterval periodo, string elDataDa, string elDataA)
		{
			string strInput = "";
			string strResult = "";
			try
			{
				bool bOkDate = false;

				DateTime startTime = DateTime.Now;
				TimeSpan maxDuration = TimeSpan.FromSeconds(60);
				while (!bOkDate && DateTime.Now - startTime < maxDuration)
				{
					Logga("ciclo while per impostare data '" + elDataDa + "' e data '" + elDataA + "'", LogGravitaEnum.dettagliato);

					// The ids and dates are placed into the script by string replacement inside
					// single quotes.
					strInput = @"
						var element = document.getElementById('<<ELDATADA>>');
						var nativeInputValueSetter = 
                            Object.getOwnPropertyDescriptor(window.HTMLInputElement.prototype, ""value"").set;
						nativeInputValueSetter.call(element, '<<dataInizio>>');
						var ev2 = new Event('input', { bubbles: true});
						element.dispatchEvent(ev2);
					"
							.Replace("<<dataInizio>>", periodo.Inizio.ToString("dd/MM/yyyy"))
							.Replace("<<ELDATADA>>", elDataDa);

					strResult = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);
					Logga("impostata data '" + elDataDa + "' : " + periodo.Inizio.ToString("dd/MM/yyyy"), LogGravitaEnum.dettagliato);

					// Pause so that the page can react before the second field and the reread.
					await Task.Delay(500);

					strInput = @"
									var element = document.getElementById('<<ELDATAA>>');
									var nativeInputValueSetter = 
                                        Object.getOwnPropertyDescriptor(window.HTMLInputElement.prototype, ""value"").set;
									nativeInputValueSetter.call(element, '<<dataFine>>');
									var ev2 = new Event('input', { bubbles: true});
									element.dispatchEvent(ev2);
								"
									.Replace("<<dataFine>>", periodo.Fine.ToString("dd/MM/yyyy"))
									.Replace("<<ELDATAA>>", elDataA);

					strResult = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);
					Logga("impostata data '" + elDataA + "' : " + periodo.Fine.ToString("dd/MM/yyyy"), LogGravitaEnum.dettagliato);

					await Task.Delay(500);

					// The value is reread instead of trusting the setter, because the page may
					// reformat or clear it.
					strInput = "document.querySelectorAll('#<<ELDATADA>>')[0].value;".Replace("<<ELDATADA>>", elDataDa);
					strResult = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);
					string sDataDaRiletta = JsonSerializer.Deserialize<string>(strResult);

					strInput = "document.querySelectorAll('#<<ELDATAA>>')[0].value;".Replace("<<ELDATAA>>", elDataA);
					strResult = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);
					string sFineRiletta = JsonSerializer.Deserialize<string>(strResult);

					Logga("rileggo data '" + elDataDa + "' - '" + elDataA + "' : " + sDataDaRiletta + " - " + sFineRiletta, LogGravitaEnum.dettagliato);
					// Exact string comparison, so the field must display the same dd/MM/yyyy text
					// that was written.
					if (sFineRiletta == periodo.Fine.ToString("dd/MM/yyyy"))
					{
						if (sDataDaRiletta == periodo.Inizio.ToString("dd/MM/yyyy"))
						{
							bOkDate = true;
							Logga("ok data 'a' e data 'da' impostata e riletta correttamente", LogGravitaEnum.dettagliato);
						}
					}
					Logga("fine while di impostazione date", LogGravitaEnum.dettagliato);
				}
				// False after 60 seconds without a match; the caller then stops that subject's
				// period loop.
				return bOkDate;
			}
			catch (Exception exc)
			{
				Logga("Errore imprevisto in impostazione data 'da' e data 'a' : " + exc.ToString() + " Inner: " + exc.InnerException?.ToString(), LogGravitaEnum.errore);
				return false;
			}
		}

		/// <summary>
		/// Types a value one character at a time, sending a keydown event, appending the character
		/// and sending a bubbling input event for each one. The id and value are placed inside
		/// single-quoted script literals, so neither may contain a quote.
		/// </summary>
		private async Task<bool> SendValueToInputUsingKeystrokes(string domId, string value)
		{
			string strInput = "";
			strInput = @"
                        var element = document.getElementById('" + domId + @"');
                        element.focus();
                        element.value = '';
                        var dataInizio = '" + value + @"';
                        for (var i = 0; i < dataInizio.length; i++) {
                            var event = new KeyboardEvent('keydown', {key: dataInizio[i]});
                            element.dispatchEvent(event);
                            element.value += dataInizio[i];
                            var inputEvent = new Event('input', { bubbles: true });
                            element.dispatchEvent(inputEvent);
                        }
                    ";
			await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);
			return true;
		}

		/// <summary>
		/// Same retry loop and reread checks as ImpostazioneIntervalloDate, but filling the fields
		/// through SendValueToInputUsingKeystrokes; the catch logs only the message.
		/// </summary>
		private async Task<bool> ImpostazioneIntervalloDateConKeystrokes(CDateInterval periodo, string elDataDa, string elDataA)
		{
			string strInput = "";
			string strResult = "";
			try
			{
				bool bOkDate = false;

				DateTime startTime = DateTime.Now;
				TimeSpan maxDuration = TimeSpan.FromSeconds(60);
				while (!bOkDate && DateTime.Now - startTime < maxDuration)
				{
					Logga("ciclo while per impostare data '" + elDataDa + "' e data '" + elDataA + "'", LogGravitaEnum.dettagliato);

					await SendValueToInputUsingKeystrokes(elDataDa, periodo.Inizio.ToString("dd/MM/yyyy"));
					Logga("impostata data '" + elDataDa + "' : " + periodo.Inizio.ToString("dd/MM/yyyy"), LogGravitaEnum.dettagliato);
					await Task.Delay(500);

					await SendValueToInputUsingKeystrokes(elDataA, periodo.Fine.ToString("dd/MM/yyyy"));
					Logga("impostata data '" + elDataA + "' : " + periodo.Fine.ToString("dd/MM/yyyy"), LogGravitaEnum.dettagliato);
					await Task.Delay(500);

					strInput = "document.querySelectorAll('#" + elDataDa + "')[0].value;";
					strResult = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);
					string sDataDaRiletta = JsonSerializer.Deserialize<string>(strResult);

					strInput = "document.querySelectorAll('#" + elDataA + "')[0].value;";
					strResult = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);
					string sFineRiletta = JsonSerializer.Deserialize<string>(strResult);

					Logga("rileggo data '" + elDataDa + "' - '" + elDataA + "' : " + sDataDaRiletta + " - " + sFineRiletta, LogGravitaEnum.dettagliato);
					if (sFineRiletta == periodo.Fine.ToString("dd/MM/yyyy"))
					{
						if (sDataDaRiletta == periodo.Inizio.ToString("dd/MM/yyyy"))
						{
							bOkDate = true;
							Logga("ok data 'a' e data 'da' impostata e riletta correttamente", LogGravitaEnum.dettagliato);
						}
					}
					Logga("fine while di impostazione date", LogGravitaEnum.dettagliato);
				}
				return bOkDate;
			}
			catch (Exception exc)
			{
				Logga("Errore imprevisto in impostazione data 'da' e data 'a' : " + exc.Message, LogGravitaEnum.errore);
				return false;
			}
		}

		/// <summary>
		/// Waits up to 10 for the admin download link, matched by its title including the trailing
		/// space. On failure it adds any warning alert text to the message and records an error;
		/// cancellation exceptions pass through the catch filter.
		/// </summary>
		private async Task<bool> CercaDiAccedereADownloadFattura(string cfCondominio, CRigaElencoFatture riga)
		{
			try
			{
				Logga("Ricerca di link per il download fattura", LogGravitaEnum.dettagliato);
				if (!await browserHost.GestoreBrowser.WaitForVisibility("[title=\"download file fattura \"]", 10))
				{
					string warningMsg = $"Impossibile accedere alla pagina del sito AdE in cui è presente il download della fattura. Dettaglio fattura: '{riga.ChiaveFatturaPerLog}'";
					string selectorWarningMsg = ".alert.alert-warning.ng-scope";
					if (await browserHost.GestoreBrowser.WaitForVisibility(selectorWarningMsg, 3))
					{
						warningMsg = await browserHost.GestoreBrowser.getTextContent(selectorWarningMsg) + " - " + warningMsg;
					}
					esitoOperazione.AggiungiEsitoSoggetto(cfCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.licenzaCondominioNonPresente, warningMsg);
					return false;
				}
				return true;
			}
			catch (Exception exc) when (!(exc is OperationCanceledException))
			{
				// GetFunzioneChiamante puts the caller's name into the message.
				esitoOperazione.AggiungiEsitoSoggetto(cfCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, $"Errore imprevisto in {CUtility.GetFunzioneChiamante("CercaDiAccedereADownloadFattura")} : " + exc);
				return false;
			}
		}

		/// <summary>
		/// Commercialisti version: it polls for a btn-primary button whose text contains "Download
		/// file fattura" and records the same errors as the admin version.
		/// </summary>
		private async Task<bool> CercaDiAccedereADownloadFatturaCommercialisti(string cfCondominio, CRigaElencoFatture riga)
		{
			try
			{
				Logga("Ricerca di link per il download fattura (Commercialisti)", LogGravitaEnum.dettagliato);
				string jsCercaBottone = @"
                    var trovaBottoneDownload = function() {
                        var elementi = Array.from(document.querySelectorAll('button.btn-primary'))
                            .filter(function(btn) { return btn.textContent.includes('Download file fattura'); });
                        return elementi.length > 0;
                    }
                    trovaBottoneDownload() ? 'TROVATO' : 'NONTROVATO';
                ";
				if (!await browserHost.GestoreBrowser.WaitForCondition(jsCercaBottone, pTesto => pTesto == "TROVATO", 10))
				{
					string warningMsg = $"Impossibile accedere alla pagina del sito AdE in cui è presente il download della fattura. Dettaglio fattura: '{riga.ChiaveFatturaPerLog}'";
					string selectorWarningMsg = ".alert.alert-warning.ng-scope";
					if (await browserHost.GestoreBrowser.WaitForVisibility(selectorWarningMsg, 3))
					{
						warningMsg = await browserHost.GestoreBrowser.getTextContent(selectorWarningMsg) + " - " + warningMsg;
					}
					esitoOperazione.AggiungiEsitoSoggetto(cfCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.licenzaCondominioNonPresente, warningMsg);
					return false;
				}
				return true;
			}
			catch (Exception exc) when (!(exc is OperationCanceledException))
			{
				esitoOperazione.AggiungiEsitoSoggetto(cfCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, $"Errore imprevisto in {CUtility.GetFunzioneChiamante("CercaDiAccedereADownloadFatturaCommercialisti")} : " + exc);
				return false;
			}
		}

		/// <summary>
		/// Returns the script used in the admin VAT wizard to pick the subject in the #incaricante
		/// combo. Each option's value is parsed as JSON, and norm(incaricante.cf) is compared with
		/// norm of the searched code; options whose value does not parse are skipped. The
		/// &lt;&lt;DEBUGGER&gt;&gt; and &lt;&lt;CFCONDOMINIO&gt;&gt; placeholders are filled by
		/// JSHelper, and unlike GetSelezionaPerCfScript there is no length check.
		/// </summary>
		private string SelezioneComboCondominioIncaricato()
		{
			// ricerca tra le combo dell'elemento condominio per partita iva esatta, ci possono essere CF oppure (-estensione) di Partita Iva
			string sResult = @"    
        function selezionaPerCF(cfDaCercare) {
            <<DEBUGGER>>
            const select = document.getElementById('incaricante');
            if (!select) {
              console.error(""Combo non trovato"");
              return false;
            }

            const norm = function (v) {
                v = String(v || '').trim();
                var idx = v.indexOf('-');
                if (idx > 0) return v.substring(0, idx).trim();
                return v;
            };

            const cfRicerca = norm(cfDaCercare);
            const opzioni = select.querySelectorAll('option');

            const opzioneTarget = Array.from(opzioni).find(opt => {
                if (!opt.value || opt.value === """") return false;
                try {
                    const data = JSON.parse(opt.value);
                    const cfOpzione = norm((data.incaricante && data.incaricante.cf) || '');
                    return cfOpzione === cfRicerca;
                } catch (e) { return false; }
            });

            if (opzioneTarget) {
                select.value = opzioneTarget.value;

                // Dispatch multiplo per massima compatibilità
                const eventi = ['change', 'input'];
                eventi.forEach(nomeEvento => {
                    const ev = new Event(nomeEvento, { bubbles: true, cancelable: true });
                    select.dispatchEvent(ev);
                });

                console.log(""Selezionato CF: "" + cfDaCercare);
                return true;
            } else {
                console.warn(""Codice Fiscale non trovato nel combo: "" + cfDaCercare);
                return false;
            }
        }

    selezionaPerCF('<<CFCONDOMINIO>>');
    ";
			return sResult;
		}

		/// <summary>
		/// Admin navigation for one subject. Subjects without a VAT number use the direct invoice
		/// list, searched period by period and paged 50 rows at a time; subjects with a VAT number
		/// go through the wizard and continue in NavigazioneCommercialisti. Errors break the period
		/// loop, but the method still returns true unless the profile type or the wizard fails.
		/// </summary>
		private async Task<bool> NavigazioneAmministratori(string pCFCondominio)
		{
			_tipoProfiloAccesso = EnumTipoProfiloAccesso.Amministratori;
			_idElementoPaginazionePagina = "span.page-link";
			string strInput = "";
			// Resets the run-wide download counter, so after this call it holds only this
			// subject's downloads.
			_numeroFattureScaricate = 0;

			// In verify mode the admin path records the subject as enrolled without checking the
			// page.
			if (_parametriLancio.verificaCondomini)
			{
				esitoOperazione.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.ok, TipoErroreEnum.adesioneFattureEffettuata, "L'adesione al servizio di archiviazione fatture è stata effettuata");
				return true;
			}

			string domSenzaPIVA = "a[href='/FattureWeb/fatture/elenco']";
			string domConPIVA = "button[type='submit']";

			// The list overload returns the index of the first selector that shows up, or a
			// negative value: 0 is the direct list link for subjects without a VAT number, and 1
			// is the submit button of the VAT wizard.
			int indiceSelettoreTrovato = await browserHost.GestoreBrowser.WaitForVisibility(new System.Collections.Generic.List<string>() { domSenzaPIVA, domConPIVA }, 10);

			if (indiceSelettoreTrovato < 0)
			{
				AggiungiSottoEsitoErrore(
					pCFCondominio,
					TipoErroreEnum.erroreNavigazioneSitoAdE,
					"Non è stato possibile identificare il tipo di profilo ( con o senza partita iva)"
				);
				return false;
			}

			// soggetto fiscale con partita iva: gestione del wizard di scelta tipo utenza
			if (indiceSelettoreTrovato == 1)
			{
				// VAT wizard: choose tipoutenza-1, submit step 1, pick the subject in
				// #incaricante, submit step 2, confirm, then continue as commercialisti.
				Logga("Profilo " + pCFCondominio + " con partita iva...gestione wizard", LogGravitaEnum.dettagliato);
				await browserHost.GestoreBrowser.querySelectorAllClick(domConPIVA);

				string idTipoUtenza = "#tipoutenza-1";
				if (!await browserHost.GestoreBrowser.WaitForVisibility(idTipoUtenza, 10))
				{
					var esitoTipoUtenza = esitoOperazione.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Nella form di selezione tipo utenza non trovato radio button per scegliere 'Incaricato'", true);
					SegnalaAnomalia(esitoTipoUtenza.descrizione);
					return false;
				}

				// The radio is clicked by script instead of querySelectorAllClick, followed by a
				// fixed 500 ms pause.
				strInput = "document.querySelectorAll('<<TIPOUTENZA>>')[0].click();"
					.Replace("<<TIPOUTENZA>>", "#tipoutenza-1");
				await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);
				await Task.Delay(500);

				string idBottone = "button[type='submit'][form='form-step-1']";
				if (!await browserHost.GestoreBrowser.WaitForVisibility(idBottone, 10))
				{
					var esitoTipoUtenza = esitoOperazione.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Nella form di selezione tipo utenza non trovato bottone OK per la scelta del tipo utenza (me stesso / incaricato)", true);
					SegnalaAnomalia(esitoTipoUtenza.descrizione);
					return false;
				}
				await browserHost.GestoreBrowser.querySelectorAllClick(idBottone);

				string idBottoneConfermaFinale = "button.btn.btn-btn.btn-primary[type='button']";
				string idDaCercare = "#incaricante";
				if (!await browserHost.GestoreBrowser.WaitForVisibility(idDaCercare, 10))
				{
					var esitoTipoUtenza = esitoOperazione.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Nella form di selezione tipo utenza non trovato elemento da cercare: " + idDaCercare, true);
					SegnalaAnomalia(esitoTipoUtenza.descrizione);
					return false;
				}

				// The script's return value is checked through EseguiJavascript<bool>; IsOk false
				// means the subject was not found in the combo.
				JSHelper.SetTemplate(SelezioneComboCondominioIncaricato());
				strInput = JSHelper.ApplyReplacements(new Dictionary<string, string>{
					{ "CFCONDOMINIO", pCFCondominio }
				});

				if (!(await this.EseguiJavascript<bool>(strInput)).IsOk)
				{
					var esitoTipoUtenza = esitoOperazione.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Non riuscita la selezione del condominio: " + pCFCondominio, true);
					SegnalaAnomalia(esitoTipoUtenza.descrizione);
					return false;
				}
				await browserHost.GestoreBrowser.querySelectorAllClick("button[type='submit'][form='form-step-2']");

				if (!await browserHost.GestoreBrowser.WaitForVisibility(idBottoneConfermaFinale, 10))
				{
					var esitoTipoUtenza = esitoOperazione.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Nella form di selezione tipo utenza impossibile procedere, non trovato elemento con id " + idBottoneConfermaFinale, true);
					SegnalaAnomalia(esitoTipoUtenza.descrizione);
					return false;
				}
				await browserHost.GestoreBrowser.querySelectorAllClick(idBottoneConfermaFinale);
				// NavigazioneCommercialisti switches _tipoProfiloAccesso to Commercialisti, so the
				// rest of this subject uses the API path.
				if (!await NavigazioneCommercialisti(pCFCondominio))
				{
					var esitoTipoUtenza = esitoOperazione.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Errore sito Agenzia delle entrate");
					SegnalaAnomalia(esitoTipoUtenza.descrizione);
					return false;
				}
			}
			else
			{
				// soggetto fiscale senza partita iva: elenco fatture diretto

				await browserHost.GestoreBrowser.NavigaEAttendiPagina("https://serviziae.agenziaentrate.gov.it/FattureWeb/fatture/elenco", 30);
				// The "Le tue fatture" heading confirms that the direct list page loaded.
				if (!await browserHost.GestoreBrowser.WaitForVisibilityText("h1", "textContent", "Le tue fatture", 10))
				{
					AggiungiSottoEsitoErrore(pCFCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, $"Non è stato possibile raggiungere pagina elenco fatture");
					return false;
				}

				// #dataDal must exist before the loop, because ImpostazioneIntervalloDate writes
				// into it by id.
				if (!await browserHost.GestoreBrowser.WaitForVisibility("#dataDal", 10))
				{
					AggiungiSottoEsitoErrore(pCFCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, $"Non è stato possibile trovare il campo 'data inizio estrazione'");
					return false;
				}

				// Cancellation is checked once per period; it records the subject as cancelled and
				// leaves the loop.
				foreach (var periodo in _parametriLancio.listaPeriodi)
				{
					if (cancellationToken.IsCancellationRequested)
					{
						var errorAnnu = this.esitoOperazione.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.operazioneAnnullata, "L'operazione è stata annullata dall'utente");
						SegnalaAnomalia(errorAnnu.descrizione);
						break;
					}
					Logga("impostazione intervallo date. Da: " + periodo.Inizio.ToString("dd/MM/yyyy") + " A:" + periodo.Fine.ToString("dd/MM/yyyy"), LogGravitaEnum.per_utente);
					await Task.Delay(500);

					// reset dei campi date
					strInput = "document.querySelectorAll(\"button[type='reset']\")[0].click();";
					// The form is reset first so values from the previous period do not stay in
					// the fields.
					await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);

					// ImpostazioneIntervalloDate retries for up to 60 seconds; a failure stops the
					// remaining periods of this subject.
					if (!await ImpostazioneIntervalloDate(periodo, "dataDal", "dataAl"))
					{
						AggiungiSottoEsitoErrore(pCFCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, $"Errore durante l'impostazione delle date");
						break;
					}

					Logga("click su cerca", LogGravitaEnum.dettagliato);
					// Clicks the first button whose text contains "cerca" in any case.
					strInput = @"
							var links = document.querySelectorAll('button');
							for ( var i = 0; i < links.length; i++ ) {
								if ( links[i].textContent.toLowerCase().indexOf('cerca') >= 0 ) {
									links[i].click();                                    
									break;
								}
							}";
					await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);
					await Task.Delay(500);

					// The search is complete when either the pager or the error paragraph appears
					// within 60.
					if (!await browserHost.GestoreBrowser.WaitForVisibilityAlternativeValues(_idElementoPaginazione, _idElementoErroriRicerca, 60))
					{
						AggiungiSottoEsitoErrore(pCFCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, $"Errore dopo la ricerca in elenco fatture");
						break;
					}

					// attendo di sicuro!
					await Task.Delay(500);
					Logga("Dopo click su cerca, verifica eventuali errori durante la ricerca fatture", LogGravitaEnum.dettagliato);
					// False covers "no documents", the row-limit banner and site errors; those
					// already recorded what was needed, and the period is skipped.
					if (await VerificaEsitoRicercaFatture(pCFCondominio, periodo))
					{
						string messaggioNelPeriodo = "nel periodo " + periodo.Inizio.ToString("dd/MM/yyyy") + " - " + periodo.Fine.ToString("dd/MM/yyyy");
						// The h3 must mention the requested period, which shows that the search
						// used these dates; otherwise a warning is recorded and the next period
						// runs.
						if (!await browserHost.GestoreBrowser.WaitForVisibilityText("h3", "textContent", messaggioNelPeriodo, 10))
						{
							AggiungiSottoEsitoWarning(pCFCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, "Errore nella ricerca in elenco fatture, non riuscita l'impostazione dell'intervallo di date: " + periodo.Inizio.ToString("dd/MM/yyyy") + " - " + periodo.Fine.ToString("dd/MM/yyyy"));
							continue;
						}

						if (!await browserHost.GestoreBrowser.WaitForVisibility(_idElementoPaginazione, 10))
						{
							AggiungiSottoEsitoErrore(pCFCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, $"Impossibile trovare l'elemento paginazione");
							break;
						}
						Logga("Paginazione: determino quante pagine di fatture ci sono", LogGravitaEnum.dettagliato);
						// (-1, -1) means paging could not be read; the subject's remaining periods
						// are skipped.
						var (quantePagine, quanteFattureTotali) = await EstrazioneNumeroTotalePaginePaginazione(pCFCondominio);
						Logga("Paginazione: determino quante pagine di fatture ci sono.... pagine: " + quantePagine.ToString() + " fatture totali: " + quanteFattureTotali.ToString(), LogGravitaEnum.dettagliato);
						if (quantePagine == -1)
						{
							AggiungiSottoEsitoErrore(pCFCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, $"Impossibile determinare il numero di pagine dell'elenco fatture");
							break;
						}
						Logga($"Numero fatture trovate: {quanteFattureTotali} nel periodo " + periodo.Inizio.ToString("dd/MM/yyyy") + " - " + periodo.Fine.ToString("dd/MM/yyyy"), LogGravitaEnum.per_utente);

						Logga($"tratto le pagine della paginazione...", LogGravitaEnum.dettagliato);
						// EstrazioneNumeroTotalePaginePaginazione left the list on the first page,
						// so page 0 needs no click.
						for (int indicePagina = 0; indicePagina < quantePagine; indicePagina++)
						{
							Logga($"**** Navigazione su pagina: {indicePagina} di {quantePagine}", LogGravitaEnum.per_utente);
							if (indicePagina > 0)
							{
								// Page index i clicks the a.page-link at index i - 1; for example,
								// the second page (index 1) clicks link 0, which relies on the
								// order of the links in the pager.
								int indiceLinkPagina = indicePagina - 1;
								string domselElencoPagine = "a.page-link";
								Logga($"**** Click su pagina: {indiceLinkPagina} di {quantePagine}", LogGravitaEnum.per_utente);
								strInput = "document.querySelectorAll('" + domselElencoPagine + "')[<<pagina>>].click();".Replace("<<pagina>>", indiceLinkPagina.ToString());
								await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);
							}

							Logga("determino quante fatture ci sono nella pagina: " + indicePagina.ToString(), LogGravitaEnum.dettagliato);
							// -1 ends the page loop for this period; the counting method has
							// recorded the error.
							int quanteFattureInPagina = await determinaQuanteFattureInPaginaCorrente(pCFCondominio, indicePagina);
							if (quanteFattureInPagina == -1)
							{
								break;
							}

							Logga(string.Format("Numero fatture trovate nella pagina {0}: {1}", indicePagina, quanteFattureInPagina), LogGravitaEnum.dettagliato);
							// scorro le fatture presenti in una pagina
							for (int indiceFattura = 0; indiceFattura < quanteFattureInPagina; indiceFattura++)
							{
								// A row that cannot be read is recorded and the next index is
								// tried.
								CRigaElencoFatture riga = await EstraiCampiRiga(indiceFattura);
								if (riga == null)
								{
									AggiungiSottoEsitoErrore(pCFCondominio, TipoErroreEnum.erroreNavigazioneSitoAdE, $"Impossibile leggere i dati della fattura della riga {indiceFattura}," + " riprovare in un altro momento");
									continue;
								}

								// Overall position for the progress text: page index 2, row 4
								// gives 2 * 50 + 4 + 1 = 105.
								int quanteFattureEffettive = (indicePagina * 50) + indiceFattura + 1;
								if (progress != null)
								{
									progress.Report(new CProgressoElaborazione()
									{
										NumeroElemento = this._counter,
										PercentualeAvanzamento = (this._counter * 100) / _parametriLancio.ListaSoggettiFiscali.Count,
										TotaleElementi = _parametriLancio.ListaSoggettiFiscali.Count,
										MessaggioPersonalizzato = $"Elaborazione soggetto fiscale {pCFCondominio} " + string.Format("({0} di {1}) ", _counter, _parametriLancio.ListaSoggettiFiscali.Count) + String.Format("Fattura {0} di {1}", quanteFattureEffettive, quanteFattureTotali)

									});
								}
								Logga(string.Format("Elaborazione fatture, riga: {0} fattura: {1}", indiceFattura, riga.ChiaveFatturaPerLog), LogGravitaEnum.per_utente);
								Logga("Numero fatture da escludere=" + _parametriLancio.listaFattureDaEscludere.Count, LogGravitaEnum.dettagliato);
								// Exact match on ChiaveFattura, with "N/A" standing for missing
								// parts.
								if (_parametriLancio.listaFattureDaEscludere.Count > 0 && _parametriLancio.listaFattureDaEscludere.Contains(riga.ChiaveFattura))
								{
									Logga("Fattura '" + riga.ChiaveFatturaPerLog + "' non elaborata perché in elenco fatture da non scaricare", LogGravitaEnum.dettagliato);
									continue;
								}

								// Exact match against the whole supplier id, stricter than the
								// substring rule of the API path.
								if (_parametriLancio.listaPIVAFornitori.Count > 0 && !_parametriLancio.listaPIVAFornitori.Contains(riga.IdentificativoFornitore))
								{
									Logga("Fattura '" + riga.ChiaveFatturaPerLog + "' non elaborata perché il fornitore '" + riga.IdentificativoFornitore + "' non è tra quelli da includere", LogGravitaEnum.dettagliato);
									continue;
								}

								// Rows already in the archive are skipped before any click, so the
								// list page stays where it is.
								if (await FatturaInStorageAsync(riga, pCFCondominio))
								{
									continue;
								}

								// A file already on disk skips the row without opening its detail
								// page.
								if (!await FatturaGiaScaricataAsync(riga, pCFCondominio))
								{
									strInput = "[href*='../fatture/dettaglio']";
									await browserHost.GestoreBrowser.WaitForVisibility(strInput, 3);
									// The nth detail link matches the nth row because both are
									// read from the same list page.
									strInput = "document.querySelectorAll(\"" + strInput + "\")[<<indice>>].click();".Replace("<<indice>>", indiceFattura.ToString());
									await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);

									// Every exit after opening a detail page goes through
									// TornaAElencoFatture so the next row index refers to the list
									// again.
									if (!await CercaDiAccedereADownloadFattura(pCFCondominio, riga))
									{
										await TornaAElencoFatture(pCFCondominio);
										continue;
									}

									// In this path a failed SDI read is only logged, and the
									// download goes ahead.
									if (escludiSDITMax || _parametriLancio.separaPerSDI) // se escludo sditmax però non leggo il file sdi... leggo lo stesso il file sdi
									{
										string SDISdiFattura = string.Empty;
										var esitoPrelievoSDI = await PrelievoCodiceSDI(pCFCondominio, riga);
										if (!esitoPrelievoSDI.IsOk)
										{
											Logga(esitoPrelievoSDI.descrizione, LogGravitaEnum.warning);
										}
										else
										{
											SDISdiFattura=esitoPrelievoSDI.datoAggiuntivo as string;

                                            if (escludiSDITMax)
											{
                                                if (CIstanzaScraping.ElencoSDITMax.Contains(SDISdiFattura))
                                                {
                                                    Logga($"Fattura '{riga.ChiaveFatturaPerLog}' non elaborata perché si tratta di una fattura già archiviata/gestita da ObriDex. (Sdi Fattura: {SDISdiFattura})", LogGravitaEnum.dettagliato);
                                                    await TornaAElencoFatture(pCFCondominio);
                                                    continue;
                                                }
                                            }
										}
									}

									// Download over HTTP with the browser cookies and the x-appl
									// header; see ScaricaFileFatturaAmministratori.
									CEsitoOperazione downloadFileFatturaEsito = await ScaricaFileFatturaAmministratori(pCFCondominio, riga);
									if (downloadFileFatturaEsito.esito != EsitoOperazioneEnum.ok)
									{
										string stringa = "Errore download fattura nr. " + riga.ChiaveFatturaPerLog + " : dettaglio errore " + downloadFileFatturaEsito.descrizione;
										Logga(stringa, LogGravitaEnum.errore);
										string motivazione = stringa;
										// l'errore viene segnalato come errore nell'acquisizione dell'elenco delle fatture disponibili, se non è stato possibile effettuare lo scarico del file della fattura, il motivo viene riportato più chiaramente nella segnalazione dell'errore relativo allo scarico del file
										esitoOperazione.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.licenzaCondominioNonPresente, motivazione);
										// A failed download is recorded under
										// licenzaCondominioNonPresente, and the list page is
										// restored before the next row.
										await TornaAElencoFatture(pCFCondominio);
										continue;
									}
									int quanteSono = _numeroFattureScaricate;
									_numeroFattureScaricate++;
									// The record uses the path of the saved file returned in
									// datoAggiuntivo.
									await AggiungiFatturaAdElencoScaricate(riga, downloadFileFatturaEsito.datoAggiuntivo as string, pCFCondominio);
									Logga("fine download fattura", LogGravitaEnum.dettagliato);
									await TornaAElencoFatture(pCFCondominio);
								}
							}
						}
					}
				}
			}

			// Logged only when at least one file was downloaded since this method reset the
			// counter.
			if (_numeroFattureScaricate > 0)
			{
				Logga("Numero fatture scaricate: " + _numeroFattureScaricate.ToString(), LogGravitaEnum.successo);
			}
			return true;
		}

		/// <summary>
		/// Reads the SDI code from the preview modal of the admin detail page. It returns ok with
		/// the code in datoAggiuntivo, avviso when the modal data or the code is missing, and
		/// errore on an exception. On success it also overwrites riga.Sdi.
		/// </summary>
		private async Task<CEsitoOperazione> PrelievoCodiceSDI(string cfSoggettoFiscale, CRigaElencoFatture riga)
		{
			CEsitoOperazione esito = new CEsitoOperazione();
			try
			{
				// Opens the preview modal; #dati-trasmissione appearing within 5 shows that it
				// loaded.
				await browserHost.GestoreBrowser.querySelectorAllClick("[data-target='#anteprima-modal']");
                if (!await browserHost.GestoreBrowser.WaitForVisibility("#dati-trasmissione", 5))
                {
                    string? warningTrasmissione = await browserHost.GestoreBrowser.getTextContent("p.alert-content");
                    string msgOut = $"Lettura Sdi fattura - Errore sito AdE per la fattura: {riga.ChiaveFatturaPerLog}";
                    if (!String.IsNullOrEmpty(warningTrasmissione))
                    {
                        msgOut += $" Messaggio di errore sito AdE: '{warningTrasmissione}'";
                    }
                    else
                    {
                        msgOut += $" Impossibile visualizzare l'anteprima della fattura";
                    }
                    Logga(msgOut, LogGravitaEnum.dettagliato);
                    esitoOperazione.AggiungiEsitoSoggetto(cfSoggettoFiscale, EsitoOperazioneEnum.avviso, TipoErroreEnum.licenzaCondominioNonPresente, msgOut);
                    esito.esito = EsitoOperazioneEnum.avviso;
                    esito.descrizione = msgOut;
                    return esito;
                }

                // The code is the span of the fourth li in the transmission block, so the method
                // depends on that list's layout.
                string strInput = @"var testoSDI =
                           document.querySelectorAll('#dati-trasmissione')[0]
                           .querySelectorAll(""li"")[3].querySelector(""span"").textContent;
					    testoSDI;";
				string strResult = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);
				// Removing the quote characters turns the JSON string into plain text; escape
				// sequences are left as they are.
				riga.Sdi = strResult.Replace("\"", "");
				esito.datoAggiuntivo = riga.Sdi;

				// Closes the modal and removes every .modal-backdrop left in the page.
				strInput = @"
						    document.querySelectorAll(""a.btn-default[data-dismiss='modal']"")[0].click();
						    var elem_list = document.querySelectorAll('.modal-backdrop');
						    var elem_array = [...elem_list];
						    elem_array.forEach(elem => {
    							elem.remove();
	    					});";
				await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);

				// An empty code gives avviso; riga.Sdi has already been set to that empty text.
				if (esito.datoAggiuntivo == null || string.IsNullOrEmpty(esito.datoAggiuntivo as string))
				{
					esito.esito = EsitoOperazioneEnum.avviso;
					esito.descrizione = "Non è stato possibile leggere il codice SDI della fattura '" + riga.ChiaveFatturaPerLog + "'";
					return esito;
				}
				esito.esito = EsitoOperazioneEnum.ok;
				esito.descrizione = "Codice SDI prelevato correttamente";
				return esito;

			}
			catch (Exception exc) when (!(exc is OperationCanceledException))
			{
				esito.esito = EsitoOperazioneEnum.errore;
				esito.descrizione = "Errore in PrelievoCodiceSDI: " + exc.Message;
				esito.datoAggiuntivo = string.Empty;
				Logga(esito.descrizione, LogGravitaEnum.errore);
			}

			return esito;
		}

		/// <summary>
		/// Commercialisti version: it first waits for a btn-outline-primary button with text
		/// "Visualizza file fattura", clicks it, then reads the same transmission block and returns
		/// the same kinds of result.
		/// </summary>
		private async Task<CEsitoOperazione> PrelievoCodiceSDICommercialisti(string cfSoggettoFiscale, CRigaElencoFatture riga)
		{
			CEsitoOperazione esito = new CEsitoOperazione();
			try
			{
				string jsAttendiAnteprima = @"
                    var trovaBottoneAnteprima = function() {
                        var elementi = Array.from(document.querySelectorAll('button.btn-outline-primary'))
                            .filter(function(btn) { return btn.textContent.includes('Visualizza file fattura'); });
                        return elementi.length > 0;
                    }
                    trovaBottoneAnteprima() ? 'TROVATO' : 'NONTROVATO';
                ";
				// A missing preview button is recorded as a warning for the subject and the
				// invoice is not treated as an error.
				if (!await browserHost.GestoreBrowser.WaitForCondition(jsAttendiAnteprima, pTesto => pTesto == "TROVATO", 10))
				{
					string msgOut = $"Lettura Sdi fattura - Impossibile trovare il pulsante anteprima per la fattura: {riga.ChiaveFatturaPerLog}";
					Logga(msgOut, LogGravitaEnum.dettagliato);
					esitoOperazione.AggiungiEsitoSoggetto(cfSoggettoFiscale, EsitoOperazioneEnum.avviso, TipoErroreEnum.licenzaCondominioNonPresente, msgOut);
					esito.esito = EsitoOperazioneEnum.avviso;
					esito.descrizione = msgOut;
					return esito;
				}
				string jsClickAnteprima = @"
                    var elementi = Array.from(document.querySelectorAll('button.btn-outline-primary'))
                        .filter(function(btn) { return btn.textContent.includes('Visualizza file fattura'); });
                    if (elementi.length > 0) { elementi[0].click(); }
                ";
				// Clicks the first matching button; the modal wait below checks whether it opened.
				await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(jsClickAnteprima);

				if (!await browserHost.GestoreBrowser.WaitForVisibility("#dati-trasmissione", 5))
				{
					string? warningTrasmissione = await browserHost.GestoreBrowser.getTextContent("p.alert-content");
					string msgOut = $"Lettura Sdi fattura - Errore sito AdE per la fattura: {riga.ChiaveFatturaPerLog}";
					if (!String.IsNullOrEmpty(warningTrasmissione))
					{
						msgOut += $" Messaggio di errore sito AdE: '{warningTrasmissione}'";
					}
					else
					{
						msgOut += $" Impossibile visualizzare l'anteprima della fattura";
					}
					Logga(msgOut, LogGravitaEnum.dettagliato);
					esitoOperazione.AggiungiEsitoSoggetto(cfSoggettoFiscale, EsitoOperazioneEnum.avviso, TipoErroreEnum.licenzaCondominioNonPresente, msgOut);
					esito.esito = EsitoOperazioneEnum.avviso;
					esito.descrizione = msgOut;
					return esito;
				}

				string strInput = @"var testoSDI =
                           document.querySelectorAll('#dati-trasmissione')[0]
                           .querySelectorAll(""li"")[3].querySelector(""span"").textContent;
					    testoSDI;";
				string strResult = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);
				riga.Sdi = strResult.Replace("\"", "");
				esito.datoAggiuntivo = riga.Sdi;

				strInput = @"
						    document.querySelectorAll(""a.btn-default[data-dismiss='modal']"")[0].click();
						    var elem_list = document.querySelectorAll('.modal-backdrop');
						    var elem_array = [...elem_list];
						    elem_array.forEach(elem => {
    							elem.remove();
	    					});";
				await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);

				if (esito.datoAggiuntivo == null || string.IsNullOrEmpty(esito.datoAggiuntivo as string))
				{
					esito.esito = EsitoOperazioneEnum.avviso;
					esito.descrizione = "Non è stato possibile leggere il codice SDI della fattura '" + riga.ChiaveFatturaPerLog + "'";
					return esito;
				}
				esito.esito = EsitoOperazioneEnum.ok;
				esito.descrizione = "Codice SDI prelevato correttamente";
				return esito;

			}
			catch (Exception exc) when (!(exc is OperationCanceledException))
			{
				esito.esito = EsitoOperazioneEnum.errore;
				esito.descrizione = "Errore in PrelievoCodiceSDICommercialisti: " + exc.Message;
				esito.datoAggiuntivo = string.Empty;
				Logga(esito.descrizione, LogGravitaEnum.errore);
			}

			return esito;
		}

		/// <summary>
		/// Handler registered in NavigazioneFatture for every WebView2 request. It copies the
		/// precom-token, x-token and x-b2bcookie header values into fields when they are non-empty,
		/// so later HttpClient calls can send them.
		/// </summary>
		private void CoreWebView2_WebResourceRequested(object? sender, CoreWebView2WebResourceRequestedEventArgs e)
		{
			// Ottieni l'intestazione della richiesta
			var headers = e.Request.Headers;
			// Ottieni il contenuto della richiesta
			var requestContent = e.Request.Content;
			// The request body is read into memory and decoded as UTF-8; the text stays local to
			// this block.
			if (requestContent != null)
			{
				// Converte il contenuto della richiesta in stringa
				using (var reader = new MemoryStream())
				{
					requestContent.CopyTo(reader);
					reader.Position = 0;
					var requestText = Encoding.UTF8.GetString(reader.ToArray());
				}
			}

			// Converte la richiesta in stringa
			var requestString = e.Request.Uri.ToString();

			// Stampa l'intestazione e il valore
			var headersString = new StringBuilder();
			foreach (var header in headers)
			{
				headersString.AppendLine(header.Key + ": " + header.Value);
			}

			// The key comparison is case-sensitive; when a header is absent FirstOrDefault returns
			// a default pair with a null Value, which the empty check ignores.
			var preComToken = headers.FirstOrDefault(x => x.Key == "precom-token").Value;
			if (!string.IsNullOrEmpty(preComToken))
			{
				_preComToken = preComToken;
			}
			var xToken = headers.FirstOrDefault(x => x.Key == "x-token").Value;
			if (!string.IsNullOrEmpty(xToken))
			{
				_xToken = xToken;
			}
			var xB2BToken = headers.FirstOrDefault(x => x.Key == "x-b2bcookie").Value;
			if (!string.IsNullOrEmpty(xB2BToken))
			{
				_xB2BToken = xB2BToken;
			}
		}

		/// <summary>
		/// TryAddWithoutValidation skips header-format checks and returns false instead of
		/// throwing; that result is ignored.
		/// </summary>
		private void AggiungiHeader(HttpClient pClient, string pChiave, string pValore)
		{
			pClient.DefaultRequestHeaders.TryAddWithoutValidation(pChiave, pValore);
		}

		/// <summary>
		/// Headers for the commercialisti requests: fixed browser-style values plus the captured
		/// x-b2bcookie and x-token.
		/// </summary>
		private void AggiungiTutteLeHeaderCommercialisti(HttpClient client)
		{
			AggiungiHeader(client, "Accept", "application/json, text/plain, */*");
			AggiungiHeader(client, "Accept-language", "it,it-IT;q=0.9,en;q=0.8,en-GB;q=0.7,en-US;q=0.6");
			AggiungiHeader(client, "Cache-Control", "no-cache");
			AggiungiHeader(client, "sec-ch-ua", "\"Microsoft Edge\";v=\"111\", \"Not(A:Brand\";v=\"8\", \"Chromium\";v=\"111\", \"Microsoft Edge WebView2\";v=\"111\"");
			AggiungiHeader(client, "sec-ch-ua-mobile", "?0");
			AggiungiHeader(client, "sec-ch-ua-platform", "\"Windows\"");
			AggiungiHeader(client, "sec-fetch-dest", "empty");
			AggiungiHeader(client, "sec-fetch-mode", "cors");
			AggiungiHeader(client, "sec-fetch-site", "same-origin");
			AggiungiHeader(client, "strict-transport-security", "max-age=16070400; includeSubDomains");
			AggiungiHeader(client, "x-content-type-options", "nosniff");
			AggiungiHeader(client, "x-frame-options", "deny");
			AggiungiHeader(client, "x-xss-protection", "1; mode=block");
			// These tokens are null until CoreWebView2_WebResourceRequested has seen a request
			// that carries them.
			AggiungiHeader(client, "x-b2bcookie", this._xB2BToken);
			AggiungiHeader(client, "x-token", this._xToken);
		}

		/// <summary>
		/// Headers for the admin download: the same fixed values plus x-appl read from
		/// localStorage.
		/// </summary>
		private void AggiungiTutteLeHeaderAmministratori(HttpClient client)
		{
			AggiungiHeader(client, "Accept", "application/json, text/plain, */*");
			AggiungiHeader(client, "Accept-language", "it,it-IT;q=0.9,en;q=0.8,en-GB;q=0.7,en-US;q=0.6");
			AggiungiHeader(client, "Cache-Control", "no-cache");
			AggiungiHeader(client, "sec-ch-ua", "\"Microsoft Edge\";v=\"111\", \"Not(A:Brand\";v=\"8\", \"Chromium\";v=\"111\", \"Microsoft Edge WebView2\";v=\"111\"");
			AggiungiHeader(client, "sec-ch-ua-mobile", "?0");
			AggiungiHeader(client, "sec-ch-ua-platform", "\"Windows\"");
			AggiungiHeader(client, "sec-fetch-dest", "empty");
			AggiungiHeader(client, "sec-fetch-mode", "cors");
			AggiungiHeader(client, "sec-fetch-site", "same-origin");
			AggiungiHeader(client, "x-appl", this._xAppl);
		}

		/// <summary>
		/// Downloads one commercialisti invoice file over HTTP. The URL comes from
		/// getUrlDownloadFattura with offset 1 and length 14, the cookies from the browser. A 200
		/// response is streamed to disk, and a 304 triggers one retry with a fresh URL. The result
		/// carries the file path in datoAggiuntivo, or an error with the last status.
		/// </summary>
		private async Task<CEsitoOperazione> ScaricaFileFatturaCommercialisti(string pPivaCF, CRigaElencoFatture riga)
		{
			CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");

			// For example, Link "#/fatture/dettaglio/0T123" gives the id "T123" in the URL.
			string urlDownloadFileFattura = getUrlDownloadFattura(riga, true, 1, 14);

			try
			{
				string nomeFileFattura = getNomeFileFattura(pPivaCF, riga);

				var baseAddress = new Uri(urlDownloadFileFattura);
				// Both attempts share this cookie container, read once from the browser.
				CookieContainer cookieContainer = await OttieniCookies(urlDownloadFileFattura, baseAddress);
				bool okApiDownload = false;
				HttpStatusCode lastApiStatusCode;

				using (var handler = new HttpClientHandler { CookieContainer = cookieContainer })
				using (var loggingHandler = new CLoggingHandler(handler))
				using (var client = new HttpClient(loggingHandler) { BaseAddress = baseAddress })
				{
					// Imposta le intestazioni personalizzate
					AggiungiTutteLeHeaderCommercialisti(client);

					HttpResponseMessage response1 = await client.GetAsync(baseAddress);
					lastApiStatusCode = response1.StatusCode;
					// Any status other than 200 leaves okApiDownload false; 304 then leads to the
					// retry below.
					if (response1.StatusCode == HttpStatusCode.OK)
					{
						okApiDownload = true;
						response1.EnsureSuccessStatusCode();

						// The saved name is the base name, "____" and the server's file name from
						// Content-Disposition; Path.GetFileName drops any directory part.
						// FatturaGiaScaricataAsync searches for this "____" form.
						nomeFileFattura = nomeFileFattura + "____" + Path.GetFileName(response1.Content.Headers.ContentDisposition.FileName);
						using (var file = File.Create(nomeFileFattura))
						{
							var stream = await response1.Content.ReadAsStreamAsync();
							Logga(string.Format("Download file fattura {0}", nomeFileFattura), LogGravitaEnum.successo);
							await stream.CopyToAsync(file);
							esito.datoAggiuntivo = nomeFileFattura;
						}
					}
				}

				// in alcuni casi a questa fase si può presentare uno stato 'NotModified' a causa dell'utilizzo di cookie vecchi
				// in questo caso si riprova ad utilizzare gli 'stessi' cookie, ma di fatto è come se si provasse per la prima volta ad acquisire la fattura
				// (occorrebbe gestire la risposta ricevuta dal sito AdE, il contenuto di di tipo 'application/json' e contenente dettaglio sull'errore)
				// in questo caso ripetiamo la procedura di salvataggio del file, talvolta il secondo tentativo va a buon fine
				if (!okApiDownload && lastApiStatusCode == HttpStatusCode.NotModified)
				{
					// Rebuilding the URL gives a new v value from GetUnixTime, while the cookies
					// stay the same.
					urlDownloadFileFattura = getUrlDownloadFattura(riga, true, 1, 14);
					baseAddress = new Uri(urlDownloadFileFattura);
					using (var handler = new HttpClientHandler { CookieContainer = cookieContainer })
					using (var loggingHandler = new CLoggingHandler(handler))
					using (var client = new HttpClient(loggingHandler) { BaseAddress = baseAddress })
					{
						// Imposta le intestazioni personalizzate
						AggiungiTutteLeHeaderCommercialisti(client);

						HttpResponseMessage response2 = await client.GetAsync(baseAddress);
						lastApiStatusCode = response2.StatusCode;
						if (response2.StatusCode == HttpStatusCode.OK)
						{
							okApiDownload = true;
							response2.EnsureSuccessStatusCode();

							nomeFileFattura = nomeFileFattura + "____" + Path.GetFileName(response2.Content.Headers.ContentDisposition.FileName);
							using (var file = File.Create(nomeFileFattura))
							{
								var stream = await response2.Content.ReadAsStreamAsync();
								Logga(string.Format("Download file fattura {0}", nomeFileFattura), LogGravitaEnum.successo);
								await stream.CopyToAsync(file);
								esito.datoAggiuntivo = nomeFileFattura;
							}
						}
					}
				}

				// The error message carries the status of the last attempt.
				if (!okApiDownload)
				{
					esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreImprevisto, $"Errore imprevisto durante ScaricaFileFattura {lastApiStatusCode}");
				}
			}
			catch (Exception exc)
			{
				esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreImprevisto, "Errore imprevisto durante ScaricaFileFattura " + exc.Message);
			}

			return esito;
		}

		/// <summary>
		/// Creates the HTTP get cookie container.
		/// </summary>
		/// <param name="urlDownloadFileFattura">The URL download file fattura.</param>
		/// <param name="baseAddress">The base address.</param>
		/// <returns></returns>
		private async Task<CookieContainer> OttieniCookies(string urlDownloadFileFattura, Uri baseAddress)
		{
			// Copies only name and value, with Domain set to the request host; path, expiry and
			// secure flags are not carried over.
			var cookies = await browserHost.GestoreBrowser.getBrowser().CoreWebView2.CookieManager.GetCookiesAsync(urlDownloadFileFattura);

			var cookieContainer = new CookieContainer();

			foreach (var cookie in cookies)
			{
				cookieContainer.Add(new Cookie(cookie.Name, cookie.Value) { Domain = baseAddress.Host });
			}

			return cookieContainer;
		}

		/// <summary>
		/// Creates the URL download file fattura.
		/// </summary>
		/// <param name="riga">The riga.</param>
		/// <param name="pCommercialisti">if set to <c>true</c> [commercialisti].</param>
		/// <param name="posDa">The position da.</param>
		/// <param name="posA">The position a.</param>
		/// <returns></returns>
		private string getUrlDownloadFattura(CRigaElencoFatture riga, bool pCommercialisti, int posDa, int posA)
		{
			// Builds the download URL from the row's Link. The base URL depends on the profile,
			// the route prefix is removed, and the id is cut to posA characters from posDa. posDa
			// must not exceed the id length, or the computed length becomes negative and Substring
			// throws.
			string urlDownloadFileFattura = "";
			if (pCommercialisti)
			{
				urlDownloadFileFattura = "https://ivaservizi.agenziaentrate.gov.it/cons/cons-services/rs/fatture/file/";
			}
			else
			{
				urlDownloadFileFattura = "https://serviziae.agenziaentrate.gov.it/fatture-rest/rs/fatture/file/";
			}

			var idFattura = "";
			var prefisso = "../fatture/dettaglio/";
			if (pCommercialisti)
			{
				prefisso = "#/fatture/dettaglio/";
			}
			idFattura = riga.Link.Replace(prefisso, "");
			if (posDa + posA > idFattura.Length)
			{
				posA = idFattura.Length - posDa;
			}
			// The second argument of Substring is a length, so this takes posA characters starting
			// at index posDa. The Commercialisti caller passes (1, 14) and skips the leading
			// character; the Amministratori caller passes (0, 14) and keeps it. The check above
			// caps posA so the window ends within the id.
			idFattura = idFattura.Substring(posDa, posA);

			// For example, the id "T123" gives
			// ".../file/T123?tipoFile=FILE_FATTURA&download=1&v=<unix time>".
			return string.Format(urlDownloadFileFattura + "{0}?tipoFile={1}&download=1&v={2}",
				idFattura,
				"FILE_FATTURA",
				CIstanzaScraping.GetUnixTime());
		}

		/// <summary>
		/// Creates the name of the file fattura.
		/// </summary>
		/// <param name="pPivaCF">The piva cf.</param>
		/// <param name="riga">The riga.</param>
		/// <returns></returns>
		private string getNomeFileFattura(string pPivaCF, CRigaElencoFatture riga)
		{
			// Base file name is supplier_number_date, with slashes and backslashes turned into
			// '_', quotes dropped from the supplier and the slashes removed from the date. For
			// example, supplier "01234567890", number "12/A" and date "dd/MM/yyyy" give
			// "01234567890_12_A_ddMMyyyy". The folder is the download folder, plus the subject
			// code when SeparaInCartellePerCondominio is set, plus SDI_<Sdi> when separaPerSDI is
			// set.
			string nomeFileFattura = riga.IdentificativoFornitore.Replace("/", "_").Replace("\\", "_").Replace("\"", "")
														+ "_" + riga.NumeroFattura.Replace("/", "_").Replace("\\", "_") + "_"
														+ riga.DataEmissione.Replace("/", "").Replace("\\", "_");
			var cartellaDiDestinazione = browserHost.GestoreBrowser.Opzioni.CartellaDownloadFiles;
			if (browserHost.GestoreBrowser.Opzioni.SeparaInCartellePerCondominio)
			{
				cartellaDiDestinazione = Path.Combine(browserHost.GestoreBrowser.Opzioni.CartellaDownloadFiles, pPivaCF);
			}
			if (_parametriLancio.separaPerSDI)
			{
				cartellaDiDestinazione = Path.Combine(cartellaDiDestinazione, string.Format("SDI_{0}", riga.Sdi));
			}

			// Controlla se la cartella esiste e, in caso contrario, la crea
			if (!Directory.Exists(cartellaDiDestinazione))
			{
				Directory.CreateDirectory(cartellaDiDestinazione);
			}

			nomeFileFattura = Path.Combine(cartellaDiDestinazione, nomeFileFattura);
			return nomeFileFattura;
		}

		/// <summary>
		/// Downloads the file do HTTP request.
		/// </summary>
		/// <param name="urlDownloadFileFattura">The URL download file fattura.</param>
		/// <param name="cookieContainer">The cookie container.</param>
		/// <returns></returns>
		private async Task<HttpResponseMessage> DownloadFileDoHttpRequest(string urlDownloadFileFattura, CookieContainer cookieContainer)
		{
			// Any exception, including a bad URL, is turned into null; GetAsync with its default
			// completion option buffers the body, so the caller can still read it after the client
			// is disposed.
			try
			{
				Uri baseAddress = new Uri(urlDownloadFileFattura);
				using (var handler = new HttpClientHandler { CookieContainer = cookieContainer })
				using (var loggingHandler = new CLoggingHandler(handler))
				using (var client = new HttpClient(loggingHandler) { BaseAddress = baseAddress })
				{
					AggiungiTutteLeHeaderAmministratori(client);
					HttpResponseMessage response = await client.GetAsync(baseAddress);
					return response;
				}
			}
			catch (Exception exc)
			{
				return null;
			}
		}

		/// <summary>
		/// Reads localStorage['x-appl'] and decodes the JSON result; a missing key gives "null",
		/// which decodes to null.
		/// </summary>
		private async Task<string> getXAppl()
		{
			string strInput = "localStorage['x-appl'];";
			var getStrReturn = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);
			string xAppl = JsonSerializer.Deserialize<string>(getStrReturn);
			return xAppl;
		}


		/// <summary>
		/// Downloads one admin invoice file. x-appl is refreshed first, the URL uses offset 0 and
		/// length 14 (keeping the first character), and the response is saved like the
		/// commercialisti one. There is no retry, and any status other than 200 or a null response
		/// is an error.
		/// </summary>
		private async Task<CEsitoOperazione> ScaricaFileFatturaAmministratori(string pPivaCF, CRigaElencoFatture riga)
		{
			CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");
			string urlDownloadFileFattura = getUrlDownloadFattura(riga, false, 0, 14);
			// Read before every download so the header follows the page's current localStorage
			// value.
			this._xAppl = await getXAppl();

			try
			{
				string nomeFileFattura = getNomeFileFattura(pPivaCF, riga);
				var baseAddress = new Uri(urlDownloadFileFattura);
				CookieContainer cookieContainer = await OttieniCookies(urlDownloadFileFattura, baseAddress);

				HttpResponseMessage response = await DownloadFileDoHttpRequest(urlDownloadFileFattura, cookieContainer);

				// Null means DownloadFileDoHttpRequest caught an exception.
				if (response == null)
				{
					esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreImprevisto, $"Errore imprevisto durante ScaricaFileFattura. Impossibile effettuare la chiamata Http Get per il download del file");
					return esito;
				}

				// Only 200 writes a file; the name follows the same "____" rule as the
				// commercialisti download.
				if (response.StatusCode == HttpStatusCode.OK)
				{
					response.EnsureSuccessStatusCode();

					nomeFileFattura = nomeFileFattura + "____" + Path.GetFileName(response.Content.Headers.ContentDisposition.FileName);
					using (var file = File.Create(nomeFileFattura))
					{
						var stream = await response.Content.ReadAsStreamAsync();
						Logga(string.Format("Download file fattura {0}", nomeFileFattura), LogGravitaEnum.successo);
						await stream.CopyToAsync(file);
						esito.datoAggiuntivo = nomeFileFattura;
					}
				}
				else
				{
					esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreImprevisto, $"Errore imprevisto durante ScaricaFileFattura {response.StatusCode}");
				}
			}
			catch (Exception exc)
			{
				esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreImprevisto, "Errore imprevisto durante ScaricaFileFattura " + exc.Message);
			}
			return esito;
		}

		/// <summary>
		/// Creates the per-subject folder when SeparaInCartellePerCondominio is set; a failure is
		/// recorded for the subject and not thrown.
		/// </summary>
		private void CreaCartellaPerCondominio(string pCondominio)
		{
			try
			{
				if (browserHost.GestoreBrowser.Opzioni.SeparaInCartellePerCondominio)
				{
					string cartellaDiDestinazione = Path.Combine(browserHost.GestoreBrowser.Opzioni.CartellaDownloadFiles, pCondominio);

					// Controlla se la cartella esiste e, in caso contrario, la crea
					if (!Directory.Exists(cartellaDiDestinazione))
					{
						Directory.CreateDirectory(cartellaDiDestinazione);
					}
				}
			}
			catch (Exception exc)
			{
				esitoOperazione.AggiungiEsitoSoggetto(pCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreImprevisto, "Impossibile creare la cartella per lo scarico delle fatture: " + exc.Message);
			}
		}

		/// <summary>
		/// Reads the subject list from the change-user page into listaCondomini. It returns true on
		/// every path; the outcome is set in esitoOperazione, and a page without the "Incaricato"
		/// label counts as ok with nonEsistonoIncaricati.
		/// </summary>
		private async Task<bool> EstrazioneElencoCondomini()
		{


            if (!await browserHost.GestoreBrowser.WaitForVisibilityText("label", "textContent", "Incaricato", 10))
			{
				esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.ok, TipoErroreEnum.nonEsistonoIncaricati, "Non esistono soggetti fiscali associati alle credenziali dell'utente. Verificare di aver associato uno o più soggetti fiscali.");
				Logga("Non trovato 'Incaricato' in form scelta utenza.", LogGravitaEnum.dettagliato);
                SegnalaAnomalia(esitoOperazione.descrizione);
                return true;
			}

			if (! await browserHost.GestoreBrowser.WaitForVisibility("#utenza", 30))
			{
				esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, $"Impossibile leggere l'elenco dei condomini amministrati (id: #utenza)");
                SegnalaAnomalia(esitoOperazione.descrizione);
                return true;
			}

			// The first combo option is skipped as a placeholder; the text of the others is
			// collected.
			string strInput = @"
var comboOptions = document.querySelectorAll('#utenza')[0].options;
var condomini = [];
for ( var i = 0; i < comboOptions.length; i++ ) {
   if (i == 0) { continue; }
   condomini.push(comboOptions[i].text);
};
condomini;
";

			string strResult = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);
			listaCondomini = JsonSerializer.Deserialize<List<string>>(strResult);
			if (listaCondomini == null)
			{
				esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, $"Impossibile leggere l'elenco dei condomini amministrati");
                SegnalaAnomalia(esitoOperazione.descrizione);
                return true;
			}

			// Normalising before Distinct merges entries that differ only in the part after '-',
			// so one code is processed once.
			listaCondomini = listaCondomini
				.Select(x => NormalizzaChiaveSoggetto(x))
				.Distinct()
				.ToList();
			return true;
		}

		/// <summary>
		/// Runs the invoice job: open the portal, capture request tokens, log in, reach the
		/// change-user page, optionally extract the subjects, then process them in list order. It
		/// returns esitoOperazione, which holds the per-subject results.
		/// </summary>
		private async Task<CEsitoOperazione> NavigazioneFatture()
		{
			Logga("inizio NavigazioneFatture", LogGravitaEnum.dettagliato);
			_numeroFattureScaricate = 0;

			// InizializzaWebBrowser loads the portal home before the login helper checks whether a
			// login is needed.
			await InizializzaWebBrowser("https://portale.agenziaentrate.gov.it/PortaleWeb/home");

			// The "*" filter for all resource contexts lets the handler see every request so the
			// tokens can be captured.
			browserHost.GestoreBrowser.getBrowser().CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
			browserHost.GestoreBrowser.getBrowser().CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;

			// Login failure ends the job before any subject is processed.
			CEsitoOperazione esitoLogin = await _gestoreLogin.EseguiLoginSeNecessario(loginData, true);

			if (esitoLogin.esito != EsitoOperazioneEnum.ok)
			{
				esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin, esitoLogin.descrizione, "");
				SegnalaAnomalia(esitoOperazione.descrizione);
				return esitoOperazione;
			}

			// The change-user page must load, and its heading must appear, for both the extraction
			// and the later subject switches.
			await browserHost.GestoreBrowser.NavigaEAttendiPagina("https://portale.agenziaentrate.gov.it/PortaleWeb/cambiautenza", 30);
			await _gestoreLogin.VerificaSePaginaCaricata(30);
			if (!await browserHost.GestoreBrowser.WaitForVisibilityText("h1", "textContent", "Cambia utenza di lavoro", 30))
			{
				esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile raggiungere la pagina di Cambio Utenza");
                SegnalaAnomalia(esitoOperazione.descrizione);
                return esitoOperazione;
			}

			// estrazione dell'elenco condomini amministrati
			if (listaCondomini.Count == 0)
			{
				// With estraiSoloCondominiAmministrati set, the job ends after filling
				// listaCondomini.
				await EstrazioneElencoCondomini();
				if (this.estraiSoloCondominiAmministrati)
				{
					return esitoOperazione;
				}
			}

			// CafCommercialista and AmministratoreDelegatoFornitore use the commercialisti wizard;
			// every other type uses the admin change-user flow.
			this._parametriLancio.accessoPortaleCommercialistiEAmmDelegati = (this._parametriLancio.TipologiaUtente == TipologiaUtenza_Enum.CafCommercialista || this._parametriLancio.TipologiaUtente == TipologiaUtenza_Enum.AmministratoreDelegatoFornitore);
			// Reset so that progress percentages start again from the first subject.
			this._counter = 0;

			// gestione procedura
			if (EsecuzioneDaObridex)
			{
				// Each extracted or passed code becomes a subject accessed as Intermediario for
				// CafCommercialista and as Incaricato otherwise. After this assignment
				// EsecuzioneDaObridex returns false.
				_parametriLancio.ListaSoggettiFiscali = new List<CSoggettoFiscale>();
				foreach (var codice in listaCondomini)
				{
					_parametriLancio.ListaSoggettiFiscali.Add(new CSoggettoFiscale()
					{
						cf_piva = codice,
						accedi_comeEnum = this._parametriLancio.TipologiaUtente == TipologiaUtenza_Enum.CafCommercialista ? AccediCome_Enum.Intermediario : AccediCome_Enum.Incaricato
					});
				}
			}

			if (this._parametriLancio.ListaSoggettiFiscali != null)
			{
				foreach (var condomini in this._parametriLancio.ListaSoggettiFiscali)
				{
					// Incremented before reporting, so the first report reads 1 of N with 100 / N
					// percent.
					this._counter++;

					if (progress != null)
					{
						progress.Report(new CProgressoElaborazione()
						{
							NumeroElemento = this._counter,
							PercentualeAvanzamento = (this._counter * 100) / this._parametriLancio.ListaSoggettiFiscali.Count,
							TotaleElementi = this._parametriLancio.ListaSoggettiFiscali.Count,
							MessaggioPersonalizzato = $"Elaborazione soggetto fiscale {condomini.cf_piva} " + string.Format(@"({0} di ", this._counter) + String.Format("{0})", this._parametriLancio.ListaSoggettiFiscali.Count)
						});
					}

					// The result is ignored; failures have been recorded for each subject and the
					// loop goes on.
					await ElaborazioneDiUnSingoloCondominio(condomini);
				}
			}

			// The "no invoices" message uses the full requested range, not the single periods.
			if (_numeroFattureScaricate == 0 && !EsecuzioneDaObridex)
			{
				AggiungiSottoEsitoOK("", $"Non ci sono fatture per questo periodo: {this._parametriLancio.pDataDa.ToString("dd/MM/yyyy")} - {this._parametriLancio.pDataA.ToString("dd/MM/yyyy")}", true);
			}
			// Signals the browser manager that the job finished; early returns above do not reach
			// it.
			browserHost.GestoreBrowser.OnLavoroCompletato();
			return esitoOperazione;
		}

		/// <summary>
		/// Processes one subject: creates its folder, switches the working user, runs the
		/// profile-specific navigation and records "elaborato correttamente" only when that
		/// succeeds. Any false on the way returns false after the error has been recorded.
		/// </summary>
		private async Task<bool> ElaborazioneDiUnSingoloCondominio(CSoggettoFiscale pCondominio)
		{
			Logga($"Inizio elaborazione per il soggetto fiscale {pCondominio.cf_piva}", LogGravitaEnum.per_utente);

			// The normalised code is what the user info box shows after the switch, so it is what
			// the check below looks for.
			var cfCondominioNorm = NormalizzaChiaveSoggetto(pCondominio.cf_piva);

			// The folder uses the raw code, the same value getNomeFileFattura uses as subject
			// folder.
			CreaCartellaPerCondominio(pCondominio.cf_piva);

			// il selettore standard è il codice fiscale
			// se commercialisti o ammdelegati si utilizza il selettore di tipologia di accesso come domanda standard
			if (!this._parametriLancio.accessoPortaleCommercialistiEAmmDelegati)
			{
				if (!await SelezionaTipoUtenza(pCondominio.cf_piva))
				{
					return false;
				}
				// The switch counts as done only when the user info box contains the normalised
				// code within 30.
				if (!await browserHost.GestoreBrowser.WaitForVisibilityText("#user-info-data-container", "textContent", cfCondominioNorm, 30))
				{
					var esitoCambioUtenza = esitoOperazione.AggiungiEsitoSoggetto(pCondominio.cf_piva, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Cambio utenza non riuscito. Verificare funzionamento rete e connettività sito AdE.");
					SegnalaAnomalia(esitoCambioUtenza.descrizione);
					return false;
				}

				// The billing access page is loaded before NavigazioneAmministratori looks for the
				// VAT or non-VAT entry.
				await browserHost.GestoreBrowser.NavigaEAttendiPagina("https://portale.agenziaentrate.gov.it/PortaleWeb/servizi/accessoFatturazione", 30);
				if (!await NavigazioneAmministratori(pCondominio.cf_piva))
				{
					return false;
				}
			}
			else
			{
				// Gli utenti gestore_FA de commercialisti potranno accedere a FE tramite uno dei seguenti canali:
				//  1. da Fisconline
				//  2. Sul portale Fatture e Corrispettivi, da Fatture -> Fatture emesse, Ricevute (non funzionante per numeri elevati)
				//  3. direttamente dal link www.fatture-e-corrispettivi.it ossia:
				// accesso al Portale Fatture e Corrispettivi: $CF del Dominus e Delega
				if (! await SelezionaTipoUtenzaCommercialisti(pCondominio))
                {
					var esitoAccessoFatture = this.esitoOperazione.AggiungiEsitoSoggetto(pCondominio.cf_piva, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, $"Errore durante la selezione del soggetto fiscale", true);
					this.SegnalaAnomalia(esitoAccessoFatture.descrizione);
					return false;
				}

				if ( ! await NavigazioneCommercialisti(pCondominio.cf_piva) ){
					var esitoAccessoFatture = this.esitoOperazione.AggiungiEsitoSoggetto(pCondominio.cf_piva, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, $"Errore sito Agenzia delle entrate");
					this.SegnalaAnomalia(esitoAccessoFatture.descrizione);
					return false;
				}
			}

			// Added only after the navigation returned true.
			var esito = esitoOperazione.AggiungiEsitoSoggetto(pCondominio.cf_piva, EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "Soggetto elaborato correttamente.");
			Logga(esito.descrizione, LogGravitaEnum.per_utente);

			return true;
		}

		/// <summary>
		/// Reads one admin list row into a CRigaElencoFatture. The table row index is pNumeroRiga +
		/// 1 to skip the header, the first cell is a th, and the supplier cell is then split into
		/// id and name.
		/// </summary>
		private async Task<CRigaElencoFatture> EstraiCampiRiga(int pNumeroRiga)
		{
			CRigaElencoFatture riga = new CRigaElencoFatture();
			// The object keys must match the C# property names for deserialisation; NomeFornitore
			// and UrlDettaglioDiretto are not filled by the script.
			string strInput = @"
							var riga = {
								TipoDocumento: '',
								NumeroFattura: '',
								DataEmissione: '',
								IdentificativoFornitore: '',
								Imponibile: '',
								Imposta: '',
								Sdi: '',
								FattureConsegnate: '',
								Link:'',
							};
                            // Nota: la prima colonna della riga usa <th> anziché <td> (probabile
                            // imprecisione nel markup HTML di AdE, non un errore di questo script).
                            var elementRiga = document.querySelectorAll('#table-elenco tr')[<<numero_riga>>];
							riga.TipoDocumento =  elementRiga.getElementsByTagName('th')[0].textContent;

							riga.NumeroFattura =  elementRiga.getElementsByTagName('td')[0].textContent;
							riga.DataEmissione =  elementRiga.getElementsByTagName('td')[1].textContent;
							riga.IdentificativoFornitore =  elementRiga.getElementsByTagName('td')[2].textContent;
							riga.Imponibile =  elementRiga.getElementsByTagName('td')[3].textContent;
							riga.Imposta =  elementRiga.getElementsByTagName('td')[4].textContent;
							riga.Sdi = elementRiga.getElementsByTagName('td')[5].textContent;
							riga.FattureConsegnate = elementRiga.getElementsByTagName('td')[6].textContent;
							riga.Link = elementRiga.getElementsByTagName('td')[7].getElementsByTagName('a')[0].attributes['href'].textContent;
							riga;
						   ".Replace("<<numero_riga>>", (pNumeroRiga + 1).ToString());

			string strResult = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);
			if (strResult != null)
			{
                // A JSON null result deserialises to null, which the caller records as an
                // unreadable row.
                riga = JsonSerializer.Deserialize<CRigaElencoFatture>(strResult);
				if (riga == null)
				{
					return null;
				}
                (riga.IdentificativoFornitore, riga.NomeFornitore) = SeparaIdentificativoENomeFornitore(riga.IdentificativoFornitore);
            }
			return riga;
		}

		/// <summary>
		/// Admin change of working user: choose the "Incaricato" radio, wait until the combo holds
		/// the subject, select it and submit. Selection is by the normalised code compared with
		/// each option's normalised text or value, so "01234567890 - NOME" matches "01234567890".
		/// </summary>
		public async Task<bool> SelezionaTipoUtenza(string pCFCondominio)
		{
			bool risultato = true;
			var cfCondominioNorm = NormalizzaChiaveSoggetto(pCFCondominio);
			string jsNormFunction = @"
function norm(v) {
    v = String(v || '').trim();
    var idx = v.indexOf('-');
    if (idx > 0) return v.substring(0, idx).trim();
    return v;
}
";
			Logga("Procedura di selezione tipo utenza", LogGravitaEnum.dettagliato);
			await browserHost.GestoreBrowser.NavigaEAttendiPagina("https://portale.agenziaentrate.gov.it/PortaleWeb/cambiautenza", 30);
			await _gestoreLogin.VerificaSePaginaCaricata(30);
			if (!await browserHost.GestoreBrowser.WaitForVisibilityText("h1", "textContent", "Cambia utenza di lavoro", 30))
			{
				var esitoTipoUtenza = esitoOperazione.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile raggiungere la pagina 'Cambio Utenza' dove si seleziona il soggetto fiscale");
                SegnalaAnomalia(esitoTipoUtenza.descrizione);
                return risultato;
			}

			if (!await browserHost.GestoreBrowser.WaitForVisibilityText("label", "textContent", "Incaricato", 30))
			{
                var esitoTipoUtenza = esitoOperazione.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.nonEsistonoIncaricati, "Non esistono soggetti fiscali associati alle credenziali dell'utente. Verificare di aver associato uno o più soggetti fiscali.");
                Logga("Non trovato 'Incaricato' in form scelta utenza.", LogGravitaEnum.dettagliato);
                SegnalaAnomalia(esitoTipoUtenza.descrizione);
                return false;
			}

			// The radio with value 2 is the one clicked below; click, checked and change are all
			// sent so the form reacts.
			if (! await browserHost.GestoreBrowser.WaitForVisibility("input[value='2']", 30))
			{
				var esitoTipoUtenza = esitoOperazione.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Checkbox 'incaricato' non trovato");
                SegnalaAnomalia(esitoTipoUtenza.descrizione);
                return false;
			}

			string strInput = @"
    var el = document.querySelectorAll('input[value=""2""]')[0];
    if (el) {
        el.click();
        el.checked = true;
        el.dispatchEvent(new Event('change', { bubbles: true }));
    }
";
			await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);

			// Attendi che l'opzione sia disponibile nella combo (max 4 tentativi)
			string strResult = "false";
			// Up to four checks 400 ms apart for the option to show up in the combo; the script
			// returns the JSON text "true" or "false".
			for (int tentativo = 0; tentativo < 4; tentativo++)
			{
				strInput = @"<<FUNZIONE_NORM>>

    var comboEl = document.getElementById('utenza');
    if (!comboEl) {
        false;
    } else {
        var key = norm('<<CFCONDOMINIO>>');
        var trovato = false;

        for (var i = 0; i < comboEl.options.length; i++) {
            var txt = norm(comboEl.options[i].text);
            var val = norm(comboEl.options[i].value);
            if (txt === key || val === key) {
                trovato = true;
                break;
            }
        }

        trovato;
    }
"
					.Replace("<<CFCONDOMINIO>>", cfCondominioNorm)
					.Replace("<<FUNZIONE_NORM>>", jsNormFunction);

				strResult = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);
				if (strResult == "true")
				{
					break;
				}

				await Task.Delay(400);
			}

			// A subject not in the combo is recorded as not linked to this user.
			if (strResult == "false")
			{
				var esitoTipoUtenza = esitoOperazione.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.soggettoNonCollegato, "Il soggetto fiscale scelto non è presente tra gli incaricati gestiti da questa utenza");
                SegnalaAnomalia(esitoTipoUtenza.descrizione);
                return false;
			}

			await browserHost.GestoreBrowser.WaitForVisibility("#utenza", 30);
			Logga("prima di seleziona condominio", LogGravitaEnum.dettagliato);
			// Selects through the native HTMLSelectElement value setter, marks the option and
			// sends a bubbling change event so the page registers the choice.
			strInput = @"<<FUNZIONE_NORM>>

        var element = document.getElementById('utenza');
        if (element) {
            var key = norm('<<CFCONDOMINIO>>');
            var found = null;

            for (var i = 0; i < element.options.length; i++) {
                var txt = norm(element.options[i].text);
                var val = norm(element.options[i].value);
                if (txt === key || val === key) {
                    found = element.options[i];
                    break;
                }
            }

            if (found) {
                var trigger = Object.getOwnPropertyDescriptor(window.HTMLSelectElement.prototype, 'value').set;
                trigger.call(element, found.value);
                found.selected = true;
                element.dispatchEvent(new Event('change', { bubbles: true }));
            }
        }
    ".Replace("<<CFCONDOMINIO>>", cfCondominioNorm)
			.Replace("<<FUNZIONE_NORM>>", jsNormFunction);
			await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);
			await browserHost.GestoreBrowser.WaitForVisibility("#utenza", 30);

			// Submitting is the last step; the caller checks the result through the user info box.
			if (! await browserHost.GestoreBrowser.WaitForVisibility("button.btn.btn-primary[type='submit']", 10))
			{
				var esitoTipoUtenza = esitoOperazione.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Nella form di selezione tipo utenza non trovato bottone 'Conferma'");
                SegnalaAnomalia(esitoTipoUtenza.descrizione);
                return false;
			}
			Logga("click su ok...dopo selezione condominio", LogGravitaEnum.dettagliato);
			strInput = "document.querySelectorAll('button.btn.btn-primary[type=\"submit\"]')[0].click();";
			await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);
			return risultato;
		}

		/// <summary>
		/// Cerca il bottone accedi su schermata di accesso sito AdE , ha lo scopo di valutare se sono su login commercialisti o ammdelegati
		/// </summary>
		/// <returns></returns>
		public async Task<bool> CercaBottoneAccediPiva()
		{
			// True when any card body contains the "riservata a chi è titolare di una partita IVA"
			// text at an index above 0.
			string jsCercaBottoneAccediPiva = @"
					var CercaBottoneAccediPiva = function() {
						var divs = document.querySelectorAll("".card.card-default"");
						for (let index = 0; index < divs.length; index++) {
							const element = divs[index];
							if (element.querySelectorAll('.card-body')[0].textContent.indexOf(
                                'riservata a chi è titolare di una partita IVA')>0) {
								return true;
							}
						}
						return false;
					}
					
					CercaBottoneAccediPiva();
				";
			string strResult = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(jsCercaBottoneAccediPiva);
			return strResult == "true";
		}

		/// <summary>
		/// Click bottone accedi su schermata di accesso sito AdE , ha lo scopo di valutare se sono su login commercialisti o ammdelegati
		/// </summary>
		/// <returns></returns>
		public async Task<bool> ClickBottoneAccediPiva()
		{
			// Clicks the second button[type='submit'] on the page;
			// SelezionaTipoUtenzaCommercialisti does not use the return value and waits for the
			// wizard step instead.
			string jsClickBottoneAccediPiva = @"
					var ClickBottoneAccediPiva = function() {
						var btns = document.querySelectorAll(""button[type='submit']"");
                        btns[1].click();
					}
					
					ClickBottoneAccediPiva();
				";
			string strResult = await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(jsClickBottoneAccediPiva);
			return strResult == "true";
		}

		/// <summary>
		/// Commercialisti wizard for one subject: close any notice, open the billing access page,
		/// enter the VAT-holder access, choose the access type radio from accedi_comeEnum, submit
		/// step 1, fill the type-specific step, then click the final confirm button. Each missing
		/// element records an error and returns false.
		/// </summary>
		private async Task<bool> SelezionaTipoUtenzaCommercialisti(CSoggettoFiscale pCondominio)
		{
			bool risultato = true;
			string sInput = "";
			string pCFCondominio = pCondominio.cf_piva;
			var pCFCondominioNorm = NormalizzaChiaveSoggetto(pCFCondominio);
			string jsNormFunction = @"
function norm(v) {
    v = String(v || '').trim();
    var idx = v.indexOf('-');
    if (idx > 0) return v.substring(0, idx).trim();
    return v;
}
";

			Logga("procedura di selezione tipo utenza (Commercialisti)", LogGravitaEnum.dettagliato);
			// The notice is closed only when it is present; otherwise this step is skipped.
			if (await browserHost.GestoreBrowser.querySelectorAll("#chiudi_informativa"))
			{
				Logga("chiudi eventuali informativa", LogGravitaEnum.dettagliato);
				await browserHost.GestoreBrowser.querySelectorAllClick("#chiudi_informativa");
				Logga("chiudi eventuali informativa...chiusa", LogGravitaEnum.dettagliato);
			}

			// Navigating here resets the wizard, so each subject starts from step 1.
			await browserHost.GestoreBrowser.NavigaEAttendiPagina("https://portale.agenziaentrate.gov.it/PortaleWeb/servizi/accessoFatturazione", 30);
			if (! await browserHost.GestoreBrowser.WaitForVisibility("button[type='submit']", 30))
			{
                var esitoAccessoFattCom = esitoOperazione.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile raggiungere la pagina iniziale di accesso alla fatturazione, in particolare non è stato possibile trovare il bottone 'Accedi' in 'Fatture e corrispettivi', nella pagina:https://portale.agenziaentrate.gov.it/PortaleWeb/servizi/accessoFatturazione");
                SegnalaAnomalia(esitoAccessoFattCom.descrizione);
                return false;
			}

            // The wizard step 3 element within 30 is what shows the click worked.
            await ClickBottoneAccediPiva();
            if ( ! await browserHost.GestoreBrowser.WaitForVisibility("#wizard-vertical-1-step-3", 30))
            {
                var esitoAccessoFattCom = esitoOperazione.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile raggiungere la pagina di cambio utenza");
                SegnalaAnomalia(esitoAccessoFattCom.descrizione);
                return false;
            }

			if (! await browserHost.GestoreBrowser.WaitForVisibility("#tipoutenza-0", 30))
			{
                var esitoAccessoFattCom = esitoOperazione.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile raggiungere la pagina di cambio utenza");
                SegnalaAnomalia(esitoAccessoFattCom.descrizione);
                return false;
			}

			string idDaCercare = "";
			// Mapping from access type to radio: Incaricato tipoutenza-1, Delegato tipoutenza-2,
			// MeStesso tipoutenza-0, Intermediario tipoutenza-3.
			if (pCondominio.accedi_comeEnum == AccediCome_Enum.Incaricato)
			{
				idDaCercare = "#tipoutenza-1";
			}

			if (pCondominio.accedi_comeEnum == AccediCome_Enum.Delegato)
			{
				idDaCercare = "#tipoutenza-2";
			}

			if (pCondominio.accedi_comeEnum == AccediCome_Enum.MeStesso)
			{
				idDaCercare = "#tipoutenza-0";
			}

			if (pCondominio.accedi_comeEnum == AccediCome_Enum.Intermediario)
			{
				idDaCercare = "#tipoutenza-3";
			}

			// The message names the access type and its description so the user can see which
			// option the site did not offer.
			if (! await browserHost.GestoreBrowser.WaitForVisibility(idDaCercare, 10))
			{
				var messaggioErrore = $"Errore durante la fase di cambio utenza; ovvero nel momento in cui si seleziona il soggetto fiscale per cui operare. " +
					$"L'accesso al soggetto è stato definito come 'Accedi come {pCondominio.accedi_comeEnum}', " +
					"ma nella schermata di selezione tipo utenza non è stato trovata la possibilità di scegliere l'accesso come " + pCondominio.accedi_comeEnum.DescrizioneAccediCome();

				var esitoAccessoFattCom = esitoOperazione.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, messaggioErrore);
                SegnalaAnomalia(esitoAccessoFattCom.descrizione);
                return false;
			}

			// Clicked by script, then a fixed 500 ms pause before the step-1 submit.
			string strInput = "document.querySelectorAll('<<TIPOUTENZA>>')[0].click();"
				.Replace("<<TIPOUTENZA>>", idDaCercare);
			await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);
			await Task.Delay(500);

			string idBottone = "button[type='submit'][form='form-step-1']";
			if (! await browserHost.GestoreBrowser.WaitForVisibility(idBottone, 10))
			{
				var esitoAccessoFattCom = esitoOperazione.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Nella form di selezione tipo utenza non trovato bottone OK per la scelta del tipo utenza (me stesso / incaricato / delega diretta / incaricato non delegato)",true);
                SegnalaAnomalia(esitoAccessoFattCom.descrizione);
                return false;
			}
			// After step 1, MeStesso goes straight to the final confirmation; the other types need
			// a second step.
			await browserHost.GestoreBrowser.querySelectorAllClick(idBottone);

			string idBottoneConfermaFinale = "button.btn.btn-btn.btn-primary[type='button']";

			// Element expected in the second step: #incaricante for Incaricato, #tipoDelega-0 for
			// Delegato, #cf for Intermediario.
			if ( pCondominio.accedi_comeEnum != AccediCome_Enum.MeStesso)
			{
				idDaCercare = "";
				if (pCondominio.accedi_comeEnum == AccediCome_Enum.Incaricato)
				{
					idDaCercare = "#incaricante";
				}
				else if (pCondominio.accedi_comeEnum == AccediCome_Enum.Delegato)
				{
					idDaCercare = "#tipoDelega-0";
				}
				else if (pCondominio.accedi_comeEnum == AccediCome_Enum.Intermediario)
				{
					idDaCercare = "#cf";
				}

				if (! await browserHost.GestoreBrowser.WaitForVisibility(idDaCercare, 10))
				{
					var esitoAccessoFattCom = esitoOperazione.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Nella form di selezione tipo utenza non trovato elemento da cercare: " + idDaCercare + " per tipo accesso " + pCondominio.accedi_come,true);
                    SegnalaAnomalia(esitoAccessoFattCom.descrizione);
                    return false;
				}

				if (pCondominio.accedi_comeEnum == AccediCome_Enum.Incaricato)
				{
					// ricerca tra le combo dell'elemento condominio per partita iva esatta, ci possono essere CF oppure (-estensione) di Partita Iva

					JSHelper.SetTemplate(this.GetSelezionaPerCfScript());

					// FUNZIONE_NORM is replaced with the cut-at-'-' norm, so combo entries and the
					// searched code are compared in the same form.
					strInput = JSHelper.ApplyReplacements(new Dictionary<string, string>{
						{ "CFCONDOMINIO", pCFCondominioNorm },
						{ "FUNZIONE_NORM", jsNormFunction }
					});

					if (!(await this.EseguiJavascript<bool>(strInput)).IsOk)
					{
						var esitoAccessoFattCom = esitoOperazione.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Non riuscita la selezione del condominio: " + pCondominio.cf_piva + " per tipo accesso " + pCondominio.accedi_come,true);
                        SegnalaAnomalia(esitoAccessoFattCom.descrizione);
                        return false;
					}
					await browserHost.GestoreBrowser.querySelectorAllClick("button[type='submit'][form='form-step-2']");
				}
				else if (pCondominio.accedi_comeEnum == AccediCome_Enum.Delegato)
				{
					// Delegato first picks the delegation type, then fills the CF field in the
					// same way as Intermediario.
					await browserHost.GestoreBrowser.querySelectorAllClick("#tipoDelega-0");
					if (! await GestisciAccessoConCampoCfAsync(pCondominio)) { return false; }
				}
				else if (pCondominio.accedi_comeEnum == AccediCome_Enum.Intermediario)
				{
					// Intermediario types the subject's code in the #cf field and may then have to
					// pick a VAT number.
					if (!await this.GestisciAccessoConCampoCfAsync(pCondominio)) { return false; }
				}
			}

			// The final button is common to every access type and ends the change of user.
			if (! await browserHost.GestoreBrowser.WaitForVisibility(idBottoneConfermaFinale, 10))
			{
				var esitoAccessoFattCom = esitoOperazione.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Nella form di selezione tipo utenza impossibile procedere, non trovato elemento con id " + idBottoneConfermaFinale,true);
                SegnalaAnomalia(esitoAccessoFattCom.descrizione);
                return false;
			}
			await browserHost.GestoreBrowser.querySelectorAllClick(idBottoneConfermaFinale);
			
			return risultato;
		}

		/// <summary>
		/// Script for the #incaricante combo in the commercialisti wizard. It parses each option
		/// value as JSON, compares norm(incaricante.cf) with the searched code and rejects either
		/// side when shorter than 11 characters, then sets the value and sends a change event. Its
		/// placeholders are &lt;&lt;FUNZIONE_NORM&gt;&gt;, &lt;&lt;DEBUGGER&gt;&gt; and
		/// &lt;&lt;CFCONDOMINIO&gt;&gt;.
		/// </summary>
		private string GetSelezionaPerCfScript()
		{
			string sResult = @"    
        <<FUNZIONE_NORM>>

        function selezionaPerCF(cfDaCercare) {
            <<DEBUGGER>>
            const select = document.getElementById('incaricante');
            if (!select) {
                console.error(""Combo 'incaricante' non trovato"");
                return false;
            }

            const cfRicerca = norm(cfDaCercare);
            if (cfRicerca.length < 11) {
                console.warn(""CF/PIVA di ricerca non valido: "" + cfDaCercare);
                return false;
            }

            const opzioni = select.querySelectorAll('option');

            const opzioneTarget = Array.from(opzioni).find(opt => {
                if (!opt.value) return false;

                try {
                    const data = JSON.parse(opt.value);
                    if (!data || !data.incaricante || !data.incaricante.cf) return false;

                    const cfOpzione = norm(data.incaricante.cf);
                    if (cfOpzione.length < 11) return false;

                    return cfOpzione === cfRicerca;
                } catch (e) {
                    return false;
                }
            });

            if (opzioneTarget) {
                select.value = opzioneTarget.value;
                select.dispatchEvent(new Event('change', { bubbles: true, cancelable: true }));
                console.log(""Selezionato CF/PIVA: "" + cfDaCercare);
                return true;
            }

            console.warn(""Codice Fiscale/P.IVA non trovato nel combo: "" + cfDaCercare);
            return false;
        }

        selezionaPerCF('<<CFCONDOMINIO>>');
    ";
			return sResult;
		}

		/// <summary>
		/// Script for the #pIva combo. It matches an option by normalised text or value, requires
		/// an 11-character key, sets the value, marks the option and sends mousedown, click, input,
		/// change and blur, plus a jQuery change when jQuery is present.
		/// </summary>
		private string GetSelezionaPerPivaScript()
		{
			string sResult = @"    
        <<FUNZIONE_NORM>>

        function selezionaPerPIva(pIvaDaCercare) {
            const select = document.getElementById('pIva');
            if (!select) return false;

            const key = norm(pIvaDaCercare);
            if (key.length < 11) return false;

            const opzioni = select.querySelectorAll('option');
            const opzioneTarget = Array.from(opzioni).find(opt =>
                norm(opt.textContent) === key || norm(opt.value) === key
            );

            if (opzioneTarget) {
                select.value = opzioneTarget.value || opzioneTarget.textContent;
                opzioneTarget.selected = true;

                const eventi = ['mousedown', 'click', 'input', 'change', 'blur'];
                eventi.forEach(tipoEvento => {
                    const ev = new Event(tipoEvento, { bubbles: true, cancelable: true });
                    select.dispatchEvent(ev);
                });

                if (typeof window.jQuery !== 'undefined') {
                    window.jQuery(select).trigger('change');
                }

                return true;
            }

            return false;
        }

        selezionaPerPIva('<<CFCONDOMINIO>>');
";
			return sResult;
		}

        /// <summary>
        /// Gestis ce il caso in cui si apre un campo in cui inserire la partita IVA, richiesto nell'uso da commercialisti
        /// </summary>
        /// <param name="pCondominio"> CF del condominio del client che stai scaricando</param>
        /// <returns></returns>
        private async Task<bool> GestisciAccessoConCampoCfAsync(CSoggettoFiscale pCondominio)
		{
			// Fills the #cf field, submits step 2 and, when the site then asks for a VAT number,
			// selects it and submits step 3. It returns false after recording an error when a step
			// is missing or no VAT number matches.
			var pCFCondominio = pCondominio.cf_piva;
			var cfCondominioNorm = NormalizzaChiaveSoggetto(pCFCondominio);
			// The debug console is opened only when CIstanzaScraping.EsecuzioneDaVisualStudio is
			// set.
			if (CIstanzaScraping.EsecuzioneDaVisualStudio)
			{
				browserHost.GestoreBrowser.ApriDebugConsole();
			}
			if (! await browserHost.GestoreBrowser.WaitForVisibility("#cf", 10))
			{
				var esitoAccessoFattCom = esitoOperazione.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Nella form di selezione tipo utenza non trovato campo in cui inserire codice fiscale (" + pCFCondominio + ") per tipo accesso " + pCondominio.accedi_come,false);
                SegnalaAnomalia(esitoAccessoFattCom.descrizione);
                return false;
			}

			// trigger Angular corretto
			await this.ValorizzaInputAngular("#cf", cfCondominioNorm);

			// Step 2 is submitted after the field is set through ValorizzaInputAngular.
			await browserHost.GestoreBrowser.querySelectorAllClick("button[type='submit'][form='form-step-2']");

			// selezione del condominio obbligatoria -> scelta tra le partite iva, se il soggetto fiscale ha partita iva, si seleziona CF, altrimenti si seleziona la partita iva
			// idenfico il bottone di inizio o fine digitazione di cf (oppure partita iva)
			string ConfermaFineDigitazioneCfOppureOperaConPiva = "button[type='button'].btn-btn.btn-primary";
			string idSceltaPiva = "#pIva";
			// Neither appearing is recorded as a failed VAT selection.
			if (! await browserHost.GestoreBrowser.WaitForVisibilityAlternativeValues(ConfermaFineDigitazioneCfOppureOperaConPiva, idSceltaPiva, 60))
			{
				var esitoAccessoFattCom = esitoOperazione.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Non riuscita la selezione della piva: " + pCFCondominio + " per tipo accesso " + pCondominio.accedi_come,true);
                SegnalaAnomalia(esitoAccessoFattCom.descrizione);
                return false;
			}

			// Only the #pIva combo needs a choice; with the continue button the caller's final
			// confirm takes over.
			if (await browserHost.GestoreBrowser.querySelectorAll(idSceltaPiva))
			{
				// This norm also keeps at most 11 characters: "12345678901-ABC" becomes
				// "12345678901", and a 16-character fiscal code is cut to its first 11.
				string jsNormFunction = @"
            function norm(v) {
                v = String(v || '').trim();
                var idx = v.indexOf('-');
                if (idx > 0) v = v.substring(0, idx).trim();
                if (v.length > 11) v = v.substring(0, 11);
                return v;
            }
        ";
				JSHelper.SetTemplate(this.GetSelezionaPerPivaScript());
				string jsSelezionaPiva = JSHelper.ApplyReplacements(new Dictionary<string, string>{
					{ "CFCONDOMINIO", cfCondominioNorm },
					{ "FUNZIONE_NORM", jsNormFunction }
				});

				if (!(await this.EseguiJavascript<bool>(jsSelezionaPiva)).IsOk)
				{
					var esitoAccessoFattCom = esitoOperazione.AggiungiEsitoSoggetto(pCFCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Non riuscita la selezione della piva: " + pCFCondominio + " per tipo accesso " + pCondominio.accedi_come,true);
                    SegnalaAnomalia(esitoAccessoFattCom.descrizione);
                    return false;
				}
				// Step 3 is submitted only after a successful VAT selection.
				await browserHost.GestoreBrowser.querySelectorAllClick("button[type='submit'][form='form-step-3']");
			}

			return true;
		}

		/// <summary>
		/// Delegation-request job: log in, then for each request fill the intermediary delegation
		/// form, submit it, enter the PIN and submit again, recording a per-request error when a
		/// check fails. Only an unreachable form page stops the loop early; at the end it logs out.
		/// </summary>
		private async Task<CEsitoOperazione> NavigazioneRichiesteDelega()
		{
			Logga("inizio Navigazione Richieste Delega", LogGravitaEnum.dettagliato);
			await InizializzaWebBrowser("https://portale.agenziaentrate.gov.it/PortaleWeb/home");
			// Login failure ends the job before any request is sent.
			CEsitoOperazione es = await _gestoreLogin.EseguiLoginSeNecessario(loginData, true);
			if (es.esito != EsitoOperazioneEnum.ok)
			{
				esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin, es.descrizione, "");
				SegnalaAnomalia(esitoOperazione.descrizione);
				return esitoOperazione;
			}

			foreach (var nuovaRichiesta in _parametriLancio.listaRichiesteDelega)
			{
				string sInput = "";
				Logga("inizio elaborazione richiesta per " + nuovaRichiesta.CodiceFiscaleCondominio + " Amministratore: " + nuovaRichiesta.CodiceFiscaleAmministratore, LogGravitaEnum.per_utente);

				// Each request starts from a fresh load of the insert form.
				await browserHost.GestoreBrowser.NavigaEAttendiPagina("https://telematici.agenziaentrate.gov.it/Servizi/DelegaIntermediari/GestDelegheCass/Inserimento/IIns.jsp", 30);

				if (!await browserHost.GestoreBrowser.WaitForVisibility("input[name='tipoInt'][tabindex='2']", 30))
				{
					var esitoRichiestaDelega = esitoOperazione.AggiungiEsitoSoggetto(nuovaRichiesta.CodiceFiscaleCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Non è possibile accedere alla pagina 'Inserimento delega' del sito dell'Agenzia delle Entrate, riprovare in un altro momento. Se il problema persiste contattare l'assistenza.",true);
                    SegnalaAnomalia(esitoRichiestaDelega.descrizione);
                    return esitoOperazione;
				}

				// Chooses the intermediary type radio with tabindex 2 before the codes are filled.
				sInput = @"
						   document.querySelectorAll(""input[name='tipoInt'][tabindex='2']"")[0].click();
						";
				await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(sInput);

				sInput = @"
						   var cfCondominio = document.querySelectorAll(""input[name='codFisc11']"")[0];
						   var cfAmministratore = document.querySelectorAll(""input[name='codFiscRappr']"")[0];
						   cfCondominio.value = '{CFCondominio}';
						   cfAmministratore.value = '{CFAmministratore}';
						";
				// Codes are inserted into single-quoted script literals and assigned to the
				// inputs' value directly, so they must not contain quotes.
				await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(sInput.Replace("{CFCondominio}", nuovaRichiesta.CodiceFiscaleCondominio)
													  .Replace("{CFAmministratore}", nuovaRichiesta.CodiceFiscaleAmministratore));
				// Pause before submit so the page sees the assigned values.
				await Task.Delay(600);

				sInput = @"
						   document.querySelectorAll(""input[type='submit'].conferma"")[0].click();
						";
				await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(sInput);

				await Task.Delay(400);
				// #errore after submit means the codes were rejected; the request is recorded and
				// the loop moves on.
				if (await browserHost.GestoreBrowser.querySelectorAll("#errore"))
				{
					var esitoRichiestaDelega = esitoOperazione.AggiungiEsitoSoggetto(nuovaRichiesta.CodiceFiscaleCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Errore nei campi Codice Fiscale Condominio e/o Codice fiscale amministratore. Verificare che siano nel formato corretto.");
                    SegnalaAnomalia(esitoRichiestaDelega.descrizione);
                }
				else if (!await browserHost.GestoreBrowser.WaitForVisibility("#codicepin", 30))
				{
					var esitoRichiestaDelega = esitoOperazione.AggiungiEsitoSoggetto(nuovaRichiesta.CodiceFiscaleCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Dopo la conferma di Codice Fiscale condominio e amministratore non è stato possibile raggiungere la pagina di conferma");
                    SegnalaAnomalia(esitoRichiestaDelega.descrizione);
                }

				else
				{
					// The PIN from loginData is written into the codicepin field before the second
					// submit.
					await browserHost.GestoreBrowser.ImpostaTestoCampoForm("codicepin", loginData.CodicePin);

					sInput = @"
						   document.querySelectorAll(""input[type='submit'].conferma"")[0].click();
						";
					await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(sInput);

					// A .error element after the PIN submit is recorded as a PIN error; otherwise
					// the request is logged as sent.
					if (await browserHost.GestoreBrowser.querySelectorAll(".error"))
					{
						var esitoRichiestaDelega = esitoOperazione.AggiungiEsitoSoggetto(nuovaRichiesta.CodiceFiscaleCondominio, EsitoOperazioneEnum.errore, TipoErroreEnum.erroreMancaPin, "Errore nel codice PIN. Verificare.");
                        SegnalaAnomalia(esitoRichiestaDelega.descrizione);
                    }

					else
					{
						Logga("inviata richiesta per " + nuovaRichiesta.CodiceFiscaleCondominio + " Amministratore: " + nuovaRichiesta.CodiceFiscaleAmministratore, LogGravitaEnum.per_utente);
					}
				}
			}

			Logga("effettua logout...", LogGravitaEnum.dettagliato);
			// window.confirm is forced to true so the logout confirmation does not block; the
			// first .btn whose text contains "esci" is clicked.
			string strInput = @"                    
							window.confirm = function(){ return true; }; 

							var elems = document.querySelectorAll('.btn');
							for ( var i = 0; i < elems.length; i++ ) {
								if ( elems[i].textContent.toLowerCase().indexOf('esci') >= 0 ) {
									elems[i].click();
									break;
								}
							}";
			await browserHost.GestoreBrowser.getBrowser().ExecuteScriptAsync(strInput);
			Logga("effettua logout...fatto", LogGravitaEnum.dettagliato);

			// Cleared after the logout click, together with the work-completed signal.
			browserHost.GestoreBrowser.LastLoggedUserName = "";
			browserHost.GestoreBrowser.OnLavoroCompletato();

			return esitoOperazione;
		}

		/// <summary>
		/// Se esiste da passare come parametro l'oggetto FatturaStorage, viene verificato che la fattura risulti ancora presente all'interno dell'archivio e in tal caso viene restituito 'true'.
		/// </summary>
		/// <param name="riga"></param>
		/// <param name="cfCondominio"></param>
		/// <returns></returns>
		private async Task<bool> FatturaInStorageAsync(CRigaElencoFatture riga, string cfCondominio) {
			// Returns true only when a storage is configured, ScaricaAncheSeInStorage is false and
			// FatturaEsiste reports true. Lookup errors and exceptions return false, so the
			// invoice is downloaded anyway.
			try
			{
				if (_parametriLancio.FatturaStorage == null || _parametriLancio.ScaricaAncheSeInStorage)
				{
					return false;
				}

				// The storage is queried with the same CDatiFattura record that would be saved
				// after the download.
				CDatiFattura datiFattura = CreaCDatiFatturaDaRigaAdE(riga, cfCondominio);
				var esitoRicercaInStorage = await _parametriLancio.FatturaStorage.FatturaEsiste(datiFattura);
				if (esitoRicercaInStorage.IsErrore)
				{
					Logga($"Ricerca fattura in archivio '{riga.ChiaveFatturaPerLog}' ha restituito un errore: {esitoRicercaInStorage.descrizione}", LogGravitaEnum.dettagliato);
					return false;
				}
				if (esitoRicercaInStorage.datoAggiuntivo == true)
				{
					Logga($"Fattura '{riga.ChiaveFatturaPerLog}' non elaborata perché già in archivio.", LogGravitaEnum.dettagliato);
					return true;
				}

				return false;
			}
			catch (Exception exc)
			{
				// non bloccante, ma debbo comunque comunicarlo via log
				Logga($"Errore imprevisto in '{CUtility.GetFunzioneChiamante("FatturaInStorageAsync")}' - '{exc}'", LogGravitaEnum.dettagliato);
				return false;
			}
		}

		/// <summary>
		/// Returns true when a file for this row already exists on disk and
		/// ScaricaAncheSeFileEsiste is false; any exception is logged and gives false.
		/// </summary>
		private async Task<bool> FatturaGiaScaricataAsync(CRigaElencoFatture riga, string cfCondominio)
		{
			try
			{
				if (_parametriLancio.ScaricaAncheSeFileEsiste)
				{
					return false;
				}

				// getNomeFileFattura also creates the target folder, so this check can create
				// empty folders.
				string nomeFileFatturaPerVerifica = this.getNomeFileFattura(cfCondominio, riga);
				var percorso = Path.GetDirectoryName(nomeFileFatturaPerVerifica);
				var nomeFattura = Path.GetFileName(nomeFileFatturaPerVerifica) + "____";
				// Only files named "<base>____*.xml" count; for example, base "X_12_A_D" gives the
				// pattern "X_12_A_D____*.xml", so a saved file with another extension does not
				// stop a new download.
				var elencoFilesTrovati = Directory.GetFiles(percorso, nomeFattura+"*.xml");
				if (elencoFilesTrovati.Length > 0)
				{
					Logga($"Fattura '{riga.ChiaveFatturaPerLog}' non elaborata perché già scaricata su disco.", LogGravitaEnum.successo);
					return true;
				}
				return false;
			}
			catch (Exception exc)
			{
				// non bloccante, ma debbo comunque comunicarlo via log
				Logga($"Errore imprevisto in '{CUtility.GetFunzioneChiamante("FatturaGiaScaricataAsync")}' - '{exc}'", LogGravitaEnum.dettagliato);
				return false;
			}
		}
  
        /// <summary>
        /// Splits the admin supplier cell "id - name" on " - ". Anything other than exactly two
        /// parts returns the input unchanged with an empty name, so a name that itself contains " -
        /// " is not split.
        /// </summary>
        internal static (string, string) SeparaIdentificativoENomeFornitore(string input)
        {
            var separator = " - ";
            string[] parts = input.Split(new[] { separator }, StringSplitOptions.None);
            if (parts.Length != 2) return (input, "");

            string left = parts[0];
            string customer = parts[1];

            // A 22-character left part keeps its first 11 characters and a 32-character one its
            // first 16; other lengths are kept as they are.
            if (left.Length == 22) {
                left = left.Substring(0, 11);
            } else if (left.Length == 32) {
                left = left.Substring(0, 16);
            }

            return (left, customer);
        }
    }
}
