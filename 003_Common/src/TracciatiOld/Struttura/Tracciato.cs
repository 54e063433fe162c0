/*
 * Base classes for text files made of records. Importa validates the input, runs ElaboraDatiInput,
 * then validates the imported result, stopping after any step whose outcome is an error.
 * LeggiDaFile reads the text through the application file system and passes it to Leggi; SalvaFile
 * writes what Scrivi produces. CTracciatoConRecord adds creating records from a type code, rules
 * for skipping lines and records, a line terminator and JSON serialization.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Unicode;
using System.Xml.Serialization;
using Common.Entità;
using Common.Estensioni;
using Common.TracciatiOld.Struttura;
using Common.Validatori;

namespace Common.TracciatiOld.Struttura;

/// <summary>
///    Gestisce un file di testo formato da più record suddivisi per tipo.
/// </summary>
public abstract class CTracciato : CBase
{
   // Predispone l'operazione di importazione dei dati
   public CEsitoBase Importa(CBase pDatiInput)
   {
      // The outcome starts as ND; each step's outcome is merged into it before the error check.
      CEsitoBase vEsito = new CEsitoBase(GestioneErrori.EsitoOperazione.ND, "") { Titolo = "Importazione dati" };

      // Validazione preliminare dati da processare
      vEsito.AggiungiEsito(Istanza.Globale.App.GestoreValidazione.Validazione(pDatiInput, null));
      // Input that fails validation is never processed.
      if (vEsito.IsErrore) return vEsito;

      // Elaborazione dati
      vEsito.AggiungiEsito(ElaboraDatiInput(pDatiInput));
      if (vEsito.IsErrore) return vEsito;

      // Validazione finale elementi appena importati
      vEsito.AggiungiEsito(Istanza.Globale.App.GestoreValidazione.Validazione(this, null));

      return vEsito;
   }

   /// <summary>
   /// By default does nothing and reports OK; derived tracciati override it to fill themselves from
   /// the input.
   /// </summary>
   protected virtual CEsitoBase ElaboraDatiInput(CBase pDatiInput)
   {
      return new CEsitoBase(GestioneErrori.EsitoOperazione.OK, "") { Titolo = "Elaborazione dati input" };
   }

   // Carica il file e richiama "Leggi" per l'effettiva lettura dei record
   public virtual CEsitoBase LeggiDaFile(string pPercorso)
   {
      CEsitoBase vEsito = new CEsitoBase(GestioneErrori.EsitoOperazione.OK, "") { Titolo = "Lettura da file", RiferimentoValoreElaborato = pPercorso };

      CEsitoBase<string> vCarica = Istanza.Globale.App.FileSystem.ReadAllText(pPercorso);
      // A failed read is added to the outcome; the text is parsed only when it was read.
      if (vCarica.IsErrore) vEsito.AggiungiEsito(vCarica);
      else vEsito.AggiungiEsito(Leggi(vCarica.Dato));

      return vEsito;
   }

   /*
    * Salva l'intera struttura sul file indicato
    */
   public CEsitoBase SalvaFile(string pPercorso)
   {
      // Both checks run before writing so their errors are collected together, and Scrivi runs
      // even when the path is empty. The file is written only if the outcome is still OK.
      CEsitoBase vEsito = new CEsitoBase(GestioneErrori.EsitoOperazione.OK, "") { Titolo = "Salva file", RiferimentoValoreElaborato = pPercorso };
      /*
       * Verifica nome file
       */
      if (string.IsNullOrEmpty(pPercorso))
      {
         CEsitoBase vErrore = new CEsitoBase(GestioneErrori.EsitoOperazione.Errore, "");
         vErrore.Descrizione = "Indicare il nome del file da creare.";
         vEsito.AggiungiEsito(vErrore);
      }

      var vTesto = Scrivi();
      /*
       * Controlla il testo da scrivere sul file
       */
      if (string.IsNullOrEmpty(vTesto))
      {
         CEsitoBase vErrore = new CEsitoBase(GestioneErrori.EsitoOperazione.Errore, "");
         vErrore.Descrizione = "Nessun dato da scrivere nel file";
         vEsito.AggiungiEsito(vErrore);
      }

      /*
       * Crea il file
       */
      if (vEsito.IsOK) vEsito.AggiungiEsito(Istanza.Globale.App.FileSystem.WriteAllText(pPercorso, vTesto));

      return vEsito;
   }

   public abstract CEsitoBase Leggi(string pTestoTracciato);

   public abstract string Scrivi();

   public abstract string EstensioneFile { get; }

   public virtual void Stampa()
   {
   }
}

/// <summary>
///    Tracciato composto da record
/// </summary>
public abstract class CTracciatoConRecord : CTracciato
{
   /// <summary>
   /// Returns a new record for the given type code; a null result means the type is not handled, as
   /// the check at 382 shows.
   /// </summary>
   public abstract CRecordOld IstanziaRecord(string pTipoRecord);

   public abstract void InizializzaRecord(CRecordOld pRecord);

   public abstract string GetTipoRecord(string pRiga);

   public abstract int GetLunghezzaRecord();

   [JsonIgnore]
   public bool ScriviTuttoMaiuscolo { get; set; }

   /// <summary>
   /// Wraps the abstract factory: it raises an error for an unhandled type, then sets the record's
   /// owner.
   /// </summary>
   public virtual CRecordOld IstanziaRecord(string pTipoRecord, object pContenutoIn)
   {
      CRecordOld vRecord = IstanziaRecord(pTipoRecord);
      if (vRecord == null)
         Istanza.Globale.App.Errori.RaiseError("Il record di tipo " + pTipoRecord.Virgoletta() + " non è gestito nel tracciato " + GetType().Name.Virgoletta());

      vRecord.ContenutoIn = pContenutoIn;
      return vRecord;
   }

   public virtual string SerializzaInJson()
   {
      // Casting to dynamic makes the serializer use the runtime type, so a derived tracciato's own
      // properties are written too.
      return JsonSerializer.Serialize((dynamic)this, IstanziaOnzioniSerializzazione());
   }

   public virtual JsonSerializerOptions IstanziaOnzioniSerializzazione()
   {
      JsonSerializerOptions vOpzioni = new JsonSerializerOptions();
      vOpzioni.WriteIndented = true;
      // Basic Latin and Latin-1 Supplement characters, which include accented letters, are written
      // unescaped; all others are escaped.
      vOpzioni.Encoder = JavaScriptEncoder.Create(UnicodeRanges.BasicLatin, UnicodeRanges.Latin1Supplement);
      // Reference cycles are written as null instead of making serialization throw.
      vOpzioni.ReferenceHandler = ReferenceHandler.IgnoreCycles;
      vOpzioni.IgnoreReadOnlyProperties = true;
      return vOpzioni;
   }

   public virtual CRecordOld IstanziaEdInizializzaRecord(string pTipoRecord)
   {
      CRecordOld vRecord = IstanziaRecord(pTipoRecord);
      // The record goes to InizializzaRecord without a null check.
      InizializzaRecord(vRecord);
      return vRecord;
   }

   /// <summary>
   ///    Deve restituire vero per le righe da non processare
   /// </summary>
   public virtual bool IsRigaDaEscludere(string pRiga, int pNumeroRiga)
   {
      // By default only null or empty lines are skipped.
      return string.IsNullOrEmpty(pRiga);
   }

   public virtual bool IsRecordDaEscludere(CRecordOld pRecord)
   {
      // By default only null records are skipped when writing.
      return pRecord == null;
   }

   /// <summary>
   /// Defaults to the platform newline, which is "\r\n" on Windows.
   /// </summary>
   [JsonIgnore]
   public string TerminatoreRiga { get; set; } = Environment.NewLine;
}
