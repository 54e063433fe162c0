/*
 * Validates an IBAN property: null or empty values are skipped directly, without
 * IsValoreDaValidare. Any other value nests CCBI.IsIbanValido's result, so a non-Italian IBAN
 * yields its WarningRed notice.
 */
using Common.CBI;
using Common.GestioneErrori;
using Common.Validatori;
using System.ComponentModel.DataAnnotations;

namespace Common.Entità.Attributi.TipiCampi.CBI;

public class IBANAttribute : TipoCampoAttribute
{
    public override CEsitoBase DoValidazione(CBase pEntità, COpzioniValidazioneBase pOpzioni)
    {
        CEsitoBase esito = new(EsitoOperazione.OK) { Titolo = "Validazione IBAN" };
        
        // Validazione IBAN
        string? valore = (string?)this.Proprietà.GetValue(pEntità);
        if (!string.IsNullOrEmpty(valore))
        {
            esito.AggiungiEsito(CCBI.IsIbanValido(valore!, this.EsitoSeNonValido));
        }
        return esito;
    }
}
