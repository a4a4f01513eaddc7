using System;
using System.Xml.Serialization;
using SigmaInterfaces;

namespace AutomationModel {
	/// <summary>
	/// Automation step that nulls the sensor; it has no editor because it has no parameters.
	/// </summary>
	[Serializable]
	public class NullEntry : AutomationEntry {
		[XmlIgnore]
		public override string TypeName {
			get { return Resources.Null; }
		}

		[XmlIgnore]
		public bool SupportEditAction {
			get { return true; }
		}
		
		public NullEntry() {
			CommandType = (int)AutomationEntryCommandType.Null;
		}

		public override void Execute(bool safeZHeight = true) {
			GetTester().NullSensor();
		}

		public override System.Windows.UIElement GetEditControl() {
			return null;
		}

		/// <summary>
		/// Get a string representation of this automation entry including all parameters
		/// </summary>
		/// <returns>string representation of this automation entry including all parameters</returns>
		public override string ToString() {
			return "Null sensor entry";
		}
	}
}
