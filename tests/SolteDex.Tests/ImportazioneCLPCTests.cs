/*
 * Builds fixed-width CLPC files, or supplies rows and contact lists directly, runs
 * CGestoreImportDatiObridex through Pompa.SuForm, and reads back the CSV files written to the
 * output folder. Record places each value at its 1-based column in a padded line, and the file
 * builders compose B and C records from it. They also write a municipalities file, which the
 * static CComuneObridex.PercorsoFileComuni must point to before listing. The tests follow the
 * caller's order: list the condominiums with GetListaCondominiInCLPC, put the chosen ones in the
 * request, then import. Assertions check ui.csv, condomini.csv, nominativi.csv and esercizi.csv
 * columns, shares and thousandths derived from amounts, and refusals when no file is given.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CodicePerDLL.Classi.Dati.ImportDati.TracciatiFiles;
using CodicePerDLL.Classi.Dati.ImportDati.TracciatiFiles.CsvPerObridex;
using SolteDex.Classi;
using SolteDex.Classi.Dati.ImportDatiDaGC;
using Xunit;

namespace SolteDex.Tests
{
    /// <summary>
    /// Each test works in its own folder from Pompa.CartellaTemporanea, but
    /// CComuneObridex.PercorsoFileComuni is static and is assigned by several tests.
    /// </summary>
    public class ImportazioneCLPCTests
    {
        /// <summary>Puts each value at its 1-based position in a line of spaces.</summary>
        private static string Record(int pLunghezza, params object[] pPosizioniValori)
        {
            // The line starts as pLunghezza spaces. pPosizioniValori alternates an int position
            // and a string value; for example, Record(10, 1, "Z") gives "Z" followed by nine
            // spaces.
            var riga = new StringBuilder(new string(' ', pLunghezza));
            for (int i = 0; i < pPosizioniValori.Length; i += 2)
            {
                string valore = (string)pPosizioniValori[i + 1];
                int posizione = (int)pPosizioniValori[i];
                // Removing exactly valore.Length characters before inserting keeps the line length
                // fixed; a value running past the end throws, because Remove needs that many
                // characters.
                riga.Remove(posizione - 1, valore.Length).Insert(posizione - 1, valore);
            }
            return riga.ToString();
        }

        private static string UnitaCLPC(string pFoglio, string pParticella, string pSub, string pCodiceFiscale, string pTipoSoggetto, string pImporto)
        {
            // A 130-column C record: C at column 1, A at 31, F at 71, then foglio, particella,
            // sub, the tax code, the subject type and a 9-digit amount. A row with type 1 comes
            // out as IN in ui.csv.
            return Record(130, 1, "C", 31, "A", 71, "F", 76, pFoglio, 81, pParticella, 90, pSub, 104, pCodiceFiscale, 120, pTipoSoggetto, 121, pImporto);
        }

        /// <summary>
        /// A CLPC file: condominium 80012345678 (Rome, 2023), a unit owned by two people (150 and
        /// 300), a second unit with one owner (550), and a row with no tax code.
        /// </summary>
        internal static string CreaFileCLPC(string pCartella, out string pFileComuni)
        {
            pFileComuni = Path.Combine(pCartella, "comuni.csv");
            // Municipality code, name and province separated by semicolons; H501 resolves to ROMA
            // and RM in condomini.csv.
            File.WriteAllLines(pFileComuni, new[] { "F205;MILANO;MI", "H501;ROMA;RM" });
            string percorso = Path.Combine(pCartella, "lavori.clpc");
            // Lines are joined with CRLF and end with one. An A record and a Z record frame the B
            // record (year at 26, administrator at 47, title at 71, building name at 142, tax code
            // at 245, municipality code at 259) and its C records.
            File.WriteAllText(percorso, string.Join("\r\n", new[]
            {
                Record(270, 1, "A"),
                Record(270, 1, "B", 26, "2023", 47, "ROSSI MARIO", 71, "RAG.", 142, "CONDOMINIO VIA ROMA 1", 245, "80012345678", 259, "H501"),
                UnitaCLPC("10", "100", "1", "RSSMRA80A01H501U", "0", "000000150"),
                UnitaCLPC("10", "100", "1", "VRDLGU75B02H501Z", "0", "000000300"),
                UnitaCLPC("10", "100", "2", "BNCNNA60C43H501K", "0", "000000550"),
                UnitaCLPC("10", "100", "3", "", "0", ""),
                Record(10, 1, "Z"),
            }) + "\r\n");
            return percorso;
        }

        /// <summary>
        /// A CLPC file with two condominiums, each B record followed by its C records: 80012340015
        /// (Rome), whose unit sub 1 has two owners (600 and 400) and a tenant (100) and whose sub 2
        /// has one owner (900); and 90023450026 (Milan), with one unit and one owner (500).
        /// </summary>
        private static string CreaFileDueCondomini(string pCartella, out string pFileComuni)
        {
            pFileComuni = Path.Combine(pCartella, "comuni.csv");
            File.WriteAllLines(pFileComuni, new[] { "F205;MILANO;MI", "H501;ROMA;RM" });
            string percorso = Path.Combine(pCartella, "due.clpc");
            // No A or Z records here; each B record is followed by its own C records, and the
            // second condominium has year 2024 and municipality F205.
            File.WriteAllText(percorso, string.Join("\r\n", new[]
            {
                Record(270, 1, "B", 26, "2023", 47, "ROSSI MARIO", 71, "RAG.", 245, "80012340015", 259, "H501"),
                UnitaCLPC("10", "100", "1", "RSSMRA80A01H501U", "0", "000000600"),
                UnitaCLPC("10", "100", "1", "VRDLGU75B02H501Z", "0", "000000400"),
                UnitaCLPC("10", "100", "1", "NRENNA90A41H501Q", "1", "000000100"),
                UnitaCLPC("10", "100", "2", "BNCNNA60C43H501K", "0", "000000900"),
                Record(270, 1, "B", 26, "2024", 47, "BIANCHI LUCA", 71, "DOTT.", 245, "90023450026", 259, "F205"),
                UnitaCLPC("20", "200", "1", "VRDGPP70A01F205X", "0", "000000500"),
            }) + "\r\n");
            return percorso;
        }

        /// <summary>
        /// Lists the condominiums of the file and imports the one at pIndice, as the caller that
        /// chooses it does.
        /// </summary>
        private static CEsitoOperazione ImportaCondominioDelFile(string pCartella, int pIndice)
        {
            var richiesta = Richiesta(pCartella);
            richiesta.PercorsoFileClpcMrDoc = CreaFileDueCondomini(pCartella, out string comuni);
            richiesta.PercorsoFileComuni = comuni;
            richiesta.TipoFile = TipoFileCLPC_MRDOC.FileCLPLC;
            CComuneObridex.PercorsoFileComuni = comuni;
            // GetListaCondominiInCLPC returns its result directly, so it is wrapped in
            // Task.FromResult for Pompa.SuForm; the static municipalities path is set just before.
            var elenco = Pompa.SuForm(form => Task.FromResult(new CGestoreImportDatiObridex(form).GetListaCondominiInCLPC(richiesta.PercorsoFileClpcMrDoc)));
            Assert.Equal(2, elenco.datoAggiuntivo.Count);
            // Only the chosen condominium goes into the request, so the import reads its B record
            // and the C records after it.
            richiesta.Condomini = new List<CCondominioCSV> { elenco.datoAggiuntivo[pIndice] };
            CEsitoOperazione esito = Importa(richiesta);
            Assert.True(esito.esito != EsitoOperazioneEnum.errore, Dettaglio(esito));
            return esito;
        }

        private static CReqImportDatiPerObridex Richiesta(string pCartella)
        {
            // Cadastral checks are off, so the import relies only on the file; results go under
            // pCartella/export.
            return new CReqImportDatiPerObridex
            {
                Profilo = new CConfigurazioneProfilo(),
                CartellaDoveSalvareFile = Path.Combine(pCartella, "export"),
                EffettuaVerificheCatastoAdE = false,
            };
        }

        private static CEsitoOperazione Importa(CReqImportDatiPerObridex pRichiesta)
        {
            return Pompa.SuForm(form => new CGestoreImportDatiObridex(form).ImportazioneDatiDaAltroGestionale(pRichiesta));
        }

        private static string[] Righe(CEsitoOperazione pEsito, string pFile)
        {
            // fileProdotto holds the folder the import wrote, so each CSV is read by name from it.
            return File.ReadAllLines(Path.Combine(pEsito.fileProdotto, pFile));
        }

        private static string Dettaglio(CEsitoOperazione pEsito)
        {
            return pEsito.GetTestoCompleto();
        }

        [Fact]
        public void ImportazioneDatiDaAltroGestionale_DaFileCLPCAiSeiCsv()
        {
            string cartella = Pompa.CartellaTemporanea();
            var richiesta = Richiesta(cartella);
            richiesta.PercorsoFileClpcMrDoc = CreaFileCLPC(cartella, out string comuni);
            richiesta.PercorsoFileComuni = comuni;
            richiesta.TipoFile = TipoFileCLPC_MRDOC.FileCLPLC;

            // first the caller lists the condominiums of the file, then imports the chosen one
            CComuneObridex.PercorsoFileComuni = comuni;
            var elenco = Pompa.SuForm(form => Task.FromResult(new CGestoreImportDatiObridex(form).GetListaCondominiInCLPC(richiesta.PercorsoFileClpcMrDoc)));
            Assert.True(elenco.IsOk, elenco.GetTestoCompleto());
            // The listed code is the tax code prefixed with C; the year comes from the B record.
            Assert.Equal("C80012345678", Assert.Single(elenco.datoAggiuntivo).codice);
            Assert.Equal(2023, elenco.datoAggiuntivo[0].anno_riferimento);
            richiesta.Condomini = elenco.datoAggiuntivo;

            CEsitoOperazione esito = Importa(richiesta);

            Assert.True(esito.esito != EsitoOperazioneEnum.errore, Dettaglio(esito));
            // The output folder is named after the condominium's tax code and today's date in
            // dd-MM-yyyy format, under the export folder.
            Assert.Equal(Path.Combine(cartella, "export", "Condominio 80012345678 Export dati del " + DateTime.Now.ToString("dd-MM-yyyy")), esito.fileProdotto);
            // the row without a tax code is skipped with a warning
            Assert.Contains("Impossibile completare i dati in mancanza di Codice fiscale", Dettaglio(esito));
            // 1000 is the sum of the three amounts, 150 + 300 + 550; the row with no tax code adds
            // nothing.
            Assert.Contains("Totale generale 1000", Dettaglio(esito));

            var condomini = Righe(esito, "condomini.csv");
            Assert.Equal(2, condomini.Length);
            // Header plus one row; the second column joins the title and the administrator name,
            // and ROMA and RM are resolved from H501.
            Assert.StartsWith("C80012345678;RAG. ROSSI MARIO;;;80012345678;;;;ROMA;RM;", condomini[1]);

            var ui = Righe(esito, "ui.csv");
            // Header plus one row per owner: two for sub 1 and one for sub 2.
            Assert.Equal(4, ui.Length);
            // the two owners of sub 1 share the unit's id and interno; shares come from the amounts
            string[] primo = ui[1].Split(';'), secondo = ui[2].Split(';'), terzo = ui[3].Split(';');
            Assert.Equal(primo[0], secondo[0]);
            Assert.NotEqual(primo[0], terzo[0]);
            Assert.Equal(new[] { "1", "1", "2" }, new[] { primo[7], secondo[7], terzo[7] });
            // Sub 1 totals 150 + 300 = 450 on its first row. The shares are each amount over the
            // unit total, 150/450 = 33,33333 and 300/450 = 66,66667, written with a decimal comma
            // and five places.
            Assert.Contains(";450,00000;;10;100;;1;", ui[1]);
            Assert.Contains(";PR;33,33333;33,33333;33,33333;", ui[1]);
            Assert.Contains(";PR;66,66667;66,66667;66,66667;", ui[2]);
            Assert.Contains(";550,00000;;10;100;;2;", ui[3]);
            Assert.Contains(";PR;100,00000;100,00000;100,00000;", ui[3]);
            // An owner with no name in the file is labelled NON DEFINITO followed by the tax code
            // in parentheses.
            Assert.Contains("NON DEFINITO (RSSMRA80A01H501U);RSSMRA80A01H501U", ui[1]);

            var nominativi = Righe(esito, "nominativi.csv");
            // Header plus the three distinct owners.
            Assert.Equal(4, nominativi.Length);
            Assert.Contains(nominativi, x => x.Contains(";VRDLGU75B02H501Z;") && x.Contains(";ROMA;"));

            var esercizi = Righe(esito, "esercizi.csv");
            Assert.Equal(2, esercizi.Length);
            // The period covers the calendar year of the B record, 2023, under the INI code.
            Assert.EndsWith(";C80012345678;INI;INIZIALE;INIZIALE;01/01/2023;31/12/2023", esercizi[1]);
            Assert.True(File.Exists(Path.Combine(esito.fileProdotto, "tabelle_millesimali.csv")));
            Assert.True(File.Exists(Path.Combine(esito.fileProdotto, "piano_dei_conti.csv")));

            // with no condominium given, the import takes it from the file
            richiesta.Condomini = new List<CCondominioCSV>();
            CEsitoOperazione dalFile = Importa(richiesta);
            Assert.True(dalFile.esito != EsitoOperazioneEnum.errore, Dettaglio(dalFile));
            // The same output folder shows that the condominium taken from the file is the one
            // listed above.
            Assert.Equal(esito.fileProdotto, dalFile.fileProdotto);
        }

        /// <summary>
        /// With the spouses' merge, the two owners of sub 1 become one combined contact, whose row
        /// alone carries the unit's budget share.
        /// </summary>
        [Fact]
        public void ImportazioneDatiDaAltroGestionale_MaritoEMoglieInUnNominativo()
        {
            var richiesta = RichiestaCLPC(Pompa.CartellaTemporanea());
            richiesta.CreaAncheAnagraficheMaritoMoglie = true;

            CEsitoOperazione esito = Importa(richiesta);

            Assert.True(esito.esito != EsitoOperazioneEnum.errore, Dettaglio(esito));
            // Column 27 holds the budget share: of the three sub 1 rows, the two owners get 0 and
            // the combined contact's row gets 100.
            var sub1 = Righe(esito, "ui.csv").Where(x => x.Contains(";10;100;;1;")).Select(x => x.Split(';')[27]).ToList();
            Assert.Equal(new[] { "0", "0", "100" }, sub1);
        }

        /// <summary>
        /// A tenant record of the unit owned by two people gets one tenant row, not one per owner;
        /// a record without a tax code is no match for the others.
        /// </summary>
        [Fact]
        public void ImportazioneDatiDaAltroGestionale_InquilinoDiUnaUnitaConDueProprietari()
        {
            var richiesta = RichiestaCLPC(Pompa.CartellaTemporanea());
            // The first record (sub 9, no tax code) matches no unit; the second names the tenant
            // of sub 1 by tax code.
            richiesta.AnagraficheUlteriori = new List<CNominativoCSV> { new CNominativoCSV { Ruolo = "In", foglio = "10", particella = "100", Subalterno = "9", RagioneSociale = "BIANCHI LUCA" }, new CNominativoCSV { Ruolo = "In", foglio = "10", particella = "100", Subalterno = "1", RagioneSociale = "NERI ANNA", CodiceFiscale = "NRENNA90A41H501Q" } };

            CEsitoOperazione esito = Importa(richiesta);

            Assert.True(esito.esito != EsitoOperazioneEnum.errore, Dettaglio(esito));
            // The tenant's tax code appears on exactly one ui.csv row, although sub 1 has two
            // owner rows.
            Assert.Single(Righe(esito, "ui.csv"), x => x.Contains("NRENNA90A41H501Q"));
        }

        /// <summary>The request for the file of CreaFileCLPC, with the condominium the file lists.</summary>
        private static CReqImportDatiPerObridex RichiestaCLPC(string pCartella)
        {
            var richiesta = Richiesta(pCartella);
            richiesta.PercorsoFileClpcMrDoc = CreaFileCLPC(pCartella, out string comuni);
            richiesta.PercorsoFileComuni = comuni;
            richiesta.TipoFile = TipoFileCLPC_MRDOC.FileCLPLC;
            CComuneObridex.PercorsoFileComuni = comuni;
            // Putting every listed condominium into the request, one here, mirrors a caller that
            // chooses all of them.
            richiesta.Condomini = Pompa.SuForm(form => Task.FromResult(new CGestoreImportDatiObridex(form).GetListaCondominiInCLPC(richiesta.PercorsoFileClpcMrDoc))).datoAggiuntivo;
            return richiesta;
        }

        /// <summary>
        /// Choosing the second condominium of the file imports its B record and only the C records
        /// after it.
        /// </summary>
        [Fact]
        public void ImportazioneDatiDaAltroGestionale_SecondoCondominioDelFileCLPC()
        {
            // Index 1 selects 90023450026, the second B record.
            CEsitoOperazione esito = ImportaCondominioDelFile(Pompa.CartellaTemporanea(), 1);

            Assert.StartsWith("C90023450026;DOTT. BIANCHI LUCA;;;90023450026;;;;MILANO;MI;", Righe(esito, "condomini.csv")[1]);
            var ui = Righe(esito, "ui.csv");
            Assert.Equal(2, ui.Length);
            Assert.Contains(";C90023450026;", ui[1]);
            // The only unit carries all the expense, so 500 out of 500 gives 1000 thousandths.
            Assert.Contains(";1000,00000;;20;200;;1;", ui[1]);
        }

        /// <summary>
        /// A unit's thousandths are its expense over all its rows, tenant's included, written on its
        /// first row; the ownership percentages are per role.
        /// </summary>
        [Fact]
        public void ImportazioneDatiDaAltroGestionale_MillesimiDellUnitaSuTutteLeRighe()
        {
            CEsitoOperazione esito = ImportaCondominioDelFile(Pompa.CartellaTemporanea(), 0);

            var ui = Righe(esito, "ui.csv").Skip(1).ToList();
            // Column 13: sub 1 totals 600 + 400 + 100 = 1100 out of 2000, which is 550
            // thousandths, written on its first row only; sub 2 is 900 out of 2000, which is 450.
            Assert.Equal(new[] { "550,00000", "", "", "450,00000" }, ui.Select(x => x.Split(';')[13]));
            // Columns 24 and 25 hold the role and the percentage within that role: the owners of
            // sub 1 split 600/1000 = 60 and 400/1000 = 40, and the tenant holds 100 alone.
            Assert.Equal(new[] { "PR;60,00000", "PR;40,00000", "IN;100,00000", "PR;100,00000" }, ui.Select(x => string.Join(";", x.Split(';').Skip(24).Take(2))));
        }

        /// <summary>
        /// The host example imports the first condominium of the file, as its comment says.
        /// </summary>
        [Fact]
        public void HostDiEsempio_ClpcImportaIlPrimoCondominioDelFile()
        {
            string cartella = Pompa.CartellaTemporanea(), export = Path.Combine(cartella, "export");
            string file = CreaFileDueCondomini(cartella, out string comuni);
            string host = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SolteDex.Host.exe");
            // Runs the example host under mono with the clpc command and the file, municipalities
            // and export paths; standard output is read to its end before waiting, so a full pipe
            // cannot block the process.
            using (var processo = Process.Start(new ProcessStartInfo("mono", $"\"{host}\" clpc \"{file}\" \"{comuni}\" \"{export}\"") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string uscita = processo.StandardOutput.ReadToEnd();
                // The host gets at most 60 s, and its output becomes the failure message if the
                // exit code is not 0.
                Assert.True(processo.WaitForExit(60000));
                Assert.True(processo.ExitCode == 0, uscita);
            }

            // Exactly one output folder is created, and its condomini.csv holds the first
            // condominium, 80012340015.
            var condomini = File.ReadAllLines(Path.Combine(Assert.Single(Directory.GetDirectories(export)), "condomini.csv"));
            Assert.Equal(2, condomini.Length);
            Assert.StartsWith("C80012340015;", condomini[1]);
        }

        [Fact]
        public void ImportazioneDatiDaAltroGestionale_RigheMrDocDelChiamante()
        {
            string cartella = Pompa.CartellaTemporanea();
            var richiesta = Richiesta(cartella);
            // With FileMrDoc the path need not exist; the rows are taken from DatiMrDoc.
            richiesta.PercorsoFileClpcMrDoc = "righe fornite dal chiamante";
            richiesta.TipoFile = TipoFileCLPC_MRDOC.FileMrDoc;
            // The condominium is given in the request; its comune and cap reappear in the
            // contacts' address columns.
            richiesta.Condomini.Add(new CCondominioCSV { codice = "C80012345678", c_fisc = "80012345678", comune = "ROMA", cap = "00100", provincia = "RM" });
            richiesta.DatiMrDoc = new List<CRigaDettaglioExcelMrDoc>
            {
                new CRigaDettaglioExcelMrDoc { Foglio = "10", Particella = "100", Sub = "1", Indirizzo = "Via Roma", Civico = "1", Piano = "2", Cognome = "ROSSI", Nome = "MARIO", CodiceFiscale = "RSSMRA80A01H501U", Titolarita = "Proprieta' per 1/1", PercentualeProprieta = 100 },
                new CRigaDettaglioExcelMrDoc { Foglio = "10", Particella = "100", Sub = "2", NominativoODenominazione = "BIANCHI ANNA", CodiceFiscale = "BNCNNA60C43H501K", Titolarita = "Usufrutto", PercentualeProprieta = 50 },
            };

            CEsitoOperazione esito = Importa(richiesta);

            Assert.True(esito.esito != EsitoOperazioneEnum.errore, Dettaglio(esito));
            var ui = Righe(esito, "ui.csv");
            Assert.Equal(3, ui.Length);
            // "Proprieta' per 1/1" gives role PR at 100, while "Usufrutto" gives IN at the row's
            // 50 per cent.
            Assert.Contains(";PR;100,00000;100,00000;100,00000;", ui[1]);
            Assert.Contains("ROSSI MARIO", ui[1]);
            Assert.Contains(";IN;50,00000;50,00000;50,00000;", ui[2]);
            Assert.Contains("BIANCHI ANNA", ui[2]);
            var nominativi = Righe(esito, "nominativi.csv");
            // The address joins Via Roma with civic 1 and "Piano: 2", followed by the
            // condominium's cap and comune.
            Assert.Contains(nominativi, x => x.Contains("RSSMRA80A01H501U") && x.Contains(";Via Roma;1 - Piano: 2;00100;ROMA;"));
            // The rows carry no year, so the period is the previous calendar year.
            Assert.EndsWith(";01/01/" + (DateTime.Now.Year - 1) + ";31/12/" + (DateTime.Now.Year - 1), Righe(esito, "esercizi.csv")[1]);

            // a tenant record whose subalterni cover both units is one contact, with a row on each
            richiesta.AnagraficheUlteriori = new List<CNominativoCSV> { new CNominativoCSV { Ruolo = "In", foglio = "10", particella = "100", Subalterno = "1,2", RagioneSociale = "NERI ANNA", CodiceFiscale = "NRENNA90A41H501Q" } };
            esito = Importa(richiesta);
            Assert.True(esito.esito != EsitoOperazioneEnum.errore, Dettaglio(esito));
            // Subalterno "1,2" names both units, giving two ui.csv rows but one contact.
            Assert.Equal(2, Righe(esito, "ui.csv").Count(x => x.Contains("NRENNA90A41H501Q")));
            Assert.Single(Righe(esito, "nominativi.csv"), x => x.Contains("NRENNA90A41H501Q"));
        }

        [Fact]
        public void ImportazioneDatiDaAltroGestionale_AnagraficheDanea()
        {
            string cartella = Pompa.CartellaTemporanea();
            var richiesta = Richiesta(cartella);
            // With TipoFileAna set and no file path, AnagraficheUlteriori is the only source of
            // units and contacts.
            richiesta.TipoFileAna = SoftwareImportAnagraficheEnum.Danea_1;
            richiesta.Condomini.Add(new CCondominioCSV { codice = "C80012345678", c_fisc = "80012345678" });
            richiesta.AnagraficheUlteriori = new List<CNominativoCSV>
            {
                new CNominativoCSV { Edificio = "A", Scala = "1", Progressivo = "1", Interno = "3", TipoUi = "Appartamento", Ruolo = "Pr", RagioneSociale = "ROSSI MARIO", CodiceFiscale = "RSSMRA80A01H501U" },
                new CNominativoCSV { Edificio = "A", Scala = "1", Progressivo = "1", Interno = "3", TipoUi = "Appartamento", Ruolo = "Pr", RagioneSociale = "VERDI LUIGI", CodiceFiscale = "VRDLGU75B02H501Z" },
                new CNominativoCSV { Edificio = "A", Scala = "1", Progressivo = "1", Interno = "3", TipoUi = "Appartamento", Ruolo = "In", RagioneSociale = "NERI ANNA", CodiceFiscale = "NRENNA90A41H501Q" },
                new CNominativoCSV { Edificio = "A", Scala = "1", Progressivo = "2", TipoUi = "Box auto", Ruolo = "Pr", RagioneSociale = "ROSSI MARIO", CodiceFiscale = "RSSMRA80A01H501U" },
            };

            CEsitoOperazione esito = Importa(richiesta);

            Assert.True(esito.esito != EsitoOperazioneEnum.errore, Dettaglio(esito));
            var ui = Righe(esito, "ui.csv").Skip(1).ToList();
            Assert.Equal(4, ui.Count);
            // The two owners of progressivo 1 have no amounts and split it 50/50, while the tenant
            // holds 100 as the only IN.
            Assert.Contains(";PR;50,00000;50,00000;50,00000;", ui[0]);
            Assert.Contains(";PR;50,00000;50,00000;50,00000;", ui[1]);
            Assert.Contains(";IN;100,00000;100,00000;100,00000;", ui[2]);
            // The Box auto record becomes the fourth row, with P-2 built from its progressivo.
            Assert.Contains(";P-2;2;;F;BO;B;", ui[3]);
            // the same person owning two units is one contact
            Assert.Equal(4, Righe(esito, "nominativi.csv").Length);
        }

        [Fact]
        public void ImportazioneDatiDaAltroGestionale_SenzaFileRifiuta()
        {
            string cartella = Pompa.CartellaTemporanea();
            // A request with no file, no file type and no contacts is refused before any export
            // folder is created.
            CEsitoOperazione esito = Importa(Richiesta(cartella));

            Assert.Equal(EsitoOperazioneEnum.errore, esito.esito);
            Assert.Contains("Non specificati file 'Lavori straordinari', 'Mr. Doc.', 'Anagrafiche' , impossibile procedere", Dettaglio(esito));
            Assert.False(Directory.Exists(Path.Combine(cartella, "export")));

            var richiesta = Richiesta(cartella);
            // A CLPC path that does not exist is refused, and the message includes the file name.
            richiesta.PercorsoFileClpcMrDoc = Path.Combine(cartella, "manca.clpc");
            richiesta.Condomini.Add(new CCondominioCSV { codice = "C80012345678", c_fisc = "80012345678" });
            richiesta.TipoFile = TipoFileCLPC_MRDOC.FileCLPLC;
            esito = Importa(richiesta);
            Assert.Equal(EsitoOperazioneEnum.errore, esito.esito);
            Assert.Contains("manca.clpc' non esiste", Dettaglio(esito));
        }
    }
}
