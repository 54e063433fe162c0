/*
 * Turns condominium data from one of several sources into the CSV files written by
 * EsportaFilesCSV: condominiums, property units, names, fiscal years, thousandth tables and chart
 * of accounts. ImportazioneDatiDaAltroGestionale stores the request, authorizes, sets up license
 * and login data and validates, then runs EseguiImportazione as a cancellable operation. That run
 * first clears the export folder. AvviaImportazioneSpecifica then picks one source-specific import
 * that fills the private lists, and the run adds bank coordinates, optionally checks units against
 * the tax agency cadastre through a browser, reorders units and writes the files. The steps share
 * _request, the private lists, _chiaviUI, the husband/wife work list and esitoOperazione, so the
 * entry method must run first on each call.
 */
using CodicePerDLL;
using CodicePerDLL.Classi.Dati.ImportDati;
using CodicePerDLL.Classi.Dati.ImportDati.TracciatiFiles;
using CodicePerDLL.Classi.Dati.ImportDati.TracciatiFiles.CsvPerObridex;
using SolteDex.Classi.Dati.ImportDatiDaGC;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SolteDex.Classi {
	public class CGestoreImportDatiObridex : CGestoreBase {

		/// <summary>
		/// Names of the files in the export folder. EliminaFiles deletes the six CSV names before
		/// an import and EsportaFilesCSV rewrites them. The JSON name is joined to the export
		/// folder path by CompletaUnitaImmobiliariTramiteCatastoAdE.
		/// </summary>
		private readonly string _nomeFileCondomini = "condomini.csv";
		private readonly string _nomeFileUnitaImmobiliari = "ui.csv";
		private readonly string _nomeFileNominativi = "nominativi.csv";
		private readonly string _nomeFileMillesimi = "tabelle_millesimali.csv";
		private readonly string _nomeFileEsercizi = "esercizi.csv";
		private readonly string _nomeFilePianoDeiConti = "piano_dei_conti.csv";
		private readonly string _nomeFileJsonVerificaCatasto = "verifica_catasto_result.json";

		/// <summary>
		/// Performs the cadastre verification in CompletaUnitaImmobiliariTramiteCatastoAdE; the
		/// constructor builds it on the same browser host as this instance.
		/// </summary>
		private CGestoreDatiCatastali gestoreDatiCatastali { get; set; }

		public CGestoreImportDatiObridex(IBrowserHost pBrowserHost) : base(pBrowserHost) {
			gestoreDatiCatastali = new CGestoreDatiCatastali(pBrowserHost);
		}

		/// <summary>
		/// Maps each unit id that GetIdUI makes from real cadastral coordinates to those
		/// coordinates, including the interno number given to them. GetIdUI searches it to reuse an
		/// id and interno for repeated coordinates, and GetProssimoInterno takes its highest
		/// interno plus one for new ones.
		/// </summary>
		private Dictionary<string, CCoordinateCatasto> _chiaviUI = new Dictionary<string, CCoordinateCatasto>();

		/// <summary>
		/// Working lists filled by the chosen import path and written out by EsportaFilesCSV, one
		/// CSV per list, with the thousandths going through TrasformaDatiMillesimiPerCsv. Some
		/// paths swap in the request's own lists instead of filling these, so after an import a
		/// list may be the very object held by _request.
		/// </summary>
		private List<CCondominioCSV> _listaCondomini = new List<CCondominioCSV>();
		private List<CUnitaImmobiliareCSV> _listaUnitaImmobiliari = new List<CUnitaImmobiliareCSV>();
		private List<CNominativoCSV> _listaNominativi = new List<CNominativoCSV>();
		private List<CCondomininioTabelleMillesimali> _listaCondominiTabelleMillesimi = new List<CCondomininioTabelleMillesimali>();
		private List<CEsercizioCSV> _listaEsercizi = new List<CEsercizioCSV>();
		private List<CPianoDeiContiCSV> _listaPianoDeiConti = new List<CPianoDeiContiCSV>();

		/// <summary>
		/// Set on entry to ImportazioneDatiDaAltroGestionale and read by most other methods, so
		/// none of them can run before it.
		/// </summary>
		private CReqImportDatiPerObridex _request;

		/// <summary>
		/// Entry point. Each failed gate returns at once: a failed authorization returns its own
		/// result, and a failed validation returns an error built by AssegnaEsitoErrore. After the
		/// gates the whole import runs inside StartOperazioneAnnullabile with EseguiImportazione,
		/// and the result it gives becomes esitoOperazione. An exception is appended as an error
		/// sub-result instead of propagating.
		/// </summary>
		public async Task<CEsitoOperazione> ImportazioneDatiDaAltroGestionale(CReqImportDatiPerObridex pRequest) {
			try {
				// Cleared on each call so that husband/wife handling runs again.
				// ApplicaGestioneMaritoMoglie and ElaboraMaritoMoglie both skip their work while
				// this flag is set.
				this._maritoEMoglieElaborati = false;
				esitoOperazione = new CEsitoOperazione(EsitoOperazioneEnum.ok);
				_request = pRequest;

				if(pRequest.MostraBrowser) {
					browserHost.MostraFinestraBrowser(false,false);
				}

				// PercorsoFileComuni is static, so the path is shared by every instance and stays
				// in effect after this call. An empty request value keeps whatever path was set
				// before. GetListaCondominiInCLPC and GetFoglioCatastoPerVerifica look
				// municipalities up through the same class.
				if(!string.IsNullOrEmpty(pRequest.PercorsoFileComuni)) {
					CComuneObridex.PercorsoFileComuni = pRequest.PercorsoFileComuni;
				}

				// Authorization comes first. On failure the authorization result itself is
				// returned rather than esitoOperazione.
				CEsitoOperazione esitoAutorizzazione = browserHost.GestoreBrowser.Autorizzazione();
				esitoOperazione.AggiungiSottoEsito(esitoAutorizzazione);
				if(!esitoOperazione.IsOk) {
					return esitoAutorizzazione;
				}
				// License, browser display, cancellation and progress settings go to the base
				// class. The cadastre step later reads cancellationToken, progress and the license
				// members from there.
				InizializzaDatiGenerali(pRequest.Profilo.codice_licenza, _request.Profilo.password_licenza, false, pRequest.MostraBrowser, pRequest.CancellationToken, pRequest.Progress);
				browserHost.GestoreBrowser.InizioLavoro();

				// Login credentials and the authentication mode come from the profile.
				// CompletaUnitaImmobiliariTramiteCatastoAdE reads loginData and skips the check
				// when its user name is empty.
				InizializzaDatiLogin(pRequest.Profilo.utente, pRequest.Profilo.password, pRequest.Profilo.pin, pRequest.Profilo.codiceSegreto);
				browserHost.GestoreBrowser.AutenticazioneConSPID = pRequest.Profilo.usa_SPID;

				// The request's condominium list object becomes the working list, so codes, bank
				// slots and years set later land on the request's own objects. For a CLPC file
				// this list may be empty; EseguiImportDaCLPC then fills a new list from the file.
				_listaCondomini = _request.Condomini;

				// Validation reads _request, so it runs after _request is stored. Any error
				// sub-result stops the call before the cancellable import starts.
				CEsitoOperazione esitoValidazione = Validazione();
				esitoOperazione.AggiungiSottoEsito(esitoValidazione);
				if(!esitoOperazione.IsOk) {
					return AssegnaEsitoErrore(TipoErroreEnum.erroreparametriLogin, string.Format("Errore nei parametri di lancio {0}", esitoValidazione), "");
				}
				// StartOperazioneAnnullabile comes from the base class and receives
				// EseguiImportazione as a delegate; the result it returns replaces
				// esitoOperazione.
				esitoOperazione= await StartOperazioneAnnullabile(EseguiImportazione);

			} catch(Exception e) {
				esitoOperazione.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, string.Format("Errore imprevisto in '{0}' - '{1}'", CUtility.GetFunzioneChiamante("ImportazioneDatiDaAltroGestionale"), e)));
			}
			return esitoOperazione;
		}

		/// <summary>
		/// Runs the steps in a fixed order: browser start, folder clean-up, source import, bank
		/// coordinates, optional cadastre check, unit ordering and CSV export. A clean-up failure,
		/// an error from the source import or an export failure returns early with esitoOperazione.
		/// The results of the bank and ordering steps are not checked.
		/// </summary>
		private async Task<CEsitoOperazione> EseguiImportazione() {
			try {
				// The browser is opened on the tax agency portal home page first. The cadastre
				// step later uses a manager built on the same browser host.
				await InizializzaWebBrowser("https://portale.agenziaentrate.gov.it/PortaleWeb/home");
				// Old CSVs are deleted before anything is written. File.Delete throws on a file
				// held open elsewhere, and the error message asks the user to check for that.
				CEsitoOperazione esitoPulisciCartella = await EliminaFiles();
				if(!esitoPulisciCartella.IsOk) {
					esitoOperazione.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Errore nell'eliminazione dei file di lavoro in\n\n" + GetCartellaExportCSV() + "\n\nverificare che non ci siano file in uso.\n\nDettaglio errore: " + esitoPulisciCartella.descrizione));
					return esitoOperazione;
				}

				CEsitoOperazione risultatoImportDati = new CEsitoOperazione(EsitoOperazioneEnum.ok, "EseguiImportazione");
				risultatoImportDati = AvviaImportazioneSpecifica();
				esitoOperazione.AggiungiSottoEsito(risultatoImportDati);
				// Only the errore state of esitoOperazione stops the run here; any other state
				// lets it continue.
				if(esitoOperazione.esito == EsitoOperazioneEnum.errore) {
					return esitoOperazione;
				}

				// Bank coordinates are applied after the source import because the CLPC path with
				// no condominiums in the request creates the condominium list only during that
				// import.
				CompletaCoordinateBancarieCondominio();

				// The cadastre check is optional. Its result is appended with a second argument of
				// false, and nothing after this point tests it, so the export still runs.
				if(_request.EffettuaVerificheCatastoAdE) {
					CEsitoOperazione esitoVerifica =  await CompletaUnitaImmobiliariTramiteCatastoAdE();
					esitoOperazione.AggiungiSottoEsito(esitoVerifica, false);
				}

				// Ordering runs after every step that adds unit rows, so rows from the import and
				// from husband/wife handling are all placed before export.
				OrdinaFiles();

				// On an export failure a new error sub-result names the folder and carries the
				// full text from GetTestoCompleto.
				CEsitoOperazione esitoEsportazione = await EsportaFilesCSV();
				if(!esitoEsportazione.IsOk) {
					esitoOperazione.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Errore nella generazione dei file csv in\n\n" + GetCartellaExportCSV() + "\n\nDettaglio errore: " + esitoEsportazione.GetTestoCompleto()));
					return esitoOperazione;
				}
				CCondominioCSV condominio = _listaCondomini[0];
				// The produced "file" is the export folder path. GetCartellaExportCSV rebuilds it
				// from today's date and the first condominium's tax code, and creates it if it is
				// absent.
				esitoOperazione.fileProdotto = GetCartellaExportCSV(); ;
				esitoOperazione.AggiungiEsitoSoggetto("Migrazione dati", esitoOperazione.esito, TipoErroreEnum.nonDefinito, "File csv per migrazione dati generati con successo", false, esitoOperazione.fileProdotto, OperazioneSuFileEnum.Apri);
			} catch(Exception e) {
				esitoOperazione.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, string.Format("Errore imprevisto in '{0}' - '{1}'", CUtility.GetFunzioneChiamante("EseguiImportazione"), e)));
			}
			return esitoOperazione;
		}

		/// <summary>
		/// Gestisce importazione dati in base al tipo di file
		/// </summary>
		private CEsitoOperazione AvviaImportazioneSpecifica() {
			// Picks one import by testing in order. The file type wins over the anagraphics type.
			// The three anagraphics types tested before GesCond also need PresenzaAnagrafiche,
			// while GesCond does not. A request that matches none gets an error sub-result after a
			// debugger break.
			CEsitoOperazione retVal = new CEsitoOperazione(EsitoOperazioneEnum.ok, "Avvio importazione da files");
			try {
				if(_request.TipoFile == TipoFileCLPC_MRDOC.FileCLPLC) {
					retVal = EseguiImportDaCLPC();
				} else if(_request.TipoFile == TipoFileCLPC_MRDOC.FileMrDoc) {
					retVal = EseguiImportDaMrDoc();
				} else if(_request.PresenzaAnagrafiche && _request.TipoFileAna == SoftwareImportAnagraficheEnum.Danea_1) {
					retVal = EseguiImportAnagraficaDanea1();
				} else if(_request.PresenzaAnagrafiche && _request.TipoFileAna == SoftwareImportAnagraficheEnum.Millesimo) {
					retVal = EseguiImportAnagraficaMillesimo();
				} else if(_request.PresenzaAnagrafiche && _request.TipoFileAna == SoftwareImportAnagraficheEnum.BrainWare) {
					retVal = EseguiImportAnagraficaBrainware();
				} else if(_request.TipoFileAna == SoftwareImportAnagraficheEnum.GesCond) {
					retVal= EseguiImportGesCond();
				} else {
					System.Diagnostics.Debugger.Break();
					retVal.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Impossibile determinare quale tipo di importazione avviare."));
				}
			} catch(Exception e) {
				retVal.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, string.Format("Errore imprevisto in '{0}' - '{1}'", CUtility.GetFunzioneChiamante("AvviaImportazioneSpecifica"), e)));
			}
			return retVal;
		}

		/// <summary>
		/// Reorders units to follow the order of the request's anagraphics rows, matching on
		/// sezione, foglio, particella, est_particella and subalterno. When there are no such rows
		/// it returns without changing anything.
		/// </summary>
		public CEsitoOperazione OrdinaFiles() {
			CEsitoOperazione retVal = new CEsitoOperazione(EsitoOperazioneEnum.ok, "Ordinamento delle righe dei file .csv");
			try {
				if(_request.AnagraficheUlteriori == null || _request.AnagraficheUlteriori.Count == 0) {
					return retVal;
				}

				// The key is the five parts trimmed, upper-cased and joined with '|', with a null
				// part counting as empty; the dictionary also ignores case. The first row with a
				// given key keeps its index, so later duplicates do not move it.
				var chiaveToIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
				for(int i = 0; i < _request.AnagraficheUlteriori.Count; i++) {
					var r = _request.AnagraficheUlteriori[i];
					string key =
						((r.sezione)?.Trim().ToUpperInvariant() ?? "") + "|" +
						((r.foglio)?.Trim().ToUpperInvariant() ?? "") + "|" +
						((r.particella)?.Trim().ToUpperInvariant() ?? "") + "|" +
						((r.est_particella)?.Trim().ToUpperInvariant() ?? "") + "|" +
						((r.Subalterno)?.Trim().ToUpperInvariant() ?? "");
					if(!chiaveToIndex.ContainsKey(key))
						chiaveToIndex[key] = i;
				}

				// Each unit takes the index of its matching row, or int.MaxValue when none
				// matches, and ties keep their original order. A null part concatenated with "|"
				// gives the same text as an empty one, so keys agree with the dictionary's.
				// Example: rows keyed K1 at 0 and K2 at 1 turn units [K2, X, K1] into [K1, K2, X].
				var _listaUnitaImmobiliari1 = _listaUnitaImmobiliari
						.Select((ui, origIdx) => {
							string key =
								(ui.sezione)?.Trim().ToUpperInvariant() + "|" +
								(ui.foglio)?.Trim().ToUpperInvariant() + "|" +
								(ui.particella)?.Trim().ToUpperInvariant() + "|" +
								(ui.est_particella)?.Trim().ToUpperInvariant() + "|" +
								(ui.sub)?.Trim().ToUpperInvariant();

							int pos = (chiaveToIndex.TryGetValue(key, out var p)) ? p : int.MaxValue;
							return new { ui, pos, origIdx };
						})
						.OrderBy(x => x.pos)
						.ThenBy(x => x.origIdx)
						.Select(x => x.ui)
						.ToList();

				// The sorted copy replaces the field. When the field held the request's unit list
				// (GesCond path), the request's list keeps its old order.
				_listaUnitaImmobiliari = _listaUnitaImmobiliari1 ;


			} catch(Exception e) {
				System.Diagnostics.Debugger.Break();
				retVal.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, string.Format("Errore imprevisto in '{0}' - '{1}'", CUtility.GetFunzioneChiamante("OrdinaFiles"), e)));
			}
			return retVal;
		}
		/// <summary>
		/// Copies the request's bank coordinates onto the first condominium and spreads up to five
		/// of them into the numbered iban/sia/cuc/Swift fields. If either the condominium list or
		/// the coordinate list is empty, it returns after a debugger break and the numbered fields
		/// keep their values.
		/// </summary>
		private CEsitoOperazione CompletaCoordinateBancarieCondominio() {
			CEsitoOperazione retVal = new CEsitoOperazione(EsitoOperazioneEnum.ok, "Completamento coordinate bancarie con IBAN"); ;
			try {
				if(_listaCondomini == null || _listaCondomini.Count == 0) {
					Debugger.Break();
					return retVal;
				}
				if(_request.CoordinateBancarieCondondominio == null || _request.CoordinateBancarieCondondominio.Count == 0) {
					Debugger.Break();
					return retVal;
				}
				CCondominioCSV condominio = _listaCondomini[0];
				// The condominium's list is rebuilt from the request each time, so entries it held
				// before are replaced rather than merged.
				condominio.CoordinateBancarie = new List<CCoordinateBancarieCSV>();
				foreach(var cb in _request.CoordinateBancarieCondondominio) {
					condominio.CoordinateBancarie.Add(cb);
				}
				var lc = condominio.CoordinateBancarie.ToList();
				// Sorted by Predefinito descending, with ties kept in input order. With flags
				// A=false, B=true, C=false the order becomes B, A, C, so B fills iban1, A iban2
				// and C iban3.
				condominio.CoordinateBancarie = condominio.CoordinateBancarie
										  .Select((c, idx) => new { c, idx })
										  .OrderByDescending(x => x.c.Predefinito)
										  .ThenBy(x => x.idx)
										  .Select(x => x.c)
										  .ToList();


				// There are only five column groups. Entries from the sixth on stay in
				// CoordinateBancarie but fill no numbered field, and with fewer entries the higher
				// slots keep their previous values.
				const int maxColonneBancarie = 5;
				for(int i=0; i<maxColonneBancarie; i++) {
					if(i < condominio.CoordinateBancarie.Count) {
						CCoordinateBancarieCSV cb1 = condominio.CoordinateBancarie[i];
						switch(i) {
							case 0:
								condominio.iban1 = cb1.Iban;
								condominio.sia1 = cb1.Sia;
								condominio.cuc1 = cb1.Cuc;
								condominio.Swift1 = cb1.Swift;
								break;
							case 1:
								condominio.iban2 = cb1.Iban;
								condominio.sia2 = cb1.Sia;
								condominio.cuc2 = cb1.Cuc;
								condominio.Swift2 = cb1.Swift;
								break;
							case 2:
								condominio.iban3 = cb1.Iban;
								condominio.sia3 = cb1.Sia;
								condominio.cuc3 = cb1.Cuc;
								condominio.Swift3 = cb1.Swift;
								break;
							case 3:
								condominio.iban4 = cb1.Iban;
								condominio.sia4 = cb1.Sia;
								condominio.cuc4 = cb1.Cuc;
								condominio.Swift4 = cb1.Swift;
								break;
							case 4:
								condominio.iban5 = cb1.Iban;
								condominio.sia5 = cb1.Sia;
								condominio.cuc5 = cb1.Cuc;
								condominio.Swift5 = cb1.Swift;
								break;
						}
					}
				}


			} catch(Exception e) {
				Debugger.Break();
				retVal.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, string.Format("Errore imprevisto in '{0}' - '{1}'", CUtility.GetFunzioneChiamante("CompletaCoordinateBancarieCondominio"), e)));
			}
			return retVal;
		}
		/// <summary>
		/// Collects every failed rule instead of stopping at the first. A request fails with
		/// neither a CLPC/MrDoc file nor anagraphics. It also fails with anagraphics alone of a
		/// type other than the four that AvviaImportazioneSpecifica dispatches on, or with a
		/// CLPC/MrDoc file flagged present but TipoFile nonDefinito.
		/// </summary>
		protected override CEsitoOperazione Validazione() {
			CEsitoOperazione retVal = new CEsitoOperazione(EsitoOperazioneEnum.ok, "Validazione dati");
			if(!_request.OkFile_MrDoc_Clpc && !_request.PresenzaAnagrafiche) {
				retVal.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Non specificati file 'Lavori straordinari', 'Mr. Doc.', 'Anagrafiche' , impossibile procedere"));
			}
			if(!_request.OkFile_MrDoc_Clpc && _request.PresenzaAnagrafiche && _request.TipoFileAna != SoftwareImportAnagraficheEnum.Danea_1 && _request.TipoFileAna != SoftwareImportAnagraficheEnum.Millesimo && _request.TipoFileAna != SoftwareImportAnagraficheEnum.BrainWare && _request.TipoFileAna != SoftwareImportAnagraficheEnum.GesCond) {
				retVal.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "In mancanza di un file 'Lavori straordinari' o 'Mr. Doc.' il file  'Anagrafiche' fornito deve contenere dati delle unità immobiliari. Il file anagrafiche fornito non è del tipo corretto."));
			}
			if(_request.OkFile_MrDoc_Clpc && _request.TipoFile == TipoFileCLPC_MRDOC.nonDefinito) {
				Debugger.Break();
				retVal.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Il tipo di file non è stato specificato"));
			}
			return retVal;
		}

		/// <summary>
		/// Exactly "APP" or "ATT" (case-sensitive) gives "A". Any other code, including null or
		/// empty, gives "B".
		/// </summary>
		private string TraduciAbitativaNonAbitativa(string pTipoUiObridex) {
			var ab = new List<string>() { "APP", "ATT" };
			if(!ab.Contains(pTipoUiObridex)) {
				return "B";
			}
			return "A";
		}

		/// <summary>
		/// Builds units, names, roles and percentages from the request's anagraphics rows, one unit
		/// row per input row, then creates the fiscal year and links the thousandth tables. Without
		/// a condominium, or with a different TipoFileAna, it returns an error sub-result and
		/// leaves the lists untouched.
		/// </summary>
		private CEsitoOperazione EseguiImportAnagraficaDanea1() {

			// Maps the source's unit description by lower-cased substring, tested in order. "box e
			// garage" gives "BO" because box is tested before garage, and unmatched text falls
			// back to "APP".
			string DaneaTipoUIToObridex(string pTipoDanea) {
				if(pTipoDanea.ToLower().Contains("appartamento") || pTipoDanea.ToLower().Contains("abitazione")) {
					return "APP";
				} else if(pTipoDanea.ToLower().Contains("box")) {
					return "BO";
				} else if(pTipoDanea.ToLower().Contains("garage")) {
					return "GAR";
				} else if(pTipoDanea.ToLower().Contains("negozio")) {
					return "NEG";
				} else {
					return "APP";
				}
			}

			CEsitoOperazione esitoImportDatiAnagrafica = new CEsitoOperazione(EsitoOperazioneEnum.ok, "Import da 'Anagrafiche'");
			try {
				if(_listaCondomini.Count == 0) {
					esitoImportDatiAnagrafica.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Impossibile elaborare in quanto non specificato il condominio di riferimento."));
					return esitoImportDatiAnagrafica;
				}
				if(_request.TipoFileAna != SoftwareImportAnagraficheEnum.Danea_1) {
					esitoImportDatiAnagrafica.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Impossibile elaborare in quanto il tracciato anagrafiche fornito non è compatibile con questa operazione."));
					return esitoImportDatiAnagrafica;
				}

				CCondominioCSV condominio = _listaCondomini[0];
				condominio.nome_cassa1 = "Contanti";
				condominio.nome_fondo1 = "Fondo Accantonamento";
				foreach(CNominativoCSV ana in _request.AnagraficheUlteriori) {
					// The unit Id hashes the condominium code, building, stair and progressive.
					// Every row for the same unit (one per holder) therefore gets the same Id, and
					// AssegnaPercentualiPerUI_Ruolo groups on it.
					string codice = condominio.codice + ana.Edificio + ana.Scala + ana.Progressivo;
					codice = CUtility.GeneraHashID(codice, 18);
					CUnitaImmobiliareCSV UI = new CUnitaImmobiliareCSV { Id = codice, id_condominio = condominio.codice, cod_edificio = ana.Edificio, nome_edificio = ana.Edificio, cod_scala = ana.Scala, nome_scala = ana.Scala, piano = ana.Piano, interno = ana.Interno, Progressivo = ana.Progressivo, tipo_cat = "F", tipo_ui = DaneaTipoUIToObridex(ana.TipoUi), ruolo = ana.Ruolo, nome = ana.Nome, cognome = ana.Cognome, ragione_sociale = ana.RagioneSociale, codice_fiscale = ana.CodiceFiscale, partita_iva = ana.PartitaIva, sub = ana.Subalterno };
					// The fallback interno is filled after the Id is hashed, so it plays no part
					// in the Id or in thousandth matching, which uses Progressivo.
					if(String.IsNullOrEmpty(UI.interno)) {
						//in mancanza di interno ne creo uno
						UI.interno = "P-" + ana.Progressivo;
					}
					UI.tipo_abit = TraduciAbitativaNonAbitativa(UI.tipo_ui);
					// Names are deduplicated on ChiaveUnivoca. The first row with a key is itself
					// stored in _listaNominativi as the request's object and gets its Id there.
					// Later rows with that key point their unit at the stored Id.
					var esistenteNominativo = _listaNominativi.FirstOrDefault(n => n.ChiaveUnivoca == ana.ChiaveUnivoca);
					if(esistenteNominativo == null) {
						esistenteNominativo = ana;
						var id_nominativo = AssegnaCodiceNominativo(ana);
						_listaNominativi.Add(esistenteNominativo);
						UI.id_nominativo = id_nominativo;
					} else {
						UI.id_nominativo = esistenteNominativo.Id;
					}
					this._listaUnitaImmobiliari.Add(UI);
				}
				// Missing building and stair codes get defaults once all rows are built; the
				// thousandth matching further down compares these codes.
				ImpostaValoriDefault();

				ApplicaGestioneMaritoMoglie(condominio);

				// Each call splits 100 among the rows of one source role within each unit Id and
				// renames that role. None of the new codes equals a later source code ignoring
				// case, so renamed rows are not picked up again. "As" rows are set to 0 instead of
				// receiving a share.
				AssegnaPercentualiPerUI_Ruolo("Pr", "PR", null);
				AssegnaPercentualiPerUI_Ruolo("In", "IN", null);
				AssegnaPercentualiPerUI_Ruolo("Us", "USU", null);
				AssegnaPercentualiPerUI_Ruolo("Co", "IN", null);
				AssegnaPercentualiPerUI_Ruolo("As", "PR", 0);

				// The fiscal year must exist before the thousandth tables, which take the first
				// one's id and return unchanged when there is none.
				CEsitoOperazione esitoEsercizio = CreaEsercizio(condominio);
				if(esitoEsercizio.esito != EsitoOperazioneEnum.ok) {
					AggiungiSottoEsitoErrore("Creazione esercizio", TipoErroreEnum.erroreImprevisto, "Errore nella creazione dell'esercizio " + esitoEsercizio.descrizione);
				}

				ImportazioneTabelleMillesimaliDanea(condominio);
			} catch(Exception e) {
				esitoImportDatiAnagrafica.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, string.Format("Errore imprevisto in '{0}': '{1}'", CUtility.GetFunzioneChiamante("EseguiImportAnagraficaDanea1"), e)));
			}
			return esitoImportDatiAnagrafica;
		}

		/// <summary>
		/// Links the request's thousandth tables to the first fiscal year, the condominium and the
		/// units, then prunes whatever did not link. Without a fiscal year nothing changes, and
		/// _listaCondominiTabelleMillesimi stays as it was.
		/// </summary>
		private void ImportazioneTabelleMillesimaliDanea(CCondominioCSV pCondominio) {
			CEsercizioCSV esercizio = this._listaEsercizi.FirstOrDefault();
			if(esercizio == null) {
				return;
			}
			foreach(CCondomininioTabelleMillesimali condTab in _request.TabelleMillesimali) {
				condTab.id_bilancio = esercizio.id;
				condTab.CodCond = pCondominio.codice;
				foreach(CTabellaMillesimale tab in condTab.TabelleMillesimali) {
					// The table id hashes the condominium code, fiscal year id, table code and
					// name, so equal inputs give equal ids. ImportazionePianoDeiContiMillesimo
					// later copies this id into chart rows.
					tab.id = CUtility.GeneraHashNumerico(condTab.CodCond + condTab.id_bilancio + tab.CodTab + tab.NomeTab, 13).ToString();
					foreach(CMillesimiDettaglio item in tab.Dettagli) {
						var CodEdificio = condTab.CodEdificio;
						var CodScala = item.CodScala;
						var Progressivo = item.Interno;
						// Here a detail's Interno carries the unit's progressive and is matched
						// against Progressivo, together with the group's building and the stair.
						// If that fails, the ragione sociale takes the progressive's place. A unit
						// still unmatched raises a warning and the detail gets no id_ui.
						var ui = _listaUnitaImmobiliari.Where(u => u.cod_edificio.Equals(CodEdificio, StringComparison.OrdinalIgnoreCase) &&
															  u.cod_scala.Equals(CodScala, StringComparison.OrdinalIgnoreCase) &&
															  u.Progressivo.Equals(Progressivo, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
						if(ui == null) {
							CIstanzaScraping.LogIfDebugging("Come mai non trovo ui?");
							ui = _listaUnitaImmobiliari.Where(u => u.cod_edificio.Equals(CodEdificio, StringComparison.OrdinalIgnoreCase) &&
													  u.cod_scala.Equals(CodScala, StringComparison.OrdinalIgnoreCase) &&
													  u.ragione_sociale.Equals(item.RagioneSociale, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
						}
						if(ui == null) {
							CIstanzaScraping.LogIfDebugging("Come mai non trovo ui?");
							this.esitoOperazione.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.avviso, "Elaborazione tabelle millesimali, non trovata unità immobiliare corrispondente a Edificio: " + CodEdificio + " Scala: " + CodScala + " Progressivo " + Progressivo));
						} else {
							item.id_ui = ui.Id;
						}
					}
				}
			}
			// Pruning runs after all matching because the building, stair and interno values
			// cleared here are the match keys. Details without id_ui are dropped, then tables left
			// empty, then groups left empty. With building codes blanked,
			// TrasformaDatiMillesimiPerCsv merges tables that share a code and name.
			foreach(CCondomininioTabelleMillesimali cond in _request.TabelleMillesimali) {
				cond.CodEdificio = "";
				foreach(CTabellaMillesimale tab in cond.TabelleMillesimali) {
					tab.Dettagli.RemoveAll(dett => string.IsNullOrEmpty(dett.id_ui));
					tab.Dettagli.ForEach(d => { d.Interno = ""; d.CodScala = ""; });
				}
			}
			//rimuovo eventuali  tabelle millesimali residue() senza dettagli
			foreach(var cond in _request.TabelleMillesimali) {
				cond.TabelleMillesimali.RemoveAll(tab => tab.Dettagli == null || tab.Dettagli.Count == 0);
			}
			_request.TabelleMillesimali.RemoveAll(tb => tb.TabelleMillesimali == null || tb.TabelleMillesimali.Count == 0);
			// The request's pruned list object becomes the working list, so both refer to the same
			// tables.
			_listaCondominiTabelleMillesimi = _request.TabelleMillesimali;
		}

		/// <summary>
		/// Links the request's chart rows to the first table group's fiscal year and to the
		/// condominium. The chapter and subchapter ids become hashes of the condominium code,
		/// fiscal year id and original value, so equal originals stay equal. It reads table ids, so
		/// the tables must be processed first; with no tables nothing is added.
		/// </summary>
		private void ImportazionePianoDeiContiMillesimo(CCondominioCSV pCondominio) {
			if(_listaCondominiTabelleMillesimi == null || _listaCondominiTabelleMillesimi.Count == 0) {
				return;
			}
			foreach(CPianoDeiContiCSV pdc in _request.PianoDeiConti) {
				var condTab = _listaCondominiTabelleMillesimi.FirstOrDefault();
				pdc.id_bilancio = condTab.id_bilancio;
				pdc.CodCond = pCondominio.codice;
				pdc.id_capitolo = CUtility.GeneraHashNumerico(pdc.CodCond + pdc.id_bilancio + pdc.id_capitolo, 13).ToString();
				pdc.id_sottocapitolo = CUtility.GeneraHashNumerico(pdc.CodCond + pdc.id_bilancio + pdc.id_sottocapitolo, 13).ToString();
				// id_tabella arrives as a table name and is looked up by name, ignoring case,
				// across every group, then replaced by that table's id. Rows naming no surviving
				// table are left out of _listaPianoDeiConti.
				var tab= _listaCondominiTabelleMillesimi.SelectMany(t => t.TabelleMillesimali).Where(x => x.NomeTab.Equals(pdc.id_tabella, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
				if(tab == null) {
					CIstanzaScraping.LogIfDebugging("Anomalia??");
				} else {
					pdc.id_tabella = tab.id;
					pdc.CodiceTabella = tab.CodTab;
					_listaPianoDeiConti.Add(pdc);
				}
			}
		}

		/// <summary>
		/// Same linking and pruning as ImportazioneTabelleMillesimaliDanea, but a detail matches
		/// the first unit whose interno equals its Interno ignoring case. An unmatched detail
		/// raises no warning and is dropped during pruning.
		/// </summary>
		private void ImportazioneTabelleMillesimaliMillesimo(CCondominioCSV pCondominio) {
			CEsercizioCSV esercizio = this._listaEsercizi.FirstOrDefault();
			if(esercizio == null) {
				return;
			}
			foreach(CCondomininioTabelleMillesimali condTab in _request.TabelleMillesimali) {
				condTab.id_bilancio = esercizio.id;
				condTab.CodCond = pCondominio.codice;
				foreach(CTabellaMillesimale tab in condTab.TabelleMillesimali) {
					tab.id = CUtility.GeneraHashNumerico(condTab.CodCond + condTab.id_bilancio + tab.CodTab + tab.NomeTab, 13).ToString();
					foreach(var item in tab.Dettagli) {
						var ui = _listaUnitaImmobiliari.Where(u => u.interno.Equals(item.Interno, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
						if(ui == null) {
							CIstanzaScraping.LogIfDebugging("Come mai non trovo ui?");
						} else {
							item.id_ui = ui.Id;
						}
					}
				}
			}
			foreach(CCondomininioTabelleMillesimali cond in _request.TabelleMillesimali) {
				cond.CodEdificio = "";
				foreach(CTabellaMillesimale tab in cond.TabelleMillesimali) {
					tab.Dettagli.RemoveAll(dett => string.IsNullOrEmpty(dett.id_ui));
					tab.Dettagli.ForEach(d => { d.Interno = ""; d.CodScala = ""; });
				}
			}
			//rimuovo eventuali  tabelle millesimali residue() senza dettagli
			foreach(var cond in _request.TabelleMillesimali) {
				cond.TabelleMillesimali.RemoveAll(tab => tab.Dettagli == null || tab.Dettagli.Count == 0);
			}
			_request.TabelleMillesimali.RemoveAll(tb => tb.TabelleMillesimali == null || tb.TabelleMillesimali.Count == 0);
			_listaCondominiTabelleMillesimi = _request.TabelleMillesimali;
		}

		/// <summary>
		/// Same flow as EseguiImportAnagraficaDanea1, with a different unit Id and a fixed unit
		/// type. Every unit is "APP", so tipo_abit is "A", and roles are matched by their full
		/// words.
		/// </summary>
		private CEsitoOperazione EseguiImportAnagraficaBrainware() {
			CEsitoOperazione esitoImportDatiAnagrafica = new CEsitoOperazione(EsitoOperazioneEnum.ok, "Import da 'Anagrafiche'");
			try {
				if(_listaCondomini.Count == 0) {
					esitoImportDatiAnagrafica.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Impossibile elaborare in quanto non specificato il condominio di riferimento."));
					return esitoImportDatiAnagrafica;
				}
				if(_request.TipoFileAna != SoftwareImportAnagraficheEnum.BrainWare) {
					esitoImportDatiAnagrafica.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Impossibile elaborare in quanto il tracciato anagrafiche fornito non è compatibile con questa operazione."));
					return esitoImportDatiAnagrafica;
				}

				CCondominioCSV condominio = _listaCondomini[0];
				condominio.nome_cassa1 = "Contanti";
				condominio.nome_fondo1 = "Fondo Accantonamento";
				foreach(CNominativoCSV ana in _request.AnagraficheUlteriori) {
					// The Id hashes the condominium code, building, foglio, particella,
					// subalterno, piano, interno and codice_unita, all as they appear in the row,
					// so rows that repeat the same values share an Id.
					string codice = condominio.codice + ana.Edificio + ana.foglio + ana.particella + ana.Subalterno + ana.Piano + ana.Interno + ana.codice_unita;
					codice = CUtility.GeneraHashID(codice, 18);
					CUnitaImmobiliareCSV UI = new CUnitaImmobiliareCSV { Id = codice, id_condominio = condominio.codice, cod_edificio = ana.Edificio, nome_edificio = ana.Edificio, cod_scala = ana.Scala, nome_scala = ana.Scala, piano = ana.Piano, interno = ana.Interno, Progressivo = ana.Progressivo, codice_unita = ana.codice_unita, tipo_cat = "F", tipo_ui = "APP", ruolo = ana.Ruolo, nome = ana.Nome, cognome = ana.Cognome, ragione_sociale = ana.RagioneSociale, codice_fiscale = ana.CodiceFiscale, partita_iva = ana.PartitaIva, sub = ana.Subalterno, foglio = ana.foglio, particella = ana.particella };
					// The fallback uses the subalterno, so sub 7 gives interno "P-7". It is set
					// after the Id is hashed, so the Id reflects the empty interno.
					if(String.IsNullOrEmpty(UI.interno)) {
						//in mancanza di interno ne creo uno
						UI.interno = "P-" + ana.Subalterno;
					}
					UI.tipo_abit = TraduciAbitativaNonAbitativa(UI.tipo_ui);
					var esistenteNominativo = _listaNominativi.FirstOrDefault(n => n.ChiaveUnivoca == ana.ChiaveUnivoca);
					if(esistenteNominativo == null) {
						esistenteNominativo = ana;
						var id_nominativo = AssegnaCodiceNominativo(ana);
						_listaNominativi.Add(esistenteNominativo);
						UI.id_nominativo = id_nominativo;
					} else {
						UI.id_nominativo = esistenteNominativo.Id;
					}
					this._listaUnitaImmobiliari.Add(UI);
				}
				ImpostaValoriDefault();

				ApplicaGestioneMaritoMoglie(condominio);
				AssegnaPercentualiPerUI_Ruolo("Proprietario", "PR", null);
				AssegnaPercentualiPerUI_Ruolo("Inquilino", "IN", null);
				AssegnaPercentualiPerUI_Ruolo("Usufruttuario", "USU", null);

				CEsitoOperazione esitoEsercizio = CreaEsercizio(condominio);
				if(esitoEsercizio.esito != EsitoOperazioneEnum.ok) {
					AggiungiSottoEsitoErrore("Creazione esercizio", TipoErroreEnum.erroreImprevisto, "Errore nella creazione dell'esercizio " + esitoEsercizio.descrizione);
				}

				ImportazioneTabelleMillesimaliBrainware(condominio);
			} catch(Exception e) {
				esitoImportDatiAnagrafica.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, string.Format("Errore imprevisto in '{0}': '{1}'", CUtility.GetFunzioneChiamante("EseguiImportAnagraficaBrainware"), e)));
			}
			return esitoImportDatiAnagrafica;
		}

		/// <summary>
		/// Same linking and pruning, matching each detail on the unit's ChiaveCalcolataBrainware
		/// against CodiceUI plus foglio, particella and subalterno, all ignoring case.
		/// </summary>
		private void ImportazioneTabelleMillesimaliBrainware(CCondominioCSV pCondominio) {
			CEsercizioCSV esercizio = this._listaEsercizi.FirstOrDefault();
			if(esercizio == null) {
				return;
			}
			foreach(CCondomininioTabelleMillesimali condTab in _request.TabelleMillesimali) {
				condTab.id_bilancio = esercizio.id;
				condTab.CodCond = pCondominio.codice;
				foreach(CTabellaMillesimale tab in condTab.TabelleMillesimali) {
					tab.id = CUtility.GeneraHashNumerico(condTab.CodCond + condTab.id_bilancio + tab.CodTab + tab.NomeTab, 13).ToString();
					foreach(var item in tab.Dettagli) {
						var CodiceUI = item.CodiceUI;
						var Foglio = item.Foglio;
						var Particella = item.Particella;
						var Sub = item.Sub;
						var ui = _listaUnitaImmobiliari.Where(u => u.ChiaveCalcolataBrainware.Equals(CodiceUI, StringComparison.OrdinalIgnoreCase) &&
																   u.foglio.Equals(item.Foglio, StringComparison.OrdinalIgnoreCase) &&
																   u.particella.Equals(item.Particella, StringComparison.OrdinalIgnoreCase) &&
																   u.sub.Equals(item.Sub, StringComparison.OrdinalIgnoreCase)
																   ).FirstOrDefault();
						if(ui == null) {
							CIstanzaScraping.LogIfDebugging("Come mai non trovo ui?");
						}
						if(ui == null) {
							this.esitoOperazione.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.avviso, "Elaborazione tabelle millesimali, non trovata unità immobiliare corrispondente a Codice: " + item.CodiceUI + " Scala: " + item.CodScala + " Foglio " + item.Foglio + " Particella " + item.Particella));
						} else {
							item.id_ui = ui.Id;
						}
					}
				}
			}
			foreach(CCondomininioTabelleMillesimali cond in _request.TabelleMillesimali) {
				cond.CodEdificio = "";
				foreach(CTabellaMillesimale tab in cond.TabelleMillesimali) {
					tab.Dettagli.RemoveAll(dett => string.IsNullOrEmpty(dett.id_ui));
					tab.Dettagli.ForEach(d => { d.Interno = ""; d.CodScala = ""; });
				}
			}
			//rimuovo eventuali  tabelle millesimali residue() senza dettagli
			foreach(var cond in _request.TabelleMillesimali) {
				cond.TabelleMillesimali.RemoveAll(tab => tab.Dettagli == null || tab.Dettagli.Count == 0);
			}
			_request.TabelleMillesimali.RemoveAll(tb => tb.TabelleMillesimali == null || tb.TabelleMillesimali.Count == 0);
			_listaCondominiTabelleMillesimi = _request.TabelleMillesimali;
		}

		/// <summary>
		/// Same flow, with a third Id recipe, and units without an interno are not kept. After the
		/// fiscal year it links the thousandth tables and then the chart of accounts, in that order
		/// because the chart reads the table ids.
		/// </summary>
		private CEsitoOperazione EseguiImportAnagraficaMillesimo() {

			string MillesimoTipoUIToObridex(string pTipoDanea) {
				if(pTipoDanea.ToLower().Contains("appartamento") || pTipoDanea.ToLower().Contains("abitazione")) {
					return "APP";
				} else if(pTipoDanea.ToLower().Contains("box")) {
					return "BO";
				} else if(pTipoDanea.ToLower().Contains("garage")) {
					return "GAR";
				} else if(pTipoDanea.ToLower().Contains("negozio")) {
					return "NEG";
				} else {
					return "APP";
				}
			}

			// This local function hides the class method of the same name, so it is what the loop
			// below calls; it builds the same "N" id.
			string AssegnaCodiceNominativo(CNominativoCSV pNominativo) {
				string chiave = pNominativo.CodiceFiscale + pNominativo.PartitaIva + pNominativo.RagioneSociale + pNominativo.Indirizzo;
				string codice = CUtility.GeneraHashNumerico(chiave, 9).ToString();
				pNominativo.Id = "N" + codice;
				pNominativo.Id = pNominativo.Id.ToUpper();
				return pNominativo.Id;
			}

			CEsitoOperazione esitoImportDatiAnagrafica = new CEsitoOperazione(EsitoOperazioneEnum.ok, "Import da 'Anagrafiche'");
			try {
				if(_listaCondomini.Count == 0) {
					esitoImportDatiAnagrafica.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Impossibile elaborare in quanto non specificato il condominio di riferimento."));
					return esitoImportDatiAnagrafica;
				}
				if(_request.TipoFileAna != SoftwareImportAnagraficheEnum.Millesimo) {
					esitoImportDatiAnagrafica.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Impossibile elaborare in quanto il tracciato anagrafiche fornito non è compatibile con questa operazione."));
					return esitoImportDatiAnagrafica;
				}

				CCondominioCSV condominio = _listaCondomini[0];
				foreach(CNominativoCSV ana in _request.AnagraficheUlteriori) {
					// The Id hashes the condominium code, interno, subalterno, piano, building,
					// stair and the source's unit type text.
					string codice = condominio.codice + ana.Interno + ana.Subalterno + ana.Piano + ana.Edificio + ana.Scala + ana.TipoUi;
					codice = CUtility.GeneraHashID(codice, 18);
					CUnitaImmobiliareCSV UI = new CUnitaImmobiliareCSV { Id = codice, id_condominio = condominio.codice, cod_edificio = ana.Edificio, nome_edificio = ana.Edificio, cod_scala = ana.Scala, nome_scala = ana.Scala, piano = ana.Piano, interno = ana.Interno, tipo_cat = "F", tipo_ui = MillesimoTipoUIToObridex(ana.TipoUi), ruolo = ana.Ruolo, nome = ana.Nome, cognome = ana.Cognome, ragione_sociale = ana.RagioneSociale, codice_fiscale = ana.CodiceFiscale, partita_iva = ana.PartitaIva, sub = ana.Subalterno };
					UI.tipo_abit = TraduciAbitativaNonAbitativa(UI.tipo_ui);
					var esistenteNominativo = _listaNominativi.FirstOrDefault(n => n.ChiaveUnivoca == ana.ChiaveUnivoca);
					if(esistenteNominativo == null) {
						esistenteNominativo = ana;
						var id_nominativo = AssegnaCodiceNominativo(ana);
						_listaNominativi.Add(esistenteNominativo);
						UI.id_nominativo = id_nominativo;
					} else {
						UI.id_nominativo = esistenteNominativo.Id;
					}
					// A row without an interno is not added as a unit, but the name registered for
					// it above stays in _listaNominativi.
					if(!String.IsNullOrEmpty(UI.interno)) {
						this._listaUnitaImmobiliari.Add(UI);
					}
				}
				ImpostaValoriDefault();

				ApplicaGestioneMaritoMoglie(condominio);
				// Proprietario and Coproprietario both become PR; owners split 100 while co-owners
				// get 0. Affittuario and Inquilino are split in separate calls, so within one unit
				// each of them sums to 100 on its own.
				AssegnaPercentualiPerUI_Ruolo("Proprietario", "PR", null);
				AssegnaPercentualiPerUI_Ruolo("Affittuario", "IN", null);
				AssegnaPercentualiPerUI_Ruolo("Inquilino", "IN", null);
				AssegnaPercentualiPerUI_Ruolo("Coproprietario", "PR", 0);

				CEsitoOperazione esitoEsercizio = CreaEsercizio(condominio);
				if(esitoEsercizio.esito != EsitoOperazioneEnum.ok) {
					AggiungiSottoEsitoErrore("Creazione esercizio", TipoErroreEnum.erroreImprevisto, "Errore nella creazione dell'esercizio " + esitoEsercizio.descrizione);
				}
				ImportazioneTabelleMillesimaliMillesimo(condominio);
				ImportazionePianoDeiContiMillesimo(condominio);
			} catch(Exception e) {
				esitoImportDatiAnagrafica.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, string.Format("Errore imprevisto in '{0}': '{1}'", CUtility.GetFunzioneChiamante("EseguiImportAnagraficaMillesimo"), e)));
			}
			return esitoImportDatiAnagrafica;
		}

		/// <summary>
		/// Uses the request's lists exactly as given, with no derived ids, fiscal year, percentages
		/// or husband/wife handling. The condominium list was already taken from the request on
		/// entry.
		/// </summary>
		private CEsitoOperazione EseguiImportGesCond() {
			CEsitoOperazione esitoImportDatiAnagrafica = new CEsitoOperazione(EsitoOperazioneEnum.ok, "Import da 'Archivio Completo'");
			try {
				if(_listaCondomini.Count == 0) {
					esitoImportDatiAnagrafica.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Impossibile elaborare in quanto non specificato il condominio di riferimento."));
					return esitoImportDatiAnagrafica;
				}
				if(_request.TipoFileAna != SoftwareImportAnagraficheEnum.GesCond) {
					esitoImportDatiAnagrafica.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Impossibile elaborare in quanto l'archivio fornito non è compatibile con questa operazione."));
					return esitoImportDatiAnagrafica;
				}
				this._listaUnitaImmobiliari = _request.UnitaImmobiliari;
				this._listaEsercizi = _request.Esercizi;
				this._listaPianoDeiConti = _request.PianoDeiConti;
				this._listaNominativi = _request.AnagraficheUlteriori;
				this._listaCondominiTabelleMillesimi = _request.TabelleMillesimali;
			} catch(Exception e) {
				esitoImportDatiAnagrafica.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, string.Format("Errore imprevisto in '{0}': '{1}'", CUtility.GetFunzioneChiamante("EseguiImportGesCond"), e)));
			}
			return esitoImportDatiAnagrafica;
		}
		/// <summary>
		/// Within each unit Id, rows whose role equals pCodiceRuolo ignoring case split 100 into
		/// equal shares rounded to five decimals, and the last row absorbs the remainder. With
		/// three rows, 33.33333 each sums to 99.99999, so the last becomes 33.33334. A
		/// pForzaPercentuale overrides every share, and the role is rewritten to
		/// pCodiceRuoloObridex.
		/// </summary>
		private void AssegnaPercentualiPerUI_Ruolo(string pCodiceRuolo, string pCodiceRuoloObridex, decimal? pForzaPercentuale = null) {
			var lb = _listaUnitaImmobiliari.GroupBy(ui => ui.Id).ToList();
			foreach(var uiGroup in lb) {
				var listUI = uiGroup.Where(ui => String.Equals(ui.ruolo, pCodiceRuolo, StringComparison.OrdinalIgnoreCase)).ToList();
				int nTotUI = listUI.Count;
				if(nTotUI > 0) {
					if(nTotUI > 1) {
						CIstanzaScraping.LogIfDebugging("Molteplici con ruolo '" + pCodiceRuolo + "'" );
					}

					var perc = Enumerable.Repeat(new decimal(100) / nTotUI, nTotUI)
						   .Select(p => Math.Round(p, 5))
						   .ToList();

					decimal totale = perc.Sum();
					decimal differenza = new decimal(100) - totale;
					perc[perc.Count - 1] += differenza;

					for(var i = 0; i < listUI.Count; i++) {
						if(pForzaPercentuale!=null) {
							perc[i] = pForzaPercentuale.Value;
						}
						// The three percent strings use FormattaDecimal's five-decimal comma text,
						// while percentuale_proprieta keeps the decimal value.
						var percS = FormattaDecimal(perc[i]);
						listUI[i].ruolo = pCodiceRuoloObridex;
						listUI[i].percent_bil = percS;
						listUI[i].percent_det = percS;
						listUI[i].percent_reg = percS;
						listUI[i].percentuale_proprieta = perc[i];
					}
				}
			}
		}

		/// <summary>
		/// Applies to every unit row: building code "1" and stair "A". Names are built from the
		/// code after it is defaulted, so an empty row gets "Edificio 1" and "Scala A", and a row
		/// with building "B" and no name gets "Edificio B".
		/// </summary>
		private void ImpostaValoriDefault() {
			foreach(var ui in this._listaUnitaImmobiliari) {
				if(string.IsNullOrEmpty(ui.cod_edificio)) {
					ui.cod_edificio = "1";
				}
				if(string.IsNullOrEmpty(ui.nome_edificio)) {
					ui.nome_edificio = "Edificio " + ui.cod_edificio;
				}
				if(string.IsNullOrEmpty(ui.cod_scala)) {
					ui.cod_scala = "A";
				}
				if(string.IsNullOrEmpty(ui.nome_scala)) {
					ui.nome_scala = "Scala " + ui.cod_scala;
				}
			}
		}
		
		/// <summary>
		/// Scraping file .csv di CLPC
		/// </summary>
		private CEsitoOperazione EseguiImportDaCLPC() {
			// Reads the CLPC text and, when the request named no condominium, collects
			// condominiums from its "B" records. It then parses the records of the first
			// condominium. Each step's failure returns at once, and an exception keeps only its
			// message.
			CEsitoOperazione retVal = new CEsitoOperazione(EsitoOperazioneEnum.ok, "Import da CLPC");
			try {
				CEsitoOperazione<string> esitoTestoFile = CUtility.GetTestoDelFile(_request.PercorsoFileClpcMrDoc);
				retVal.AggiungiSottoEsito(esitoTestoFile);
				if(!retVal.IsOk) {
					return retVal;
				}
				string testoFileCLPC = esitoTestoFile.datoAggiuntivo;

				if(_listaCondomini.Count == 0) {
					CEsitoOperazione<List<CCondominioCSV>> esitoElaboraFile = GetListaCondominiInCLPC(_request.PercorsoFileClpcMrDoc);
					retVal.AggiungiSottoEsito(esitoElaboraFile);
					if(!retVal.IsOk) {
						return retVal;
					}
					_listaCondomini = esitoElaboraFile.datoAggiuntivo;

				}
				CEsitoOperazione esitoLeggiFileCLPC =LeggiFileCLPC(testoFileCLPC);
				retVal.AggiungiSottoEsito(esitoLeggiFileCLPC);
				if(!retVal.IsOk) {
					return retVal;
				}
			} catch(Exception e) {
				retVal.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Errore imprevisto nell'importazione da CLPC: " + e.Message));
			}
			return retVal;
		}

		/// <summary>
		/// Builds one unit row and a name for each spreadsheet row in the request. It then runs the
		/// completion chain of LeggiFileCLPC without the address and percentage steps, since the
		/// shares come straight from the rows.
		/// </summary>
		private CEsitoOperazione EseguiImportDaMrDoc() {
			CEsitoOperazione retVal = new CEsitoOperazione(EsitoOperazioneEnum.ok, "Import da MrDoc");
			try {
				CCondominioCSV condominio = _listaCondomini[0];
				// The reference year is the year before the current one; CreaEsercizio builds the
				// fiscal year on it.
				condominio.anno_riferimento = System.DateTime.Now.Year - 1;

				int riga = 0;
				// riga counts every row, skipped ones included, so each warning names the row's
				// position.
				foreach(CRigaDettaglioExcelMrDoc dettaglioMrDoc in _request.DatiMrDoc) {
					riga++;

					CUnitaImmobiliareCSV unitaImmobiliareCatastale = new CUnitaImmobiliareCSV();

					unitaImmobiliareCatastale.sezione = "";
					unitaImmobiliareCatastale.foglio = dettaglioMrDoc.Foglio;
					unitaImmobiliareCatastale.particella = dettaglioMrDoc.Particella;
					unitaImmobiliareCatastale.est_particella = "";
					unitaImmobiliareCatastale.sub = dettaglioMrDoc.Sub;
					unitaImmobiliareCatastale.codice_fiscale = dettaglioMrDoc.CodiceFiscale;
					unitaImmobiliareCatastale.CodiceFiscalePresente = true;
					// A missing tax code either becomes a placeholder from getCfSconosciuto, built
					// from the coordinates and padded with X, or skips the row when
					// CreaAnagraficheSenzaCF is off. CodiceFiscalePresente records which case
					// applied.
					if(string.IsNullOrEmpty(unitaImmobiliareCatastale.codice_fiscale)) {
						unitaImmobiliareCatastale.CodiceFiscalePresente = false;
						if(_request.CreaAnagraficheSenzaCF) {
							unitaImmobiliareCatastale.codice_fiscale = getCfSconosciuto(unitaImmobiliareCatastale.sezione, unitaImmobiliareCatastale.foglio, unitaImmobiliareCatastale.particella, unitaImmobiliareCatastale.est_particella, unitaImmobiliareCatastale.sub);
							AggiungiSottoEsitoWarning(string.Format("Riga:{0}", riga), TipoErroreEnum.nonDefinito, "Mancanza di Codice fiscale dell'unità immobiliare " + unitaImmobiliareCatastale.codice_fiscale + " sarà usato il codice fiscale fittizio " + unitaImmobiliareCatastale.codice_fiscale);
						} else {
							AggiungiSottoEsitoWarning(string.Format("Riga:{0}", riga), TipoErroreEnum.nonDefinito, "Impossibile completare i dati in mancanza di Codice fiscale dell'unità immobiliare " + unitaImmobiliareCatastale.codice_fiscale);
							continue;
						}
					}
					unitaImmobiliareCatastale.id_condominio = condominio.codice;
					unitaImmobiliareCatastale.tipo_cat = "F";
					unitaImmobiliareCatastale.tipo_ui = "APP";
					unitaImmobiliareCatastale.piano = "1";
					unitaImmobiliareCatastale.tipo_abit = "A";
					// Sezione and est_particella are blank here, so GetIdUI's id and interno
					// depend on foglio, particella and subalterno. Rows for the same unit share an
					// Id and interno, and a new unit gets the next interno.
					CCoordinateCatasto cc = new CCoordinateCatasto { sezione = unitaImmobiliareCatastale.sezione, foglio = unitaImmobiliareCatastale.foglio, particella = unitaImmobiliareCatastale.particella, est_particella = unitaImmobiliareCatastale.est_particella, sub = unitaImmobiliareCatastale.sub};
					string idUI = GetIdUI(cc, condominio.c_fisc);
					if(!String.IsNullOrEmpty(idUI)) {
						unitaImmobiliareCatastale.Id = idUI;
					} else {
						AggiungiSottoEsitoWarning("Importazione dati da MrDoc", TipoErroreEnum.erroreImprevisto, "Errore nel recupero dell'id univoco per l'unità immobiliare " + unitaImmobiliareCatastale.codice_fiscale);
						continue;
					}
					unitaImmobiliareCatastale.interno = cc.interno.ToString();
					var titolarita = dettaglioMrDoc.Titolarita;
					// Ownership text is tested lower-cased. "proprieta", "nuda" or an empty text
					// give owner PR, and "usufrutto" or "abitazione" give IN. Anything else raises
					// a warning and falls back to PR.
					if(titolarita.ToLower().Contains("proprieta") || titolarita.ToLower().Contains("nuda") || titolarita == "") {
						unitaImmobiliareCatastale.ruolo = "PR";
					} else if(titolarita.ToLower().Contains("usufrutto") || titolarita.ToLower().Contains("abitazione")) {
						unitaImmobiliareCatastale.ruolo = "IN";
					} else {
						AggiungiSottoEsitoWarning("Elaborazione colonna 'Titolarità'", TipoErroreEnum.erroreImprevisto, "Non riesco a convertire il valore '" + dettaglioMrDoc.Titolarita + "' in un ruolo (Proprietario/Inquilino), imposterò il ruolo di proprietario");
						unitaImmobiliareCatastale.ruolo = "PR";
					}

					unitaImmobiliareCatastale.id_nominativo = "";
					unitaImmobiliareCatastale.cognome = dettaglioMrDoc.Cognome;
					unitaImmobiliareCatastale.nome = dettaglioMrDoc.Nome;
					string nominativo = "";
					// When there is no separate surname and name, the row's combined name/company
					// field is used; otherwise ragione_sociale is "surname name".
					if(string.IsNullOrEmpty(unitaImmobiliareCatastale.cognome) && string.IsNullOrEmpty(unitaImmobiliareCatastale.nome)) {
						nominativo = dettaglioMrDoc.NominativoODenominazione;
					} else {
						nominativo = unitaImmobiliareCatastale.cognome + " " + unitaImmobiliareCatastale.nome;
					}
					unitaImmobiliareCatastale.ragione_sociale = nominativo;
					unitaImmobiliareCatastale.partita_iva = "";

					unitaImmobiliareCatastale.importo_spesa = 0;

					unitaImmobiliareCatastale.categoria = dettaglioMrDoc.Categoria;
					unitaImmobiliareCatastale.classe = dettaglioMrDoc.Classe;
					unitaImmobiliareCatastale.consistenza = dettaglioMrDoc.Consistenza;
					unitaImmobiliareCatastale.rendita = dettaglioMrDoc.Rendita;
					unitaImmobiliareCatastale.partita_catastale = dettaglioMrDoc.Partita;
					// The row's ownership share is used as given and written, formatted by
					// FormattaDecimal, into all three percent fields.
					unitaImmobiliareCatastale.percentuale_proprieta = dettaglioMrDoc.PercentualeProprieta;
					unitaImmobiliareCatastale.percent_reg = FormattaDecimal(unitaImmobiliareCatastale.percentuale_proprieta);
					unitaImmobiliareCatastale.percent_det = unitaImmobiliareCatastale.percent_reg; 
					unitaImmobiliareCatastale.percent_bil = unitaImmobiliareCatastale.percent_reg;

					_listaUnitaImmobiliari.Add(unitaImmobiliareCatastale);
					// The unit is listed before its name is created. CreaNominativoDaUI returns
					// the new object even when it merged into an existing record, so the stored
					// record is looked up again by Id before its address fields are set.
					CEsitoOperazione<CNominativoCSV> esitoCreaNominativo = CreaNominativoDaUI(unitaImmobiliareCatastale);
					if(esitoCreaNominativo.esito == EsitoOperazioneEnum.ok) {
						CNominativoCSV nominativoAppenaCreato = esitoCreaNominativo.datoAggiuntivo;
						unitaImmobiliareCatastale.id_nominativo = nominativoAppenaCreato.Id;
						CNominativoCSV nominativoDefinitivo = _listaNominativi.FirstOrDefault(n => n.Id == unitaImmobiliareCatastale.id_nominativo);
						if(nominativoDefinitivo != null) {
							nominativoDefinitivo.Indirizzo = dettaglioMrDoc.Indirizzo;
							if(!string.IsNullOrEmpty(dettaglioMrDoc.Civico)) {
								if(!string.IsNullOrEmpty(dettaglioMrDoc.Piano)) {
									// Civic number and floor are joined, so civic "12" with floor
									// "3" gives "12 - Piano: 3". Without a civic number the stored
									// value is left unchanged.
									nominativoDefinitivo.NumeroCivico = dettaglioMrDoc.Civico + " - Piano: " + dettaglioMrDoc.Piano;
								} else {
									nominativoDefinitivo.NumeroCivico = dettaglioMrDoc.Civico;
								}
							}
							// City, postcode and province come from the condominium. The record is
							// flagged CompletatoDaSorgentiEsterne, the flag
							// AssegnaIndirizzoCondominioANominativo checks before overwriting an
							// address.
							nominativoDefinitivo.Citta = condominio.comune;
							nominativoDefinitivo.Cap = condominio.cap;
							nominativoDefinitivo.Provincia = condominio.provincia;
							nominativoDefinitivo.CompletatoDaSorgentiEsterne = true;
						}
					}
				}

				CEsitoOperazione esitoEsercizio = CreaEsercizio(condominio);
				if(esitoEsercizio.esito != EsitoOperazioneEnum.ok) {
					AggiungiSottoEsitoErrore("Creazione esercizio", TipoErroreEnum.erroreImprevisto, "Errore nella creazione dell'esercizio " + esitoEsercizio.descrizione);
				}

				// When this step has external rows to process it calls ElaboraMaritoMoglie itself,
				// which sets the flag that makes the next call return at once.
				CEsitoOperazione esitoCompletaAnagrafiche = CompletaAnagraficheDaAltreSorgenti(condominio);
				if(esitoCompletaAnagrafiche.esito != EsitoOperazioneEnum.ok) {
					AggiungiSottoEsitoErrore("Completamento dati anagrafici da altre sorgenti", TipoErroreEnum.erroreImprevisto, "Errore nell'elaborazione " + esitoCompletaAnagrafiche.descrizione);
				}

				ApplicaGestioneMaritoMoglie(condominio);
				// Only two anagraphics types carry tables here. The second also links the chart of
				// accounts after its tables, and both run after every unit exists.
				if(_request.TipoFileAna == SoftwareImportAnagraficheEnum.Danea_1) {
					ImportazioneTabelleMillesimaliDanea(condominio);
				} else if(_request.TipoFileAna == SoftwareImportAnagraficheEnum.Millesimo) {
					ImportazioneTabelleMillesimaliMillesimo(condominio);
					ImportazionePianoDeiContiMillesimo(condominio);
				}
			} catch(Exception e) {
				retVal.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Errore imprevisto nell'importazione da CLPC: " + e.Message));
			}
			return retVal;
		}
		/// <summary>
		/// Recomputes the Id from the current tax code, VAT number, company name and address on
		/// every call, so the Id follows any change in those fields. The record is added only when
		/// the list does not already contain it.
		/// </summary>
		private void CreaIdEAggiuntiNominativo(CNominativoCSV nominativo) {
			AssegnaCodiceNominativo(nominativo);
			// A record whose subalterni cover several units reaches here once per unit.
			if(!_listaNominativi.Contains(nominativo)) {
				_listaNominativi.Add(nominativo);
			}
		}

		/// <summary>
		/// Builds a unit id by hashing the five coordinates concatenated, with length argument 18.
		/// </summary>
		private string GetIdUIDaCoordinateCatastali(CCoordinateCatasto pCoordinate) {
			string idUI = string.Empty;
			string coordinateString = pCoordinate.sezione + pCoordinate.foglio + pCoordinate.particella + pCoordinate.est_particella + pCoordinate.sub ;
			string hashCoordinate = CUtility.GeneraHashNumerico(coordinateString, 18).ToString();
			string id = hashCoordinate;
			id = id == null ? "" : id.ToUpper();
			idUI = id;
			return idUI;
		}

		/// <summary>
		/// Utilizzato in caso di Coordinate catastali vuote, in questo caso non posso calcolare il proprietario in base alle coordinate, le calcolo tramite CF proprietario
		/// </summary>
		/// <param name="pCFCondominio"></param>
		/// <returns></returns>
		private string GetIdUIDaCoordinateCatastaliVuote(string pCFCondominio) {
			string idUI = string.Empty;
			// The counter, incremented by GetIdUI just before this call, makes each
			// empty-coordinate unit's text different: the first uses 1, the second 2.
			string coordinateString = string.Format("FITTIZIO_{0}_{1}", pCFCondominio, _contatoreIdFittizi);
			string hashCoordinate = CUtility.GeneraHashNumerico(coordinateString, 18).ToString();
			string id = hashCoordinate;
			id = id == null ? "" : id.ToUpper();
			idUI = id;
			return idUI;
		}
		private int _contatoreIdFittizi=0;
		private bool _maritoEMoglieElaborati = false;

		/// <summary>
		/// The next interno is one more than the highest stored, or 1 when none is stored. Stored
		/// interni 1, 2 and 5 give 6.
		/// </summary>
		private int GetProssimoInterno() {
			if(_chiaviUI == null || _chiaviUI.Count == 0) {
				return 1;
			}
			return _chiaviUI.Max(x => x.Value.interno)+1;
		}

		/// <summary>
		/// Returns a unit id and sets pCoordinate.interno. Null coordinates give an empty id, which
		/// callers treat as failure and skip. Empty coordinates get a new fictitious id each time,
		/// with interno 1. Other coordinates reuse the stored id and interno of an entry with the
		/// same sezione, foglio, particella and subalterno, or get a new hashed id and the next
		/// interno.
		/// </summary>
		private string GetIdUI(CCoordinateCatasto pCoordinate, string pCFCondominio) {
			string retVal = string.Empty;
			if(pCoordinate != null) {
				if(pCoordinate.Vuote) {
					_contatoreIdFittizi++;
					retVal = GetIdUIDaCoordinateCatastaliVuote(pCFCondominio);
					pCoordinate.interno = 1;
				} else {
					// When nothing matches, FirstOrDefault returns a default pair with a null Key,
					// which the IsNullOrEmpty test reads as not found.
					var chiave = _chiaviUI.FirstOrDefault(x => x.Value.sezione == pCoordinate.sezione && x.Value.foglio == pCoordinate.foglio && x.Value.particella == pCoordinate.particella && x.Value.sub == pCoordinate.sub);
					if(string.IsNullOrEmpty(chiave.Key)) {
						// The first new coordinates get interno 1, a second distinct set gets 2,
						// and a repeat of the first reuses 1. Dictionary.Add throws if the id is
						// already a key; the callers' try blocks turn that into an error result.
						retVal = GetIdUIDaCoordinateCatastali(pCoordinate);
						pCoordinate.interno = GetProssimoInterno();
						_chiaviUI.Add(retVal, pCoordinate);
					} else {
						retVal = chiave.Key;
						pCoordinate.interno = chiave.Value.interno;
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// Empties the six working lists in place. Where a list is the request's own object, the
		/// request's list is emptied as well.
		/// </summary>
		private void SvuotaListe() {
			this._listaNominativi.Clear();
			this._listaCondomini.Clear();
			this._listaEsercizi.Clear();
			this._listaCondominiTabelleMillesimi.Clear();
			this._listaPianoDeiConti.Clear();
			this._listaUnitaImmobiliari.Clear();
		}

		/// <summary>
		/// Creates the request's save folder, including any missing parent folders, before
		/// returning it.
		/// </summary>
		private string GetCartellaLavoro() {
			string retVal = _request.CartellaDoveSalvareFile;
			if(!Directory.Exists(retVal)) {
				Directory.CreateDirectory(retVal);
			}
			return retVal;
		}

		/// <summary>
		/// The export folder is "&lt;work folder&gt;/Condominio &lt;tax code&gt; Export dati del
		/// dd-MM-yyyy", built from the first condominium and today's date and created when absent.
		/// Calls on different days give different folders. An empty condominium list throws, and
		/// callers catch it.
		/// </summary>
		private string GetCartellaExportCSV() {
			if(_listaCondomini.Count == 0) {
				throw new Exception("Errore nel recupero della cartella di lavoro, la lista dei condomini è vuota");
			}
			CCondominioCSV condominio = _listaCondomini[0];
			if(condominio == null) {
				throw new Exception("Errore nel recupero della cartella di lavoro, il condominio è nullo");
			}

			DateTime oggi=DateTime.Now;
			string anno = oggi.ToString("yyyy");
			string mese = oggi.ToString("MM");
			string giorno = oggi.ToString("dd");
			string path = Path.Combine(GetCartellaLavoro(), "Condominio ");
			path += condominio.c_fisc;
			path += " Export dati del " + giorno + "-" + mese + "-" + anno;
			if(!Directory.Exists(path)) {
				Directory.CreateDirectory(path);
			}

			return path;
		}

		/// <summary>
		/// Deletes the six CSVs from today's export folder. File.Delete does nothing for a file
		/// that does not exist, while a locked file throws, which becomes an error sub-result.
		/// </summary>
		private async Task<CEsitoOperazione> EliminaFiles() {
			CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");
			try {
				await Task.Delay(10);
				// A CLPC file with no condominium given names it only when it is read, so there is
				// no folder to clear yet.
				if(_listaCondomini.Count == 0) {
					return esito;
				}
				string folder = GetCartellaExportCSV();
				File.Delete(Path.Combine(folder, _nomeFileCondomini));
				File.Delete(Path.Combine(folder, _nomeFileUnitaImmobiliari));
				File.Delete(Path.Combine(folder, _nomeFileNominativi));
				File.Delete(Path.Combine(folder, _nomeFileEsercizi));
				File.Delete(Path.Combine(folder, _nomeFileMillesimi));
				File.Delete(Path.Combine(folder, _nomeFilePianoDeiConti));
			} catch(Exception e) {
				esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, string.Format("Errore imprevisto in '{0}' - '{1}'", CUtility.GetFunzioneChiamante("EliminaFiles"), e)));
			}
			return esito;
		}

		/// <summary>
		/// Flattens the table groups into one CSV table per condominium code, building code, table
		/// code and table name. Details with the same four values are appended to the existing
		/// table, whose id and fiscal year come from the first table seen with them.
		/// </summary>
		private List<CMillesimoCSV> TrasformaDatiMillesimiPerCsv() {
			List<CMillesimoCSV> lm = new List<CMillesimoCSV>();
			foreach(CCondomininioTabelleMillesimali condTab in _listaCondominiTabelleMillesimi) {
				string NomeBreveEsercizio = condTab.NomeEsercizio;
				string CodEdificio = condTab.CodEdificio;
				string CodTab = "";
				string NomeTab = "";
				foreach(CTabellaMillesimale tab in condTab.TabelleMillesimali) {
					CodTab = tab.CodTab;
					NomeTab = tab.NomeTab;
					foreach(CMillesimiDettaglio item in tab.Dettagli) {
						var CodScala = item.CodScala;
						var Interno = item.Interno;
						CMillesimiDettaglioCsv mdetCsv = new CMillesimiDettaglioCsv { id_ui = item.id_ui, CodScala = item.CodScala, Interno = item.Interno, PercentPR = item.PercentPR, PercentIN = item.PercentIN, PercentUSU = item.PercentUSU, PercentNP = item.PercentNP, Mill = item.Mill };
						var lmCsv = lm.FirstOrDefault(x => x.id_Condominio == condTab.CodCond && x.CodEdificio == CodEdificio && x.CodTab == CodTab && x.NomeTab == NomeTab);
						if(lmCsv == null) {

							var x = new CMillesimoCSV { id = tab.id, id_bilancio = condTab.id_bilancio, id_Condominio = condTab.CodCond, NomeBreveEsercizio = NomeBreveEsercizio, CodEdificio = CodEdificio, CodTab = CodTab, NomeTab = NomeTab };
							x.Dettagli.Add(mdetCsv);
							lm.Add(x);
						} else {
							lmCsv.Dettagli.Add(mdetCsv);
						}
					}
				}

			}
			return lm;
		}
		/// <summary>
		/// Writes the thousandths CSV by hand: a header of 15 columns, then one line per detail
		/// with each value passed through PulisciTestoPerCsv. The file is overwritten in UTF-8 with
		/// the byte-order mark that Encoding.UTF8 emits. Details are sorted by stair and then
		/// interno as strings, so "10" comes before "2", and the sorted list is stored back on the
		/// table.
		/// </summary>
		private CEsitoOperazione GeneraCsvMillesimiPerObridex(string filePath, string separator = ";") {
			CEsitoOperazione retVal = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");
			try {
				List<CMillesimoCSV> lm = TrasformaDatiMillesimiPerCsv();
				using(var writer = new StreamWriter(filePath, false, Encoding.UTF8)) {
					var headers = "Id_Tabella" + separator +
								  "Id_Esercizio" + separator +
								  "Id_Condominio" + separator +
								  "NomeBreveEsercizio" + separator +
								  "Cod_Tab" + separator +
								  "Nome_Tab" + separator +
								  "Id_UI" + separator +
								  "Cod_Edificio" + separator +
								  "Cod_Scala" + separator +
								  "Interno" + separator +
								"%PR" + separator +
									"%IN" + separator +
									"%USU" + separator +
									"%NP" + separator +
									"mill.";
					writer.WriteLine(headers);
					foreach(var lmElem in lm) {
						lmElem.Dettagli= lmElem.Dettagli.OrderBy(x => x.CodScala).ThenBy(x => x.Interno).ToList();
						foreach(var dett in lmElem.Dettagli) {
							var line = CUtilityImportazione.PulisciTestoPerCsv(lmElem.id) + separator +
							   CUtilityImportazione.PulisciTestoPerCsv(lmElem.id_bilancio) + separator +
							   CUtilityImportazione.PulisciTestoPerCsv(lmElem.id_Condominio) + separator +
							   CUtilityImportazione.PulisciTestoPerCsv(lmElem.NomeBreveEsercizio) + separator +
							   CUtilityImportazione.PulisciTestoPerCsv(lmElem.CodTab) + separator +
							   CUtilityImportazione.PulisciTestoPerCsv(lmElem.NomeTab) + separator +
							   CUtilityImportazione.PulisciTestoPerCsv(dett.id_ui) + separator +
							   CUtilityImportazione.PulisciTestoPerCsv(lmElem.CodEdificio) + separator +
							   CUtilityImportazione.PulisciTestoPerCsv(dett.CodScala) + separator +
							   CUtilityImportazione.PulisciTestoPerCsv(dett.Interno) + separator +
								CUtilityImportazione.PulisciTestoPerCsv(dett.PercentPR) + separator +
									CUtilityImportazione.PulisciTestoPerCsv(dett.PercentIN) + separator +
									CUtilityImportazione.PulisciTestoPerCsv(dett.PercentUSU) + separator +
									CUtilityImportazione.PulisciTestoPerCsv(dett.PercentNP) + separator +
									CUtilityImportazione.PulisciTestoPerCsv(dett.Mill);
							writer.WriteLine(line);
						}
					}
				}
			} catch(Exception e) {
				retVal.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, string.Format("Errore imprevisto in '{0}' - '{1}'", CUtility.GetFunzioneChiamante("GeneraCsvMillesimiPerObridex"), e)));
			}
			return retVal;
		}
		/// <summary>
		/// Writes all six files even when an earlier one fails, then reports an error result if any
		/// of them failed.
		/// </summary>
		private async Task<CEsitoOperazione> EsportaFilesCSV() {
			CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");
			try {
				await Task.Delay(10);
				string folder = GetCartellaExportCSV();

				CEsitoOperazione esitoCondomini = CGeneratoreCsvImportObridex.GeneraCsvPerObridex<CCondominioCSV>(_listaCondomini, Path.Combine(folder, _nomeFileCondomini), ";");
				CEsitoOperazione esitoUI = CGeneratoreCsvImportObridex.GeneraCsvPerObridex<CUnitaImmobiliareCSV>(_listaUnitaImmobiliari, Path.Combine(folder, _nomeFileUnitaImmobiliari), ";");
				CEsitoOperazione esitoNominativi = CGeneratoreCsvImportObridex.GeneraCsvPerObridex<CNominativoCSV>(_listaNominativi, Path.Combine(folder, _nomeFileNominativi), ";");
				CEsitoOperazione esitoEsercizi = CGeneratoreCsvImportObridex.GeneraCsvPerObridex<CEsercizioCSV>(_listaEsercizi, Path.Combine(folder, _nomeFileEsercizi), ";");
				CEsitoOperazione esitoMillesimi = GeneraCsvMillesimiPerObridex(Path.Combine(folder, _nomeFileMillesimi), ";");
				CEsitoOperazione esitoPianoDeiConti = CGeneratoreCsvImportObridex.GeneraCsvPerObridex<CPianoDeiContiCSV>(_listaPianoDeiConti, Path.Combine(folder, _nomeFilePianoDeiConti), ";");

				if(esitoCondomini.esito != EsitoOperazioneEnum.ok || esitoUI.esito != EsitoOperazioneEnum.ok || esitoNominativi.esito != EsitoOperazioneEnum.ok || esitoEsercizi.esito != EsitoOperazioneEnum.ok || esitoMillesimi.esito != EsitoOperazioneEnum.ok || esitoPianoDeiConti.esito != EsitoOperazioneEnum.ok) {
					esito.descrizione = "Errore nella generazione dei file csv " + esitoCondomini.descrizione + esitoUI.descrizione + esitoNominativi.descrizione + esitoEsercizi.descrizione + esitoMillesimi.descrizione + esitoPianoDeiConti.descrizione;
					esito = AssegnaEsitoErrore(TipoErroreEnum.erroreparametriLogin, "Errore nella generazione dei file csv", "");
				}
			} catch(Exception e) {
				esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, string.Format("Errore imprevisto in '{0}' - '{1}'", CUtility.GetFunzioneChiamante("EsportaFilesCSV"), e)));
			}
			return esito;
		}

		/// <summary>
		/// The condominium code is "C" followed by the tax code, upper-cased, so "abc1" gives
		/// "CABC1".
		/// </summary>
		private void AssegnaCodiceCondominio(CCondominioCSV pCondominio) {
			pCondominio.codice = "C" + pCondominio.c_fisc;
			pCondominio.codice = pCondominio.codice.ToUpper();
		}

		/// <summary>
		/// The name Id is "N" plus a numeric hash (length argument 9) of the tax code, VAT number,
		/// company name and address. Equal values in those four fields give equal Ids whatever the
		/// other fields hold. The Id is written on the record and also returned.
		/// </summary>
		private string AssegnaCodiceNominativo(CNominativoCSV pNominativo) {
			string chiave = pNominativo.CodiceFiscale + pNominativo.PartitaIva + pNominativo.RagioneSociale + pNominativo.Indirizzo;
			string codice = CUtility.GeneraHashNumerico(chiave, 9).ToString();
			pNominativo.Id = "N" + codice;
			pNominativo.Id = pNominativo.Id.ToUpper();
			return pNominativo.Id;
		}

		/// <summary>
		/// The fiscal year id is "E" plus a numeric hash (length argument 18) of the condominium
		/// code, both names and both dates.
		/// </summary>
		private void AssegnaCodiceEsercizio(CEsercizioCSV pEsercizio) {
			string chiave = pEsercizio.id_condominio + pEsercizio.NomeBreve + pEsercizio.NomeEsteso + pEsercizio.DataInizio + pEsercizio.DataFine;
			string codice = CUtility.GeneraHashNumerico(chiave, 18).ToString();
			pEsercizio.id = "E" + codice;
			pEsercizio.id = pEsercizio.id.ToUpper();
		}

		///<summary>
		/// Elenca i condomini presenti in un file CLPC, verranno messi in una lista interna che si potrà manipolare, poi il file verrà riletto nuovamente con la lista aggiornata</summary>
		public CEsitoOperazione<List<CCondominioCSV>> GetListaCondominiInCLPC(string pPercorsoFileCLPC) {
			CEsitoOperazione<List<CCondominioCSV>> esitoGeneraCondomini = new CEsitoOperazione<List<CCondominioCSV>>(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "Rilevazione condomini presenti nel file");
			List<CCondominioCSV> lista = new List<CCondominioCSV>();
			try {
				var esitoTestoFile = CUtility.GetTestoDelFile(pPercorsoFileCLPC);
				esitoGeneraCondomini.AggiungiSottoEsito(esitoTestoFile);
				if(!esitoGeneraCondomini.IsOk) {
					return esitoGeneraCondomini;
				}
				string testoFileCLPC = esitoTestoFile.datoAggiuntivo;

				// Lines are split on Environment.NewLine only, so the file's line endings must
				// match the platform's for records to be read separately.
				string[] righeCLPC = testoFileCLPC.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
				int riga = 0;
				int nCondomini = 0;
				foreach(var rigaCLPC in righeCLPC) {
					riga++;
					// Each "B" record is one condominium. Fields use 1-based positions through
					// ValoreCampo: the tax code at 245 (11 characters), the municipality code at
					// 259 (4) and the reference year at 26 (4). An unknown municipality leaves the
					// place fields empty. A non-numeric year throws, and the catch returns the
					// condominiums read so far together with an error.
					if(rigaCLPC.StartsWith("B")) {
						nCondomini++;
						CCondominioCSV cond = new CCondominioCSV();
						cond.c_fisc = ValoreCampo(rigaCLPC, 245, 11);
						CComuneObridex comune = CComuneObridex.GetComuneDaCatastale(ValoreCampo(rigaCLPC, 259, 4));
						cond.comune = comune == null ? string.Empty : comune.Descrizione;
						cond.provincia = comune == null ? string.Empty : comune.CodiceProvincia;
						cond.codice_catastale_comune = comune == null ? string.Empty : comune.CodiceCatastale;
						// Both provincia and sigla_provincia take the municipality's
						// CodiceProvincia.
						cond.sigla_provincia = comune == null ? string.Empty : comune.CodiceProvincia;
						cond.nome_cassa1 = "Cassa Contanti presso amministratore";
						cond.nome_fondo1 = "Fondo Accantonamento";
						cond.anno_riferimento = Int32.Parse(ValoreCampo(rigaCLPC, 26, 4));

						AssegnaCodiceCondominio(cond);

						lista.Add(cond);
					}
				}
			} catch(Exception e) {
				esitoGeneraCondomini.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, string.Format("Errore imprevisto in '{0}' - '{1}'",CUtility.GetFunzioneChiamante("GetListaCondominiInCLPC"), e)));
				AggiungiSottoEsitoErrore("Lettura file CLPC", TipoErroreEnum.erroreImprevisto, e.Message);
			}
			esitoGeneraCondomini.datoAggiuntivo = lista;
			return esitoGeneraCondomini;
		}
		/// <summary>
		/// Builds a placeholder tax code from the coordinates, left-padded with 'X' to 16
		/// characters; longer text is kept whole. Foglio "12", particella "345" and sub "6" with
		/// blank sezione and extension give "XXXXXXXXXX123456".
		/// CompletaUnitaImmobiliariTramiteCatastoAdE tests the leading "XX" to leave such codes out
		/// of the cadastre check.
		/// </summary>
		private string getCfSconosciuto(string pSezione, string pFoglio, string pParticella, string pEstParticella, string pSubalterno) {
			string codice = pSezione + pFoglio + pParticella + pEstParticella + pSubalterno;
			if(codice.Length < 16) {
				codice = codice.PadLeft(16, 'X');
			}
			return codice;
		}

		/// <summary>
		/// Carica i dati del file CLPC nelle proprietà 
		/// </summary>
		/// <param name="pTestoFileCLPC">testo del file in formato CLPC</param>
		private CEsitoOperazione LeggiFileCLPC(string pTestoFileCLPC) {
			// Parses the CLPC records of the first condominium into unit rows and names. It then
			// runs defaults, the total, percentages from expenses, the fiscal year, condominium
			// addresses, external anagraphics, husband/wife handling and the tables. Any exception
			// stops parsing and is returned as an error sub-result.
			CEsitoOperazione retVal = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "Importazione file CLPC");
			try {
				decimal importoTotale = 0;
				CCondominioCSV condominio = _listaCondomini[0];

				//suddivido in righe
				string[] righeCLPC = pTestoFileCLPC.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
				int riga = 0;
				bool bloccoCondominio = false;
				foreach(var rigaCLPC in righeCLPC) {
					riga++;
					// Only the "B" record whose tax code (position 245, length 11) is the
					// condominium's and the "C" records after it, up to the next "B", are used.
					// Every other record is skipped.
					if(rigaCLPC.StartsWith("B")) {
						bloccoCondominio = ValoreCampo(rigaCLPC, 245, 11) == condominio.c_fisc;
					}
					if(!bloccoCondominio) {
						continue;
					}
					// In the header record the administrator title (71, 20) and name (47, 24),
					// when both are present, take precedence over the denomination at 142 (60).
					if(rigaCLPC.StartsWith("B")) {   //Intestazione
						string nominativoAmministratore = ValoreCampo(rigaCLPC, 47, 24);
						string titoloAmministratore = ValoreCampo(rigaCLPC, 71, 20);
						string denominazione = ValoreCampo(rigaCLPC, 142, 60);
						if(!String.IsNullOrEmpty(nominativoAmministratore) && !String.IsNullOrEmpty(titoloAmministratore)) {
							condominio.amministratore = titoloAmministratore + " " + nominativoAmministratore;
						} else if(!String.IsNullOrEmpty(denominazione)) {
							condominio.amministratore = ValoreCampo(rigaCLPC, 142, 60);
						}
					} else if(rigaCLPC.StartsWith("C")) { //Dettaglio Unità immobiliare  e nominativo
						CUnitaImmobiliareCSV unitaImmobiliareCatastale = new CUnitaImmobiliareCSV();
						// Coordinates are read from 72 (4), 76 (5), 81 (5), 86 (4) and 90 (4) and
						// the tax code from 104 (16), each trimmed.
						unitaImmobiliareCatastale.sezione = ValoreCampo(rigaCLPC, 72, 4);
						unitaImmobiliareCatastale.foglio = ValoreCampo(rigaCLPC, 76, 5);
						unitaImmobiliareCatastale.particella = ValoreCampo(rigaCLPC, 81, 5);
						unitaImmobiliareCatastale.est_particella = ValoreCampo(rigaCLPC, 86, 4);
						unitaImmobiliareCatastale.sub = ValoreCampo(rigaCLPC, 90, 4);
						CCoordinateCatasto cc = new CCoordinateCatasto { sezione = unitaImmobiliareCatastale.sezione, foglio = unitaImmobiliareCatastale.foglio, particella = unitaImmobiliareCatastale.particella, est_particella = unitaImmobiliareCatastale.est_particella, sub = unitaImmobiliareCatastale.sub };
						unitaImmobiliareCatastale.codice_fiscale = ValoreCampo(rigaCLPC, 104, 16);
						unitaImmobiliareCatastale.CodiceFiscalePresente = true;
						// The tax-code check runs before GetIdUI, so rows skipped here take no
						// interno number.
						if(string.IsNullOrEmpty(unitaImmobiliareCatastale.codice_fiscale)) {
							unitaImmobiliareCatastale.CodiceFiscalePresente = false;
							if(_request.CreaAnagraficheSenzaCF) {
								unitaImmobiliareCatastale.codice_fiscale = getCfSconosciuto(unitaImmobiliareCatastale.sezione, unitaImmobiliareCatastale.foglio, unitaImmobiliareCatastale.particella, unitaImmobiliareCatastale.est_particella, unitaImmobiliareCatastale.sub);
								AggiungiSottoEsitoWarning(string.Format("Riga:{0}", riga), TipoErroreEnum.nonDefinito, "Mancanza di Codice fiscale dell'unità immobiliare " + unitaImmobiliareCatastale.codice_fiscale + " sarà usato il codice fiscale fittizio " + unitaImmobiliareCatastale.codice_fiscale);
							} else {
								AggiungiSottoEsitoWarning(string.Format("Riga:{0}", riga), TipoErroreEnum.nonDefinito, "Impossibile completare i dati in mancanza di Codice fiscale dell'unità immobiliare " + unitaImmobiliareCatastale.codice_fiscale);
								continue;
							}
						}
						unitaImmobiliareCatastale.id_condominio = condominio.codice;
						// The cadastre type (position 71) and the abitativa flag (position 31),
						// one character each, come from the file rather than from defaults.
						unitaImmobiliareCatastale.tipo_cat = ValoreCampo(rigaCLPC, 71, 1);
						unitaImmobiliareCatastale.tipo_ui = "APP";
						unitaImmobiliareCatastale.piano = "1";
						unitaImmobiliareCatastale.tipo_abit = ValoreCampo(rigaCLPC, 31, 1);
						string idUI = GetIdUI(cc, condominio.c_fisc);
						if(!String.IsNullOrEmpty(idUI)) {
							unitaImmobiliareCatastale.Id = idUI;
						} else {
							AggiungiSottoEsitoWarning("Lettura file", TipoErroreEnum.erroreImprevisto, "Errore nel recupero dell'id univoco per l'unità immobiliare " + unitaImmobiliareCatastale.codice_fiscale);
							continue;
						}

						// Subject type at 120: "0" or blank means owner PR, and "1" or "2" means
						// IN. Any other value skips the row with a warning, after GetIdUI has
						// already reserved its id and interno.
						string tipoSoggetto = ValoreCampo(rigaCLPC, 120, 1);

						unitaImmobiliareCatastale.interno = cc.interno.ToString();
						if(tipoSoggetto == "0" || tipoSoggetto == "") {
							unitaImmobiliareCatastale.ruolo = "PR";
						} else if(tipoSoggetto == "1") {
							unitaImmobiliareCatastale.ruolo = "IN";
						} else if(tipoSoggetto == "2") {
							unitaImmobiliareCatastale.ruolo = "IN";
						} else {
							AggiungiSottoEsitoWarning("Lettura file", TipoErroreEnum.erroreImprevisto, "Errore nel parsing del tipo soggetto nella riga " + rigaCLPC);
							continue;
						}

						unitaImmobiliareCatastale.id_nominativo = "";
						unitaImmobiliareCatastale.cognome = "";
						unitaImmobiliareCatastale.nome = "";
						// The record carries no names, so a placeholder company name holds the tax
						// code, or the coordinates when the code is a placeholder; external
						// anagraphics may overwrite it later.
						if(!unitaImmobiliareCatastale.CodiceFiscalePresente) {
							unitaImmobiliareCatastale.ragione_sociale = "NON DEFINITO (cond: " + condominio.c_fisc + " sez:" + unitaImmobiliareCatastale.sezione + " foglio:" + unitaImmobiliareCatastale.foglio + " part:" + unitaImmobiliareCatastale.particella + " sub:" + unitaImmobiliareCatastale.sub + ")";
						} else {
							unitaImmobiliareCatastale.ragione_sociale = "NON DEFINITO (" + unitaImmobiliareCatastale.codice_fiscale + ")";

						}
						unitaImmobiliareCatastale.partita_iva = "";

						// The expense is read from 121 (9) when the tax code is real and from 95
						// (9) otherwise. Decimal.TryParse uses the current culture and leaves 0 on
						// failure, so an unreadable amount counts as no expense.
						if(unitaImmobiliareCatastale.CodiceFiscalePresente) {
							decimal importo;
							Decimal.TryParse(ValoreCampo(rigaCLPC, 121, 9), out importo);
							unitaImmobiliareCatastale.importo_spesa = importo;
						} else {
							decimal importo;
							Decimal.TryParse(ValoreCampo(rigaCLPC, 95, 9), out importo);
							unitaImmobiliareCatastale.importo_spesa = importo;
						}
						importoTotale += unitaImmobiliareCatastale.importo_spesa;
						_listaUnitaImmobiliari.Add(unitaImmobiliareCatastale);
						//creo id nominativo

						CEsitoOperazione<CNominativoCSV> esitoCreaNominativo = CreaNominativoDaUI(unitaImmobiliareCatastale);
						if(esitoCreaNominativo.esito == EsitoOperazioneEnum.ok) {
							CNominativoCSV nominativoAppenaCreato = esitoCreaNominativo.datoAggiuntivo;
							unitaImmobiliareCatastale.id_nominativo = nominativoAppenaCreato.Id;
						}
					}
				}
				// Defaults come before CompletaAnagraficheDaAltreSorgenti, which may replace
				// building, stair, floor and interno with values from the owner's record.
				ImpostaValoriDefault();
				AggiungiSottoEsitoOK(string.Format("Riga:{0}", riga), string.Format("Totale generale {0}", importoTotale), true);
				// Percentages need every row parsed first, because thousandths divide each unit's
				// expense by the overall total.
				CEsitoOperazione esitoCalcolaPercentuali = CalcolaPercentualiProprietaUI();
				if(esitoCalcolaPercentuali.esito != EsitoOperazioneEnum.ok) {
					AggiungiSottoEsitoErrore("Calcolo percentuali proprietà", TipoErroreEnum.erroreImprevisto, "Errore nel calcolo delle percentuali di proprietà " + esitoCalcolaPercentuali.descrizione);
				}
				CEsitoOperazione esitoCreaEsercizio = CreaEsercizio(condominio);
				if(esitoCreaEsercizio.esito != EsitoOperazioneEnum.ok) {
					AggiungiSottoEsitoErrore("Creazione esercizio", TipoErroreEnum.erroreImprevisto, "Errore nella creazione dell'esercizio " + esitoCreaEsercizio.descrizione);
				}

				// Each unit's name gets the condominium address unless it is flagged as completed.
				// This runs before the external anagraphics, which overwrite matched names with
				// their own address.
				foreach(var ui in this._listaUnitaImmobiliari) {
					AssegnaIndirizzoCondominioANominativo(ui);
				}

				CEsitoOperazione esitoCompletaAnagrafiche = CompletaAnagraficheDaAltreSorgenti(condominio);
				if(esitoCompletaAnagrafiche.esito != EsitoOperazioneEnum.ok) {
					AggiungiSottoEsitoErrore("Completamento dati anagrafici da altre sorgenti", TipoErroreEnum.erroreImprevisto, "Errore nell'elaborazione " + esitoCompletaAnagrafiche.descrizione);
				}

				// If CompletaAnagraficheDaAltreSorgenti reached ElaboraMaritoMoglie,
				// _maritoEMoglieElaborati is already set and this call returns at once. It does
				// the work when there were no external rows.
				ApplicaGestioneMaritoMoglie(condominio);
				if(_request.TipoFileAna == SoftwareImportAnagraficheEnum.Danea_1) {
					ImportazioneTabelleMillesimaliDanea(condominio);
				} else if(_request.TipoFileAna == SoftwareImportAnagraficheEnum.Millesimo) {
					ImportazioneTabelleMillesimaliMillesimo(condominio);
					ImportazionePianoDeiContiMillesimo(condominio);
				}
			} catch(Exception e) {
				retVal.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, string.Format("Errore imprevisto in '{0}' - '{1}'", CUtility.GetFunzioneChiamante("LeggiFileCLPC"), e)));
			}
			return retVal;
		}
		/// <summary>
		/// Collects units whose subalterno appears on more than one unit row, pairs each with the
		/// names linked to rows of the same Id, and merges them. It runs once per import because of
		/// the flag, and only when CreaAncheAnagraficheMaritoMoglie is set.
		/// </summary>
		private void ApplicaGestioneMaritoMoglie(CCondominioCSV pCondominio) {
			if(_maritoEMoglieElaborati) {
				return;
			}
			if(!_request.CreaAncheAnagraficheMaritoMoglie) {
				return;
			}
			#region Gestione Marito Moglie
			foreach(var ui in this._listaUnitaImmobiliari) {
				var nProprietari = GetNumeroProprietariUI(ui);
				if(nProprietari > 1) {
					var nominativiLegClienti = GetNominativiAssociatiAllaUI(ui);
					_maritoEMoglieToWork.Add(new CMaritoEMoglieWork(ui, nominativiLegClienti));
				}
			}
			ElaboraMaritoMoglie(pCondominio);
			#endregion Gestione Marito Moglie
		}

		/// <summary>
		/// Husband/wife work items gathered by ApplicaGestioneMaritoMoglie and
		/// CompletaAnagraficheDaAltreSorgenti. ElaboraMaritoMoglie uses the first item for each
		/// unit Id.
		/// </summary>
		private List<CMaritoEMoglieWork> _maritoEMoglieToWork = new List<CMaritoEMoglieWork>();
		/// <summary>
		/// Pairs the unit row that triggered husband/wife handling with the names to merge for it;
		/// the second constructor wraps a single name in a list.
		/// </summary>
		private class CMaritoEMoglieWork {
			public CUnitaImmobiliareCSV UnitaImmobiliareOrigine { get; set; }
			public List<CNominativoCSV> NominativiDaUnire { get; set; } = new List<CNominativoCSV>();
			public CMaritoEMoglieWork(CUnitaImmobiliareCSV unitaImmobiliareOrigine, List<CNominativoCSV> nominativiDaUnire) {
				UnitaImmobiliareOrigine = unitaImmobiliareOrigine;
				NominativiDaUnire = nominativiDaUnire;
			}
			public CMaritoEMoglieWork(CUnitaImmobiliareCSV unitaImmobiliareOrigine, CNominativoCSV nominativoDaUnire) {
				UnitaImmobiliareOrigine = unitaImmobiliareOrigine;
				NominativiDaUnire = new List<CNominativoCSV> { nominativoDaUnire };
			}
		}

		private CNominativoCSV CercaNominativoInAnagraficheUlteriori(string pCodiceFiscale) {
			// Returns the first record with the same tax code, ignoring case. A record without a
			// CodiceFiscale matches nothing.
			return _request.AnagraficheUlteriori.FirstOrDefault(x => x.CodiceFiscale?.Equals(pCodiceFiscale, StringComparison.OrdinalIgnoreCase) == true);
		}

		/// <summary>
		/// Copies every contact field of the external record onto the stored one, empty values
		/// included, and keeps the stored tax code and Id. It then marks the record completed and
		/// processed. A null on either side changes nothing.
		/// </summary>
		private void AggiornaNominativo(CNominativoCSV pDaAggiornare, CNominativoCSV pNominativoEsterno) {
			if(pDaAggiornare == null) {
				return;
			}
			if(pNominativoEsterno == null) {
				return;
			}
			pDaAggiornare.Titolo = pNominativoEsterno.Titolo;
			pDaAggiornare.Cognome = pNominativoEsterno.Cognome;
			pDaAggiornare.Nome = pNominativoEsterno.Nome;
			pDaAggiornare.RagioneSociale = pNominativoEsterno.RagioneSociale;
			pDaAggiornare.PartitaIva = pNominativoEsterno.PartitaIva;
			pDaAggiornare.Indirizzo = pNominativoEsterno.Indirizzo;
			pDaAggiornare.NumeroCivico = pNominativoEsterno.NumeroCivico;
			pDaAggiornare.Cap = pNominativoEsterno.Cap;
			pDaAggiornare.Citta = pNominativoEsterno.Citta;
			pDaAggiornare.Provincia = pNominativoEsterno.Provincia;
			pDaAggiornare.CodiceNazione = pNominativoEsterno.CodiceNazione;
			pDaAggiornare.Email1 = pNominativoEsterno.Email1;
			pDaAggiornare.Email2 = pNominativoEsterno.Email2;
			pDaAggiornare.Tel1 = pNominativoEsterno.Tel1;
			pDaAggiornare.Tel2 = pNominativoEsterno.Tel2;
			pDaAggiornare.Tel3 = pNominativoEsterno.Tel3;
			pDaAggiornare.Fax = pNominativoEsterno.Fax;
			pDaAggiornare.Pec = pNominativoEsterno.Pec;
			pDaAggiornare.IndirizzoPostale = pNominativoEsterno.IndirizzoPostale;
			pDaAggiornare.NumeroCivicoPostale = pNominativoEsterno.NumeroCivicoPostale;
			pDaAggiornare.CapPostale = pNominativoEsterno.CapPostale;
			pDaAggiornare.CittaPostale = pNominativoEsterno.CittaPostale;
			pDaAggiornare.ProvinciaPostale = pNominativoEsterno.ProvinciaPostale;
			pDaAggiornare.CodiceNazionePostale = pNominativoEsterno.CodiceNazionePostale;
			pDaAggiornare.CompletatoDaSorgentiEsterne = true;
			pDaAggiornare.GiàElaborato = true;
			pDaAggiornare.Progressivo = pNominativoEsterno.Progressivo;
		}
		/// <summary>
		/// Gives the unit row the external record's identity fields and updates the name it links
		/// to through id_nominativo. It then marks the external record processed so the
		/// unlinked-names pass at the end of CompletaAnagraficheDaAltreSorgenti skips it.
		/// </summary>
		private void AggiornaDatiNominativoDellaUI(CUnitaImmobiliareCSV pUi, CNominativoCSV pNominativo) {
			if(pUi == null) {
				System.Diagnostics.Debugger.Break();
				return;
			}
			if(pNominativo == null) {
				System.Diagnostics.Debugger.Break();
				return;
			}
			pUi.cognome = pNominativo.Cognome;
			pUi.nome = pNominativo.Nome;
			pUi.ragione_sociale = pNominativo.RagioneSociale;
			pUi.partita_iva = pNominativo.PartitaIva;
			pUi.codice_fiscale = pNominativo.CodiceFiscale;
			pUi.Progressivo = pNominativo.Progressivo;

			CNominativoCSV nominativoESistente = CercaNominativoLegatoAllaUI(pUi);
			AggiornaNominativo(nominativoESistente, pNominativo);
			pNominativo.GiàElaborato = true;
		}
		/// <summary>
		/// Builds an extra unit row from pOrigine through AggiornaOggettoConReflection, then sets
		/// the percentages, the role and pNominativo's identity and flags it
		/// AggiuntaDaElaborazione. The row is returned, not added to any list.
		/// </summary>
		private CUnitaImmobiliareCSV CreaDaUiConPerc(CUnitaImmobiliareCSV pOrigine, string pPercentualeBil, string pPercentualeDet, string pPercentualeReg, string pCodiceRuoloObridex, CNominativoCSV pNominativo) {
			var uiDaAggiungere = new CUnitaImmobiliareCSV();
			CUtilityImportazione.AggiornaOggettoConReflection(uiDaAggiungere, pOrigine);
			uiDaAggiungere.percent_bil = pPercentualeBil;
			uiDaAggiungere.percent_det = pPercentualeDet;
			uiDaAggiungere.percent_reg = pPercentualeReg;
			uiDaAggiungere.ruolo = pCodiceRuoloObridex;

			uiDaAggiungere.id_nominativo = pNominativo.Id;
			uiDaAggiungere.cognome = pNominativo.Cognome;
			uiDaAggiungere.nome = pNominativo.Nome;
			uiDaAggiungere.ragione_sociale = pNominativo.RagioneSociale;
			uiDaAggiungere.partita_iva = pNominativo.PartitaIva;
			uiDaAggiungere.codice_fiscale = pNominativo.CodiceFiscale;
			uiDaAggiungere.AggiuntaDaElaborazione = true;
			return uiDaAggiungere;
		}
		/// <summary>
		/// Each name gets an Id, is registered and marked processed, and gets a copy of uiOrigine
		/// queued in listaDaAggiungereUI. The rows go to a separate list because the caller is
		/// still enumerating _listaUnitaImmobiliari, which cannot be changed during a foreach.
		/// </summary>
		private void AggiungiNominativiEUiPerRuolo(List<CNominativoCSV> nominativiPerRuolo, string pPercentualeBil, string pPercentualeDet, string pPercentualeReg, string ruoloObridex, List<CNominativoCSV> listaNominativi, List<CUnitaImmobiliareCSV> listaDaAggiungereUI, CUnitaImmobiliareCSV uiOrigine) {
			foreach(var nominativo in nominativiPerRuolo) {
				CreaIdEAggiuntiNominativo(nominativo);
				nominativo.GiàElaborato = true;
				var uiDaAggiungere = CreaDaUiConPerc(uiOrigine, pPercentualeBil, pPercentualeDet, pPercentualeReg, ruoloObridex, nominativo);
				uiDaAggiungere.AggiuntaDaElaborazione = true;
				listaDaAggiungereUI.Add(uiDaAggiungere);
			}
		}
		/// <summary>
		/// Zeroes percent_bil on every row that shares the unit's Id and leaves the det and reg
		/// shares, so the merged row added next carries the whole budget share.
		/// </summary>
		private void AzzeraPerBilancioSuUI(CUnitaImmobiliareCSV pUI) {
			var lst = _listaUnitaImmobiliari.Where(u => u.Id == pUI.Id).ToList();
			foreach(var unita in lst) {
				unita.percent_bil = "0";
			}
		}
		/// <summary>
		/// Uses only the first work item for each unit Id. With one name, the unit's rows lose
		/// their budget share and a PR row for that name gets bil 100, det 0 and reg 0. With
		/// several names the same happens for a combined name, so holders A and B give "A - B".
		/// With no names nothing happens. The flag then stops any later pass.
		/// </summary>
		private void ElaboraMaritoMoglie(CCondominioCSV pCondominio) {
			if(!_maritoEMoglieElaborati) {
				foreach(var ui in _maritoEMoglieToWork.GroupBy(x => x.UnitaImmobiliareOrigine?.Id).Select(g => g.First()).ToList()) {
					if(ui.NominativiDaUnire.Count == 1) {
						AzzeraPerBilancioSuUI(ui.UnitaImmobiliareOrigine);
						CreaIdEAggiuntiNominativo(ui.NominativiDaUnire[0]);
						ui.NominativiDaUnire[0].GiàElaborato = true;
						var uiDaAggiungere = CreaDaUiConPerc(ui.UnitaImmobiliareOrigine, "100", "0", "0", "PR", ui.NominativiDaUnire[0]);
						this._listaUnitaImmobiliari.Add(uiDaAggiungere);
					} else {
						CNominativoCSV nominativoCumulativo = null;
						if(ui.NominativiDaUnire.Count > 1) {
							AzzeraPerBilancioSuUI(ui.UnitaImmobiliareOrigine);
							nominativoCumulativo = GeneraNominativoCumulativo(ui.NominativiDaUnire, pCondominio);
							var uiDaAggiungere = CreaDaUiConPerc(ui.UnitaImmobiliareOrigine, "100", "0", "0", "PR", nominativoCumulativo);
							this._listaUnitaImmobiliari.Add(uiDaAggiungere);
						}
					}
				}
				_maritoEMoglieElaborati = true;
			}
		}
		/// <summary>
		/// Merges the request's extra anagraphics into the names and unit rows built from the file.
		/// It updates by tax code, fills location from a single owner record, queues co-owner and
		/// tenant rows, collects husband/wife work and merges it. Unmatched records are then added
		/// as standalone names. With no extra rows nothing changes.
		/// </summary>
		private CEsitoOperazione CompletaAnagraficheDaAltreSorgenti(CCondominioCSV pCondominio) {
			CEsitoOperazione retVal = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");
			try {
				if(_request.AnagraficheUlteriori == null || _request.AnagraficheUlteriori.Count == 0) {
					return retVal;
				}

				#region Aggiorno tabella nominalitivi
				// Matching is by tax code ignoring case, and the first record wins; the stored
				// name keeps its Id but takes all the contact data.
				foreach(var nome in this._listaNominativi) {
					var nominativoESistente = CercaNominativoInAnagraficheUlteriori(nome.CodiceFiscale);
					if(nominativoESistente != null) {
						AggiornaNominativo(nome, nominativoESistente);
					}
				}
				#endregion Aggiorno tabella nominativi

				var listaNuoveUI = new List<CUnitaImmobiliareCSV>();
				foreach(var ui in this._listaUnitaImmobiliari) {
					#region Aggiorno tabella unità immobiliari
					// A unit whose tax code matches a record takes that record's identity and
					// updates its linked name.
					var nominativoESistente = CercaNominativoInAnagraficheUlteriori(ui.codice_fiscale);
					if(nominativoESistente != null) {
						AggiornaDatiNominativoDellaUI(ui, nominativoESistente);
					}
					#endregion Aggiorno tabella unità immobiliari

					#region Importo le UI ULTERIORE COME PROPRIETARIO
					// Owner records ("Pr" in any case) for this unit share its sezione, foglio,
					// particella and extension and list its subalterno.
					var nominativiPerRuoloPrinc = GetNominativiPerSub(_request.AnagraficheUlteriori, ui, "Pr");
					#region Popolo i dati mancanti della UI
					var nProprietari = GetNumeroProprietariUI(ui);
					// The owner record's identity is used only when the subalterno has a single
					// unit row and a single owner record with a company name; several holders are
					// left to husband/wife handling.
					if(nProprietari == 1 && nominativiPerRuoloPrinc.Count == 1) {  //nominativi con lo stesso subalterno, prendo il solo proprietario come riferimento
						if(!String.IsNullOrEmpty(nominativiPerRuoloPrinc[0].RagioneSociale)) {
							AggiornaDatiNominativoDellaUI(ui, nominativiPerRuoloPrinc[0]);
						}
					}

					#region Marito Moglie
					// Work collected here before the merge below makes ApplicaGestioneMaritoMoglie
					// return early afterwards. What is queued depends on how many owner records
					// matched: a single owner record, the unit's own linked names when none
					// matched, or all matched records.
					if(_request.CreaAncheAnagraficheMaritoMoglie && nProprietari > 1 && !_maritoEMoglieElaborati) {
						if(nominativiPerRuoloPrinc.Count == 1) {
							_maritoEMoglieToWork.Add(new CMaritoEMoglieWork(ui, nominativiPerRuoloPrinc[0]));
						} else if(nominativiPerRuoloPrinc == null || nominativiPerRuoloPrinc.Count == 0) {   //unità immobiliare al nostro legale che non è presente nel CLPC
							var nominativiLegClienti = GetNominativiAssociatiAllaUI(ui);
							_maritoEMoglieToWork.Add(new CMaritoEMoglieWork(ui, nominativiLegClienti));
						} else {
							_maritoEMoglieToWork.Add(new CMaritoEMoglieWork(ui, nominativiPerRuoloPrinc));
						}
					}
					#endregion Marito Moglie

					// A single owner record also sets building, floor, stair and interno where it
					// gives them; Progressivo is copied even when empty.
					if(nominativiPerRuoloPrinc.Count == 1) {
						var nominativo = nominativiPerRuoloPrinc[0];
						if(!String.IsNullOrEmpty(nominativo.Edificio)) {
							ui.cod_edificio = nominativo.Edificio;
							ui.nome_edificio = "Edificio " + ui.cod_edificio;						}
						if(!String.IsNullOrEmpty(nominativo.Piano)) {
							ui.piano = nominativo.Piano;
						}
						if(!String.IsNullOrEmpty(nominativo.Scala)) {
							ui.cod_scala = nominativo.Scala;
							ui.nome_scala = "Scala " + ui.cod_scala;
						}
						if(!String.IsNullOrEmpty(nominativo.Interno)) {
							ui.interno = nominativo.Interno;
						}
						ui.Progressivo = nominativo.Progressivo;
					}
					#endregion Popolo i dati mancanti della UI

					#endregion Importo le UI ULTERIORE COME PROPRIETARIO

					#region Importo le UI ULTERIORE COME CO-PROPRIETARIO
					var nominativiPerRuoloCO = GetNominativiPerSub(_request.AnagraficheUlteriori, ui, "Co");
					// A unit with several rows, one per owner, gets its co-owner and tenant rows once.
					bool ruoliGiàAggiunti = listaNuoveUI.Any(x => x.Id == ui.Id);

					if(nominativiPerRuoloCO.Count > 0 && !ruoliGiàAggiunti) {
						// Co-owners are added as PR rows with 0 in all three percentages, and
						// tenants below as IN rows with 100 in all three. Both are added once per
						// unit Id.
						AggiungiNominativiEUiPerRuolo(nominativiPerRuoloCO, "0", "0", "0", "PR", _listaNominativi, listaNuoveUI, ui);
					}
					#endregion Importo le UI ULTERIORE COME CO-PROPRIETARIO

					#region Importo le UI ULTERIORE COME INQUILINO
					var nominativiPerRuoloIN = GetNominativiPerSub(_request.AnagraficheUlteriori, ui, "In");
					if(nominativiPerRuoloIN.Count > 0 && !ruoliGiàAggiunti) {
						AggiungiNominativiEUiPerRuolo(nominativiPerRuoloIN, "100", "100", "100", "IN", _listaNominativi, listaNuoveUI, ui);
					}
					#endregion Importo le UI ULTERIORE COME INQUILINO
				}

				// Queued rows join the list only after the loop, because adding during the foreach
				// would throw.
				foreach(var _ in listaNuoveUI) {
					this._listaUnitaImmobiliari.Add(_);
				}

				// Merging runs here, with the work collected above and after the new rows are in
				// the list.
				ElaboraMaritoMoglie(pCondominio);

				#region Completo nominativi non collegati a nessuna UI come normali nominativi
				// External records not marked processed are deduplicated by ChiaveUnivoca and
				// become names with Ids, so they still appear in the names CSV.
				var nominativiNonCollegatiNecessariaPerObridex = _request.AnagraficheUlteriori.Where(x => !x.GiàElaborato).GroupBy(x => x.ChiaveUnivoca).Select(g => g.First()).ToList();
				foreach(var nominativo in nominativiNonCollegatiNecessariaPerObridex) {
					CreaIdEAggiuntiNominativo(nominativo);
				}
				#endregion Completo nominativi non collegati a nessuna UI come normali nominativi
			} catch(Exception e) {
				retVal.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, string.Format("Errore imprevisto in '{0}' - '{1}'", CUtility.GetFunzioneChiamante("CompletaAnagraficheDaAltreSorgenti"), e)));
			}
			return retVal;
		}

		/// <summary>
		/// Restituisce i nominativi collegati alle unità immobiliari che hanno lo stesso id della UI indicata
		/// </summary>
		/// <param name="pUiSorgente"></param>
		private List<CNominativoCSV> GetNominativiAssociatiAllaUI(CUnitaImmobiliareCSV pUiSorgente) {

			List<CNominativoCSV> retVal = new List<CNominativoCSV>();
			if(pUiSorgente == null) {
				return retVal;
			}
			var idUi = pUiSorgente.Id;
			// Gives one entry per unit row with this Id whose id_nominativo finds a name, so a
			// name linked from two rows appears twice.
			var unitaConQuestoId = this._listaUnitaImmobiliari.Where(u => u.Id == idUi).ToList();
			foreach(var ui in unitaConQuestoId) {
				var nominativo = _listaNominativi.FirstOrDefault(n => n.Id == ui.id_nominativo);
				if(nominativo != null) {
					retVal.Add(nominativo);
				}
			}
			return retVal;
		}

		/// <summary>
		/// Builds one name for several holders: non-empty company names joined with " - ". The
		/// address is the first holder's when all five address fields match ignoring case, with
		/// nulls matching nulls; otherwise it is the condominium's. Subalterno comes from the first
		/// holder, and the name is registered with an Id. Null or empty input returns null.
		/// </summary>
		private CNominativoCSV GeneraNominativoCumulativo(List<CNominativoCSV> pNominativi, CCondominioCSV pCondominio) {
			if(pNominativi == null || pNominativi.Count == 0) {
				return null;
			}
			CNominativoCSV retVal = new CNominativoCSV();
			retVal.RagioneSociale = string.Join(" - ", pNominativi.Where(n => !string.IsNullOrEmpty(n.RagioneSociale)).Select(n => n.RagioneSociale));
			var indirizzo = pNominativi?.First().Indirizzo;
			var numeroCivico = pNominativi?.First().NumeroCivico;
			var cap = pNominativi?.First().Cap;
			var citta = pNominativi?.First().Citta;
			var provincia = pNominativi?.First().Provincia;
			var tuttiUguali =
				pNominativi.All(n =>
					 string.Equals(n.Indirizzo, indirizzo, StringComparison.OrdinalIgnoreCase) &&
					 string.Equals(n.NumeroCivico, numeroCivico, StringComparison.OrdinalIgnoreCase) &&
					 string.Equals(n.Cap, cap, StringComparison.OrdinalIgnoreCase) &&
					 string.Equals(n.Citta, citta, StringComparison.OrdinalIgnoreCase) &&
					 string.Equals(n.Provincia, provincia, StringComparison.OrdinalIgnoreCase)
			);
			if(tuttiUguali) {
				retVal.Indirizzo = indirizzo;
				retVal.NumeroCivico = numeroCivico;
				retVal.Cap = cap;
				retVal.Citta = citta;
				retVal.Provincia = provincia;
			} else {
				retVal.Indirizzo = pCondominio.indirizzo;
				retVal.NumeroCivico = pCondominio.civico;
				retVal.Cap = pCondominio.cap;
				retVal.Citta = pCondominio.comune;
				retVal.Provincia = pCondominio.sigla_provincia;
			}

			retVal.Subalterno = pNominativi.ToArray()[0].Subalterno;

			CreaIdEAggiuntiNominativo(retVal);
			return retVal;
		}
		/// <summary>
		/// Returns records whose role equals pRuolo ignoring case, whose sezione, foglio,
		/// particella and extension equal the unit's ignoring case, and which list a subalterno
		/// equal to the unit's after trimming. A record listing subs 3 and 4 matches both units.
		/// </summary>
		private List<CNominativoCSV> GetNominativiPerSub(List<CNominativoCSV> pNominativi, CUnitaImmobiliareCSV ui, string pRuolo) {
			return pNominativi.Where(x => x.Ruolo.ToLower() == pRuolo.ToLower() && x.sezione.Equals(ui.sezione, StringComparison.OrdinalIgnoreCase) && x.foglio.Equals(ui.foglio, StringComparison.OrdinalIgnoreCase) && x.particella.Equals(ui.particella, StringComparison.OrdinalIgnoreCase) && x.est_particella.Equals(ui.est_particella, StringComparison.OrdinalIgnoreCase) && x.Subalterni.Any(s => s.Trim().Equals(ui.sub.Trim(), StringComparison.OrdinalIgnoreCase))).ToList();
		}

		/// <summary>
		/// Counts unit rows whose trimmed subalterno equals this unit's ignoring case, without
		/// comparing other coordinates or role. An empty subalterno gives 0, and two holder rows on
		/// one subalterno give 2.
		/// </summary>
		private int GetNumeroProprietariUI(CUnitaImmobiliareCSV ui) {
			return _listaUnitaImmobiliari.Count(x => !string.IsNullOrEmpty(ui.sub) && x.sub != null && x.sub.Trim().Equals(ui.sub.Trim(), StringComparison.OrdinalIgnoreCase));
		}

		private CNominativoCSV CercaNominativoLegatoAllaUI(CUnitaImmobiliareCSV ui) {
			return _listaNominativi.FirstOrDefault(x => x.Id == ui.id_nominativo);
		}

		/// <summary>
		/// Sums every row's expense, then sets thousandths and shares for each group with the same
		/// five coordinates and role and a positive expense. A row's share is its expense over the
		/// group's, times 100, so 300 and 100 give 75 and 25. A sum more than 1 away from 100 warns
		/// and keeps those shares. A smaller gap goes to DistribuisciDifferenza, and a warning
		/// follows if the sum still misses 100.
		/// </summary>
		private CEsitoOperazione CalcolaPercentualiProprietaUI() {
			CEsitoOperazione retVal = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");
			try {
				decimal sommaDella = 0;
				foreach(var ui in _listaUnitaImmobiliari) {
					sommaDella = sommaDella + ui.importo_spesa;
				}
				if(CIstanzaScraping.modalitaDebug) {
					this.esitoOperazione.AggiungiEsitoSoggetto("Totale", EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "Spesa complessiva = " + sommaDella.ToString("N"), true, "", OperazioneSuFileEnum.Apri);
				}

				var result = _listaUnitaImmobiliari
									.GroupBy(unita => new
										{
											unita.sezione,
											unita.foglio,
											unita.particella,
											unita.est_particella,
											unita.sub,
											unita.ruolo
										})
					.Select(gruppo => new
					{
						sezione = gruppo.Key.sezione,
						foglio = gruppo.Key.foglio,
						particella = gruppo.Key.particella,
						est_particella = gruppo.Key.est_particella,
						sub = gruppo.Key.sub,
						ruolo = gruppo.Key.ruolo,
						totale_spesa_ui = gruppo.Sum(unita => unita.importo_spesa)
					}).ToList();
				// Each unit's expense over all its rows, whatever the role, for its thousandths.
				var spesePerUI = _listaUnitaImmobiliari.ToLookup(x => (x.sezione, x.foglio, x.particella, x.est_particella, x.sub), x => x.importo_spesa);
				foreach(var uicat in result) {
					string unitaImmobiliareCatastale = uicat.sezione + "/" + uicat.foglio + "/" + uicat.particella + "/" + uicat.est_particella + "/" + uicat.sub;
					if(CIstanzaScraping.modalitaDebug) {
						this.esitoOperazione.AggiungiEsitoSoggetto(unitaImmobiliareCatastale, EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "Spesa complessiva per UI " + unitaImmobiliareCatastale + " = " + uicat.totale_spesa_ui.ToString("N"), true, "", OperazioneSuFileEnum.Apri);
					}
					if(uicat.totale_spesa_ui > 0) {
						var dettagliUnita = _listaUnitaImmobiliari.Where(
							x => x.sezione.Equals(uicat.sezione) &&
							x.foglio.Equals(uicat.foglio) &&
							x.particella.Equals(uicat.particella) &&
							x.est_particella.Equals(uicat.est_particella) &&
							x.sub.Equals(uicat.sub) &&
							x.ruolo.Equals(uicat.ruolo)).ToList();

						// Thousandths are the unit's expense over all its rows, whatever the role,
						// as a share of the total expense over all units. A spend of 250 out of a
						// total of 10000 gives 25 thousandths. They are written only on the first
						// row with these coordinates, through RiportaMillesimiUI.
						decimal millesimiUI = (spesePerUI[(uicat.sezione, uicat.foglio, uicat.particella, uicat.est_particella, uicat.sub)].Sum() / sommaDella) * 1000;
						RiportaMillesimiUI(uicat.sezione, uicat.foglio, uicat.particella, uicat.est_particella, uicat.sub, millesimiUI);
						decimal percentualiTotali = 0;
						foreach(var unita in dettagliUnita) {
							unita.percentuale_proprieta = (unita.importo_spesa / uicat.totale_spesa_ui) * 100;
							percentualiTotali += unita.percentuale_proprieta;
							RiportaPercentualiProprietaSuObridex(unita);
						}
						if(percentualiTotali != 100) {

							if(Math.Abs(100 - percentualiTotali) > 1) {
								AggiungiSottoEsitoWarning("Calcolo percentuali proprietà", TipoErroreEnum.erroreImprevisto, "Errore nel calcolo delle percentuali di proprietà per l'unità catastale " + uicat.sezione + " " + uicat.foglio + " " + uicat.particella + " " + uicat.est_particella + " " + uicat.sub + " " + string.Format("la somma delle percentuali di proprietà è {0} invece di 100", percentualiTotali));
								continue;
							}
							var nuovePerc = CUtilityImportazione.DistribuisciDifferenza(dettagliUnita.Select(x => x.percentuale_proprieta).ToList(), 100, 2);
							//assegno nuove percentuali calcolate
							for(int i = 0; i < nuovePerc.Count; i++) {
								dettagliUnita[i].percentuale_proprieta = nuovePerc[i];
								RiportaPercentualiProprietaSuObridex(dettagliUnita[i]);
							}
							decimal percRielBilancio = dettagliUnita.Sum(x => x.percentuale_proprieta);
							if(percRielBilancio != 100) {
								AggiungiSottoEsitoWarning("Calcolo percentuali proprietà", TipoErroreEnum.erroreImprevisto, "Errore nel calcolo delle percentuali di proprietà per l'unità catastale " + uicat.sezione + " " + uicat.foglio + " " + uicat.particella + " " + uicat.est_particella + " " + uicat.sub + " " + string.Format("la somma delle percentuali di proprietà è {0}% invece di 100%", percRielBilancio));
							}
						}
					}
				}
			} catch(Exception e) {
				retVal.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, string.Format("Errore imprevisto in '{0}' - '{1}'", CUtility.GetFunzioneChiamante("CalcolaPercentualiProprietaUI"), e)));
			}
			return retVal;

			/// <summary>
			/// setto le proprietà obridex
			/// </summary>
			/// <param name="pUnita"></param>
			void RiportaPercentualiProprietaSuObridex(CUnitaImmobiliareCSV pUnita) {
				pUnita.percent_reg = FormattaDecimal(pUnita.percentuale_proprieta);
				pUnita.percent_det = pUnita.percent_reg;
				pUnita.percent_bil = pUnita.percent_reg;
			}
			/// <summary>
			/// setto i millesimi sulla prima unità con le coordinate catastali indicate
			/// </summary>
			void RiportaMillesimiUI(string pSezione, string pFoglio, string pParticella, string pEstParticella, string pSubalterno, decimal pMillesimiUI) {
				// Thousandths go on the first row with exactly these coordinates, whatever its
				// role; the unit's other rows keep their own mill_pr.
				var unita = _listaUnitaImmobiliari.Where(
					x => x.sezione == pSezione &&
					x.foglio == pFoglio &&
					x.particella == pParticella &&
					x.est_particella == pEstParticella &&
					x.sub == pSubalterno).FirstOrDefault();
				if(unita != null) {
					unita.mill_pr = FormattaDecimal(pMillesimiUI);
				}
			}

		}

		/// <summary>
		/// Appends an "INI" fiscal year running from 1 January to 31 December of the condominium's
		/// reference year, which is set to the current year when it is 0. In "dd/MM/yyyy" the '/'
		/// is the current culture's date separator. An invalid year makes the DateTime constructor
		/// throw, and an error is returned.
		/// </summary>
		private CEsitoOperazione CreaEsercizio(CCondominioCSV pCondominio) {
			CEsitoOperazione retVal = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");
			try {
				if(pCondominio.anno_riferimento == 0) {
					pCondominio.anno_riferimento = DateTime.Now.Year;
				}
				CEsercizioCSV esercizio = new CEsercizioCSV {
					id_condominio = pCondominio.codice,
					TipoEs = "INI",
					NomeBreve = "INIZIALE",
					NomeEsteso = "INIZIALE",
					DataInizio = new DateTime(pCondominio.anno_riferimento, 1, 1).ToString("dd/MM/yyyy"),
					DataFine = new DateTime(pCondominio.anno_riferimento, 12, 31).ToString("dd/MM/yyyy")
				};

				AssegnaCodiceEsercizio(esercizio);

				_listaEsercizi.Add(esercizio);
			} catch(Exception e) {
				retVal.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, string.Format("Errore imprevisto in '{0}' - '{1}'",CUtility.GetFunzioneChiamante("CreaEsercizio"), e)));
			}
			return retVal;
		}

		/// <summary>
		/// Crea il nominativo collegato all'unità immobiliare, o aggiorna quello esistente con lo stesso codice fiscale
		/// </summary>
		/// <param name="pUI"></param>
		/// <returns>Esito con il nominativo, errore se manca il codice fiscale</returns>
		private CEsitoOperazione<CNominativoCSV> CreaNominativoDaUI(CUnitaImmobiliareCSV pUI) {
			// An empty tax code fails at once. An existing name with exactly the same tax code
			// (case-sensitive) is updated from the new values after the new object takes its Id;
			// otherwise the new name is registered with an Id. In both cases the returned object
			// is the new one, carrying the stored record's Id.
			try {
				var nominativo = new CNominativoCSV {
					CodiceFiscale = pUI.codice_fiscale,
					Cognome = pUI.cognome,
					Nome = pUI.nome,
					RagioneSociale = pUI.ragione_sociale,
					PartitaIva = pUI.partita_iva,
					Subalterno = pUI.sub
				};
				if(string.IsNullOrEmpty(nominativo.CodiceFiscale)) {
					return CEsitoOperazione<CNominativoCSV>.CreaEsitoErrore("Codice fiscale non valorizzato");
				}
				var nominativoEsistente = _listaNominativi.FirstOrDefault(x => x.CodiceFiscale.Equals(nominativo.CodiceFiscale));
				if(nominativoEsistente == null) {
					CreaIdEAggiuntiNominativo(nominativo);

				} else {
					nominativo.Id = nominativoEsistente.Id;
					CUtilityImportazione.AggiornaOggettoConReflection(nominativoEsistente, nominativo);
				}
				return CEsitoOperazione<CNominativoCSV>.CreaEsitoOK(nominativo);
			} catch(Exception e) {
				return CEsitoOperazione<CNominativoCSV>.CreaEsitoErrore(string.Format("Errore imprevisto in {0} - '{1}'",CUtility.GetFunzioneChiamante("CreaNominativoDaUI"), e));
			}
		}

		/// <summary>
		/// Builds the foglio for the cadastre request. With both parts, a sezione that
		/// CComuneObridex knows as a municipality code gives only the foglio; otherwise the result
		/// is "sezione/foglio", for example "B/12". With one part that part is used, and with none
		/// the result is empty.
		/// </summary>
		private string GetFoglioCatastoPerVerifica(CUnitaImmobiliareCSV ui) {
			if(!string.IsNullOrEmpty(ui.sezione) && !string.IsNullOrEmpty(ui.foglio)) {
				var comune = CComuneObridex.GetComuneDaCatastale(ui.sezione);
				if(comune != null) {
					return ui.foglio ?? "";
				} else {
					return ui.sezione + "/" + ui.foglio;
				}
			} else if(!string.IsNullOrEmpty(ui.foglio)) {
				return ui.foglio ?? "";
			} else if(!string.IsNullOrEmpty(ui.sezione)) {
				return ui.sezione ?? "";
			} else {
				return string.Empty;
			}
		}

		private string GetParticellaCatastoPerVerifica(CUnitaImmobiliareCSV ui) {
			// Particella "0000" counts as missing. Particella 45 with extension 2 gives "45/2",
			// and either part alone is sent by itself.
			var _ui_particella = ui.particella == "0000" ? "" : ui.particella;
			if(!string.IsNullOrEmpty(_ui_particella) && !string.IsNullOrEmpty(ui.est_particella)) {
				return _ui_particella + "/" + ui.est_particella;
			} else if(!string.IsNullOrEmpty(_ui_particella)) {
				return _ui_particella ?? "";
			} else if(!string.IsNullOrEmpty(ui.est_particella)) {
				return ui.est_particella ?? "";
			} else {
				return string.Empty;
			}
		}

		/// <summary>
		/// Completa cognome e nome di unità immobiliari e nominativi con i dati restituiti dalla verifica catasto
		/// </summary>
		/// <param name="esitoVerifica"></param>
		private void CompletaDatiAnagraficiDaEsitiCatasto(CEsitoOperazione esitoVerifica) {
			// Reads only sub-results whose datoAggiuntivo is a List<CRigaTabellaCatasto>. For each
			// row with a tax code, every unit row with exactly that code takes its surname and
			// name, with ragione_sociale set to "surname name". The linked name gets the same
			// values, and both are flagged as completed from the cadastre.
			foreach(CEsitoSoggetto es in esitoVerifica.listaEsitiSoggetti) {
				if(es.datoAggiuntivo != null) {
					List<CRigaTabellaCatasto> listaTabellaCatasto = es.datoAggiuntivo as List<CRigaTabellaCatasto>;
					if(listaTabellaCatasto != null) {
						foreach(var riga in listaTabellaCatasto) {
							var uis = _listaUnitaImmobiliari != null ? _listaUnitaImmobiliari.Where(c => c.codice_fiscale == riga.codice_fiscale).ToList() : null;
							if(!string.IsNullOrEmpty(riga.codice_fiscale)) {
								if(uis != null) {
									foreach(var ui in uis) {
										ui.cognome = riga.cognome;
										ui.nome = riga.nome;
										ui.ragione_sociale = ui.cognome + " " + ui.nome;
										ui.CompletatoDaCatastoAdE = true;
										//anagrarfiche
										var nominativo = this._listaNominativi.FirstOrDefault(n => n.Id == ui.id_nominativo);
										if(nominativo!= null) {
											nominativo.Cognome = riga.cognome;
											nominativo.Nome = riga.nome;
											nominativo.RagioneSociale = nominativo.Cognome + " " + nominativo.Nome;   //anche se non corretto riusciamo a recuperare un mastro cond.in, le anagrafiche complete del gestionale secondario verranno recuperate quando catasto non avrà fornito l'indirizzo
											nominativo.CompletatoDaCatastoAdE = true;
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gives the unit's name, found by exact tax code, the address of the unit's condominium
		/// and country IT. Units without a tax code are skipped, and names already completed from
		/// external sources keep their address.
		/// </summary>
		private void AssegnaIndirizzoCondominioANominativo(CUnitaImmobiliareCSV ui) {
			if(string.IsNullOrEmpty(ui.codice_fiscale)) {
				return;
			}
			var nominativo = this._listaNominativi.FirstOrDefault(x => x.CodiceFiscale == ui.codice_fiscale);
			if(nominativo.CompletatoDaSorgentiEsterne) {
				return;
			}
			var condominio = _listaCondomini.FirstOrDefault(x => x.codice == ui.id_condominio);

			if(condominio == null || nominativo == null) {
				SegnalaAnomalia("In 'AssegnaIndirizzoCondominioANominativo' non trovato condominio e/o nominativo");
				return;
			}
			nominativo.Indirizzo = condominio.indirizzo;
			nominativo.NumeroCivico = condominio.civico;
			nominativo.Cap = condominio.cap;
			nominativo.Citta = condominio.comune;
			nominativo.Provincia = condominio.provincia;
			nominativo.CodiceNazione = "IT";
		}
		/// <summary>
		/// Utilzza il gestore siatel per verifica UI su catasto AE inserendoli nella lista delle UI
		/// </summary>
		/// <returns></returns>
		private async Task<CEsitoOperazione> CompletaUnitaImmobiliariTramiteCatastoAdE() {
			CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "Verifica con catasto Ade");
			try {
				// Builds one request per condominium, listing unit rows whose tax code is valid
				// and does not start with "XX", the prefix of the codes made by getCfSconosciuto.
				List<CDatiCatastali_Richiesta> listaRichieste = new List<CDatiCatastali_Richiesta>();
				foreach(var condominio in this._listaCondomini) {
					CDatiCatastali_Richiesta richiesta = new CDatiCatastali_Richiesta {
						id_condominio = condominio.codice,
						cf_condominio = condominio.c_fisc
					};
					listaRichieste.Add(richiesta);
					foreach(var unitaIm in this._listaUnitaImmobiliari) {
						if(unitaIm.codice_fiscale != null && !unitaIm.codice_fiscale.StartsWith("XX") && CUtility.VerificaCodiceFiscale(unitaIm.codice_fiscale)) {
							CDatiCatastaliUI_Richiesta cui = new CDatiCatastaliUI_Richiesta {
								id_richiesta = unitaIm.GetChiave(),
								codice_catastale_comune = condominio.codice_catastale_comune ?? "",
								cf_proprietario = unitaIm.codice_fiscale != null ? unitaIm.codice_fiscale.Trim() : "",
								sezione = unitaIm.sezione ?? "",
								foglio = GetFoglioCatastoPerVerifica(unitaIm) ?? "",
								particella = GetParticellaCatastoPerVerifica(unitaIm) ?? "",
								sub = unitaIm.sub ?? "",
								tipoUnita = unitaIm.tipo_cat ?? "",
                                sigla_provincia = condominio.sigla_provincia ?? "",
								percentuale_proprieta = unitaIm.percentuale_proprieta
							};
							richiesta.listaUI.Add(cui);
						}
					}
				}
				var percorsoCompleto = Path.Combine(GetCartellaExportCSV(), _nomeFileJsonVerificaCatasto);

				// Without a user name the check is skipped with a warning before any call to the
				// cadastre service.
				if(string.IsNullOrEmpty(loginData.UserName)) {
					esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.avviso, TipoErroreEnum.nonDefinito, "Impossibile effettuare verifiche catasto con AdE senza dati di login."));
					return esito;
				}
				// Browser, license, cancellation and progress settings come from the base class.
				// The per-subject results feed CompletaDatiAnagraficiDaEsitiCatasto, and each is
				// then copied as a sub-result carrying its subject identifier.
				CEsitoOperazione esitoVerificaCatasto = await gestoreDatiCatastali.EffettuaVerifica(loginData.UserName, loginData.Password, loginData.CodicePin, loginData.CodiceSegreto, listaRichieste, cancellationToken, CodiceLicenza, PasswordLicenza, AttivaVerificaLicenza, MostraBrowser, this.progress);
				CompletaDatiAnagraficiDaEsitiCatasto(esitoVerificaCatasto);

				foreach(var v in esitoVerificaCatasto.listaEsitiSoggetti) {
					esito.AggiungiSottoEsito(new CEsitoOperazione(v.esito, v.descrizione) { identificativo = v.identificativoSoggetto });
				}
				esito.AggiungiSottoEsito(esitoVerificaCatasto);
			} catch(Exception e) {
				esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, string.Format("Errore imprevisto in '{0}' - '{1}'", CUtility.GetFunzioneChiamante("CompletaUnitaImmobiliariTramiteCatastoAdE"), e)));
			}
			return esito;
		}

		/// <summary>
		/// Reads a fixed-width field by 1-based start and length and trims it, so (row, 245, 11)
		/// reads the characters at indexes 244 to 254. A line too short for the field makes
		/// Substring throw, which ends the caller's loop through its catch.
		/// </summary>
		private string ValoreCampo(string pRiga, int pPosizioneInizio, int pLunghezza) {
			return pRiga.Substring(pPosizioneInizio - 1, pLunghezza).Trim();
		}

		/// <summary>
		/// Formats with five decimals, a comma separator and no grouping, so 1234.5 gives
		/// "1234,50000"; the CSV percent and thousandth fields hold this text.
		/// </summary>
		private string FormattaDecimal(decimal pValore) {
			NumberFormatInfo nfi = new CultureInfo("it-IT").NumberFormat;
			nfi.NumberDecimalSeparator = ",";
			nfi.NumberGroupSeparator = "";
			nfi.NumberDecimalDigits = 5;
			return pValore.ToString("N", nfi);
		}
		
		/// <summary>
		/// Zips today's export folder into the work folder, naming the archive from the given
		/// condominium's tax code and today's date as yyyyMMdd. A failure throws. On success the
		/// folder goes into datoAggiuntivo and the archive path into fileProdotto.
		/// </summary>
		private void ZippaIlFile(CCondominioCSV condominio) {
			string cartellaLavoro = GetCartellaLavoro();
			string folder = GetCartellaExportCSV();
			string outputPath = Path.Combine(cartellaLavoro, condominio.c_fisc + "_ImportObridex_" + DateTime.Now.ToString("yyyyMMdd") + ".zip");
			CEsitoOperazione esitoCreaZip = CUtilityImportazione.CreaZipDaCartella(folder, outputPath, true);

			if(esitoCreaZip.esito != EsitoOperazioneEnum.ok) {
				throw new Exception("Errore nella creazione del file zip " + esitoCreaZip.descrizione);
			} else {
				this.esitoOperazione.datoAggiuntivo = folder;
				this.esitoOperazione.fileProdotto = outputPath;
				this.esitoOperazione.AggiungiEsitoSoggetto("File CLPC", this.esitoOperazione.esito, TipoErroreEnum.nonDefinito, "File csv per importazione dati generati con successo", false, outputPath, OperazioneSuFileEnum.Apri);
			}
		}
	}
}
