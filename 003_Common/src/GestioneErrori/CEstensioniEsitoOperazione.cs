namespace Common.GestioneErrori {
    public static class CEstensioniEsitoOperazione {

        /// <summary>
        /// ND, OK e OK_Parziale: nessun avviso né errore.
        /// </summary>
        public static bool IsOK(this EsitoOperazione pEsito) {
            return pEsito == EsitoOperazione.ND || pEsito == EsitoOperazione.OK || pEsito == EsitoOperazione.OK_Parziale;
        }

        /// <summary>
        /// Avvisi, anche gravi.
        /// </summary>
        public static bool IsWarning(this EsitoOperazione pEsito) {
            return pEsito == EsitoOperazione.Warning || pEsito == EsitoOperazione.WarningRed;
        }

        /// <summary>
        /// Avvisi gravi (possibili errori) da confermare.
        /// </summary>
        public static bool IsWarningConConferma(this EsitoOperazione pEsito) {
            return pEsito == EsitoOperazione.WarningRed;
        }

        /// <summary>
        /// Errore, e Annullato che sta sopra ogni avviso.
        /// </summary>
        public static bool IsErrore(this EsitoOperazione pEsito) {
            return pEsito == EsitoOperazione.Errore || pEsito == EsitoOperazione.Annullato;
        }
    }
}
