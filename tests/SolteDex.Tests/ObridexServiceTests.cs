using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObridexService;
using SolteDex.Classi;
using SolteDex.Classi.Varie;
using Xunit;

namespace SolteDex.Tests
{
    /// <summary>
    /// J20: the client CComunicazioniObridexService against the stand-in service (stubs/ObridexService),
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

        /// <summary>
        /// persone.json with Maria (administrator 1, birthday today), Luca (administrator 1, another day)
        /// and Anna (administrator 2, birthday today).
        /// </summary>
        private void ScriviPersone()
        {
            string oggi = new DateTime(1980, DateTime.Today.Month, DateTime.Today.Day).ToString("yyyy-MM-dd");
            string altroGiorno = new DateTime(1980, DateTime.Today.Month, DateTime.Today.Day).AddDays(1).ToString("yyyy-MM-dd");
            File.WriteAllText(File_("persone.json"), JsonConvert.SerializeObject(new[]
            {
                new { id = 7, id_amministratore = 1, nominativo = "Maria Rossi", email = "maria@example.org", sesso = "F", data_nascita = oggi },
                new { id = 8, id_amministratore = 1, nominativo = "Luca Bianchi", email = "luca@example.org", sesso = "M", data_nascita = altroGiorno },
                new { id = 9, id_amministratore = 2, nominativo = "Anna Verdi", email = "anna@example.org", sesso = "F", data_nascita = oggi },
            }));
            Directory.CreateDirectory(File_("templates/F_1"));
            File.WriteAllText(File_("templates/F_1/auguri.html"), "<html><body>Auguri {nominativo}</body></html>");
        }

        private void ScriviLog()
        {
            File.WriteAllLines(File_("log.jsonl"), new[]
            {
                "{\"dataora\":\"2024-01-10T10:00:00\",\"id_amministratore\":1,\"destinatario\":\"a@example.org\",\"esito\":\"inviata\"}",
                "{\"dataora\":\"2024-02-10T10:00:00\",\"id_amministratore\":1,\"destinatario\":\"b@example.org\",\"esito\":\"inviata\"}",
                "{\"dataora\":\"2024-01-15T10:00:00\",\"id_amministratore\":2,\"destinatario\":\"c@example.org\",\"esito\":\"inviata\"}",
            });
        }

        [Fact]
        public async Task Ping_ServizioInEsecuzione()
        {
            CEsitoOperazione esito = await _client.LancioOperazioneAsync("VerificaSeServizioOnline", new CMessaggioPing());

            Assert.Equal(EsitoOperazioneEnum.ok, esito.esito);
            Assert.Equal("Servizio in esecuzione", esito.descrizione);
        }

        [Fact]
        public async Task SetConfigurazione_SalvaLaConfigurazione()
        {
            var messaggio = new CMessaggioSetConfigurazione
            {
                nomeDbObridex = "obridex", hostDbObridex = "dbhost", portaDbObridex = 5432, utenteDbObridex = "utente",
                passwordDbObridex = "segreta", nomeDbServizi = "servizi", portaWebService = 7001
            };

            CEsitoOperazione esito = await _client.LancioOperazioneAsync("SetConfigurazioneSync", messaggio);

            Assert.Equal(EsitoOperazioneEnum.ok, esito.esito);
            JObject configurazione = JObject.Parse(File.ReadAllText(File_("configurazione.json")));
            Assert.Equal("dbhost", (string)configurazione["hostDbObridex"]);
            Assert.Equal(5432, (int)configurazione["portaDbObridex"]);
            Assert.Equal("servizi", (string)configurazione["nomeDbServizi"]);
            Assert.Equal(7001, (int)configurazione["portaWebService"]);
        }

        /// <summary>
        /// UploadTemplateZip reads and encodes the zip itself, so it is called as published (a Sync
        /// method, on an STA thread of its own, with no form); it ends when the reply arrives.
        /// </summary>
        [Fact]
        public void UploadTemplateZip_CaricaEdElimina()
        {
            string zip = Path.Combine(_cartella, "template.zip");
            using (var archivio = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (var scrittore = new StreamWriter(archivio.CreateEntry("auguri.html").Open()))
                scrittore.Write("<html><body>Auguri {nominativo}</body></html>");
            var ids = new List<int> { 2, 1 };
            CEsitoOperazione caricato = null, eliminato = null, ancoraEliminato = null, senzaFile = null;
            string testoCaricato = null;

            SuThreadSta(() =>
            {
                caricato = _client.UploadTemplateZip("F", ids, zip);
                testoCaricato = File.ReadAllText(File_("templates/F_1-2/auguri.html"));
                eliminato = _client.UploadTemplateZip("F", ids, "", true);
                ancoraEliminato = _client.UploadTemplateZip("F", ids, "", true);
                senzaFile = _client.UploadTemplateZip("F", ids, Path.Combine(_cartella, "manca.zip"));
            });

            Assert.Equal(EsitoOperazioneEnum.ok, caricato.esito);
            Assert.Equal("<html><body>Auguri {nominativo}</body></html>", testoCaricato);
            Assert.Equal(EsitoOperazioneEnum.ok, eliminato.esito);
            Assert.False(Directory.Exists(File_("templates/F_1-2")));
            Assert.Equal(EsitoOperazioneEnum.avviso, ancoraEliminato.esito);
            Assert.Equal(EsitoOperazioneEnum.errore, senzaFile.esito);
            Assert.StartsWith("Non trovato il file", senzaFile.descrizione);
        }

        [Fact]
        public async Task Simulazione_ElencaGliAuguriSenzaInviarli()
        {
            ScriviPersone();

            CEsitoOperazione esito = await _client.LancioOperazioneAsync("SimulazioneInvioCompleanni",
                new CMessaggioSimulazioneInvioCompleanni { listaIdAmministratori = new List<int> { 1 } });

            Assert.Equal(EsitoOperazioneEnum.ok, esito.esito);
            JArray invii = JArray.Parse((string)esito.datoAggiuntivo);
            JToken invio = Assert.Single(invii);
            Assert.Equal(7, (int)invio["id"]);
            Assert.Equal("<html><body>Auguri Maria Rossi</body></html>", (string)invio["testo"]);
            Assert.False(Directory.Exists(File_("outbox")));
            Assert.False(File.Exists(File_("log.jsonl")));
        }

        [Fact]
        public async Task ForzaInvio_ScriveLaMailENeRegistraIlLog()
        {
            ScriviPersone();

            CEsitoOperazione esito = await _client.LancioOperazioneAsync("ForzaInvioMailCompleanno",
                new CMessaggioForzaInvioCompleanni { listaIdAmministratori = new List<int> { 1 } });

            Assert.Equal(EsitoOperazioneEnum.ok, esito.esito);
            Assert.Equal("inviata", (string)Assert.Single(JArray.Parse((string)esito.datoAggiuntivo))["esito"]);
            string eml = File.ReadAllText(Assert.Single(Directory.GetFiles(File_("outbox"), "*.eml")));
            Assert.Contains("To: maria@example.org", eml);
            Assert.Contains("Auguri Maria Rossi", eml);
            JObject riga = JObject.Parse(Assert.Single(File.ReadAllLines(File_("log.jsonl"))));
            Assert.Equal("maria@example.org", (string)riga["destinatario"]);
            Assert.Equal(1, (int)riga["id_amministratore"]);
        }

        [Fact]
        public async Task RichiediLog_RigheDelPeriodoEDegliAmministratori()
        {
            ScriviLog();

            CEsitoOperazione esito = await _client.LancioOperazioneAsync("GetDatiLog", new CMessaggioGetLog
            {
                dalla_dataora = "2024-01-01T00:00:00", alla_dataora = "2024-01-31T23:59:59", lista_id_amministratori = new List<int> { 1 }
            });

            Assert.Equal(EsitoOperazioneEnum.ok, esito.esito);
            JToken riga = Assert.Single(JArray.Parse((string)esito.datoAggiuntivo));
            Assert.Equal("a@example.org", (string)riga["destinatario"]);
        }

        [Fact]
        public async Task PulisciLog_EliminaLeRigheDelPeriodo()
        {
            ScriviLog();

            CEsitoOperazione esito = await _client.LancioOperazioneAsync("PulisciLogSync", new CMessaggioPulisciLog
            {
                dalla_dataora = "2024-01-01T00:00:00", alla_dataora = "2024-01-31T23:59:59"
            });

            Assert.Equal(EsitoOperazioneEnum.ok, esito.esito);
            Assert.Equal("Eliminate 2 righe dal log", esito.descrizione);
            Assert.Contains("2024-02-10T10:00:00", Assert.Single(File.ReadAllLines(File_("log.jsonl"))));
        }

        /// <summary>
        /// The message sends the tag "simulazione" (messaggitray.md §4.3), so the service answers it as
        /// a simulation for the system administrators.
        /// </summary>
        [Fact]
        public async Task ForzaRiletturaDatiServizi_RispostaComeSimulazione()
        {
            ScriviPersone();

            CEsitoOperazione esito = await _client.LancioOperazioneAsync("ForzaRiletturaDatiServizi", new CMessaggioForzaRiletturaServizi());

            Assert.Equal(EsitoOperazioneEnum.ok, esito.esito);
            Assert.Equal("Simulazione: 0 auguri da inviare", esito.descrizione);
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
