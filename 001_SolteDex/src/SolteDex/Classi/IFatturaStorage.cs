using System.Threading.Tasks;
using SolteDex.Classi.Dati;

namespace SolteDex.Classi
{
    /// <summary>
    /// Archivio delle fatture del chiamante: le fatture già presenti si saltano, le nuove si salvano
    /// </summary>
    public interface IFatturaStorage
    {
        /// <summary>
        /// datoAggiuntivo true se la fattura è già archiviata
        /// </summary>
        Task<CEsitoOperazione<bool>> FatturaEsiste(CDatiFattura pFattura);

        Task SalvaFattura(CDatiFattura pFattura);
    }
}
