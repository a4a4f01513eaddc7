using System;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using SigmaInterfaces;
using AutomationModel.Services;
using WELRORA.SigmaInterfaces;

namespace AutomationModel {
	
	/// <summary>
	/// Class that defines an automation entry for a movement. 
	/// </summary>
	[Serializable]
	public class MoveWithOffsetEntry : MoveEntry {
		/// <summary>
		/// Same move as MoveEntry, but the run's current offset is added to the target position.
		/// </summary>
		[XmlIgnore]
		public override string TypeName {
			get { return Resources.Move_with_offset; }
		}
		public MoveWithOffsetEntry() {
			CommandType = (int)AutomationEntryCommandType.MoveWithOffset;
		}
		
		public override void Execute(bool safeZHeight = false) {
			var tester = GetTester();
			var runSettings = GetActiveRunSettings();
			SetLogAutomationMessage(string.Format("Moving from stage position {0} to tool position", tester.CurrentStagePosition));
			Parent.ToolPosition(false);

			var offset = GetActiveRunSettings().CurrentOffset;			

			// Fails with OffsetNotSet unless an earlier Set offset step in the run has stored an
			// offset.
			if(offset == null) {
				throw new RunAutomationException("No Offset defined for MoveWithOffset", AutomationApplicationErrors.OffsetNotSet);				
			}

			var position = CalculateMovementPosition(MovePosition, IsRelativeMove);

			position = AddPosition(position, offset);


			if(position != null) {
				TesterServices.GotoPosition(tester, runSettings, this, position, HighSpeedMove ? runSettings.MaxSpeed : runSettings.LowSpeed, safeZHeight, Spread, HomePAxis);
			}
		}

		/// <summary>
		/// Get a string representation of this automation entry including all parameters
		/// </summary>
		/// <returns>string representation of this automation entry including all parameters</returns>
		public override string ToString() {
			return string.Format("Move with offset entry, {0}", Parameters());
		}

	}
}
