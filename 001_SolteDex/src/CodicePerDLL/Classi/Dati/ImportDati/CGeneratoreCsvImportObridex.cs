/*
 * Writes a list of objects to a CSV file whose columns are the CAnnotationPerCsv-marked properties
 * of the item type. GetProprietaConTitoloOrdinate builds the ordered property/title pairs by
 * reflection. GeneraCsvPerObridex passes them, with the list, file name and separator, to
 * CUtilityImportazione.CreateCsvFromClass and reports the outcome as a CEsitoOperazione.
 */
using CodicePerDLL.Classi.Dati.ImportDati.TracciatiFiles;
using SolteDex.Classi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CodicePerDLL.Classi.Dati.ImportDati
{
    public static class CGeneratoreCsvImportObridex
    {
        public static CEsitoOperazione GeneraCsvPerObridex<T>(List<T> pListaOggettiRigaCSV, string pNomeFileCsvDaGenerare, string pSeparatore = ";")
        {
            // Starts as success; only an exception turns it into an error, labelled with this
            // method and the item type name.
            CEsitoOperazione ret = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");
            try
            {
                
                CUtilityImportazione.CreateCsvFromClass(pListaOggettiRigaCSV
                    , pNomeFileCsvDaGenerare, GetProprietaConTitoloOrdinate<T>(), pSeparatore);
            }
            catch (Exception ex)
            {

                ret.AssegnaEsitoDaEccezione(ex, "CGeneratoreCsvImportObridex - GeneraCsvPerObridex - " + typeof(T).Name);
            }
            return ret;
        }
        public static List<CProprietaConTitolo> GetProprietaConTitoloOrdinate<T>()
        {
            List<CProprietaConTitolo> ret = new List<CProprietaConTitolo>();
            // Keeps only public properties that carry the attribute (inherited ones included) and
            // sorts them ascending by Ordine. For CCondomininioTabelleMillesimali this puts
            // CodEdificio (3) before id_bilancio (10), CodCond (20) and NomeEsercizio (30).
            foreach (var item in (typeof(T)).GetProperties()
                .Where(p => p.GetCustomAttributes(typeof(CAnnotationPerCsv), true).Any())
                .OrderBy(p =>
                    ((p.GetCustomAttributes(typeof(CAnnotationPerCsv), true)
                    .FirstOrDefault() as CAnnotationPerCsv)?.Ordine
                    ?? int.MaxValue))
                .ToList()
                )
            {
                var attr = item.GetCustomAttribute<CAnnotationPerCsv>();
                ret.Add(new CProprietaConTitolo(item, attr.Titolo));
            }

            return ret;
        }
    }
    public class CProprietaConTitolo
    {
        public PropertyInfo property { get; set; }
        public string titolo { get; set; }
        public CProprietaConTitolo(PropertyInfo property, string titolo)
        {
            this.property = property;
            this.titolo = titolo;
        }
    }

}
