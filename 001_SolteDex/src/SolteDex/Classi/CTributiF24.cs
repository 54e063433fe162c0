using System.Collections.Generic;
using System.Text;

namespace SolteDex.Classi
{
    /// <summary>
    /// Una riga della tabella F24; i nomi sono le chiavi dell'oggetto javascript letto dalla pagina
    /// </summary>
    public class CTributiF24
    {
        public string selezione { get; set; }
        public string data { get; set; }
        public string tributo { get; set; }
        public string descrtributo { get; set; }
        public string rateazione { get; set; }
        public string anno { get; set; }
        public string debito { get; set; }
        public string credito { get; set; }

        /// <summary>
        /// Testo CSV delle righe: separatore ';', valori fra virgolette, una riga per tributo terminata
        /// da a capo; la riga di intestazione solo se richiesta.
        /// </summary>
        public static string GeneraFileCsv(List<CTributiF24> pTributi, bool pIntestazioni)
        {
            StringBuilder sb = new StringBuilder();
            if (pIntestazioni)
            {
                sb.Append(RigaCsv("selezione", "data", "tributo", "descrtributo", "rateazione", "anno", "debito", "credito"));
            }
            foreach (CTributiF24 t in pTributi)
            {
                sb.Append(RigaCsv(t.selezione, t.data, t.tributo, t.descrtributo, t.rateazione, t.anno, t.debito, t.credito));
            }
            return sb.ToString();
        }

        private static string RigaCsv(params string[] pValori)
        {
            List<string> valori = new List<string>();
            foreach (string v in pValori)
            {
                valori.Add("\"" + (v ?? "").Replace("\"", "\"\"") + "\"");
            }
            return string.Join(";", valori) + "\r\n";
        }
    }
}
