/*
 * Holds the per-condominium results of a response in a public list. AggiungiCondominio adds or
 * updates an entry by CodiceAzienda, and GetCondominio looks one up by the same code.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolteDex.Classi
{
    public class CBPIOLRisposta
    {
        public List<CBPIOLRispostaCondominio> Condomini;
        /// <summary>
        /// Returns the first entry whose code matches, or null when none does.
        /// </summary>
        internal CBPIOLRispostaCondominio GetCondominio(string pCodiceAzienda)
        {
            return Condomini.FirstOrDefault(x => x.CodiceAzienda == pCodiceAzienda);
        }
        public CBPIOLRisposta()
        {
            Condomini = new List<CBPIOLRispostaCondominio>();
        }
        /// <summary>
        /// Calling this twice with code A1 leaves one A1 entry, carrying the second call's fiscal
        /// code and description.
        /// </summary>
        public CBPIOLRispostaCondominio AggiungiCondominio(string pCodiceAzienda, string pCodiceFiscale, string pDescrizione)
        {
            CBPIOLRispostaCondominio c = Condomini.FirstOrDefault(x => x.CodiceAzienda == pCodiceAzienda);
            if (c == null)
            {
                c = new CBPIOLRispostaCondominio() { CodiceAzienda = pCodiceAzienda };
            }
            c.CodiceFiscale = pCodiceFiscale;
            c.Descrizione = pDescrizione;
            if (!this.Condomini.Contains(c))
            {
                Condomini.Add(c);
            }
            return c;
        }
    }
}
