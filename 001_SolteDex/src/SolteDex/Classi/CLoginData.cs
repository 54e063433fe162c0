/*
 * Holds login credentials plus two fiscal codes. Every setter trims surrounding whitespace, and
 * every backing field starts as an empty string.
 */
using System;

namespace SolteDex.Classi
{
    public class CLoginData
    {
        /// <summary>
        /// All values pass through the trimming setters, so a null argument makes the constructor
        /// throw.
        /// </summary>
        public CLoginData(string pUser, string pPassword, string pPin, string pCodiceSegreto)
        {
            this.UserName = pUser;
            this.Password = pPassword;
            this.CodicePin = pPin;
            this.CodiceSegreto = pCodiceSegreto;
        }
        /// <summary>
        /// Stores PIN and secret code as empty strings.
        /// </summary>
        public CLoginData(string pUser, string pPassword)
        {
            this.UserName = pUser;
            this.Password = pPassword;
            this.CodicePin = string.Empty;
            this.CodiceSegreto = string.Empty;
        }
            
        
        private string _userName = "";
        public string UserName
        {
            get
            {
                return this._userName;
            }
            set
            {
                // Precondition shared by every setter: the value must not be null, because Trim is
                // called on it and null throws NullReferenceException. For example, ' user ' is
                // stored as 'user'.
                this._userName = value.Trim();
            }
        }
        private string _password = "";
        public string Password
        {
            get
            {
                return this._password;
            }
            set
            {
                this._password = value.Trim();
            }
        }
        private string _codPin = "";
        public string CodicePin
        {
            get
            {
                return this._codPin;
            }
            set
            {
                this._codPin = value.Trim();
            }
        }
        private string _codSeg = "";
        public string CodiceSegreto
        {
            get
            {
                return this._codSeg;
            }
            set
            {
                this._codSeg = value.Trim();
            }
        }
        /// <summary>
        /// Indica il codice fiscale.
        /// </summary>
        private string _codiceFiscale = "";
        /// <summary>
        /// Neither constructor sets CodiceFiscale or CodiceFiscaleCondominio, so both read as empty
        /// until assigned.
        /// </summary>
        public string CodiceFiscale
        {
            get
            {
                return this._codiceFiscale;
            }
            set
            {
                this._codiceFiscale = value.Trim();
            }
        }
        private string _cfCondominio = "";
        public string CodiceFiscaleCondominio
        {
            get
            {
                return this._cfCondominio;
            }
            set
            {
                this._cfCondominio = value.Trim();
            }
        }
    }
}
