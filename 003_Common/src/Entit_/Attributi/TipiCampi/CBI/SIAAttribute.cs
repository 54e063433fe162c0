/*
 * Validates a SIA property, starting from the base class's validation result. If
 * IsValoreDaValidare accepts the value against a five-zero string, it nests CCBI.IsSIAValido,
 * which checks only the five-character length.
 */
using Common.CBI;
using Common.GestioneErrori;
using Common.Validatori;
using System.ComponentModel.DataAnnotations;

namespace Common.Entità.Attributi.TipiCampi.CBI
{
    public class SIAAttribute : TipoCampoAttribute
    {
        public override CEsitoBase DoValidazione(CBase pEntità, COpzioniValidazioneBase pOpzioni)
        {
            CEsitoBase esito = base.DoValidazione(pEntità, pOpzioni);

            // Validazione SIA
            string? valore = this.Proprietà.GetValue(pEntità) as string;
            if (this.IsValoreDaValidare(valore, new string('0', CCBI.LunghezzaSIA)))
            {
                esito.AggiungiEsito(CCBI.IsSIAValido(valore!, this.EsitoSeNonValido));
            }
            return esito;
        }
    }
}
