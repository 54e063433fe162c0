using Common.Entità;
using Common.GestioneErrori;
using Common.Json;
using Common.Json.Xml;
using Common.Tracciati.Record;
using Common.Validatori;
using System;
using System.Security.Cryptography;
using System.Text.Json.Serialization;

namespace Common.Tracciati
{
    public abstract class CTracciatoXml : CTracciato, Common.Json.Xml.IXmlImportExport
    {              
        public override CEsitoBase Importa(string pTesto)
        {
            // The text fills the export object; the 0.75 is passed through unchanged to
            // PopolaDaXml.
            return ((IXmlImportExport)this).PopolaDaXml(this.OggettoEsportazione, pTesto, 0.75);
        }            

        public override string EstensioneFile { get { return "xml"; } }

        public override string TrasformaInTesto()
        {
            // https://www.codeproject.com/Articles/38973/C-Objects-Strings-String-Character-XML-And-Reverse
            return ((IXmlImportExport)this).GeneraXml(this.OggettoEsportazione, this.RootName ?? this.GetType().Name, true, false, null, false);
        }

        /// <summary>
        /// Defaults to the type name; override it to change the root element of the XML.
        /// </summary>
        public virtual string RootName { get { return this.GetType().Name;} }

        // Sarà un array oppure un oggetto che verrà recuperato grazie alla riflessione.
        // Questo avverrà in CTracciatoPosizionale, CTracciatoCSV ecc...
        // L'oggetto che viene definito nelle classi derivate 
        protected abstract object OggettoEsportazione { get; }

        // Questa sarà da usarsi per eventuali annotazioni 
        public CXmlMetadata XmlAttributes { get; set; } = new CXmlMetadata();
    }
}
