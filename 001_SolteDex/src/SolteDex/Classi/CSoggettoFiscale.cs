using System;

namespace SolteDex.Classi
{
    /// <summary>
    /// Un soggetto fiscale (condominio o società) su cui operare nel cassetto fiscale
    /// </summary>
    public class CSoggettoFiscale
    {
        public int Id { get; set; }
        public bool abilitato { get; set; }
        public bool attivo { get; set; }
        public bool aggiunto { get; set; }
        public bool nuovo_soggetto { get; set; }
        public string cf_piva { get; set; } = "";
        public string nome { get; set; } = "";
        public string indirizzo { get; set; } = "";
        public string civico { get; set; } = "";
        public string cap { get; set; } = "";
        public string comune { get; set; } = "";
        public string provincia { get; set; } = "";
        public string codice_catastale_comune { get; set; } = "";
        public string tipo { get; set; } = "";
        public string tipoCondominio { get; set; } = "";
        public string iban { get; set; } = "";
        public DateTime dataora_ultima_modifica { get; set; }
        public AccediCome_Enum accedi_comeEnum { get; set; } = AccediCome_Enum.MeStesso;

        /// <summary>
        /// La modalità di accesso come testo, per i messaggi
        /// </summary>
        public string accedi_come { get { return accedi_comeEnum.ToString(); } }

        public CSoggettoFiscale()
        {
        }

        public CSoggettoFiscale(string pCfPiva, string pNome)
        {
            cf_piva = pCfPiva;
            nome = pNome;
        }

        /// <summary>
        /// Il codice con cui cercare il soggetto: la partita iva per una società, il codice fiscale per
        /// un condominio; entrambi stanno in cf_piva.
        /// </summary>
        public string getPivaCFInBaseATipo()
        {
            return cf_piva;
        }

        public override string ToString()
        {
            if (string.IsNullOrEmpty(nome))
            {
                return cf_piva;
            }
            return cf_piva + " " + nome;
        }
    }
}
