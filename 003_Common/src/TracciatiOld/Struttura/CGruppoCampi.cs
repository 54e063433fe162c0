using Common.Entità;
using Common.Estensioni;
using Common.TracciatiOld.Campi;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

namespace Common.TracciatiOld.Struttura
{
    /// <summary>
    /// Classe che rappresenta un gruppo di campi che a livello di codice  viene trattata come raggruppamento (vedi lista di relazioni)
    /// Tipo anagrafe fornitore
    /// </summary>
    public abstract class CGruppoCampi : COggettoConCampi
    {
        public abstract int GetPosizionePrimaOccorrenza();
        public abstract int GetMassimoNumeroOccorrenze();
        public abstract bool PuòEssereImportato();
        public abstract int GetProgressivoSuccessivo(int pValoreAttuale);

        /// <summary>
        /// La posizione dell’elemento nel record complessivo 
        /// </summary>
        public int Posizione { get; set; }
        public CGruppoCampi()
        {
            Inizializza();
        }
        public CGruppoCampi(int pPosizione)
        {
            Inizializza(pPosizione);
        }

        public virtual void Inizializza(int pPosizione = 0)
        {
            Posizione = pPosizione;
        }

        private bool CampoContieneValoriSignificativi<T>(CCampo<T> pCampo)
        {
            return pCampo.IsValoreSignificativo(pCampo.ValoreTracciato);
        }

        public virtual bool ContieneValoriSignificativi()
        {

            // Only public instance properties whose type is a CCampo are inspected.
            var proprietàCampi = GetType().GetPropertiesEx(BindingFlags.Instance | BindingFlags.Public).Where(x => x.IsOfTypesTest(CEstensioniPropertyInfo.SearchScope.All, typeof(CCampo)));
            foreach (var (item, pi) in from item in proprietàCampi
                                       let dynPI = item.GetValue(this)
                                       select (item, dynPI))
            {
                // The dynamic call picks the generic T at run time from each field's actual
                // CCampo<T> type, whether T is a reference or a value type.
                if (CampoContieneValoriSignificativi((dynamic)pi))
                {
                    return true;
                }
            }
            return false;
        }

    }


}
