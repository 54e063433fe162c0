/*
 * Validator that ties a validation function to a list of reflected properties of the entity, so
 * that each result names the properties it concerns. A run delegates to CBase_Validatore, wraps
 * its outcome in a CEsitoBase_Validazione and copies the properties into it. IsValido adds two
 * rules to the base check: the list must be non-empty and must hold no null. ToString and
 * SuggerisciNome append property names to the base text.
 */
using Common.Entità;
using Common.Estensioni;
using Common.GestioneErrori;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;

namespace Common.Validatori
{
    // Questo genere di validiamo richiede in input le proprietà associate dell'entità che poi vengono verificate

    public class CBase_Validatore_Proprietà : CBase_Validatore
    {
        /// <summary>
        /// Hides the base member but reads and writes the same base storage, so both views share
        /// one list.
        /// </summary>
        public new List<PropertyInfo> ProprietàAssociate { get { return base.ProprietàAssociate; } set { base.ProprietàAssociate = value; } }

        public CBase_Validatore_Proprietà() { }
        public CBase_Validatore_Proprietà(CBaseConCampi pEntità, List<PropertyInfo> pProprietàAssociate) : base(pEntità)
        {
            // Appends to the base list rather than replacing it; a null argument makes
            // List.AddRange throw.
            this.ProprietàAssociate.AddRange(pProprietàAssociate);            
        }

        public override string ToString()
        {
            string Output = base.ToString();

            // The check is a case-insensitive substring test. For example, base text "Importo
            // obbligatorio" with properties Importo and Data becomes "Importo obbligatorio -
            // Data".
            foreach(var x in ProprietàAssociate)
            {
                // Evito che il nome della proprietà associata venga ripetuto 2 volte
                if(Output.Contains(x.Name, StringComparison.OrdinalIgnoreCase) == false)
                {
                    Output += " - " + x.Name;
                }
            }

            return Output;
        }

        public override CEsitoBase_Validazione EseguiFunzioneValidazione(CBase pEntità, CBase_FunzioneValidatore pFunzione, COpzioniValidazioneBase pOpzioni, List<CBase>? pEntitàDaIgnorare = null)
        {
            CEsitoBase_Validazione Output = new CEsitoBase_Validazione(pEntità, EsitoOperazione.OK);
            // The base outcome is merged into a typed result, so callers also get Entità and
            // ProprietàCollegate.
            CEsitoBase pEsitoOperazione = base.EseguiFunzioneValidazione(pEntità, pFunzione, pOpzioni, pEntitàDaIgnorare);
            Output.AggiungiEsito(pEsitoOperazione);            

            // Copia le proprietà associate nell'esito
            Output.ProprietàCollegate.AddRange(this.ProprietàAssociate);

            return Output;
        }

        public override bool IsValido()
        {            
            if (base.IsValido() == false)
                return false;

            // An empty list or a null entry makes the validator invalid, and StopIfDebugging is
            // called before returning false.
            if(this.ProprietàAssociate.Any() == false)
            {
                Istanza.Globale.App.StopIfDebugging();
                return false;
            }
                 
            if(this.ProprietàAssociate.Where(x => x == null).Any())
            {
                Istanza.Globale.App.StopIfDebugging();
                return false;
            }

            return true;            
        }

        public override string SuggerisciNome(Type pEntitàType)
        {
            string Output = base.SuggerisciNome(pEntitàType);

            // A name is appended with " - " only when exactly one property is associated; with
            // several, the base name is kept.
            if (this.ProprietàAssociate.Count == 1)
                Output = Output.Concatena(this.ProprietàAssociate[0].Name, " - ");

            return Output;
        }
    }
}
