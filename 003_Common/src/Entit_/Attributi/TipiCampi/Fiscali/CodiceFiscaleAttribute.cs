/*
 * Validates a property that may hold either code form. Zero strings of both CADE_CF.LunghezzaPIVA
 * and CADE_CF.LunghezzaCF go to IsValoreDaValidare, and when it accepts the value, the result of
 * CADE_CF.IsValido is nested.
 */
using Common.ADE;
using Common.GestioneErrori;
using Common.Validatori;
using System.ComponentModel.DataAnnotations;

namespace Common.Entità.Attributi.TipiCampi.Fiscali;

public class CodiceFiscaleAttribute : TipoCampoAttribute
{
    public override CEsitoBase DoValidazione(CBase pEntità, COpzioniValidazioneBase pOpzioni)
    {
        CEsitoBase esito = new(EsitoOperazione.OK) { Titolo = "Validazione Codice Fiscale" };
        string? valore = (string?)this.Proprietà.GetValue(pEntità);
        List<string> valori = [new('0', CADE_CF.LunghezzaPIVA), new('0', CADE_CF.LunghezzaCF)];
        if (this.IsValoreDaValidare(valore, valori))
        {
            esito.AggiungiEsito(CADE_CF.IsValido(valore!, this.EsitoSeNonValido));
        }
        return esito;
    }
}
