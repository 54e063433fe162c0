using Common.GestioneErrori;
using Common.Validatori;
using System.Collections;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Common.Json.Xml;

/// <summary>
/// Default interface methods serialize an object to XML and fill it back by matching property names
/// and XML serialization attributes; element names and extra attributes come from XmlAttributes.
/// </summary>
public interface IXmlImportExport
{
    CXmlMetadata XmlAttributes { get; set; }

    /// <summary>
    /// A namespace registered for the name wins; otherwise the child inherits the parent's
    /// namespace, so nested elements stay in the root's namespace without being listed one by one.
    /// </summary>
    private XElement CreaXElement(string pElementName, object? pElementValue, XElement? pParent = null)
    {
        XElement lElement;
        XName lElementName;
        object? lMetadata;
        XNamespace? lNamespace;

        if (XmlAttributes.TryGetNamespace(pElementName, out lMetadata) &&
            null != (lNamespace = lMetadata as XNamespace))
        {
            lElementName = lNamespace + pElementName;
        }
        else
        {
            lElementName = (pParent?.Name.Namespace ?? XNamespace.None) + pElementName;
        }

        lElement = new XElement(lElementName, pElementValue);

        // When the metadata found for the name is an XAttribute rather than an XNamespace, it is
        // attached to the element instead of renaming it.
        if (lMetadata is XAttribute lAttribute)
        {
            lElement.Add(lAttribute);
        }

        if (XmlAttributes.TryGetAttributes(pElementName, out List<XAttribute> lAttributi))
        {
            foreach (XAttribute lAtt in lAttributi)
            {
                lElement.Add(lAtt);
            }
        }

        return lElement;
    }

    /// <summary>
    /// Returns null for any type not listed, which callers read as "complex object, recurse into
    /// it" rather than as a failure.
    /// </summary>
    internal static object? ConvertiValore(string pValue, Type pTipo)
    {
        if (pTipo == typeof(string))
        {
            return pValue;
        }
        else if (pTipo == typeof(decimal))
        {
            // Invariant culture so "1.5" parses the same whatever the machine locale; a malformed
            // number throws instead of returning null.
            return decimal.Parse(pValue, System.Globalization.CultureInfo.InvariantCulture);
        }
        else if (pTipo.IsPrimitive)
        {
            return Convert.ChangeType(pValue, pTipo, System.Globalization.CultureInfo.InvariantCulture);
        }
        else if (pTipo == typeof(DateOnly))
        {
            return DateOnly.TryParse(pValue, out var lDateOnly) ? lDateOnly : null;
        }
        else if (pTipo == typeof(DateTime))
        {
            // Parsed as an offset and then reduced to its clock time, so
            // "2024-01-01T10:00:00+02:00" becomes 10:00 with the offset dropped.
            return DateTimeOffset.TryParse(pValue, null, System.Globalization.DateTimeStyles.RoundtripKind, out var lDt) ? lDt.DateTime : null;
        }
        else if (pTipo == typeof(DateTimeOffset))
        {
            return DateTimeOffset.TryParse(pValue, out var lDtoff) ? lDtoff : null;
        }
        else if (pTipo.IsEnum)
        {
            return Enum.Parse(pTipo, pValue);
        }
        else if (Nullable.GetUnderlyingType(pTipo) is Type lTipoSottostante)
        {
            return ConvertiValore(pValue, lTipoSottostante);
        }

        return null;
    }

    /// <summary>
    /// Genera una stringa XML rappresentativa dell'oggetto passato come parametro.
    /// </summary>
    /// <param name="pObject">Oggetto da serializzare in XML.</param>
    /// <param name="pElementName">Nome dell'elemento radice.</param>
    /// <param name="pIndent">Indica se il documento XML deve essere formattato con rientri.</param>
    /// <param name="pOmettiDichiarazioneXml">Indica se omettere `<?xml version="1.0" encoding="utf-8"?>` dalla stringa restituita dal metodo.</param>
    /// <param name="pEncoding">Encoding che sarà usato per generare la stringa XML. Default sarà detacto come 'new UTF8Encoding(pUseBOM)'.</param>
    /// <param name="pUseBOM">Se true aggiunge il BOM all'inizio del documento. Ignorato se 'pEncoding' non è 'null'. </param>
    /// <returns>Stringa XML rappresentativa dell'oggetto.</returns>
    public string GeneraXml(object pObject, string? pElementName = null, bool pIndent = true, bool pOmettiDichiarazioneXml = false, Encoding? pEncoding = null, bool pUseBOM = false)
    {
        // With no encoding given, the default UTF-8 writes a BOM only when pUseBOM is true.
        Encoding lEncoding = pEncoding ?? new UTF8Encoding(pUseBOM);
        // With no name given, the root is named after the object's type.
        XElement lElement = GeneraXmlRicorsivo(pObject, pElementName ?? NomeElemento(pObject.GetType()));

        using (var lStream = new MemoryStream())
        {
            using (var lXmlWriter = XmlWriter.Create(lStream, new XmlWriterSettings() { Indent = pIndent, OmitXmlDeclaration = pOmettiDichiarazioneXml, Encoding = lEncoding }))
            {
                lElement.WriteTo(lXmlWriter);
            }

            // The bytes are decoded with the same encoding they were written in; a BOM, if
            // written, stays at the start of the returned string.
            return lEncoding.GetString(lStream.ToArray());
        }
    }

    /// <summary>
    /// Order of checks matters: strings are IEnumerable, so scalar types must be handled before the
    /// collection branch.
    /// </summary>
    private XElement GeneraXmlRicorsivo(object? pObject, string? pElementName, XElement? pParent = null)
    {
        if (pObject == null)
        {
            return CreaXElement(pElementName, pObject, pParent);
        }

        Type lType = pObject.GetType();

        // Gestione tipi primitivi e stringhe
        if (lType.IsPrimitive || lType.IsEnum || lType == typeof(string) || lType == typeof(decimal))
        {
            return CreaXElement(pElementName, pObject, pParent);
        }
        else if (lType == typeof(DateOnly))
        {
            return CreaXElement(pElementName, ((DateOnly)pObject).ToString("yyyy-MM-dd"), pParent);
        }
        else if (lType == typeof(DateTime))
        {
            return CreaXElement(pElementName, ((DateTime)pObject).ToString("yyyy-MM-ddTHH:mm:ss"), pParent);
        }
        else if (lType == typeof(DateTimeOffset))
        {
            return CreaXElement(pElementName, ((DateTimeOffset)pObject).ToString("yyyy-MM-ddTHH:mm:ssK"), pParent);
        }
        else if (lType == typeof(CDataSection))
        {
            return CreaXElement(pElementName, new XCData(pObject.ToString()), pParent);
        }

        // Gestione di array e collezioni
        if (pObject is IEnumerable lEnumerable)
        {
            XElement lCollectionElement = CreaXElement(pElementName, null, pParent);

            // Scorre ogni elemento dell'array o della collezione
            foreach (var lItem in lEnumerable)
            {
                // Collection items are named after their runtime type without its generic arity, so
                // a List<int> yields <Int32> children, a dictionary <KeyValuePair> children and a
                // null item <Item/>.
                string lItemElementName = lItem == null ? "Item" : NomeElemento(lItem.GetType());
                XElement? lItemElement = GeneraXmlRicorsivo(lItem, lItemElementName, lCollectionElement);
                if (lItemElement != null)
                {
                    lCollectionElement.Add(lItemElement);
                }
            }

            return lCollectionElement;
        }

        // Serializzazione di oggetti complessi
        XElement lComplexElement = CreaXElement(pElementName, null, pParent);
        // Non-public properties are included, so private state is written too unless marked
        // XmlIgnore.
        BindingFlags lFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        PropertyInfo[] lProperties = lType.GetProperties(lFlags);

        foreach (PropertyInfo lProperty in lProperties)
        {
            if (lProperty.GetCustomAttribute(typeof(XmlIgnoreAttribute)) != null)
            {
                continue; // Salta se l'attributo XmlIgnore è presente
            }

            object? lValue = lProperty.GetValue(pObject);

            // Null properties produce no node at all, so on reload they keep whatever value the
            // target already had.
            if (lValue == null) 
            {
                continue; // Salta se la proprietà è null
            }

            // Gestione delle proprietà con attributi XmlAttribute
            XmlAttributeAttribute? lAttributeInfo = lProperty.GetCustomAttribute(typeof(XmlAttributeAttribute)) as XmlAttributeAttribute;

            // Controlla se c'è l'attributo 'XmlElementAttribute'
            XmlElementAttribute? lElementAttribute = lProperty.GetCustomAttribute(typeof(XmlElementAttribute)) as XmlElementAttribute;

            if (lAttributeInfo != null)
            {
                string lAttributeName = null;

                // Se c'è 'ElementName', usa quello, altrimenti usa l'attributo 'AttributeName'
                if (lElementAttribute != null && !string.IsNullOrEmpty(lElementAttribute.ElementName))
                {
                    lAttributeName = lElementAttribute.ElementName;
                }
                else if (!string.IsNullOrEmpty(lAttributeInfo.AttributeName))
                {
                    lAttributeName = lAttributeInfo.AttributeName;
                }
                else
                {
                    lAttributeName = lProperty.Name;
                }

                // An ElementName on XmlElement takes precedence over AttributeName here, and the
                // load side applies the same order so names round-trip.
                lComplexElement.SetAttributeValue(lAttributeName, lValue);
            }
            else if (lProperty.GetCustomAttribute(typeof(XmlTextAttribute)) != null)
            {
                lComplexElement.SetValue(lValue);
            }
            else
            {
                lElementAttribute = (XmlElementAttribute)lProperty.GetCustomAttribute(typeof(XmlElementAttribute));

                // Only properties marked CXmlHideEnumerable are flattened; other collections get a
                // wrapper element named after the property.
                if (lValue is IEnumerable lListValue && (lValue is not string) && lProperty.GetCustomAttribute(typeof(CXmlHideEnumerable)) != null)
                {
                    // Se è una lista o array, gli elementi vengono aggiunti direttamente senza nodo contenitore, con il nome `ElementName` quando presente
                    foreach (var lItem in lListValue)
                    {
                        var lItemElement = GeneraXmlRicorsivo(lItem, lElementAttribute?.ElementName ?? NomeElemento(lItem.GetType()), lComplexElement);
                        
                        if (lItemElement != null)
                        {
                            lComplexElement.Add(lItemElement);
                        }
                    }
                }
                else
                {
                    // Se non c'è l'attributo ElementName, usiamo il nome standard della proprietà
                    var lChildElement = GeneraXmlRicorsivo(lValue, lElementAttribute?.ElementName ?? lProperty.Name, lComplexElement);
                    
                    if (lChildElement != null)
                    {
                        lComplexElement.Add(lChildElement);
                    }
                }
            }
        }

        return lComplexElement;
    }

    /// <summary>
    /// The element name of a type: its name without the generic arity, which is not valid in XML,
    /// so Dictionary`2 becomes Dictionary.
    /// </summary>
    private static string NomeElemento(Type pTipo) => pTipo.Name.Split('`')[0];

    /// <summary>
    /// Counts what the loader could map: non-namespace attributes, direct child elements, and text
    /// only when the element has no children.
    /// </summary>
    private int ContaNodiMappabili(System.Xml.Linq.XElement pElement)
    {
        int lCount = pElement.Attributes().Count(a => !a.IsNamespaceDeclaration);
        lCount += pElement.Elements().Count();

        if (!string.IsNullOrWhiteSpace(pElement.Value) && !pElement.HasElements)
        {
            lCount++;
        }

        return lCount;
    }

    /// <summary>
    /// <para>
    /// Popola un oggetto a partire da un XML in input. <br/>
    /// Richiede la validità dell'XML in input; per maggior sicurezza, 
    /// controllare il risultato ottenuto confrontandolo con una logica di comparazione propria. <br/>
    /// </para>
    /// <para>
    /// Il valore di default per la coerenza dell'XML passato come input vale '0.75'. 
    /// Se la quota di nodi XML mappati sulle proprietà è inferiore a tale valore, viene restituito un esito con errore.
    /// </para>
    /// </summary>
    /// <returns>Restituisce un esito che indica se l'operazione è stata eseguita correttamente o meno. L'operazione viene considerata corretta se la coerenza non è inferiore a 'pCoerenzaConXml'.</returns>
    public CEsitoBase PopolaDaXml(object pTarget, string pTestoXml, double pCoerenzaConXml = 0.75)
    {
        CEsitoBase lEsito = new CEsitoBase<bool>(EsitoOperazione.OK){Titolo = "Lettura XML"};

        try
        {
            var lDocument = System.Xml.Linq.XElement.Parse(pTestoXml);
            int lNodiMappabili = 0;
            int lNodiMappati = 0;

            // The object filled is pTarget.
            PopolaOggettoDaXElement(pTarget, lDocument, ref lNodiMappabili, ref lNodiMappati);

            // An XML with nothing mappable gives a ratio of 0, which fails any positive threshold;
            // e.g. 3 mapped out of 4 gives 0.75 and passes the default.
            double lCoerenza = lNodiMappabili == 0 ? 0 : (double)lNodiMappati / lNodiMappabili;

            if (lCoerenza < pCoerenzaConXml)
            {
                // Thrown only to reach the catch below, so parse errors and low coherence end up
                // reported the same way in the result.
                throw new InvalidOperationException($"Coerenza XML insufficiente: {lCoerenza:P}. Richiesto: {pCoerenzaConXml:P}");
            }
        }
        catch (Exception ex)
        {
            lEsito.AggiungiEsito(new CEsitoBase(ex));
        }

        return lEsito;
    }

    protected void PopolaOggettoDaXElement(object pTarget, System.Xml.Linq.XElement pXmlElement, ref int pNodiMappabili, ref int pNodiMappati)
    {
        // Aggiungo i nodi che sto processando nella somma complessiva dei nodi validi.
        pNodiMappabili = pNodiMappabili + ContaNodiMappabili(pXmlElement);

        Type lType = pTarget.GetType();
        System.Xml.Linq.XNamespace? lDefaultNamespace = pXmlElement.GetDefaultNamespace();

        // Itera sulle proprietà dell'oggetto per trovare corrispondenze con i tag XML
        PropertyInfo[] lProperties = lType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        for (int i = 0; i < lProperties.Length; i++)
        {
            System.Reflection.PropertyInfo prop = lProperties[i];

            if (prop.GetCustomAttribute(typeof(XmlIgnoreAttribute)) != null)
            {
                continue;
            }

            Type lPropType = prop.PropertyType;

            // Attributi di mapping
            XmlAttributeAttribute? lAttributeAttr = prop.GetCustomAttribute<XmlAttributeAttribute>();
            XmlTextAttribute? lTextAttr = prop.GetCustomAttribute<XmlTextAttribute>();
            XmlElementAttribute? lElementAttr = prop.GetCustomAttribute<XmlElementAttribute>();

            if (lAttributeAttr != null)
            {
                // Gestione della proprietà con XmlAttribute
                string? lAttributeName = null;

                // Se c'è 'ElementName', usa quello, altrimenti usa l'attributo 'AttributeName'
                if (lElementAttr != null && !string.IsNullOrEmpty(lElementAttr.ElementName))
                {
                    lAttributeName = lElementAttr.ElementName;
                }
                else if (!string.IsNullOrEmpty(lAttributeAttr.AttributeName))
                {
                    lAttributeName = lAttributeAttr.AttributeName;
                }
                else
                {
                    lAttributeName = prop.Name;
                }


                // Tries the unqualified name first, then the element's default namespace.
                XAttribute? lXmlAttribute = pXmlElement.Attribute(lAttributeName) ?? pXmlElement.Attribute(lDefaultNamespace + lAttributeName);

                if (lXmlAttribute != null)
                {
                    // Counted as mapped even if conversion returns null and nothing is set.
                    pNodiMappati++;
                    object? lValore = ConvertiValore(lXmlAttribute.Value, lPropType);
                    if (lValore != null)
                    {
                        prop.SetValue(pTarget, lValore);
                    }
                }
            }
            else if (lTextAttr != null)
            {
                // Gestione della proprietà con XmlText (testo semplice dentro al tag XML)
                pNodiMappati++;
                object? lValore = ConvertiValore(pXmlElement.Value, lPropType);
                if (lValore != null)
                {
                    prop.SetValue(pTarget, lValore);
                }
            }
            else if (typeof(IEnumerable).IsAssignableFrom(lPropType) && lPropType != typeof(string))
            {
                // Gestione dei tipi collezione
                Type lElementType = lPropType.IsArray
                    ? lPropType.GetElementType()
                    : lPropType.GetGenericArguments().FirstOrDefault();

                if (lElementType == null)
                {
                    continue;
                }

                // Cerchiamo tutti gli XML Element  per sapere come di rimporre il tipo di collezione.
                string itemElementName = lElementAttr != null && !string.IsNullOrEmpty(lElementAttr.ElementName)  
                    ? lElementAttr.ElementName 
                    : lElementType.Name;

                // Items are the elements named as the item (flattened form) or the children of the
                // element named as the property (wrapped form).
                var lXmlItems = pXmlElement.Elements().SelectMany(e => e.Name.LocalName == itemElementName ? [e] : e.Name.LocalName == prop.Name ? e.Elements() : []).ToList();

                if (lXmlItems.Count > 0)
                {
                    var lList = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(lElementType));

                    foreach (var lXmlItem in lXmlItems)
                    {
                        // A value that converts is used directly; otherwise a new instance is
                        // created and filled, which needs a parameterless constructor.
                        var lValoreConvertito = ConvertiValore((string)lXmlItem, lElementType);
                        var lItemValue = lValoreConvertito ?? Activator.CreateInstance(lElementType); // Crea un'istanza vuota se è un oggetto complesso

                        // Se non è un valore convertito (primitivo, stringa, decimale...) chiamo ricorsivamente la funzione di mapping.
                        if (lItemValue != null && lValoreConvertito == null && lItemValue.GetType() == lElementType)
                        {
                            PopolaOggettoDaXElement(lItemValue, lXmlItem, ref pNodiMappabili, ref pNodiMappati);
                        }

                        lList.Add(lItemValue);
                        pNodiMappati++;
                    }

                    if (lPropType.IsArray)
                    {
                        Array lArray = Array.CreateInstance(lElementType, lList.Count); // Crea l'array
                        lList.CopyTo(lArray, 0); // Copia gli elementi nell'array
                        prop.SetValue(pTarget, lArray);
                    }
                    else
                    {
                        var lCurrList = prop.GetValue(pTarget) as IList;

                        // An existing List<T> is appended to, not replaced, so items already
                        // present are kept.
                        if (lCurrList != null && lCurrList.GetType().IsGenericType && lCurrList.GetType().GetGenericTypeDefinition() == typeof(List<>))
                        {
                            foreach (var item in lList)
                            {
                                lCurrList.Add(item);
                            }
                        }
                        else
                        {
                            prop.SetValue(pTarget, lList);
                        }
                    }
                }
            }
            else
            {
                // Gestione mapping per proprietà semplice o oggetto complesso 
                var lXmlChildElement = pXmlElement.Element(lDefaultNamespace + prop.Name) ?? pXmlElement.Elements().FirstOrDefault(e => e.Name.LocalName == prop.Name);
                
                // A get-only property is written out but cannot be set back.
                if (lXmlChildElement != null && prop.CanWrite)
                {
                    var lValue = ConvertiValore((string)lXmlChildElement, lPropType);

                    if (lValue != null)
                    {
                        prop.SetValue(pTarget, lValue);
                        pNodiMappati++;
                    }
                    else
                    {
                        // Crea l'istanza solo se necessario
                        var lNewObject = Activator.CreateInstance(lPropType);

                        PopolaOggettoDaXElement(lNewObject, lXmlChildElement, ref pNodiMappabili, ref pNodiMappati);
                        prop.SetValue(pTarget, lNewObject);

                        pNodiMappati++;
                    }
                }
            }
        }
    }
}
