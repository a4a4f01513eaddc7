/*
 * Turns the tester's rotating table to a stored angle in degrees as one automation step. Execute
 * does nothing when the tester has no rotating table, and ToString shows the angle in the user's
 * preferred angle unit.
 */
using System;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using WELRORA.CondorSigma;

namespace AutomationModel {
	[Serializable]
	public class RotationTableEntry : AutomationEntry {
	
		private double _postionInDegrees;

        [XmlIgnore]
        public override string TypeName {
            get { return Resources.Rotation_table; }
        }

		[XmlIgnore]
		public bool SupportEditAction
		{
			get { return true; }
		}

		public double PositionInDegrees {
			get { return _postionInDegrees; }
			set {
				if(_postionInDegrees != value) {
					_postionInDegrees = value;
					this.OnPropertyChanged("PositionInDegrees");
				}
			}
		}

		public RotationTableEntry() {
			CommandType = (int)AutomationEntryCommandType.RotationTable;
		}

		public override void Execute(bool safeZHeight = true) {
			var tester = GetTester() as ITester;
			// A tester without a rotating table skips the step instead of failing.
			if(tester.RotatingTable != null) {
				tester.RotatingTable.MoveTo(PositionInDegrees);
			}
		}

		public override System.Windows.UIElement GetEditControl() {
			var result = new UserControlRotatingTableCommandParameters(this);
			return result;
		}

		/// <summary>
		/// Get a string representation of this automation entry including all parameters
		/// </summary>
		/// <returns>string representation of this automation entry including all parameters</returns>
		public override string ToString() {
			// The stored value is always degrees; only the display is converted to the user's
			// angle preset, for example the same 90 in another unit preset.
			var formatter = new FormatterAngleToUserPreference();
			var position = formatter.Convert(PositionInDegrees, typeof(string), null, UnitAnglePreset.Culture);
			return string.Format("Rotation table entry, {0} {1}", position, UnitAnglePreset.UnitInBrackets);
		}
	}
}
