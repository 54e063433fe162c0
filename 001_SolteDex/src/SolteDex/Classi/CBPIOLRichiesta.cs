/*
 * Keeps the condominiums of a request in a private list where each CodiceAzienda appears once.
 * Adding an existing code updates that entry's fiscal code and description in place instead of
 * adding a second entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolteDex.Classi
{
    public class CBPIOLRichiesta
    {
        public CBPIOLRichiesta()
        {
            _elencoCond = new List<CBPIOLRichiestaCondominio>();
        }
        public CBPIOLRichiestaCondominio AggiungiCondominio(string pCodiceAzienda, string pCodiceFiscale, string pDescrizione)
        {
            CBPIOLRichiestaCondominio c = _elencoCond.FirstOrDefault(x => x.CodiceAzienda == pCodiceAzienda);
            if (c == null)
            {
                c = new CBPIOLRichiestaCondominio() { CodiceAzienda = pCodiceAzienda };
            }
            c.CodiceFiscale = pCodiceFiscale;
            c.Descrizione = pDescrizione;
            // Contains compares references here, so an entry found by the lookup above is not
            // added twice.
            if (!_elencoCond.Contains(c))
            {
                _elencoCond.Add(c);
            }
            return c;
        }
        private List<CBPIOLRichiestaCondominio> _elencoCond;
        /// <summary>
        /// Returns the live list itself, not a copy.
        /// </summary>
        internal List<CBPIOLRichiestaCondominio> GetCondomini()
        {
            return _elencoCond;
        }
    }
}
