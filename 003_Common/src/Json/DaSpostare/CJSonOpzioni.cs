/*
 * Owns a set of JSON export settings: serializer options whose converter factory points back to
 * the owning object, and a dictionary from entity type to that entity's formatting rules. Rules
 * are fetched or created by entity type and property type. Hiding, showing or formatting a
 * property creates its entry when it is missing. The property type picks the formatter class, and
 * dynamic dispatch on a sample value supplies the generic argument. CJSonOpzioni starts from
 * copies of the global default rules and builds options tied to itself.
 */
using System.Text.Json;
using System.Text.Json.Serialization;


namespace Common.Json.DaSpostare
{

    public class CJSonOpzioniDefault(): IJSonFormattazione
    {

        /// <summary>
        /// Assigned by Globale's static constructor for the defaults and by the CJSonOpzioni
        /// constructor. EsportaJson falls back on it.
        /// </summary>
        public JsonSerializerOptions OpzioniEsportazione { get; set; }

        

        /// <summary>
        /// Each value is expected to be the CFormatterInfoEntità&lt;T&gt; for its key T, because
        /// GetFormattatoreEntità casts it that way.
        /// </summary>
        public Dictionary<Type, CFormatterInfo> FormattatoriJson { get; set; } = [];

        /// <summary>
        /// Each call builds new options with a new factory whose RichiestoDa is this object, so
        /// converters made through them receive this object's rules.
        /// </summary>
        public JsonSerializerOptions IstanzaJsonSerializerOptions(){

            JsonSerializerOptions opzioniJson = new JsonSerializerOptions
            {

                WriteIndented = true,
                Converters = { new CClasseJsonConverterFactory(){ RichiestoDa = this } },
                Encoder = Globale.EncodersCaratteriItaliani,
                ReferenceHandler = ReferenceHandler.IgnoreCycles,
                TypeInfoResolver = Globale.ResolverPolimorfismo
            };

            return opzioniJson;
        }

        /// <summary>
        /// Produces a sample value only so that its runtime type can drive dynamic dispatch. It
        /// returns null for abstract types, a default instance for value types, empty text for
        /// string, and a new instance from the parameterless constructor for other classes.
        /// </summary>
        private static  object? GetDefaultValue(Type pTipo)
        {
            if (pTipo.IsAbstract)
                return null;

            if (pTipo.IsValueType)
                return Activator.CreateInstance(pTipo);

            if (pTipo == typeof(string))
                return string.Empty;

            if (pTipo.IsSubclassOf(typeof(CBaseOld)))
                return Activator.CreateInstance(pTipo);

            if (pTipo.IsGenericEnumerable() && pTipo.GetGenericArguments()[0].IsSubclassOf(typeof(CBaseOld)))
                return Activator.CreateInstance(pTipo);

            if (pTipo.IsSubclassOf(typeof(object)))
                return Activator.CreateInstance(pTipo);

            return null;
        }

        /// <summary>
        /// When no options are passed, this object's OpzioniEsportazione is used.
        /// </summary>
        public string EsportaJson(object? pOggettoDaSerializzare, JsonSerializerOptions? pOpzioniEsportazione = null)
        {
            JsonSerializerOptions? opzioniJson = pOpzioniEsportazione ?? this.OpzioniEsportazione;

            return JsonSerializer.Serialize(pOggettoDaSerializzare, opzioniJson);
        }

        /// <summary>
        /// Types that no arm matches, such as a value type other than DateOnly, int or bool, give
        /// null. For example, a List&lt;T&gt; of a CBaseOld subclass gets a new list from
        /// GetDefaultValue, and dynamic dispatch then makes a
        /// CFormatterInfoProprietàLista&lt;List&lt;T&gt;&gt;.
        /// </summary>
        public CFormatterInfoProprietà? IstanziaFormattatoreProprietà<T>()
        {
            Type checkType = typeof(T);

            // Arms are tested in order: abstract types are caught first, and the enumerable check
            // comes before the CBaseOld and generic class checks, so a collection of CBaseOld never
            // falls into the class arm.
            return checkType switch
            {
                _ when checkType.IsAbstract => new CFormatterInfoProprietà<T>(),
                _ when checkType == typeof(DateOnly) => new CFormatterInfoProprietàDateOnly(),
                _ when checkType == typeof(string) => new CFormatterInfoProprietàStringa(),
                _ when checkType == typeof(int) => new CFormatterInfoProprietà<int>(),
                _ when checkType == typeof(bool) => new CFormatterInfoProprietàBool(),
                _ when checkType.IsGenericEnumerable() && typeof(CBaseOld).IsAssignableFrom(checkType.GetGenericArguments()[0]) => IstanziaFormattatoreProprietàLista((dynamic)GetDefaultValue(checkType)),
                _ when checkType == typeof(CBaseOld) || (checkType.IsSubclassOf(typeof(CBaseOld))) => IstanziaFormattatoreProprietàCBase((dynamic)GetDefaultValue(checkType)),
                _ when checkType.IsClass => IstanziaFormattatoreProprietàClasse((dynamic)GetDefaultValue(checkType)),
                _ => null
            };
        }
        /// <summary>
        /// Here and in the two methods below, Value is never read; its runtime type only fixes T.
        /// </summary>
        public CFormatterInfoProprietà IstanziaFormattatoreProprietàClasse<T>(T Value) where T: class
        {
            return new CFormatterInfoProprietà<T>();
        }

        public CFormatterInfoProprietà IstanziaFormattatoreProprietàCBase<T>(T Value) where T: CBaseOld?
        {
            return new CFormatterInfoProprietàCBase<T>();
        }

        public CFormatterInfoProprietà IstanziaFormattatoreProprietàLista<T>(T Value) where T:IEnumerable<CBaseOld?>?
        {
            return new CFormatterInfoProprietàLista<T>();
        }

        /// <summary>
        /// A missing entry is created empty and registered only when pCreaSeMancante is true;
        /// otherwise the result is null.
        /// </summary>
        public CFormatterInfoEntità<T>? GetFormattatoreEntità<T>(bool pCreaSeMancante)
        {
            CFormatterInfo? retVal = null;

            FormattatoriJson.TryGetValue(typeof(T), out retVal);

            if (retVal == null & pCreaSeMancante)
            {
                retVal = new CFormatterInfoEntità<T>();
                FormattatoriJson.Add(typeof(T), retVal);
            }

            return (CFormatterInfoEntità<T>?)retVal;

        }

        /// <summary>
        /// Walks from TEntità up its base classes, stopping before object, and returns the first
        /// formatter whose name equals the property's name. For a class derived from CBaseOld, it
        /// tries that class and then CBaseOld. With pCreaSeMancante true, an empty entity entry is
        /// created at each level visited. The match is by name only, whatever the formatter's value
        /// type.
        /// </summary>
        public CFormatterInfoProprietà? GetFormattatoreProprietà<TEntità>(System.Reflection.PropertyInfo pProprietà, bool pCreaSeMancante = true, bool pCercaAnchePerType = true)
        {

            CFormatterInfoProprietà? retVal = null;

            Type currentEntityType = typeof(TEntità);

            while (retVal == null && currentEntityType != typeof(object))
            {
                // The entity type is known only at run time, so the generic method is closed over
                // it through reflection.
                dynamic? formattatoreEntità = GetType().GetMethod("GetFormattatoreEntità")!
                                        .MakeGenericMethod(currentEntityType)
                                        .Invoke(this, [pCreaSeMancante]);

                if (formattatoreEntità != null)
                {
                    Type currentPropertyType = pProprietà.PropertyType;

                    while (retVal == null && currentPropertyType != null && currentPropertyType != typeof(object))
                    {
                        retVal = ((CFormatterInfo?)formattatoreEntità).GetListaFormatters().FirstOrDefault(x => x.NomeProprietà == pProprietà.Name);
                        currentPropertyType = currentPropertyType.BaseType!;
                    }
                }

                currentEntityType = currentEntityType.BaseType!;
            }

            return retVal;

        }
        public CFormatterInfoProprietà<TProprietà>? GetFormattatoreProprietà<TEntità, TProprietà>(string pNomeProprietà = "", bool pCreaSeMancante = true)
        {
            // With pCreaSeMancante false and no entity registered the result is null.
            return GetFormattatoreEntità<TEntità>(pCreaSeMancante)?
                .GetFormattatoreProprietà<TProprietà>(pNomeProprietà, pCreaSeMancante);
        }

        /// <summary>
        /// Creates the formatter when it is missing and then sets its format. For a bool formatter,
        /// this also parses the two words.
        /// </summary>
        public CFormatterInfoProprietà<TProprietà> AggiungiFormattatoreProprietà<TEntità, TProprietà>(string pFormato, string pNomeProprietà = "")
        {
            CFormatterInfoProprietà<TProprietà> retVal = GetFormattatoreProprietà<TEntità, TProprietà>(pNomeProprietà, true)!;
            retVal.Formato = pFormato;

            return retVal;
        }

        public void RimuoviFormattatoreProprietà<TEntità, TProprietà>(string pNomeProprietà = "")
        {
            // Passing false means that removing from an entity with no rules creates nothing.
            CFormatterInfoEntità<TEntità>? entità = GetFormattatoreEntità<TEntità>(false);
            if (entità != null)
                entità.RimuoviFormattatoreProprietà<TProprietà>(pNomeProprietà);
        }

        public CFormatterInfoProprietà<TProprietà>? NascondiProprietà<TEntità, TProprietà>(string pNomeProprietà= "")
        {
            // Hiding a property that was never configured registers a new formatter for it.
            CFormatterInfoProprietà<TProprietà>? retVal = GetFormattatoreProprietà<TEntità, TProprietà>(pNomeProprietà, true);
            retVal.Visibilità = EVisibilità.Nascosta;
            return retVal;
        }

        /// <summary>
        /// The two arguments are never read. They only let the compiler infer TEntità and
        /// TProprietà.
        /// </summary>
        public CFormatterInfoProprietà<TProprietà>? NascondiProprietà<TEntità, TProprietà>(TEntità pEntità, TProprietà? pTipoProprietà, string pNomeProprietà= "")
        {
            return NascondiProprietà<TEntità, TProprietà>(pNomeProprietà);
        }

        public CFormatterInfoProprietà<TProprietà>? MostraProprietà<TEntità, TProprietà>(string pNomeProprietà= "")
        {
            // Like hiding, showing creates the formatter when it is missing.
            CFormatterInfoProprietà<TProprietà>? retVal = GetFormattatoreProprietà<TEntità, TProprietà>(pNomeProprietà, true);
            retVal.Visibilità = EVisibilità.Visibile;
            return retVal;
        }
    }

    public class CJSonOpzioni: CJSonOpzioniDefault
    {
        /// <summary>
        /// A new instance copies the global default rules at construction; rules added to the
        /// defaults later are not seen, and rules changed on the instance stay on it.
        /// </summary>
        public CJSonOpzioni() : base()
        {
            // These options carry a factory pointing to this instance, so export through them uses
            // the copied rules and not the global ones.
            this.OpzioniEsportazione = IstanzaJsonSerializerOptions();
            this.FormattatoriJson.AddRange(Globale.Istanza.JSonOpzioniDefault.FormattatoriJson.ToDictionary(x => x.Key, x => x.Value.Copia()));
        }
    }
}
