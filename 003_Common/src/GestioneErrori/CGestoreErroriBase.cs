/*
 * Central error handling: every Raise method builds an exception and hands it to RaiseError<T>,
 * which pauses an attached debugger, passes the message to LoggaErrore and throws. The raise
 * methods therefore never return normally, and their return types let a caller write them inside a
 * throw expression. The enum, plain-text and CEsitoBase overloads all end in the virtual
 * four-argument RaiseError, which joins title and text and adds the debug text only while
 * debugging. The class also keeps a table of regex patterns that TraduciErrore uses to turn
 * English validation messages into Italian ones, and it prints nested CEsitoBase trees to the
 * console in colour.
 */
using Common.Istanza;
using Common.Estensioni;
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Diagnostics;

using System.Text.RegularExpressions;
using System.Linq;
using Common.Entità.Attributi;
using Common.Validatori;


namespace Common.GestioneErrori {
	//Common.GestioneErrori.CGestoreErroriBase
	public class CGestoreErroriBase {
		/// <summary>
		/// Set only by the second constructor; the raise and format methods in this class read
		/// Globale.App instead.
		/// </summary>
		public CApp App { get; set; }
		/// <summary>
		/// Builds the translation table during construction. Because the method is virtual, a
		/// derived override runs here, before the body of the derived constructor.
		/// </summary>
		public CGestoreErroriBase() {
			InizializzaErroriDaTradurre();
		}

		/// <summary>
		/// Chains to the parameterless constructor, so the translation table already exists when
		/// App is assigned.
		/// </summary>
		public CGestoreErroriBase(CApp App) : this() {
			this.App = App;
		}

		//Common.GestioneErrori.CGestoreErroriBase
		public void LoggaErrore(string pTesto) {
			// Qui l'applicazione base può inviare log o riportare errori
		}

		//Common.GestioneErrori.CGestoreErroriBase
		public LengthValueException RaiseLengthValueException(string pTesto) {
			return RaiseError(new LengthValueException(pTesto));
		}

		//Common.GestioneErrori.CGestoreErroriBase
		public DuplicateValueException RaiseDuplicateValueException(string pTesto) {
			return RaiseError(new DuplicateValueException(pTesto));
		}

		//Common.GestioneErrori.CGestoreErroriBase
		public NotSupportedException RaiseNonSupportedException(string pTesto) {
			return RaiseError(new NotSupportedException(pTesto));
		}

		//Common.GestioneErrori.CGestoreErroriBase
		public ArgumentNullException RaiseArgumentNullException(string pTesto) {
			return RaiseError(new ArgumentNullException(pTesto));
		}

		//Common.GestioneErrori.CGestoreErroriBase
		public ArgumentException RaiseArgumentException(string pTesto) {
			return RaiseError(new ArgumentException(pTesto));
		}

		//Common.GestioneErrori.CGestoreErroriBase
		public T RaiseError<T>(T pEccezione) where T : Exception {
			Globale.App.StopIfDebugging();
			LoggaErrore(pEccezione.Message);
			throw pEccezione;
		}

		//Common.GestioneErrori.CGestoreErroriBase
		protected Exception GestisciErrore(Exception pEccezione) {
			return RaiseError(EsitoOperazione.Errore, "", pEccezione.ToString());
		}

		//Common.GestioneErrori.CGestoreErroriBase
		public Exception RaiseError(CEsitoBase pEsito, string pTestoPerDebug = "") {
			return RaiseError(pEsito.Risultato, pEsito.Titolo, pEsito.GetTesto(), pTestoPerDebug);
		}

		//Common.GestioneErrori.CGestoreErroriBase
		public Exception RaiseError(string pTesto) {
			return RaiseError(EsitoOperazione.Errore, "", pTesto);
		}

		//Common.GestioneErrori.CGestoreErroriBase
		public Exception RaiseError(Enum pValore, EsitoOperazione pGravità = EsitoOperazione.Errore) {
			return RaiseError(pGravità, "Enumerazione", pValore.GetType().Name.Virgoletta() + "\r\nValore non riconosciuto: " + pValore.ToInt() + " - " + pValore, "Nello Switch manca un 'case'?");
		}

		//Common.GestioneErrori.CGestoreErroriBase
		public virtual Exception RaiseError(EsitoOperazione pEsito, string pTitolo, string pTesto, string pTestoPerDebug = "") {
			string v_Stringa = pTitolo.Concatena(pTesto, Environment.NewLine);
			if (Globale.App.IsDebugging) {
				v_Stringa = v_Stringa.Concatena(pTestoPerDebug, Environment.NewLine + Environment.NewLine);
			}
			return RaiseError(new Exception(v_Stringa));
		}

		/// <summary>
		/// Each key is a regex pattern and each value a string.Format template. Its {0}, {1} are
		/// filled from the pattern's capture groups in order.
		/// </summary>
		public Dictionary<string, string>? ErroriDaTradurre { get; set; }
		public virtual void InizializzaErroriDaTradurre() {
			ErroriDaTradurre = new Dictionary<string, string>{
				{"The field (.*?) is invalid\\.",            "Il valore del campo '{0}' non è valido." },
				{"The (.*?) field is required.",             "Il valore '{0}' è obbligatorio."},
				{"The input string '(.*?)' was not in a correct format.","Il valore '{0}' non è nel formato corretto."},
				{"The value is not valid.",                  "Il valore non è valido." },
				{"The value is required.",                   "Il valore è obbligatorio." },
				{"The field .*? must be between ([+-]?\\d+(?:,\\d+)?) and ([+-]?\\d+(?:,\\d+)?)\\.", "Il valore deve essere tra {0} e {1}"},
				{"The field .*? must be a string or array type with a minimum length of '(\\d+)'\\.", "Sono necessari almeno {0} elementi/caratteri"},
				{"The field .*? must be a string or array type with a maximum length of '(\\d+)'\\.", "Sono ammessi al massimo {0} elementi/caratteri"},
				{"The process cannot access the file '(.+?)' because it is being used by another process\\.", "Il file '{0}' è utilizzato da un altro processo. Chiudere eventuali applicazioni che lo stanno usando e riprovare."}
			};
		}


		/// <summary>
		/// Tries each pattern in turn; the first one that matches anywhere in the message wins,
		/// because the patterns are not anchored. For example, "The Email field is required."
		/// matches the second pattern, group 1 is "Email", and the result is "Il valore 'Email' è
		/// obbligatorio.". With no match, the message comes back unchanged.
		/// </summary>
		public string TraduciErrore(string message) {
			foreach (var pattern in ErroriDaTradurre) {
				var regex = new Regex(pattern.Key);
				if (regex.IsMatch(message)) {
					// Skip(1) drops group 0, the whole match, so only the capture groups remain.
					// The range pattern yields two of them, for {0} and {1}.
					var groups = regex.Match(message).Groups.Cast<Group>().Skip(1).Select(g => g.Value).ToArray();
					return string.Format(pattern.Value, groups);
				}
			}

			return message;
		}


		/// <summary>
		/// Each level of nested Esiti is indented four more spaces than its parent. The colour is
		/// reset after each block so that it does not spill into later output.
		/// </summary>
		public virtual void StampaEsito(CEsitoBase esito, string indent = "") {
			if (!string.IsNullOrEmpty(esito.Titolo)) {
				Console.ForegroundColor = ConsoleColor.Cyan;
				Console.WriteLine($"{indent}[{esito.Titolo}]");
				Console.ResetColor();
			}
			if (!string.IsNullOrEmpty(esito.RiferimentoValoreElaborato)) {
				Console.ForegroundColor = ConsoleColor.DarkGray;
				Console.WriteLine($"{indent}  {esito.RiferimentoValoreElaborato}");
				Console.ResetColor();
			}

			// The checks run in order. OK_Parziale also prints as [OK]. IsWarning is tested before
			// IsErrore, and anything matching none of them prints [N.D.].
			if (esito.Risultato == EsitoOperazione.OK || esito.Risultato == EsitoOperazione.OK_Parziale) {
				Console.ForegroundColor = ConsoleColor.Green;
				Console.WriteLine($"{indent}[OK]");
				if (!string.IsNullOrEmpty(esito.Descrizione)) {
					Console.WriteLine($"{indent}  → {esito.Descrizione}");
				}
			} else if (esito.IsWarning) {
				Console.ForegroundColor = ConsoleColor.Yellow;
				Console.WriteLine($"{indent}[WARNING]");
				if (!string.IsNullOrEmpty(esito.Descrizione)) {
					Console.WriteLine($"{indent}  → {esito.Descrizione}");
				}
			} else if (esito.IsErrore) {
				Console.ForegroundColor = ConsoleColor.Red;
				Console.WriteLine($"{indent}[ERRORE]");
				if (!string.IsNullOrEmpty(esito.Descrizione)) {
					Console.WriteLine($"{indent}  → {esito.Descrizione}");
				}
			} else {
				Console.ForegroundColor = ConsoleColor.Gray;
				Console.WriteLine($"{indent}[N.D.]");
				if (!string.IsNullOrEmpty(esito.Descrizione)) {
					Console.WriteLine($"{indent}  → {esito.Descrizione}");
				}

			}

			Console.ResetColor();            // Ogni esito è contenuto in un'esecuzione ed ha dei validatori che possono restituire un altro esito. Li stampiamo con indentazione progressiva
			// A null or empty Esiti list ends the recursion.
			if (esito.Esiti != null && esito.Esiti.Any()) {
				foreach (var sub in esito.Esiti) {
					StampaEsito(sub, indent + "    ");
				}
			}


		}

	}
}
