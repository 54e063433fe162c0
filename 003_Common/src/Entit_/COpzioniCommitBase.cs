/*
 * Options type with no members beyond a parameterless constructor; it holds no data.
 */
namespace Common.Entità {
    public class COpzioniCommitBase {
        public COpzioniCommitBase() {
        }
    }
}
