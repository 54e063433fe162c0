using System;
using System.Collections.Generic;
using MessaggiTrayObridex;

namespace MessaggiTray.Example
{
    /// <summary>
    /// Builds a request for the state of a PagoPA flow and the reply that answers it (RispondeAId),
    /// prints both, and gives the position in the reply the state whose text is on the command line.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Uso: MessaggiTray.Example.exe <stato PagoPA>   (es. \"Pagato\", \"Non valido\")");
                return 2;
            }

            var richiesta = new CMessaggioRichiestaStatoPagoPA();
            richiesta.flussi.Add(new CStatoFlussoPagoPA
            {
                codice_fiscale_condominio = "80012345676",
                submission_id = "SUB-1",
                lista_clientDebtPositionId = new List<string> { "POS-1" },
            });
            Console.WriteLine($"Richiesta {richiesta.Id}: {richiesta}");

            var risposta = new CMessaggioRispostaStatoPagoPA { RispondeAId = richiesta.Id };
            var disposizione = new CRispostaInfoDisposizionePagoPA
            {
                clientDebtPositionId = "POS-1",
                stato = CUtilityPagoPA.DescrizioneStatoToEnum(args[0]),
            };
            risposta.flussi.Add(new CResInfoFlussoPagoPA
            {
                codice_fiscale_condominio = "80012345676",
                submission_id = "SUB-1",
                disposizioni = new List<CRispostaInfoDisposizionePagoPA> { disposizione },
            });
            Console.WriteLine($"Risposta {risposta.Id} a {risposta.RispondeAId}: {risposta}");
            Console.WriteLine($"Stato \"{args[0]}\": {disposizione.stato}");
            return 0;
        }
    }
}
