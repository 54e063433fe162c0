/*
 * Validates a CAB property together with the entity's ABI. It takes the first cached field whose
 * CustomAttributes include an ABIAttribute and reads its value. Then, if IsValoreDaValidare
 * accepts the CAB against five zeros, it nests CCBI.IsCABValido's result, which also checks that
 * pairing.
 */
using Common.CBI;
using Common.Estensioni;
using Common.GestioneErrori;
using Common.Validatori;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Common.Entità.Attributi.TipiCampi.CBI
{
    public class CABAttribute : TipoCampoAttribute
    {
        public override CEsitoBase DoValidazione(CBase pEntità, COpzioniValidazioneBase pOpzioni)
        {
            CEsitoBase esito = new(EsitoOperazione.OK) { Titolo = "Validazione CAB con ABI" };

            // Recupero l'eventuale ABI
            PropertyInfo? proprietàAbi = pEntità.GetType().GetCacheEntità().Campi.FirstOrDefault(x => x.CustomAttributes.OfType<ABIAttribute>().Any())?.Proprietà;
            // Stays empty when the entity has no ABI field. IsCABValido skips the pairing check
            // for an empty or null ABI, so only the format and CAB lookup rules apply.
            string? valoreABI = string.Empty;
            if (proprietàAbi != null)
            {
                valoreABI = proprietàAbi.GetValue(pEntità) as string;
            }

            // Validazione CAB
            string? valore = this.Proprietà.GetValue(pEntità) as string;
            if(this.IsValoreDaValidare(valore, new string('0', CCBI.LunghezzaCAB)))
            {
                esito.AggiungiEsito(CCBI.IsCABValido(valore!, valoreABI, this.EsitoSeNonValido));
            }
            return esito;
        }
    }
}
