/*
 * Moves the stage to a stored absolute or relative position as one automation step, and draws that
 * move as an arrow in the run's visualisation. Execute logs the start, sends the parent to tool
 * position, resolves the target with CalculateMovementPosition and hands it to
 * TesterServices.GotoPosition with the chosen speed, spread and p-axis homing. MovePosition keeps
 * a single Position object whose fields are overwritten in place. The class also answers position
 * queries as IAutomationEntryWithPosition and gives a tool-to-camera offset as
 * IToolToCameraProvider.
 */
using System;
using System.Xml.Serialization;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Media;
using System.Linq;
using WELRORA.CondorSigma;
using SigmaInterfaces;
using AutomationModel.Services;
using WELRORA.SigmaInterfaces;

namespace AutomationModel {
	[Serializable]
	public class MoveEntry : AutomationEntry, IAutomationEntryWithPosition, IToolToCameraProvider {
		bool _HighSpeedMove = true;
		bool _IsRelativeMove;
		Position _MovePosition = new Position();
		bool _Spread;
		bool _HomePAxis;
		string _Name;

		[XmlIgnore]
		public override string TypeName {
			get { return Resources.Move; }
		}

		[XmlIgnore]
		public bool SupportEditAction {
			get { return true; }
		}

		[XmlIgnore]
		public bool SupportEditRefresh {
			get { return true; }
		}

		public bool IsRelativeMove {
			get { return _IsRelativeMove; }
			set {
				_IsRelativeMove = value;
				OnPropertyChanged("IsRelativeMove");
			}
		}

		public bool HighSpeedMove {
			get { return _HighSpeedMove; }
			set {
				_HighSpeedMove = value;
				OnPropertyChanged("HighSpeedMove");
			}
		}

		public bool Spread {
			get { return _Spread; }
			set {
				_Spread = value;
				OnPropertyChanged("Spread");
			}
		}

		public bool HomePAxis {
			get { return _HomePAxis; }
			set {
				_HomePAxis = value;
				OnPropertyChanged("HomePAxis");
			}
		}

		public string Name {
			get { return _Name; }
			set {
				_Name = value;
				OnPropertyChanged("Name");
			}
		}

		/// <summary>
		/// A null value resets the fields to zero instead of storing null, so the getter never
		/// returns null after construction.
		/// </summary>
		public Position MovePosition {
			get { return _MovePosition; }
			set {
				if(value == null) {
					if(!_MovePosition.Equals(new Position())) {
						_MovePosition.x = 0;
						_MovePosition.y = 0;
						_MovePosition.z = 0;
						_MovePosition.p = 0;
						OnPropertyChanged("MovePosition");
					}
				} else if(!value.Equals(_MovePosition)) { //If position is NOT changed, do not set a new one. This can mess up everything if two automationentries share the same position-object.
					_MovePosition.x = value.x;
					_MovePosition.y = value.y;
					_MovePosition.z = value.z;
					_MovePosition.p = value.p;
					OnPropertyChanged("MovePosition");
				}
			}
		}

		public Position StartPosition {
			get;
			set;
		}

		public MoveEntry() {
			CommandType = (int)AutomationEntryCommandType.Move;
		}

		/// <summary>
		/// Fields are copied one by one without raising MovePosition change notification; a null
		/// result leaves the position untouched.
		/// </summary>
		public override void Refresh() {
			var result = RefreshPosition(IsRelativeMove);
			if(result != null) {
				MovePosition.x = result.x;
				MovePosition.y = result.y;
				MovePosition.z = result.z;
				MovePosition.p = result.p;
			}
		}

		/// <summary>
		/// The position argument carries the running stage position through consecutive entries: it
		/// is advanced to this move's destination even when no arrow is returned.
		/// </summary>
		internal override List<FrameworkElement> GetVisualisation(ref Position position, Position parentPosition) {
			var destination = new Position(this.MovePosition);
			var source = position;
			// Only x and y are tested, so a start at x 0, y 0 draws nothing whatever the z value.
			var isStartOfStage = position.x == 0 && position.y == 0;

			// Relative moves are resolved to an absolute target before drawing; absolute moves use
			// a copy of MovePosition.
			if(IsRelativeMove) {
				destination = CalculateMovementPosition(MovePosition, IsRelativeMove);
			}

			var arrow = new Arrow() { Stroke = Brushes.Red, StrokeThickness = 3, X1 = source.x, X2 = destination.x, Y1 = source.y, Y2 = destination.y,Tag = this, HeadHeight = 5, HeadWidth = 5};

			position = destination;
			if(isStartOfStage) {
				return new List<FrameworkElement>();
			}
			return new List<FrameworkElement>() { arrow };
		}
	   
		/// <summary>
		/// Execute this automation command
		/// </summary>
		public override void Execute(bool safeZHeight = false) {
			var tester = GetTester();
			var runSettings = GetActiveRunSettings();
			SetLogAutomationMessage(string.Format("Moving from stage position {0} to tool position", tester.CurrentStagePosition));
			Parent.ToolPosition(false);
			var position = CalculateMovementPosition(MovePosition, IsRelativeMove);

			if(position != null) {
				// HighSpeedMove picks between the run settings' MaxSpeed and LowSpeed; a null
				// target skips the move.
				TesterServices.GotoPosition(tester, runSettings, this, position, HighSpeedMove ? runSettings.MaxSpeed : runSettings.LowSpeed, safeZHeight, Spread, HomePAxis);
			}
		}


		public override System.Windows.UIElement GetEditControl() {
			var result = new UserControlEditMoveCommand(this);
			return result;
		}

		public void GetPosition(out Position position, out bool isrelative) {
			position = MovePosition;
			isrelative = IsRelativeMove;
		}

		public void GetAbsolutePosition(out Position position) {
			position = CalculateMovementPosition(MovePosition, IsRelativeMove);
		}

		public void SetIsRelative(bool isrelative) {
			IsRelativeMove = isrelative;
		}

		public void SetPosition(Position position, bool isrelative) {
			MovePosition = position;
			IsRelativeMove = isrelative;
		}

		public bool IsContainer() {
			return false;
		}

		/// <summary>
		/// Returns null at tool position. At the fiducial's camera position the fiducial's own
		/// offset is preferred; otherwise, or if that gives null, the tester's sensor-specific
		/// offset for the current stage position is used.
		/// </summary>
		public BasePELVILIAVector GetToolToCameraOffset(Position calcpos) {
			BasePELVILIAVector result = null;
			var tester = GetTester();
			if(tester.IsAtToolPosition)
				return null;

			var fiducial = FindFiducialEntry();

			if(fiducial != null) {
				if(tester.CurrentStagePosition == fiducial.FiducialCameraPosition) {
					result = fiducial.GetToolToCameraOffset(calcpos);
				}
			}

			if(result == null) {
				result = tester.GetSensorSpecificOffsetFromToolToCameraAccurate(tester.CurrentStagePosition, calcpos);                
			}

			return result;
		}

		/// <summary>
		/// Shared parameter text, also used by MoveWithOffsetEntry.ToString.
		/// </summary>
		public string Parameters() {
			return string.Format("Relative: {0}, High speed: {1}, Pos: {2}, Spread: {3}, Home p-axis {4}", IsRelativeMove, HighSpeedMove, MovePosition, Spread, HomePAxis);
		}

		/// <summary>
		/// Get a string representation of this automation entry including all parameters
		/// </summary>
		/// <returns>string representation of this automation entry including all parameters</returns>
		public override string ToString() {
			return string.Format("Move entry, {0}", Parameters() );
		}
		
	}
}
