// Stands in for the Obridex service, which is outside the tree.
// Uso: ObridexService.exe <porta> <cartellaDati>
using System;
using System.Threading;

namespace ObridexService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int porta;
            if (args.Length < 2 || int.TryParse(args[0], out porta) == false)
            {
                Console.Error.WriteLine("Uso: ObridexService <porta> <cartellaDati>");
                return 2;
            }
            var servizio = new CServizioObridex(args[1]);
            servizio.Start(porta);
            Console.WriteLine($"In ascolto su http://127.0.0.1:{porta}/Messaggio, dati in {servizio.CartellaDati}");

            // Runs until Ctrl+C (or the process is killed).
            var fine = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; fine.Set(); };
            fine.WaitOne();
            servizio.Stop();
            return 0;
        }
    }
}
