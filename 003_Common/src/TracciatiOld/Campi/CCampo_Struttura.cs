/*
 * Strategy that places a field's text in a line; Campo must be set before Leggi or Scrivi.
 */
namespace Common.TracciatiOld.Campi
{
    public abstract class CCampo_Struttura<T>
    {
        protected CCampo_Struttura()
        {
        }

        public CCampo<T> Campo { get; set; } = null!;
        public abstract string Scrivi(string pRiga, string pValore);
        public abstract string Leggi(string pRiga);
    }
}
