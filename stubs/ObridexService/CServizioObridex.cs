// Stands in for the Obridex service, which is outside the tree.
// Answers POST /Messaggio on 127.0.0.1 with the reply read by
// SolteDex.Classi.Varie.CComunicazioniObridexService ({esito, descrizione, dati_json, codice_errore}).
// What the real service does against its databases and the mail server is out of reach here:
// - the people with a birthday are read from <dati>/persone.json (rows {id, id_amministratore,
//   nominativo, email, sesso, data_nascita "yyyy-MM-dd"}); no file = nobody;
// - the "reconnect to the DBs" of set_configurazione is only recorded;
// - e-mails are written as .eml files into <dati>/outbox instead of being sent.
// Files in the data folder: configurazione.json, templates/<sesso>_<ids|sistema>/, log.jsonl, outbox/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObridexService
{
    /// <summary>
    /// Reply of every message; esito 0 nonDefinito, 1 ok, 2 avviso, 3 errore.
    /// </summary>
    public class CRisposta
    {
        public int esito { get; set; }
        public string descrizione { get; set; }
        public string dati_json { get; set; }
        public int codice_errore { get; set; }
    }

    /// <summary>
    /// Row of persone.json.
    /// </summary>
    public class CPersona
    {
        public int id { get; set; }
        public int id_amministratore { get; set; }
        public string nominativo { get; set; }
        public string email { get; set; }
        public string sesso { get; set; }
        public string data_nascita { get; set; }
    }

    /// <summary>
    /// Row of dati_json for simulazione / forza_invio; esito only for forza_invio.
    /// </summary>
    public class CInvio
    {
        public int id { get; set; }
        public int id_amministratore { get; set; }
        public string nominativo { get; set; }
        public string email { get; set; }
        public string sesso { get; set; }
        public string testo { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string esito { get; set; }
    }

    /// <summary>
    /// Row of log.jsonl and of the dati_json of richiedi_log.
    /// </summary>
    public class CRigaLog
    {
        public string dataora { get; set; }
        public int id_amministratore { get; set; }
        public string destinatario { get; set; }
        public string esito { get; set; }
    }

    public class CServizioObridex
    {
        public const string FormatoDataOra = "yyyy-MM-ddTHH:mm:ss";
        public const string NomeFileConfigurazione = "configurazione.json";
        public const string NomeFilePersone = "persone.json";
        public const string NomeFileLog = "log.jsonl";
        public const string NomeCartellaTemplates = "templates";
        public const string NomeCartellaOutbox = "outbox";
        /// <summary>
        /// id_amministratore of the system administrators (null or [] in the messages).
        /// </summary>
        public const int IdAmministratoreSistema = 0;

        private readonly object _blocco = new object();
        private HttpListener _listener;
        private Thread _thread;

        public string CartellaDati { get; }

        public CServizioObridex(string pCartellaDati)
        {
            CartellaDati = Path.GetFullPath(pCartellaDati);
            Directory.CreateDirectory(CartellaDati);
        }

        public void Start(int pPorta)
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add($"http://127.0.0.1:{pPorta}/");
            _listener.Start();
            _thread = new Thread(CicloRichieste) { IsBackground = true, Name = "ObridexService" };
            _thread.Start();
        }

        public void Stop()
        {
            var listener = _listener;
            _listener = null;
            if (listener == null)
                return;
            try { listener.Stop(); listener.Close(); } catch (Exception) { }
            _thread?.Join(5000);
            _thread = null;
        }

        private void CicloRichieste()
        {
            var listener = _listener;
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext contesto;
                try { contesto = listener.GetContext(); }
                catch (Exception) { break; }   // Stop()
                try
                {
                    string corpo;
                    using (var lettore = new StreamReader(contesto.Request.InputStream, Encoding.UTF8))
                        corpo = lettore.ReadToEnd();
                    string risposta = ElaboraMessaggio(corpo);
                    byte[] bytes = new UTF8Encoding(false).GetBytes(risposta);
                    contesto.Response.ContentType = "application/json; charset=utf-8";
                    contesto.Response.ContentLength64 = bytes.Length;
                    contesto.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    contesto.Response.OutputStream.Close();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine($"ObridexService: {ex.Message}");
                    try { contesto.Response.Abort(); } catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Handles one message body and returns the reply JSON.
        /// </summary>
        public string ElaboraMessaggio(string pJson)
        {
            CRisposta risposta;
            lock (_blocco)
            {
                try
                {
                    JObject messaggio = JObject.Parse(pJson);
                    string tipo = (string)messaggio["tipo_messaggio"];
                    switch (tipo)
                    {
                        case "ping": risposta = Ok("Servizio in esecuzione"); break;
                        case "set_configurazione": risposta = SetConfigurazione(messaggio); break;
                        case "upload_template": risposta = UploadTemplate(messaggio); break;
                        case "simulazione": risposta = InvioCompleanni(messaggio, false); break;
                        case "forza_invio": risposta = InvioCompleanni(messaggio, true); break;
                        case "richiedi_log": risposta = RichiediLog(messaggio); break;
                        case "pulisci_log": risposta = PulisciLog(messaggio); break;
                        default: risposta = Errore($"tipo_messaggio '{tipo}' non gestito"); break;
                    }
                }
                catch (Exception ex)
                {
                    risposta = Errore($"Errore nell'elaborazione del messaggio: {ex.Message}");
                }
            }
            return JsonConvert.SerializeObject(risposta);
        }

        private static CRisposta Ok(string pDescrizione, object pDati = null, int pEsito = 1)
        {
            return new CRisposta { esito = pEsito, descrizione = pDescrizione, dati_json = pDati == null ? null : JsonConvert.SerializeObject(pDati), codice_errore = 0 };
        }

        private static CRisposta Errore(string pDescrizione)
        {
            return new CRisposta { esito = 3, descrizione = pDescrizione, dati_json = null, codice_errore = 0 };
        }

        private CRisposta SetConfigurazione(JObject pMessaggio)
        {
            var configurazione = (JObject)pMessaggio.DeepClone();
            configurazione.Remove("tipo_messaggio");
            configurazione["dataora_salvataggio"] = DateTime.Now.ToString(FormatoDataOra, CultureInfo.InvariantCulture);
            // The real service reconnects to the Obridex and services databases and moves to
            // portaWebService; neither is reachable here, so both are only recorded.
            configurazione["riconnessione_db"] = "non eseguita: database fuori portata del sostituto";
            File.WriteAllText(Path.Combine(CartellaDati, NomeFileConfigurazione), configurazione.ToString(Formatting.Indented), new UTF8Encoding(false));
            return Ok("Configurazione salvata (riconnessione ai database non eseguita dal sostituto)");
        }

        private static List<int> ListaId(JToken pToken)
        {
            if (pToken == null || pToken.Type == JTokenType.Null)
                return new List<int>();
            return pToken.ToObject<List<int>>();
        }

        private string CartellaTemplate(string pSesso, List<int> pIdAmministratori)
        {
            string chiave = pIdAmministratori.Count == 0 ? "sistema" : string.Join("-", pIdAmministratori.Distinct().OrderBy(i => i));
            return Path.Combine(CartellaDati, NomeCartellaTemplates, $"{pSesso}_{chiave}");
        }

        private CRisposta UploadTemplate(JObject pMessaggio)
        {
            string sesso = ((string)pMessaggio["sesso"] ?? "").Trim().ToUpperInvariant();
            if (sesso.Length == 0)
                return Errore($"sesso non valido: '{sesso}'");
            string cartella = CartellaTemplate(sesso, ListaId(pMessaggio["lista_id_amministratori"]));
            bool elimina = (bool?)pMessaggio["elimina"] ?? false;
            if (elimina)
            {
                if (Directory.Exists(cartella) == false)
                    return Ok($"Template {Path.GetFileName(cartella)} non presente", null, 2);
                Directory.Delete(cartella, true);
                return Ok($"Template {Path.GetFileName(cartella)} eliminato");
            }
            byte[] zip = Convert.FromBase64String((string)pMessaggio["base64_file_zip"] ?? "");
            if (Directory.Exists(cartella))
                Directory.Delete(cartella, true);
            Directory.CreateDirectory(cartella);
            using (var archivio = new ZipArchive(new MemoryStream(zip), ZipArchiveMode.Read))
                archivio.ExtractToDirectory(cartella);
            return Ok($"Template {Path.GetFileName(cartella)} caricato");
        }

        /// <summary>
        /// Template text for a person: the folder of the person's sex holding the administrator's
        /// id, else the system one; the first .html/.htm/.txt file in it. Null when none.
        /// </summary>
        private string TestoTemplate(string pSesso, int pIdAmministratore)
        {
            string radice = Path.Combine(CartellaDati, NomeCartellaTemplates);
            if (Directory.Exists(radice) == false)
                return null;
            string cartella = null;
            if (pIdAmministratore != IdAmministratoreSistema)
                cartella = Directory.GetDirectories(radice, pSesso + "_*")
                    .Where(d => Path.GetFileName(d).Substring(pSesso.Length + 1).Split('-').Contains(pIdAmministratore.ToString(CultureInfo.InvariantCulture)))
                    .OrderBy(d => d, StringComparer.Ordinal).FirstOrDefault();
            if (cartella == null)
                cartella = CartellaTemplate(pSesso, new List<int>());
            if (Directory.Exists(cartella) == false)
                return null;
            string file = Directory.GetFiles(cartella, "*", SearchOption.AllDirectories)
                .Where(f => new[] { ".html", ".htm", ".txt" }.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
            return file == null ? null : File.ReadAllText(file, Encoding.UTF8);
        }

        private List<CPersona> LeggiPersone()
        {
            string file = Path.Combine(CartellaDati, NomeFilePersone);
            if (File.Exists(file) == false)
                return new List<CPersona>();
            return JsonConvert.DeserializeObject<List<CPersona>>(File.ReadAllText(file, Encoding.UTF8)) ?? new List<CPersona>();
        }

        private CRisposta InvioCompleanni(JObject pMessaggio, bool pInvia)
        {
            List<int> ids = ListaId(pMessaggio["listaIdAmministratori"]);
            if (ids.Count == 0)
                ids.Add(IdAmministratoreSistema);
            DateTime oggi = DateTime.Today;
            var invii = new List<CInvio>();
            foreach (var persona in LeggiPersone())
            {
                DateTime nascita;
                if (ids.Contains(persona.id_amministratore) == false
                    || DateTime.TryParse(persona.data_nascita, CultureInfo.InvariantCulture, DateTimeStyles.None, out nascita) == false
                    || nascita.Month != oggi.Month || nascita.Day != oggi.Day)
                    continue;
                string sesso = (persona.sesso ?? "").Trim().ToUpperInvariant();
                string template = sesso.Length == 0 ? null : TestoTemplate(sesso, persona.id_amministratore);
                invii.Add(new CInvio
                {
                    id = persona.id,
                    id_amministratore = persona.id_amministratore,
                    nominativo = persona.nominativo,
                    email = persona.email,
                    sesso = persona.sesso,
                    testo = template?.Replace("{nominativo}", persona.nominativo)
                });
            }
            if (pInvia == false)
                return Ok($"Simulazione: {invii.Count} auguri da inviare", invii);

            int inviati = 0;
            foreach (var invio in invii)
            {
                if (invio.testo == null)
                    invio.esito = "errore: template non trovato";
                else
                {
                    ScriviEml(invio);
                    invio.esito = "inviata";
                    inviati++;
                }
                ScriviLog(new CRigaLog { dataora = DateTime.Now.ToString(FormatoDataOra, CultureInfo.InvariantCulture), id_amministratore = invio.id_amministratore, destinatario = invio.email, esito = invio.esito });
            }
            return Ok($"Inviati {inviati} auguri su {invii.Count}", invii, inviati == invii.Count ? 1 : 2);
        }

        private void ScriviEml(CInvio pInvio)
        {
            string cartella = Path.Combine(CartellaDati, NomeCartellaOutbox);
            Directory.CreateDirectory(cartella);
            var sb = new StringBuilder();
            sb.Append("From: obridex-service@localhost\r\n");
            sb.Append($"To: {pInvio.email}\r\n");
            sb.Append($"Subject: Buon compleanno {pInvio.nominativo}\r\n");
            sb.Append($"Date: {DateTime.Now.ToUniversalTime().ToString("r", CultureInfo.InvariantCulture)}\r\n");
            sb.Append("MIME-Version: 1.0\r\n");
            sb.Append("Content-Type: text/html; charset=utf-8\r\n");
            sb.Append("Content-Transfer-Encoding: 8bit\r\n\r\n");
            sb.Append(pInvio.testo);
            string nome = $"{DateTime.Now.ToString("yyyyMMdd_HHmmssfff", CultureInfo.InvariantCulture)}_{pInvio.id}.eml";
            File.WriteAllText(Path.Combine(cartella, nome), sb.ToString(), new UTF8Encoding(false));
        }

        private void ScriviLog(CRigaLog pRiga)
        {
            File.AppendAllText(Path.Combine(CartellaDati, NomeFileLog), JsonConvert.SerializeObject(pRiga) + "\n", new UTF8Encoding(false));
        }

        private List<CRigaLog> LeggiLog()
        {
            string file = Path.Combine(CartellaDati, NomeFileLog);
            if (File.Exists(file) == false)
                return new List<CRigaLog>();
            return File.ReadAllLines(file, Encoding.UTF8).Where(r => r.Trim().Length > 0)
                .Select(r => JsonConvert.DeserializeObject<CRigaLog>(r)).ToList();
        }

        private static DateTime DataOra(JToken pToken, string pNome)
        {
            // The JToken may already be a date (JObject.Parse reads ISO strings as dates).
            if (pToken != null && pToken.Type == JTokenType.Date)
                return (DateTime)pToken;
            DateTime valore;
            if (DateTime.TryParse((string)pToken, CultureInfo.InvariantCulture, DateTimeStyles.None, out valore) == false)
                throw new FormatException($"{pNome} non valida: '{pToken}' (atteso {FormatoDataOra})");
            return valore;
        }

        private static bool InIntervallo(CRigaLog pRiga, DateTime pDal, DateTime pAl)
        {
            DateTime dataOra = DateTime.ParseExact(pRiga.dataora, FormatoDataOra, CultureInfo.InvariantCulture);
            return dataOra >= pDal && dataOra <= pAl;
        }

        /// <summary>
        /// Rows with dalla_dataora &lt;= dataora &lt;= alla_dataora; a null or empty id list means no
        /// administrator filter.
        /// </summary>
        private CRisposta RichiediLog(JObject pMessaggio)
        {
            DateTime dal = DataOra(pMessaggio["dalla_dataora"], "dalla_dataora");
            DateTime al = DataOra(pMessaggio["alla_dataora"], "alla_dataora");
            List<int> ids = ListaId(pMessaggio["lista_id_amministratori"]);
            var righe = LeggiLog().Where(r => InIntervallo(r, dal, al) && (ids.Count == 0 || ids.Contains(r.id_amministratore))).ToList();
            return Ok($"{righe.Count} righe di log", righe);
        }

        private CRisposta PulisciLog(JObject pMessaggio)
        {
            DateTime dal = DataOra(pMessaggio["dalla_dataora"], "dalla_dataora");
            DateTime al = DataOra(pMessaggio["alla_dataora"], "alla_dataora");
            var righe = LeggiLog();
            var restanti = righe.Where(r => InIntervallo(r, dal, al) == false).ToList();
            File.WriteAllLines(Path.Combine(CartellaDati, NomeFileLog), restanti.Select(r => JsonConvert.SerializeObject(r)), new UTF8Encoding(false));
            int eliminate = righe.Count - restanti.Count;
            return Ok($"Eliminate {eliminate} righe dal log");
        }
    }
}
