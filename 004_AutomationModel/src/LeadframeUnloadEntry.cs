using System;
using System.Xml.Serialization;

namespace AutomationModel {
	/// <summary>
	/// Automation step that unloads the current leadframe; it has no parameters.
	/// </summary>
	[Serializable]
	public class LeadframeUnloadEntry : AutomationEntry {
		[XmlIgnore]
		public override string TypeName {
			get { return Resources.Unload_leadframe; }
		}

		[XmlIgnore]
		public bool SupportEditAction {
			get { return true; }
		}
		
		public LeadframeUnloadEntry() {
			CommandType = (int)AutomationEntryCommandType.UnloadLeadframe;
		}

		/// <summary>
		/// Execute this automation command
		/// </summary>
		public override void Execute(bool safeZHeight = true) {
			// Uses CancellationToken.None, so the unload cannot be cancelled through a token once
			// started.
			GetTester().UnloadLeadFrame(System.Threading.CancellationToken.None); 
		}

		/// <summary>
		/// Get a string representation of this automation entry including all parameters
		/// </summary>
		/// <returns>string representation of this automation entry including all parameters</returns>
		public override string ToString() {
			return "Leadframe unload entry, no parameters";
		}
	}
}
