/*
 * Holds a saved user profile as plain settable properties: login credentials with PIN and secret
 * code, an SPID flag, licence code and password, and the administrator's tax code, company name,
 * address, contacts and comune details.
 */
namespace SolteDex.Classi
{
    /// <summary>
    /// Profilo salvato dell'utente: credenziali, licenza e dati dell'amministratore
    /// </summary>
    public class CConfigurazioneProfilo
    {
        /// <summary>
        /// Every string starts as "" rather than null, so a new profile that was never loaded still
        /// gives empty text; usa_SPID starts false.
        /// </summary>
        public string utente { get; set; } = "";
        public string password { get; set; } = "";
        public string pin { get; set; } = "";
        public string codiceSegreto { get; set; } = "";
        public bool usa_SPID { get; set; }
        public string codice_licenza { get; set; } = "";
        public string password_licenza { get; set; } = "";
        public string cf_piva_amm { get; set; } = "";
        public string ragsoc_amm { get; set; } = "";
        public string presso_amm { get; set; } = "";
        public string indirizzo_amm { get; set; } = "";
        public string civico_amm { get; set; } = "";
        public string cap_amm { get; set; } = "";
        /// <summary>
        /// The comune is kept both as ISTAT code and as name; the class does not check that the two
        /// agree.
        /// </summary>
        public string codice_istat_comune_amm { get; set; } = "";
        public string comune_amm { get; set; } = "";
        public string localita_amm { get; set; } = "";
        public string provincia_amm { get; set; } = "";
        public string email_amm { get; set; } = "";
        public string telefono_amm { get; set; } = "";
    }
}
