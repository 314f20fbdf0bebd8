/*
 * Declares two exception types that only forward an optional message and inner exception to the
 * base Exception constructors, adding no fields or behavior of their own.
 */
using System;

namespace ColossalFramework {
	public class GameHandledException : Exception {
		public GameHandledException() {
		}

		public GameHandledException(string message) : base(message) {
		}

		public GameHandledException(Exception inner) : base(null, inner) {
		}

		public GameHandledException(string message, Exception inner) : base(message, inner) {
		}
	}

	public class GameSettingsException : Exception {

		public GameSettingsException(string message, Exception inner) : base(message, inner) {}
	}
}
