namespace Fiscali.Anno2026.CS.SorgenteDati
{
    using Common.Annotazioni;
    using Common.Entità;
    using Common.Entità.Attributi.TipiCampi.Fiscali;

    /// <summary>
    /// Classe SoggettiSpesa.
    /// </summary>
    public class CCS_SoggettiSpesa : CBase
    {
        /// <summary>
        /// Back-link set by CCS_UnitàImmobiliare.AggiungiSoggettoSpesa; null until the subject is
        /// added to a unit. DefinisciSituazioneParticolare reads it, so it must be added first.
        /// </summary>
        internal CCS_UnitàImmobiliare UnitàImmobiliare { get; set; }

        [CodiceFiscale]
        public string CodiceFiscale { get; set; }

        public CS_TipoSoggettoSpesa Tipo { get; set; }

        public int ImportoSpesa { get; set; }

        public CS_FlagPagamento FlagPagamento { get; set; }

        public CS_ImpostazioneCredito ImpostazioneCredito { get; set; }

        public CS_TipoAbitazionePrincipale TipoAbitazionePrincipale { get; set; }

        /// <summary>
        /// Restituisce 0 se l'unità immobiliare è abitativa, 1 se l'impostazione credito
        /// è non applicabile o non ceduta, altrimenti 2.
        /// </summary>
        /// <returns>il valore definito dall'algoritmo.</returns>
        internal int DefinisciSituazioneParticolare()
        {
            if (UnitàImmobiliare.Tipo == CS_TipoUnitàImmobiliare.Abitativa)
            {
                return (int)CS_ImpostazioneCredito.NonCedibileNonApplicabile;
            }

            if (ImpostazioneCredito is CS_ImpostazioneCredito.NonCedibileNonApplicabile or CS_ImpostazioneCredito.NonCedutoNonCorrisposto)
            {
                return (int)CS_ImpostazioneCredito.NonCedutoNonCorrisposto;
            }

            return (int)CS_ImpostazioneCredito.CedutoSoggettiDiversiFornitori;
        }

        /// <summary>
        /// Testo da visualizzare per questo oggetto.
        /// </summary>
        /// <returns>La stringa indicante il codice fiscale.</returns>
        public override string ToString()
        {
            // A blank or whitespace code falls back to the base text rather than an empty label.
            if (string.IsNullOrWhiteSpace(CodiceFiscale))
            {
                return base.ToString();
            }

            return CodiceFiscale;
        }
    }
}
