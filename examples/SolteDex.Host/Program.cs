/*
 * Runs one SolteDex job in a console process whose main thread also serves as the WinForms UI
 * thread. The job is chosen by the first argument and the exact argument count. The window jobs
 * (no argument, gc, clpc, credenziali) create a FrmEdge that is disposed when Main returns; 770
 * and fattura need no window. Asynchronous jobs are awaited through Attendi, which keeps pumping
 * messages on this same thread. Each outcome goes to Stampa, which prints the CEsitoOperazione
 * tree and turns it into the exit code: 1 for errore, 0 otherwise, and 2 for wrong usage.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CodicePerDLL.Classi.Dati.ImportDati.TracciatiFiles;
using CodicePerDLL.Classi.Varie;
using SolteDex.Classi;
using SolteDex.Classi.Dati;

namespace SolteDex.Host
{
    /// <summary>
    /// Does the host's part for the local jobs of SolteDex: sets CIstanzaScraping, creates FrmEdge on
    /// the UI thread, runs the job named on the command line and prints the returned outcome.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Forms and their controls need the single-threaded apartment on the thread that creates
        /// them, and Attendi and Application.Run both depend on this thread being the UI thread.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            // These are set before the switch, so every job below sees them.
            CIstanzaScraping.eseguitoDaObridex = true;
            CIstanzaScraping.nomeProdotto = "SolteDex.Host";

            // With no arguments this is "", which matches only the window case. A known command
            // with the wrong count, such as "gc db", falls to the usage text and exit code 2.
            string comando = args.Length > 0 ? args[0] : "";
            switch (comando)
            {
                case "gc" when args.Length == 3:
                    using (var frm = new FrmEdge())
                    {
                        // The CancellationTokenSource is new and nothing here cancels it, so the
                        // import runs until it ends.
                        return Stampa(Attendi(frm.ImportazioneDatiGCAsync(args[1], args[2], "", "", false, new CancellationTokenSource())));
                    }
                case "clpc" when args.Length == 4:
                    using (var frm = new FrmEdge())
                    {
                        // the condominiums of the file are listed first; the import works on the first one
                        CComuneObridex.PercorsoFileComuni = args[2];
                        var elenco = new CGestoreImportDatiObridex(frm).GetListaCondominiInCLPC(args[1]);
                        // An empty list also stops here. The exit code then follows that outcome's
                        // esito, so it is 0 unless the esito is errore.
                        if (!elenco.IsOk || elenco.datoAggiuntivo.Count == 0)
                        {
                            return Stampa(elenco);
                        }
                        // GetRange(0, 1) cannot fail here because the check above ensures there is
                        // at least one condominium. The profile is a default
                        // CConfigurazioneProfilo.
                        var richiesta = new CReqImportDatiPerObridex
                        {
                            Profilo = new CConfigurazioneProfilo(),
                            CartellaDoveSalvareFile = args[3],
                            PercorsoFileClpcMrDoc = args[1],
                            TipoFile = TipoFileCLPC_MRDOC.FileCLPLC,
                            PercorsoFileComuni = args[2],
                            Condomini = elenco.datoAggiuntivo.GetRange(0, 1),
                            EffettuaVerificheCatastoAdE = false,
                        };
                        return Stampa(Attendi(new CGestoreImportDatiObridex(frm).ImportazioneDatiDaAltroGestionale(richiesta)));
                    }
                case "770" when args.Length == 2:
                    // This job is synchronous. The CSV goes to standard output and the exit code
                    // is always 0; a parse exception ends the process instead.
                    var parser = new C770Parser();
                    parser.Parse(args[1]);
                    Console.Write(parser.ToCSV());
                    return 0;
                case "fattura" when args.Length == 2:
                    {
                        // p7m -> xml -> pdf beside the file, then the invoice data read from the xml
                        var fattura = new CDatiFattura();
                        // The call fills fattura in place, so its fields can be printed once
                        // Attendi returns. Attendi pumps messages even though no window exists.
                        var esito = Attendi(CUtilityFattureXML.AggiungiFatturaAdElencoScaricate(args[1], "", true, false, fattura, new List<CDatiFattura>(), null));
                        Console.WriteLine($"{fattura.TipoDocumento} del {fattura.DataEmissione:dd/MM/yyyy}: {fattura.RagSocCedentePrestatore} ({fattura.IdCedentePrestatore}) -> {fattura.RagSocCessionarioCommittente} ({fattura.IdCessionarioCommittente}), imponibile {fattura.Imponibile}, imposta {fattura.Imposta}");
                        Console.WriteLine($"xml: {fattura.PercorsoFileXmlScaricato}  pdf: {fattura.PercorsoFilePdfScaricato}");
                        return Stampa(esito);
                    }
                case "" when args.Length == 0:
                    using (var frm = new FrmEdge())
                    {
                        // the browser window; closing it only hides it (FrmEdge), so hiding it ends the loop
                        frm.VisibleChanged += (s, e) => { if (!frm.Visible) Application.ExitThread(); };
                        Application.Run(frm);
                        return 0;
                    }
                case "credenziali" when args.Length == 4:
                    using (var frm = new FrmEdge())
                    {
                        // This is the synchronous variant, so no Attendi is needed.
                        return Stampa(frm.VerificaAutenticazioneSync(args[1], args[2], args[3], new CancellationTokenSource()));
                    }
                default:
                    Console.WriteLine("Uso: SolteDex.Host.exe   (finestra del browser)");
                    Console.WriteLine("     SolteDex.Host.exe credenziali <utente> <password> <pin>");
                    Console.WriteLine("     SolteDex.Host.exe gc <database sqlite> <cartella>");
                    Console.WriteLine("     SolteDex.Host.exe clpc <file clpc> <file comuni> <cartella>");
                    Console.WriteLine("     SolteDex.Host.exe 770 <file 770>");
                    Console.WriteLine("     SolteDex.Host.exe fattura <file xml o xml.p7m>");
                    return 2;
            }
        }

        /// <summary>
        /// Waits for a job on the UI thread: its awaits resume on this thread, so the messages are
        /// pumped instead of blocking.
        /// </summary>
        private static T Attendi<T>(Task<T> pTask)
        {
            // The loop polls every millisecond and calls DoEvents, so continuations posted to this
            // thread can run. Blocking on Result at once would deadlock them.
            while (!pTask.IsCompleted)
            {
                Application.DoEvents();
                Thread.Sleep(1);
            }
            // If the task faulted, Result throws an AggregateException that wraps the job's
            // exception.
            return pTask.Result;
        }

        /// <summary>
        /// Each nesting level adds two spaces of indent. listaEsitiSoggetti and listaSottoEsiti
        /// must not be null, or the foreach loops throw.
        /// </summary>
        private static int Stampa(CEsitoOperazione pEsito, string pRientro = "")
        {
            // TrimEnd removes only whitespace. For example, with an empty descrizione the line
            // reads "ok - 0 -".
            Console.WriteLine($"{pRientro}{pEsito.esito} - {pEsito.codiceErrore} - {pEsito.descrizione}".TrimEnd());
            if (!string.IsNullOrEmpty(pEsito.fileProdotto))
            {
                Console.WriteLine($"{pRientro}  file prodotto: {pEsito.fileProdotto}");
            }
            foreach (var soggetto in pEsito.listaEsitiSoggetti)
            {
                Console.WriteLine($"{pRientro}  [{soggetto.identificativoSoggetto}] {soggetto.esito} - {soggetto.descrizione}".TrimEnd());
            }
            foreach (var sottoEsito in pEsito.listaSottoEsiti)
            {
                // The value returned by the recursive call is ignored, so an errore in a
                // sub-outcome does not change the exit code.
                Stampa(sottoEsito, pRientro + "  ");
            }
            return pEsito.esito == EsitoOperazioneEnum.errore ? 1 : 0;
        }
    }
}
