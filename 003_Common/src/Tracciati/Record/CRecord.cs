/*
 * Adds record-level rules on top of field-based text conversion: the row separator and a fixed
 * total length when writing, and assignment of properties field by field when reading.
 */
using System.Linq.Expressions;
using Common.Estensioni;
using static Common.Istanza.Globale;

namespace Common.Tracciati.Record
{
	public abstract class CRecord : COggettoConCampi
	{
		#region CONSTRUCTORS

		#endregion

		#region METHODS

		public override string TrasformaInTesto(CTracciatoRecord pTracciato,int pIndiceElemento = 0)
		{
			string risultato = base.TrasformaInTesto(pTracciato,pIndiceElemento);

			// Aggiunta del separatore riga se specificato
			if(!string.IsNullOrEmpty(pTracciato.SeparatoreRighe))
			{
				risultato = risultato + pTracciato.SeparatoreRighe;
			}

			// The length includes the row separator; with LunghezzaRecord 100 and separator
			// "\r\n", the fields must total 98 characters. Zero or less disables the check.
			if(pTracciato.LunghezzaRecord > 0 && risultato.Length!=pTracciato.LunghezzaRecord)
			{
				throw App.Errori.RaiseLengthValueException($"{this.GetType().Name}: lunghezza {risultato.Length} invece di {pTracciato.LunghezzaRecord}");
			}

			return risultato;
        }

        public virtual void ImportaRiga(CTracciatoRecord pTracciato , string riga)
        {
			foreach (CacheCampoRecord campo in GetCampi())
			{
				// Ottiene il valore per il campo
				var valoreStringa = pTracciato.LeggiCampoDaRiga(this,riga,(dynamic)campo);

				// The value read is assigned through reflection, so it must be assignable to the
				// property type.
				campo.Proprietà.SetValue(this,valoreStringa);
			}
        }


        #endregion
    }
}
