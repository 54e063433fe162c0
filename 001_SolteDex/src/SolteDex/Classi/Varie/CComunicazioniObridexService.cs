/*
 * Talks to a separate service over HTTP: each request is a JSON message POSTed to the Messaggio
 * path on the configured host and port, and the JSON reply is mapped onto a CEsitoOperazione.
 * Message classes derive from CMessaggioJSON_Base and set tipo_messaggio in their constructors to
 * name the operation. LancioOperazioneAsync serializes a message and hands the text to
 * MandaMessaggio, which posts it with its own HttpClient and timeout. Each Sync method builds one
 * message, starts LancioOperazioneAsync and polls the task while pumping Windows Forms events.
 * Transport errors, timeouts and unreadable replies come back as error results rather than
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Windows.Forms;
using CodicePerDLL;

namespace SolteDex.Classi.Varie
{
    public class CComunicazioniObridexService
    {
        private readonly string _indirizzoIPService;
        private readonly int _portaService;
        /// <summary>
        /// Seconds; turned into each HttpClient's Timeout in MandaMessaggio.
        /// </summary>
        private readonly int _timeOut;
        private readonly CLogWriter _logWriter = new CLogWriter("","");
        /// <summary>
        /// Port 7000 and a 30-second timeout apply unless given; values are stored as passed,
        /// without checks.
        /// </summary>
        public CComunicazioniObridexService(string pIndirizzoIPService, int pPortaService = 7000, int pTimeOut = 30)
        {
            _indirizzoIPService = pIndirizzoIPService;
            _portaService = pPortaService;
            _timeOut = pTimeOut;
        }

        private void Logga(string pMessaggio, LogGravitaEnum pGravita = LogGravitaEnum.per_utente)
        {
            _logWriter.LogWrite(pMessaggio, pGravita);
        }

        // invia un messaggio al servizio (di scraping)
        public async Task<CEsitoOperazione> LancioOperazioneAsync(string pNomeOperazione, CMessaggioJSON_Base pMessaggioJSON)
        {
            // pNomeOperazione only labels log lines; the service identifies the request by the
            // message's tipo_messaggio. This starting ok result is replaced by MandaMessaggio's
            // result whenever that call returns.
            CEsitoOperazione risultato = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");
            try
            {
                _logWriter.LogWrite($"{pNomeOperazione}..", LogGravitaEnum.dettagliato);
                // SerializeObject works on the runtime type, so a derived message's own properties
                // are written alongside tipo_messaggio.
                var messaggio_json = JsonConvert.SerializeObject(pMessaggioJSON);
                var esito = await MandaMessaggio(messaggio_json);
                // An error result is handed back untouched; any other esito counts as success and
                // is logged as ok.
                if (esito.esito == EsitoOperazioneEnum.errore)
                    return esito;
                risultato = esito;
                _logWriter.LogWrite($"{pNomeOperazione}..ok", LogGravitaEnum.dettagliato);

            }
            catch (Exception ex)
            {
                // Failures that get past MandaMessaggio, such as a serialization error, are also
                // reported here with the service-not-running code.
                risultato.esito = EsitoOperazioneEnum.errore;
                risultato.codiceErrore = TipoErroreEnum.servizioNonInEsecuzioneSulServer;
                risultato.descrizione = $"Il servizio non è in esecuzione sul server ({ex.ToString()})";
                _logWriter.LogWrite(risultato.descrizione, LogGravitaEnum.errore);
            }
            return risultato;
        }

        /// <summary>
        /// With pCatturaRisposta false the reply is never read, and the starting ok result comes
        /// back for any completed POST. The HTTP status code is not inspected: whatever the status,
        /// the body is parsed as a reply.
        /// </summary>
        public async Task<CEsitoOperazione> MandaMessaggio(string pMessaggioJson, bool pCatturaRisposta = true)
        {
            CEsitoOperazione risultato = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");
            try
            {
                StringContent httpContent = new StringContent(pMessaggioJson, Encoding.UTF8, "application/json");

                string urlPost = $"http://{_indirizzoIPService}:{_portaService}/Messaggio";

                // A new client is created and disposed on every call, so the timeout set below
                // applies to this request only.
                using (HttpClient client = new HttpClient())
                {
                    // Covers the whole POST; when it expires, the exception lands in the outer
                    // catch and is reported as the service not running.
                    client.Timeout = TimeSpan.FromSeconds(_timeOut);

                    // Send a POST request
                    var rs = await client.PostAsync(urlPost, httpContent);
                    if (pCatturaRisposta)
                    {
                        string readResult = await rs.Content.ReadAsStringAsync();

                        CMessaggioJsonRisposta_Base mr = new CMessaggioJsonRisposta_Base();
                        try
                        {
                            mr = JsonConvert.DeserializeObject<CMessaggioJsonRisposta_Base>(readResult);
                        }
                        catch (Exception ex)
                        {
                            // A body that is not valid JSON for the reply shape returns at once
                            // with ErroreDeserializzazioneJSON and the raw body in the
                            // description.
                            risultato.esito = EsitoOperazioneEnum.errore;
                            risultato.codiceErrore = TipoErroreEnum.ErroreDeserializzazioneJSON;
                            risultato.descrizione = $"Errore imprevisto durante la deserializzazione del messaggio di output {readResult}{ex.Message}";
                            _logWriter.LogWrite(risultato.descrizione, LogGravitaEnum.errore);
                            return risultato;
                        }
                        // Integer codes are cast straight to the enums, so the service must use
                        // the same numeric values; a number with no matching member is still cast
                        // without error. dati_json is passed on as an unparsed string in
                        // datoAggiuntivo.
                        risultato.esito = (EsitoOperazioneEnum)mr.esito;
                        risultato.descrizione = mr.descrizione;
                        risultato.datoAggiuntivo = mr.dati_json;
                        risultato.codiceErrore = (TipoErroreEnum)mr.codice_errore;
                    }
                }
            }
            catch (Exception ex)
            {
                // Connection refusal, timeout, name resolution and read errors all end here with
                // the same code and description.
                risultato.esito = EsitoOperazioneEnum.errore;
                risultato.codiceErrore = TipoErroreEnum.servizioNonInEsecuzioneSulServer;
                risultato.descrizione = $"Il servizio non è in esecuzione sul server ({ex.ToString()})";
                _logWriter.LogWrite(risultato.descrizione, LogGravitaEnum.errore);
            }

            return risultato;
        }

        /// <summary>
        /// Forza l'invio dei messaggi di auguri compleanno 
        /// </summary>
        /// <param name="pListaIdAmministratori">Codici degli amministratori, vuoto vuol dire solo amministratori di sistema</param>
        /// <returns></returns>
        public CEsitoOperazione ForzaInvioMailCompleanniSync(List<int> pListaIdAmministratori = null)
        {
            // Placeholder, replaced by the task's result before returning.
            CEsitoOperazione risultato = new CEsitoOperazione();
            // A null argument overrides the property's default empty list, so the JSON carries
            // null rather than an empty array.
            CMessaggioForzaInvioCompleanni messaggio = new CMessaggioForzaInvioCompleanni()
            {
                listaIdAmministratori = pListaIdAmministratori
            };
            // On a Windows Forms thread, the awaits inside LancioOperazioneAsync resume through
            // the thread's message queue. Reading task.Result straight away would block the very
            // thread those continuations need, so the loop instead calls Application.DoEvents
            // until the task completes, which also keeps the form responsive.
            var task = LancioOperazioneAsync("ForzaInvioMailCompleanno", messaggio);
            bool finito = false;
            // The check repeats with no pause between iterations; every Sync method below uses
            // this same wait loop.
            while (!finito)
            {
                Application.DoEvents();
                if (task.IsCompleted)
                {
                    finito = true;
                    // Read only after IsCompleted, so Result returns at once instead of blocking.
                    risultato = task.Result;
                    break;
                }
            }
            return risultato;
        }


        public CEsitoOperazione ForzaRiletturaDatiServiziSync()
        {
            CEsitoOperazione risultato = new CEsitoOperazione();
            // The message carries no field beyond tipo_messaggio.
            CMessaggioForzaRiletturaServizi messaggio = new CMessaggioForzaRiletturaServizi();
            var task = LancioOperazioneAsync("ForzaRiletturaDatiServizi", messaggio);
            bool finito = false;
            while (!finito)
            {
                Application.DoEvents();
                if (task.IsCompleted)
                {
                    finito = true;
                    risultato = task.Result;
                    break;
                }
            }
            return risultato;
        }


        /// <summary>
        /// Esegue una simulazione di invio dei messaggi di auguri compleanno 
        /// </summary>
        /// <param name="pListaIdAmministratori">Codici degli amministratori, vuoto vuol dire solo amministratori di sistema</param>
        /// <returns></returns>
        public CEsitoOperazione SimulazioneInvioCompleanniSync(List<int> pListaIdAmministratori = null)
        {
            CEsitoOperazione risultato = new CEsitoOperazione();
            // As in ForzaInvioMailCompleanniSync, null replaces the default empty list in the
            // JSON.
            CMessaggioSimulazioneInvioCompleanni messaggio = new CMessaggioSimulazioneInvioCompleanni()
            {
                listaIdAmministratori = pListaIdAmministratori
            };
            var task = LancioOperazioneAsync("SimulazioneInvioCompleanni", messaggio);
            bool finito = false;
            while (!finito)
            {
                Application.DoEvents();
                if (task.IsCompleted)
                {
                    finito = true;
                    risultato = task.Result;
                    break;
                }
            }
            return risultato;
        }


        /// <summary>
        /// An ok result means the service replied with parsable JSON whose esito is not error; an
        /// unreachable or silent service yields servizioNonInEsecuzioneSulServer once the POST
        /// fails or the timeout expires.
        /// </summary>
        public CEsitoOperazione VerificaServizioInEsecuzioneSync()
        {
            CEsitoOperazione risultato = new CEsitoOperazione();
            var messaggio = new CMessaggioPing();
            var task = LancioOperazioneAsync("VerificaSeServizioOnline", messaggio);
            bool finito = false;
            while (!finito)
            {
                Application.DoEvents();
                if (task.IsCompleted)
                {
                    finito = true;
                    risultato = task.Result;
                    break;
                }
            }
            return risultato;
        }

        public CEsitoOperazione GetDatiLogSync(string pDallaDataOra, string pAllaDataOra, List<int> pListaIdAmministratori)
        {
            CEsitoOperazione risultato = new CEsitoOperazione();

            // The date-time strings are sent exactly as given, with no format check here; on
            // success the log data is the dati_json string in datoAggiuntivo.
            CMessaggioGetLog messaggio = new CMessaggioGetLog()
            {
                dalla_dataora = pDallaDataOra,
                alla_dataora = pAllaDataOra,
                lista_id_amministratori = pListaIdAmministratori
            };

            var task = LancioOperazioneAsync("GetDatiLog", messaggio);
            bool finito = false;
            while (!finito)
            {
                Application.DoEvents();
                if (task.IsCompleted)
                {
                    finito = true;
                    risultato = task.Result;
                    break;
                }
            }
            return risultato;
        }

        public CEsitoOperazione PulisciLogSync(string pDallaDataOra, string pAllaDataOra)
        {
            CEsitoOperazione risultato = new CEsitoOperazione();

            CMessaggioPulisciLog messaggio = new CMessaggioPulisciLog()
            {
                dalla_dataora = pDallaDataOra,
                alla_dataora = pAllaDataOra
            };

            // This label differs from the tipo_messaggio value pulisci_log, and only the latter
            // reaches the service.
            var task = LancioOperazioneAsync("PulisciLogSync", messaggio);
            bool finito = false;
            while (!finito)
            {
                Application.DoEvents();
                if (task.IsCompleted)
                {
                    finito = true;
                    risultato = task.Result;
                    break;
                }
            }
            return risultato;
        }

        public CEsitoOperazione SetConfigurazioneSync(string pNomeDbObridex, string pHostDbObridex, int pPortaDbObridex, string pUtenteDbObridex, string pPasswordDbObridex, string pNomeDbServizi, int pPortaWebService = 7000)
        {
            CEsitoOperazione risultato = new CEsitoOperazione();

            // pPortaWebService is only data for the service; this instance keeps posting to the
            // port given to its constructor.
            CMessaggioSetConfigurazione messaggio = new CMessaggioSetConfigurazione()
            {
                nomeDbObridex = pNomeDbObridex,
                hostDbObridex = pHostDbObridex,
                portaDbObridex = pPortaDbObridex,
                utenteDbObridex = pUtenteDbObridex,
                passwordDbObridex = pPasswordDbObridex,
                nomeDbServizi = pNomeDbServizi,
                portaWebService = pPortaWebService,
            };

            var task = LancioOperazioneAsync("SetConfigurazioneSync", messaggio);
            bool finito = false;
            while (!finito)
            {
                Application.DoEvents();
                if (task.IsCompleted)
                {
                    finito = true;
                    risultato = task.Result;
                    break;
                }
            }
            return risultato;
        }


        /// <summary>
        /// With pElimina true, no file is read and an empty base64 string is sent. Otherwise a
        /// missing or unreadable file returns an error without contacting the service.
        /// </summary>
        public CEsitoOperazione UploadTemplateZip(string pSesso, List<int> pListaIdAmministratori, string pPercorsoENomeFileZip, bool pElimina = false)
        {
            CEsitoOperazione risultato = new CEsitoOperazione();
            string base64_zip = string.Empty;
            if (pElimina == false)
            {
                // File.Exists also returns false for a null, empty or inaccessible path, so those
                // cases end here too.
                if (System.IO.File.Exists(pPercorsoENomeFileZip) == false)
                {
                    risultato.esito = EsitoOperazioneEnum.errore;
                    risultato.descrizione = $"Non trovato il file {pPercorsoENomeFileZip}";
                    risultato.codiceErrore = TipoErroreEnum.nonDefinito;
                    return risultato;
                }
                else
                {
                    try
                    {
                        byte[] bytes = System.IO.File.ReadAllBytes(pPercorsoENomeFileZip);
                        // The whole file is held in memory, and base64 adds a third: every 3 bytes
                        // become 4 characters, so a 3 MB zip travels as about 4 MB of text.
                        base64_zip = Convert.ToBase64String(bytes);
                    }
                    catch (Exception ex)
                    {
                        risultato.esito = EsitoOperazioneEnum.errore;
                        risultato.descrizione = $"Errore nella conversione in base64 del file {pPercorsoENomeFileZip}, errore {ex.Message}";
                        risultato.codiceErrore = TipoErroreEnum.nonDefinito;
                        return risultato;

                    }
                }
            }

            CMessaggioUploadTemplateHtml messaggio = new CMessaggioUploadTemplateHtml()
            {
                sesso = pSesso,
                lista_id_amministratori = pListaIdAmministratori,
                base64_file_zip = base64_zip,
                elimina = pElimina
            };

            var task = LancioOperazioneAsync("UploadTemplateZip", messaggio);
            bool finito = false;
            while (!finito)
            {
                Application.DoEvents();
                if (task.IsCompleted)
                {
                    finito = true;
                    risultato = task.Result;
                    break;
                }
            }
            return risultato;
        }

    }

    /// <summary>
    /// Shape of every reply: property names must match the service's JSON keys, and a missing key
    /// leaves the integers at 0 and the strings null.
    /// </summary>
    public class CMessaggioJsonRisposta_Base
    {
        public int esito { get; set; }
        public string descrizione { get; set; }
        public string dati_json { get; set; }
        public int codice_errore { get; set; }
    }

    /// <summary>
    /// tipo_messaggio is how the service tells operations apart; each derived message sets it in
    /// its constructor.
    /// </summary>
    public class CMessaggioJSON_Base
    {
        public string tipo_messaggio { get; set; }
    }

    /// <summary>
    /// Forza l'invio dei messaggi di auguri compleanno 
    /// </summary>
    public class CMessaggioForzaInvioCompleanni : CMessaggioJSON_Base
    {
        /// <summary>
        /// The constructor fixes the operation code, so callers only fill the id list.
        /// </summary>
        public CMessaggioForzaInvioCompleanni() { this.tipo_messaggio = "forza_invio"; }
        /// <summary>
        /// Codici degli amministratori, vuoto vuol dire solo amministratori di sistema
        /// </summary>
        public List<int> listaIdAmministratori { get; set; } = new List<int>();
    }

    /// <summary>
    /// Esegue una simulazione di invio dei messaggi di auguri compleanno 
    /// </summary>
    public class CMessaggioSimulazioneInvioCompleanni : CMessaggioJSON_Base
    {
        public CMessaggioSimulazioneInvioCompleanni() { this.tipo_messaggio = "simulazione"; }

        /// <summary>
        /// Codici degli amministratori, vuoto vuol dire solo amministratori di sistema
        /// </summary>
        public List<int> listaIdAmministratori { get; set; } = new List<int>();
    }

    public class CMessaggioForzaRiletturaServizi : CMessaggioJSON_Base
    {
        public CMessaggioForzaRiletturaServizi() { this.tipo_messaggio = "simulazione"; }
    }


    public class CMessaggioPing : CMessaggioJSON_Base
    {
        /// <summary>
        /// Carries only the operation code; used to see whether the service answers.
        /// </summary>
        public CMessaggioPing() { this.tipo_messaggio = "ping"; }
    }


    public class CMessaggioGetLog : CMessaggioJSON_Base
    {
        /// <summary>
        /// Period bounds travel as strings in whatever format the caller supplies.
        /// </summary>
        public CMessaggioGetLog() { this.tipo_messaggio = "richiedi_log"; }
        public string dalla_dataora { get; set; }
        public string alla_dataora { get; set; }
        public List<int> lista_id_amministratori { get; set; }
    }

    public class CMessaggioPulisciLog : CMessaggioJSON_Base
    {
        public CMessaggioPulisciLog() { this.tipo_messaggio = "pulisci_log"; }
        public string dalla_dataora { get; set; }
        public string alla_dataora { get; set; }
    }

    public class CMessaggioSetConfigurazione : CMessaggioJSON_Base
    {
        /// <summary>
        /// Property names become JSON keys exactly as written, so these camelCase names differ in
        /// style from the snake_case ones of the other messages.
        /// </summary>
        public CMessaggioSetConfigurazione() { this.tipo_messaggio = "set_configurazione"; }

        public string nomeDbObridex { get; set; }
        public string utenteDbObridex { get; set; }
        public string passwordDbObridex { get; set; }

        public string hostDbObridex { get; set; }
        public int portaDbObridex { get; set; }

        public string nomeDbServizi { get; set; }

        public int portaWebService { get; set; }
    }
    public class CMessaggioUploadTemplateHtml : CMessaggioJSON_Base
    {
        /// <summary>
        /// base64_file_zip holds the whole zip encoded as text, and is empty when elimina is set.
        /// </summary>
        public CMessaggioUploadTemplateHtml() { this.tipo_messaggio = "upload_template"; }
        public string sesso { get; set; }
        public List<int> lista_id_amministratori { get; set; }
        public string base64_file_zip { get; set; }
        public bool elimina { get; set; }
    }

}   // NameSpace
