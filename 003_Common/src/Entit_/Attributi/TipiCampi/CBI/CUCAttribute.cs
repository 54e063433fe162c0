/*
 * Validates a CUC property, starting from the base class's validation result. If
 * IsValoreDaValidare accepts the value against an eight-zero string, it nests CCBI.IsCUCValido,
 * which checks only the eight-character length.
 */
using Common.CBI;
using Common.GestioneErrori;
using Common.Validatori;
using System.ComponentModel.DataAnnotations;

namespace Common.Entità.Attributi.TipiCampi.CBI
{
    public class CUCAttribute : TipoCampoAttribute
    {
        public override CEsitoBase DoValidazione(CBase pEntità, COpzioniValidazioneBase pOpzioni)
        {
            CEsitoBase esito = base.DoValidazione(pEntità, pOpzioni);

            // Validazione CUC
            string? valore = this.Proprietà.GetValue(pEntità) as string;
            if (this.IsValoreDaValidare(valore, new string('0', CCBI.LunghezzaCUC)))
            {
                esito.AggiungiEsito(CCBI.IsCUCValido(valore!, this.EsitoSeNonValido));
            }
            return esito;
        }
    }
}
