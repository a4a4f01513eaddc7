/*
 * Lowers the tool onto a surface using a landing force, landing speed and search-distance limit,
 * then moves off by a set distance and records the resulting z position for other entries to read.
 * Execute unspreads the tester, moves the parent to tool position, runs the surface search,
 * applies the offset move and reads z. Action wraps Execute with a position check. The stored
 * height is cleared at the start of every Execute and set only when a run with an active sensor
 * finishes.
 */
using System;
using System.Windows;
using System.Xml.Serialization;

using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;
using WELRORA.SigmaInterfaces;
using AutomationModel;
using AutomationModel.Services;

namespace AutomationModel
{
	[Serializable]
	public class DetectSurfaceEntry : AutomationEntry, IAutomationEntryThatSetsZHeight
	{
		/// <summary>
		/// Values are in SI units; the run messages multiply by 1E6, so the default 0.0001 m is
		/// reported as 100.0 µm.
		/// </summary>
		private double _LandingForce = 0.1; // [N]
		private double _LandingVelocity = 0.0005; // [m/s]
		private double _MaxMoveDistance = 0.002; // [m]
		private double _MoveUpAfterSurfaceDetectDistance = 0.0001; // [m]

		/// <summary>
		/// Null means no completed detection since the last Execute; other code reads it through
		/// GetDetectSurfaceZHeight.
		/// </summary>
		private double? _zheight;

		#region Properties
		
		[XmlIgnore]
		public override string TypeName
		{
			get { return Resources.Detect_surface; }
		}

		[XmlIgnore]
		public bool SupportEditAction { get { return true; } }

		public double LandingForce
		{
			get { return _LandingForce; }
			// Change notification fires only when the value actually differs, so assigning the
			// same value is silent.
			set { if (value != _LandingForce) { _LandingForce = value; OnPropertyChanged("LandingForce"); } }
		}
		
		public double LandingVelocity
		{
			get { return _LandingVelocity; }
			set { if (value != _LandingVelocity) { _LandingVelocity = value; OnPropertyChanged("LandingVelocity"); } }
		}
		
		public double MaxMoveDistance
		{
			get { return _MaxMoveDistance; }
			set { if (value != _MaxMoveDistance) { _MaxMoveDistance = value; OnPropertyChanged("MaxMoveDistance"); } }
		}
		
		public double MoveUpAfterSurfaceDetectDistance
		{
			get { return _MoveUpAfterSurfaceDetectDistance; }
			set { if (value != _MoveUpAfterSurfaceDetectDistance) { _MoveUpAfterSurfaceDetectDistance = value; OnPropertyChanged("MoveUpAfterSurfaceDetectDistance"); } }
		}
		
		#endregion

		#region Constructor

		public DetectSurfaceEntry()
		{
			CommandType = 2;
		}

		#endregion

		#region AutomationEntry Overrides

		/// <summary>
		/// Executes the entry
		/// </summary>
		public override void Execute(bool safeZHeight = true)
		{
			ITester tester = GetTester();
			RunSettings runSettings = GetActiveRunSettings();
			// Cleared first so that a run which throws or finds no sensor leaves no stale height
			// behind.
			_zheight = null;
			TesterServices.UnSpread(tester, runSettings);

			Parent.ToolPosition(true);

			ISensorAssembly sensorAssembly = tester.CurrentlyActiveSensorAssembly;
			// Without an active sensor assembly or sensor, Execute returns without error and the
			// height stays null.
			if (sensorAssembly?.Sensor != null)
			{
				var parameters = new TouchdownParameters { LandingForce = LandingForce };
				parameters.LandingSpeed = LandingVelocity;
				parameters.MaxDistanceFindSurface = MaxMoveDistance;

				SetRunAutomationMessage(string.Format("Detecting surface: {0}", parameters.ToString()));
				tester.FindSurface(parameters);

				// FindSurface returning is not proof of contact, so the abort flag is checked
				// before any further movement and raises SurfaceNotdetected.
				if (tester.AbortInProgress)
				{
					throw new RunAutomationException("Aborted, surface not detected", AutomationApplicationErrors.SurfaceNotdetected);
				}

				SetRunAutomationMessage(string.Format("Surface detected: {0}", parameters.ToString()));

				tester.GetPosition(true).z -= MoveUpAfterSurfaceDetectDistance;
				SetRunAutomationMessage(string.Format("Moving up after surface detection: {0:F1} [µm]", 1E6 * MoveUpAfterSurfaceDetectDistance));

				// The relative Z move uses the landing speed, and its distance is the negative of
				// MoveUpAfterSurfaceDetectDistance.
				tester.LinearAxisMoveRelative(LinearAxis.Z, -MoveUpAfterSurfaceDetectDistance, LandingVelocity);
				SetRunAutomationMessage(string.Format("Move after surface detection performed: {0:F1} [µm]", 1E6 * MoveUpAfterSurfaceDetectDistance));

				tester.ClampTool(false);

				var position = tester.GetPosition(true);
				// The height is read after the offset move and unclamping, so it is the position
				// away from the surface, not the contact point.
				_zheight = position.z;
			}
		}

		public override void Action()
		{
			ITester tester = GetTester();
			RunSettings runSettings = GetActiveRunSettings();
			IMeasurementUnit mu = tester.MeasurementUnit;

			// Execute runs only when the tester is at tool position and a measurement unit exists
			// that is not optimized for camera position; otherwise the message is shown and an
			// exception is thrown.
			if (tester.IsAtToolPosition && mu != null && !mu.OptimizedForCameraPosition)
			{
				Execute();
			}
			else
			{
				string msg = "Detect surface action can only be performed at tool position when not in between sensors";
				SetRunAutomationMessage(msg);
				throw new RunAutomationException(msg, AutomationApplicationErrors.SurfaceNotdetected);
			}
		}

		public override UIElement GetEditControl()
		{
			return new UserControlEditDetectSurfaceParameters(this);
		}

		/// <summary>
		/// Summary for user presensation in automation list.
		/// </summary>
		public override string ToString()
		{
			var forceConverter = new FormatterForceToUserPreference();
			var lengthConverter = new FormatterLengthToUserPreference();

			// Values are converted to strings in the user's preferred units, and the bracketed
			// unit labels come from the same presets.
			var landingForce = forceConverter.Convert(LandingForce, typeof(string), null, UnitForcePreset.Culture);
			var landingVelocity = lengthConverter.Convert(LandingVelocity, typeof(string), null, UnitLengthPreset.Culture);
			var maxMoveDistance = lengthConverter.Convert(MaxMoveDistance, typeof(string), null, UnitLengthPreset.Culture);
			var moveUpAfterSurfaceDetectDistance = lengthConverter.Convert(MoveUpAfterSurfaceDetectDistance, typeof(string), null, UnitLengthPreset.Culture);

			return string.Format("Detect surface entry, landing force {0} {1}, landing speed {2} [{3}/s], search distance {4} [{5}], distance from surface {6} [{7}]", landingForce, UnitForcePreset.UnitInBrackets, landingVelocity, UnitLengthPreset.UnitInBrackets, maxMoveDistance, UnitLengthPreset.UnitInBrackets, moveUpAfterSurfaceDetectDistance, UnitLengthPreset.UnitInBrackets);
		}

		#endregion

		#region IAutomationEntryThatSetsZHeight Members

		/// <summary>
		/// Yields null until an Execute with an active sensor has finished.
		/// </summary>
		public void GetDetectSurfaceZHeight(out double? zheight)
		{
			zheight = _zheight;
		}

		
		#endregion
	}
}
