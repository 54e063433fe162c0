/*
 * Drives an embedded browser through the Agenzia delle Entrate web portal to read the subjects
 * listed for the logged-in user. VerificaIncarichi stores credentials and settings through the
 * base class, checks authorization, runs Validazione, then hands Navigazione to the base class's
 * cancellable runner. Navigazione logs in through a CGestoreLogin sharing the same browser host,
 * moves to the change-of-user page and calls EstrazioneElencoCondomini, which fills listaCondomini
 * from the #utenza list. Outcomes live in the shared esitoOperazione field, which the methods
 * update and return rather than throwing.
 */
using CodicePerDLL;
using SolteDex.Classi.Dati;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using static SolteDex.Classi.CUtility;

namespace SolteDex.Classi
{
    public class CGestoreVerificaIncarichi : CGestoreBase
    {
        private class CParametriLancio
        {
            public List<CRichiestaAttivazioneCondominio> listaSoggettiFiscali { get; set; }
        }
        private CParametriLancio _parametriLancio { get; set; }
        private CGestoreLogin _gestoreLogin { get; set; }
        /// <summary>
        /// The login helper uses the same browser host, so login and navigation act on one browser.
        /// </summary>
        public CGestoreVerificaIncarichi(CodicePerDLL.IBrowserHost pBrowserHost) : base(pBrowserHost)
        {
            _gestoreLogin = new CGestoreLogin(pBrowserHost);
        }
        /// <summary>
        /// Returns early with the authorization or validation outcome when either fails. Otherwise
        /// it returns the outcome of the cancellable Navigazione run, and any exception becomes an
        /// error outcome.
        /// </summary>
        public async Task<CEsitoOperazione> VerificaIncarichi(
            string pUserName,
            string pPassword,
            string pCodPin,
            CancellationToken pCancellationToken,
            string pUtenteLicenza,
            string pPasswordLicenza,
            bool pAttivaGestioneLicenze,
            bool pMostraBrowser = false,
            IProgress<CProgressoElaborazione> pProgress = null,
            List<CRichiestaAttivazioneCondominio> pListaSoggettiFiscali = null)
        {
            try
            {
                if (pMostraBrowser)
                {
                    browserHost.MostraFinestraBrowser(false, false);
                }
                InizializzaDatiGenerali(pUtenteLicenza, pPasswordLicenza, pAttivaGestioneLicenze, pMostraBrowser, pCancellationToken, pProgress);
                InizializzaDatiLogin(pUserName, pPassword, pCodPin, "");
                _parametriLancio = new CParametriLancio()
                {
                    listaSoggettiFiscali = pListaSoggettiFiscali
                };
                CEsitoOperazione esitoAutorizzazione = browserHost.GestoreBrowser.Autorizzazione();
                if (esitoAutorizzazione.esito != EsitoOperazioneEnum.ok)
                {
                    return esitoAutorizzazione;
                }
                // The outcome is reset to ok before work starts, so later steps only need to
                // record failures.
                this.esitoOperazione.esito = EsitoOperazioneEnum.ok;
                this.browserHost.GestoreBrowser.InizioLavoro();
                // Runs after the login data are stored, because it may replace empty credentials
                // with defaults.
                CEsitoOperazione esitoValidazione = Validazione();
                if (esitoValidazione.esito != EsitoOperazioneEnum.ok)
                {
                    return AssegnaEsitoErrore(TipoErroreEnum.erroreparametriLogin, $"Errore nei parametri di lancio {esitoValidazione}",
                        "");
                }
                //Lancio operazione completa.
                this.esitoOperazione = await StartOperazioneAnnullabile(Navigazione);
            }
            catch (Exception ex)
            {
                return AssegnaEsitoDaEccezione(ex, "CGestoreFatture - VerificaIncarichi ");
            }
            return this.esitoOperazione;
        }
        /// <summary>
        /// Starts from the base result. When SPID is not used, no user name, password or PIN was
        /// given, and CAF use is allowed, the login data are filled from Base64-decoded defaults. A
        /// user name is then required.
        /// </summary>
        protected override CEsitoOperazione Validazione()
        {
            CEsitoOperazione res = base.Validazione();
            if (!this.browserHost.GestoreBrowser.AutenticazioneConSPID &&
                string.IsNullOrEmpty(this.loginData.UserName) && string.IsNullOrEmpty(this.loginData.Password) &&
                string.IsNullOrEmpty(this.loginData.CodicePin) && this.browserHost.GestoreBrowser.AbilitatoUsoCaf()
                )
            {
                // The comparison uses the user name as supplied, because the next line has not yet
                // overwritten it.
                this.browserHost.GestoreBrowser.GestioneCafInterno = this.loginData.UserName != CUtility.Base64Decode(CDefaultUserData.UserName);
                this.loginData.UserName = CUtility.Base64Decode(CDefaultUserData.UserName);
                this.loginData.Password = CUtility.Base64Decode(CDefaultUserData.Password);
                this.loginData.CodicePin = CUtility.Base64Decode(CDefaultUserData.CodPin);
                this.loginData.CodiceSegreto = CUtility.Base64Decode(CDefaultUserData.COD_SEG);
            }
            if (string.IsNullOrEmpty(this.loginData.UserName))
            {
                return res.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito,
                    "Non fornito parametro in ingresso 'Nome Utente'", "");
            }
            return res;
        }
        public List<string> listaCondomini { get; set; } = new List<string>();
        /// <summary>
        /// Always returns true; the real result is in esitoOperazione and listaCondomini.
        /// </summary>
        private async Task<bool> EstrazioneElencoCondomini()
        {
            // A missing 'Incaricato' label means no linked subjects. This is recorded as ok with
            // type nonEsistonoIncaricati, not as an error, and is still reported through
            // SegnalaAnomalia.
            if (!await this.browserHost.GestoreBrowser.WaitForVisibilityText("label", "textContent", "Incaricato", 10))
            {
                esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.ok, TipoErroreEnum.nonEsistonoIncaricati, "Non esistono soggetti fiscali associati alle credenziali dell'utente. Verificare di aver associato uno o più soggetti fiscali.", "");
                Logga("Non trovato 'Incaricato' in form scelta utenza.", LogGravitaEnum.dettagliato);
                SegnalaAnomalia(esitoOperazione.descrizione);
                return true;
            }
            if (!await this.browserHost.GestoreBrowser.WaitForVisibility("#utenza", 30))
            {
                esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile leggere l'elenco dei condomini amministrati (id: #utenza)", "");
                SegnalaAnomalia(esitoOperazione.descrizione);
                return true;
            }
            // The script skips the first option and collects the texts of the rest; its last
            // expression, condomini, is the script's result.
            string javaScriptRestituzioneElencoCondomini =
                "var comboOptions = document.querySelectorAll('#utenza')[0].options;        " + Environment.NewLine +
                "var condomini = [];                                                        " + Environment.NewLine +
                "for ( var i = 0; i < comboOptions.length; i++ ) {                          " + Environment.NewLine +
                "   if (i == 0) { continue; }                                               " + Environment.NewLine +
                "   condomini.push(comboOptions[i].text);                                   " + Environment.NewLine +
                "};                                                                         " + Environment.NewLine +
                "condomini;                                                                 " + Environment.NewLine;
            // ExecuteScriptAsync returns the result as JSON, for example ["12345678901","ABC"] for
            // two options after the first.
            string elencoCondomini = await this.browserHost.GestoreBrowser.
                getBrowser().ExecuteScriptAsync(javaScriptRestituzioneElencoCondomini);
            listaCondomini =
                JsonSerializer.Deserialize<List<string>>(elencoCondomini);
            // A JSON null result deserializes to null and is recorded as an error.
            if (listaCondomini == null)
            {
                esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE, "Impossibile leggere l'elenco dei condomini amministrati", "");
                SegnalaAnomalia(esitoOperazione.descrizione);
                return true;
            }
            // Keeps only texts exactly 11 characters long; with the example above, only
            // "12345678901" remains.
            listaCondomini.RemoveAll(x => x.Length != 11);
            return true;
        }
        /// <summary>
        /// Each failure records an error in esitoOperazione and returns it. OnLavoroCompletato is
        /// called only once the extraction step has run.
        /// </summary>
        private async Task<CEsitoOperazione> Navigazione()
        {
            Logga("inizio NavigazioneFatture", LogGravitaEnum.dettagliato);
            await InizializzaWebBrowser("https://portale.agenziaentrate.gov.it/PortaleWeb/home");
            // A failed login is copied into esitoOperazione as a login-parameter error carrying
            // the login's description.
            CEsitoOperazione esitoLogin = await this._gestoreLogin.EseguiLoginSeNecessario(this.loginData, true);
            if (esitoLogin.esito != EsitoOperazioneEnum.ok)
            {
                esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreparametriLogin, esitoLogin.descrizione, "");
                SegnalaAnomalia($"{esitoOperazione.descrizione}");
                return esitoOperazione;
            }
            // After navigating, both the login helper's page-load check and the heading text must
            // confirm the change-of-user page.
            await this.browserHost.GestoreBrowser.NavigaEAttendiPagina("https://portale.agenziaentrate.gov.it/PortaleWeb/cambiautenza", 30);
            await this._gestoreLogin.VerificaSePaginaCaricata(30);
            if (!await browserHost.GestoreBrowser.WaitForVisibilityText("h1", "textContent", "Cambia utenza di lavoro", 30))
            {
                esitoOperazione.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.erroreNavigazioneSitoAdE,
                    "Impossibile raggiungere la pagina di Cambio Utenza", "");
                SegnalaAnomalia(esitoOperazione.descrizione);
                return esitoOperazione;
            }
            await EstrazioneElencoCondomini();
            //Conclusione
            browserHost.GestoreBrowser.OnLavoroCompletato(null);
            return esitoOperazione;
        }
    }
}
