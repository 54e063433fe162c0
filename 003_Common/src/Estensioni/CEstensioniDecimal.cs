using System.Globalization;
using System.Text;

namespace Common.Estensioni {
    public static class CEstensioniDecimal {

        /// <summary>
        /// Arrotonda l'importo a 2 decimali (per eccesso sul 5, lontano dallo zero).
        /// </summary>
        public static decimal ToCurrency(this decimal pValore) {
            return Math.Round(pValore, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Importo formattato come valuta, stesso testo di <see cref="CStringhe.FormattaValuta"/>.
        /// </summary>
        public static string ToStringValuta(this decimal pValore, bool pIncludiSimboloValuta) {
            return CStringhe.FormattaValuta(pValore, pIncludiSimboloValuta);
        }

        /// <summary>
        /// Formato indipendente dalla cultura corrente: arrotonda a pDecimali, separa i decimali con pSeparatoreDecimali
        /// (vuoto = decimali impliciti) e raggruppa le migliaia solo se pSeparatoreMigliaia non è vuoto.
        /// Esempi: 123.45 con (2, "", "") dà "12345"; 1000 con (2, ",", "") dà "1000,00"; 123.4 con (0, "", "") dà "123".
        /// </summary>
        public static string ToCustomFormat(this decimal pValore, int pDecimali, string pSeparatoreDecimali, string pSeparatoreMigliaia, object? pNonUsato = null) {
            decimal arrotondato = Math.Round(pValore, pDecimali, MidpointRounding.AwayFromZero);
            string[] parti = Math.Abs(arrotondato).ToString("F" + pDecimali, CultureInfo.InvariantCulture).Split('.');
            string interi = parti[0];
            if (!string.IsNullOrEmpty(pSeparatoreMigliaia)) {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < interi.Length; i++) {
                    if (i > 0 && (interi.Length - i) % 3 == 0) sb.Append(pSeparatoreMigliaia);
                    sb.Append(interi[i]);
                }
                interi = sb.ToString();
            }
            string res = (arrotondato < 0 ? "-" : "") + interi;
            if (pDecimali > 0) res += pSeparatoreDecimali + parti[1];
            return res;
        }
    }
}
