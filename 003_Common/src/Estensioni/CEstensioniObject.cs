using Common.Annotazioni;
using Common.Entità.Attributi;
using Common.Interfacce;
using Common.Istanza;
using static Common.Istanza.Globale;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;

namespace Common.Estensioni {
    /// <summary>
    /// Object helpers: comparison, property lookup along dotted paths and value access through the
    /// entity cache.
    /// </summary>
    public static class CEstensioniObject {
        ///<summary> pOggettoDaComparare(Abbonamento) == pThis(MIA_ENTITA_CHE_RAPPRESENTA_DATETIME)</summary>
        ///<param name="pOggettoDaComparare">Es Abbonamento.DataScadenza</param>
        public static RisultatoComparazione Compara(this Object pThis, object pOggettoDaComparare) {
            // pThis must implement IComparable; otherwise the cast gives null and the call throws.
            int risultato = (pThis as IComparable)!.CompareTo(pOggettoDaComparare);
            if( risultato < 0) { return RisultatoComparazione.Minore; }
            if (risultato > 0) { return RisultatoComparazione.Maggiore; }
            return RisultatoComparazione.Uguale;
        }


        /// <summary>
        /// Restituisce la proprietà dell'entità il cui valore è uguale al valore specificato.
        /// </summary>
        /// <param name="entita">L'oggetto entità da esaminare.</param>
        /// <param name="valore">Il valore da cercare tra le proprietà dell'entità.</param>
        /// <returns>Un oggetto PropertyInfo che rappresenta la proprietà che corrisponde al valore; null se nessuna proprietà ha quel valore.</returns>
        public static PropertyInfo? GetPropertyOfThisValue<T>(this object entita, T valore, BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance) {
            var tipoEntita = entita.GetType();
            var tipoValore = typeof(T);

            // The first assignable property whose value is equal (by Equals) wins.
            return tipoEntita.GetProperties(bindingFlags)
                             .Where(pi => tipoValore.IsAssignableFrom(pi.PropertyType))
                             .FirstOrDefault(pi => Equals(pi.GetValue(entita), valore));
        }

        public static bool IsCompreso(this Object pThis, Object pMinimo, Object pMassimo) {
            // With both bounds null the range is open; if only one is null, CompareTo decides how
            // null compares.
            if(pMinimo == null && pMassimo == null) { return true; }
            // Inclusive bounds: a value equal to either end counts as in range.
            if(pThis.Compara(pMinimo) != RisultatoComparazione.Minore && pThis.Compara(pMassimo) != RisultatoComparazione.Maggiore) { return true; }
            return false;
        }

        public static void SetPropertyValue(this Object pOggetto, string pNomeProprietà, object? pValoreDaAssegnare) {
            PropertyInfo? p_Proprietà = pOggetto.GetPropertyEx(pNomeProprietà, out object? pOggettoConLaProprietà);
            // A path that does not resolve sets nothing and raises no error.
            p_Proprietà?.SetValue(pOggettoConLaProprietà, pValoreDaAssegnare);
        }
        /// <summary>
        /// Restituisce l'oggetto che contiene la propietà. Se la proprietà non esiste viene restituito null.
        /// </summary>
        /// <param name="pOggetto">Entità di Primo Livello</param>
        /// <param name="pNomeProprietà">Il nome della proprietà da cercare anche nella gerarchia, es: "Comune.Geo_Nazione.Nome</param>
        /// <param name="pOggettoConLaProprietà">Restituisce il pOggetto, se il parametro pNomeProprietà non contiene un punto, e restituisce il sotto oggetto se c'è la gerarchia</param>
        public static PropertyInfo? GetPropertyEx(this Object pOggetto, string pNomeProprietà, out object? pOggettoConLaProprietà) {
            //Primo pOggetto con la proprietà è il primo parametro
            pOggettoConLaProprietà = pOggetto;


            //Estraggo il tipo per esaminare la prima proprietà
            Type? tipoEntita = pOggetto.GetType();
            // Tracks the instance along the path; after a null link it stays null while types
            // still come from PropertyType.
            object? oggettoCorrente = pOggetto;
            PropertyInfo? proprietà;
            //L'oggetto cache serve per cachare le proprietà this.GetCacheCampo(nomeProprietà)
            Istanza.Cache.CCacheEntità oggettoCache = App.GestoreCache.GetCacheEntità(tipoEntita);

            //Esploro la gerarchia delle proprietà
            //Comune.Geo_Nazione.Codice

            string[] lstGerarchia = pNomeProprietà.Split(".");
            for (int i = 0; i < lstGerarchia.Length; i++) {
                //Se sono annidate devo spostare il tipoEntita sulla proprietà che si sta estraendo e da qui vado avanti ricorsivamente
                if (oggettoCache.TipoEntità != tipoEntita) {
                    // The cache is switched whenever the type changes at a nested level, so each
                    // segment is read from its own type's cache.
                    oggettoCache = App.GestoreCache.GetCacheEntità(tipoEntita);
                }

                string nomeProprieta = lstGerarchia[i];
                proprietà = oggettoCache.GetCacheCampo(nomeProprieta)?.Proprietà;
                //se non esiste la proprietà allora restituisco NULL (rimane il primo oggetto)
                // An unknown name has no cache entry, so "?." gives null for it too.
                if(proprietà == null) {
                    // A missing segment returns null, and the out value is the object reached so
                    // far.
                    pOggettoConLaProprietà = oggettoCorrente;
                    return null;
                }
                //se la proprietà esiste ed è l'ultima aggiorno l'istanza dell'oggetto
                //Ps uso sempre la stessa perchè ho solo n proprietà che sono l'ultima nel nome.
                if (i == lstGerarchia.Length - 1) {
                    // For "Comune.Geo_Nazione.Nome" the out value is the Geo_Nazione instance that
                    // owns Nome, not the root.
                    pOggettoConLaProprietà = oggettoCorrente;
                    return proprietà;
                } else {
                    //se non sono alla fine estraggo il valore della proprietà
                    if(oggettoCorrente != null) {
                        oggettoCorrente = proprietà.GetValue(oggettoCorrente);
                    }
                    // The runtime type is used when a value exists, so properties of derived types
                    // are found; otherwise the declared type is used.
                    tipoEntita = oggettoCorrente?.GetType() ?? proprietà.PropertyType;
                }
            }
            pOggettoConLaProprietà = oggettoCorrente;
            return null;
        }

        /// <summary>
        /// Restituisce la proprietà, anche nella gerarchia. Se la proprietà non esiste viene restituito null.
        /// </summary>
        /// <param name="pOggetto">Entità di Primo Livello</param>
        /// <param name="pNomeProprietà">Il nome della proprietà da cercare anche nella gerarchia, es: "Comune.Geo_Nazione.Nome</param>
        public static PropertyInfo? GetPropertyEx(this Object pOggetto, string pNomeProprietà) {
            // Same lookup, with the owning object discarded.
            return GetPropertyEx(pOggetto, pNomeProprietà, out object? pOggettoConLaProprietà);
        }


        public static object? GetPropertyValue(this Object pThis, string pNomeProprieta) {
            PropertyInfo? proprieta = pThis.GetPropertyEx(pNomeProprieta, out object? pOggettoConLaProprietà);
            // A missing path or a null owner object gives null.
            if (pOggettoConLaProprietà == null && proprieta?.GetMethod?.IsStatic != true) { return null; }
            return proprieta?.GetValue(pOggettoConLaProprietà);
        }

        public static bool IsPotenzialmenteVisibile(this object pItem) {
            App.StopIfDebugging();
            return false;
        }
        public static bool IsAttualmenteVisibile(this object pItem) {
            App.StopIfDebugging();
            return false;
        }

        public static IEnumerable<T> IstanziaEnumerable<T>(this T pOggetto) where T : class {
            // A null object gives an empty sequence; otherwise a single item.
            if (pOggetto == null == false) {
                //per estrarre on elemento purtroppo bisogna fare un foreach
                foreach (var item in pOggetto.IstanziaList()) {
                    yield return item;
                }
            }
        }

        public static List<T> IstanziaList<T>(this T pOggetto) where T : class {
            return new List<T>() { pOggetto };
        }

        /// <summary>
        /// Values match the sign of CompareTo.
        /// </summary>
        public enum RisultatoComparazione {
            Minore = -1,
            Uguale = 0,
            Maggiore = 1
        }
    }
}
