using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Unicode;
using System.Xml.Serialization;
using Common.Entità;
using Common.Estensioni;
using Common.TracciatiOld.Campi;
using Common.TracciatiOld.Struttura;
using Common.Validatori;

namespace Common.TracciatiOld.Struttura;

/// <summary>
///    Gestisce un unico tipo di record
/// </summary>
public abstract class CTracciatoConRecord<T> : CTracciatoConRecord where T : CRecordOld
{
   protected void RaiseRecordNonIstanziatoException(string pTipo)
   {
      Istanza.Globale.App.Errori.RaiseError(new NotSupportedException("Il tipo di record " + pTipo.Virgoletta() + " non è instanziato in " + GetType().Name.Virgoletta()));
   }

   protected void RaiseRecordNonGestitoException(string pTipo)
   {
      Istanza.Globale.App.Errori.RaiseError(new NotSupportedException("Il tipo di record " + pTipo.Virgoletta() + " non è gestito in " + GetType().Name.Virgoletta()));
   }

   protected override CEsitoBase ElaboraDatiInput(CBase pDatiInput)
   {
      // The previous records are cleared before processing, so an import replaces the content
      // instead of adding to it.
      Record.Clear();

      return base.ElaboraDatiInput(pDatiInput);
   }

   public override CEsitoBase Leggi(string pTestoTracciato)
   {
      CEsitoBase vEsito = new CEsitoBase<bool>(GestioneErrori.EsitoOperazione.OK, "") { Titolo = "Lettura testo" };
      /*
       * Legge il testo
       */
      string vRiga;
      int vNumeroRiga = 0;
      using StringReader vLettore = new StringReader(pTestoTracciato);
      while ((vRiga = vLettore.ReadLine()) != null)
      {
         // Line numbers start at 1 and also count the lines that are skipped.
         vNumeroRiga++;

         // Esclude le righe inserite nelle intestazioni
         if (IsRigaDaEscludere(vRiga, vNumeroRiga)) continue;
         CRecordOld vRecord = null;
         try
         {
            string vTipoRecord = GetTipoRecord(vRiga);
            vRecord = IstanziaEdInizializzaRecord(vTipoRecord);
            vRecord?.Leggi(vRiga);
         }
         catch (Exception vEx)
         {
            // An exception ends only its own line: its half-filled record is dropped, the error
            // names the line, and reading goes on.
            if (vRecord is T vRecordLetto) Record.Remove(vRecordLetto);
            var vErrore = new CEsitoBase(vEx);
            vErrore.Descrizione = "Riga " + vNumeroRiga + ": " + vErrore.Descrizione;
            vEsito.AggiungiEsito(vErrore);
         }
      }

      return vEsito;
   }

   public override string Scrivi()
   {
      string vTesto = "";

      foreach (var vRecord in Record) vTesto = vRecord.Scrivi(vTesto);

      // Upper-casing applies to the whole text, terminators included.
      if (ScriviTuttoMaiuscolo) vTesto = vTesto.ToUpper();

      return vTesto;
   }

   public List<T> Record { get; set; } = new();
}

/// <summary>
///    Gestisce un solo tipo di record in formato CSV
/// </summary>
public abstract class CTracciatoCSV<T> : CTracciatoConRecord<T> where T : CRecordOld
{
   /// <summary>
   /// Delimited records have no fixed length.
   /// </summary>
   public override int GetLunghezzaRecord()
   {
      return 0;
   }

   public override string GetTipoRecord(string pRiga)
   {
      // There is a single record type, so the record type of a line is always empty.
      return "";
   }

   public override string EstensioneFile => "csv";
   public bool Intestazione { get; set; } = true;

   public string SeparatoreCampi { get; set; } = ";";

   public CTracciatoCSV()
   {
   }

   #region Metodi abstract

   /// <summary>
   ///    Collega il record al tracciato e lo aggiunge all'elenco dei record
   /// </summary>
   public override void InizializzaRecord(CRecordOld pRecord)
   {
      if (pRecord is T vRecord)
      {
         vRecord.ContenutoIn = this;
         Record.Add(vRecord);
         return;
      }

      // A record of another type raises an error and is not added.
      RaiseRecordNonGestitoException(pRecord.GetType().Name);
   }

   /// <summary>
   ///    Deve restituire vero per le righe da non processare.
   ///    Nel caso di formati CSV indicare le righe di commento nel tracciato
   /// </summary>
   /// <param name="pRiga"></param>
   /// <returns></returns>
   public override bool IsRigaDaEscludere(string pRiga, int pNumeroRiga)
   {
      if (base.IsRigaDaEscludere(pRiga, pNumeroRiga)) return true;
      // Esclude la prima riga in caso di formato CSV
      return Intestazione && pNumeroRiga == 1;
   }

   #endregion

   public override string Scrivi()
   {
      string vTesto = "";
      /*
       * Intestazioni, nel caso di formati CSV
       */
      if (Intestazione)
      {
         // The record is only used to list its properties for the header; IstanziaRecord does not
         // add it to the list.
         var vRecord = IstanziaRecord("");

         Type[] vTipi = { typeof(CCampo) };
         IEnumerable<PropertyInfo> vTipiCampo = vRecord.GetType().GetPropertiesEx(BindingFlags.Instance | BindingFlags.Public)
            .Where(x => x.IsOfTypesTest(CEstensioniPropertyInfo.SearchScope.Single, vTipi));

         var vSeparatoreCampi = SeparatoreCampi.ToString();
         // Header names are the names of the properties declared on the record type itself, in the
         // order reflection returns them.
         foreach (PropertyInfo vPropertyCampo in vTipiCampo) vTesto = vTesto.Concatena(vPropertyCampo.Name, vSeparatoreCampi);

         vTesto += TerminatoreRiga;
      }

      vTesto += base.Scrivi();
      return vTesto;
   }
}
