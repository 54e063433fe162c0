/*
 * Supplies System.Text.Json with a converter for CBaseOld and each concrete subclass of it. It
 * builds one CClasseJsonConverter<T> per type on first request and caches it in a dictionary
 * guarded by a lock. When the factory was given the options object that owns it, that object is
 * handed to each new converter, so the converter can reach that object's formatting rules.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

using Common;
using Common.Json.DaSpostare;

namespace Common.Json.DaSpostare{


    public sealed class CClasseJsonConverterFactory : JsonConverterFactory
    {

        /// <summary>
        /// The options object that created this factory. When it is null, new converters are left
        /// without it.
        /// </summary>
        public CJSonOpzioniDefault? RichiestoDa { get; set; }

        private readonly Dictionary<Type, JsonConverter> _converters = new Dictionary<Type, JsonConverter>();

        public override bool CanConvert(Type pTypeToConvert){

            bool retVal = false;

            // Abstract types are refused even when they derive from CBaseOld, so no converter is
            // built for a type that cannot be instantiated.
            if (!pTypeToConvert.IsAbstract)
                retVal = pTypeToConvert == typeof(CBaseOld) || (pTypeToConvert.IsSubclassOf(typeof(CBaseOld)));

            return retVal;
        }

        public override JsonConverter CreateConverter(Type pTypeToConvert, JsonSerializerOptions pOpzioniJson){

            // The cache is a plain Dictionary, so every access to it is made under a lock on it.
            lock (_converters)
            {
                if (!_converters.TryGetValue(pTypeToConvert, out var converter))
                {
                     try
                    {
                        converter = (JsonConverter)Activator.CreateInstance(typeof(CClasseJsonConverter<>).MakeGenericType(pTypeToConvert));
                    }
                    catch (ArgumentException ex)
                    {
                        // An ArgumentException is reported as a missing parameterless constructor
                        // when the type really has none, since CClasseJsonConverter<T> needs
                        // new().
                        if (pTypeToConvert.GetConstructor(Type.EmptyTypes) == null)
                            throw new Exception($"Il tipo {pTypeToConvert} deve avere un costruttore senza parametri.", ex);
                    }
                
                    // The dynamic cast lets the converter's runtime type supply T for
                    // CompletaConverter<T>, which the static type JsonConverter cannot do.
                    if (RichiestoDa != null)
                        CompletaConverter((dynamic)converter);

                    // The converter is cached per type, so later requests for the same type return
                    // the same converter with the same RichiestoDa.
                    _converters[pTypeToConvert] = converter;
                }

                return converter;
            }
        }

        private void CompletaConverter<T>(CClasseJsonConverter<T> pConverter) where T : CBaseOld, new()
        {

                    pConverter.RichiestoDa = this.RichiestoDa;
        }
    }
}
