/*
 * Drives one general purpose output of the tester to a fraction between 0 and 1. Execute passes
 * the channel, cast to its integer value, and the level to SetGeneralPurposeOutput.
 */
using System;
using System.Xml.Serialization;

namespace AutomationModel {
	[Serializable]
	public class OutputEntry : AutomationEntry {
		double _OutputValue = 0.0;
		/// <summary>
		/// Channel2 is the default channel for a new entry.
		/// </summary>
		ENGeneralPurposeOutPut _OutputChannel = ENGeneralPurposeOutPut.Channel2;

		[XmlIgnore]
		public override string TypeName {
			get { return Resources.Output; }
		}

		[XmlIgnore]
		public bool SupportEditAction {
			get { return true; }
		}

		public ENGeneralPurposeOutPut OutputChannel {
			get { return _OutputChannel; }
			set {
				var sw = (ENGeneralPurposeOutPut)value;
				if(sw != this._OutputChannel) {
					this._OutputChannel = sw;
					OnPropertyChanged("OutputChannel");
				}
			}
		}

		public double OutputValue {
			get { return _OutputValue; }
			set {
				var sw = (double)value;
				// Values outside 0 to 1 are silently ignored, so setting 1.5 keeps the previous
				// value and raises no notification.
				if(sw != this._OutputValue && 0.0 <= sw && sw <= 1.0) {
					this._OutputValue = sw;
					OnPropertyChanged("OutputValue");
				}
			}
		}

		public OutputEntry() {
			CommandType = (int)AutomationEntryCommandType.Output;
		}

		public override void Execute(bool safeZHeight = true) {
			var tester = GetTester();
			// The enum value is sent as the raw channel number.
			tester.SetGeneralPurposeOutput((int)OutputChannel, OutputValue);
		}

		public override System.Windows.UIElement GetEditControl() {
			var result = new UserControlEditGeneralPurposeOutputCommandParameter(this);
			return result;
		}

		/// <summary>
		/// Get a string representation of this automation entry including all parameters
		/// </summary>
		/// <returns>string representation of this automation entry including all parameters</returns>
		public override string ToString() {
			return string.Format("Output entry, channel {0}, value {1}", OutputChannel, OutputValue);
		}
	}
}
