namespace Fiscali.Forniture
{
    /// <summary>
    /// Classe per la gestione dei contatti di tipo Fiscale
    /// </summary>
    public class CCondominioFiscali
    {
        /// <summary>
        /// [F001 | X(16) | Obbligatorio] - Codice fiscale del sostituto di imposta / Amministratore periodico
        /// </summary>
        public string? CodiceFiscale { get; set; }

        /// <summary>
        /// [F002 | N(1) | Obbligatorio] - Contiene valore F
        /// </summary>
        public bool? IsCondominioMinimo { get; set; }

        /// <summary>
        /// [F004 | X(4) | Obbligatorio] - Codice catastale luogo di residenza nel formato alfanumerico di quattro caratteri comprensivo della lettera "Z" qualora il luogo di residenza si trova all'estero
        /// </summary>
        public string? CodiceCatastale { get; set; }

        /// <summary>
        /// [F005 | X(76) | Obbligatorio] - Denominazione
        /// </summary>
        public string? Denominazione { get; set; }

        /// <summary>
        /// [F006 | X(40) | Obbligatorio] - Comune di residenza ovvero la dicitura “ESTERO”
        /// </summary>
        public string? Comune { get; set; }

        /// <summary>
        /// [F007 | X(2) | Obbligatorio] - Sigla della provincia di residenza o lo "stato estero" di residenza
        /// </summary>
        public string? Provincia { get; set; }

        /// <summary>
        /// [F008 | X(5) | Obbligatorio] - Codice di avviamento postale (previsto solo per le residenze italiane)
        /// </summary>
        public string? CAP { get; set; }

        /// <summary>
        /// [F009 | X(35) | Obbligatorio] - Indirizzo di residenza ovvero lo "stato federato" per le residenze all'estero
        /// </summary>
        public string? Indirizzo { get; set; }

        /// <summary>
        /// [F020 | X(16) | Facoltativo] - Codice fiscale dell’Amministratore (va indicato solo se il soggetto a cui si riferisce la certificazione è il Condominio)
        /// </summary>
        public string? CodiceFiscaleAmministratore { get; set; }

        /// <summary>
        /// [F021 | X(61) | Facoltativo] - Cognome e primo nome dell’Amministratore (va indicato solo se il soggetto a cui si riferisce la certificazione è il Condominio)
        /// </summary>
        public string? CognomeNomeAmministratore { get; set; }

    }
}
