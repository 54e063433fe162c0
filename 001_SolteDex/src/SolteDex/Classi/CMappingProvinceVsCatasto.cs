namespace SolteDex.Classi
{
    /// <summary>
    /// Restituisce il codice provincia come elencato nella combo 'provincia' del sito del catasto:
    /// la sigla della provincia.
    /// </summary>
    public class CMappingProvinceVsCatasto
    {
        public CEsitoOperazione<string> GetProvinciaCatasto(string pTipoUnita, string pSiglaProvincia, string pCodiceCatastaleComune)
        {
            if (string.IsNullOrWhiteSpace(pSiglaProvincia))
            {
                return CEsitoOperazione<string>.CreaEsitoErrore("Provincia non indicata per il comune '" + pCodiceCatastaleComune + "'");
            }
            return CEsitoOperazione<string>.CreaEsitoOK(pSiglaProvincia.Trim().ToUpper());
        }
    }
}
