/*
 * Builds serializer options with the same settings CJSonOpzioniDefault uses, but lets the caller
 * choose which options object the converter factory passes to its converters. When none is given,
 * converters get no rules object. FormattatoriJson is not set here.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Unicode;
using System.Text.Encodings.Web;
using System.Text.Json.Serialization.Metadata;


namespace Common.Json.DaSpostare
{
    public class CRegistrazioneOpzioniJson: IJSonFormattazione
    {
        public JsonSerializerOptions InizializzaOpzioniDefault(CJSonOpzioniDefault? pRichiestoDa = null)
        {

            JsonSerializerOptions options = new JsonSerializerOptions
            {
                
                WriteIndented = true,
                Converters = { new CClasseJsonConverterFactory(){ RichiestoDa = pRichiestoDa }},
                Encoder = Globale.EncodersCaratteriItaliani,
                ReferenceHandler = ReferenceHandler.IgnoreCycles,
                TypeInfoResolver = Globale.ResolverPolimorfismo
            };

            return options;
        }

        public Dictionary<Type, CFormatterInfo>? FormattatoriJson { get; set; }

    }

}
