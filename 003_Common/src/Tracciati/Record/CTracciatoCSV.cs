/*
 * Configures a semicolon-separated CSV tracciato with no fixed record length and an optional
 * header row built from record property names. The header is skipped on import and written on
 * export.
 */
using System.ComponentModel.DataAnnotations;
using System.Text;

namespace Common.Tracciati.Record
{
	public abstract class CTracciatoCSV : CTracciatoRecord
	{
		#region FIELDS

		/// <summary>
		/// Zero makes CRecord skip its total-length check.
		/// </summary>
		public override int LunghezzaRecord { get { return 0; } }
		public override char? SeparatoreCampi => ';';
		public override string EstensioneFile => "csv";
		public bool Intestazione { get; set; } = true;

		#endregion
		#region CONSTRUCTORS
		#endregion

		#region METHODS

		public override bool IsRigaDaEscludere(string pRiga, int pIndiceRiga)
		{
			if (base.IsRigaDaEscludere(pRiga, pIndiceRiga))
				return true;

			// With a header, the first row (index 0) is skipped after the base exclusions.
			if (Intestazione && pIndiceRiga == 0)
				return true;

			return false;
		}

		/// <summary>
		/// Trasforma in testo
		/// </summary>
		public override string TrasformaInTesto()
		{
			var result = new StringBuilder();

			// Calcola l'intestazione basata sui campi del modello
			if (Intestazione)
			{
				string intestazione = GetTestoIntestazione();
				result.AppendLine(intestazione);
			}

			// Aggiunge le righe di dati tramite la classe base
			result.AppendLine(base.TrasformaInTesto());

			return result.ToString();
		}

		private string GetTestoIntestazione()
		{
			var cr = IstanziaRecord("");

			// Column names come from the cached field list in its stored order; the record
			// instance is only used to reach that list.
			string intestazione = string.Join(SeparatoreCampi ?? ';',
				cr.GetCampi().Select(x => x.Proprietà.Name));

			return intestazione;
		}
		#endregion
	}
}
