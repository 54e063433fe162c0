/*
 * Validates a postal-code property. An empty or null value is skipped, and so is a code made of
 * zeros of exactly the length set in CIstat.LunghezzaCAP. Required properties are still checked in
 * both cases. Any other value goes to CIstat.CAP_IsValido, and its result is attached.
 */
using System;

using Common.Entità.Attributi;
using Common.GestioneErrori;
using Common.Istat;
using Common.Validatori;

namespace Common.Entità.Attributi.TipiCampi
{
    public class CAPAttribute : TipoCampoAttribute
    {
        public override CEsitoBase DoValidazione(CBase pEntità, COpzioniValidazioneBase pOpzioni)
        {
            CEsitoBase vEsito = new CEsitoBase(EsitoOperazione.OK, "");
            vEsito.Titolo = "Validazione CAP";

            // A property that is not a string gives null here. It is then validated only when it
            // is required.
            string vValore = Proprietà.GetValue(pEntità) as string;
            // Il numero di zeri è esatto e non flessibile
            if (this.IsValoreDaValidare(vValore, new String('0', CIstat.LunghezzaCAP)))
            {
                var vEsitoCAP = CIstat.CAP_IsValido(vValore, this.EsitoSeNonValido);
                vEsito.AggiungiEsito(vEsitoCAP);
            }
            return vEsito;
        }
    }
}
