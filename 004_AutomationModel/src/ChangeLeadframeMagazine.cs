using System;
using System.Xml.Serialization;

namespace AutomationModel {
	/// <summary>
	/// Automation step that asks the tester to change the leadframe magazine; it has no parameters.
	/// </summary>
	[Serializable]
	public class ChangeLeadframeMagazine : AutomationEntry {
		[XmlIgnore]
		public override string TypeName {
			get { return Resources.Change_Magazine; }
		}

		[XmlIgnore]
		public bool SupportEditAction {
			get { return true; }
		}   

		/// <summary>
		/// Unlike the other entries, CommandType is not set here, so it keeps whatever value the
		/// base class gives it.
		/// </summary>
		public ChangeLeadframeMagazine() {
		}

		/// <summary>
		/// Execute this automation command
		/// </summary>
		public override void Execute(bool safeZHeight = true) {
			GetTester().ChangeMagazine();
		}

		/// <summary>
		/// Get a string representation of this automation entry including all parameters
		/// </summary>
		/// <returns>string representation of this automation entry including all parameters</returns>
		public override string ToString() {
			return "Change leadframe magazine entry, no parameters available";
		}
	}
}
