/*
 * Sets the tester's lower Z limit as one step of an automation run. Execute first unspreads
 * through TesterServices and moves the parent to tool position, then sets the limit from either
 * the current stage height or the stored ZPosition. ToString reports the Z value in the user's
 * preferred length unit.
 */
using System;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;

namespace AutomationModel {
	[Serializable]
	public class LowerLimitEntry : AutomationEntry {
		double _zPosition = 0.0;
		bool _UseCurrentPosition = false;

		[XmlIgnore]
		public override string TypeName {
			get { return Resources.Lower_limit; }
		}

		[XmlIgnore]
		public bool SupportEditAction {
			get { return true; }
		}
	
		/// <summary>
		/// When true, Execute ignores ZPosition and uses the parameterless SetLowerlimit overload.
		/// </summary>
		public bool UseCurrentPosition {
			get { return _UseCurrentPosition; }
			set {
				if (_UseCurrentPosition != value) {
					_UseCurrentPosition = value;
					OnPropertyChanged("UseCurrentPosition");
				}
			}
		}

		public double ZPosition {
			get { return _zPosition; }
			set {
				double pos = (double)value;
				if (pos != this._zPosition) {
					this._zPosition = pos;
					OnPropertyChanged("ZPosition");
				}
			}
		}
		
		public LowerLimitEntry() {
			CommandType = (int)AutomationEntryCommandType.SetLowerLimit;
		}

		public override void Execute(bool safeZHeight = true) {
			var tester = GetTester();

			// Unspreading and moving to tool position come before the limit is set, so a
			// current-position limit is taken at the tool position.
			Services.TesterServices.UnSpread(tester, GetActiveRunSettings());
			Parent.ToolPosition(false);

			//If parameters UseCurrentPosition is true	
			if(UseCurrentPosition) {				
				tester.SetLowerlimit();
			} else {
				tester.SetLowerlimit(ZPosition);
			}
		}

		public override System.Windows.UIElement GetEditControl() {
			var result = new UserControlEditLowerLimit(this);
			return result;
		}

		/// <summary>
		/// Get a string representation of this automation entry including all parameters
		/// </summary>
		/// <returns>string representation of this automation entry including all parameters</returns>
		public override string ToString() {
			// ZPosition is converted to the user's length unit, so the same stored value can read
			// differently under different unit presets; the text is built even when
			// UseCurrentPosition hides it.
			var formatter = new FormatterLengthToUserPreference();
			var zPosition = string.Format("Z position: {0} {1}",
				formatter.Convert(ZPosition, typeof(string), null, UnitLengthPreset.Culture), UnitLengthPreset.UnitInBrackets);
			string position = UseCurrentPosition ? "current position" : zPosition;

			return string.Format("Lower limit entry, {0}", position);
		}
		
	}
}
