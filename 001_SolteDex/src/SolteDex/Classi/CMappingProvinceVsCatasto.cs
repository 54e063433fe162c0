using System;
using System.Collections.Generic;

namespace SolteDex.Classi
{
    /// <summary>
    /// Restituisce il codice provincia come elencato nella combo 'provincia' del sito del catasto.
    /// Di norma è la sigla della provincia; fanno eccezione i comuni il cui ufficio catastale è in
    /// un'altra provincia, elencati in ProvinceDiverse (chiave: codice catastale del comune).
    /// </summary>
    public class CMappingProvinceVsCatasto
    {
        public Dictionary<string, string> ProvinceDiverse { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public CEsitoOperazione<string> GetProvinciaCatasto(string tipoUnita, string siglaProvincia, string codiceCatastaleComune)
        {
            if (!string.IsNullOrEmpty(codiceCatastaleComune) && ProvinceDiverse.TryGetValue(codiceCatastaleComune.Trim(), out string provincia))
            {
                return CEsitoOperazione<string>.CreaEsitoOK(provincia);
            }
            if (string.IsNullOrWhiteSpace(siglaProvincia))
            {
                return CEsitoOperazione<string>.CreaEsitoErrore("Provincia non indicata per il comune '" + codiceCatastaleComune + "'");
            }
            return CEsitoOperazione<string>.CreaEsitoOK(siglaProvincia.Trim().ToUpper());
        }
    }
}
