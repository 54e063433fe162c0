/*
 * Loads the list of municipalities from a semicolon-separated file and keeps it in
 * CIstanzaScraping.CacheDati for eight hours; GetComuneDaCatastale looks a municipality up in that
 * list. PercorsoFileComuni must point to the file before the first load.
 */
using SolteDex.Classi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CodicePerDLL.Classi.Dati.ImportDati.TracciatiFiles
{
    public class CComuneObridex
    {
        public string CodiceCatastale { get; set; }
        public string Descrizione { get; set; }
        public string CodiceProvincia { get; set; }

        public CComuneObridex(string pCodiceCatastale, string pDescrizione, string pCodiceProvincia)
        {
            this.CodiceCatastale = pCodiceCatastale;
            this.Descrizione = pDescrizione;
            this.CodiceProvincia = pCodiceProvincia;
        }
        public static string PercorsoFileComuni = String.Empty;
        public static List<CComuneObridex> GetComuniObridex()
        {
            List<CComuneObridex> ret = new List<CComuneObridex>();
            ret = CIstanzaScraping.CacheDati["ComuniObridex"] as List<CComuneObridex>;
            // The file is re-read whenever the cache holds no non-empty list under
            // "ComuniObridex".
            if (ret == null || ret.Count == 0)
            {
                // Each line yields one entry from its first three fields: cadastral code,
                // description and province code. A line with fewer than three fields throws.
                ret = File.ReadAllLines(PercorsoFileComuni)
                    .Select(v => v.Split(';')).Select
                    (v => new CComuneObridex(v[0], v[1], v[2])).ToList();
                var cachingPolicy = new System.Runtime.Caching.CacheItemPolicy
                {
                    AbsoluteExpiration = DateTimeOffset.Now.AddHours(8)
                };
                CIstanzaScraping.CacheDati.Set("ComuniObridex", ret, cachingPolicy);
            }
            
            return ret;
        }
        public static CComuneObridex? GetComuneDaCatastale(string pCodiceCatastale)
        {
            // Compares lower-cased codes, so "abc1" matches "ABC1"; returns null when nothing
            // matches.
            CComuneObridex? ret = CComuneObridex.GetComuniObridex().FirstOrDefault
                (c => c.CodiceCatastale.ToLower() == pCodiceCatastale.ToLower()
                );
            if (ret != null)
            {
                return ret;
            }
            return null;
        }
    }
}
