using static Common.Istanza.Globale;
using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace Common.Estensioni {
    /// <summary>
    /// Extension helpers over sequences; the add helpers only act when the target is a non-generic
    /// IList at run time, so arrays and read-only sequences are skipped or rejected by that list.
    /// </summary>
    public static class CEstensioniIEnumerable {
        /// <summary>
        /// Counts any object: null or a non-enumerable gives 0; collections and arrays answer
        /// directly, other sequences are walked once to the end.
        /// </summary>
        private static int _count(object? source) {
            if (source == null) {
                return 0;
            }
            // Se l'oggetto implementa ICollection o è un array, usa la proprietà Count direttamente.
            if (source is ICollection collection) {
                return collection.Count;
            }
            if (source is Array array) {
                return array.Length;
            }
            // Per gli altri IEnumerable, itera per contare gli elementi.
            if (source is IEnumerable enumerable) {
                int count = 0;
                foreach (var _ in enumerable) {
                    count++;
                }
                return count;
            }
            // Se l'oggetto non implementa IEnumerable, restituisci 0.
            return 0;
        }

        ///<summary>Aggiunge un elemento se non nullo</summary>
        public static void AddRangeNonNullo<T>(this IEnumerable<T> pLista, IEnumerable<T>? pElementiDaAggiungere, bool pIgnoraSeGiàContenuto = true) {
            // A null source adds nothing; each element goes through the single-item rule below, so
            // nulls are dropped and duplicates skipped per element.
            if (pElementiDaAggiungere == null == false) {
                foreach (var elemento in pElementiDaAggiungere) {
                    AddNonNullo(pLista, elemento, pIgnoraSeGiàContenuto);
                }
            }
        }

        ///<summary>Aggiunge un elemento se non nullo</summary>
        public static void AddNonNullo<T>(this IEnumerable<T> pLista, T? pElementoDaAggiungere, bool pIgnoraSeGiàContenuto = true) {
            // Only IList targets can grow; any other sequence is left untouched without an error.
            if (pLista is not IList) {
                return;
            }
            if (pElementoDaAggiungere != null) {
                // With pIgnoraSeGiàContenuto true, Contains uses the element's own Equals, so
                // reference types without an override are compared by reference.
                if (!pIgnoraSeGiàContenuto || (pLista as IList).Contains(pElementoDaAggiungere) == false) {
                    (pLista as IList).Add(pElementoDaAggiungere);
                }
            }
        }
        /// <summary>
        /// Overload for nullable Guid: an empty value is ignored, a present one is unwrapped and
        /// goes through the generic rule.
        /// </summary>
        public static void AddNonNullo(this IEnumerable<Guid> pLista, Guid? pElementoDaAggiungere, bool pIgnoraSeGiàContenuto = true) {
            if (pLista is not IList) {
                return;
            }
            if (pElementoDaAggiungere.HasValue) {
                AddNonNullo(pLista, pElementoDaAggiungere.Value, pIgnoraSeGiàContenuto);
            }
        }

        ///<summary>Restituisce un oggetto random nella lista</summary>
        public static T? GetRandomItem<T>(this IEnumerable<T> pLista) {
            // The upper bound is Count - 1, so the generator's range is treated as inclusive; an
            // empty list passes (0, -1) and ElementAtOrDefault returns default for any index that
            // is out of range.
            return pLista.ElementAtOrDefault(App.RandomGenerator.GetInteger(0, pLista.Count() - 1));
        }
        ///<summary>Restituisce un oggetto random nella lista</summary>
        public static T? GetRandomItem<T>(this IEnumerable<T> pLista, IEnumerable<T>? pElementiDaEscludere) {
            var lstFiltrata = pLista;
            if (pElementiDaEscludere != null) {
                // Except also removes duplicates from the remaining items, so each distinct value
                // has the same chance of being picked.
                lstFiltrata = lstFiltrata.Except(pElementiDaEscludere);
            }
            return GetRandomItem(lstFiltrata);
        }
        ///<summary>Restituisce un oggetto random nella lista</summary>
        public static T? GetRandomItem<T>(this IEnumerable<T> pLista, T? pElementoDaEscludere) where T : class {
            // A null exclusion becomes an empty sequence, so nothing is excluded.
            var lstEsclusioni = pElementoDaEscludere.IstanziaEnumerable();
            return pLista.GetRandomItem(lstEsclusioni);
        }

        /// <summary>
        /// Restituisce il primo oggetto della lista il cui campo predefinito ha il valore indicato, 
        /// se non presente viene restituito il primo della lista (pRestituisciIlPrimoSeNonTrovato = TRUE)
        /// </summary>
        [return: MaybeNull]
        public static T GetPredefinito<T>(this IEnumerable<T> pLista, string pNomeCampoPredefinito, object pValorePredefinito, bool pRestituisciIlPrimoSeNonTrovato = true) {
            // An empty list returns default without checking the field name.
            T? risultato = default(T);
            if (pLista.Any()) {
                if (string.IsNullOrEmpty(pNomeCampoPredefinito)) {
                    throw new ArgumentException("Il nome del campo predefinito non può essere null o vuoto.", nameof(pNomeCampoPredefinito));
                }

                // The property is looked up on each element's runtime type; a missing property
                // reads as null, so a null pValorePredefinito matches elements that lack the
                // field.
                risultato = pLista.FirstOrDefault(x => object.Equals(x?.GetType().GetProperty(pNomeCampoPredefinito)?.GetValue(x, null), pValorePredefinito));
                // A match on a value-type T can't be told from default, so for structs the first
                // element may be returned even when the match was found.
                if (risultato == null && pRestituisciIlPrimoSeNonTrovato) {
                    risultato = pLista.FirstOrDefault();
                }
            }
            return risultato;
        }

        /// <summary>
        /// Restituisce l'indice della stringa corrispondente, altrimenti -1
        /// </summary>
        public static int IndexOf(this IEnumerable<string> pLista, string pValore) {
            if (pLista == null) {
                // Whether execution continues after RaiseError depends on App.Errori; if it does
                // not throw, a null list fails in the foreach.
                App.Errori.RaiseError(new ArgumentNullException(nameof(pLista)));
            }
            if (pValore == null) {
                App.Errori.RaiseError(new ArgumentNullException(nameof(pValore)));
            }
            int index = 0;
            foreach (var item in pLista) {
                // Case-insensitive ordinal match: "ABC" and "abc" give the same index; the first
                // match wins.
                if (string.Equals(item, pValore, StringComparison.OrdinalIgnoreCase)) {
                    return index;
                }
                index++;
            }

            return -1; // Elemento non trovato
        }

    }
}
