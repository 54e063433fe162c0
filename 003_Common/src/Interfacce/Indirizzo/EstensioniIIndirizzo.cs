/*
 * Turns an IIndirizzo into text. FromattaPressoIndirizzoCivico builds the street block (optional
 * Presso, street, house number). Formatta appends the block with postcode, municipality and
 * province, plus the nation when it is foreign, joining the blocks with pSeparatoreBlocchi. The
 * two wrappers pick a space or a newline as that separator.
 */
using Common.Istanza;
using Common.Estensioni;
using System;

namespace Common.Interfacce.Indirizzo {
	public static class EstensioniIIndirizzo {
		/// <summary>
		/// A null address gives an empty string rather than an exception. The street block comes
		/// first, then the CAP/municipality/province block, then the nation if one is shown.
		/// </summary>
		public static string Formatta(this Indirizzo.IIndirizzo pIndirizzo, string pSeparatoreBlocchi = " ", string pSeparatoreIndirizzoCivico = ", ", string pSeparatoreCapComuneProvincia = " ", ComuneLocalitàMode pComuneLocalitàMode = ComuneLocalitàMode.ComuneLocalità, bool pIncludiPresso = true) {
			if (pIndirizzo is null) {
				return string.Empty;
			}

			var v_StringaIndirizzo = "";
			var v_Via = FromattaPressoIndirizzoCivico(pIndirizzo, pSeparatoreBlocchi, pSeparatoreIndirizzoCivico, pIncludiPresso);

			//Verifichiamo la modalità
			var v_Mode = string.IsNullOrWhiteSpace(pIndirizzo.Località) ? ComuneLocalitàMode.SoloComune : pComuneLocalitàMode;

			//Scegliamo la stringa del Comune in base alla modalità
			var v_Stringa = v_Mode switch {
				ComuneLocalitàMode.SoloComune => (pIndirizzo.Comune),
				ComuneLocalitàMode.SoloLocalità => pIndirizzo.Località,
				ComuneLocalitàMode.ComuneLocalità => pIndirizzo.Comune.Trim().Concatena(pIndirizzo.Località?.Trim(), pSeparatoreCapComuneProvincia),
				_ => pIndirizzo.Comune
			};

			var v_StringaCom = pIndirizzo.CAP.Trim().Concatena(v_Stringa?.Trim(), pSeparatoreCapComuneProvincia)
									.Concatena(pIndirizzo.Provincia?.Trim(), pSeparatoreCapComuneProvincia);

			v_StringaIndirizzo = v_Via;
			v_StringaIndirizzo = v_StringaIndirizzo.Concatena(v_StringaCom, pSeparatoreBlocchi);
			// The nation is appended in upper case only when it is not blank and Istat.IsItalia
			// rejects it, so Italian addresses never show a country.
			if (!string.IsNullOrWhiteSpace(pIndirizzo.Nazione) && !Globale.App.Istat.IsItalia(pIndirizzo.Nazione)) {
				v_StringaIndirizzo = v_StringaIndirizzo.Concatena(pIndirizzo.Nazione.Trim().ToUpper(), pSeparatoreBlocchi);
			}

			return v_StringaIndirizzo;
		}
		/// <summary>
		/// Formatta passes its block separator as pSeparatorePressoIndirizzo, so in the multi-line
		/// form Presso sits on its own line. Presso is left out when pIncludiPresso is false or
		/// Presso is blank.
		/// </summary>
		public static string FromattaPressoIndirizzoCivico(this Indirizzo.IIndirizzo pIndirizzo, string pSeparatorePressoIndirizzo = null, string pSeparatoreIndirizzoCivico = ", ", bool pIncludiPresso = true) {
			string v_Presso = (pIncludiPresso && !string.IsNullOrWhiteSpace(pIndirizzo.Presso)) ? pIndirizzo.Presso.Trim() : null;
			var v_Via = pIndirizzo.Indirizzo.Trim().Concatena(pIndirizzo.NumeroCivico?.Trim(), pSeparatoreIndirizzoCivico);
			return v_Presso is null ? v_Via : v_Presso.Concatena(v_Via, pSeparatorePressoIndirizzo);
		}

		/// <summary>
		/// Keeps the default space between blocks and shows both municipality and locality.
		/// </summary>
		public static string FormattaSuUnaRiga(this Indirizzo.IIndirizzo pIndirizzo, string pSeparatoreIndirizzoCivico = ", ", string pSeparatoreCapComuneProvincia = " ", ComuneLocalitàMode pComuneLocalitàMode = ComuneLocalitàMode.ComuneLocalità) {
			return pIndirizzo.Formatta(pSeparatoreIndirizzoCivico: pSeparatoreIndirizzoCivico, pSeparatoreCapComuneProvincia: pSeparatoreCapComuneProvincia, pComuneLocalitàMode: pComuneLocalitàMode);
		}

		/// <summary>
		/// Uses a newline between blocks and by default shows the municipality only.
		/// </summary>
		public static string FormattaSuPiùRighe(this Indirizzo.IIndirizzo pIndirizzo, string pSeparatoreIndirizzoCivico = ", ", string pSeparatoreCapComuneProvincia = " ", ComuneLocalitàMode pComuneLocalitàMode = ComuneLocalitàMode.SoloComune) {
			return pIndirizzo.Formatta(pSeparatoreBlocchi: Environment.NewLine, pSeparatoreIndirizzoCivico: pSeparatoreIndirizzoCivico, pSeparatoreCapComuneProvincia: pSeparatoreCapComuneProvincia, pComuneLocalitàMode: pComuneLocalitàMode);
		}
	}
}
