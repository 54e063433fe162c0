/*
 * Outcome codes numbered from ND at 0 up to Errore at 50.
 */
namespace Common.GestioneErrori {
    public enum EsitoOperazione {
        ND = 0,
        OK = 10,
        OK_Parziale = 20,
        Warning = 30,
        WarningRed = 40,
        Annullato = 45,
        Errore = 50,
    }
}
