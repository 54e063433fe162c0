/*
 * Answers RichiestaGetCondomini with a list of condominium records. Each record nests an address
 * object and an info object, and both are created with the record so neither starts null.
 */
using System;
using System.Collections.Generic;

namespace MessaggiTrayObridex
{
    public class CMessaggioRispostaGetCondomini : CMessaggioNamedPipesBase
    {
        public CMessaggioRispostaGetCondomini()
        {
            Action = TipoMessaggioEnum.RispostaGetCondomini;
        }

        public List<CCondominioMsg> condomini { get; set; } = new List<CCondominioMsg>();
        
    }

    public class CCondominioMsg
    {
        public string condominio_id { get; set; }
        public string codice_fiscale { get; set; }
        public string nome_condominio { get; set; }
        /// <summary>
        /// The flags start active, not archived and modifiable, so a record built without setting
        /// them reports that state.
        /// </summary>
        public bool attivo { get; set; } = true;
        public bool archiviato { get; set; } = false;
        public bool modificabile { get; set; } = true;

        /// <summary>
        /// Created empty with each record, so callers can set address fields directly without a
        /// null check.
        /// </summary>
        public CCondominioIndirizzo indirizzo { get; set; } = new CCondominioIndirizzo();

        public CCondominioInfo info { get; set; } = new CCondominioInfo();
    }

    public class CCondominioIndirizzo
    {
        public string presso { get; set; }
        public string cap { get; set; }
        public string via { get; set; }
        public string civico { get; set; }
        public string comune { get; set; }
        public string codice_catastale_comune { get; set; }
        public string nazione { get; set; }

        /// <summary>
        /// Every address field is a string, including lat and lng, so coordinates travel as text.
        /// </summary>
        public string localita{get;set;}
		public string provincia { get; set; }
        public string lat { get; set; }
        public string lng { get; set; }

    }

    public class CCondominioInfo
    {
        public string Iban { get; set; }
        public string tipo { get; set; }

        /// <summary>
        /// Has no initializer, so it stays null unless filled, and its items are untyped objects.
        /// </summary>
        public List<object> Edifici { get; set; }

        public string RappresentanteFiscale { get; set; }
    }

}
