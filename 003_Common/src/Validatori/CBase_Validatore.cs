using Common.Entità;
using Common.Utility;
using System.Data;
using System.Reflection;

namespace Common.Validatori
{
    public class CBase_Validatore
    {
        /// <summary>
        /// Returns null, not an empty sequence, when no properties are associated.
        /// </summary>
        public IEnumerable<string>? GetNomiProprietàAssociate()
        {
            if (ProprietàAssociate == null || !ProprietàAssociate.Any())
            {
                return null;
            }
            else
            {
                return ProprietàAssociate.Select(x => x.Name);
            }
        }
        /// <summary>
        /// Di solito i validatori si eseguono sia in fase di salvataggio che in fase di modifica della proprietà può esserci il caso
        /// che un validatore non debba essere eseguito in fase di modifica
        /// </summary>
        public bool UsaSoloNelMomentoSpecifico { get; set; }
        public string Nome { get; set; } = "";
        public List<PropertyInfo> ProprietàAssociate = new List<PropertyInfo>();
        /// <summary>
        /// Funzioni associate alla validazione.
        /// 
        /// Queste funzioni ricevono l'entità da validare con le opzioni di validazione
        /// e rendono l'esito della validazione.
        /// </summary>
        public List<CBase_FunzioneValidatore> FunzioniValidazioni = new List<CBase_FunzioneValidatore>();
        /// <summary>
        /// definisce quando deve esser esegúita la funzione validatore.
        /// Si massimizza l'esecuzione quando il MomentoDiValidazione del validatore è minore di quello della richiesta.
        /// Si esegue il validatore in esclusiva quando il momento di validazione del validatore corrisponde a quella della validazione
        /// </summary>
        public MomentoDiValidazione MomentoDiValidazione = MomentoDiValidazione.Salvataggio;

        public CBase_Validatore()
        {
            // serve per poter mettere le proprietà
        }
        public CBase_Validatore(CBaseConCampi pEntità)
        {
        }
        /// <summary>
        /// Esegue la funzione di validazione passandole l'entità corrente sulla quale effettuare la validazione
        /// </summary>
        /// <param name="pEntità"></param>
        /// <param name="pFunzione"></param>
        /// <returns></returns>
        public virtual CEsitoBase EseguiFunzioneValidazione(CBase pEntità, CBase_FunzioneValidatore pFunzione, 
            COpzioniValidazioneBase pOpzioni, List<CBase>? pEntitàDaIgnorare = null)
        {
            // The entity is passed both as the subject and as the third argument of the function.
            CEsitoBase res = pFunzione.Invoke(pEntità, pOpzioni, pEntità, pEntitàDaIgnorare);

            return res;
        }

        public override string ToString()
        {
            string _strRes = Nome;

            foreach (var _funzione in FunzioniValidazioni)
            {
                // A function name is appended only when Nome does not already contain it, compared
                // case-insensitively, so default names are not repeated.
                if (_strRes.Contains(_funzione.Method.Name, StringComparison.OrdinalIgnoreCase))
                {
                }
                else
                {
                    _strRes += " - " + _funzione.Method.Name;
                }
            }

            return _strRes;
        }

        public virtual bool IsValido()
        {
            // A null entry in FunzioniValidazioni makes the validator invalid and halts an
            // attached debugger.
            if (FunzioniValidazioni.Where(x => x == null).Any())
            {
                Common.Istanza.Globale.App.StopIfDebugging();
                return false;
            }
            return true;
        }

        public virtual string SuggerisciNome(Type pEntitàType)
        {
            string _strRes = "";

            if (FunzioniValidazioni.Count == 1)
            {
                // With exactly one function, its method name is used; otherwise the name shows the
                // function count, for example "Validatore (3 funzioni)".
                _strRes = FunzioniValidazioni.First()?.Method.Name;
            }
            else
            {
                _strRes = "Validatore (" + FunzioniValidazioni.Count.ToString() + " funzioni)";
            }

            _strRes = pEntitàType.Name + " - " + _strRes + " (" + this.MomentoDiValidazione.ToString() + ")";

            return _strRes;
        }
    }
}
