/*
 * Date fields stored as zero-filled, right-aligned digits and parsed with an exact format under
 * the invariant culture; the two subclasses only choose a six- or eight-character day-month-year
 * layout.
 */
namespace Common.TracciatiOld.Campi
{
    public class CCampoData6 : CCampoData
    {
        public CCampoData6() : base()
        {
            FormatoValoreTracciato = "ddMMyy";
            Lunghezza = 6;
        }
    }
    public class CCampoData8 : CCampoData
    {
        public CCampoData8() : base()
        {
            FormatoValoreTracciato = "ddMMyyyy";
            Lunghezza = 8;
        }
    }
    public abstract class CCampoData : CCampo<DateOnly>
    {
        public CCampoData() : base()
        {
            this.CarattereRiempimento = '0';
            this.Allineamento = Campo_Allineamento.Destra;
        }

        public override object ConvertiValoreTracciatoInValore()
        {
            try
            {
                return DateOnly.ParseExact(this.ValoreTracciato.Trim(), this.FormatoValoreTracciato, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
            }
            catch (Exception)
            {
                // Text that fails to parse, including blank or all-zero text, yields
                // default(DateOnly) instead of an error.
                return GetDefaultValore();
            }
        }
    }
}
