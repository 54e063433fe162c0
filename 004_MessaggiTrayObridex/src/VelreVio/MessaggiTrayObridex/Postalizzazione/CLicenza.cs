

/*
 * Holds the credentials and settings sent with each postal request. The three constructor
 * arguments fill Utente, Password and SessionData, while AmbienteTest, TipoPostalizzatore,
 * PrefissoXml, NomeApplicativo and ApiKey are set afterwards through their properties.
 */
namespace VelreVio.MessaggiTrayObridex.Postalizzazione
{
    public class CLicenza
    {
        public string Utente { get; set; }
        public string Password { get; set; }

        public string SessionData { get; set; }
        /// <summary>
        /// AmbienteTest is a bool with no initializer, so it is false unless set.
        /// </summary>
        public bool AmbienteTest { get; set; }
        public eTipoPostalizzatore TipoPostalizzatore { get; set; }
        public CLicenza(string pUserName, string pPassword, string pSessionData)
        {
            Utente = pUserName;
            Password = pPassword;
            SessionData = pSessionData;
        }


        public string PrefissoXml {get;set;}
        public string NomeApplicativo { get; set; }
        public string ApiKey {  get; set; }
    }
}
