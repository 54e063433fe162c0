/*
 * Validates an account-number property read as a string. It passes the value to IsValoreDaValidare
 * with a twelve-zero string, and when that accepts, nests CCBI.IsNumeroContoCorrenteValido, whose
 * length and letters-or-digits rules report separately.
 */
using Common.CBI;
using Common.GestioneErrori;
using Common.Validatori;
using System.ComponentModel.DataAnnotations;

namespace Common.Entità.Attributi.TipiCampi.CBI;

public class NumeroContoCorrenteAttribute : TipoCampoAttribute
{
    public override CEsitoBase DoValidazione(CBase pEntità, COpzioniValidazioneBase pOpzioni)
    {
        CEsitoBase esito = new(EsitoOperazione.OK) { Titolo = "Validazione Numero conto corrente" };
        string? valore = (this.Proprietà.GetValue(pEntità) as string);
        if (this.IsValoreDaValidare(valore, new string('0', CCBI.LunghezzaNumeroContoCorrente)))
        {
            esito.AggiungiEsito(CCBI.IsNumeroContoCorrenteValido(valore!, this.EsitoSeNonValido));
        }
        return esito;
    }
}
