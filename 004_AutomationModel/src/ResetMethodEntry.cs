using System;
using System.Xml.Serialization;

namespace AutomationModel {
	/// <summary>
	/// Automation step that holds a sample-definition choice; no Execute is defined here, so it
	/// behaves as the base class defines.
	/// </summary>
	[Serializable]
	public class ResetMethodEntry : AutomationEntryWithSampleDefinition {
		[XmlIgnore]
		public override string TypeName {
			get { return Resources.Reset_method; }
		}

		[XmlIgnore]
		public bool SupportEditAction {
			get { return true; }
		}

		public ResetMethodEntry() {
			CommandType = (int)AutomationEntryCommandType.ResetMethod;
		}

		public override System.Windows.UIElement GetEditControl() {
			var result = new UserControlDefinitionChoices(this, GetChoices());
			return result;
		}
		/// <summary>
		/// Get a string representation of this automation entry including all parameters
		/// </summary>
		/// <returns>string representation of this automation entry including all parameters</returns>
		public override string ToString() {
			return "Reset method entry";
		}
	}
}
