/*
 * Whole-number field; all padding, formatting and parsing come from CCampoNumerico.
 */
namespace Common.TracciatiOld.Campi
{
    public class CCampoIntero : CCampoNumerico<Int32>
    {
        public CCampoIntero() : base()
        {
        }
    }
}
