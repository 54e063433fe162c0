/*
 * Tests the import that reads a management program's SQLite database and writes CSV files. Each
 * test builds a small database with fixed rows in a fresh temporary folder, runs
 * ImportazioneDatiGCAsync on a FrmEdge through Pompa, and compares the written rows field by
 * field. Connection pools are cleared after every database write and every import, so no pooled
 * connection keeps the SQLite file open when the next step opens, alters or reads it. The error
 * cases check the outcome text and that no CSV appears in the folder.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SolteDex.Classi;
using Xunit;

namespace SolteDex.Tests
{
    /// <summary>
    /// Local jobs run on a FrmEdge like the browser jobs, and write into temporary folders.
    /// </summary>
    internal static class Pompa
    {
        /// <summary>
        /// Runs a job on a FrmEdge as the browser jobs do (JobBrowser) and returns its outcome.
        /// </summary>
        public static T SuForm<T>(Func<FrmEdge, Task<T>> pLavoro)
        {
            // The lambda fills this variable, so if ConForm never invokes its callback, default(T)
            // is returned.
            T risultato = default(T);
            // The job's task is built from the form and waited on with JobBrowser.Attendi inside
            // the callback; its value reaches the caller only through the captured variable.
            JobBrowser.ConForm(form => risultato = JobBrowser.Attendi(pLavoro(form)));
            return risultato;
        }

        public static string CartellaTemporanea()
        {
            // A Guid in "N" format gives 32 hex digits without hyphens, so each call gets a new
            // folder under the temp path; nothing here deletes it.
            string cartella = Path.Combine(Path.GetTempPath(), "soltedex_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(cartella);
            return cartella;
        }
    }

    public class ImportazioneGCTests
    {
        /// <summary>
        /// A database of the management program with the tables and columns its queries read:
        /// one condominium with a tax code (one without is left out), one owner, one supplier,
        /// one unit, one open ordinary year, one share table and one account with a sub-account.
        /// </summary>
        internal static string CreaDatabaseGC(string pCartella)
        {
            // The file name is fixed, so one folder holds at most one such database.
            string percorso = Path.Combine(pCartella, "gc.sqlite");
            using (var conn = new SQLiteConnection("Data Source=" + percorso))
            {
                conn.Open();
                // Builds one @pN placeholder per value, e.g. three values give "VALUES(@p0, @p1,
                // @p2)"; with no column list, values must follow the CREATE TABLE column order,
                // and the table name is pasted in as given, so it must already be quoted where
                // needed.
                void Inserisci(string pTabella, params object[] pValori)
                {
                    using (var cmd = new SQLiteCommand($"INSERT INTO {pTabella} VALUES({string.Join(", ", pValori.Select((v, i) => "@p" + i))})", conn))
                    {
                        for (int i = 0; i < pValori.Length; i++)
                            cmd.Parameters.AddWithValue("@p" + i, pValori[i]);
                        cmd.ExecuteNonQuery();
                    }
                }
                // Tables have no keys or constraints; rows are linked only by matching Id values,
                // and TipoRiferimento 2 ties Indirizzi and ContiCorrenti rows to a condominium, 4
                // to a subject, as the expected CSV rows show.
                string sql = @"
CREATE TABLE Amministratori(Id INTEGER, Nominativo TEXT, CodiceFiscale TEXT);
CREATE TABLE Condomini(Id INTEGER, AmministratoreId INTEGER, CodiceFiscale TEXT, ConversionId TEXT, Tipologia INTEGER, Denominazione TEXT, CatastoCodice TEXT, CatastoFoglio TEXT);
CREATE TABLE Indirizzi(TipoRiferimento INTEGER, RiferimentoId INTEGER, Via TEXT, Cap TEXT, Comune TEXT, Provincia TEXT);
CREATE TABLE ContiCorrenti(RiferimentoId INTEGER, TipoRiferimento INTEGER, CodiceIban TEXT, CodiceSia TEXT, CodiceCuc TEXT, CodiceSwift TEXT);
CREATE TABLE Soggetti(Id INTEGER, ConversionId TEXT, Titolo TEXT, Nome TEXT, CodiceFiscale TEXT, PartitaIva TEXT);
CREATE TABLE Contatti(TipoRiferimento INTEGER, RiferimentoId INTEGER, TipoContatto INTEGER, Valore TEXT);
CREATE TABLE SettoriFornitori(Id INTEGER, Descrizione TEXT);
CREATE TABLE Fornitori(Id INTEGER, SettoreId INTEGER, ConversionId TEXT, Cognome TEXT, Nome TEXT, RagioneSociale TEXT, CodiceFiscale TEXT, PartitaIva TEXT, RegimeMinimo INTEGER, Tributo TEXT, Ritenuta TEXT, Iva TEXT, CassaPrevidenziale TEXT, CassaPrevidenzialeApplicaRitenute TEXT);
CREATE TABLE ""Scale""(Id INTEGER, CondominioId INTEGER, Codice TEXT, Descrizione TEXT);
CREATE TABLE Ui(Id INTEGER, ScalaId INTEGER, ConversionId TEXT, Codice TEXT, Classificazione TEXT, Piano TEXT, CatastoParticella TEXT, CatastoSubalterno TEXT);
CREATE TABLE UiComposizione(UiId INTEGER, SoggettoId INTEGER, Tipologia INTEGER, Percentuale TEXT, Principale INTEGER, DataInizio TEXT, DataFine TEXT);
CREATE TABLE Gestioni(Id INTEGER, CondominioId INTEGER, Descrizione TEXT, stato INTEGER, Inizio TEXT, Fine TEXT, ConversionId TEXT);
CREATE TABLE Millesimi(Id INTEGER, CondominioId INTEGER, Codice TEXT, ConversionId TEXT, Descrizione TEXT);
CREATE TABLE MillesimiUi(MillesimiId INTEGER, UiId INTEGER, Valore TEXT);
CREATE TABLE Conti(Id INTEGER, GestioneId INTEGER, CondominioId INTEGER, Descrizione TEXT, MillesimoId INTEGER, ConversionId TEXT);
CREATE TABLE Sottoconti(Id INTEGER, ContoId INTEGER, Descrizione TEXT, ConversionId TEXT);";
                using (var cmd = new SQLiteCommand(sql, conn)) { cmd.ExecuteNonQuery(); }
                Inserisci("Amministratori", 1, "Studio Bianchi", "BNCLRA70A41H501X");
                Inserisci("Condomini", 1, 1, "80012345678", "7", 2, "Condominio Via Roma 1", "H501", "10");
                // This condominium has an empty tax code; the first test expects only condominium
                // 1 in condomini.csv.
                Inserisci("Condomini", 2, 1, "", "8", 1, "Senza codice fiscale", "", "");
                Inserisci("Indirizzi", 2, 1, "Via Roma 1", "00100", "Roma", "RM");
                Inserisci("Indirizzi", 4, 1, "Via Verdi 2", "00199", "Roma", "RM");
                Inserisci("ContiCorrenti", 1, 2, "IT60X0542811101000000123456", "SIA01", "CUC01", "BPMOIT22");
                Inserisci("Soggetti", 1, "11", "SIG.", "Rossi Mario", "RSSMRA80A01H501U", "");
                Inserisci("Contatti", 4, 1, 2, "mario.rossi@example.it");
                Inserisci("SettoriFornitori", 1, "Ascensorista");
                Inserisci("Fornitori", 1, 1, "15", "", "", "Ascensori Verdi SRL", "01234567890", "01234567890", 0, "1040", "4", "22", "0", "0");
                // RegimeMinimo is 1 here and the tax code is empty; the expected row carries RF02
                // where the first supplier carries RF01.
                Inserisci("Fornitori", 2, 1, "16", "", "", "Giardini Neri", "", "09876543210", 1, "1040", "0", "0", "0", "0");
                // The name is passed already quoted because Inserisci does not quote identifiers.
                Inserisci("\"Scale\"", 1, 1, "A", "Scala A");
                Inserisci("Ui", 1, 1, "3", "101", "box auto", "2", "100", "5");
                Inserisci("UiComposizione", 1, 1, 1, "100", 1, "2020-01-01 00:00:00", "0001-01-01 00:00:00");
                Inserisci("Gestioni", 1, 1, "Gestione ORDINARIA 2024", 0, "2024-01-01", "2024-12-31", "31");
                Inserisci("Millesimi", 1, 1, "A", "41", "Proprietà generale");
                Inserisci("MillesimiUi", 1, 1, "1000");
                Inserisci("Conti", 1, 1, 1, "Spese generali", 1, "51");
                Inserisci("Sottoconti", 1, 1, "Pulizie scale", "61");
            }
            // Releases the pooled connection so the file is not held open after this method
            // returns.
            SQLiteConnection.ClearAllPools();
            return percorso;
        }

        private static CEsitoOperazione Importa(string pDatabase, string pCartella)
        {
            // The token source is never cancelled; the other arguments are passed as they stand.
            CEsitoOperazione esito = Pompa.SuForm(form => form.ImportazioneDatiGCAsync(pDatabase, pCartella, "", "", false, new CancellationTokenSource()));
            SQLiteConnection.ClearAllPools();
            return esito;
        }

        private static string[] Righe(string pCartella, string pFile)
        {
            return File.ReadAllLines(Path.Combine(pCartella, pFile));
        }

        [Fact]
        public void ImportazioneDatiGCAsync_DalDatabaseAiSeiCsv()
        {
            string cartella = Pompa.CartellaTemporanea();
            string uscita = Path.Combine(cartella, "out");
            Directory.CreateDirectory(uscita);
            // A stale ui.csv is planted; the test later expects exactly two lines, so the import
            // must replace the file rather than append to it.
            File.WriteAllText(Path.Combine(uscita, "ui.csv"), "vecchio");

            CEsitoOperazione esito = Importa(CreaDatabaseGC(cartella), uscita);

            // The failure message appends every per-subject outcome, joined by " | ", to help find
            // which record failed.
            Assert.True(esito.esito == EsitoOperazioneEnum.ok, esito.descrizione + string.Join(" | ", esito.listaEsitiSoggetti.Select(x => x.descrizione)));
            Assert.Contains("generati con successo", esito.descrizione);

            var condomini = Righe(uscita, "condomini.csv");
            // A header plus condominium 1 only.
            Assert.Equal(2, condomini.Length);
            Assert.StartsWith("CODICE;AMMINISTRATORE;TIPO;NOME;C_FISC;INDIRIZZO;CIVICO;CAP;COMUNE;PROVINCIA;IBAN1;SIA1;CUC1;Swift1", condomini[0]);
            // Tipologia 2 is expected as Supercondominio, and CIVICO stays empty because the
            // street and number sit together in Via.
            Assert.StartsWith("7;Studio Bianchi;Supercondominio;Condominio Via Roma 1;80012345678;Via Roma 1;;00100;Roma;RM;IT60X0542811101000000123456;SIA01;CUC01;BPMOIT22", condomini[1]);

            var nominativi = Righe(uscita, "nominativi.csv");
            Assert.Equal(4, nominativi.Length);
            // The title SIG. becomes Egregio Signore, and the address comes from the Indirizzi row
            // with TipoRiferimento 4 and RiferimentoId 1.
            Assert.StartsWith("11;Egregio Signore;;;Rossi Mario;RSSMRA80A01H501U;;;Via Verdi 2;;00199;Roma;", nominativi[1]);
            Assert.Contains("mario.rossi@example.it", nominativi[1]);
            // The supplier's ConversionId 15 is expected with an F prefix, so it stays apart from
            // subject codes.
            Assert.StartsWith("F15;;;;Ascensori Verdi SRL;01234567890;01234567890;", nominativi[2]);
            Assert.Contains(";RF01;Ascensorista;1040;4;22;0;0;", nominativi[2]);
            // a supplier in the minimum regime
            Assert.Contains(";RF02;Ascensorista;1040;0;0;0;0;", nominativi[3]);

            var esercizi = Righe(uscita, "esercizi.csv");
            // Gestione 31 of condominium 7, with the Inizio and Fine dates copied, is expected
            // under the INI short and Iniziale long names.
            Assert.Equal(new[] { "Id;Id_Condominio;Tipo ES.;Nome breve;Nome esteso;Data inizio;Data fine", "31;7;INI;INI;Iniziale;2024-01-01;2024-12-31" }, esercizi);

            var tabelle = Righe(uscita, "tabelle_millesimali.csv");
            // Traced from the rows: share table 41, year 31, condominium 7, INI, code A, its
            // description, unit 3 in scale A, unit code 101, then 1000 from MillesimiUi.
            Assert.Equal("41;31;7;INI;A;Proprietà generale;3;A;A;101;100;0;;;1000", tabelle[1]);

            var ui = Righe(uscita, "ui.csv");
            Assert.Equal(2, ui.Length);
            Assert.Contains("Rossi Mario", ui[1]);
            Assert.Contains(";BO;", ui[1]);
            // The UiComposizione row with Tipologia 1 and Percentuale 100 is expected as PR with
            // 100 repeated three times.
            Assert.Contains(";PR;100;100;100;", ui[1]);

            var pianoDeiConti = Righe(uscita, "piano_dei_conti.csv");
            Assert.Equal(2, pianoDeiConti.Length);
            // Account 51 and sub-account 61 of year 31, linked to share table 41 with code A.
            Assert.Equal("31;7;INI;GEN;51;Spese generali;41;A;61;Pulizie scale;0;1;1", pianoDeiConti[1]);
        }

        [Fact]
        public void ImportazioneDatiGCAsync_RifiutaIngressiMancanti()
        {
            string cartella = Pompa.CartellaTemporanea();
            string database = CreaDatabaseGC(cartella);

            // Empty paths are rejected with their own messages before any file is checked.
            Assert.Contains("Non è stato indicato il file sqlLite da importare.", Importa("", cartella).descrizione);
            Assert.Contains("Non è stata indicata la cartella in cui esportare i dati.", Importa(database, "").descrizione);
            CEsitoOperazione esito = Importa(Path.Combine(cartella, "manca.sqlite"), cartella);
            Assert.Equal(EsitoOperazioneEnum.errore, esito.esito);
            Assert.Contains("non esiste", esito.descrizione);
            Assert.Contains("non esiste", Importa(database, Path.Combine(cartella, "manca")).descrizione);
            // None of the rejected calls may leave a CSV in the folder.
            Assert.False(File.Exists(Path.Combine(cartella, "condomini.csv")));
        }

        [Fact]
        public void ImportazioneDatiGCAsync_TabellaMancanteFermaLImportazione()
        {
            string cartella = Pompa.CartellaTemporanea();
            string database = CreaDatabaseGC(cartella);
            using (var conn = new SQLiteConnection("Data Source=" + database))
            {
                conn.Open();
                // Removing the suppliers table makes the supplier query fail partway through the
                // import.
                using (var cmd = new SQLiteCommand("DROP TABLE Fornitori", conn)) { cmd.ExecuteNonQuery(); }
            }
            SQLiteConnection.ClearAllPools();

            CEsitoOperazione esito = Importa(database, cartella);

            Assert.Equal(EsitoOperazioneEnum.errore, esito.esito);
            Assert.Contains("Errore nell'importazione dei fornitori", esito.descrizione);
            // The error must stop the run before condomini.csv is written, even though
            // condominiums do not depend on the dropped table.
            Assert.False(File.Exists(Path.Combine(cartella, "condomini.csv")));
        }
    }
}
