using Common.Contesto;

namespace Common.Entità {
    /// <summary>
    /// Base options passed to entity validation; the context is optional and may be null.
    /// </summary>
    public class COpzioniValidazioneBase {
        /// <summary>
        /// Utilizzato dalle entità e dai calcolati per capire se l'operatore sta lavorando sulla stessa società di dove
        /// l'entità ha operato allora può processare il campo in modo da autorizzare l'operazione che compie
        /// </summary>
        public IContesto? Contesto { get; set; }
        public COpzioniValidazioneBase() {
        }
    }
}
