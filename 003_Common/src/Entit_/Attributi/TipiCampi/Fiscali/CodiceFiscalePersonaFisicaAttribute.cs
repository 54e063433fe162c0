/*
 * Checks a property with CADE_CF.IsValido_Testuale, passing string.Empty rather than a zero string
 * to IsValoreDaValidare. The nested result sits under a fresh OK result.
 */
using Common.ADE;
using Common.GestioneErrori;
using Common.Validatori;
using System.ComponentModel.DataAnnotations;

namespace Common.Entità.Attributi.TipiCampi.Fiscali;

public class CodiceFiscalePersonaFisicaAttribute : TipoCampoAttribute
{
    public override CEsitoBase DoValidazione(CBase pEntità, COpzioniValidazioneBase pOpzioni)
    {
        CEsitoBase esito = new(EsitoOperazione.OK) { Titolo = "Validazione codice fiscale alfanumerico" };
        string? valore = (this.Proprietà.GetValue(pEntità) as string);
        if (this.IsValoreDaValidare(valore, string.Empty))
        {
            esito.AggiungiEsito(CADE_CF.IsValido_Testuale(valore!, this.EsitoSeNonValido));
        }
        return esito;
    }
}
