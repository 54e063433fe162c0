/*
 * Extensions for lists of CBaseConCampi items: finding neighbours by equality, renumbering Ordine
 * by position, building a bounded joined summary with a "(+ n)" suffix, and extracting ids or
 * property values by name. The generic GetStringa reads each item's field through GetValoriCampo,
 * which uses GetPropertyValue reflection, then hands the strings to the string overload for
 * joining and truncation.
 */
using Common.Entità;
using static Common.Istanza.Globale;
using Common.Utility;

namespace Common.Estensioni {
    public static class CEstensioniList {
        public static T? GetNext<T>(this List<T> pLista, int pIndice) where T : CBaseConCampi {
            if (pIndice < 0 || pIndice >= pLista.Count) {
                return null;
            }

            // The lookup goes by the item, not the index, so with duplicates equal by Equals, the
            // successor of the first equal item is returned rather than the item at pIndice + 1.
            return pLista.GetNext(pLista[pIndice]);
        }
        public static T? GetNext<T>(this List<T> pLista, T pItem) where T : CBaseConCampi {
            // SkipWhile stops at the first item equal to pItem and Skip(1) drops it: for [A,B,C],
            // B gives C, while C or a missing item gives default.
            return pLista.SkipWhile(x => !x.Equals(pItem)).Skip(1).FirstOrDefault();
        }
        public static T? GetPrevious<T>(this List<T> pLista, int pIndice) where T : CBaseConCampi {
            if (pIndice < 0 || pIndice >= pLista.Count) {
                // Unlike GetNext, an out-of-range index here yields the last item, or null for an
                // empty list.
                return pLista.LastOrDefault();
            }

            return pLista.GetPrevious(pLista[pIndice]);
        }
        public static T? GetPrevious<T>(this List<T> pLista, T pItem) where T : CBaseConCampi {
            // The copy keeps Reverse from reordering the caller's list; the next item in reversed
            // order is the previous one, so for [A,B,C], B gives A and A gives null.
            var lstReverse = pLista.ToList();
            lstReverse.Reverse();
            return lstReverse.GetNext(pItem);
        }

        public static void RiassegnaOrdine<T>(this List<T> pLista) where T : CBaseConCampi {
            var counter = 0;
            for (int i = 0; i < pLista.Count; i++) {
                // Ordine becomes the zero-based list position, overwriting any earlier values.
                pLista[i].Ordine = counter;
                counter++;
            }
        }
        public static string GetStringa<T>(this IEnumerable<T> pElementi, string pNomeCampo = "", string pConcatenaCon = ", ", int pNumeroMassimoElementi = 0, string? pDicituraSingolare = null, string? pDicituraPlurale = null) where T : CBaseConCampi, new() {
            string? dicituraSingolare = pDicituraSingolare;
            string? dicituraPlurale = pDicituraPlurale;
            string nomeCampo = pNomeCampo;
            // The new instance only supplies default class names, and nameof yields the literal
            // name "ToStringNoDebug", which GetValoriCampo then reads by reflection.
            var item = new T();
            if (string.IsNullOrEmpty(dicituraSingolare)) {
                dicituraSingolare = item.GetNomeClasse_Singolare;
            }
            if (string.IsNullOrEmpty(dicituraPlurale)) {
                dicituraPlurale = item.GetNomeClasse_Plurale;
            }
            if (string.IsNullOrEmpty(nomeCampo)) {
                nomeCampo = nameof(item.ToStringNoDebug);
            }
            return pElementi.GetValoriCampo(nomeCampo).Select(x => x.ToString()!).GetStringa(pConcatenaCon, pNumeroMassimoElementi, dicituraSingolare, dicituraPlurale);
        }
        public static string GetStringa(this IEnumerable<string> pElementi, string pConcatenaCon = ", ", int pNumeroMassimoElementi = 0, string? pDicituraSingolare = null, string? pDicituraPlurale = null) {
            // Count, Join and the second Count each enumerate the source, so a lazy sequence is
            // evaluated several times.
            int numeroTotaleElementi = pElementi.Count();
            IEnumerable<string> lstDaPrendere = pElementi;
            if (pNumeroMassimoElementi > 0) {
                lstDaPrendere = pElementi.Take(pNumeroMassimoElementi);
            }
            string stringa = string.Join(pConcatenaCon, lstDaPrendere);
            // What remains is the number of hidden items: with 5 items and a maximum of 3, two are
            // left for the suffix; a maximum of 0 or less shows all items and adds no suffix.
            numeroTotaleElementi -= lstDaPrendere.Count();
            if(numeroTotaleElementi > 0) {
                stringa += " (+ " + numeroTotaleElementi.SingolarePlurale(pDicituraSingolare ?? " altro elemento", pDicituraPlurale ?? "altri elementi") + ")";
            }
            return stringa;
        }
        public static List<Guid> GetID(this IEnumerable<CBaseConCampi> pElementi) {
            return (from x in pElementi select x.id).ToList();
        }
        public static List<string> GetValoriCampo(this IEnumerable<CBaseConCampi> pElementi, string pNomeCampo) {
            List<string> risultato = new();
            if (string.IsNullOrEmpty(pNomeCampo)) {
                // An empty field name yields an empty list rather than an error.
                App.StopIfDebugging();
                return risultato;
            }
            foreach (var elemento in pElementi) {
                // A missing property or a null value gives an empty string.
                string valore = elemento.GetPropertyValue(pNomeCampo)?.ToString() ?? string.Empty;
                risultato.Add(valore);
            }
            return risultato;
        }

        ///<summary>Aggiunge un elemento se non nullo</summary>
        public static void AddRangeNonNullo<T>(this List<T> pLista, IEnumerable<T>? pElementiDaAggiungere, bool pIgnoraSeGiàContenuto = true) {
            if (CUtilityCommon.IEnumerable_IsEmpty<T>(pElementiDaAggiungere) == false) {
                if (pIgnoraSeGiàContenuto == false) {
                    pLista.AddRange(pElementiDaAggiungere);
                } else {
                    // Contains checks only pLista, which changes only at the end, so duplicates
                    // inside the incoming sequence are all added: a source [X,X] with X absent
                    // adds X twice.
                    List<T> elementiDaAggiungere = new();

                    foreach (var elemento in pElementiDaAggiungere) {
                        if (pLista.Contains(elemento) == false) {
                            elementiDaAggiungere.Add(elemento);
                        }
                    }
                    if(elementiDaAggiungere.Any()) {
                        pLista.AddRange(elementiDaAggiungere);
                    }
                }
            }
        }

    }
}
