/*
 * Base class for objects built from fields. It reads and writes one text line by reflecting over
 * its own public instance properties whose type is CCampo or CGruppoCampi. A dynamic cast sends
 * each property value to the matching LeggiCampo or ScriviCampo overload: a single field, a list
 * of repeated groups, or one group. ConfiguraCampoCSV and ConfiguraCampoPosizionale link a field
 * to a CSV or positional structure and to this owner. GetTracciato follows the ContenutoIn chain
 * upward to reach the enclosing tracciato.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Common.Entità;
using Common.Estensioni;
using Common.TracciatiOld.Campi;

namespace Common.TracciatiOld.Struttura;

public abstract class COggettoConCampi : CBase
{
   /// <summary>
   /// Returns the first CTracciato found while climbing through ContenutoIn. It returns null when
   /// the chain reaches something that is neither a tracciato nor another COggettoConCampi. The
   /// cast throws if the tracciato found is not a T.
   /// </summary>
   public virtual T GetTracciato<T>() where T : CTracciato
   {
      if (ContenutoIn is CTracciato vTracciato) return (T)vTracciato;

      if (!(ContenutoIn is COggettoConCampi vContenutoIn)) return null;

      return vContenutoIn.GetTracciato<T>();
   }

   /// <summary>
   ///    Campo non gestito dal serializzatore
   /// </summary>
   [System.Text.Json.Serialization.JsonIgnore]
   public object ContenutoIn { get; set; }

   /// <summary>
   ///    Legge l'intera struttura e calcola la lunghezza complessiva
   /// </summary>
   /// <returns></returns>
   public virtual int GetLunghezza()
   {
      return 0;
   }

   public virtual void Leggi(string pRiga)
   {
      Type[] vTipi = { typeof(CCampo), typeof(CGruppoCampi) };
      IEnumerable<PropertyInfo> vTipiCampo = GetType().GetPropertiesEx(BindingFlags.Instance | BindingFlags.Public)
         .Where(x => x.IsOfTypesTest(CEstensioniPropertyInfo.SearchScope.All, vTipi));

      // The dynamic argument defers overload choice to run time, so the property value's actual
      // type decides which LeggiCampo runs.
      foreach (var vPropertyInfo in vTipiCampo) LeggiCampo(pRiga, (dynamic)vPropertyInfo.GetValue(this));
   }

   private void LeggiCampo<T>(string pRiga, CCampo<T> pCampo)
   {
      pCampo.Leggi(pRiga);
   }

   /// <summary>
   /// New occurrences are appended to whatever the list already holds, and the maximum counts those
   /// items too. Example: the maximum is 3, the first two occurrences pass PuòEssereImportato and
   /// the third fails, so an empty list ends up with 2 groups.
   /// </summary>
   private void LeggiCampo<T>(string pRiga, List<T> pListaGruppiCampi) where T : CGruppoCampi, new()
   {
      // This instance is only a template that supplies the first position and the maximum count;
      // each loop pass replaces it with a freshly read group.
      var vGruppoCampiPrincipale = new T();
      var vPosizionePrimaOccorrenza = vGruppoCampiPrincipale.GetPosizionePrimaOccorrenza();
      var vMassimoNumeroOccorrenze = vGruppoCampiPrincipale.GetMassimoNumeroOccorrenze();

      while (pListaGruppiCampi.Count < vMassimoNumeroOccorrenze)
      {
         var vGruppoCampi = new T { Posizione = vPosizionePrimaOccorrenza, ContenutoIn = this };
         vGruppoCampiPrincipale = vGruppoCampi;

         var vTipiCampo = vGruppoCampiPrincipale.GetType().GetPropertiesEx(BindingFlags.Instance | BindingFlags.Public)
            .Where(x => x.IsType(typeof(CCampo)));

         foreach (var vPropertyInfo in vTipiCampo)
            LeggiCampo(pRiga, (dynamic)vPropertyInfo.GetValue(vGruppoCampiPrincipale));

         // The first occurrence that cannot be imported stops the scan and is not added, so any
         // occurrences after it are never read.
         if (!vGruppoCampiPrincipale.PuòEssereImportato()) break;

         pListaGruppiCampi.Add(vGruppoCampiPrincipale);

         // Each group computes the next occurrence's position from the current one.
         vPosizionePrimaOccorrenza = vGruppoCampiPrincipale.GetProgressivoSuccessivo(vPosizionePrimaOccorrenza);
      }
   }

   private void LeggiCampo(
      string pRiga, CGruppoCampi pGruppoCampi)
   {
      // Setting the owner before reading lets the group reach the tracciato through GetTracciato
      // while it reads.
      pGruppoCampi.ContenutoIn = this;
      pGruppoCampi.Leggi(pRiga);
   }

   public virtual string Scrivi(string pRiga)
   {
      Type[] vTipi = { typeof(CCampo), typeof(CGruppoCampi) };
      IEnumerable<PropertyInfo> vTipiCampo = GetType().GetPropertiesEx(BindingFlags.Instance | BindingFlags.Public)
         .Where(x => x.IsOfTypesTest(CEstensioniPropertyInfo.SearchScope.All, vTipi));

      // Each field writes into the string returned by the previous one, so the order of the
      // properties is the order of the writes.
      foreach (var vPropertyInfo in vTipiCampo)
         pRiga = ScriviCampo(pRiga, (dynamic)vPropertyInfo.GetValue(this));

      return pRiga;
   }

   public string ScriviCampo<T>(string pRiga, CCampo<T> pCampo)
   {
      return pCampo.Scrivi(pRiga);
   }

   /// <summary>
   /// Writes the groups in list order; an empty list returns the line unchanged.
   /// </summary>
   public string ScriviCampo<T>(string pRiga, List<T> pListaGruppiCampi) where T : CGruppoCampi, new()
   {
      var vGruppoCampi = new T();

      foreach (CGruppoCampi vGruppo in pListaGruppiCampi)
      {
         pRiga = ScriviCampo(pRiga, vGruppo);
      }

      return pRiga;
   }

   public string ScriviCampo(string pRiga, CGruppoCampi pGruppoCampi)
   {
      return pGruppoCampi.Scrivi(pRiga);
   }

   private void ConfiguraCampo<T>(
      CCampo<T> pCampo,
      CCampo_Struttura<T> pStruttura)
   {
      if (pCampo == null)
         Istanza.Globale.App.Errori.RaiseError(new Exception("Il campo è stato inizializzato con New() nella dichiarazione della proprietà?"));

      // When no description was given, it defaults to the name of this object's property holding
      // the field, or "" if none is found.
      if (string.IsNullOrEmpty(pCampo.Descrizione)) pCampo.Descrizione = this.GetPropertyOfThisValue(pCampo, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Name ?? "";

      // Links the structure to the field and the field to both its owner and its structure.
      pStruttura.Campo = pCampo;
      pCampo.ContenutoIn = this;
      pCampo.Struttura = pStruttura;
   }

   public void ConfiguraCampoCSV<T>(CCampo<T> pCampo, int pIndice, bool pFacoltativo = false)
   {
      var vCampoCSV = new CCampoCSV<T>(pIndice);
      pCampo.Facoltativo = pFacoltativo;

      ConfiguraCampo(pCampo, vCampoCSV);
   }

   /// <summary>
   /// The start position goes to the structure, while the length and the optional flag are stored
   /// on the field itself.
   /// </summary>
   public void ConfiguraCampoPosizionale<T>(CCampo<T> pCampo, int pInizio, int pLunghezza, bool pFacoltativo = false)
   {
      var vCampoPosizionale = new CCampoPosizionale<T>(pInizio);
      pCampo.Lunghezza = pLunghezza;
      pCampo.Facoltativo = pFacoltativo;

      ConfiguraCampo(pCampo, vCampoPosizionale);
   }

   /// <summary>
   /// Reuses the length and the optional flag the field already carries.
   /// </summary>
   public void ConfiguraCampoPosizionale<T>(CCampo<T> pCampo, int pInizio)
   {
      ConfiguraCampoPosizionale(pCampo, pInizio, pCampo.Lunghezza, pCampo.Facoltativo);
   }
}
