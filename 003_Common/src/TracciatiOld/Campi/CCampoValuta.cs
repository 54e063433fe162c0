/*
 * Decimal amount field whose decimal count starts at the current culture's NumberDecimalDigits.
 */
using System.Diagnostics.CodeAnalysis;

namespace Common.TracciatiOld.Campi
{
    public class CCampoValuta : CCampoNumerico<decimal>
    {
        public CCampoValuta() : base()
        {
            this.NumeroDecimali = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalDigits;
        }
    }
}
