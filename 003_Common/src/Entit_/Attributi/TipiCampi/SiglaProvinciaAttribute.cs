/*
 * Validates a province abbreviation. The country is read from another property of the same entity,
 * named by NomeProprietàNazione. The abbreviation is checked against the Italian list only when
 * that country counts as Italy. The check is skipped when the value is blank, when no country
 * property is configured, or when the country is not Italy.
 */
using System;

using Common.Entità.Attributi;
using Common.Estensioni;
using Common.GestioneErrori;
using Common.Istanza;
using Common.Istat;
using Common.Validatori;

namespace Common.Entità.Attributi.TipiCampi
{
    public class SiglaProvinciaAttribute : TipoCampoAttribute
    {
        /// <summary>
        /// This is the name of a sibling property, read through reflection at validation time.
        /// Leaving it empty disables the check.
        /// </summary>
        public String NomeProprietàNazione { get; set; }

        public override CEsitoBase DoValidazione(CBase pEntità, COpzioniValidazioneBase pOpzioni)
        {
            CEsitoBase vEsito = new CEsitoBase(EsitoOperazione.OK, "");
            vEsito.Titolo = "Validazione sigla provincia";

            string vValore = Proprietà.GetValue(pEntità) as string;

            if (!string.IsNullOrWhiteSpace(vValore) && !string.IsNullOrWhiteSpace(this.NomeProprietàNazione))
            {
                String vNazione = pEntità.GetPropertyValue(NomeProprietàNazione) as String;
                // A value with an unknown or non-Italian country is accepted here without any
                // check.
                if (Globale.App.Istat.IsItalia(vNazione))
                {
                    var vEsitoProvincia = Globale.App.Istat.SiglaProvinciaItaliana_IsValida(vValore, this.EsitoSeNonValido);
                    vEsito.AggiungiEsito(vEsitoProvincia);
                }
            }

            return vEsito;
        }
    }
}
