/*
 * Holds the texts and icons for a confirmation prompt, with three subclasses whose constructors
 * preset the wording for deletion, removal and unlinking. The property initializers of the base
 * class run before a subclass constructor body. A subclass therefore overrides only the properties
 * it assigns and keeps the rest, such as the cancel button text "Annulla".
 */
namespace Common.Varie
{
    public class CConfermaOperazione
    {
        /// <summary>
        /// Text properties start as empty strings, except the two button notes at the end, which
        /// start null unless a subclass sets them.
        /// </summary>
        public string Titolo { get; set; } = "";
        public string DicituraOperazione { get; set; } = "";
        public string TestoPulsanteOK { get; set; } = "OK";
        public string TestoPulsanteAnnulla { get; set; } = "Annulla";
        /// <summary>
        /// Typed as object, so no particular UI type is required; all three icons start null.
        /// </summary>
        public object Icona { get; set; }
        public object IconaOK { get; set; }
        public object IconaAnnulla { get; set; }
        public string NomeProprietàToString { get; set; } = "";
        public string TestoConferma { get; set; } = "";
        public string Avvertenze_TestoFisso { get; set; } = "";
        public string Avvertenze_TestoVariabile { get; set; } = "";
        public string NotaPulsanteOK { get; set; }
        public string NotaPulsanteAnnulla { get; set; }
    }
    public class CConfermaOperazione_Eliminazione : CConfermaOperazione
    {
        /// <summary>
        /// Leaves TestoPulsanteAnnulla, the icons and the warning texts at their base defaults.
        /// </summary>
        public CConfermaOperazione_Eliminazione()
        {

            Titolo = "Eliminazione";
            DicituraOperazione = "Eliminazione";
            TestoPulsanteOK = "Elimina";
            NotaPulsanteOK = "Procedere con l'eliminazione";
            NotaPulsanteAnnulla = "Non eliminare il dato";
        }
    }

    public class CConfermaOperazione_Rimozione : CConfermaOperazione
    {
        public CConfermaOperazione_Rimozione()
        {

            Titolo = "Rimozione";
            DicituraOperazione = "Rimozione";
            TestoPulsanteOK = "Rimuovi";
            NotaPulsanteOK = "Procedere con la rimozione";
            NotaPulsanteAnnulla = "Non rimuovere il dato";
        }
    }

    public class CConfermaOperazione_Scollegamento : CConfermaOperazione
    {
        public CConfermaOperazione_Scollegamento()
        {

            Titolo = "Scollegamento";
            DicituraOperazione = "Scollego";
            TestoPulsanteOK = "Scollegare";
            NotaPulsanteOK = "Procedere con l'operazione";
            NotaPulsanteAnnulla = "Non scollegare il dato";
        }
    }

}
