/*
 * Static string helpers called by class name rather than as extensions, apart from the ABI, CAB
 * and CAP padders. They pad and truncate to a fixed width, split text into chunks, join with
 * separators, build singular or plural labels, hash with MD5, format currency in the current
 * culture and wrap text in a stream. Riempi relies on Tronca to cut overlong results, and the code
 * padders and currency helpers reuse RiempiSinistra, IsNumeric and ToDecimal from
 * CEstensioniString.
 */
using Common.Entità;
using Common.Estensioni;
using Microsoft.VisualBasic;
using PdfSharp.Pdf.Filters;
using System.Data;
using System.Net.Mime;
using System.Security.Cryptography;
using System.Text;

namespace Common.Estensioni {
    public static class CStringhe {
        #region " ABI E CAB "

        /// <summary>
        /// Left-pads with zeros to five characters; longer text is returned whole, not cut.
        /// </summary>
        public static string ToABI(this string pTesto) {
            return pTesto.RiempiSinistra('0', 5);
        }
        /// <summary>
        /// Same five-character zero padding as ToABI.
        /// </summary>
        public static string ToCAB(this string pTesto) {
            return pTesto.RiempiSinistra('0', 5);
        }
        public static string ToCAP(this string pTesto) {
            return pTesto.RiempiSinistra('0', 5);
        }

        #endregion

        #region " VARIE "

        /// <summary>
        /// Unlike the CEstensioniString overload, emptiness is tested with IsNullOrEmpty, so
        /// whitespace counts as text. pIncludiStringheVuote forces both the separator and the
        /// addition: ("", "", "-", true) gives "-".
        /// </summary>
        public static string Concatena(in string pStringaAttuale, in string pStringaDaAggiungere, string pConcatenaCon = ", ", bool pIncludiStringheVuote = false) {
            string ret = pStringaAttuale ?? "";
            if (!string.IsNullOrEmpty(pStringaDaAggiungere) | pIncludiStringheVuote) {
                if (!string.IsNullOrEmpty(ret) | pIncludiStringheVuote) {
                    ret += pConcatenaCon;
                }
                ret += pStringaDaAggiungere;
            }
            return ret;
        }
        /// <summary>
        /// Cuts into consecutive pieces of at most pNumeroMassimoCaratteri, so ("abcdefg", 3) gives
        /// "abc", "def", "g"; null or empty text gives an empty list.
        /// </summary>
        public static List<string> Spezza(string pTesto, int pNumeroMassimoCaratteri) {
            string pStringaRimanente = "";
            List<string> ret = new List<string>();
            pStringaRimanente = pTesto;
            while (!string.IsNullOrEmpty(pStringaRimanente)) {
                string pStringa = "";
                if (pStringaRimanente.Length <= pNumeroMassimoCaratteri) {
                    pStringa = pStringaRimanente;
                    pStringaRimanente = "";
                } else {
                    pStringa = pStringaRimanente.Substring(0, pNumeroMassimoCaratteri);
                    pStringaRimanente = pStringaRimanente.Substring(pNumeroMassimoCaratteri);
                }
                ret.Add(pStringa);
            }
            return ret;
        }
        /// <summary>
        /// Zero uses pTestoSeZero only when it is non-empty; otherwise zero, like every count other
        /// than 1 and including negatives, takes the plural. (3, "riga", "righe") gives "3 righe"
        /// and (1, ...) gives "1 riga"; without the number the label stands alone because Concatena
        /// skips the separator after empty text.
        /// </summary>
        public static string SingolarePlurale(int pNumero, string pTestoSingolare, string pTestoPlurale, string pTestoSeZero = "", bool pIncludiNumero = true) {
            string ret = "";
            if ((pNumero == 0 && !string.IsNullOrEmpty(pTestoSeZero))) {
                ret = pTestoSeZero;
            } else {
                if (pIncludiNumero) {
                    ret = Convert.ToString(pNumero);
                }

                if (pNumero == 1) {
                    // Singolare
                    ret = Concatena(ret, pTestoSingolare, " ");
                } else {
                    // Plurale
                    ret = Concatena(ret, pTestoPlurale, " ");
                }
            }
            return ret;
        }
        /// <summary>
        /// Takes the singular and plural labels from the object's GetNomeClasse_Singolare and
        /// GetNomeClasse_Plurale members and passes no zero text.
        /// </summary>
        public static string SingolarePlurale<T>(T pOggetto, int pNumero) where T : CBase {
            return CStringhe.SingolarePlurale(pNumero, pOggetto.GetNomeClasse_Singolare, pOggetto.GetNomeClasse_Plurale, "");
        }
        /// <summary>
        /// Truncation goes through Tronca, and pRiempiPrima chooses which end is cut: with left
        /// padding the end of the text is kept, so ("123456", '0', 4, true) gives "3456".
        /// </summary>
        public static string Riempi(string pTesto, char pRiempiCon, int pLunghezzaDaOttenere, bool pRiempiPrima, string pTestoTroncamento = "") {
            // Riempie la stringa con il carattere specificato fino a raggiungere la lunghezza.
            // Se la stringa è più lunga della lunghezza, la tronca.
            // Quindi in ogni caso il risultato tornato è della lunghezza specificata.
            string ret = "";
            if (pTesto == null) pTesto = "";

            int pNumeroRipetizioni = pLunghezzaDaOttenere - pTesto.Length; ;
            if (pNumeroRipetizioni > 0) {
                string pSottoStringa = new string(pRiempiCon, pNumeroRipetizioni);
                if (pRiempiPrima) {
                    ret = pSottoStringa + pTesto;
                } else {
                    ret = pTesto + pSottoStringa;
                }
            } else {
                ret = pTesto;
            }
            if (ret.Length > pLunghezzaDaOttenere) {
                ret = Tronca(ret, pLunghezzaDaOttenere, pTestoTroncamento, pRiempiPrima);
            }
            return ret;
        }
        public static string Riempi(string pTesto, string pRiempiCon, int pLunghezzaDaOttenere, bool pRiempiPrima, string pTestoTroncamento = "") {
            // pRiempiCon must be exactly one character; Convert.ToChar throws on a null string or
            // a string of any other length.
            return CStringhe.Riempi(pTesto, Convert.ToChar(pRiempiCon), pLunghezzaDaOttenere, pRiempiPrima, pTestoTroncamento);
        }
        public static string Riempi(int pIntero, string pRiempiCon, int pLunghezzaDaOttenere, bool pRiempiPrima, string pTestoTroncamento = "") {
            // The integer is converted with the current culture before padding.
            return CStringhe.Riempi(Convert.ToString(pIntero), pRiempiCon, pLunghezzaDaOttenere, pRiempiPrima, pTestoTroncamento);
        }
        /// <summary>
        /// Shortens to pNumeroCaratteri including pTestoTroncamento: ("abcdefgh", 5, "...") gives
        /// "ab...", and with pTroncaPrima it gives "...gh". When the limit is no larger than the
        /// marker, the first pNumeroCaratteri characters are kept without the marker.
        /// </summary>
        public static string Tronca(string pTesto, int pNumeroCaratteri, string pTestoTroncamento = "", bool pTroncaPrima = false) {
            // Se la stringa è più breve margine lasciala intatta
            // Se la stringa è più lunga margine allora aggiungi una stringa '...' alla fine
            if (pTesto != null) {
                int pEccedenza = pTesto.Length - pNumeroCaratteri;
                if (pEccedenza > 0) {
                    if (pNumeroCaratteri <= pTestoTroncamento.Length) { // Se la stringa da troncare è più lunga del testo per troncare, metti solo il testo per troncare
                        return pTesto.Substring(0, pNumeroCaratteri);
                    } else if (pTroncaPrima) {
                        return pTestoTroncamento + pTesto.Substring(pTestoTroncamento.Length + pEccedenza);
                    } else {
                        return pTesto.Substring(0, pNumeroCaratteri - pTestoTroncamento.Length) + pTestoTroncamento;
                    }
                }
            }
            return pTesto;
        }

        /// <summary>
        /// Same duplicate-avoiding numbering as the CEstensioniString extension.
        /// </summary>
        public static string GetStringaNonDuplicata(string pStringa, List<string> pStringheDaEscludere) {
            int pNumero = 0;
            var ret = pStringa;
            while (pStringheDaEscludere.Where(x => x.Equals(ret, StringComparison.CurrentCultureIgnoreCase)).Any()) {
                pNumero += 1;
                ret = $"{pStringa} ({pNumero})";
            }
            return ret;
        }

        /// <summary>
        /// Null and empty count as equal to each other; otherwise null against text is false, and
        /// two texts compare case-insensitively in the current culture.
        /// </summary>
        public static bool Uguale(string pStringa1, string pStringa2) {
            if (string.IsNullOrEmpty(pStringa1) && string.IsNullOrEmpty(pStringa2)) {
                return true;
            } else if (pStringa1 == null || pStringa2 == null) {
                return false;
            } else {
                return pStringa1.Equals(pStringa2, StringComparison.CurrentCultureIgnoreCase);
            }
        }
        /// <summary>
        /// Hashes the UTF-8 bytes and returns 32 lowercase hex characters, two per byte through the
        /// "x2" format.
        /// </summary>
        public static string CalcolaMD5(string pTesto) {
            // Estensione per calcolare l'MD5 di una stringa
            var inputBytes = Encoding.UTF8.GetBytes(pTesto);
            var md5 = MD5.Create();
            byte[] hash = md5.ComputeHash(inputBytes);
            StringBuilder sb = new StringBuilder();

            foreach (byte b in hash) {
                sb.Append(b.ToString("x2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Same result as the SoloInizialeMaiuscola extension in CEstensioniString.
        /// </summary>
        public static string SoloInizialeMaiuscola(string pValore) {
            // Estensione per rendere solo la prima lettera maiuscola
            if (!string.IsNullOrEmpty(pValore)) {
                return pValore.Substring(0, 1).ToUpper() + pValore.Substring(1).ToLower();
            }
            return "";
        }


        #endregion

        #region " ACCENTI "

        /// <summary>
        /// Same replacement table as CEstensioniString.SostituisciAccenti.
        /// </summary>
        public static string SostituisciAccenti(string pTesto, bool pMantieniAccentoComeCarattereSeparato = true) {
            var ret = pTesto;
            if (!string.IsNullOrEmpty(ret)) {
                string pCarattereSeparazione;
                if (pMantieniAccentoComeCarattereSeparato) {
                    pCarattereSeparazione = "'";
                } else {
                    pCarattereSeparazione = "";
                }
                ret = ret.Replace("à", "a" + pCarattereSeparazione);
                ret = ret.Replace("á", "a" + pCarattereSeparazione);
                ret = ret.Replace("À", "A" + pCarattereSeparazione);
                ret = ret.Replace("è", "e" + pCarattereSeparazione);
                ret = ret.Replace("È", "E" + pCarattereSeparazione);
                ret = ret.Replace("é", "e" + pCarattereSeparazione);
                ret = ret.Replace("É", "E" + pCarattereSeparazione);
                ret = ret.Replace("ì", "i" + pCarattereSeparazione);
                ret = ret.Replace("Ì", "I" + pCarattereSeparazione);
                ret = ret.Replace("ò", "o" + pCarattereSeparazione);
                ret = ret.Replace("Ò", "O" + pCarattereSeparazione);
                ret = ret.Replace("ù", "u" + pCarattereSeparazione);
                ret = ret.Replace("Ù", "U" + pCarattereSeparazione);
            }
            return ret;
        }

        #endregion

        #region " VALUTA "

        /// <summary>
        /// Text that is not numeric in it-IT form formats as zero; numeric text is read by
        /// ToDecimal with no implied decimals.
        /// </summary>
        public static string FormattaValuta(string pImporto, bool pIncludiSimboloValuta = true) {
            decimal pImporto_Decimal = default;
            if (pImporto.IsNumeric()) {
                pImporto_Decimal = pImporto.ToDecimal();
            }
            return CStringhe.FormattaValuta(pImporto_Decimal, pIncludiSimboloValuta);
        }
        /// <summary>
        /// "c" uses the current culture's symbol and decimals. Without the symbol, "f" with
        /// CurrencyDecimalDigits keeps the same decimals but drops grouping, so 1234.5 gives
        /// "1234,50" under it-IT.
        /// </summary>
        public static string FormattaValuta(decimal pImporto, bool pIncludiSimboloValuta = true) {
            if (pIncludiSimboloValuta) {
                return pImporto.ToString("c");
            } else {
                return pImporto.ToString("f" + System.Globalization.NumberFormatInfo.CurrentInfo.CurrencyDecimalDigits.ToString());
            }
        }

        #endregion

        #region " ENUM "

        /// <summary>
        /// Uppercases only the first character, leaves the rest unchanged, and then replaces every
        /// separator occurrence, so "stato_attivo" becomes "Stato attivo".
        /// </summary>
        public static string ENUM_FixTesto(string pTesto, bool pInizialeMaiuscola = true, string pSeparatoreDaSostituire = "_", string pCarattereConCuiSostituireIlSeparatore = " ") {
            string ret = pTesto;
            if (pInizialeMaiuscola && ret.Length > 0) {
                ret = ret[0].ToString().ToUpper() + ret.Substring(1);
            }
            if (pSeparatoreDaSostituire != "") {
                ret = ret.Replace(pSeparatoreDaSostituire, pCarattereConCuiSostituireIlSeparatore);
            }
            return ret;
        }

        #endregion




        /// <summary>
        /// The writer is left undisposed because disposing a StreamWriter also closes the stream.
        /// Text is written in the writer's default UTF-8 encoding, and the position is reset to 0
        /// so the caller reads from the start.
        /// </summary>
        public static Stream GenerateStreamFromString(string s) {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Builds a composite format item such as "€. {0:n2}" when the current symbol is € with two
        /// decimals; the "n" format adds group separators.
        /// </summary>
        public static string GetColumnFormatString_Valuta(int pPosizione, bool pIncludiSimboloValuta = true) {
            string ret = "";
            if (pIncludiSimboloValuta) ret += System.Globalization.NumberFormatInfo.CurrentInfo.CurrencySymbol + ". ";
            ret += "{" + pPosizione.ToString() + ":n" + System.Globalization.NumberFormatInfo.CurrentInfo.CurrencyDecimalDigits.ToString() + "}";
            return ret;
        }

        /// <summary>
        /// Same character masking as CEstensioniString.SostituisciCaratteriTranne.
        /// </summary>
        public static string SostituisciCaratteriTranne(string pTesto, char pCarattereDaSostituire, char pCaratteriDaMantenere) {
            // Sostituisce tutti i caratteri con quello specificato, escludendo però alcuni

            return new string(pTesto.Select(c => c == pCaratteriDaMantenere ? c : pCarattereDaSostituire).ToArray());

        }


    }
}
