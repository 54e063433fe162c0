/*
 * Options type with only a parameterless constructor and no fields or properties.
 */
namespace Common.Entità {
    public class COpzioniRicaricaBase {
        public COpzioniRicaricaBase() {
        }
    }
}
