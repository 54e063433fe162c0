/*
 * Extension that looks up a property by name on an object's runtime type.
 */
using System.Reflection;

namespace Common.Json.DaSpostare;

public static class CEstensioniObject
{
    public static PropertyInfo GetPropertyInfo(this object pOggetto, string pNomeProprietà)
    {
        // Searches only public properties and returns null when none matches.
        return pOggetto.GetType().GetProperty(pNomeProprietà);
    }
}
