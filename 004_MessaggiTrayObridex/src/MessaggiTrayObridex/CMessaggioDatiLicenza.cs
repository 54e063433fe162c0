/*
 * Carries licence holder details and licence credentials as a named-pipe message tagged with the
 * InvioDatiLicenza action. Its ToString replaces the base one, so the text it builds leaves out
 * the action, the error state and Dati.
 */
using System;

namespace MessaggiTrayObridex {
	public class CMessaggioDatiLicenza:CMessaggioNamedPipesBase {
        public CMessaggioDatiLicenza() {
            Action = TipoMessaggioEnum.InvioDatiLicenza;
        }

        public string Nome { get; set; }
        public string Cognome { get; set; }
        public string RagioneSociale { get; set; }
        public string PartitaIva { get; set; }
        public string CodiceFiscale { get; set; }
        public string Presso { get; set; }
        public string Indirizzo { get; set; }
        public string NumeroCivico { get; set; }
        public string Comune { get; set; }
        public string Cap { get; set; }
        public string Provincia { get; set; }
        /// <summary>
        /// The only field here with a default value; every other string starts null until a caller
        /// sets it.
        /// </summary>
        public string CodiceNazione { get; set; }= "IT";
        public string Telefono { get; set; }
        public string Cellulare { get; set; }
        public string Email { get; set; }
        public string CodiceLicenza { get; set; }
        public string PasswordLicenza { get; set; }

        public override string ToString() {
			// Joins every field as "Label: value" pairs separated by " - ". A null property leaves
			// its label followed by nothing, because concatenating null in C# yields an empty
			// string. Password is the property inherited from the base message, not one declared
			// in this class.
			return "Nome: " + Nome +
				   " - Cognome: " + Cognome +
				   " - RagioneSociale: " + RagioneSociale +
				   " - PartitaIva: " + PartitaIva +
				   " - CodiceFiscale: " + CodiceFiscale +
				   " - Presso: " + Presso +
				   " - Indirizzo: " + Indirizzo +
				   " - NumeroCivico: " + NumeroCivico +
				   " - Comune: " + Comune +
				   " - Cap: " + Cap +
				   " - Provincia: " + Provincia +
				   " - CodiceNazione: " + CodiceNazione +
				   " - Telefono: " + Telefono +
				   " - Cellulare: " + Cellulare +
				   " - Email: " + Email +
				   " - Password: " + Password +
				   " - CodiceLicenza: " + CodiceLicenza +
				   " - PasswordLicenza: " + PasswordLicenza;
		}

	}
}
