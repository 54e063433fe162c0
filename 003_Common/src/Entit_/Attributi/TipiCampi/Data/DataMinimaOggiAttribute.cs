/*
 * Rejects a DateOnly property dated before today's local date: yesterday fails, while today
 * passes. DateOnly.MinValue counts as unset and always passes. A failure is nested with
 * EsitoSeNonValido. The property must hold a DateOnly, because the value is unboxed directly.
 */
using System.ComponentModel.DataAnnotations;
using Common.Validatori;
using Common.GestioneErrori;

namespace Common.Entità.Attributi.TipiCampi.Data;

public class DataMinimaOggiAttribute : AttributeEx
{
    public override CEsitoBase DoValidazione(CBase pEntità, COpzioniValidazioneBase pOpzioni)
    {
        CEsitoBase esito = new(EsitoOperazione.OK) { Titolo = "Validazione data superiore o uguale a data odierna" }; 
        DateOnly valore = (DateOnly)this.Proprietà.GetValue(pEntità)!;
        if(valore != DateOnly.MinValue && valore < DateOnly.FromDateTime(DateTime.Now))
        {
            CEsitoBase esitoConfronto = new(EsitoSeNonValido) { Descrizione = "La data deve essere superiore o uguale alla data odierna." };
            esito.AggiungiEsito(esitoConfronto);
        }
        
        return esito;
    }
}
