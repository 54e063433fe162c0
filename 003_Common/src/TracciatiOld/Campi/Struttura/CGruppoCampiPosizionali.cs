/*
 * The group's length is the sum of the lengths of its CCampo properties, found by reflection from
 * base to derived type. Its first occurrence is at 0, and each progressive value advances by that
 * total.
 */
using Common.Json;
using Common.TracciatiOld.Struttura;
using System.Reflection;

namespace Common.TracciatiOld.Campi.Struttura;

public abstract class CGruppoCampiPosizionali : CGruppoCampi {
	public override int GetPosizionePrimaOccorrenza() {
		return 0;
	}

	private int GetLunghezzaCampo<T>(CCampo<T> pCampo) {
		return pCampo.Lunghezza;
	}

	public override int GetLunghezza() {
		var _return = 0;
		foreach (PropertyInfo c in GetType().GetProprietà<CCampo>()) {
			if (c.GetValue(this) is CCampo _Campo) {
				// The dynamic cast binds GetLunghezzaCampo to the runtime CCampo<T>; fields of
				// lengths 3 and 5 give 8.
				_return += (int)this.GetLunghezzaCampo((dynamic)_Campo);
			} else {
				// A property holding null stops the computation.
				throw new Exception("Campo non inizializzato");
			}
		}

		return _return;
	}

	/// <returns>Se l'oggetto è in modalità import</returns>
	public override bool PuòEssereImportato() {
		return true;
	}

	public override int GetProgressivoSuccessivo(int pValoreAttuale) {
		// With a total length of 8, the value 10 gives 18.
		return pValoreAttuale + GetLunghezza();
	}
}
