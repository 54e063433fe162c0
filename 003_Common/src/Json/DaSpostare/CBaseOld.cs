/*
 * Base class offering virtual JSON-export hooks; by default every object and property counts as
 * serializable.
 */
using System.Xml.Serialization;

namespace Common.Json.DaSpostare;

public class CBaseOld
{
	public CBaseOld()
	{
    }

    public virtual bool Serializzabile(CJSonOpzioniDefault pOpzioni)
    {
        return true;
    }

    public virtual bool Serializzabile(string pPropertyName, CJSonOpzioniDefault pOpzioni)
    {
        return true;
    }

    /// <summary>
    /// Empty unless overridden.
    /// </summary>
    public virtual void DefinisciEsportazioneJson()
    {
    }
}
