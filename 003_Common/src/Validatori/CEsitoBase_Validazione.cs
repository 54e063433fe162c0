/*
 * Validation result that records the checked entity and the properties it refers to.
 * ToStringNoDebug joins result, description and additional description with " - " separators.
 */
using Common.Entità;
using Common.Estensioni;
using Common.GestioneErrori;
using System.Collections.Generic;
using System.Reflection;

namespace Common.Validatori
{
    public class CEsitoBase_Validazione : CEsitoBase
    {
        public CBase Entità;
        public List<PropertyInfo> ProprietàCollegate = new List<PropertyInfo>();

        public CEsitoBase_Validazione(CBase pEntità, EsitoOperazione pRisultato = EsitoOperazione.ND, string pDescrizione = "") : base(pRisultato, pDescrizione)
        {
            this.Entità = pEntità;
        }

        public override string ToStringNoDebug
        {
            get { return Risultato.ToString().Concatena(Descrizione, " - ").Concatena(DescrizioneAggiuntiva, " - "); }
        }
    }
}
