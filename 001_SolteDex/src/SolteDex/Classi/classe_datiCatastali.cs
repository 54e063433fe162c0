using CodicePerDLL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Windows.Forms;

namespace SolteDex.Classi
{
    //   Elenco delle classi di utilità e di dati utilizzate all'interno del gestore catasto G.E.CO.
    //   Alcune di queste classi sono presenti anche nel lato client

    /// <summary>
    /// Classe che viene inviata alla DLL per richiedere l'elenco dei dati catastali corrispondenti ai dati condominio fornitici.
    /// </summary>
    public class CDatiCatastali_Richiesta
    {
        //Id del condominio su tua gestione, utilizzato per risalire ai dati fornitici durante elaborazione
        public string id_condominio { get; set; }

        //Codice fiscale condominio
        public string cf_condominio { get; set; }

        public List<CDatiCatastaliUI_Richiesta> listaUI { get; set; } = new List<CDatiCatastaliUI_Richiesta>();

        public CDatiCatastali_Richiesta() { }

        public CDatiCatastali_Richiesta(string pIdCondominio, string pCfCondominio)
        {
            id_condominio = pIdCondominio;   //identificativo univoco del condominio secondo la logica del programmatore cliente
            cf_condominio = pCfCondominio;     //codice fiscale del condominio
        }

        public CEsitoSoggetto Validazione()
        {
            var esito = new CEsitoSoggetto();


            esito.identificativoSoggetto = "";
            esito.esito = EsitoOperazioneEnum.ok;

            // Checks run in sequence and each failure overwrites the description, so when both
            // fail only the last message (empty UI list) is reported. A null cf_condominio fails
            // validation like a wrong length.
            if ((cf_condominio ?? "").Length != 11)
            {
                esito.esito = EsitoOperazioneEnum.errore;
                esito.codiceErrore = TipoErroreEnum.DatiRichiestaNonValidi;
                esito.descrizione = $"Codice fiscale condominio fornito ('{cf_condominio}') non valido. Lunghezza non valida.";
            }


            // An empty listaUI is an error even when the tax code is valid; the request must carry
            // at least one unit to verify.
            if (listaUI.Count == 0)
            {
                esito.esito = EsitoOperazioneEnum.errore;
                esito.codiceErrore = TipoErroreEnum.DatiRichiestaNonValidi;
                esito.descrizione = $"Per questo condominio ({cf_condominio}) non sono stati forniti dati unità immmobiliari da verificare.";
            }

            return esito;
        }
    }

    /// <summary>
    /// Classe che viene valorizzata con la singola unità immobiliare appartenente al condominio e di cui eseguire la verifica.
    /// </summary>
    public class CDatiCatastaliUI_Richiesta
    {
        //Identificativo univoco del SINGOLO proprietario, non del condominio. Di uso interno.
        public string id_richiesta { get; set; }

        //CF o PartitaIva del SINGOLO proprietario
        public string cf_proprietario { get; set; }

        //Foglio
        private string _foglio;
        public string foglio
        {
            // The setter already trims and maps null to "", so Trim here only matters if the field
            // was never set; in that case _foglio is null and the getter returns "".
            get { return (this._foglio ?? "").Trim(); }
            set
            {
                this._foglio = (value ?? "").Trim();
            }
        }

        //Particella
        private string _particella;
        public string particella
        {
            get { return (_particella ?? "").Trim(); }
            set
            {
                this._particella = (value ?? "").Trim();
            }
        }

        //Subalterno
        private string _sub;
        public string sub
        {
            get { return (_sub ?? "").Trim(); }
            set
            {
                this._sub = (value ?? "").Trim();
            }
        }

        //Percentuale di Proprietà Generale dell'unità immobiliare in esame che appartiene al SINGOLO proprietario
        public decimal percentuale_proprieta { get; set; }

        //Tipo Unità Fabbricato(F) o Terreno(T)
        private string _tipoUnita;
        public string tipoUnita
        {
            get { return _tipoUnita.Trim(); }
            set
            {
                this._tipoUnita = (value ?? "").Trim();
            }
        }

        //Provincia
        private string _sigla_provincia;
        public string sigla_provincia
        {
            // Only this getter uses ?., so an unset province reads as null instead of throwing,
            // which the IsNullOrEmpty check in Validazione relies on.
            get { return _sigla_provincia?.Trim(); }
            set { _sigla_provincia = (value ?? "").Trim(); }
        }

        //Codice Catastale Comune
        private string _codice_catastale_comune;
        public string codice_catastale_comune
        {
            get { return (_codice_catastale_comune ?? "").Trim(); }
            set { _codice_catastale_comune = (value ?? "").Trim(); }
        }

        //Sezione
        private string _sezione;
        public string sezione
        {
            get { return _sezione.Trim(); }
            set { _sezione = (value ?? "").Trim(); }
        }

        public CDatiCatastaliUI_Richiesta() { }

        public CDatiCatastaliUI_Richiesta(string pIdUnita
            , string pCfProprietario
            , string pSezione
            , string pFoglio
            , string pParticella
            , string pSub
            , decimal pPercentualeProprieta
            , string pTipoProprieta
            , string pSiglaProvincia
            , string pCodiceCatastaleComune
            )
        {
            // Every text field is forced to non-null here, so objects built with this constructor
            // never hit the null-field exceptions of the getters; the parameterless one (used for
            // deserialization) gives no such guarantee.
            this.id_richiesta = (pIdUnita ?? "");
            this.cf_proprietario = (pCfProprietario ?? "");
            this.sezione = (pSezione ?? "");
            this.foglio = (pFoglio ?? "");
            this.particella = (pParticella ?? "");
            this.sub = (pSub ?? "");
            this.percentuale_proprieta = pPercentualeProprieta; 
            this.tipoUnita = (pTipoProprieta ?? "");
            this.sigla_provincia = (pSiglaProvincia ?? "");
            this.codice_catastale_comune = (pCodiceCatastaleComune ?? "");
        }

        public CEsitoSoggetto Validazione()
        {
            var esito = new CEsitoSoggetto();


            esito.identificativoSoggetto = this.id_richiesta;

            esito.esito = EsitoOperazioneEnum.ok;

            // As with the condominium check, later failures overwrite earlier ones, so descrizione
            // reports only the last rule broken; esito and codiceErrore are the same for every
            // rule.
            if (this.tipoUnita != "F" && this.tipoUnita != "T")
            {
                esito.esito = EsitoOperazioneEnum.errore;
                esito.codiceErrore = TipoErroreEnum.DatiRichiestaNonValidi;
                esito.descrizione = $"Tipo unità fornito ('{this.tipoUnita}') non valido. Valori ammessi: F=Fabbricato, T=Terreno.";
            }

            // 11 characters is a VAT number, 16 a personal tax code; content is not checked, only
            // length.
            int lunghezzaCfProprietario = (this.cf_proprietario ?? "").Length;
            if (lunghezzaCfProprietario != 11 && lunghezzaCfProprietario != 16)
            {
                esito.esito = EsitoOperazioneEnum.errore;
                esito.codiceErrore = TipoErroreEnum.DatiRichiestaNonValidi;
                esito.descrizione = $"Codice fiscale/Partita Iva proprietario fornito ('{this.cf_proprietario}') non valido. Lunghezza non valida.";
            }

            if (string.IsNullOrEmpty(this.sigla_provincia) || this.sigla_provincia.Length != 2)
            {
                esito.esito = EsitoOperazioneEnum.errore;
                esito.codiceErrore = TipoErroreEnum.DatiRichiestaNonValidi;
                esito.descrizione = $"Provincia fornita ('{this.sigla_provincia}') non valida.";
            }

            if (string.IsNullOrEmpty(this.codice_catastale_comune) || this.codice_catastale_comune.Length != 4)
            {
                esito.esito = EsitoOperazioneEnum.errore;
                esito.codiceErrore = TipoErroreEnum.DatiRichiestaNonValidi;
                esito.descrizione = $"Codice catastale comune fornito ('{this.codice_catastale_comune}') non valido.";
            }

            // All missing parts are listed together, e.g. empty foglio and sub give "Non
            // specificati: foglio,subalterno".
            if (string.IsNullOrEmpty(this.foglio) || string.IsNullOrEmpty(this.particella) || string.IsNullOrEmpty(this.sub))
            {
                var tmp = new List<string>();
                if (string.IsNullOrEmpty(this.foglio))
                {
                    tmp.Add("foglio");
                }
                if (string.IsNullOrEmpty(this.particella))
                {
                    tmp.Add("particella");
                }
                if (string.IsNullOrEmpty(this.sub))
                {
                    tmp.Add("subalterno");
                }
                string dati = "Non specificati: " + string.Join(",", tmp);

                esito.esito = EsitoOperazioneEnum.errore;
                esito.codiceErrore = TipoErroreEnum.DatiRichiestaNonValidi;
                esito.descrizione = $"Sono stati forniti dati catastali non validi ({dati})";
            }

            // Bounds are inclusive: 0 and 100 pass, 100.01 fails.
            if (this.percentuale_proprieta < 0 || this.percentuale_proprieta > 100.00m) 
            {
                esito.esito = EsitoOperazioneEnum.errore;
                esito.codiceErrore = TipoErroreEnum.DatiRichiestaNonValidi;
                esito.descrizione = $"Percentuale proprietà da verificare ('{this.percentuale_proprieta}') non valida.";
            }

            return esito;
        }
    }

    /// <summary>
    /// Classe che raccoglie le informazioni inerenti una UI in Visura o sintesi dati catastali
    /// </summary>
    public class CRigaTabellaCatasto
    {
        public string titolarita { get; set; }
        public string comune { get; set; }
        public string foglio { get; set; }
        public string particella { get; set; }
        public string sub { get; set; }
        public string indirizzo { get; set; }
        public string zona_categoria { get; set; }
        public string classe { get; set; }
        public string consistenza { get; set; }
        public string rendita { get; set; }

        /// <summary>
        /// Se il proprietario è titolare di UI, questo campo fornisce la percentuale di proprietà dell'UI.
        /// Se valorizzato se ne occuperà poi il server a valorizzarlo correttamente.
        /// </summary>
        public decimal percentuale_proprieta { get; set; }

        /// <summary>
        /// Indica che il calcolo interno alla dll non sembra avvenuto correttamente.
        /// </summary>
        public CEsitoOperazione esito_calcolo_percentuale { get; set; }

        public string codice_fiscale { get; set; }
        public string cognome { get; set; }
        public string nome { get; set; }
        public string luogo_di_nascita { get; set; }
        public string data_di_nascita { get; set; }


        /// <summary>
        /// The key joins tax code, municipality, sheet, parcel and sub with '|', e.g.
        /// "X|A123|12|34|5"; section and owner share are not part of it.
        /// </summary>
        public string GetChiave()
        {
            return this.codice_fiscale + "|" + this.comune + "|" + this.foglio + "|" + this.particella + "|" + this.sub;
        }

        /// <summary>
        /// Variazione 01/07/2025 - per le visure che vengono chieste con sezione, inseriamo nel risultati il formato
        /// Sezione/Foglio
        /// </summary>
        /// <param name="uiItem"></param>
        /// <returns></returns>
        public bool VerificaFoglio(CDatiCatastaliUI_Richiesta uiItem)
        {
            // An exact sheet match wins first; the section form is tried only when it differs.
            if (this.foglio == uiItem.foglio)
            {
                return true;
            }
            var tmp = ValoreConfrontoFoglioConSezione(uiItem);
            if (tmp != null && this.foglio == tmp)
            {
                return true;
            }
            return false;

        }

        public string ValoreConfrontoFoglioConSezione(CDatiCatastaliUI_Richiesta uiItem)
        {
            // The combined form is built only when the result sheet itself contains '/' and the
            // request has a section, e.g. section "B" and sheet "12" give "B/12". Otherwise null,
            // which VerificaFoglio treats as no match.
            if (this.foglio.Contains("/") && !string.IsNullOrEmpty(uiItem.sezione))
            {
                return $"{uiItem.sezione}/{uiItem.foglio}";
            }
            return null;
        }


    }

    /// <summary>
    /// Classe che raccoglie i principali dovessimo volere un sottoinsieme dei campi di una CRigaTabellaCatasto
    /// </summary>
    public class CDatiAnagrafici
    {
        public string codice_fiscale { get; set; }
        public string cognome { get; set; }
        public string nome { get; set; }
        public string luogo_di_nascita { get; set; }
        public string data_di_nascita { get; set; }
    }
}
