/*
 * Extension methods over string and Type, grouped in two static classes. The string side parses
 * and formats text: numbers are read in the it-IT culture, implied-decimal amounts and ddmmyy or
 * ddmmyyyy text become decimal and DateOnly, and padding, clamped substrings, fixed-width
 * splitting and character replacement build output. Several helpers chain: the int and long Riempi
 * overloads call RiempiSinistra or RiempiDestra, which feed the private string Riempi, and
 * ToDecimal and ToDateOnly test for all-zero text through ContieneSolo and AllEx. The Type side
 * classifies types, unwrapping Nullable<T>, and resolves dotted property paths through the entity
 * cache held by Istanza.Globale.App.GestoreCache.
 */
using Common.Entità;
using Microsoft.VisualBasic;
using System.Data;
using System.Net.Mime;
using System.Text;

namespace Common.Estensioni {
    public static class CEstensioniString {

        /// <summary>
        /// Returns false for null or empty text, unlike Enumerable.All, which is true for an empty
        /// sequence; IsOnlyDigit and ContieneSolo inherit that rule.
        /// </summary>
        public static bool AllEx(this string pTesto, Func<char, bool> pPredicato) {
            if (string.IsNullOrEmpty(pTesto)) return false;
            return pTesto.All(pPredicato);
        }


        /// <summary>
        /// Parses with NumberStyles.Number in it-IT, so the comma is the decimal separator and the
        /// dot groups thousands: "1.234,5" is numeric, and surrounding spaces and a leading or
        /// trailing sign are allowed. Whitespace-only text is rejected before parsing.
        /// </summary>
        public static bool IsNumeric(this string value) {
            if (String.IsNullOrWhiteSpace(value)) return false;
            var numberStyle = System.Globalization.NumberStyles.Number;
            var ci = System.Globalization.CultureInfo.GetCultureInfo("it-IT");
            return Decimal.TryParse(value, numberStyle, ci, out decimal d);
        }
        /// <summary>
        /// char.IsDigit accepts any Unicode decimal digit, not only 0-9; null or empty text is not
        /// all digits.
        /// </summary>
        public static bool IsOnlyDigit(this string pTesto) {
            if (string.IsNullOrEmpty(pTesto)) {
                return false;
            } else {
                return AllEx(pTesto, char.IsDigit);
            }
        }

        /// <summary>
        /// Appends " (1)", " (2)" and so on to the original text until the candidate matches no
        /// list entry case-insensitively; with "Nota" and a list holding "nota" and "Nota (1)", it
        /// tries "Nota (1)" and returns "Nota (2)". Each attempt rescans the whole list.
        /// </summary>
        public static string GetStringaNonDuplicata(this string pStringa, List<string> pStringheDaEscludere) {
            int pNumero = 0;
            var ret = pStringa;
            while (pStringheDaEscludere.Where(x => x.Equals(ret, StringComparison.CurrentCultureIgnoreCase)).Any()) {
                pNumero += 1;
                ret = $"{pStringa} ({pNumero})";
            }
            return ret;
        }


        /// <summary>
        /// Returns the list entries that occur inside pStringa, in list order and keeping
        /// duplicates, rather than a single bool; an empty list gives an empty result. Comparison
        /// defaults to culture-aware and case-insensitive.
        /// </summary>
        public static List<string> Contains(this string pStringa, List<string> pLista, StringComparison pTipoConfronto = StringComparison.CurrentCultureIgnoreCase) {
            List<string> ret = new List<string>();
            foreach (string pStringaDiRicercaNellaLista in pLista) {
                if (pStringa.Contains(pStringaDiRicercaNellaLista, pTipoConfronto)) {
                    ret.Add(pStringaDiRicercaNellaLista);
                }
            }
            return ret;
        }
        /// <summary>
        /// Returns the last pNumeroCaratteri characters, or the whole string when it is no longer
        /// than that; ("12345", 2) gives "45".
        /// </summary>
        public static string GetLast(this string pStringa, int pNumeroCaratteri) {
            if (pNumeroCaratteri >= pStringa.Length) return pStringa;
            return pStringa.Substring(pStringa.Length - pNumeroCaratteri);
        }


        /// <summary>
        /// The separator is added only when both sides hold non-whitespace text, so no leading or
        /// doubled separator appears: ("a", "b") gives "a, b", ("", "b") gives "b", ("a", " ")
        /// gives "a". A null left side counts as empty.
        /// </summary>
        public static string Concatena(this string pStringaAttuale, string pStringaDaAggiungere, string pConcatenaCon = ", ") {
            string ret = pStringaAttuale ?? "";
            if (!string.IsNullOrWhiteSpace(pStringaDaAggiungere)) {
                if (!string.IsNullOrWhiteSpace(ret)) {
                    ret += pConcatenaCon;
                }
                ret += pStringaDaAggiungere;
            }
            return ret;
        }
        // This overload wins over the 3-argument one's default, so it passes the same ", ".
        public static string Concatena(this string pStringaAttuale, string pStringaDaAggiungere) {
            return Concatena(pStringaAttuale, pStringaDaAggiungere, ", ");
        }


        /// <summary>
        /// Pads on the right; text already at or beyond the target length comes back unchanged,
        /// never truncated.
        /// </summary>
        public static string RiempiDestra(this string pTesto, char pRiempiCon, int pLunghezzaDaOttenere) {
            return CEstensioniString.Riempi(pTesto, pRiempiCon, pLunghezzaDaOttenere, false);
        }
        /// <summary>
        /// Pads on the left, so ("42", '0', 5) gives "00042".
        /// </summary>
        public static string RiempiSinistra(this string pTesto, char pRiempiCon, int pLunghezzaDaOttenere) {
            return CEstensioniString.Riempi(pTesto, pRiempiCon, pLunghezzaDaOttenere, true);
        }
        /// <summary>
        /// The number is converted to text before padding, so a negative value gets the fill before
        /// its sign: -7 padded to 3 with '0' gives "0-7".
        /// </summary>
        public static string Riempi(this int pValore, int pLunghezzaDaOttenere, char pRiempiCon = '0', bool pRiempiPrima = true) {
            if (pRiempiPrima) {
                return Convert.ToString(pValore).RiempiSinistra(pRiempiCon, pLunghezzaDaOttenere);
            } else {
                return Convert.ToString(pValore).RiempiDestra(pRiempiCon, pLunghezzaDaOttenere);
            }
        }
        /// <summary>
        /// Same as the int overload; a value whose text is longer than the target length is
        /// returned whole.
        /// </summary>
        public static string Riempi(this long pValore, int pLunghezzaDaOttenere, char pRiempiCon = '0', bool pRiempiPrima = true) {
            if (pRiempiPrima) {
                return Convert.ToString(pValore).RiempiSinistra(pRiempiCon, pLunghezzaDaOttenere);
            } else {
                return Convert.ToString(pValore).RiempiDestra(pRiempiCon, pLunghezzaDaOttenere);
            }
        }

        /// <summary>
        /// Shared worker for the padding helpers: null becomes empty, and the target length minus
        /// the current length gives the fill count, so "7" to 3 adds two fill characters. A zero or
        /// negative count returns the text as it is.
        /// </summary>
        static string Riempi(this string pTesto, char pRiempiCon, int pLunghezzaDaOttenere, bool pRiempiPrima) {
            // Riempie la stringa con il carattere specificato fino a raggiungere la lunghezza.
            string ret = "";
            if (pTesto == null) pTesto = "";

            int pNumeroRipetizioni = pLunghezzaDaOttenere - pTesto.Length;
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
            return ret;
        }
        /// <summary>
        /// Lowercases everything after the first character, so "cASA bianca" becomes "Casa bianca";
        /// case mapping follows the current culture. Null and empty both return an empty string.
        /// </summary>
        public static string SoloInizialeMaiuscola(this string pValore) {
            // Estensione per rendere solo la prima lettera maiuscola
            if (!string.IsNullOrEmpty(pValore)) {
                return pValore.Substring(0, 1).ToUpper() + pValore.Substring(1).ToLower();
            }
            return "";
        }




        /// <summary>
        /// Parses with the current culture and default styles; the parsed value is discarded.
        /// </summary>
        public static bool IsDateTime(this string pTesto) {
            return DateTime.TryParse(pTesto, out DateTime pData);
        }


        /// <summary>
        /// Numeric text in it-IT form is true when non-zero ("0,0" is false, "2" is true);
        /// otherwise only ok, si, sì, true and vero, in any case, give true. Empty text and
        /// unrecognised words keep pRisultatoSeNullo, since ret starts from it.
        /// </summary>
        public static bool ToBoolean(this string pTesto, bool pRisultatoSeNullo = false) {
            bool ret = pRisultatoSeNullo;
            if (pTesto != "") {
                if (pTesto.IsNumeric()) {
                    ret = decimal.Parse(pTesto, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.GetCultureInfo("it-IT")) != 0;
                } else {
                    string pTestoPerConfronto = pTesto.ToLower();
                    if (pTestoPerConfronto == "ok" || pTestoPerConfronto == "si" || pTestoPerConfronto == "sì" || pTestoPerConfronto == "true" || pTestoPerConfronto == "vero") {
                        ret = true;
                    }
                }
            }
            return ret;
        }



        /// <summary>
        /// Wraps in double quotes without escaping quotes already inside the text.
        /// </summary>
        public static string Virgoletta(this string pTesto) {
            return pTesto.Racchiudi("\"");
        }
        public static string RacchiudiConParentesi(this string pTesto) {
            return pTesto.Racchiudi("(", ")");
        }
        // Racchiusa tra i carattere pInizio e pTesto. Se specifichi pTesto Fine allora lo usa altrimenti lo stesso carattere del pTesto Inizio
        public static string Racchiudi(this string pTesto, string pInizio, string pFine = null) {
            //Versione con la possibilità di specificare un carattere diverso in chiusura
            string pDaInserireInFondo = string.IsNullOrEmpty(pFine) ? pInizio : pFine; ;
            // A null or empty pFine reuses pInizio, so Racchiudi("x", "*") gives "*x*"; a null
            // pTesto concatenates as empty.
            return pInizio + pTesto + pDaInserireInFondo;
        }

        /// <summary>
        /// False for empty text because AllEx is; "000" checked against '0' is true.
        /// </summary>
        public static bool ContieneSolo(this string pTesto, char pCarattere) {
            return pTesto.AllEx(x => x == pCarattere);
        }
        /// <summary>
        /// Text made only of zeros is passed to DateOnly.TryParse unchanged. Otherwise six
        /// characters are read as ddmmyy, and any other length as two day digits, two month digits
        /// and the rest as year, joined with slashes. The slash form is parsed with the current
        /// culture, and any parse failure returns DateOnly.MinValue.
        /// </summary>
        public static DateOnly ToDateOnly(this string pTesto) {
            string pTestoConvertito = pTesto;
            if (!pTestoConvertito.ContieneSolo('0')) {
                if (pTesto.Length == 6) {
                    // Ricevuta in formato ddmmyy
                    pTestoConvertito = pTestoConvertito.Substring(0, 2) + "/" + pTestoConvertito.Substring(2, 2) + "/" + pTestoConvertito.Substring(4, 2);
                } else {
                    // ddmmyyyy
                    pTestoConvertito = pTestoConvertito.Substring(0, 2) + "/" + pTestoConvertito.Substring(2, 2) + "/" + pTestoConvertito.Substring(4);
                }
            }
            if (DateOnly.TryParse(pTestoConvertito, out DateOnly pDatoOLD)) {
                return pDatoOLD;
            } else {
                return DateOnly.MinValue;
            }
        }
        /// <summary>
        /// The separator check reads NumberFormatInfo.CurrentInfo and Convert.ToDecimal also uses
        /// the current culture, so both follow the same separator; text of zeros only returns 0
        /// without parsing.
        /// </summary>
        public static decimal ToDecimal(this string pTesto, int pNumeroDecimali = 0) {
            string pImportoConvertito = pTesto;
            if (pNumeroDecimali > 0) {
                // Implied decimals are inserted only when no separator is present. Example:
                // ("12345", 2) gives "123,45" in Italian, i.e. 123.45. Text shorter than
                // pNumeroDecimali is left-padded with zeros first.
                if (!pImportoConvertito.Contains(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)) {
                    // Non ci sono i decimali sulla stringa, quindi li mette grazie al pNumeroDecimali
                    pImportoConvertito = pImportoConvertito.PadLeft(pNumeroDecimali + 1, '0');
                    // Padding to pNumeroDecimali + 1 keeps at least one integer digit: ("5", 2)
                    // becomes "005" and then "0,05" in Italian.
                    pImportoConvertito = pImportoConvertito.Insert(pImportoConvertito.Length - pNumeroDecimali, System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
                }
            }
            // Checked after the separator is inserted, so text such as "000" with two decimals
            // becomes "0,00", no longer counts as zeros only, and is parsed.
            if (!pImportoConvertito.ContieneSolo('0')) {
                return Convert.ToDecimal(pImportoConvertito);
            } else {
                return 0;
            }
        }
        /// <summary>
        /// Reads the text with no implied decimals and hands the value to
        /// CEstensioniDecimal.ToCurrency.
        /// </summary>
        public static decimal ToCurrency(this string pTesto) {
            return CEstensioniDecimal.ToCurrency(pTesto.ToDecimal(0));
        }

        /// <summary>
        /// Takes from pInizio to the end; null or empty text returns empty.
        /// </summary>
        public static string SubstringEx(this string pValore, int pInizio) {
            if (string.IsNullOrEmpty(pValore)) return String.Empty;
            return SubstringEx(pValore, pInizio, pValore.Length);
        }
        /// <summary>
        /// Clamps instead of throwing: a negative start counts as 0, a start at or past the end or
        /// a length of zero or less returns empty, and the length is cut to what remains.
        /// ("abcdef", 4, 10) gives "ef", and ("abc", -2, 2) gives "ab".
        /// </summary>
        public static string SubstringEx(this string pValore, int pInizio, int pLunghezza) {
            if (string.IsNullOrEmpty(pValore)) return String.Empty;
            if (pInizio >= pValore.Length) return String.Empty;

            int inizio = Math.Max(0, pInizio);
            if (pLunghezza <= 0) return String.Empty;

            int lunghezzaDisponibile = pValore.Length - inizio;
            int lunghezzaAdattata = Math.Min(pLunghezza, lunghezzaDisponibile);

            return pValore.Substring(inizio, lunghezzaAdattata);
        }

        /// <summary>
        /// Cuts the text into chunks of pLunghezzaRiga characters, pads with empty lines up to the
        /// minimum, then trims to the maximum. The maximum is applied last, so it wins when smaller
        /// than the minimum: ("abcdefg", 3, 4, 3) adds a fourth empty line, then trims back to
        /// "abc", "def", "g". Null text becomes empty and yields only padding lines.
        /// </summary>
        public static List<string> SplitEx(this string pStringa, int pLunghezzaRiga, int pRigheMinimeDaRestituire, int pRigheMassimeDaRestituire = int.MaxValue) {
            List<string> ret = new List<string>();
            if (string.IsNullOrEmpty(pStringa)) pStringa = "";
            if (pLunghezzaRiga <= 0) {
                Istanza.Globale.App.Errori.RaiseArgumentException("La lunghezza della riga deve essere maggiore di zero.");
            }

            // Dividiamo la stringa in righe di lunghezza specificata
            for (int i = 0; i * pLunghezzaRiga < pStringa.Length; i++) {
                int startIndex = i * pLunghezzaRiga;
                // The last chunk takes only the remaining characters; length 7 with width 3 gives
                // a final chunk of 1.
                int length = Math.Min(pLunghezzaRiga, pStringa.Length - startIndex);
                ret.Add(pStringa.Substring(startIndex, length));
            }

            // Aggiungiamo righe vuote se il numero minimo non è raggiunto
            while (ret.Count < pRigheMinimeDaRestituire) {
                ret.Add(string.Empty);
            }

            // Limitiamo il numero massimo di righe
            if (ret.Count > pRigheMassimeDaRestituire) {
                ret = ret.Take(pRigheMassimeDaRestituire).ToList();
            }

            return ret;
        }


        /// <summary>
        /// Uppercases the first pNumeroCaratteri characters with the current culture and keeps the
        /// rest unchanged, so ("abcde", 2) gives "ABcde"; a count at or above the length uppercases
        /// the whole text.
        /// </summary>
        public static string ToUpperFirstChars(this string pTesto, int pNumeroCaratteri) {
            string ret = pTesto;
            if (!string.IsNullOrEmpty(pTesto)) {
                int numeroCaratteriEffettivi = pNumeroCaratteri;
                if (numeroCaratteriEffettivi >= pTesto.Length) numeroCaratteriEffettivi = pTesto.Length;
                ret = pTesto.Substring(0, numeroCaratteriEffettivi).ToUpper();
                // This branch runs only when the count was not clamped, so pNumeroCaratteri equals
                // the effective count here.
                if (numeroCaratteriEffettivi < pTesto.Length) ret += pTesto.Substring(pNumeroCaratteri);
            }
            return ret;
        }

        /// <summary>
        /// Every character other than pCaratteriDaMantenere becomes pCarattereDaSostituire and the
        /// length is kept; ("12,5", '#', ',') gives "##,#".
        /// </summary>
        public static string SostituisciCaratteriTranne(this string pTesto, char pCarattereDaSostituire, char pCaratteriDaMantenere) {
            // Sostituisce tutti i caratteri con quello specificato, escludendo però alcuni
            return new string(pTesto.Select(c => c == pCaratteriDaMantenere ? c : pCarattereDaSostituire).ToArray());
        }

        /// <summary>
        /// Replaces a fixed set of accented vowels, by default adding an apostrophe after the base
        /// letter, so "perché" becomes "perche'" and "città" becomes "citta'"; with false the
        /// accent is dropped. Letters not in the list, such as Á, stay unchanged.
        /// </summary>
        public static string SostituisciAccenti(this string pTesto, bool pMantieniAccentoComeCarattereSeparato = true) {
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

        /// <summary>
        /// Swaps the current culture's separators for the given ones through a placeholder, so
        /// exchanging comma and dot works. With it-IT current, "1.234,5" with "." and "," becomes
        /// "1,234.5". A null pSeparatoreMigliaia removes group separators, and a null
        /// pSeparatoreDecimali removes the decimal mark.
        /// </summary>
        public static string SostituisciSeparatoriNumerici(this string pTesto, string pSeparatoreDecimali, string pSeparatoreMigliaia = null) {
            // Faccio un giro più largo per evitare errori in caso di separatori uguali
            string ret = pTesto.Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, "#DEC#");
            ret = ret.Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator, pSeparatoreMigliaia ?? "");
            ret = ret.Replace("#DEC#", pSeparatoreDecimali ?? "");
            return ret;
        }

        /// <summary>
        /// Maps each character in a single pass, so characters inside a replacement are not
        /// replaced again; {'&amp;' → "e"} turns "A&amp;B" into "AeB". Null or empty text and a
        /// null or empty map return the input as it is.
        /// </summary>
        public static string ReplaceEx(this string pTesto, Dictionary<char, string> pCaratteriDaSostituire = null) {

            if (string.IsNullOrEmpty(pTesto)) return pTesto;

            if (pCaratteriDaSostituire == null || !pCaratteriDaSostituire.Any()) return pTesto;


            string pTestoRaw = pTesto;
            StringBuilder sb = new StringBuilder();

            foreach (char carattere in pTestoRaw) {
                if (pCaratteriDaSostituire.ContainsKey(carattere)) {
                    // Se il carattere corrente è la chiave nella mappa, sostituiscilo con il valore corrispondente
                    sb.Append(pCaratteriDaSostituire[carattere]);
                } else {
                    // Altrimenti, aggiungi il carattere originale
                    sb.Append(carattere);
                }
            }

            return sb.ToString();
        }


    }




    public static class CEstensioniType {

        /// <summary>
        /// Looks up this type's entity cache in the application-wide GestoreCache.
        /// </summary>
        public static Istanza.Cache.CCacheEntità GetCacheEntità(this Type pThis) {
            return Istanza.Globale.App.GestoreCache.GetCacheEntità(pThis);
        }
        /// <summary>
        /// Returns the property list held by the type's entity cache rather than calling
        /// Type.GetProperties.
        /// </summary>
        public static List<System.Reflection.PropertyInfo> GetPropertiesEx(this Type pThis, System.Reflection.BindingFlags pBingings = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance) {
            return pThis.GetCacheEntità().GetPropertiesInfo();
        }
        public static System.Reflection.PropertyInfo GetPropertyEx(this Type pTipo, string propertyName) {
            //Restituisce la proprietà finale specificata nella nomenclatura con '.', seguendo la tabella visualizzata in 'propertyName'... Es
            //                                              ________________________________________________________
            //Esempio Senza punti: SOCIETA_ID -> Restituisce   'SOCIETA_ID'
            //                                 _______________________________________________________
            //Esempio In Dotazione veicoli:                   'DotazioneVeicolo'
            //    DOTAZIONEVEICOLO                            ____________
            //    Commento                                   'Commento'
            //    DOTAZIONEVEICOLO_MOTIVOCONSEGNA             ___________________
            //    Descrizione                                'Descrizione'

            //    DOTAZIONEVEICOLO_MOTIVORESTITUZIONE          ___________________
            //    Descrizione                                'Descrizione'


            var pTipoAttuale = pTipo;
            // Fetched once before the loop and fetched again only when the walk moves to another
            // type.
            var pCacheEntità = Istanza.Globale.App.GestoreCache.GetCacheEntità(pTipoAttuale);

            // Esempio DotazioneVeicoli.APPARECCHIATURE_MOTIVOCONSEGNA.Descrizione
            string[] progressiviDaRisolvere = propertyName.Split('.');//['DotazioneVeicoli', 'Descrizione']
            // Each segment is looked up on the type reached so far, and the next type is that
            // property's PropertyType; for "A.B.C", A is found on pTipo, B on A's type, and the
            // PropertyInfo of C is returned.
            for (int i = 0; i < progressiviDaRisolvere.Length; i++) {
                if (pCacheEntità.TipoEntità != pTipoAttuale) {
                    pCacheEntità = Istanza.Globale.App.GestoreCache.GetCacheEntità(pTipoAttuale);
                }
                // Segment names are matched through the cache's GetCacheCampo, not through
                // reflection lookups.
                var pPropertyTrovata = pCacheEntità.GetCacheCampo(progressiviDaRisolvere[i])?.Proprietà;
                // Any unresolved segment, an unknown name included, makes the whole path resolve
                // to null.
                if (pPropertyTrovata == null) return null;
                if (i == (progressiviDaRisolvere.Length - 1)) { //'Se è l'ultima property, to return
                    return pPropertyTrovata;
                }
                // Uses the declared property type, so a property typed as a base class or
                // interface is followed on that type, not on any runtime value's type.
                pTipoAttuale = pPropertyTrovata.PropertyType;

            }
            return null;
        }



        /// <summary>
        /// True for every reference type and for Nullable&lt;T&gt;, and false for plain value types
        /// such as int.
        /// </summary>
        public static bool IsNullable(this Type pThis) {
            return !pThis.IsValueType || Nullable.GetUnderlyingType(pThis) != null;
        }
        /// <summary>
        /// Unwraps Nullable&lt;T&gt; to T and leaves non-nullable value types as they are.
        /// </summary>
        private static System.Type GetTypeIgnoraNullable(this System.Type pTipo) {
            if (IsNullable(pTipo)) {
                return Nullable.GetUnderlyingType(pTipo);
            } else {
                return pTipo;
            }
        }
        /// <summary>
        /// Delegates to CCacheDefaultType, whose code decides what the default value is.
        /// </summary>
        public static object GetDefaultValue(this System.Type pTipo) {
            return Istanza.Cache.CCacheDefaultType.GetDefault(pTipo);
        }
        /// <summary>
        /// Compares with object.Equals, so boxed values compare by value rather than by reference.
        /// </summary>
        public static bool IsDefaultValue(this System.Type pTipo, object pValore) {
            return Object.Equals(pValore, pTipo.GetDefaultValue());
        }

        /// <summary>
        /// Walks from the type up its base chain, checking at each level the type itself and then
        /// every interface it implements, and returns the first match; the result is null when no
        /// level has the event.
        /// </summary>
        public static System.Reflection.EventInfo GetEventEx(this Type type, string eventName, System.Reflection.BindingFlags bindingFlags = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance) {
            for (var currentType = type; currentType != null; currentType = currentType.BaseType) {
                var evento = currentType.GetEvent(eventName, bindingFlags);
                if (evento != null) return evento;
                var interfaces = currentType.GetInterfaces();
                foreach (var @interface in interfaces) {
                    evento = @interface.GetEvent(eventName, bindingFlags);
                    if (evento != null) return evento;
                }
            }
            return null;
        }

        /// <summary>
        /// Only string itself; char and other types are not strings.
        /// </summary>
        public static bool IsStringa(this System.Type pTipo) {
            return Type.GetTypeCode(pTipo) == TypeCode.String;
        }
        /// <summary>
        /// Any type assignable to IEnumerable except string, so arrays, lists and dictionaries
        /// count.
        /// </summary>
        public static bool IsEnumerable(this System.Type pTipo) {
            return (typeof(System.Collections.IEnumerable).IsAssignableFrom(pTipo) && pTipo != typeof(string));
        }
        /// <summary>
        /// Covers the eight integer types plus float, double and decimal, with their nullable
        /// forms; char does not count.
        /// </summary>
        public static bool IsNumerico(this System.Type pTipo) {
            return (pTipo.IsNumerico_Intero() || pTipo.IsNumerico_ConDecimali());
        }

        // ***************
        // IsDate
        // _______________
        public static bool IsDate(this System.Type type) {
            // Nullable wrappers are unwrapped first, so DateTime? and DateOnly? also count.
            var t = Nullable.GetUnderlyingType(type) ?? type;
            return t == typeof(DateTime) || t == typeof(DateOnly);
        }
        // ***************
        // IsDateOnly
        // _______________
        public static bool IsDateOnly(this System.Type type) {
            // Unlike IsDate, DateTime is excluded.
            var t = Nullable.GetUnderlyingType(type) ?? type;
            return t == typeof(DateOnly);
        }
        // ***************
        // IsDateTime
        // _______________
        public static bool IsDateTime(this System.Type type) {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            return t == typeof(DateTime);
        }
        // ***************
        // IsOrario
        // _______________
        public static bool IsOrario(this System.Type type) {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            // TimeSpan counts as a time alongside TimeOnly, with nullable forms included.
            return t == typeof(TimeOnly) || t == typeof(TimeSpan);
        }
        // ***************
        // IsNumerico_ConDecimali
        // ***************
        public static bool IsNumerico_ConDecimali(this System.Type type) {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            // float, double and decimal only, with their nullable forms.
            return t == typeof(float) || t == typeof(double) || t == typeof(decimal);
        }
        // ***************
        // IsNumerico_Intero
        // ___________________
        public static bool IsNumerico_Intero(this System.Type type) {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            // Signed and unsigned integers from 8 to 64 bits; char, nint and nuint are not
            // included.
            return t == typeof(SByte)
                   || t == typeof(Byte)
                   || t == typeof(Int16)
                   || t == typeof(UInt16)
                   || t == typeof(Int32)
                   || t == typeof(UInt32)
                   || t == typeof(Int64)
                   || t == typeof(UInt64);
        }
        // ***************
        // IsBoolean
        // _______________
        public static bool IsBoolean(this System.Type type) {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            return t == typeof(bool);
        }
        public static bool IsPrimitiveEx(this System.Type pTtipo) {
            // Unlike the Is* checks above, Nullable is not unwrapped, so int? is false; string and
            // decimal are added to the CLR primitives, which include bool, char, IntPtr and
            // UIntPtr.
            return pTtipo.IsPrimitive || pTtipo == typeof(string) || pTtipo == typeof(decimal);
        }

        public static bool IsGuid(this System.Reflection.PropertyInfo prop) {
            // Guid? properties also count, because the nullable wrapper is removed first.
            return prop.PropertyType.GetTypeIgnoraNullable() == typeof(Guid);
        }

        /// <summary>
        /// The maximum comes back boxed as its own type, so callers must cast to that exact type,
        /// as in (int)typeof(int).GetValoreMassimo(). Type.GetTypeCode returns Object for
        /// Nullable&lt;T&gt;, so int? falls to the default branch, while an enum takes its
        /// underlying type's code.
        /// </summary>
        public static object GetValoreMassimo(this System.Type pTipo) {
            switch (Type.GetTypeCode(pTipo)) {
                case TypeCode.Byte:
                    return Byte.MaxValue;
                case TypeCode.SByte:
                    return SByte.MaxValue;
                case TypeCode.Int16:
                    return Int16.MaxValue;
                case TypeCode.UInt16:
                    return UInt16.MaxValue;
                case TypeCode.Int32:
                    return Int32.MaxValue;
                case TypeCode.UInt32:
                    return UInt32.MaxValue;
                case TypeCode.Int64:
                    return Int64.MaxValue;
                case TypeCode.UInt64:
                    return UInt64.MaxValue;
                case TypeCode.Single:
                    return Single.MaxValue;
                case TypeCode.Double:
                    return Double.MaxValue;
                case TypeCode.Decimal:
                    return Decimal.MaxValue;
                case TypeCode.DateTime:
                    return DateTime.MaxValue;
                default:
                    // Se arriviamo qui, sei nei guai da qualche parte
                    Istanza.Globale.App.StopIfDebugging();
                    // Any type outside the listed codes, such as string, bool or char, returns
                    // null after StopIfDebugging.
                    return null;
            }
        }
        /// <summary>
        /// Mirror of GetValoreMassimo; for float and double, MinValue is the most negative value,
        /// not the smallest positive one.
        /// </summary>
        public static object GetValoreMinimo(this System.Type pTipo) {
            switch (Type.GetTypeCode(pTipo)) {
                case TypeCode.Byte:
                    return Byte.MinValue;
                case TypeCode.SByte:
                    return SByte.MinValue;
                case TypeCode.Int16:
                    return Int16.MinValue;
                case TypeCode.UInt16:
                    return UInt16.MinValue;
                case TypeCode.Int32:
                    return Int32.MinValue;
                case TypeCode.UInt32:
                    return UInt32.MinValue;
                case TypeCode.Int64:
                    return Int64.MinValue;
                case TypeCode.UInt64:
                    return UInt64.MinValue;
                case TypeCode.Single:
                    return Single.MinValue;
                case TypeCode.Double:
                    return Double.MinValue;
                case TypeCode.Decimal:
                    return Decimal.MinValue;
                case TypeCode.DateTime:
                    return DateTime.MinValue;
                default:
                    // Se arriviamo qui, sei nei guai da qualche parte
                    Istanza.Globale.App.StopIfDebugging();
                    return null;
            }
        }
    }

}
