/*
 * Contracts for a bank account (IBAN plus an optional holder), the holder and a property unit with
 * cadastral fields. Members with default bodies return null or "" and discard assignments, so
 * implementers need supply only Nominativo, Nome and IBAN.
 */
using Common.Entità.Attributi.TipiCampi;
using Common.Interfacce;

namespace Common.Interfacce {

	public interface IContoCorrente {
		string IBAN { get; set; }
		public ITitolareContoCorrente? Titolare { get => null; set { } }
	}

	public interface ITitolareContoCorrente {

		string Nominativo { get; set; }
		public string CodiceFiscale { get => ""; set { } }
		public Indirizzo.IIndirizzo? Indirizzo { get => null; set { } }
	}

	public interface IUnitàImmobiliare {
			
			string Nome { get; set; }
			public string Foglio { get => ""; set { } }
			public string Mappale { get => ""; set { } }
			public string Particella { get => ""; set { } }
			public string Subalterno { get => ""; set { } }
	}
}
