/*
 * Holds one client registry record as returned in the client responses. Every string starts empty
 * rather than null.
 */
namespace MessaggiTrayObridex
{
    public class CResGetAnaCliCaronte
    {

        public string ragione_sociale { get; set; }="";
        public string iva { get; set; }="";
        public string cf { get; set; }="";
        public string email { get; set; }="";
        public string pec { get; set; }="";
        public string sdi { get; set; }="";
        public string indirizzo { get; set; }="";
        public string civico { get; set; }="";
        public string cap { get; set; }="";
        public string comune { get; set; }="";
        public string provincia { get; set; }="";
        public string telefono { get; set; }="";
        public string cellulare { get; set; }="";
        /// <summary>
        /// Numeric and flag defaults are demo 0, attivo true and reseller_id 0.
        /// </summary>
        public int demo { get; set; } = 0;
        public string profilo { get; set; }="";
        /// <summary>
        /// Kept as a string, not a DateTime, so no date parsing takes place when the record is
        /// filled.
        /// </summary>
        public string data_inserimento { get; set; }="";
        public string codice_licenza { get; set; }="";
        public string password_licenza { get; set; }="";
        public string id { get; set; } = "";
        public bool attivo { get; set; } = true;
        public int reseller_id { get; set; } = 0;
    }
}
