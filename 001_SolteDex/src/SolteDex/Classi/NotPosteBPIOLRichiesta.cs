/*
 * Models a request and its response as trees. Each condominium node, identified by CodiceAzienda,
 * owns a list of bank account entries, and each entry added through the node's Aggiungi methods
 * gets a back-reference to that node via SetPadre. Request accounts carry a date range, and the
 * 896 variant also a date-type choice; response accounts carry an output file and their own
 * outcome. Request nodes and accounts each have a Validazione that adds every failed check as a
 * sub-outcome of an initially ok result.
 */
using System;
using System.Collections.Generic;
using static SolteDex.Classi.CUtility;

namespace SolteDex.Classi
{    
    public abstract class CBPIOLBaseCondominio
    {
        public string CodiceAzienda { get; set; }
        public string CodiceFiscale { get; set; }
        public string Descrizione { get; set; }
        /// <summary>
        /// Used in validation messages: code A1, fiscal code X and description Test give Codice:A1
        /// CF:X 'Test'.
        /// </summary>
        public override string ToString()
        {
            return "Codice:" + CodiceAzienda + " CF:" + this.CodiceFiscale + " '" + this.Descrizione + "'";
        }
        protected CBPIOLBaseCondominio() { 
        }
    }
    public abstract class CBPIOLBaseContoCorrente
    {
        public string Iban { get; set; }
        public PosteBPIOLTipoDocumento TipoFile { get; set; }
        public string FileOutput { get; set; }
        /// <summary>
        /// Set only through SetPadre, so it stays null for an account not created through a
        /// condominium's Aggiungi method.
        /// </summary>
        private CBPIOLBaseCondominio _padre;
        public void SetPadre(CBPIOLBaseCondominio pPadre)
        {
            _padre = pPadre;
        }
        public CBPIOLBaseCondominio GetCondominio()
        {
            return _padre;
        }
        protected CBPIOLBaseContoCorrente() { 
        }
    }
    public class CBPIOLRichiestaCondominio : CBPIOLBaseCondominio
    {
        /// <summary>
        /// Builds the 896 variant, stores it in the same list as plain request accounts, and
        /// returns this node so calls can be chained.
        /// </summary>
        public CBPIOLRichiestaCondominio AggiungiContoCorrente896(string iban, PosteBPIOLTipoDocumento tipoFile,
            DateTime dallaData, DateTime allaData, string fileOutput, EnumTipoDataEstrazioneListaMovimenti tipoData = EnumTipoDataEstrazioneListaMovimenti.Data_accredito)
        {
            CBPIOLRichiestaContoCorrente nuovoCC = new CBPIOLRichiestaContoCorrente896()
            {
                Iban = iban,
                TipoFile = tipoFile,
                DallaData = dallaData,
                AllaData = allaData,
                FileOutput = fileOutput,
                TipoData = tipoData
            };
            nuovoCC.SetPadre(this);
            ContiCorrenti.Add(nuovoCC);
            return this;
        }
        /// <summary>
        /// No check for repeated IBANs is made, so repeated calls add repeated entries.
        /// </summary>
        public CBPIOLRichiestaCondominio AggiungiContoCorrente(string iban, PosteBPIOLTipoDocumento tipoFile,
            DateTime dallaData, DateTime allaData, string fileOutput)
        {
            CBPIOLRichiestaContoCorrente nuovoCC = new CBPIOLRichiestaContoCorrente()
            {
                Iban = iban,
                TipoFile = tipoFile,
                DallaData = dallaData,
                AllaData = allaData,
                FileOutput = fileOutput
            };
            nuovoCC.SetPadre(this);
            ContiCorrenti.Add(nuovoCC);
            return this;
        }
        /// <summary>
        /// The two checks are independent, so a node with no code and no accounts gets two error
        /// sub-outcomes, with identificativo holding the code. Account fields are checked only by
        /// each account's own Validazione.
        /// </summary>
        public CEsitoOperazione Validazione()
        {
            CEsitoOperazione res = new CEsitoOperazione(EsitoOperazioneEnum.ok, "Validazione condominio");
            res.identificativo = CodiceAzienda;
            if (string.IsNullOrEmpty(this.CodiceAzienda))
            {
                res.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, $"Per il condominio {this} non è stata specificato il codice azienda"), true);
            }
            if (this.ContiCorrenti == null || this.ContiCorrenti.Count == 0)
            {
                res.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, $"Per il condominio {this} non sono stati specificati i conti correnti"), true);
            }
            return res;
        }
        public List<CBPIOLRichiestaContoCorrente> ContiCorrenti { get; set; } = new List<CBPIOLRichiestaContoCorrente>();
        public CBPIOLRichiestaCondominio() { 
        }
    }

    public class CBPIOLRispostaCondominio : CBPIOLBaseCondominio
    {
        /// <summary>
        /// Unlike the request side, this returns nothing and takes an outcome for the account
        /// instead of a date range.
        /// </summary>
        public void AggiungiContoCorrente(string iban, PosteBPIOLTipoDocumento tipoFile, string fileOutput, CEsitoOperazione pEsito)
        {
            CBPIOLRispostaContoCorrente nuovoCC = new CBPIOLRispostaContoCorrente()
            {
                Iban = iban,
                TipoFile = tipoFile,
                FileOutput = fileOutput,
                Esito = pEsito
            };
            nuovoCC.SetPadre(this);
            ContiCorrenti.Add(nuovoCC);
        }
        public List<CBPIOLRispostaContoCorrente> ContiCorrenti { get; set; } = new List<CBPIOLRispostaContoCorrente>();
        public CBPIOLRispostaCondominio() { 
        }
    }
    public class CBPIOLRichiestaContoCorrente : CBPIOLBaseContoCorrente
    {
        public DateTime DallaData { get; set; }
        public DateTime AllaData { get; set; }
        /// <summary>
        /// Checks for an IBAN, a file type other than nessuno, and an output path; each missing
        /// item adds its own error sub-outcome.
        /// </summary>
        public CEsitoOperazione Validazione()
        {
            CEsitoOperazione res = new CEsitoOperazione(EsitoOperazioneEnum.ok, "Validazione Conto Corrente");
            if (string.IsNullOrEmpty(this.Iban))
            {
                res.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, $"Non è stato specificato l'IBAN del conto corrente"), true);
            }
            if (this.TipoFile == PosteBPIOLTipoDocumento.nessuno)
            {
                res.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, $"Non è stato specificato il tipo di file"), true);
            }
            if (string.IsNullOrEmpty(this.FileOutput))
            {
                res.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, $"Non è stato specificato il percorso del file di output"), true);
            }
            return res;
        }
        public override string ToString()
        {
            // Dates print as two-digit day, two-digit month and four-digit year separated by
            // slashes.
            return $"Iban: {Iban} TipoFile: {TipoFile} " + $"Dalla data: {DallaData.ToString("dd/MM/yyyy")} " + $"Alla data: {AllaData.ToString("dd/MM/yyyy")}";
        }
    }
    public class CBPIOLRichiestaContoCorrente896 : CBPIOLRichiestaContoCorrente
    {
        /// <summary>
        /// Matches the default of AggiungiContoCorrente896's parameter, so both creation routes
        /// start from Data_accredito.
        /// </summary>
        public EnumTipoDataEstrazioneListaMovimenti TipoData { get; set; } = EnumTipoDataEstrazioneListaMovimenti.Data_accredito;

        public CBPIOLRichiestaContoCorrente896() { 
        }
    }

        public class CBPIOLRispostaContoCorrente : CBPIOLBaseContoCorrente
    {
        public string NomeFile { get; set; } = "";
        /// <summary>
        /// Starts as an ok outcome with an empty description until AggiungiContoCorrente or a
        /// caller replaces it.
        /// </summary>
        public CEsitoOperazione Esito { get; set; } = new CEsitoOperazione(EsitoOperazioneEnum.ok, "");
        public CBPIOLRispostaContoCorrente() { 
        }
    }
}
