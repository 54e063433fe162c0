/*
 * Holds a selectable field's description: the record type, the field type, its name and an
 * optional description, set by the constructor.
 */
using System;

namespace Common.TracciatiOld.Struttura;

public class CCampoSelezionabile
{
   public Type TypeRecord { get; set; }
   public Type TypeCampo { get; set; }
   public string Nome { get; set; }
   public string Descrizione { get; set; }

   public CCampoSelezionabile(Type pTypeRecord, Type pTypeCampo, string pNome, string pDescrizione = "")
   {
      TypeRecord = pTypeRecord;
      TypeCampo = pTypeCampo;
      Nome = pNome;
      Descrizione = pDescrizione;
   }
}
