using System.Xml.Linq;

namespace Common.Json.Xml;

/// <summary>
/// Per-element namespace and attribute settings keyed by element name.
/// </summary>
public sealed class CXmlMetadata
{
    /// <summary>
    /// Values are either an XNamespace or an xmlns XAttribute, depending on how they were added.
    /// </summary>
    private Dictionary<string, object> Namespaces { get; set; } = new Dictionary<string, object>();
    private Dictionary<string, List<XAttribute>> Attributes { get; set; } = new Dictionary<string, List<XAttribute>>();

    public bool TryGetNamespace(string pElement, out object pValue)
    {
	    return this.Namespaces.TryGetValue(pElement, out pValue);
    }

    public bool TryGetAttributes(string pElement, out List<XAttribute> attrs)
    {
	    return this.Attributes.TryGetValue(pElement, out attrs);
    }

    public CXmlMetadata()
    {
        
    }

    public void AggiungiNamespace(string pElementName, string pNamespace, bool pForzaNamespace = false)
    {
	    var _Namespace = (XNamespace)pNamespace;
	    if(pForzaNamespace is false){
	    	// A later call for the same element replaces the earlier namespace.
	    	Namespaces[pElementName] = _Namespace;
	    }
	    else {
		    // The forced form stores a literal xmlns attribute instead of an XNamespace.
		    Namespaces[pElementName] = new XAttribute("xmlns", pNamespace);
	    }
    }

    public void AggiungiNamespaceConPrefisso(string pElementName, string pNamespace, string pPrefisso )
    {
	    // Declares xmlns:prefix, replacing any namespace already set for the element.
	    Namespaces[pElementName] = new XAttribute(XNamespace.Xmlns + pPrefisso, pNamespace);
    }
    
    /// <summary>
    /// Metodo per aggiungere un attributo xmlns:xsi al tag padre.
    /// </summary>
    /// <param name="pElementName">Il tipo di tag su cui inserire l'attributo.</param>
    /// <param name="pValoreAttributo">Il valore del namespace xsi.</param>
    public void AggiungiAttributoXsi(string pElementName, string pValoreAttributo)
    {
        // Attributes accumulate: calling twice adds two xmlns:xsi entries to the same element.
        if (!Attributes.ContainsKey(pElementName))
        {
            Attributes[pElementName] = new List<XAttribute>();
        }
        // Aggiungi l'attributo alla lista di attributi
        Attributes[pElementName].Add(new XAttribute(XNamespace.Xmlns + "xsi", pValoreAttributo));
    }
    
    /// <summary>
    /// Metodo per aggiungere un attributo xsi:schemaLocation al tag padre.
    /// </summary>
    /// <param name="pElementName">Il tipo di tag su cui inserire l'attributo.</param>
    /// <param name="pValoreAttributo">Il valore dell'attributo schemaLocation.</param>
    public void AggiungiAttributoSchemaLocation(string pElementName, string pValoreAttributo)
    {
        if (!Attributes.ContainsKey(pElementName))
        {
            Attributes[pElementName] = new List<XAttribute>();
        }

        // Aggiungi l'attributo schemaLocation alla lista di attributi
        Attributes[pElementName].Add(new XAttribute(XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance") + "schemaLocation", pValoreAttributo));
    }
    
    /// <summary>
    /// Restituisce i namespace XML configurati.
    /// </summary>
    /// <returns>Dizionario dei namespace configurati.</returns>
    public Dictionary<string, object> GetNamespaces()
    {
        // Returns the live dictionary, so callers' changes affect this instance.
        return Namespaces;
    }

    // Restituisce gli attributi XML configurati
    public Dictionary<string, List<XAttribute>> GetAttributes()
    {
        return Attributes;
    }

}
