/*
 * Dictionary extension that merges one dictionary's entries into another.
 */
namespace Common.Json.DaSpostare;

public static class CEstensioniDictionary
{
    public static void AddRange<TKey, TValue>(this Dictionary<TKey, TValue> pDizionario, Dictionary<TKey, TValue> pOrigineDati)
    {
        foreach (var val in pOrigineDati)
        {
            // The indexer overwrites duplicate keys rather than throwing, so source values win.
            pDizionario[val.Key] = val.Value;
        }
    }
}
