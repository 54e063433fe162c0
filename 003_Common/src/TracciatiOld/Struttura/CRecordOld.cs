using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Common.Estensioni;

namespace Common.TracciatiOld.Struttura;

/*
 * Gestisce un record il cui tracciato è conservato nella struttura
 * del record stesso
 * Può gestire anche campi al proprio interno ed altri record
 */

public abstract class CRecordOld : COggettoConCampi
{
   public virtual string GetTerminatoreRecord()
   {
      return GetTracciato<CTracciatoConRecord>().TerminatoreRiga;
   }

   /// <summary>
   ///    Definisce il carattere con cui riempire la riga a partire dalla fine dell'ultimo campo inserito.
   ///    Valorizzarla se i campi forniti NON ricoprono la lunghezza totale della riga
   /// </summary>
   public virtual char? GetCarattereRiempimentoRiga()
   {
      return null;
   }

   /// <summary>
   /// Appends this record's line, then the lines of the child records, to the text received, so the
   /// output follows the nesting depth-first.
   /// </summary>
   public override string Scrivi(string pTestoDaAggiornare)
   {
      CTracciatoConRecord vTracciato = GetTracciato<CTracciatoConRecord>();
      // The record's own fields start from an empty line; the text received is only appended to.
      var vRiga = base.Scrivi(string.Empty);
      var vTerminatore = GetTerminatoreRecord();
      /*
       * Va riempita la riga partendo dalla fine dell'ultimo campo inserito?
       */
      var vCarattere = GetCarattereRiempimentoRiga();
      // The padding width is the record length minus the terminator and one more character; for
      // example length 120 with a two-character terminator pads to 117.
      if (vCarattere.HasValue) vRiga = vRiga.RiempiDestra(vCarattere.Value, vTracciato.GetLunghezzaRecord() - vTerminatore.Length - 1);

      pTestoDaAggiornare = pTestoDaAggiornare + vRiga + vTerminatore;

      Type[] vTipi = { typeof(CRecordOld) };
      IEnumerable<PropertyInfo> vTipiRecord = GetType().GetPropertiesEx(BindingFlags.Instance | BindingFlags.Public)
         .Where(x => x.IsOfTypesTest(CEstensioniPropertyInfo.SearchScope.All, vTipi))
         .ToList();
      foreach (PropertyInfo vTipo in vTipiRecord)
      {
         var vPropertyValue = vTipo.GetValue(this);
         // A property of a record type is written as a single record; any other enumerable
         // property is scanned for record items, and items of other types are skipped.
         if (typeof(CRecordOld).IsAssignableFrom(vTipo.PropertyType))
         {
            CRecordOld vRecord = vPropertyValue as CRecordOld;
            // A null record is excluded by the default IsRecordDaEscludere, so the call on vRecord
            // only happens for a non-null value unless the override changes that rule.
            if (!vTracciato.IsRecordDaEscludere(vRecord)) pTestoDaAggiornare = vRecord.Scrivi(pTestoDaAggiornare);
         }
         else
         {
            if (vPropertyValue is IEnumerable vEnumerabile)
               foreach (var vEnumVoce in vEnumerabile)
               {
                  var vRecord = vEnumVoce as CRecordOld;
                  if (vRecord != null && !vTracciato.IsRecordDaEscludere(vRecord)) pTestoDaAggiornare = vRecord.Scrivi(pTestoDaAggiornare);
               }
         }
      }

      return pTestoDaAggiornare;
   }

   // Istanza campo selezionabile
   protected CCampoSelezionabile IstanziaCampoSelezionabile(Type pTipoRecord, Type pTipoCampo, string pNomeProprietà, string pDescrizione = "")
   {
      return new CCampoSelezionabile(pTipoRecord, pTipoCampo, pNomeProprietà, pDescrizione);
   }

   #region Interfaccia IDebug

   public override string ToStringNoDebug => GetType().Name;

   #endregion
}
