/*
 * Wraps an XmlCDataSection and converts implicitly to and from string, so a string can be assigned
 * and read back as a CDATA node. A null string gives a null wrapper, and a null wrapper gives a
 * null string.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Common.Json.Xml;

public class CDataSection
{
    public XmlCDataSection CData { get; }

    public CDataSection(){}

    public CDataSection(XmlCDataSection pCdata)
    {
	    CData = pCdata;
    }

    public static implicit operator CDataSection(string? pStringa){
        return pStringa is null ? null! : new CDataSection(new XmlDocument().CreateCDataSection(pStringa));
    }

    public static implicit operator string(CDataSection pCdata){
        return pCdata is null ? (string)null! : pCdata.CData.Value;
    }
    /// <summary>
    /// Gives an empty string when no section is held, as after the parameterless constructor.
    /// </summary>
    public override string ToString()
    {
        return CData?.Value ?? string.Empty;
    }
}
