/*
 * Writes CBaseOld objects to JSON filtered by a requester, RichiestoDa: an object or property is
 * written only if the requester may see it. Hidden or JsonIgnore properties are dropped unless a
 * formatter marks them Visibile, and formatters can reshape values first. Write walks the
 * properties, asks CanWrite about each one, and sends collections to ScriviIEnumerable, whose
 * elements go back through the serializer with the same options. A set of objects on the current
 * path turns self-references into null. Reading only yields an empty instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Common.Json.DaSpostare
{
    public class CClasseJsonConverter<T> : System.Text.Json.Serialization.JsonConverter<T> where T : CBaseOld, new()
    {
        /// <summary>
        /// When null, no property formatter is looked up and the filtering relies on attributes and
        /// Serializzabile alone.
        /// </summary>
        public CJSonOpzioniDefault RichiestoDa { get; set; }
        /// <summary>
        /// Holds the objects whose write is still in progress on this converter instance.
        /// </summary>
        protected readonly HashSet<object> _visited = new HashSet<object>();

        public CClasseJsonConverter()
        {
        }

        public override T Read(
            ref System.Text.Json.Utf8JsonReader reader,
            System.Type typeToConvert,
            System.Text.Json.JsonSerializerOptions options)
        {
            // The reader's content is ignored: the result is a fresh T from its parameterless
            // constructor.
            return new T();
        }

        protected void ScriviIEnumerable
            (System.Text.Json.Utf8JsonWriter writer, 
            IEnumerable<object> lista,
            System.Text.Json.JsonSerializerOptions options)
        {
            writer.WriteStartArray();
            // Each element is serialized with its runtime type, so a derived type's members
            // appear; a null element falls back to typeof(object).
            foreach (object oggetto in lista)
                System.Text.Json.JsonSerializer.Serialize(writer, oggetto, oggetto?.GetType() ?? typeof(object), options);
            writer.WriteEndArray();
        }
        
        protected bool CanWrite
        (System.Reflection.PropertyInfo pProprietà,
         T pValue,
         CFormatterInfoProprietà pFormattatoreProprietà)
        {
            // salta proprietà indicizzate
            if (pProprietà.GetIndexParameters().Length > 0)
                return false;
            
            // salta proprietà nascoste
            if (pFormattatoreProprietà != null)
            {
                // A Nascosta formatter always hides; JsonIgnore hides unless the formatter says
                // Visibile, and without a formatter JsonIgnore alone hides.
                if (pFormattatoreProprietà.Visibilità == EVisibilità.Nascosta ||
                    (((pProprietà.GetCustomAttribute<JsonIgnoreAttribute>() != null) && (pFormattatoreProprietà.Visibilità != EVisibilità.Visibile))))
                    return false;
            }
            else if (pProprietà.GetCustomAttribute<JsonIgnoreAttribute>() != null)
                return false;

            // verifica se il richiedente ha il diritto di visualizzare la proprietà
            dynamic valoreProprietà = pProprietà.GetValue(pValue);
            if (!pValue.Serializzabile(pProprietà.Name, RichiestoDa))
                return false;
            // A nested object is kept only if the requester may see it and at least one of its
            // properties; otherwise the property would show as an empty shell.
            if ((valoreProprietà != null) && (valoreProprietà.GetType().IsSubclassOf(typeof(CBaseOld))))
            {
                if (!valoreProprietà.Serializzabile(RichiestoDa))
                    return false;
                foreach (PropertyInfo proprietàValore in valoreProprietà.GetType().GetProperties())
                    if (valoreProprietà.Serializzabile(proprietàValore.Name, RichiestoDa))
                        return true;
                return false;
            }
            // An empty collection, or one where no element passes Serializzabile, returns false,
            // so the property is left out rather than written as [].
            if (valoreProprietà is IEnumerable<CBaseOld>)
            {
                foreach (dynamic elemento in valoreProprietà)
                    if (elemento.Serializzabile(RichiestoDa))
                        return true;
                return false;
            }
            return true;
        }
        
        public override void Write(
            System.Text.Json.Utf8JsonWriter writer,
            T value,
            System.Text.Json.JsonSerializerOptions options)
        {
            // Example: A.Parent holds B and B.Child holds A; writing A, then B, meets A again and
            // writes null instead of recursing forever.
            if (_visited.Contains(value))
            {
                // Oggetto già visitato, scrivi null
                writer.WriteNullValue();
                return;
            }
            
            _visited.Add(value); // Segna l'oggetto come visitato
            try
            {
                // enumeratore
                if (value is IEnumerable<object>)
                {
                    // A collection is written as an array before the rights check below, so
                    // Serializzabile is not asked about the collection itself.
                    ScriviIEnumerable(writer, value as IEnumerable<object>, options);
                    return;
                }
                
                // verifica se il richiedente ha il diritto di visualizzare l'oggetto
                if (!value.Serializzabile(RichiestoDa))
                    return;
                
                // oggetto
                writer.WriteStartObject();

                // serializza tutte le proprietà
                foreach (var proprietà in value.GetType().GetProprietà())
                {
                    // CFormatterInfoProprietà
                    CFormatterInfoProprietà formattatoreProprietà =
                        RichiestoDa?.GetFormattatoreProprietà<T>(proprietà, false, true);
                    
                    // salva proprietà solo se può scrivere
                    if (CanWrite(proprietà, value, formattatoreProprietà))
                    {
                        // The name is written only after CanWrite passes, so filtered properties
                        // leave no key behind.
                        writer.WritePropertyName(proprietà.Name);
                    
                        // valore
                        object valoreProprietà = proprietà.GetValue(value);
                    
                        // serializzazione
                        if (valoreProprietà is IEnumerable<object>)
                            ScriviIEnumerable(writer, valoreProprietà as IEnumerable<object>, options);
                        else
                        {
                            // Formatta applies only to non-collection values; collections go
                            // straight to ScriviIEnumerable.
                            if (formattatoreProprietà != null)
                                valoreProprietà = formattatoreProprietà.Formatta(valoreProprietà);
                            System.Text.Json.JsonSerializer.Serialize(writer, valoreProprietà, options);
                        }
                    }
                }
                writer.WriteEndObject();
            }
            finally
            {
                // Removing the object once its write ends lets the same instance appear again
                // at a sibling position and be written in full; only nesting inside itself turns into
                // null.
                _visited.Remove(value);
            }
        }
    }
}
