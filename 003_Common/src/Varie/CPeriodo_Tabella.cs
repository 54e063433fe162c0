/*
 * A period that also carries a decimal total, shown after the period text.
 */
using Common.Estensioni;

namespace Common.Varie
{
    /// <summary>
    /// Derivato da CPeriodo, aggiunge il totale.
    /// </summary>
    public class CPeriodo_Tabella : CPeriodo
    //============
    {
        /// <summary>
        /// CPeriodi helpers that rebuild periods with new T() copy only dal and al, so this total
        /// is zero there.
        /// </summary>
        public decimal Totale { get; set; }

        //================================================
        public override string ToStringNoDebug
        //================================================
        {
            get
            {
                string s = base.ToStringNoDebug;
                s = s.Concatena(this.Totale.ToStringValuta(true), ": ");
                return s;
            }
        }
    }
}
