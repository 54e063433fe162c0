/*
 * Address contract with five required strings. Nazione, Località and Presso default to "" and
 * ignore assignment, so implementers may omit them.
 */
using Common.Entità.Attributi.TipiCampi;

namespace Common.Interfacce.Indirizzo {
	public interface IIndirizzo {
		string Indirizzo { get; set; }
		string NumeroCivico { get; set; }
		string Comune { get; set; }
		string CAP { get; set; }
		string Provincia { get; set; }
		public string Nazione { get => ""; set { } }
		public string Località { get => ""; set { } }
		public string Presso { get => ""; set { } }
	}

}
