/*
 * Exception thrown while turning desired gain, offset or slope values into front-end EEPROM counts
 * when a value falls outside the allowed register range.
 */
using System;
using System.Runtime.Serialization;

namespace WELRORA.FrontEnd {
	[Serializable]
	public class ADCFrontEndEepromPreparationException : FERelatedException {
		public ADCFrontEndEepromPreparationException() {
		}

		public ADCFrontEndEepromPreparationException(string message) : base(message) {
		}

		public ADCFrontEndEepromPreparationException(string message, Exception inner) : base(message, inner) {
		}

		protected ADCFrontEndEepromPreparationException(
			SerializationInfo info, StreamingContext context) : base(info, context) {
		}
	}
}
