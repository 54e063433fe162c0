/*
 * Checks that a numeric property has no more decimal places than NumeroDecimali. The value is
 * converted to text and parsed as a decimal. Null or non-numeric values are skipped without any
 * error. An error with EsitoSeNonValido is added when there are too many digits after the point.
 */
using System;

using Common.Entità.Attributi;
using Common.GestioneErrori;
using Common.Istanza;
using Common.Validatori;

namespace Common.Entità.Attributi.TipiCampi
{
    public abstract class TipoCampoNumericoAttribute : TipoCampoAttribute
    {
        /// <summary>
        /// Zero means integers only. With a positive count, that count is the upper limit.
        /// </summary>
        public int NumeroDecimali { get; set; } = 0;

        public override CEsitoBase DoValidazione(CBase pEntità, COpzioniValidazioneBase pOpzioni)
        {
            CEsitoBase vEsito = base.DoValidazione(pEntità, pOpzioni);

            Object vValore = Proprietà.GetValue(pEntità);
            decimal vValoreDecimal;
            // Dividing by the long 1.000… literal drops trailing zeros. Byte 2 of the decimal's
            // flags word is its scale. For example, 2.50 becomes 2.5 with scale 1, so it passes
            // when NumeroDecimali is 1. A value of 3.145 has scale 3 and fails when NumeroDecimali
            // is 2.
            if (vValore != null && decimal.TryParse(vValore.ToString(), out vValoreDecimal))
            {
                // Prelevo la quantità di cifre decimali del numero in input
                int vCifreDecimaliInput = BitConverter.GetBytes(decimal.GetBits(vValoreDecimal / 1.000000000000000000000000000000000m)[3])[2];

                // Controllo che il numero di cifre decimali sia quello che devo avere
                if ((NumeroDecimali == 0 && vCifreDecimaliInput > 0)
                        || (NumeroDecimali > 0 && vCifreDecimaliInput > NumeroDecimali))
                {
                    string vMessaggio = NumeroDecimali == 0
                        ? "Il valore non deve contenere cifre decimali."
                        : $"Il valore non può avere più di {NumeroDecimali} cifre decimali.";

                    CEsitoBase vEsitoAggiuntivo = new CEsitoBase(EsitoSeNonValido, vMessaggio);
                    vEsito.AggiungiEsito(vEsitoAggiuntivo);
                }   // if (vCifreDecimaliInput)
            }

            return vEsito;
        }
    }
}
