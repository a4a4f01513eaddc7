using System;
using System.Xml.Serialization;
using AutomationModel.Services;
using WELRORA.CondorSigma;

namespace AutomationModel {
	/// <summary>
	/// Automation step that opens the tweezer after unspreading and moving to the tool position.
	/// </summary>
	[Serializable]
	public class OpenTweezerEntry : AutomationEntry {
		[XmlIgnore]
		public override string TypeName {
			get { return Resources.Open_tweezer; }
		}

		[XmlIgnore]
		public bool SupportEditAction {
			get { return true; }
		}
		
		public OpenTweezerEntry() {
			CommandType = (int)AutomationEntryCommandType.OpenTweezer;
		}

		public override void Execute(bool safeZHeight = true) {            
			ITester tester = GetTester();
			var runSettings = GetActiveRunSettings();
			// The arm is unspread and moved to the tool position before the tweezer opens, so the
			// tweezer opens in that state.
			Services.TesterServices.UnSpread(tester, runSettings);
			Parent.ToolPosition(false);
			runSettings.LogAutomationMessage = "Open tweezer.";
			tester.OpenTweezer();
		}

		public override System.Windows.UIElement GetEditControl() {
			return null;
		}

		/// <summary>
		/// Get a string representation of this automation entry including all parameters
		/// </summary>
		/// <returns>string representation of this automation entry including all parameters</returns>
		public override string ToString() {
			return "Open tweezer entry";
		}
	}
}
