/*
 * Two exception types that carry only a message; the error handler's RaiseDuplicateValueException
 * and RaiseLengthValueException create and throw them.
 */
using System;


namespace Common.GestioneErrori {
	//Common.GestioneErrori
	public class DuplicateValueException : System.Exception {
		public DuplicateValueException(string message) : base(message) {
		}
	}

	//Common.GestioneErrori
	public class LengthValueException : System.Exception {
		public LengthValueException(string message) : base(message) {
		}
	}
}
