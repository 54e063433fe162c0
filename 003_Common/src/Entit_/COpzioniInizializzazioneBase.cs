/*
 * Options type with no members beyond a parameterless constructor; it carries no state.
 */
namespace Common.Entità {
    public class COpzioniInizializzazioneBase {
        public COpzioniInizializzazioneBase() {
        }
    }
}
