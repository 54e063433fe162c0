/*
 * Checks a property with CADE_CF.IsValido_Numerico once IsValoreDaValidare accepts it against a
 * zero string of LunghezzaPIVA characters. The result is nested under a fresh OK result.
 */
using Common.ADE;
using Common.GestioneErrori;
using Common.Validatori;
using System.ComponentModel.DataAnnotations;

namespace Common.Entità.Attributi.TipiCampi.Fiscali;

public class PartitaIvaAttribute : TipoCampoAttribute
{
    public override CEsitoBase DoValidazione(CBase pEntità, COpzioniValidazioneBase pOpzioni)
    {
        CEsitoBase esito = new(EsitoOperazione.OK) { Titolo = "Validazione Codice Fiscale" };
        string? valore = (this.Proprietà.GetValue(pEntità) as string);
        if (this.IsValoreDaValidare(valore, new string('0', CADE_CF.LunghezzaPIVA)))
        {
            esito.AggiungiEsito(CADE_CF.IsValido_Numerico(valore!, this.EsitoSeNonValido));
        }
        return esito;
    }
}
