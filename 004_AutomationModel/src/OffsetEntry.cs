/*
 * Sets the run's current offset, which a later MoveWithOffsetEntry adds to its target position.
 * Execute stores this entry's Offset object itself in the active run settings.
 */
using System;
using System.Xml.Serialization;
using WELRORA.CondorSigma;

namespace AutomationModel {
	[Serializable]
	public class OffsetEntry : AutomationEntry {
		Position _offset = new Position();
        bool _runDialog = false; 

		[XmlIgnore]
		public override string TypeName {
			get { return Resources.Set_offset; }
		}

		/// <summary>
		/// Unlike the other properties, this setter raises no change notification.
		/// </summary>
		public Position Offset {
			get { return _offset; }
			set { _offset = value; }
		}

		public bool RunDialog {
			get { return _runDialog; }
			set {
				if (_runDialog != value) {
				_runDialog = value; 
				OnPropertyChanged("RunDialog");
				}
			}
		}
		
		

		public OffsetEntry() {
			CommandType = (int)AutomationEntryCommandType.SetOffset;
		}

		public override void Execute(bool safeZHeight = true) {
			// The same Position object is shared with the run settings, so later edits to Offset
			// also change the active offset.
			GetActiveRunSettings().CurrentOffset = Offset;
		}

		public override System.Windows.UIElement GetEditControl() {
			var result = new UserControlEditOffsetCommand(this);
			return result;
		}

		/// <summary>
		/// Get a string representation of this automation entry including all parameters
		/// </summary>
		/// <returns>string representation of this automation entry including all parameters</returns>
		public override string ToString() {
			return string.Format("Set offset entry, {0}", Offset);
		}
		
	}
}
