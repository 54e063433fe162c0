/*
 * Validates an ABI property read by reflection as a string. It passes the value and a zero string
 * of LunghezzaABI characters to IsValoreDaValidare, and when that accepts, nests
 * CCBI.IsABIValido's result under a fresh OK result.
 */
using Common.CBI;
using Common.GestioneErrori;
using Common.Validatori;
using System.ComponentModel.DataAnnotations;

namespace Common.Entità.Attributi.TipiCampi.CBI;

public class ABIAttribute : TipoCampoAttribute
{
    public override CEsitoBase DoValidazione(CBase pEntità, COpzioniValidazioneBase pOpzioni)
    {
        CEsitoBase esito = new(EsitoOperazione.OK) { Titolo = "Validazione ABI" };
        string? valore = this.Proprietà.GetValue(pEntità) as string;
        if(this.IsValoreDaValidare(valore, new string('0', CCBI.LunghezzaABI)))
        {
            esito.AggiungiEsito(CCBI.IsABIValido(valore!, this.EsitoSeNonValido));
        }
        return esito;
    }
}
