using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ObridexService;
using SolteDex.Classi;
using SolteDex.Classi.Varie;
using Xunit;

namespace SolteDex.Tests
{
    /// <summary>
    /// The client CComunicazioniObridexService against the stand-in service (stubs/ObridexService),
    /// each test with its own data folder and a free port on 127.0.0.1.
    /// </summary>
    public class ObridexServiceTests : IDisposable
    {
        private readonly string _cartella = Path.Combine(Path.GetTempPath(), "obridex_" + Guid.NewGuid().ToString("N"));
        private readonly CServizioObridex _servizio;
        private readonly CComunicazioniObridexService _client;

        public ObridexServiceTests()
        {
            _servizio = new CServizioObridex(_cartella);
            int porta = PortaLibera();
            _servizio.Start(porta);
            _client = new CComunicazioniObridexService("127.0.0.1", porta, 10);
        }

        public void Dispose()
        {
            _servizio.Stop();
            Directory.Delete(_cartella, true);
        }

        private static int PortaLibera()
        {
            var ascolto = new TcpListener(IPAddress.Loopback, 0);
            ascolto.Start();
            int porta = ((IPEndPoint)ascolto.LocalEndpoint).Port;
            ascolto.Stop();
            return porta;
        }

        /// <summary>
        /// A thread of its own: on the tests' UI thread (Sta) the reply would be posted to the forms'
        /// synchronization context, which under Mono can lose it once browser jobs have run there.
        /// </summary>
        private static void SuThreadSta(Action pAzione)
        {
            Exception errore = null;
            var thread = new Thread(() =>
            {
                try { pAzione(); }
                catch (Exception ex) { errore = ex; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "UploadTemplateZip non è terminato");
            if (errore != null)
                throw new Exception("Errore sul thread STA: " + errore.Message, errore);
        }

        private string File_(string pNome) => Path.Combine(_cartella, pNome);

        [Fact]
        public async Task Ping_ServizioInEsecuzione()
        {
            CEsitoOperazione esito = await _client.LancioOperazioneAsync("VerificaSeServizioOnline", new CMessaggioPing());

            Assert.Equal(EsitoOperazioneEnum.ok, esito.esito);
            Assert.Equal("Servizio in esecuzione", esito.descrizione);
        }

        /// <summary>
        /// UploadTemplateZip reads and encodes the zip itself, so it is called as published (a Sync
        /// method, on an STA thread of its own, with no form); it ends when the reply arrives.
        /// </summary>
        [Fact]
        public void UploadTemplateZip_CaricaLoZip()
        {
            string zip = Path.Combine(_cartella, "template.zip");
            using (var archivio = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (var scrittore = new StreamWriter(archivio.CreateEntry("auguri.html").Open()))
                scrittore.Write("<html><body>Auguri {nominativo}</body></html>");
            var ids = new List<int> { 2, 1 };
            CEsitoOperazione caricato = null, senzaFile = null;
            string testoCaricato = null;

            SuThreadSta(() =>
            {
                caricato = _client.UploadTemplateZip("F", ids, zip);
                testoCaricato = File.ReadAllText(File_("templates/F_1-2/auguri.html"));
                senzaFile = _client.UploadTemplateZip("F", ids, Path.Combine(_cartella, "manca.zip"));
            });

            Assert.Equal(EsitoOperazioneEnum.ok, caricato.esito);
            Assert.Equal("<html><body>Auguri {nominativo}</body></html>", testoCaricato);
            Assert.Equal(EsitoOperazioneEnum.errore, senzaFile.esito);
            Assert.StartsWith("Non trovato il file", senzaFile.descrizione);
        }

        [Fact]
        public async Task NessunServizioInAscolto_ServizioNonInEsecuzione()
        {
            var client = new CComunicazioniObridexService("127.0.0.1", PortaLibera(), 5);

            CEsitoOperazione esito = await client.LancioOperazioneAsync("VerificaSeServizioOnline", new CMessaggioPing());

            Assert.Equal(EsitoOperazioneEnum.errore, esito.esito);
            Assert.Equal(TipoErroreEnum.servizioNonInEsecuzioneSulServer, esito.codiceErrore);
        }
    }
}
