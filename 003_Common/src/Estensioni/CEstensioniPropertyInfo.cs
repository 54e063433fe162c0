using Common.Annotazioni;
using Common.Entità;
using Common.Entità.Attributi;
using static Common.Istanza.Globale;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;

namespace Common.Estensioni {
    /// <summary>
    /// Reflection helpers for property types, cached attributes and formatting.
    /// </summary>
    public static class CEstensioniPropertyInfo {

        /// <summary>
        /// With None=0, Single=1, Collection=2, All=3, All holds both flags.
        /// </summary>
        [Flags]
        public enum SearchScope { 
            None,
            Single,
            Collection,
            All
        }
        /// <summary>
        /// Verifica se la proprietà è del tipo specificato o se è una collezione del tipo specificato.
        /// Supporta:
        /// <list type="bullet">
        /// <item><description>Il confronto diretto se il tipo di pProprieta.PropertyType è assignable a tipoRiferimento.</description></item>
        /// <item><description>Il caso in cui la proprietà sia una lista di tipo List&lt;tipoRiferimento&gt;.</description></item>
        /// <item>
        /// <description>Il caso in cui la proprietà sia un array il cui elemento è del tipo (o di un tipo derivato) di tipoRiferimento.</description>
        /// </item>
        /// </list>
        /// </summary>
        /// <param name="pProprieta">La proprietà da verificare.</param>
        /// <param name="pTipi">I tipi da confrontare.</param>
        /// <returns>True se la proprietà è del tipo richiesto o una collezione contenente quel tipo; altrimenti false.</returns>
        public static bool IsOfTypesTest(this PropertyInfo? pProprieta, SearchScope scope, params Type[] pTipi) {
            //Se la proprieta è null o non ci sono tipi di riferimento, restituisci false
            if (pProprieta == null || pTipi == null || pTipi.Length == 0 || scope == SearchScope.None)
                return false;

            //estraggo il tipo della proprietà per fare i confronti
            var statoTipoProprieta = pProprieta.PropertyType;

            // Types are tried in order; the first match in any enabled scope returns true.
            foreach (var type in pTipi) {
                //Test1: Relazione singola es.: CAccount.ProprietàX: CRuolo
                bool testRelazionePrincipaleSingola = MatchTipo(statoTipoProprieta, type);
                if (scope.HasFlag(SearchScope.Single) && testRelazionePrincipaleSingola) {
                    return true;
                }

                //se la proprietà stessa non è di tipo string
                //Test2: Relazione Multipla
                if (scope.HasFlag(SearchScope.Collection) && statoTipoProprieta != typeof(string)) {
                    //2.1 (CAccount.ProprietàX: Array) verifica se il tipo della proprietà è un array di CAccount
                    if (statoTipoProprieta.IsArray) {
                        if (MatchTipo(statoTipoProprieta.GetElementType()!, type)) {
                            return true;
                        }
                        // For arrays the generic branch is pointless, so the next type is tried.
                        continue; //vado avanti col prossimo
                    }
                    //2.2 (CAccount.ProprietàX: lista oppure IEnumerable) controlla se il tipo generico dell'IEnumerable corrisponde al tipo cercato
                    if (statoTipoProprieta.IsGenericType) {
                        // Uses the first IEnumerable<> interface; a type that enumerates more than
                        // one element type is tested only against that first one.
                        var tipoEnumerabile = statoTipoProprieta.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
                        if (tipoEnumerabile != null) {
                            var elementType = tipoEnumerabile.GetGenericArguments()[0];
                            if (MatchTipo(elementType, type)) {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Determina se un tipo corrisponde (assignable) oppure, per tipi generici, corrisponde alla definizione del tipo fornito.
        /// </summary>
        /// <param name="pTipoDaControllare">Il tipo da verificare (ad esempio, il tipo di una proprietà).</param>
        /// <param name="pTipoTarget">
        /// Il tipo di riferimento. Se rappresenta un tipo generico aperto (ad esempio, typeof(List&lt;&gt;)),
        /// la verifica avverrà solo se pTipoDaControllare è un tipo generico con la stessa definizione.
        /// Altrimenti, ad esempio per typeof(CRuolo), viene utilizzata una verifica in modalità "assignable to"
        /// per supportare anche la compatibilità con tipi derivati.
        /// </param>
        /// <returns>true se pTipoDaControllare corrisponde a pTipoTarget, altrimenti false.</returns>
        private static bool MatchTipo(Type pTipoDaControllare, Type pTipoTarget) {
            // The element type of an array can be null, so this guard covers it.
            if (pTipoDaControllare == null)
                return false;
            //verifica se il tipo target è un tipo generico aperto (ad esempio, typeof(List<>))
            if (pTipoTarget.IsGenericTypeDefinition) {
                //verifica se il tipo da controllare è un tipo generico con la stessa definizione
                return pTipoDaControllare.IsGenericType && pTipoDaControllare.GetGenericTypeDefinition() == pTipoTarget;
            } else {
                return pTipoTarget.IsAssignableFrom(pTipoDaControllare);
            }
        }

        public static bool IsType(this PropertyInfo pProprietà, List<Type> pTipi) {
            if (pTipi == null) {
                return false;
            }
            // The direct type is tried first; otherwise List<X> also matches when X is assignable,
            // for example List<CCase> against CCase.
            if (pTipi.Any(t => t.IsAssignableFrom(pProprietà.PropertyType) == true)) {
                return true;
            } else {
                //La proprietà aveva un valore es:System.Collections.Generic.List`1[Common.Entità.N_Elementi.CTestCompletiImmagini]
                //li scorro e vedo se i tipi sono assegnabili
                if (pProprietà.PropertyType.IsGenericType) {
                    //se la lista è List<CCase> ma il tipo passato è CCaseFR.
                    if (pProprietà.PropertyType.GetGenericTypeDefinition() == typeof(List<>) ) {
                        if (pTipi.Any(t => t.IsAssignableFrom(pProprietà.PropertyType.GetGenericArguments()[0]) == true)) {
                            return true;
                        }
                    }  
                }
            }
            return false;
        }
        public static bool IsType(this PropertyInfo pProprietà, Type pTipo) {
            return pProprietà.IsType(new List<Type>() { pTipo });
        }


        public static T? GetCacheCampo<T>(this PropertyInfo pThis) where T : Istanza.Cache.CCacheCampo {
            //NON SERVE CONTROLLARE IL TIPO PERCHE' RITORNA NULL SE IL CAST NON VIENE
            return App.GestoreCache.GetCacheEntità(pThis.ReflectedType!).GetCacheCampo(pThis.Name) as T;
        }
        public static Istanza.Cache.CCacheCampo? GetCacheCampo(this PropertyInfo pThis) {
            return pThis.GetCacheCampo<Istanza.Cache.CCacheCampo>();
        }
        public static string PulisciNome(this PropertyInfo pProprietà, bool pInizialeMaiuscola) {
            string nome = pProprietà.Name;
            nome = nome.Replace("_", " ");
            if (pInizialeMaiuscola) {
                // An empty name would throw on the slice.
                nome = nome[..1].ToUpper() + nome[1..];
            }

            return nome;
        }
        public static object? FormattaValore(this PropertyInfo pProprietà, object? pValore, string pFormatString) {
            object? valoreProprietà = pValore;

            if (string.IsNullOrEmpty(pFormatString) == false) {
                // With a format string, the value is passed as it is, so numeric and date format
                // specifiers apply; a null value gives empty text.
                valoreProprietà = string.Format(pFormatString, valoreProprietà);
            }
            return valoreProprietà;
        }
        public static string GetDescrizione(this PropertyInfo pProprietà) {
            CAnnotazioneInformazioni? annotazione = pProprietà.GetCustomAttributes<CAnnotazioneInformazioni>().FirstOrDefault();
            if (annotazione != null) {
                return annotazione.Descrizione;
            }

            // With no information annotation, the cleaned name is shown: "data_nascita" becomes
            // "Data nascita".
            return pProprietà.PulisciNome(true);
        }
        public static bool IsSolaLettura(this PropertyInfo pProprietà) {
            return pProprietà.CanWrite == false;
        }
        public static bool IsRicaricabile(this PropertyInfo pProprietà, IEnumerable<Attribute> pCustomAttributes) {
            if (pCustomAttributes != null) {
                // A parent link or CIgnoraSuRicarica blocks reload; with no attributes it is
                // reloadable.
                if (pProprietà.RappresentaIlPadre(pCustomAttributes)) {
                    return false;
                }
                if (pCustomAttributes.OfType<CIgnoraSuRicarica>().Any()) {
                    return false;
                }
            }
            return true;
        }
        public static bool IsRicaricabile(this PropertyInfo pProprietà) {
            return pProprietà.IsRicaricabile(pProprietà.GetCacheCampo().CustomAttributes);
        }
        public static bool RappresentaIlPadre(this PropertyInfo pProprietà, IEnumerable<Attribute> pCustomAttributes) {
            return pCustomAttributes != null && pCustomAttributes.OfType<CRappresentaPadre>().Any();
        }
        public static bool RappresentaIlPadre(this PropertyInfo pProprietà) {
            return pProprietà.RappresentaIlPadre(pProprietà.GetCacheCampo().CustomAttributes);
        }
        public static bool IsValidabile(this PropertyInfo pProprietà, IEnumerable<Attribute> pCustomAttributes) {
            if (pCustomAttributes != null) {
                // Order matters: CValidabile wins over all exclusions, including read-only and
                // parent links.
                if (pCustomAttributes.OfType<CValidabile>().Any()) {
                    return true;
                }
                if (pCustomAttributes.OfType<CNonValidabile>().Any()) {
                    return false;
                }
                if (pCustomAttributes.OfType<NotMappedAttribute>().Any()) {
                    return false;
                }
                if (pProprietà.IsSolaLettura()) {
                    return false;
                }
                if (pProprietà.RappresentaIlPadre(pCustomAttributes)) {
                    return false;
                }
            }
            // With null attributes, read-only and parent properties are also treated as
            // validatable.
            return true;
        }
        public static bool IsEnumerable(this PropertyInfo pProprietà) {
            return pProprietà.PropertyType.IsEnumerable();
        }
        public static bool IsValidabile(this PropertyInfo pProprietà) {
            return pProprietà.IsValidabile(pProprietà.GetCacheCampo().CustomAttributes);
        }
        public static bool IsRequired(this PropertyInfo pProprietà, IEnumerable<Attribute> pCustomAttributes) {
            if (pCustomAttributes != null) {
                // Reads attributes from the cache, not the list passed in, which only acts as an
                // on/off switch when null.
                if (pProprietà.GetCacheCampo()!.CustomAttributes.OfType<RequiredAttribute>().Any()) {
                    return true;
                }
                if (pProprietà.GetCacheCampo()!.CustomAttributes.OfType<NotDefaultValueAttribute>().Any()) {
                    App.StopIfDebugging();
                    return true;
                }
            }
            return false;
        }
        public static bool IsRequired(this PropertyInfo pProprietà) {
            return pProprietà.IsRequired(pProprietà.GetCacheCampo().CustomAttributes);
        }

        /// <summary>
        /// Reads a column type such as "decimal(18,2)": the first number goes into the first item
        /// of the tuple, the second into the second item, whatever the tuple names say.
        /// </summary>
        public static (int? Scala, int? Precisione)? PropertyInfo_ScalaEPrecisione(this PropertyInfo pProprietà) {
            ColumnAttribute? colonna = pProprietà.GetCustomAttribute<ColumnAttribute>();
            if (colonna != null) {
                var typeName = colonna.TypeName;

                if (typeName != null && typeName.Contains("(") && typeName.Contains(")")) {
                    // Only the text between the first pair of parentheses is read.
                    var precisioneScala = typeName.Split('(', ')')[1].Split(',');
                    if (precisioneScala.Length > 1 && int.TryParse(precisioneScala[0], out int precisione) && int.TryParse(precisioneScala[1], out int scala)) {
                        return (precisione, scala);
                    }
                }
            }
            return null;
        }
        public static int? PropertyInfo_Precisione(this PropertyInfo pProprietà) {
            var pScalaEPrecisione = pProprietà.PropertyInfo_ScalaEPrecisione();
            int? precisione = null;
            if (pScalaEPrecisione.HasValue && (pScalaEPrecisione.Value.Item1 != null || pScalaEPrecisione.Value.Item2 != null)) {
                var value = pScalaEPrecisione.Value;
                // Returns the second parsed number, so "decimal(18,2)" gives 2.
                precisione = value.Item2;
            }
            return precisione;
        }


        ///<summary>Test that the property type matches a given type</summary>
        public static bool IsValoreCompatible(this PropertyInfo proprietà, object? value) {
            if (proprietà == null)
                throw new ArgumentNullException(nameof(proprietà));

            Type propertyType = proprietà.PropertyType;
            // Nullable<int> is checked as int.
            Type actualType = Nullable.GetUnderlyingType(propertyType) ?? propertyType;

            // Gestione per null
            if (value == null) {
                // null è accettabile se:
                // - il tipo della proprietà non è un valore (quindi nullable)
                // - oppure è nullable<T>
                return !actualType.IsValueType || Nullable.GetUnderlyingType(propertyType) != null;
            }

            // Confronto diretto
            if (actualType.IsInstanceOfType(value))
                return true;

            // Consenti conversione come int -> long, float -> double, ecc.
            try {
                // Convertible values count as compatible: "12" for an int property is true, "abc"
                // is false.
                Convert.ChangeType(value, actualType);
                return true;
            } catch {
                return false;
            }
        }
    }
}
