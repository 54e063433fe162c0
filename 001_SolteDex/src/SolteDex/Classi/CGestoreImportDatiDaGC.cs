/*
 * Reads a SQLite database of condominium data and turns it into six semicolon-separated CSV files
 * in an output folder. EffettuaImportazione checks authorization, builds the connection and
 * validates the paths and the database. It then runs EseguiImportazione through the base class's
 * cancellable-operation helper. EseguiImportazione empties the shared in-memory lists, deletes
 * earlier output files and calls the Importa methods in a fixed order; each runs queries through
 * getDataTableFromQuery and appends rows to its own list field. Later steps read lists filled
 * earlier, and EsportaFilesCSV finally sorts the lists and writes the files, with the first
 * failing step ending the run with an error result.
 */
using CodicePerDLL.Classi.Dati.ImportDati;
using CodicePerDLL.Classi.Dati.ImportDati.TracciatiFiles.CsvPerObridex;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using CodicePerDLL.Classi.Dati.ImportDati.TracciatiFiles;
using System.Data;
using System.Data.SQLite;
using System.Linq;

namespace SolteDex.Classi
{
    /// <summary>
    /// Holds the database path, the output folder, one connection and the intermediate lists for a
    /// run. The lists are instance fields shared by every import step, so calls that overlap on one
    /// instance write into the same lists.
    /// </summary>
    public class CGestoreImportDatiDaGC : CGestoreBase
    {

        #region MEMBERS
        /// <summary>
        /// Created by SetConnection without opening it. Validazione opens and closes it once as a
        /// test. getDataTableFromSqlQuery then reopens it on the first query and leaves it open for
        /// the remaining queries of the run.
        /// </summary>
        SQLiteConnection _sqlConnection;
        string _percorsoFileComuni = string.Empty;
        string _percorsoFileSQLite = string.Empty;
        string _percorsoDirectoryOutputCsv = string.Empty;
        string _connString = string.Empty;

        /// <summary>
        /// EliminaFilesCsv deletes and EsportaFilesCSV writes these same six names inside
        /// _percorsoDirectoryOutputCsv, so each run replaces the files the run before it produced.
        /// </summary>
        private readonly string _nomeFileCondomini = "condomini.csv";
        private readonly string _nomeFileNominativi = "nominativi.csv";
        private readonly string _nomeFileUnitaImmobiliari = "ui.csv";
        private readonly string _nomeFileEsercizi = "esercizi.csv";
        private readonly string _nomeFileMillesimi = "tabelle_millesimali.csv";
        private readonly string _nomeFilePianoDeiConti = "piano_dei_conti.csv";

        /// <summary>
        /// Display name of the source program, used only in progress messages and in the final
        /// result descriptions.
        /// </summary>
        private readonly string _nomeSoftwareGc = "Gestionale Condomini";

        List<string> _listaTitoliObridex = new List<string>();
        List<string> _listaTipiUIObridex = new List<string>();
        List<string> _listaTipiFornitoriObridex = new List<string>();

        /// <summary>
        /// Separator placed between the two parts by CodicePerObridex, so codes "12" and "3" become
        /// "12__3".
        /// </summary>
        readonly string _separatoreCodici = "__";
      

        /// <summary>
        /// Upper bound on bank accounts per condominium, matching the five numbered iban, sia, cuc
        /// and Swift slot groups that ImportaCondomini fills; accounts past the fifth are logged
        /// and reported as warnings.
        /// </summary>
        private readonly int MAX_NUMEROCC_IMPORTABILI = 5;    


        //tabelle import
        List<CCondominioCSV> _listaCondomini = new List<CCondominioCSV>();
        /// <summary>
        /// Rows built by the Importa methods accumulate in these lists. SvuotaListe empties them at
        /// the start of every EseguiImportazione, and EsportaFilesCSV sorts and writes them. The
        /// millesimi list is not written directly but reshaped first by TrasformaPerCsv.
        /// </summary>
        List<CUnitaImmobiliareCSV> _listaUnitaImmobiliari = new List<CUnitaImmobiliareCSV>();
        List<CNominativoCSV> _listaNominativi = new List<CNominativoCSV>();
        List<CCondomininioTabelleMillesimali> _listaCondominiTabelleMillesimi = new List<CCondomininioTabelleMillesimali>();
        List<CEsercizioCSV> _listaEsercizi = new List<CEsercizioCSV>();
        List<CPianoDeiContiCSV> _listaPianoDeiConti = new List<CPianoDeiContiCSV>();
      

        /// <summary>
        /// Pairs a progressive number with the ConversionId of a database row. ImportaPianoDeiConti
        /// numbers accounts per fiscal year and sub-accounts per account, and stores these pairs in
        /// dictionaries keyed by getChiaveConto and getChiaveSottoConto.
        /// </summary>
        private class CCodiceConId
        {
            public int codice { get; set; }
            public string id { get; set; }
        }

        /// <summary>
        /// Values stored in the TipoRiferimento column of Indirizzi, Contatti and ContiCorrenti,
        /// telling which kind of owner RiferimentoId points to. The condominium value 2 is written
        /// literally in the SQL of getCondomini and getContiCorrentiCondominio.
        /// </summary>
        enum CEnumTipoRiferimento
        {
            Condomini = 2,
            Soggetti = 4,
            Fornitori = 3
        }
        /// <summary>
        /// For one contact type, max is how many values fit in the numbered CSV fields, for example
        /// three landlines fill Tel1 to Tel3, and Descrizione is the label used in warning
        /// messages.
        /// </summary>
        class CTipoContatto
        {
            public int max { get; set; }
            public string Descrizione { get; set; }
        }
        /// <summary>
        /// The numeric values match the TipoContatto column in Contatti. They are cast to int and
        /// passed to getContattiSoggetto, with one query per type.
        /// </summary>
        enum CEnumTipoContatto
        {
            TelFisso = 1,
            Email = 2,
            Pec = 3,
            Fax = 4,
            Cellulare = 5
        }
   
        #endregion

        public CGestoreImportDatiDaGC(CodicePerDLL.IBrowserHost pBrowserHost) : base(pBrowserHost)
        {
        }

        /// <summary>
        /// Public entry point. It stores the two paths, may switch off licence handling, checks
        /// authorization, initializes base-class state, builds the connection and validates before
        /// starting the cancellable import. It returns the outcome of the first failing check or
        /// the result of EseguiImportazione. Unexpected exceptions are folded into esitoOperazione
        /// rather than thrown.
        /// </summary>
        public async Task<CEsitoOperazione> EffettuaImportazione(
            string pPercorsoFileSQLite,
            string pPercorsoDirectoryOutputCsv,
            string pUtenteLicenza, string pPasswordLicenza, bool pAttivaGestioneLicenze,
            System.Threading.CancellationToken pCancellationToken,
            IProgress<CProgressoElaborazione> pProgress = null
            )
        {

            try
            {
                _percorsoFileSQLite = pPercorsoFileSQLite;
                _percorsoDirectoryOutputCsv = pPercorsoDirectoryOutputCsv;

                //1) nel caso in cui non siano presenti utenza e password 
                //annulla l'abilitazione delle licenze perchè quando viene lanciato da Obridex
                //attiveremo la licenza GC
                if (string.IsNullOrEmpty(pUtenteLicenza) && string.IsNullOrEmpty(pPasswordLicenza))
                {
                    // Licence handling is switched off only when both user and password are empty.
                    // If just one of them is supplied, the caller's flag is kept.
                    pAttivaGestioneLicenze = false;
                }

                //2) verifica autorizzazione al singolo host
                var operazione = browserHost.GestoreBrowser.Autorizzazione();
                // An authorization failure is returned unchanged, before any file or database is
                // touched.
                if (operazione.esito != EsitoOperazioneEnum.ok)
                {
                    return operazione;
                }

                //3) imposta i dati generali lanciando le verifiche                
                InizializzaDatiGenerali(pUtenteLicenza, pPasswordLicenza, pAttivaGestioneLicenze, false, pCancellationToken, pProgress);

                //operazioni standard di inizio lavoro
                browserHost.GestoreBrowser.InizioLavoro();

                //imposta la connessione
                SetConnection();
                
                //overriddare il metodo Validazione
                var operazioneValidazione = Validazione();
                // Validazione opens and closes the connection that SetConnection builds just
                // above, so SetConnection has to stay before it. A failed check ends the run here,
                // with the validation text appended to a login-parameter error.
                if (operazioneValidazione.esito != EsitoOperazioneEnum.ok)
                {
                    return AssegnaEsitoErrore(TipoErroreEnum.erroreparametriLogin, "Errore nei parametri di lancio " + operazioneValidazione.descrizione);
                }

                // EseguiImportazione runs through the base class's StartOperazioneAnnullabile
                // helper. Its result replaces esitoOperazione, which is what this method returns.
                esitoOperazione = await StartOperazioneAnnullabile(EseguiImportazione);
            }
            catch (Exception e)
            {
                // Any exception from the steps above lands here and is recorded with the method
                // name, so the caller sees it only through the returned result.
                esitoOperazione.AssegnaEsitoDaEccezione(e, $"{MethodBase.GetCurrentMethod()}");
            }
            return esitoOperazione;

        }

        /// <summary>
        /// Builds the connection from the SQLite path without opening it. It must run after
        /// _percorsoFileSQLite is set and before Validazione or any query, since both use
        /// _sqlConnection.
        /// </summary>
        private void SetConnection()
        {
            // For a path such as dati.db the string becomes "Data Source=dati.db"; no other
            // connection options are added.
            _connString = "Data Source=" + _percorsoFileSQLite;
            _sqlConnection = new SQLiteConnection(_connString);
        }

        #region "VALIDAZIONE INIZIALE"
        /// <summary>
        /// prima di iniziare verifica tutti i parametri
        /// magari controllare se è aperto il csv il comuni.csv
        /// eccetera.
        /// Il metodo può essere sovrascritto
        /// </summary>
        /// <returns></returns>
        protected override CEsitoOperazione Validazione()
        {
            // The checks run in a fixed order and stop at the first failure: base-class checks,
            // empty SQLite path, empty output folder, missing file, missing folder, a test open of
            // the connection, then the version check. Each failure is written into the base result
            // object, which is returned.
            var operazioneValidazione = base.Validazione();

            if (string.IsNullOrEmpty(_percorsoFileSQLite))
            {
              return operazioneValidazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, $"Non è stato indicato il file sqlLite da importare.");
            }

            if (string.IsNullOrEmpty(_percorsoDirectoryOutputCsv))
            {
                return operazioneValidazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, $"Non è stata indicata la cartella in cui esportare i dati.");
            }


            // Existence is tested only after both strings are known to be non-empty, so each
            // message names the specific item that is absent.
            if (!File.Exists(_percorsoFileSQLite))
            {
                return operazioneValidazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, $"Il file sqlLite da importare '{_percorsoFileSQLite}' non esiste.");
            }

            if (!Directory.Exists(_percorsoDirectoryOutputCsv))
            {
                return operazioneValidazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, $"La cartella in cui esportare i dati '{_percorsoDirectoryOutputCsv}' non esiste.");
            }


            // Opening and closing once shows, before the long import starts, that SQLite can open
            // the file. The connection is left closed here and reopened later by
            // getDataTableFromSqlQuery.
            try
            {
                _sqlConnection.Open();
                _sqlConnection.Close();
            }
            catch (Exception ex)
            {
                operazioneValidazione.AssegnaEsitoDaEccezione(ex, $"Errore durante la connessione al database SqlLite: {ex}");
                return operazioneValidazione;
            }

            //effettua una verifica di alcuni punti chiave della versione del sql lite attesa

            var operazioneVerificaVersioneDbSqlite = VerificaVersioneDbSqlite().Result;
            // .Result waits synchronously for the async check. A non-ok outcome becomes a
            // validation error that carries the check's description.
            if (operazioneVerificaVersioneDbSqlite.esito != EsitoOperazioneEnum.ok)
            {
                return operazioneValidazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, $"Errore nella verifica della versione del db sqlite: {operazioneVerificaVersioneDbSqlite.descrizione}");
            }

            return operazioneValidazione;
        }

        private async Task<CEsitoOperazione<bool>> VerificaVersioneDbSqlite()
        {
            try
            {

                var operazione = new CEsitoOperazione<bool>();

                await Task.CompletedTask;

                return CEsitoOperazione<bool>.CreaEsitoOK(true);
            }
            catch (Exception err) { return CEsitoOperazione<bool>.CreaEsitoErrore($"Errore imprevisto in {MethodBase.GetCurrentMethod()} - {err}"); }
        }



        #endregion

        #region "MEMBRI"


        /// <summary>
        /// Svuota tutte le liste dei dati
        /// </summary>
        private void SvuotaListe()
        {
            // The lists are instance fields, so without this reset a second run on the same object
            // would append its rows to those of the first. The three lookup lists are cleared
            // separately by CaricaListeObridex.
            _listaNominativi.Clear();
            _listaCondomini.Clear();
            _listaEsercizi.Clear();
            _listaCondominiTabelleMillesimi.Clear();
            _listaPianoDeiConti.Clear();
            _listaUnitaImmobiliari.Clear();
        }


        /// <summary>
        /// Percorso della cartella di lavoro, utilizzata per scaricare e salvare le estrazioni
        /// </summary>
        /// <returns></returns>
        private string GetCartellaLavoro()
        {
            // Returns the Temp subfolder of the output directory. Directory.CreateDirectory is
            // reached only when the folder does not exist yet, and the path is returned in both
            // cases.
            var percorsoTemp = Path.Combine(_percorsoDirectoryOutputCsv, "Temp");

            if (!Directory.Exists(percorsoTemp))
            {
                Directory.CreateDirectory(percorsoTemp);
            }
            return percorsoTemp;
        }


        #endregion

        #region GENERA CSV

        /// <summary>
        /// Elimina tutti i file csv generati preceedentemente da questo software
        /// </summary>
        /// <returns></returns>
        private async Task<CEsitoOperazione> EliminaFilesCsv()
        {
            // Removes the six output CSV files before new ones are generated. Any exception turns
            // the ok result into an error with the exception attached, and EseguiImportazione then
            // stops the run with a message about files in use.
            CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");
            try
            {
                // The short delay is the only awaited call; the deletions below run synchronously
                // after it.
                await Task.Delay(10);

                var fileCondomini = Path.Combine(_percorsoDirectoryOutputCsv, _nomeFileCondomini);
                var fileUI = Path.Combine(_percorsoDirectoryOutputCsv, _nomeFileUnitaImmobiliari);
                var fileNominativi = Path.Combine(_percorsoDirectoryOutputCsv, _nomeFileNominativi);
                var fileEsercizi = Path.Combine(_percorsoDirectoryOutputCsv, _nomeFileEsercizi); ;
                var fileMillesimi = Path.Combine(_percorsoDirectoryOutputCsv, _nomeFileMillesimi); ;
                var filePianoDeiConti = Path.Combine(_percorsoDirectoryOutputCsv, _nomeFilePianoDeiConti); ;

                // File.Delete does nothing when the file is absent, so a first run in an empty
                // folder succeeds. It throws when a file is locked or access is denied, and the
                // catch below reports that case.
                File.Delete(fileCondomini);
                File.Delete(fileUI);
                File.Delete(fileNominativi);
                File.Delete(fileEsercizi);
                File.Delete(fileMillesimi);
                File.Delete(filePianoDeiConti);
            }
            catch (Exception err)
            {
                esito.AssegnaEsitoDaEccezione(err, $"CGestoreImportDatiDaGC - EliminaFilesCsv");
            }
            return esito;
        }


        /// <summary>
        /// converte le tabelle millesimali già parse per csv.
        /// crea una lista una riga per ogni tabella millesimale
        /// quindi itera su ognuna riempendo la lista dei millesimi.
        /// </summary>
        /// <returns></returns>
        private List<CMillesimoCSV> TrasformaPerCsv()
        {
            // Reshapes the per-condominium tables built by ImportaMillesimi into one CMillesimoCSV
            // for each distinct combination of condominium code, building code, table code and
            // table name. Each entry collects the detail rows of every table with that
            // combination. A table without detail rows produces no entry, because entries are
            // created only inside the detail loop.
            List<CMillesimoCSV> listaMillesimiCsv = new List<CMillesimoCSV>();

            foreach (var condTab in _listaCondominiTabelleMillesimi)
            {
                var NomeBreveEsercizio = condTab.NomeEsercizio;
                var CodEdificio = condTab.CodEdificio;

                string CodTab = "";
                string NomeTab = "";

                // CodTab and NomeTab are set once per table, so every detail of that table is
                // grouped under the same codes.
                foreach (var tab in condTab.TabelleMillesimali)
                {
                    CodTab = tab.CodTab;
                    NomeTab = tab.NomeTab;
                    foreach (CMillesimiDettaglio det in tab.Dettagli)
                    {                    
                        var codScala = det.CodScala;

                        var Interno = det.Interno;

                        CMillesimiDettaglioCsv milldettaglioCsv = new CMillesimiDettaglioCsv
                        {
                            id_ui = det.id_ui,
                            CodScala = det.CodScala,
                            Interno = det.Interno,
                            PercentPR = det.PercentPR,
                            PercentIN = det.PercentIN,
                            PercentUSU = det.PercentUSU,
                            PercentNP = det.PercentNP,
                            Mill = det.Mill
                        };

                        //le righe della stessa tabella millesimale vengono raggruppate in un'unica voce
                        var millesimi = listaMillesimiCsv.FirstOrDefault(x =>
                        x.id_Condominio == condTab.CodCond
                        && x.CodEdificio == CodEdificio
                        && x.CodTab == CodTab
                        && x.NomeTab == NomeTab);


                        // The lookup scans the result list for an entry with the same condominium,
                        // building, table code and table name. The first detail creates the entry,
                        // and later details are appended to it, including details from another
                        // table with identical codes. The linear search makes this quadratic in
                        // the number of entries.
                        if (millesimi == null)
                        {
                            // A new entry takes id from the table and id_bilancio from the
                            // condominium record where the combination first appears; later
                            // matches do not change these values.
                            CMillesimoCSV nuovoMillesimi = new CMillesimoCSV
                            {
                                id = tab.id,
                                id_bilancio = condTab.id_bilancio,
                                id_Condominio = condTab.CodCond,
                                NomeBreveEsercizio = NomeBreveEsercizio,
                                CodEdificio = CodEdificio,
                                CodTab = CodTab,
                                NomeTab = NomeTab
                            };

                            nuovoMillesimi.Dettagli.Add(milldettaglioCsv);
                            listaMillesimiCsv.Add(nuovoMillesimi);
                        }
                        else
                        {

                            millesimi.Dettagli.Add(milldettaglioCsv);

                        }


                    }
                }


            }

            // Entries keep the order in which their keys first appear while walking
            // _listaCondominiTabelleMillesimi. EsportaFilesCSV sorts that list by condominium code
            // before calling the writer.
            return listaMillesimiCsv;


        }


        /// <summary>
        /// genera il file csv da zippare direttamente nella cartella
        /// sulla base delle liste dati inizializzata dalle funzioni precedenti
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="separator"></param>
        private CEsitoOperazione GeneraCsvMillesimiPerObridex(string filePath, string separator = ";")
        {
            // Writes the millesimi file directly rather than through CGeneratoreCsvImportObridex,
            // because each entry expands into one line per detail with the table fields repeated.
            // Returns ok, or an error built from the exception.
            var esito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");
            try
            {
                var listaMillesimiCsv = TrasformaPerCsv();

                // Append is false, so an existing file is overwritten. Encoding.UTF8 writes a
                // byte-order mark at the start. The using declaration closes the file when the
                // method exits, including on an exception.
                using var writer = new StreamWriter(filePath, false, Encoding.UTF8);
                //scrive la prima riga dei titoli
                var linea0 = "Id"
                 + separator + "Id_Bilancio"
                 + separator + "Cod_Condominio"
                 + separator + "NomeBreveEsercizio"
                 + separator + "Cod_Tab"
                 + separator + "Nome_Tab"
                 + separator + "Id_ui"
                 + separator + "Cod_Edificio"
                 + separator + "Cod_Scala"
                 + separator + "Interno"
                 + separator + "%PR"
                 + separator + "%IN"
                 + separator + "%USU"
                 + separator + "%NP"
                 + separator + "mill.";

                // The header lists fifteen columns in the same order as the values joined in the
                // loop below, so a new column has to be added in both places.
                writer.WriteLine(linea0);


                foreach (var dato in listaMillesimiCsv)
                {
                    // Details are sorted by scale code and then by interno, compared as text, so
                    // interno "10" comes before "2". The sorted list replaces the entry's own
                    // list.
                    dato.Dettagli = dato.Dettagli.OrderBy(x => x.CodScala).ThenBy(x => x.Interno).ToList();
                    foreach (CMillesimiDettaglioCsv det in dato.Dettagli)
                    {


                        // Every value passes through CUtilityImportazione.PulisciTestoPerCsv
                        // before joining, and the entry-level fields repeat on each line. A table
                        // with three details therefore yields three lines that share Id,
                        // Id_Bilancio, Cod_Condominio, NomeBreveEsercizio, Cod_Tab, Nome_Tab and
                        // Cod_Edificio.
                        var linea = CUtilityImportazione.PulisciTestoPerCsv(dato.id)
                        + separator + CUtilityImportazione.PulisciTestoPerCsv(dato.id_bilancio)
                        + separator + CUtilityImportazione.PulisciTestoPerCsv(dato.id_Condominio)
                        + separator + CUtilityImportazione.PulisciTestoPerCsv(dato.NomeBreveEsercizio)
                        + separator + CUtilityImportazione.PulisciTestoPerCsv(dato.CodTab)
                        + separator + CUtilityImportazione.PulisciTestoPerCsv(dato.NomeTab)
                        + separator + CUtilityImportazione.PulisciTestoPerCsv(det.id_ui)
                        + separator + CUtilityImportazione.PulisciTestoPerCsv(dato.CodEdificio)
                        + separator + CUtilityImportazione.PulisciTestoPerCsv(det.CodScala)
                        + separator + CUtilityImportazione.PulisciTestoPerCsv(det.Interno)
                        + separator + CUtilityImportazione.PulisciTestoPerCsv(det.PercentPR)
                        + separator + CUtilityImportazione.PulisciTestoPerCsv(det.PercentIN)
                        + separator + CUtilityImportazione.PulisciTestoPerCsv(det.PercentUSU)
                        + separator + CUtilityImportazione.PulisciTestoPerCsv(det.PercentNP)
                        + separator + CUtilityImportazione.PulisciTestoPerCsv(det.Mill);

                        writer.WriteLine(linea);
                    }

                }

            }
            catch (Exception err)
            {
                // Any failure, including a file that cannot be opened, becomes the returned error;
                // lines written before the exception stay in the file.
                esito.AssegnaEsitoDaEccezione(err, $"{MethodBase.GetCurrentMethod()} : {err}");
            }
            return esito;


        }

        /// <summary>
        /// esporta i file CSV con le liste dei dati riempite dal software da DLL.
        /// Nel caso in cui non siano state riempite ancora le liste.
        /// viene fatta anche una verifica dei parametri.
        /// per poi riempire le liste
        /// 
        /// usa sempre i parametri di ricerca impostati nel controllo
        /// </summary>
        /// <returns></returns>
        private async Task<CEsitoOperazione> EsportaFilesCSV()
        {
            // Sorts the lists and writes one CSV per list into the output folder with semicolon
            // separators. All six writers run even if an earlier one fails, and their outcomes are
            // checked together afterwards.
            CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");
          
            try
            {
                // The delay is the only await; sorting and writing below run synchronously.
                await Task.Delay(10);

                //formattazione dei dati
                _listaCondomini = _listaCondomini.OrderBy(x => x.codice).ToList();
                // These orderings set the row order of each file: condominiums by code, exercises
                // by condominium, and units by condominium, building, scale and interno. The
                // millesimi list is sorted by condominium before TrasformaPerCsv groups it.
                _listaEsercizi = _listaEsercizi.OrderBy(x => x.id_condominio).ToList();
                _listaUnitaImmobiliari = _listaUnitaImmobiliari.OrderBy(x => x.id_condominio).ThenBy(x => x.cod_edificio).ThenBy(x => x.cod_scala).ThenBy(x => x.interno).ToList();
                _listaCondominiTabelleMillesimi = _listaCondominiTabelleMillesimi.OrderBy(x => x.CodCond).ToList();
                _listaPianoDeiConti = _listaPianoDeiConti.OrderBy(x => x.id_bilancio).ThenBy(x => x.CodCond).ThenBy(x => x.Codice).ThenBy(x => x.CodiceSottocapitolo).ToList();


                // CGeneratoreCsvImportObridex.GeneraCsvPerObridex takes each list with its target
                // path and the ';' separator. It is used for every file except millesimi.
                CEsitoOperazione operazioneCondomini = CGeneratoreCsvImportObridex.GeneraCsvPerObridex(_listaCondomini, Path.Combine(_percorsoDirectoryOutputCsv, _nomeFileCondomini), ";");
                CEsitoOperazione operazioneUI = CGeneratoreCsvImportObridex.GeneraCsvPerObridex(_listaUnitaImmobiliari, Path.Combine(_percorsoDirectoryOutputCsv, _nomeFileUnitaImmobiliari), ";");
                CEsitoOperazione operazioneNominativi = CGeneratoreCsvImportObridex.GeneraCsvPerObridex(_listaNominativi, Path.Combine(_percorsoDirectoryOutputCsv, _nomeFileNominativi), ";");
                CEsitoOperazione operazioneEsercizi = CGeneratoreCsvImportObridex.GeneraCsvPerObridex(_listaEsercizi, Path.Combine(_percorsoDirectoryOutputCsv, _nomeFileEsercizi), ";");
                // Millesimi go through the local writer instead, which reads
                // _listaCondominiTabelleMillesimi in the order set above.
                CEsitoOperazione operazioneMillesimi = GeneraCsvMillesimiPerObridex(Path.Combine(_percorsoDirectoryOutputCsv, _nomeFileMillesimi), ";");
                //ordina il piano dei conti per la generazione del file
                _listaPianoDeiConti = _listaPianoDeiConti.OrderBy(x => x.CodCond).ThenBy(x => x.NomeBreveEsercizio).ThenBy(x => x.Tipo).ThenBy(x => x.Codice).ThenBy(x => x.NomeCapitolo).ThenBy(x => x.CodiceTabella).ThenBy(x => x.CodiceSottocapitolo).ThenBy(x => x.NomeSottocapitolo).ToList();
                // Before writing, the plan of accounts is re-sorted by condominium, exercise,
                // type, account number and name, table code, and sub-account number and name. This
                // order replaces the one set earlier in the method.
                CEsitoOperazione operazionePianoDeiConti = CGeneratoreCsvImportObridex.GeneraCsvPerObridex(_listaPianoDeiConti, Path.Combine(_percorsoDirectoryOutputCsv, _nomeFilePianoDeiConti), ";");


                // The step fails if any of the six files fails. The returned error comes from
                // AssegnaEsitoErrore with a generic generation message.
                if (operazioneCondomini.esito != EsitoOperazioneEnum.ok 
                    || operazioneUI.esito != EsitoOperazioneEnum.ok 
                    || operazioneNominativi.esito != EsitoOperazioneEnum.ok 
                    || operazioneEsercizi.esito != EsitoOperazioneEnum.ok 
                    || operazioneMillesimi.esito != EsitoOperazioneEnum.ok
                    || operazionePianoDeiConti.esito != EsitoOperazioneEnum.ok                    
                    )
                {
                    esito.descrizione = $"Errore nella generazione dei file csv " +
                        $"{operazioneCondomini.descrizione}" +
                        $"{operazioneUI.descrizione}" +
                        $"{operazioneNominativi.descrizione}" +
                        $"{operazioneEsercizi.descrizione}" +
                         $"{operazioneMillesimi.descrizione}"+
                        $"{operazionePianoDeiConti.descrizione}"
                        ;
                    esito = AssegnaEsitoErrore(TipoErroreEnum.erroreparametriLogin, "Errore nella generazione dei file csv.");
                    return esito;
                }
            }
            catch (Exception err)
            {
                esito.AssegnaEsitoDaEccezione(err, $"CGestoreImportDatiDaGC - EliminaFilesCsv");
            }
            return esito;

        }

        #endregion

        /// <summary>
        /// segnala sul tab l'avanzamento
        /// </summary>
        /// <param name="pPercentuale"></param>
        /// <param name="pFase"></param>
        private void SegnalaAvanzamento(int pPercentuale, string pFase)
        {
            // Sends a report only when the base class holds a progress sink. The percentage goes
            // into both NumeroElemento and PercentualeAvanzamento against a fixed total of 100,
            // and a null phase text is sent as an empty string.
            if (progress != null)
            {
                progress.Report(new CProgressoElaborazione
                {
                    NumeroElemento = pPercentuale,
                    PercentualeAvanzamento = pPercentuale,
                    TotaleElementi = 100,
                    MessaggioPersonalizzato = pFase ?? ""
                });
            }
        }


        private string GetNomeFileZip()
        {
            // The name ends with the local date as eight digits (year, month, day) before the .zip
            // extension, so runs on the same day produce the same name.
            var dataAttuale = DateTime.Now;
            var dataStringa = dataAttuale.ToString("yyyyMMdd");
            return "ImportObridexDaGestionaleCondomini_" + dataStringa + ".zip";
        }


        /// <summary>
        /// Esegue il processo principale.
        /// </summary>
        private async Task<CEsitoOperazione> EseguiImportazione()
        {
            // Runs the import steps strictly in sequence. Each step's result is merged into
            // esitoOperazione, and the first error ends the run with a message naming that step.
            // The progress values from 0 to 100 mark the same steps.
            try
            {
                //resetta l'esito operazione se proviene da un lancio multiplo
                esitoOperazione = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");
                // Clearing the lists here lets the same instance run again without carrying over
                // rows from the previous call.
                SvuotaListe();

                SegnalaAvanzamento(0, $"Inizio importazione dati da {_nomeSoftwareGc}");
                // The lookup lists must be loaded before ImportaNominativiDaFornitori, whose
                // sector mapping searches the supplier list.
                CaricaListeObridex();

                SegnalaAvanzamento(5, "Eliminazione files csv precedenti");
                var operazioneEliminaFileCsv = await EliminaFilesCsv();
                esitoOperazione.AssegnaEsitoDaAltraOperazione(operazioneEliminaFileCsv);
                // The same check follows every step. AssegnaEsitoDaAltraOperazione merges the step
                // result into esitoOperazione, and IsErrore on the merged result decides whether
                // to stop.
                if (esitoOperazione.IsErrore)
                {
                    return AssegnaEsitoErrore(TipoErroreEnum.erroreparametriLogin, $"Errore nell'eliminazione dei file di lavoro in " +
                        $"{_percorsoDirectoryOutputCsv}, verificare che non ci siano file in uso. {operazioneEliminaFileCsv.descrizione}");
                }

                SegnalaAvanzamento(10, $"Importazione condomini");
                // Condominiums come first because ImportaMillesimi walks _listaCondomini and
                // matches each entry against the exercises.
                var operazioneCondomini = await ImportaCondomini();
                esitoOperazione.AssegnaEsitoDaAltraOperazione(operazioneCondomini);
                if (esitoOperazione.IsErrore)
                {
                    return AssegnaEsitoErrore(TipoErroreEnum.erroreparametriLogin, $"Errore nell'importazione dei condomini {operazioneCondomini.descrizione}");
                }


                SegnalaAvanzamento(30, $"Importazione nominativi da soggetti");
                // Subjects and suppliers both append to _listaNominativi, so the nominativi file
                // holds both. Supplier codes carry an F prefix.
                var operazioneNominativiSoggetti = await ImportaNominativiDaSoggetti();
                esitoOperazione.AssegnaEsitoDaAltraOperazione(operazioneNominativiSoggetti);
                if (esitoOperazione.IsErrore)
                {
                    return AssegnaEsitoErrore(TipoErroreEnum.nonDefinito, $"Errore nell'importazione dei nominativi {operazioneNominativiSoggetti.descrizione}");
                }

                SegnalaAvanzamento(40, $"Importazione nominativi da fornitori");
                var operazioneNominativiFornitori = await ImportaNominativiDaFornitori();
                esitoOperazione.AssegnaEsitoDaAltraOperazione(operazioneNominativiFornitori);
                if (esitoOperazione.IsErrore)
                {
                    return AssegnaEsitoErrore(TipoErroreEnum.erroreparametriLogin, $"Errore nell'importazione dei fornitori {operazioneNominativiFornitori.descrizione}");
                }

                SegnalaAvanzamento(50, $"Importazione unità immobiliari");
                // Units are built from their own queries and do not read the lists filled before
                // them.
                var operazioneUnitaImmobiliari = await ImportaUnitaImmobiliari();
                esitoOperazione.AssegnaEsitoDaAltraOperazione(operazioneUnitaImmobiliari);
                if (esitoOperazione.IsErrore)
                {
                    return AssegnaEsitoErrore(TipoErroreEnum.erroreparametriLogin, $"Errore nell'importazione delle unità immobiliari {operazioneUnitaImmobiliari.descrizione}");
                }

                SegnalaAvanzamento(60, $"Importazione bilanci");
                // Exercises must be loaded before millesimi and the plan of accounts, because both
                // read _listaEsercizi for bilancio ids and for their per-condominium queries.
                var operazioneBilanci = await ImportaEsercizi();
                esitoOperazione.AssegnaEsitoDaAltraOperazione(operazioneBilanci);
                if (esitoOperazione.IsErrore)
                {
                    return AssegnaEsitoErrore(TipoErroreEnum.erroreparametriLogin, $"Errore nell'importazione degli esercizi {operazioneBilanci.descrizione}");
                }


                SegnalaAvanzamento(70, $"Importazione tabelle millesimali");
                var operazioneMillesimi = await ImportaMillesimi();
                esitoOperazione.AssegnaEsitoDaAltraOperazione(operazioneMillesimi);
                if (esitoOperazione.IsErrore)
                {
                    return AssegnaEsitoErrore(TipoErroreEnum.erroreparametriLogin, $"Errore nell'importazione delle tabelle millesimali {operazioneMillesimi.descrizione}");
                }


                SegnalaAvanzamento(80, $"Importazione piano dei conti");
                // The plan of accounts uses the database ids that ImportaEsercizi stored, so this
                // step has to follow it.
                var operazionePianoDeiConti = await ImportaPianoDeiConti();
                esitoOperazione.AssegnaEsitoDaAltraOperazione(operazionePianoDeiConti);
                if (esitoOperazione.IsErrore)
                {
                    return AssegnaEsitoErrore(TipoErroreEnum.erroreparametriLogin, $"Errore nell'importazione del piano dei conti {operazionePianoDeiConti.descrizione}");
                }


                SegnalaAvanzamento(90, $"Generazione file csv");
                // CSV generation runs only after every list is complete; an earlier error never
                // reaches this point.
                var operazioneGenerazioneCsv = await EsportaFilesCSV();
                esitoOperazione.AssegnaEsitoDaAltraOperazione(operazioneGenerazioneCsv);
                if (esitoOperazione.IsErrore)
                {
                    return AssegnaEsitoErrore(TipoErroreEnum.erroreparametriLogin, $"Errore nella generazione dei file csv {operazioneGenerazioneCsv.descrizione}");
                }

                // On success the description is replaced with a success text, and a per-subject
                // entry records the generation with the current esito.
                var descrizione = "File csv per importazione dati da " + _nomeSoftwareGc + " generati con successo";
                esitoOperazione.descrizione = descrizione;

                esitoOperazione.AggiungiEsitoSoggetto("Import da " + _nomeSoftwareGc, esitoOperazione.esito, TipoErroreEnum.nonDefinito, "file csv per importazione dati da " + _nomeSoftwareGc + " generati con successo", false);
                SegnalaAvanzamento(100, "Fine importazione dati");
            }
            catch (Exception err)
            {
                // Exceptions from any step are recorded on the shared result, which is returned
                // instead of being rethrown.
                esitoOperazione.AssegnaEsitoDaEccezione(err, $"{MethodBase.GetCurrentMethod()}");
            }
            return esitoOperazione;

        }




        /// <summary>
        /// Maps the numeric Tipologia code, read as text, to a condominium type name. Codes "1" to
        /// "4" each have a name. Any other value, including the empty string that a DBNull column
        /// gives, falls back to "Condominio".
        /// </summary>
        private string TraduciTipologiaCondominio(string pTipo)
        {
            //1 Condominio Condominio
            //2 Supercondominio Supercondominio
            //4 Residence Residence
            //3 Consorzio Consorzio
            string tipoTrasposto = "Condominio";
            switch (pTipo)
            {
                case "1":
                    tipoTrasposto = "Condominio";
                    break;
                case "2":
                    tipoTrasposto = "Supercondominio";
                    break;
                case "4":
                    tipoTrasposto = "Residence";
                    break;
                case "3":
                    tipoTrasposto = "Consorzio";
                    break;
                default:
                    break;
            }
            return tipoTrasposto;
        }

        #region "QUERY SU DATABASE"

        /// <summary>
        /// Loads condominiums with a non-empty fiscal code, joined to their administrator and,
        /// through reference type 2, to their address. The inner join leaves out rows whose
        /// AmministratoreId matches no administrator. The same fiscal-code filter appears in the
        /// other queries, so units, exercises, tables and accounts refer only to the condominiums
        /// exported here.
        /// </summary>
        private CEsitoOperazione<DataTable> getCondomini()
        {
            string query = $@"
                SELECT c.*,
                    i.*,
                    a.Nominativo as NomeAmministratore,
                    a.CodiceFiscale as CFAmministratore
                FROM Condomini c

                INNER JOIN Amministratori a
                ON a.Id = c.AmministratoreId

                LEFT JOIN Indirizzi i
                ON i.TipoRiferimento  = 2
                AND i.RiferimentoId  = c.Id

                WHERE COALESCE(c.CodiceFiscale,'')<>''

                ORDER BY c.ConversionId";
            return getDataTableFromQuery(query, "elenco condomini");
        }




        /// <summary>
        /// Returns the bank accounts owned by the given condominium, selected by its database id
        /// and the condominium reference type 2 written in the SQL.
        /// </summary>
        private CEsitoOperazione<DataTable> getContiCorrentiCondominio(
            object pIdCondominio
            )
        {
            var parameters = new List<SQLiteParameter>();
            parameters.Add(new SQLiteParameter("@IdCondominio", pIdCondominio));
            string query = $@"  SELECT cc.* 
                    FROM ContiCorrenti cc
                    WHERE cc.RiferimentoId = @IdCondominio
                    AND cc.TipoRiferimento = 2";
            return getDataTableFromQuery(query, "conti correnti", parameters);
        }


        /// <summary>
        /// Selects subjects that appear in at least one unit composition and in at least one unit
        /// whose condominium has a fiscal code, in ConversionId order. Both joined subqueries use
        /// DISTINCT, so the joins add no duplicate rows.
        /// </summary>
        private CEsitoOperazione<DataTable> getSoggetti()
        {
            string query = $@"  
                    SELECT sss.* FROM Soggetti sss

                    -- che hanno legami con le ui
                    INNER join (SELECT DISTINCT SoggettoId from UiComposizione) legateUI
                    ON legateUI.SoggettoId = sss.Id

                    -- che non riguardano condomini scartati
                    INNER join (
	                    SELECT DISTINCT ccc.SoggettoId
	
	                    FROM UiComposizione ccc
	
	                    INNER JOIN Ui uuu
	                    ON uuu.Id = ccc.UiId
	
	                    INNER JOIN ""Scale"" scal
	                    ON scal.Id = uuu.ScalaId
	
	                    INNER JOIN Condomini cond
	                    ON cond.Id = scal.CondominioId
	
	                    WHERE coalesce(cond.CodiceFiscale,'')<>'') AS FiltroCondomini

                    ON FiltroCondomini.SoggettoId = sss.Id

                    ORDER BY sss.ConversionId;";


            return getDataTableFromQuery(query, "elenco soggetti");
        }

        /// <summary>
        /// Returns every supplier, with the sector description from SettoriFornitori. The LEFT JOIN
        /// keeps suppliers without a sector; their DescrizioneSettore is DBNull and reaches
        /// ConversioneTipoFornitore as an empty string.
        /// </summary>
        private CEsitoOperazione<DataTable> getFornitori()
        {
            string query = $@"
                    SELECT f.*,sf.Descrizione as DescrizioneSettore 
                    FROM Fornitori f
                    LEFT JOIN SettoriFornitori sf 
                    ON sf.Id = f.SettoreId 
                    ORDER BY f.ConversionId 
                ";
            return getDataTableFromQuery(query, "elenco fornitori");
        }

        /// <summary>
        /// Picks one Gestioni row per condominium with ROW_NUMBER: open before closed (stato
        /// ascending), ordinary before extraordinary, latest Inizio, then highest Id. A row counts
        /// as ordinary when its description contains ORDINARIA or CONDOMINIALE in any case. For
        /// example, given an open extraordinary year and a closed ordinary one, the open
        /// extraordinary year wins because stato is compared first. Only condominiums with a fiscal
        /// code are returned.
        /// </summary>
        private CEsitoOperazione<DataTable> getEsercizi()
        {
           
            string query = $@"  
                  WITH BilanciConTipo AS (
                    SELECT 
                        g.*,
                        -- Determino il tipo bilancio: ordinario (1) o straordinario (0)
                        CASE 
                            WHEN UPPER(g.Descrizione) LIKE '%ORDINARIA%' 
                              OR UPPER(g.Descrizione) LIKE '%CONDOMINIALE%' 
                            THEN 1 ELSE 0 
                        END AS IsOrdinario
                    FROM Gestioni g
                ),
                UltimiBilanci AS (
                    -- Per ogni condominio prendo:
                    -- - l’ultimo bilancio ordinario aperto
                    -- - se non c'è, l’ultimo bilancio straordinario aperto
                    -- - se non ci sono aperti, l’ultimo chiuso (prima ordinario, poi straordinario)
                    SELECT bc.*
                    FROM BilanciConTipo bc
                    WHERE bc.Id IN (
                        SELECT Id FROM (
                            SELECT Id, CondominioId,
                                   ROW_NUMBER() OVER (
                                       PARTITION BY CondominioId
                                       ORDER BY 
                                           stato ASC,              -- Preferisci stato=0 (aperto) su stato=1
                                           IsOrdinario DESC,       -- Preferisci ordinario (1) su straordinario (0)
                                           Inizio DESC,            -- Più recente
                                           Id DESC                 -- In caso di parità su Inizio
                                   ) as rn
                            FROM BilanciConTipo
                            WHERE COALESCE(CondominioId, '') <> ''
                        )
                        WHERE rn = 1
                    )
                )
                SELECT 
                    c.ConversionId AS CodiceCondominio,
                    c.Id AS CondominioId, 
                    ub.Id AS IdBilancio,
                    ub.ConversionId AS ConversionIdBilancio,
                    ub.Descrizione, 
                    ub.Inizio, 
                    ub.Fine,
                    ub.stato
                FROM Condomini c
                INNER JOIN UltimiBilanci ub ON ub.CondominioId = c.Id
                WHERE COALESCE(c.CodiceFiscale, '') <> ''
                ORDER BY c.ConversionID;
                    ";

            return getDataTableFromQuery(query, "esercizi / bilanci");
        }



        /// <summary>
        /// Groups accounts by exercise, description and millesimi table, keeps the highest
        /// ConversionId of each group, and sorts by the same three columns. ImportaPianoDeiConti
        /// relies on that order to number the groups per exercise.
        /// </summary>
        private CEsitoOperazione<DataTable> getContiPerRinumerazione()
        {
            string query = $@"                                          
                SELECT c.GestioneId, c.Descrizione,c.MillesimoId,Max(c.ConversionId) as ConversionId
	
                FROM Conti c

                --rif. bilancio
                INNER JOIN Gestioni g 
                ON g.Id  = c.GestioneId

                LEFT JOIN Condomini cond
                ON cond.Id = c.CondominioId

                WHERE COALESCE(cond.CodiceFiscale,'')<>''
                GROUP BY c.GestioneId, c.Descrizione, c.MillesimoId
                ORDER BY c.GestioneId, c.Descrizione, c.MillesimoId
               ";
            return getDataTableFromQuery(query, "conti per rinumerazione");
        }

        /// <summary>
        /// Same grouping extended with the sub-account description. The sort keeps the sub-accounts
        /// of one account adjacent, which ImportaPianoDeiConti needs to restart its counter per
        /// account.
        /// </summary>
        private CEsitoOperazione<DataTable> getSottoContiPerRinumerazione()
        {
            string query = $@"                                          
                SELECT c.GestioneId, c.Descrizione, c.MillesimoId, s.Descrizione as DescrizioneSottoConto,Max(s.ConversionId) as ConversionId
                FROM Sottoconti s

                INNER JOIN Conti c 
                ON c.Id = s.ContoId

                INNER JOIN Gestioni g 
                ON g.Id  = c.GestioneId

                GROUP BY c.GestioneId, c.Descrizione, c.MillesimoId,s.Descrizione
                ORDER BY c.GestioneId, c.Descrizione, c.MillesimoId,s.Descrizione
                ";
            return getDataTableFromQuery(query, "sottoconti per rinumerazione");
        }

        /// <summary>
        /// come fare le tabelle millesimali
        /// da primo.
        /// </summary>
        /// <param name="pIdCondominio"> </param>
        /// <returns></returns>
        private CEsitoOperazione<DataTable> getPianoDeiConti(object pIdCondominio, object pIdBilancio)
        {
            // Returns the account and sub-account rows of one condominium and one exercise, with
            // the condominium code and the millesimi table code, ConversionId and description. The
            // conditions on m.Id and sc.Id drop accounts without a table or a sub-account.
            // Grouping by the same columns as the numbering queries builds the keys that
            // ImportaPianoDeiConti looks up in its dictionaries.
            var parameters = new List<SQLiteParameter>();
            parameters.Add(new SQLiteParameter("@IdCondominio", pIdCondominio));
            parameters.Add(new SQLiteParameter("@IdBilancio", pIdBilancio));

            string query = $@"                      
                 SELECT 
 
 	                c.GestioneId, c.Descrizione AS DescrizioneConto, c.MillesimoId,sc.Descrizione AS DescrizioneSottoConto, 
                    cond.ConversionId AS CodiceCondominio,
                    m.Codice as CodiceTabella,
                    m.ConversionId as TabellaConvesionId,
                    m.Descrizione AS DescrizioneTabellaMillesimale
   
                 FROM Conti c 

                 LEFT JOIN Sottoconti sc
                 ON sc.ContoId = c.Id

                 --rif. bilancio
                 LEFT JOIN Gestioni g 
                 ON g.Id  = c.GestioneId

                 --rif. tab mill.
                 LEFT JOIN Millesimi m 
                 ON m.Id = c.MillesimoId

                 LEFT JOIN Condomini cond
                 ON cond.Id = c.CondominioId

                 WHERE cond.Id = @IdCondominio
                 AND g.Id = @IdBilancio

                 --scarta i conti senza tabelle millesimali e i sottoconti vuoti
                 AND m.Id IS NOT NULL
                 AND sc.Id IS NOT NULL

                 GROUP BY c.GestioneId, c.Descrizione, c.MillesimoId,sc.Descrizione
                 ORDER BY c.GestioneId, c.Descrizione, c.MillesimoId,sc.Descrizione
            ";

            return getDataTableFromQuery(query, "piano dei conti", parameters);
        }



        /// <summary>
        /// Lists the millesimi tables of one condominium that has a fiscal code, ordered by table
        /// id. TabellaId is the database key later passed to getMillesimi.
        /// </summary>
        private CEsitoOperazione<DataTable> getTabelleMillPerCondo(object pIdCondominio)
        {
            var parameters = new List<SQLiteParameter>();
            parameters.Add(new SQLiteParameter("@IdCondominio", pIdCondominio));
            string query = $@"  
                    SELECT m.CondominioId,
                    m.Id as TabellaId,
                    m.Codice, 
                    m.ConversionId,
                    m.Descrizione
                      
                    FROM Millesimi m 
                    INNER JOIN Condomini c 
                    ON c.Id  = m.CondominioId
                    WHERE coalesce(c.CodiceFiscale,'')<>''
                    AND m.CondominioId = @IdCondominio
                    ORDER BY m.CondominioId, m.Id               
                ";
            return getDataTableFromQuery(query, "tabelle millesimali per condominio",parameters);
        }

         /// <summary>
         /// Returns one row per unit in the given table, with scale code and description, the unit
         /// code as Interno, the unit's ConversionId as ProgressivoUi, and the millesimi value. The
         /// inner joins drop units that have no matching Ui or scale row.
         /// </summary>
         private CEsitoOperazione<DataTable> getMillesimi(object pIdTabella)
        {
            var parameters = new List<SQLiteParameter>();
            parameters.Add(new SQLiteParameter("@IdMillesimi", pIdTabella));
            string query = $@"  
                    SELECT m.Id as TabellaId,
                    m.Codice, 
                    m.Descrizione,
                    s.Codice AS CodiceScala,
                    s.Descrizione AS DescrizioneScala,
                    u.Codice  AS Interno,
                    u.ConversionId as ProgressivoUi,
                    mu.Valore 

                    FROM Millesimi m 
                    INNER JOIN MillesimiUi mu 
                    ON mu.MillesimiId  = m.Id 
                    INNER JOIN Ui u 
                    ON u.Id  = mu.UiId
                    INNER JOIN ""Scale"" s 
                    ON s.Id  = u.ScalaId 
                    WHERE m.Id = @IdMillesimi    
                    ORDER BY u.Codice, u.Codice
                    ";
            return getDataTableFromQuery(query, "tabelle millesimali",parameters);
        }

        /// <summary>
        /// Returns the text of a CTE named uiComposizioneAdOggi, which keeps compositions that
        /// started on or before today and end today or later. Callers put it before their SELECT so
        /// they can read the CTE by name.
        /// </summary>
        string getQueryUiComposizioneAdOggi()
        {
            // A DataFine equal to '0001-01-01 00:00:00' is replaced by '9999-12-31' before
            // comparing, so such rows count as open-ended. The comparison is on text, so a
            // DataFine on today's date with a time part still counts as valid.
            return $@"
                    --fissare la composizione delle unità immobiliari al giorno odierno
                    WITH uiComposizioneAdOggi AS ( SELECT * FROM UiComposizione
                    WHERE DataInizio <= date('now')
	                    AND (
		                    CASE
			                    WHEN DataFine = '0001-01-01 00:00:00' THEN '9999-12-31'
			                    ELSE DataFine
		                    END
	                    ) >= date('now') )
            ";
        }





        /// <summary>
        /// per ogni ui capisce il numero di Principali e di Non Principali
        /// tassativo alla fase di composizione dei dati ui problematici
        /// gli sarà applicata la tipologia di quello di tipo 4 in quanto maggiormente rappresntativo
        /// </summary>
        /// <returns></returns>
        private CEsitoOperazione<DataTable> getDatiUITipologia()
        {
            // Counts, for each unit and role type, the currently valid composition rows that are
            // not principal. ImportaUnitaImmobiliari loads these rows into CUITipo objects and
            // uses them to detect co-ownership.
            string subqueryComposizione = getQueryUiComposizioneAdOggi();


            // Grouping by UiId and Tipologia gives one row per unit and role.
            // PresenzaNonPrincipali is 0 when all of that unit's rows for the role are principal.
            string query = $@"
                    {subqueryComposizione}
                    SELECT  uic.UiId, 
                            uic.Tipologia,
                            sum(CASE WHEN  Principale= 0 THEN 1 ELSE 0 END) AS PresenzaNonPrincipali
                    FROM uiComposizioneAdOggi uic 
                    GROUP BY uic.UiId , uic.Tipologia
                ";

            return getDataTableFromQuery(query, "dati unità immobiliari tipologia");
        }

        /// <summary>
        /// Produces one row per currently valid composition of a unit in a condominium with a
        /// fiscal code, joined to its subject, scale and condominium. Building code and name are
        /// fixed literals, so every unit is placed in building 'A'.
        /// </summary>
        private CEsitoOperazione<DataTable> getDatiUI()
        {
            string subqueryComposizione = getQueryUiComposizioneAdOggi();


            // check_principali counts non-principal rows per unit, role and subject. The WHERE
            // drops a principal row whenever the same subject has non-principal rows with the same
            // role on the same unit. For example, a subject with one principal and two
            // non-principal owner rows on unit 10 keeps only the two non-principal rows, while a
            // subject holding only the principal row keeps it.
            string query = $@"
                    {subqueryComposizione}
                    SELECT
	                c.ConversionId AS CodiceCondominio,
	                c.Id AS CondominioId,
	                'A' AS CodiceEdificio,
	                'Edificio' AS NomeEdificio,
	                sc.Codice AS CodiceScala,
	                sc.Descrizione AS DescrizioneScala,
                    ui.ConversionId as ProgressivoUi,
	                COALESCE(ui.Codice,'') AS Interno,
	                ui.Classificazione,
	                uc.tipologia,
	                uc.Percentuale,
	                uc.Principale,
	                ui.Piano,
	                c.CatastoCodice,
	                c.CatastoFoglio,
	                ui.CatastoParticella,
	                ui.CatastoSubalterno,
	                ui.Id AS UnitaImmobiliareId,
	                s.ConversionId AS CodiceSoggetto,
	                s.Nome,
	                s.CodiceFiscale,
	                s.PartitaIva,
	                uc.Principale,
	                check_principali.PresenzaNonPrincipali
	
	
                FROM
	                uiComposizioneAdOggi uc
                INNER JOIN Ui ui 
	                ON ui.Id = uc.UiId
                INNER JOIN Soggetti s 
	                ON s.Id = uc.SoggettoId
                INNER JOIN ""SCALE"" sc
	                ON sc.Id = ui.ScalaId
                INNER JOIN Condomini c 
	                ON c.Id = sc.CondominioId
                

                    LEFT JOIN (
                            SELECT  uic.UiId, 
                                    uic.Tipologia,
                                    uic.SoggettoId,
                                    sum(CASE WHEN  Principale= 0 THEN 1 ELSE 0 END) AS PresenzaNonPrincipali
                            FROM uiComposizioneAdOggi uic 
                            GROUP BY uic.UiId , uic.Tipologia, uic.SoggettoId
                        ) AS check_principali
                        ON check_principali.UiID = uc.UiID
                        AND check_principali.Tipologia = uc.Tipologia
                        AND check_principali.SoggettoId = uc.SoggettoId
		
                WHERE
                    --se ci sono <<non principali>> esportare solo quelli
                    --se c'è solo la <<principale>> esportare quella con 100%
	                NOT (uc.Principale= 1 AND COALESCE(presenzaNonPrincipali,0) > 0)
	
	                AND COALESCE(c.CodiceFiscale,''	)<> ''
                ";

            return getDataTableFromQuery(query, "dati unità immobiliari");
        }


        /// <summary>
        /// Addresses of one owner, selected by owner id and reference type, so the same query
        /// serves subjects (4) and suppliers (3). There is no ORDER BY, so which address counts as
        /// first follows the row order SQLite returns.
        /// </summary>
        private CEsitoOperazione<DataTable> getIndirizziSoggetto(object pSoggettoId, object pTipoRiferimento)
        {
            var parameters = new List<SQLiteParameter>();
            parameters.Add(new SQLiteParameter("@soggettoid", pSoggettoId));
            parameters.Add(new SQLiteParameter("@tiporiferimento", pTipoRiferimento));

            string query = $@"  SELECT i.* 
                    FROM Indirizzi i
                    WHERE i.TipoRiferimento = @tiporiferimento
                    AND i.RiferimentoId = @soggettoid
                ";
            return getDataTableFromQuery(query, "indirizzi del soggetto", parameters);
        }

        /// <summary>
        /// Contacts of one owner and one contact type. Callers issue one such query per
        /// CEnumTipoContatto value, each without an ORDER BY.
        /// </summary>
        private CEsitoOperazione<DataTable> getContattiSoggetto(
            object pSoggettoId,
            object pTipoRiferimento,
            object pTipoContatto)
        {
            var parameters = new List<SQLiteParameter>();
            parameters.Add(new SQLiteParameter("@soggettoid", pSoggettoId));
            parameters.Add(new SQLiteParameter("@tiporiferimento", pTipoRiferimento));
            parameters.Add(new SQLiteParameter("@tipoContatto", pTipoContatto));

            string query = $@"  SELECT c.* 
                    FROM Contatti c
                    WHERE c.TipoRiferimento = @tiporiferimento
                    AND c.RiferimentoId = @soggettoid
                    AND c.TipoContatto = @tipoContatto
                ";
            return getDataTableFromQuery(query, "contatti del soggetto", parameters);
        }


        /// <summary>
        /// Bank accounts of one owner, filtered by owner id and reference type; the result order
        /// decides which IBAN fills the first slot.
        /// </summary>
        private CEsitoOperazione<DataTable> getContiCorrentiSoggetto(
            object pSoggettoId,
            object pTipoRiferimento)
        {
            var parameters = new List<SQLiteParameter>();
            parameters.Add(new SQLiteParameter("@soggettoid", pSoggettoId));
            parameters.Add(new SQLiteParameter("@tiporiferimento", pTipoRiferimento));

            string query = $@"  SELECT cc.* 
                    FROM ContiCorrenti cc
                    WHERE cc.RiferimentoId = @soggettoid
                    AND cc.TipoRiferimento = @tiporiferimento";
            return getDataTableFromQuery(query, "conti correnti del soggetto", parameters);
        }
        #endregion

        /// <summary>
        /// Joins the trimmed first code and the untrimmed second code with _separatoreCodici, so "
        /// 12 " and "3" give "12__3".
        /// </summary>
        private string CodicePerObridex(string pCodice, string pCodice2)
        {
            return pCodice.Trim() + _separatoreCodici + pCodice2;
        }

        /// <summary>
        /// Trims the condominium code. Condominiums, units, exercises and plan-of-accounts rows all
        /// pass their codes through here, so the same condominium carries an identical code in
        /// every file.
        /// </summary>
        private string CodiceCondominioPerObridex(string pCodice)
        {
            return pCodice.Trim()??"";
        }

        /// <summary>
        /// Trims the unit code and replaces an empty result with "0". Both "  " and a DBNull
        /// column, whose ToString is empty, become "0". Units and millesimi details both use this,
        /// so their interno values match.
        /// </summary>
        private string CodiceInternoPerObridex(string pInterno)
        {
            string codice = pInterno.Trim();
            if (string.IsNullOrEmpty(codice))
            {
                codice = "0";
            }
            return codice??"";
        }


        /// <summary>
        /// Builds one CCondominioCSV per row of getCondomini and appends it to _listaCondomini,
        /// which the result then carries. Up to five bank accounts fill the numbered iban, sia, cuc
        /// and Swift fields; further accounts are logged and added as warnings. Cash and fund names
        /// are set empty.
        /// </summary>
        public async Task<CEsitoOperazione<List<CCondominioCSV>>> ImportaCondomini()
        {
            CEsitoOperazione<List<CCondominioCSV>> esito = new CEsitoOperazione<List<CCondominioCSV>>();

            try
            {
                // The delay is the only await; every query in this method runs synchronously after
                // it.
                await Task.Delay(10);
      
                var operazioneCondomini = getCondomini();
                if (operazioneCondomini.IsErrore)
                {
                    return CEsitoOperazione<List<CCondominioCSV>>.CreaEsitoErrore($"Errore nel caricamento elenco condomini {operazioneCondomini.descrizione}");
                }
                var elencoCondomini = operazioneCondomini.datoAggiuntivo;

                // An empty result is not an error: a warning goes onto the shared esitoOperazione
                // and the loop simply does not run.
                if (elencoCondomini.Rows.Count == 0)
                {
                    esitoOperazione.AggiungiEsitoSoggetto("Importazione condomini", EsitoOperazioneEnum.avviso, TipoErroreEnum.nonDefinito, "Nessun condominio trovato");
                }

                foreach (DataRow riga in elencoCondomini.Rows)
                {
                    CCondominioCSV condominio = new CCondominioCSV();

                    // The raw database id is kept next to the exported code. ImportaMillesimi uses
                    // it to match this condominium to its exercise and to query its tables.
                    condominio.IdCondominio = riga["Id"];

                    condominio.amministratore = riga["NomeAmministratore"].ToString();
                    // The exported code is the trimmed ConversionId. Units, exercises and accounts
                    // derive their condominium codes from the same column through the same helper.
                    condominio.codice = CodiceCondominioPerObridex(riga["ConversionId"].ToString());
                    condominio.tipo = TraduciTipologiaCondominio(riga["Tipologia"].ToString());
                    condominio.nome = riga["Denominazione"].ToString();
                    condominio.c_fisc = riga["CodiceFiscale"].ToString();
                    condominio.indirizzo = riga["Via"].ToString();
                    condominio.civico = "";
                    condominio.cap = riga["Cap"].ToString();
                    condominio.comune = riga["Comune"].ToString();
                    condominio.provincia = riga["Provincia"].ToString();


                    //conti correnti del condominio
                    var operazioneContiCorrenti = getContiCorrentiCondominio(riga["Id"]);
                    // A failure loading the accounts is recorded only as a warning on
                    // esitoOperazione, and the loop continues with the next condominium row.
                    if (operazioneContiCorrenti.IsErrore)
                    {
                        esitoOperazione.AggiungiEsitoSoggetto("Caricamento CC Condomini", EsitoOperazioneEnum.avviso, TipoErroreEnum.nonDefinito, "Errore nel caricamento elenco conti correnti del condominio " + condominio.nome + " : " + operazioneContiCorrenti.descrizione);
                    }
                    else
                    {
                        var elencoCC = operazioneContiCorrenti.datoAggiuntivo;
                        // This warning is issued once per condominium before the loop; the loop
                        // then adds one more warning for each skipped account.
                        if (elencoCC.Rows.Count > MAX_NUMEROCC_IMPORTABILI)
                        {
                            esito.AggiungiEsitoSoggetto("", EsitoOperazioneEnum.avviso, TipoErroreEnum.nonDefinito,
                               $"Il condominio {condominio.nome} ha più di {MAX_NUMEROCC_IMPORTABILI} conti correnti,"
                               + $" soltanto i primi tre conti correnti saranno importati.");
                        }
                        // i counts accounts from 1 in query order, and values 1 to 5 select the
                        // slot. The third account therefore fills iban3, sia3, cuc3 and Swift3.
                        int i = 0;
                        foreach (DataRow rigaCC in elencoCC.Rows)
                        {
                            i++;
                            if (i == 1)
                            {
                                condominio.iban1 = rigaCC["CodiceIban"].ToString();
                                condominio.sia1 = rigaCC["CodiceSia"].ToString();
                                condominio.cuc1 = rigaCC["CodiceCuc"].ToString();
                                condominio.Swift1 = rigaCC["CodiceSwift"].ToString();
                            }
                            else if (i == 2)
                            {
                                condominio.iban2 = rigaCC["CodiceIban"].ToString();
                                condominio.sia2 = rigaCC["CodiceSia"].ToString();
                                condominio.cuc2 = rigaCC["CodiceCuc"].ToString();
                                condominio.Swift2 = rigaCC["CodiceSwift"].ToString();
                            }
                            else if (i == 3)
                            {
                                condominio.iban3 = rigaCC["CodiceIban"].ToString();
                                condominio.sia3 = rigaCC["CodiceSia"].ToString();
                                condominio.cuc3 = rigaCC["CodiceCuc"].ToString();
                                condominio.Swift3 = rigaCC["CodiceSwift"].ToString();
                            }
                            else if (i == 4)
                            {
                                condominio.iban4 = rigaCC["CodiceIban"].ToString();
                                condominio.sia4 = rigaCC["CodiceSia"].ToString();
                                condominio.cuc4 = rigaCC["CodiceCuc"].ToString();
                                condominio.Swift4 = rigaCC["CodiceSwift"].ToString();
                            }
                            else if (i == 5)
                            {
                                condominio.iban5 = rigaCC["CodiceIban"].ToString();
                                condominio.sia5 = rigaCC["CodiceSia"].ToString();
                                condominio.cuc5 = rigaCC["CodiceCuc"].ToString();
                                condominio.Swift5 = rigaCC["CodiceSwift"].ToString();
                            }
                            else
                            {
                                // A sixth or later account is not stored. Its IBAN is logged for
                                // the user and added to the result as a warning.
                                var descrizioneEsitoOperazione = 
                                    $"Il condominio {condominio.nome} ha più di {MAX_NUMEROCC_IMPORTABILI} conti correnti,"
                                    + $" il conto con iban {rigaCC["CodiceIban"].ToString()} non è stato importato";

                                Logga(descrizioneEsitoOperazione, LogGravitaEnum.per_utente);
                                esito.AggiungiEsitoSoggetto("", EsitoOperazioneEnum.avviso, TipoErroreEnum.nonDefinito, descrizioneEsitoOperazione);
                            }
                        }

                        // These fields have no source column here and are always written empty.
                        condominio.nome_cassa1 = "";
                        condominio.nome_cassa2 = "" ;
                        condominio.nome_fondo1 = "";
                        condominio.descrizione_fondo1 = "";
                        condominio.nome_fondo2 = "";
                        condominio.descrizione_fondo2 = "";
                        condominio.nome_fondo3 = "";
                        condominio.descrizione_fondo3 = "";
                        condominio.nome_fondo4 = "";
                        condominio.descrizione_fondo4 = "";
                        condominio.nome_fondo5 = "";
                        condominio.descrizione_fondo5 = "";

                        _listaCondomini.Add(condominio);
                    }



                }


            }
            catch (Exception err) { return CEsitoOperazione<List<CCondominioCSV>>.CreaEsitoErrore($"Errore imprevisto in {MethodBase.GetCurrentMethod()} - {err}"); }

            esito.datoAggiuntivo = _listaCondomini;
            return esito;
        }

        /// <summary>
        /// Builds one CNominativoCSV per subject from getSoggetti and appends it to
        /// _listaNominativi. For each subject it runs one address query, five contact queries and
        /// one bank-account query. A failure in any of them aborts the whole method with an error,
        /// leaving already-added subjects in the list.
        /// </summary>
        public async Task<CEsitoOperazione<List<CNominativoCSV>>> ImportaNominativiDaSoggetti()
        {

            CEsitoOperazione<List<CNominativoCSV>> esito = new CEsitoOperazione<List<CNominativoCSV>>();

            try
            {
                await Task.Delay(10);
                var operazioneNominativi = getSoggetti();
                if (operazioneNominativi.IsErrore)
                {
                    return CEsitoOperazione<List<CNominativoCSV>>.CreaEsitoErrore($"Errore nel caricamento elenco soggetti {operazioneNominativi.descrizione}");
                }
                var elencoNominativi = operazioneNominativi.datoAggiuntivo;
                if (elencoNominativi.Rows.Count == 0)
                {
                    esito.AggiungiEsitoSoggetto("Soggetti", EsitoOperazioneEnum.avviso, TipoErroreEnum.nonDefinito, $"La tabella dei Soggetti è vuota.");
                }

                foreach (DataRow riga in elencoNominativi.Rows)
                {
                    CNominativoCSV nominativo = new CNominativoCSV();

                    //importante assegnare subito il db id del soggetto. 
                    nominativo.NominativoId = riga["Id"];

                    // Known salutation strings are translated by ConversioneTitolo; other titles
                    // pass through unchanged.
                    nominativo.Titolo = ConversioneTitolo(riga["Titolo"].ToString());
                    // The exported code is the ConversionId, which unit rows also use as
                    // id_nominativo.
                    nominativo.Id = riga["ConversionId"].ToString(); ;
                    nominativo.Cognome = "";
                    nominativo.Nome = "";
                    nominativo.RagioneSociale = riga["Nome"].ToString();
                    // The subject's single Nome column goes into RagioneSociale, with Cognome and
                    // Nome left empty. When it is empty the code is used instead, so ConversionId
                    // 42 with no name gives RagioneSociale "42".
                    if (string.IsNullOrEmpty(nominativo.RagioneSociale))
                    {
                        nominativo.RagioneSociale = nominativo.Id??"";
                    }
                    nominativo.CodiceFiscale = riga["CodiceFiscale"].ToString();
                    nominativo.PartitaIva = riga["PartitaIva"].ToString();

                    //indirizzi del nominativo
                    var operazioneIndirizzi = getIndirizziSoggetto(riga["Id"], (int)CEnumTipoRiferimento.Soggetti);
                    // Unlike condominium accounts, an address query failure here stops the method
                    // with an error.
                    if (operazioneIndirizzi.IsErrore)
                    {
                        return CEsitoOperazione<List<CNominativoCSV>>.CreaEsitoErrore($"Errore nel caricamento elenco indirizzi del soggetto {nominativo.RagioneSociale} : " + operazioneIndirizzi.descrizione);
                    }
                    var elencoIndirizzi = operazioneIndirizzi.datoAggiuntivo;
                    // Only two addresses fit: the first becomes the main address and the second
                    // the postal one. Later ones are logged and reported in the loop.
                    if (elencoIndirizzi.Rows.Count > 2)
                    {
                        esito.AggiungiEsitoSoggetto("Soggetti", EsitoOperazioneEnum.avviso, TipoErroreEnum.nonDefinito, "Il soggetto " + nominativo.RagioneSociale + " ha più di 2 indirizzi, soltanto i primi due indirizzisaranno importati.");
                    }
                    // i numbers the address rows from 1; it is reused below for bank accounts
                    // after being reset.
                    int i = 0;
                    foreach (DataRow rigaIndirizzi in elencoIndirizzi.Rows)
                    {
                        i++;
                        if (i == 1)
                        {
                            nominativo.Indirizzo = rigaIndirizzi["Via"].ToString();
                            nominativo.NumeroCivico = "";
                            nominativo.Cap = rigaIndirizzi["Cap"].ToString();
                            nominativo.Citta = rigaIndirizzi["Comune"].ToString();
                            nominativo.Provincia = rigaIndirizzi["Provincia"].ToString();
                            nominativo.CodiceNazione = "";
                        }
                        else if (i == 2)
                        {
                            nominativo.IndirizzoPostale = rigaIndirizzi["Via"].ToString();
                            nominativo.NumeroCivicoPostale = "";
                            nominativo.CapPostale = rigaIndirizzi["Cap"].ToString();
                            nominativo.CittaPostale = rigaIndirizzi["Comune"].ToString();
                            nominativo.ProvinciaPostale = rigaIndirizzi["Provincia"].ToString();
                            nominativo.CodiceNazionePostale = "";
                        }
                        else
                        {
                            var descrizioneEsitoOperazione ="Il soggetto " + nominativo.RagioneSociale  + " ha più di 2 indirizzi, l'indirizzo " + rigaIndirizzi["Via"].ToString() +   " non è stato importato";
                            Logga(descrizioneEsitoOperazione, LogGravitaEnum.per_utente);                                                        
                            esito.AggiungiEsitoSoggetto("Soggetti", EsitoOperazioneEnum.avviso, TipoErroreEnum.nonDefinito, descrizioneEsitoOperazione);
                        }
                    }

                    //altri campi fissi su lista nominativi
                    nominativo.RegimeFiscale = "";
                    nominativo.Tipo = "";
                    nominativo.CodiceTributoF24 = "";
                    nominativo.PercentualeRA = "";
                    nominativo.PercentualeIVA = "";
                    nominativo.PercentualeRP = "";
                    nominativo.ApplicaRASuRP = "";


                    //telefoni

                    Dictionary<CEnumTipoContatto, CTipoContatto> numeriContatti = new Dictionary<CEnumTipoContatto, CTipoContatto>() {
                            { CEnumTipoContatto.TelFisso ,   new CTipoContatto{ max=3, Descrizione ="Telefono fisso"} },
                            { CEnumTipoContatto.Email,       new CTipoContatto{ max=2, Descrizione ="Email"}},
                            { CEnumTipoContatto.Pec  ,       new CTipoContatto{ max=1, Descrizione ="Pec"}},
                            { CEnumTipoContatto.Fax ,        new CTipoContatto{ max=1, Descrizione ="Fax"}},
                            { CEnumTipoContatto.Cellulare ,  new CTipoContatto{ max=3, Descrizione ="Cellulare"}}
                       };


                    // Each contact type is queried separately. j counts that type's rows from 1,
                    // and only rows up to max are stored, so a fourth mobile number is logged
                    // instead of stored.
                    foreach (var item in numeriContatti)
                    {
                        var operazioneContatti = getContattiSoggetto(riga["Id"], (int)CEnumTipoRiferimento.Soggetti, (int)item.Key);
                        if (operazioneContatti.IsErrore)
                        {
                            return CEsitoOperazione<List<CNominativoCSV>>.CreaEsitoErrore($"Errore nel caricamento elenco contatti del tipo '{item.Value.Descrizione}' del soggetto '{nominativo.RagioneSociale}' : '{operazioneContatti.descrizione}'");
                        }
                        var elencoContatti = operazioneContatti.datoAggiuntivo;
                        if (elencoContatti.Rows.Count > item.Value.max)
                        {
                            var logmessage = $"Il soggetto {nominativo.RagioneSociale} ha più di '{item.Value.max}' contatti del tipo '{item.Value.Descrizione}', " +
                                $"soltanto i primi '{item.Value.max}' saranno importati.";
                            esito.AggiungiEsitoSoggetto("", EsitoOperazioneEnum.avviso, TipoErroreEnum.nonDefinito, logmessage);
                        }
                        int j = 0;
                        foreach (DataRow rigaContatti in elencoContatti.Rows)
                        {
                            j++;
                            // The switch maps the row number to a numbered field; types with max
                            // 1, such as Pec and Fax, use only the first row.
                            if (j <= item.Value.max)
                            {
                                switch (item.Key)
                                {
                                    case CEnumTipoContatto.TelFisso:
                                        if (j == 1) { nominativo.Tel1 = rigaContatti["Valore"].ToString(); }
                                        else if (j == 2) { nominativo.Tel2 = rigaContatti["Valore"].ToString(); }
                                        else if (j == 3) { nominativo.Tel3 = rigaContatti["Valore"].ToString(); }
                                        break;
                                    case CEnumTipoContatto.Email:
                                        if (j == 1) { nominativo.Email1 = rigaContatti["Valore"].ToString(); }
                                        else if (j == 2) { nominativo.Email2 = rigaContatti["Valore"].ToString(); }
                                        break;
                                    case CEnumTipoContatto.Pec:
                                        if (j == 1) { nominativo.Pec = rigaContatti["Valore"].ToString(); }
                                        break;
                                    case CEnumTipoContatto.Fax:
                                        if (j == 1) { nominativo.Fax = rigaContatti["Valore"].ToString(); }
                                        break;
                                    case CEnumTipoContatto.Cellulare:
                                        if (j == 1) { nominativo.Cell1 = rigaContatti["Valore"].ToString(); }
                                        else if (j == 2) { nominativo.Cell2 = rigaContatti["Valore"].ToString(); }
                                        else if (j == 3) { nominativo.Cell3 = rigaContatti["Valore"].ToString(); }
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                Logga($"Il soggetto {nominativo.RagioneSociale} ha più di {item.Value} contatti del tipo" +
                            $" {item.Key}," +
                            $" il contatto {rigaContatti["Valore"].ToString()} non è stato importato", LogGravitaEnum.per_utente);
                            }
                        }
                    }


                    nominativo.Www = "";

                    var operazioneContiCorrenti = getContiCorrentiSoggetto(riga["Id"], (int)CEnumTipoRiferimento.Soggetti);
                    if (operazioneContiCorrenti.IsErrore)
                    {
                        return CEsitoOperazione<List<CNominativoCSV>>.CreaEsitoErrore($"Errore nel caricamento elenco conti correnti del soggetto {nominativo.RagioneSociale} : " + operazioneContiCorrenti.descrizione);
                    }
                    var elencoContiCorrenti = operazioneContiCorrenti.datoAggiuntivo;
                    // Two IBAN slots are available; extra accounts produce one warning here and
                    // one log line each in the loop.
                    int maxContiCorrenti = 2;
                    if (elencoContiCorrenti.Rows.Count > maxContiCorrenti)
                    {
                        esito.AggiungiEsitoSoggetto("", EsitoOperazioneEnum.avviso, TipoErroreEnum.nonDefinito, $"Il soggetto {nominativo.RagioneSociale} ha più di {maxContiCorrenti} conti correnti, " + $"soltanto i primi {maxContiCorrenti} saranno importati.");
                    }
                    // The address loop left i at the number of addresses, so it has to be reset
                    // before accounts are numbered.
                    i = 0;
                    foreach (DataRow rigaContiCorrenti in elencoContiCorrenti.Rows)
                    {
                        i++;
                        if (i == 1)
                        {
                            nominativo.Iban1 = rigaContiCorrenti["CodiceIban"].ToString();
                        }
                        else if (i == 2)
                        {
                            nominativo.Iban2 = rigaContiCorrenti["CodiceIban"].ToString();
                        }
                        else
                        {
                            Logga($"Il soggetto {nominativo.RagioneSociale} ha più di {maxContiCorrenti} conti correnti,"  +                                 
                              $" il conto con iban {rigaContiCorrenti["CodiceIban"].ToString()} non è stato importato", LogGravitaEnum.per_utente);//errore le altre non le posso mettere
                       
                        }
                    }


                    nominativo.Whatsapp = "";


                    // The record is added only after all its sub-queries succeeded.
                    _listaNominativi.Add(nominativo);
                }

            }
            catch (Exception err) { return CEsitoOperazione<List<CNominativoCSV>>.CreaEsitoErrore($"Errore imprevisto in {MethodBase.GetCurrentMethod()} - {err}"); }

            esito.datoAggiuntivo = _listaNominativi;
            return esito;

        }



        /// <summary>
        /// Same construction as for subjects, but reading Fornitori with reference type 3 and
        /// appending to the same _listaNominativi. Supplier rows also fill fiscal regime, sector
        /// type, F24 tax code, and the withholding, VAT and social-security percentages.
        /// </summary>
        private async Task<CEsitoOperazione<List<CNominativoCSV>>> ImportaNominativiDaFornitori()
        {

            CEsitoOperazione<List<CNominativoCSV>> esito = new CEsitoOperazione<List<CNominativoCSV>>();

            try
            {
                await Task.Delay(10);
                var operazione = getFornitori();
                if (operazione.IsErrore)
                {
                    return CEsitoOperazione<List<CNominativoCSV>>.CreaEsitoErrore($"Errore nel caricamento elenco fornitori {operazione.descrizione}");
                }
                var elenco = operazione.datoAggiuntivo;
                var numeroRighe = elenco.Rows.Count;

                foreach (DataRow riga in elenco.Rows)
                {
                    CNominativoCSV nominativo = new CNominativoCSV();

                    nominativo.Titolo = "";
                    // The F prefix separates supplier codes from subject codes in the shared list,
                    // so ConversionId 15 becomes "F15".
                    nominativo.Id = "F" + riga["ConversionId"].ToString(); ;
                    nominativo.Cognome = riga["Cognome"].ToString();
                    nominativo.Nome = riga["Nome"].ToString();
                    nominativo.RagioneSociale = riga["RagioneSociale"].ToString();

                    // The code replaces the company name only when company name, first name and
                    // surname are all empty.
                    if (string.IsNullOrEmpty(nominativo.RagioneSociale) && string.IsNullOrEmpty(nominativo.Nome) && string.IsNullOrEmpty(nominativo.Cognome))
                    {
                        nominativo.RagioneSociale = nominativo.Id??"";
                    }

                    nominativo.CodiceFiscale = riga["CodiceFiscale"].ToString();
                    nominativo.PartitaIva = riga["PartitaIva"].ToString();

                    //indirizzi del nominativo
                    var operazioneIndirizzi = getIndirizziSoggetto(riga["Id"], (int)CEnumTipoRiferimento.Fornitori);
                    // An address query failure aborts the supplier import with an error.
                    if (operazioneIndirizzi.IsErrore)
                    {
                        return CEsitoOperazione<List<CNominativoCSV>>.CreaEsitoErrore($"Errore nel caricamento elenco indirizzi del soggetto {nominativo.RagioneSociale} : " + operazioneIndirizzi.descrizione);
                    }
                    var elencoIndirizzi = operazioneIndirizzi.datoAggiuntivo;
                    if (elencoIndirizzi.Rows.Count > 2)
                    {
                        esito.AggiungiEsitoSoggetto("", EsitoOperazioneEnum.avviso, TipoErroreEnum.nonDefinito, $"Il soggetto {nominativo.RagioneSociale} ha più di 2 indirizzi, soltanto i primi due indirizzisaranno importati.");
                    }
                    int i = 0;
                    foreach (DataRow rigaIndirizzi in elencoIndirizzi.Rows)
                    {
                        i++;
                        if (i == 1)
                        {
                            nominativo.Indirizzo = rigaIndirizzi["Via"].ToString();
                            nominativo.NumeroCivico = "";
                            nominativo.Cap = rigaIndirizzi["Cap"].ToString();
                            nominativo.Citta = rigaIndirizzi["Comune"].ToString();
                            nominativo.Provincia = rigaIndirizzi["Provincia"].ToString();
                            nominativo.CodiceNazione = "";
                        }
                        else if (i == 2)
                        {
                            nominativo.IndirizzoPostale = rigaIndirizzi["Via"].ToString();
                            nominativo.NumeroCivicoPostale = "";
                            nominativo.CapPostale = rigaIndirizzi["Cap"].ToString();
                            nominativo.CittaPostale = rigaIndirizzi["Comune"].ToString();
                            nominativo.ProvinciaPostale = rigaIndirizzi["Provincia"].ToString();
                            nominativo.CodiceNazionePostale = "";
                        }
                        else
                        {
                            Logga("Il soggetto " + nominativo.RagioneSociale + " ha più di 2 indirizzi, l'indirizzo " + 
                                rigaIndirizzi["Via"].ToString() + " non è stato importato", LogGravitaEnum.per_utente);
                        }
                    }

                    // RF01 is the default; a RegimeMinimo whose text is exactly "1" switches it to
                    // RF02.
                    nominativo.RegimeFiscale = "RF01";
                    if (riga["RegimeMinimo"].ToString()=="1")
                    {                        
                            nominativo.RegimeFiscale = "RF02";     
                    }

                    // The supplier sector is mapped onto the target's category list.
                    // CaricaListeObridex must have filled that list first.
                    nominativo.Tipo = ConversioneTipoFornitore(riga["DescrizioneSettore"].ToString());
                    // These values are copied as text, without conversion or range checks.
                    nominativo.CodiceTributoF24 = riga["Tributo"].ToString();
                    nominativo.PercentualeRA = riga["Ritenuta"].ToString();
                    nominativo.PercentualeIVA = riga["Iva"].ToString();
                    nominativo.PercentualeRP = riga["CassaPrevidenziale"].ToString();
                    nominativo.ApplicaRASuRP = riga["CassaPrevidenzialeApplicaRitenute"].ToString();


                    Dictionary<CEnumTipoContatto, CTipoContatto> numeriContatti = new Dictionary<CEnumTipoContatto, CTipoContatto>() {
                            { CEnumTipoContatto.TelFisso ,   new CTipoContatto{ max=3, Descrizione ="Telefono fisso"} },
                            { CEnumTipoContatto.Email,       new CTipoContatto{ max=2, Descrizione ="Email"}},
                            { CEnumTipoContatto.Pec  ,       new CTipoContatto{ max=1, Descrizione ="Pec"}},
                            { CEnumTipoContatto.Fax ,        new CTipoContatto{ max=1, Descrizione ="Fax"}},
                            { CEnumTipoContatto.Cellulare ,  new CTipoContatto{ max=3, Descrizione ="Cellulare"}}
                       };


                    // Same per-type contact loop as for subjects, with the supplier reference
                    // type.
                    foreach (var item in numeriContatti)
                    {
                        var operazioneContatti = getContattiSoggetto(riga["Id"], (int)CEnumTipoRiferimento.Fornitori, (int)item.Key);
                        if (operazioneContatti.IsErrore)
                        {
                            return CEsitoOperazione<List<CNominativoCSV>>.CreaEsitoErrore($"Errore nel caricamento elenco contatti del tipo '{item.Value.Descrizione}' del soggetto '{nominativo.RagioneSociale}' : '{operazioneContatti.descrizione}'");
                        }
                        var elencoContatti = operazioneContatti.datoAggiuntivo;
                        if (elencoContatti.Rows.Count > item.Value.max)
                        {
                            var logmessage = $"Il soggetto {nominativo.RagioneSociale} ha più di '{item.Value.max}' contatti del tipo '{item.Value.Descrizione}', " +
                                $"soltanto i primi '{item.Value.max}' saranno importati.";
                            esito.AggiungiEsitoSoggetto("", EsitoOperazioneEnum.avviso, TipoErroreEnum.nonDefinito, logmessage);
                        }
                        int j = 0;
                        foreach (DataRow rigaContatti in elencoContatti.Rows)
                        {
                            j++;
                            if (j <= item.Value.max)
                            {
                                switch (item.Key)
                                {
                                    case CEnumTipoContatto.TelFisso:
                                        if (j == 1) { nominativo.Tel1 = rigaContatti["Valore"].ToString(); }
                                        else if (j == 2) { nominativo.Tel2 = rigaContatti["Valore"].ToString(); }
                                        else if (j == 3) { nominativo.Tel3 = rigaContatti["Valore"].ToString(); }
                                        break;
                                    case CEnumTipoContatto.Email:
                                        if (j == 1) { nominativo.Email1 = rigaContatti["Valore"].ToString(); }
                                        else if (j == 2) { nominativo.Email2 = rigaContatti["Valore"].ToString(); }
                                        break;
                                    case CEnumTipoContatto.Pec:
                                        if (j == 1) { nominativo.Pec = rigaContatti["Valore"].ToString(); }
                                        break;
                                    case CEnumTipoContatto.Fax:
                                        if (j == 1) { nominativo.Fax = rigaContatti["Valore"].ToString(); }
                                        break;
                                    case CEnumTipoContatto.Cellulare:
                                        if (j == 1) { nominativo.Cell1 = rigaContatti["Valore"].ToString(); }
                                        else if (j == 2) { nominativo.Cell2 = rigaContatti["Valore"].ToString(); }
                                        else if (j == 3) { nominativo.Cell3 = rigaContatti["Valore"].ToString(); }
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                Logga($"Il soggetto {nominativo.RagioneSociale} ha più di {item.Value} contatti del tipo" +
                            $" {item.Key}," +
                            $" il contatto {rigaContatti["Valore"].ToString()} non è stato importato", LogGravitaEnum.per_utente);
                            }
                        }
                    }


                    nominativo.Www = "";

                    var operazioneContiCorrenti = getContiCorrentiSoggetto(riga["Id"], (int)CEnumTipoRiferimento.Fornitori);
                    if (operazioneContiCorrenti.IsErrore)
                    {
                        return CEsitoOperazione<List<CNominativoCSV>>.CreaEsitoErrore($"Errore nel caricamento elenco conti correnti del soggetto {nominativo.RagioneSociale} : " + operazioneContiCorrenti.descrizione);
                    }
                    var elencoContiCorrenti = operazioneContiCorrenti.datoAggiuntivo;
                    int maxContiCorrenti = 2;
                    if (elencoContiCorrenti.Rows.Count > maxContiCorrenti)
                    {
                        esito.AggiungiEsitoSoggetto("", EsitoOperazioneEnum.avviso, TipoErroreEnum.nonDefinito, $"Il soggetto {nominativo.RagioneSociale} ha più di {maxContiCorrenti} conti correnti, " + $"soltanto i primi {maxContiCorrenti} saranno importati.");
                    }
                    i = 0;
                    foreach (DataRow rigaContiCorrenti in elencoContiCorrenti.Rows)
                    {
                        i++;
                        if (i == 1)
                        {
                            nominativo.Iban1 = rigaContiCorrenti["CodiceIban"].ToString();
                        }
                        else if (i == 2)
                        {
                            nominativo.Iban2 = rigaContiCorrenti["CodiceIban"].ToString();
                        }
                        else
                        {
                            Logga($"Il soggetto {nominativo.RagioneSociale} ha più di {maxContiCorrenti} conti correnti," +
                              $" il conto con iban {rigaContiCorrenti["CodiceIban"].ToString()} non è stato importato", LogGravitaEnum.per_utente);//errore le altre non le posso mettere
                        }
                    }


                    nominativo.Whatsapp = "";


                    // Suppliers are appended after subjects, so the nominativi file lists subjects
                    // first.
                    _listaNominativi.Add(nominativo);
                }

            }
            catch (Exception err) { return CEsitoOperazione<List<CNominativoCSV>>.CreaEsitoErrore($"Errore imprevisto in {MethodBase.GetCurrentMethod()} - {err}"); }

            esito.datoAggiuntivo = _listaNominativi;
            return esito;

        }

        /// <summary>
        /// Returns "A" for the APP and ATT unit types and "B" for every other code, including
        /// unknown ones.
        /// </summary>
        private string TraduciAbitativaNonAbitativa(string pTipoUiObridex)
        {
            bool ris = new List<string> { "APP", "ATT" }.Contains(pTipoUiObridex);
            return ris ? "A" : "B";
        }


        /// <summary>
        /// Maps the source classification to a unit-type code by case-insensitive exact match, and
        /// an unrecognised non-empty classification gives "APP". The scale code is checked only
        /// when the classification is empty: a scale code containing "box" in any case gives "BO",
        /// otherwise "APP".
        /// </summary>
        private string TraduciTipoUI(string pClassificazioneGc, string pCodiceScalaGc, string pDescrizioneScalaGc)
        {
            if (!string.IsNullOrEmpty(pClassificazioneGc))
            {
                if (pClassificazioneGc.ToLower() == "abitazione")
                {
                    return "APP";
                }

                if (pClassificazioneGc.ToLower() == "garage")
                {
                    return "GAR";
                }

                if (pClassificazioneGc.ToLower() == "box auto")
                {
                    return "BO";
                }

                if (pClassificazioneGc.ToLower() == "mansarda")
                {
                    return "ATT";
                }

                if (pClassificazioneGc.ToLower() == "deposito")
                {
                    return "DEP";
                }

                if (pClassificazioneGc.ToLower() == "cantina")
                {
                    return "CAN";
                }

                if (pClassificazioneGc.ToLower() == "posto auto")
                {
                    return "PA";
                }

                if (pClassificazioneGc.ToLower() == "lastrico")
                {
                    return "SOL";
                }

                if (pClassificazioneGc.ToLower() == "bottega")
                {
                    return "NEG";
                }

                if (pClassificazioneGc.ToLower() == "magazzino")
                {
                    return "MAG";
                }

                if (pClassificazioneGc.ToLower() == "cantinato")
                {
                    return "CAN";
                }

                if (pClassificazioneGc.ToLower() == "lastrico solare")
                {
                    return "SOL";
                }

                return "APP";//default  in mancanza di meglio
            }

            if (!string.IsNullOrEmpty(pCodiceScalaGc))
            {
                if (pCodiceScalaGc.ToLower().Contains("box"))
                {
                    return "BO";
                }
            }
            return "APP";//default  in mancanza di meglio            
        }


        /// <summary>
        /// trasforma gli schemi di importazione come nei file PopupImportData
        /// </summary>
        private async Task<CEsitoOperazione<List<CUnitaImmobiliareCSV>>> ImportaUnitaImmobiliari()
        {
            // Builds one unit row per composition row from getDatiUI, translating role and
            // ownership percentages, and appends it to _listaUnitaImmobiliari. The per-unit role
            // counts from getDatiUITipologia are loaded first into listaUITipo, so co-ownership
            // can be checked for each row.
            CEsitoOperazione<List<CUnitaImmobiliareCSV>> esito = new CEsitoOperazione<List<CUnitaImmobiliareCSV>>();

            try
            {
                await Task.Delay(10);

                //carica i dati
                var operazioneUI = getDatiUI();
                // A failure in either query returns an error before any unit is added.
                if (operazioneUI.IsErrore)
                {
                    return CEsitoOperazione<List<CUnitaImmobiliareCSV>>.CreaEsitoErrore($"Errore nel caricamento dati {operazioneUI.descrizione}");
                }
                var elenco = operazioneUI.datoAggiuntivo;

                //carica la tipologia delle uis
                var operazioneUITipo = getDatiUITipologia();
                if (operazioneUITipo.IsErrore)
                {
                    return CEsitoOperazione<List<CUnitaImmobiliareCSV>>.CreaEsitoErrore($"Errore nel caricamento dati {operazioneUITipo.descrizione}");
                }
                var elencoUITipologia = operazioneUITipo.datoAggiuntivo;
                // Convert.ToInt32 throws on a DBNull Tipologia or count; the outer catch turns
                // that into an error result for the step.
                List<CUITipo> listaUITipo = new List<CUITipo>();
                foreach (DataRow riga in elencoUITipologia.Rows)
                {
                    var nuovoUItipo = new CUITipo
                    {
                        IdUnitaImmobiliare = riga["UiId"],
                        Tipologia = Convert.ToInt32(riga["Tipologia"]),
                        PresenzaNonPrincipali = Convert.ToInt32(riga["PresenzaNonPrincipali"])
                    };
                    listaUITipo.Add(nuovoUItipo);
                }


                foreach (DataRow riga in elenco.Rows)
                {
                    if (riga["Nome"].ToString().Contains("NOMINATIVO PROVA"))
                    {
                        Logga(riga["Nome"].ToString(), LogGravitaEnum.per_utente);
                    }

                    CUnitaImmobiliareCSV unita = new CUnitaImmobiliareCSV();

                    // Id is the unit's ConversionId, the same value ImportaMillesimi writes as
                    // id_ui in the details, so unit identifiers agree between the two files.
                    unita.Id = riga["ProgressivoUi"].ToString();

                    // The raw condominium id is kept too, next to the trimmed export code.
                    unita.id_condominio = CodiceCondominioPerObridex(riga["CodiceCondominio"].ToString());

                    unita.IdCondominio = riga["CondominioId"];
                    unita.IdUnitaImmobiliare = riga["UnitaImmobiliareId"];

                    // Every unit goes into building "A", the same code that ImportaMillesimi uses
                    // for CodEdificio.
                    unita.cod_edificio = "A";
                    unita.nome_edificio = "Edificio";

                    unita.cod_scala = riga["CodiceScala"].ToString();


                    // An empty scale name falls back to the scale code.
                    unita.nome_scala = riga["DescrizioneScala"].ToString();
                    if (string.IsNullOrEmpty(unita.nome_scala))
                    {
                        unita.nome_scala = unita.cod_scala;
                    }


                    // A scale code that is empty after PulisciTestoPerCsv falls back to the scale
                    // description. ImportaMillesimi applies the same fallback, so scale codes
                    // match between the unit and millesimi files.
                    if (string.IsNullOrEmpty(CUtilityImportazione.PulisciTestoPerCsv(unita.cod_scala)))
                    {
                        unita.cod_scala = riga["DescrizioneScala"].ToString();
                    }

                    // Empty unit codes become "0" through the shared helper.
                    unita.interno = CodiceInternoPerObridex(riga["Interno"].ToString());


                    unita.tipo_cat = "F"; //Il tipo catasto può essere indicato con le lettere F (fabbricati) o T (terreni)                                       
                    // The raw classification and scale code decide the unit type, and that type
                    // then decides the abitativa flag on the next lines.
                    unita.tipo_ui = TraduciTipoUI(riga["Classificazione"].ToString(), riga["CodiceScala"].ToString(), riga["DescrizioneScala"].ToString());
                    unita.piano = riga["Piano"].ToString();
                    unita.tipo_abit = TraduciAbitativaNonAbitativa(unita.tipo_ui);
                    unita.mill_pr = "";

                    unita.sezione = riga["CatastoCodice"].ToString();
                    unita.foglio = riga["CatastoFoglio"].ToString();
                    unita.particella = riga["CatastoParticella"].ToString();
                    unita.est_particella = "";
                    unita.sub = riga["CatastoSubalterno"].ToString(); // lasciarlo così come sta
                    
                    if (riga["Nome"].ToString()=="Rossi Mario")
                    {
                        CIstanzaScraping.LogIfDebugging("a");
                    }

                    // Tipologia codes 1 to 5 map to role codes. Both 1 and 3 give "PR", and an
                    // unknown code gives "??".
                    if (riga["Tipologia"].ToString() == "1")
                    {
                        unita.ruolo = "PR";
                    }
                    else if (riga["Tipologia"].ToString() == "2")
                    {
                        unita.ruolo = "IN";
                    }
                    else if (riga["Tipologia"].ToString() == "3")
                    {
                        unita.ruolo = "PR"; //Obridex non ha il coiproprietario
                    }
                    else if (riga["Tipologia"].ToString() == "4")
                    {
                        unita.ruolo = "USU";
                    }
                    else if (riga["Tipologia"].ToString() == "5")
                    {
                        unita.ruolo = "NP";
                    }
                    else
                    {
                        unita.ruolo = "??";
                    }



                    // A principal row gets 100 in all three percentages, except a PR row on a unit
                    // that also has a co-owner composition row, which gets 0 registration, 0
                    // detention and 100 balance. A non-principal PR or IN row takes Percentuale
                    // for registration and detention and 0 for balance. Other roles take
                    // Percentuale for all three, so a non-principal USU row at 50 gives 50, 50,
                    // 50.
                    if (riga["Principale"].ToString() == "1")
                    {
                        if (unita.ruolo == "PR")
                        {
                            //nel caso di coproprietà l'importazione deve mettere 0
                            if (CercaInUiTipo(listaUITipo, unita.IdUnitaImmobiliare, (int)TipologiaUIComposizioneEnum.Coproprietario))
                            {
                                unita.percent_reg = "0"; //Obridex non ha il coiproprietario
                                unita.percent_det = "0";
                                unita.percent_bil = "100"; //non penso ci sia nulla da fare in quanto andare a scrivere la percentuale qui non equivale a cambiare l'intestatario può questo passaggio
                            }
                            else
                            {//se non c c'è nessuna coproprietà mantieni al 100
                                unita.percent_reg = "100";
                                unita.percent_det = "100";
                                unita.percent_bil = "100";
                            }

                        }
                        else
                        {
                            unita.percent_reg = "100";
                            unita.percent_det = "100";
                            unita.percent_bil = "100"; //non penso ci sia nulla da fare in quanto andare a scrivere la percentuale qui non equivale a cambiare l'intestatario può questo passaggio
                        }

                    }
                    else
                    {
                        if (unita.ruolo == "PR" || unita.ruolo == "IN")
                        {
                            unita.percent_reg = riga["Percentuale"].ToString();
                            unita.percent_det = unita.percent_reg;
                            unita.percent_bil = "0";
                        }
                        else
                        {
                            unita.percent_reg = riga["Percentuale"].ToString();
                            unita.percent_det = unita.percent_reg;
                            unita.percent_bil = unita.percent_reg;
                        }
                    }

                    // The subject's ConversionId is the nominativo code, the same value
                    // ImportaNominativiDaSoggetti writes as nominativo.Id.
                    unita.id_nominativo = riga["CodiceSoggetto"].ToString();
                    unita.cognome = "";
                    unita.nome = "";
                    unita.ragione_sociale = riga["Nome"].ToString();
                    if (string.IsNullOrEmpty(unita.ragione_sociale))
                    {
                        unita.ragione_sociale = unita.id_nominativo??"";
                    }
                    unita.codice_fiscale = riga["CodiceFiscale"].ToString();
                    unita.partita_iva = riga["PartitaIva"].ToString();

                    // One unit row is added per composition row, so a unit with two owners appears
                    // twice with different subjects.
                    _listaUnitaImmobiliari.Add(unita);
                }

            }
            catch (Exception err) { return CEsitoOperazione<List<CUnitaImmobiliareCSV>>.CreaEsitoErrore($"Errore imprevisto in {MethodBase.GetCurrentMethod()} - {err}"); }

            esito.datoAggiuntivo = _listaUnitaImmobiliari;
            return esito;
        }


        /// <summary>
        /// Compares case-insensitively against known salutations, and several inputs can share one
        /// output: "SIG.RA" and "Gentile Sig.ra" both give "Gentile Signora".
        /// </summary>
        private string ConversioneTitolo(string pTitoloSqlIte)
        {
            if (pTitoloSqlIte.ToLower() == "Gentile Sig.ra".ToLower() || pTitoloSqlIte.ToLower() == "SIG.RA".ToLower())
            {
                return "Gentile Signora";
            }
            else if (pTitoloSqlIte.ToLower() == "Egregio Sig.re".ToLower() || pTitoloSqlIte.ToLower() == "SIG.".ToLower())
            {
                return "Egregio Signore";
            }
            else if (pTitoloSqlIte.ToLower() == "Egregio Dr.".ToLower())
            {
                return "Egregio Dottore";
            }
            else if (pTitoloSqlIte.ToLower() == "Sigg.".ToLower())
            {
                return "Distinti Signori";
            }
            else if (pTitoloSqlIte.ToLower() == "SPETT.LE".ToLower())
            {
                return "Spettabile";
            }
            else if (pTitoloSqlIte.ToLower() == "DOTT.SSA".ToLower())
            {
                return "Egregio Dottore";
            }
            // Unmatched text is returned exactly as received, including its original case.
            return pTitoloSqlIte;
        }

        /// <summary>
        /// Maps a supplier sector to an entry of _listaTipiFornitoriObridex. An exact,
        /// case-sensitive match is returned as is; otherwise the first entry that
        /// CUtility.StringheSimili accepts at threshold 0.8 is returned; otherwise the input is
        /// returned unchanged. The list has to be filled by CaricaListeObridex first.
        /// </summary>
        private string ConversioneTipoFornitore(string pTipoFornitoreSQLite)
        {
            //è già corretto
            if (_listaTipiFornitoriObridex.Contains(pTipoFornitoreSQLite))
            {
                return pTipoFornitoreSQLite;
            }

            foreach (var itemObridex in _listaTipiFornitoriObridex)
            {
                // List order decides ties: the first entry accepted as similar wins, even if a
                // later entry would be closer.
                if (CUtility.StringheSimili(pTipoFornitoreSQLite, itemObridex, 0.8))
                {
                    return itemObridex;
                }
            }

            return pTipoFornitoreSQLite;
        }



        /// <summary>
        /// Turns each row of getEsercizi, one per condominium, into a CEsercizioCSV with a fixed
        /// type and fixed names, and appends it to _listaEsercizi.
        /// </summary>
        private async Task<CEsitoOperazione<List<CEsercizioCSV>>> ImportaEsercizi()
        {
            var esito = new CEsitoOperazione<List<CEsercizioCSV>>();

            try
            {
                await Task.Delay(10);

                CEsitoOperazione<DataTable> operazione = getEsercizi();
                if (operazione.IsErrore)
                {
                    return CEsitoOperazione<List<CEsercizioCSV>>.CreaEsitoErrore($"Errore nel caricamento dati {operazione.descrizione}");
                }
                var elenco = operazione.datoAggiuntivo;

                foreach (DataRow riga in elenco.Rows)
                {
                    CEsercizioCSV esercizio = new CEsercizioCSV();
                    // The id is the bilancio's ConversionId; it later becomes id_bilancio in the
                    // millesimi and plan-of-accounts rows.
                    esercizio.id = riga["ConversionIdBilancio"].ToString();
                    esercizio.id_condominio = CodiceCondominioPerObridex(riga["CodiceCondominio"].ToString());
                    // Every exercise gets the same short name "INI". ImportaMillesimi and
                    // ImportaPianoDeiConti copy it as the exercise name of their rows.
                    esercizio.TipoEs = "INI";
                    esercizio.NomeBreve = "INI";
                    esercizio.NomeEsteso = "Iniziale";
                    esercizio.DataInizio = riga["Inizio"].ToString();
                    esercizio.DataFine = riga["Fine"].ToString();

                    // Database ids are kept for later steps. ImportaMillesimi matches on
                    // IdCondominio, and ImportaPianoDeiConti passes both ids to getPianoDeiConti.
                    esercizio.IdCondominio = riga["CondominioId"];
                    esercizio.IdBilancio = riga["IdBilancio"];

                    _listaEsercizi.Add(esercizio);
                }

            }
            catch (Exception err) { return CEsitoOperazione<List<CEsercizioCSV>>.CreaEsitoErrore($"Errore imprevisto in {MethodBase.GetCurrentMethod()} - {err}"); }

            esito.datoAggiuntivo = _listaEsercizi;
            return esito;
        }

        /// <summary>
        /// Key of an account in the numbering dictionary: exercise 7, description "Pulizie" and
        /// table 3 give "7|Pulizie|3".
        /// </summary>
        private string getChiaveConto(string pBilancioId, string pDescrizione, string pTabellaMillesimaleId)
        {
            return pBilancioId + "|" + pDescrizione + "|" + pTabellaMillesimaleId;
        }

        /// <summary>
        /// Extends the account key with the sub-account description, for example
        /// "7|Pulizie|3|Scale". Its prefix equals getChiaveConto for the same account.
        /// </summary>
        private string getChiaveSottoConto(string pBilancioId, string pDescrizione, string pTabellaMillesimaleId, string pDescrizioneSottoConto)
        {
            return pBilancioId + "|" + pDescrizione + "|" + pTabellaMillesimaleId + "|" + pDescrizioneSottoConto;
        }




        /// <summary>
        /// logica per importazione:
        /// 1) ricava un dizionario per i conti su una riga
        /// 2) ricava un dizionario con i sottoconti sulla tabella dei conti
        ///     correttamente organizzata <<per rinumerare correttamente i ConversionId >>
        /// 3) trasforma i campi secondo il codice di riferimento
        ///     usa sempre nella creazione dei campi le colonne chia come per conti espanpi eccetea
        /// </summary>
        /// <returns></returns>
        private async Task<CEsitoOperazione<List<CPianoDeiContiCSV>>> ImportaPianoDeiConti()
        {
            // Builds the plan of accounts in three passes: number the accounts per exercise,
            // number the sub-accounts per account, then read the rows of each loaded exercise and
            // attach both numbers and ConversionIds through the dictionaries. Every row gets type
            // "GEN" and a forecast amount of "0".
            var esito = new CEsitoOperazione<List<CPianoDeiContiCSV>>();

            try
            {
                await Task.CompletedTask;


                // conti and sottoConti map a composite text key to its progressive number and
                // ConversionId, and are filled before any plan row is built.
                Dictionary<string, CCodiceConId> conti = new Dictionary<string, CCodiceConId>();
                Dictionary<string, CCodiceConId> sottoConti = new Dictionary<string, CCodiceConId>();

                var operazioneContiPerRinumerazione = getContiPerRinumerazione();
                if (operazioneContiPerRinumerazione.IsErrore)
                {
                    return CEsitoOperazione<List<CPianoDeiContiCSV>>.CreaEsitoErrore($"Errore nel caricamento dati conti per rinumerazione {operazioneContiPerRinumerazione.descrizione}");
                }
                var elencoContiPerRinumerazione = operazioneContiPerRinumerazione.datoAggiuntivo;
                string gestioneIdPrecedente = "";
                string chiaveConto = "";
                int contatoreConti = 0;
                foreach (DataRow riga in elencoContiPerRinumerazione.Rows)
                {


                    chiaveConto = getChiaveConto(riga["GestioneId"].ToString(), riga["Descrizione"].ToString(), riga["MillesimoId"].ToString());

                    // gestioneIdPrecedente holds the last GestioneId seen, so the counter
                    // restarts at 1 for every fiscal year. The query sorts by GestioneId, which
                    // keeps each year's accounts together. For example, three accounts in year 7
                    // and two in year 9 get codes 1, 2, 3 and then 1, 2.
                    if (riga["GestioneId"].ToString() != gestioneIdPrecedente)
                    {
                        contatoreConti = 0;
                        gestioneIdPrecedente = riga["GestioneId"].ToString();
                    }

                    contatoreConti++;

                    CCodiceConId dato = new CCodiceConId
                    {
                        codice = contatoreConti,
                        id = riga["ConversionId"].ToString()
                    };

                    // Dictionary.Add throws on a repeated key. The query's GROUP BY returns one
                    // row per exercise, description and table, the same three values the key is
                    // built from.
                    conti.Add(chiaveConto, dato);
                }


                var operazioneSottoContiPerRinumerazione = getSottoContiPerRinumerazione();
                if (operazioneSottoContiPerRinumerazione.IsErrore)
                {
                    return CEsitoOperazione<List<CPianoDeiContiCSV>>.CreaEsitoErrore($"Errore nel caricamento dati sottoconti per rinumerazione {operazioneSottoContiPerRinumerazione.descrizione}");
                }
                var elencoSottoContiPerRinumerazione = operazioneSottoContiPerRinumerazione.datoAggiuntivo;
                int contatoreSottoConti = 0;
                chiaveConto = "";
                string chiaveSottoConto = "";
                foreach (DataRow riga in elencoSottoContiPerRinumerazione.Rows)
                {
                    chiaveSottoConto = getChiaveSottoConto(riga["GestioneId"].ToString(), riga["Descrizione"].ToString(), riga["MillesimoId"].ToString(), riga["DescrizioneSottoConto"].ToString());

                    //la chiave sottoconto contine la chiave conto. 
                    if (getChiaveConto(riga["GestioneId"].ToString(), riga["Descrizione"].ToString(), riga["MillesimoId"].ToString()) != chiaveConto)
                    {
                        // The counter restarts whenever the account part of the key changes. With
                        // sorted input, account "7|Pulizie|3" with sub-accounts "Scale" and
                        // "Vetri" gives 1 and 2, and the next account starts again at 1.
                        contatoreSottoConti = 0;
                        chiaveConto = getChiaveConto(riga["GestioneId"].ToString(), riga["Descrizione"].ToString(), riga["MillesimoId"].ToString());
                    }

                    contatoreSottoConti++;

                    CCodiceConId dato = new CCodiceConId
                    {
                        codice = contatoreSottoConti,
                        id = riga["ConversionId"].ToString()
                    };

                    // Like the account dictionary, this relies on the query's GROUP BY producing
                    // each key once.
                    sottoConti.Add(chiaveSottoConto, dato);
                }


                //carica il piano dei conti,   
                foreach (var itemEsercizio in _listaEsercizi)
                {
                    // One query per exercise, using the database ids that ImportaEsercizi stored.
                    CEsitoOperazione<DataTable> operazione = getPianoDeiConti(itemEsercizio.IdCondominio, itemEsercizio.IdBilancio);
                    if (operazione.IsErrore)
                    {
                        return CEsitoOperazione<List<CPianoDeiContiCSV>>.CreaEsitoErrore($"Errore nel caricamento dati {operazione.descrizione}");
                    }
                    var elenco = operazione.datoAggiuntivo;


                    foreach (DataRow riga in elenco.Rows)
                    {
                        chiaveConto = getChiaveConto(riga["GestioneId"].ToString(), riga["DescrizioneConto"].ToString(), riga["MillesimoId"].ToString());
                        chiaveSottoConto = getChiaveSottoConto(riga["GestioneId"].ToString(), riga["DescrizioneConto"].ToString(), riga["MillesimoId"].ToString(), riga["DescrizioneSottoConto"].ToString());

                        //visto che sono presi per gestioneId/conto id + nuova numerazione. 
                        CPianoDeiContiCSV nuovaRiga = new CPianoDeiContiCSV();
                        // The bilancio id is the exercise's ConversionId, and the exercise short
                        // name is copied from the same record.
                        nuovaRiga.id_bilancio = itemEsercizio.id;
                        nuovaRiga.CodCond = CodiceCondominioPerObridex(riga["CodiceCondominio"].ToString());
                        nuovaRiga.NomeBreveEsercizio = itemEsercizio.NomeBreve;
                        nuovaRiga.Tipo = "GEN";
                        // A key absent from either dictionary throws KeyNotFoundException, which
                        // the outer catch turns into an error result for the whole step.
                        nuovaRiga.id_capitolo = conti[chiaveConto].id;
                        nuovaRiga.Codice = conti[chiaveConto].codice;
                        nuovaRiga.NomeCapitolo = riga["DescrizioneConto"].ToString();
                        nuovaRiga.id_tabella = riga["TabellaConvesionId"].ToString();
                        nuovaRiga.CodiceTabella = riga["CodiceTabella"].ToString().Trim();
                        nuovaRiga.id_sottocapitolo = sottoConti[chiaveSottoConto].id;
                        nuovaRiga.CodiceSottocapitolo = sottoConti[chiaveSottoConto].codice;
                        nuovaRiga.NomeSottocapitolo = riga["DescrizioneSottoConto"].ToString();
                        // The forecast amount is always "0", whatever the source holds.
                        nuovaRiga.ImportoPrev = "0";
                        _listaPianoDeiConti.Add(nuovaRiga);
                    }
                }



            }
            catch (Exception err) { return CEsitoOperazione<List<CPianoDeiContiCSV>>.CreaEsitoErrore($"Errore imprevisto in {MethodBase.GetCurrentMethod()} - {err}"); }

            esito.datoAggiuntivo = _listaPianoDeiConti;
            return esito;
        }

        /// <summary>
        /// For each condominium in _listaCondomini, finds its first exercise in _listaEsercizi,
        /// skips the condominium when there is none, and gathers all its millesimi tables with one
        /// detail per unit. For each condominium it runs one table query plus one detail query per
        /// table.
        /// </summary>
        private async Task<CEsitoOperazione<List<CCondomininioTabelleMillesimali>>> ImportaMillesimi()
        {
            CEsitoOperazione<List<CCondomininioTabelleMillesimali>> esito = new CEsitoOperazione<List<CCondomininioTabelleMillesimali>>();

            try
            {
                await Task.Delay(10);



                //per ogni condominio importato aggancia le tabelle millesimali
                foreach (var condominio in _listaCondomini)
                {
                    // Both ids come from DataRow cells and are compared through their text form.
                    CEsercizioCSV operazioneEsercizio = _listaEsercizi.Where(x => x.IdCondominio.ToString() == condominio.IdCondominio.ToString()).FirstOrDefault();
                    if (operazioneEsercizio != null)
                    {

                        CCondomininioTabelleMillesimali condominiomillesimi = new CCondomininioTabelleMillesimali();
                        condominiomillesimi.id_bilancio = operazioneEsercizio.id;
                        condominiomillesimi.IdCondominio = condominio.IdCondominio;
                        condominiomillesimi.CodCond = condominio.codice;
                        condominiomillesimi.NomeEsercizio = operazioneEsercizio.NomeBreve; //<== il bilancio in Obridex è l'esercizio "INI" è stato inizializzato prima
                        // Building "A" matches the building code given to every unit in
                        // ImportaUnitaImmobiliari.
                        condominiomillesimi.CodEdificio = "A";

                        var operazioneTabelleMillPerCondo = getTabelleMillPerCondo(condominiomillesimi.IdCondominio);
                        if (operazioneTabelleMillPerCondo.IsErrore)
                        {
                            return CEsitoOperazione<List<CCondomininioTabelleMillesimali>>.CreaEsitoErrore($"Errore nel caricamento tabelle millesimali per il condominio {condominiomillesimi.CodCond} : {operazioneTabelleMillPerCondo.descrizione}");
                        }
                        var elencoTabelleMill = operazioneTabelleMillPerCondo.datoAggiuntivo;
                        foreach (DataRow rigaMillesimi in elencoTabelleMill.Rows)
                        {
                            // The table is added to the condominium before its details are read.
                            // The details are then added to the same object, so the entry in the
                            // list holds them too.
                            CTabellaMillesimale tabella = new CTabellaMillesimale();
                            tabella.id = rigaMillesimi["ConversionId"].ToString();
                            tabella.CodTab = rigaMillesimi["Codice"].ToString().Trim();
                            tabella.NomeTab = rigaMillesimi["Descrizione"].ToString();                            
                            condominiomillesimi.TabelleMillesimali.Add(tabella);


                            // TabellaId is the table's database id, while the exported id set
                            // above is its ConversionId.
                            var operazioneMillesimi = getMillesimi(rigaMillesimi["TabellaId"]);
                            if (operazioneMillesimi.IsErrore)
                            {
                                return CEsitoOperazione<List<CCondomininioTabelleMillesimali>>.CreaEsitoErrore($"Errore nel caricamento dettagli tabelle millesimali per il condominio {condominiomillesimi.CodCond} : {operazioneMillesimi.descrizione}");
                            }
                            var elencoMillesimi = operazioneMillesimi.datoAggiuntivo;
                            foreach (DataRow rigaUi in elencoMillesimi.Rows)
                            {
                                CMillesimiDettaglio dettaglioMilliesimale = new CMillesimiDettaglio();                               
                                dettaglioMilliesimale.id_ui = rigaUi["ProgressivoUi"].ToString();
                                dettaglioMilliesimale.CodScala= rigaUi["CodiceScala"].ToString();

                                // Same scale-code fallback as for units, so the scale codes
                                // written here match those in the unit file.
                                if (string.IsNullOrEmpty(CUtilityImportazione.PulisciTestoPerCsv(dettaglioMilliesimale.CodScala)))
                                {
                                    dettaglioMilliesimale.CodScala = rigaUi["DescrizioneScala"].ToString();
                                }

                                dettaglioMilliesimale.Interno = CodiceInternoPerObridex(rigaUi["Interno"].ToString());
                                dettaglioMilliesimale.Mill = rigaUi["Valore"].ToString();
                                // Every detail is written with 100 for PR, 0 for IN and empty USU
                                // and NP, whatever the unit's actual composition.
                                dettaglioMilliesimale.PercentPR = "100";
                                dettaglioMilliesimale.PercentIN = "0";
                                dettaglioMilliesimale.PercentNP = "";
                                dettaglioMilliesimale.PercentUSU = "";

                                tabella.Dettagli.Add(dettaglioMilliesimale);
                            }
                        }

                        // The condominium entry is added even when it has no tables;
                        // TrasformaPerCsv then produces no lines for it.
                        _listaCondominiTabelleMillesimi.Add(condominiomillesimi);


                    }

                }

            }
            catch (Exception err) { return CEsitoOperazione<List<CCondomininioTabelleMillesimali>>.CreaEsitoErrore($"Errore imprevisto in {MethodBase.GetCurrentMethod()} - {err}"); }

            esito.datoAggiuntivo = _listaCondominiTabelleMillesimi;
            return esito;

        }


        /// <summary>
        /// Tells whether any loaded CUITipo row has the given unit id and role type. Ids are
        /// compared as text because both come from DataRow cells as objects.
        /// </summary>
        private bool CercaInUiTipo(List<CUITipo> listaUITipo, object pUnitaId, int pTipologiaDaCercare)
        {
            CUITipo selezionato = listaUITipo.Where(x => x.IdUnitaImmobiliare.ToString() == pUnitaId.ToString() && x.Tipologia == pTipologiaDaCercare).FirstOrDefault();
            return selezionato != null;
        }






        /// <summary>
        /// Fills three lookup lists with fixed target values. Each list is cleared first, so
        /// running the import again does not add duplicates.
        /// </summary>
        private void CaricaListeObridex()
        {

            _listaTitoliObridex.Clear();
            _listaTitoliObridex.Add("Condominio");
            _listaTitoliObridex.Add("Contessa");
            _listaTitoliObridex.Add("Distinti Signori");
            _listaTitoliObridex.Add("Egregi Eredi");
            _listaTitoliObridex.Add("Egregio Direttore");
            _listaTitoliObridex.Add("Egregio Dottore");
            _listaTitoliObridex.Add("Egregio Signore");
            _listaTitoliObridex.Add("Gentile Signora");
            _listaTitoliObridex.Add("Spettabile");

            //Lista tipologia UI

            _listaTipiUIObridex.Clear();

            _listaTipiUIObridex.Add("Appartamento");
            _listaTipiUIObridex.Add("Attico");
            _listaTipiUIObridex.Add("Banca");
            _listaTipiUIObridex.Add("Bene comune");
            _listaTipiUIObridex.Add("Box");
            _listaTipiUIObridex.Add("Cantina");
            _listaTipiUIObridex.Add("Capannone");
            _listaTipiUIObridex.Add("Deposito");
            _listaTipiUIObridex.Add("FONDO");
            _listaTipiUIObridex.Add("Garage");
            _listaTipiUIObridex.Add("Laboratorio");
            _listaTipiUIObridex.Add("Magazzino");
            _listaTipiUIObridex.Add("Negozio");
            _listaTipiUIObridex.Add("Posto auto");
            _listaTipiUIObridex.Add("Rustico");
            _listaTipiUIObridex.Add("Solaio");
            _listaTipiUIObridex.Add("Studio");
            _listaTipiUIObridex.Add("Ufficio");

            // ConversioneTipoFornitore reads this list in insertion order, so the order of these
            // entries decides which one wins among similar matches.
            _listaTipiFornitoriObridex.Clear();

            //Lista tipologia Fornitore

            _listaTipiFornitoriObridex.Add("Amministratore");
            _listaTipiFornitoriObridex.Add("Antennista");
            _listaTipiFornitoriObridex.Add("Antincendio");
            _listaTipiFornitoriObridex.Add("Architetto");

            _listaTipiFornitoriObridex.Add("Ascensorista");
            _listaTipiFornitoriObridex.Add("Assicurazione");
            _listaTipiFornitoriObridex.Add("Autospurgo");

            _listaTipiFornitoriObridex.Add("Avvocato");
            _listaTipiFornitoriObridex.Add("Caldaista");
            _listaTipiFornitoriObridex.Add("Cancello Elettrico");
            _listaTipiFornitoriObridex.Add("Commercialista");
            _listaTipiFornitoriObridex.Add("Consulente");
            _listaTipiFornitoriObridex.Add("Controllo Estintori");
            _listaTipiFornitoriObridex.Add("Copisteria");
            _listaTipiFornitoriObridex.Add("Disinfestazione");

            _listaTipiFornitoriObridex.Add("Elettricista");
            _listaTipiFornitoriObridex.Add("Emergenze");
            _listaTipiFornitoriObridex.Add("Ente certificatore");

            _listaTipiFornitoriObridex.Add("Fabbro");
            _listaTipiFornitoriObridex.Add("Falegname");
            _listaTipiFornitoriObridex.Add("Ferramenta");

            _listaTipiFornitoriObridex.Add("Fornitura");
            _listaTipiFornitoriObridex.Add("Fornitura elettrica");
            _listaTipiFornitoriObridex.Add("Fornitura idrica");
            _listaTipiFornitoriObridex.Add("Fornitura metano");

            _listaTipiFornitoriObridex.Add("Generico");
            _listaTipiFornitoriObridex.Add("Geometra");

            _listaTipiFornitoriObridex.Add("Giardiniere");

            _listaTipiFornitoriObridex.Add("Idraulico");
            _listaTipiFornitoriObridex.Add("Imbianchino");
            _listaTipiFornitoriObridex.Add("Impresa di pulizia");
            _listaTipiFornitoriObridex.Add("Impresa di servizi");
            _listaTipiFornitoriObridex.Add("Impresa edile");
            _listaTipiFornitoriObridex.Add("Infissi");
            _listaTipiFornitoriObridex.Add("Ingegnere");
            _listaTipiFornitoriObridex.Add("Laboratorio analisi");
            _listaTipiFornitoriObridex.Add("Lattoniere");
            _listaTipiFornitoriObridex.Add("Lettura contatori");
            _listaTipiFornitoriObridex.Add("Manutenzione carraio");
            _listaTipiFornitoriObridex.Add("Manutenzione citofoni");
            _listaTipiFornitoriObridex.Add("Manutenzione pompe");
            _listaTipiFornitoriObridex.Add("Manutenzioni");
            _listaTipiFornitoriObridex.Add("Muratore");
            _listaTipiFornitoriObridex.Add("Operatore macchine (escavatore, ecc.)");
            _listaTipiFornitoriObridex.Add("Pronto intervento");
            _listaTipiFornitoriObridex.Add("Pronto intervento");
            _listaTipiFornitoriObridex.Add("Serramentista");
            _listaTipiFornitoriObridex.Add("Smaltimento");
            _listaTipiFornitoriObridex.Add("Soccorso medico");
            _listaTipiFornitoriObridex.Add("Spurgo fognature");
            _listaTipiFornitoriObridex.Add("Spurgo Pozzi");
            _listaTipiFornitoriObridex.Add("Termoidraulico");
            _listaTipiFornitoriObridex.Add("Termotecnico");
            _listaTipiFornitoriObridex.Add("Vetraio");
            _listaTipiFornitoriObridex.Add("Vigilanza");
            _listaTipiFornitoriObridex.Add("Vigili del fuoco");
            _listaTipiFornitoriObridex.Add("Vigili urbani");


        }

        /// <summary>
        /// Wraps getDataTableFromSqlQuery so that a failure message names the data being loaded,
        /// for example "Errore nel caricamento elenco condomini - '...'". On success the table is
        /// returned in datoAggiuntivo.
        /// </summary>
        public CEsitoOperazione<DataTable> getDataTableFromQuery(string pQuery, string pTitoloPerErrore, List<SQLiteParameter> pListaParametri = null)
        {
            try
            {
                var operazione = getDataTableFromSqlQuery(pQuery, pListaParametri);
                if (operazione.IsErrore)
                {
                    return CEsitoOperazione<DataTable>.CreaEsitoErrore($"Errore nel caricamento {pTitoloPerErrore} - '{operazione.descrizione}'");
                }
                return CEsitoOperazione<DataTable>.CreaEsitoOK(operazione.datoAggiuntivo);
            }
            catch (Exception err) { return CEsitoOperazione<DataTable>.CreaEsitoErrore($"Errore imprevisto in {MethodBase.GetCurrentMethod()} - {err}"); }
        }


        /// <summary>
        /// Runs a query on the shared connection and fills a new DataTable through
        /// SQLiteDataAdapter. The command is disposed at the end, but the connection is opened here
        /// on first use and left open for later calls. Exceptions come back as an error result with
        /// the method name and exception text.
        /// </summary>
        public CEsitoOperazione<DataTable> getDataTableFromSqlQuery(string query, List<SQLiteParameter> parameters = null)
        {

            try
            {
                DataTable dataTable = new DataTable();

                using (SQLiteCommand command = _sqlConnection.CreateCommand())
                {
                    // The state check lets the first query of a run open the connection and every
                    // later query reuse it.
                    if (_sqlConnection.State != System.Data.ConnectionState.Open)
                    { _sqlConnection.Open(); }

                    command.CommandText = query;


                    // Aggiungi i parametri al comando
                    if (parameters != null)
                    {
                        // The caller's SQLiteParameter objects are attached directly; every caller
                        // shown builds a new list for each call.
                        foreach (SQLiteParameter parameter in parameters)
                        {
                            command.Parameters.Add(parameter);
                        }
                    }

                    // Fill reads all result rows into dataTable. The column names and aliases
                    // become the keys used by riga["..."] in the Importa methods, so renaming an
                    // SQL alias means changing those lookups too.
                    SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter(command);
                    dataAdapter.Fill(dataTable);

                    return CEsitoOperazione<DataTable>.CreaEsitoOK(dataTable);
                }
            }
            catch (Exception err) { return CEsitoOperazione<DataTable>.CreaEsitoErrore($"Errore imprevisto in {MethodBase.GetCurrentMethod()} - {err}"); }
        }

    }



}
