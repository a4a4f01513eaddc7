/*
 * A read-only view of a sensor that binds to the sensor as DataContext. It exposes the user rights
 * evaluator and a display level for the markup's bindings; both setters are private, so only the
 * constructor assigns them. The deflection unit text is built in the parameterless constructor, so
 * it is also filled when no sensor is given.
 */
using System;
using System.Windows;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.CondorSigma;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.SharedClasses
{
	/// <summary>
	/// View the properties of a sensor.
	/// </summary>
	partial class UserControlSensorInfo : UserControlNotifyPropertyChanged
	{
		#region property UserRightsEvaluator
		IUserRightsEvaluator _userRightsEvaluator;
		/// <summary>
		/// Gets or sets the user rights evaluator.
		/// </summary>
		public IUserRightsEvaluator UserRightsEvaluator {
			get { return _userRightsEvaluator; }
			private set { if( _userRightsEvaluator != value )
				{
					_userRightsEvaluator = value;
					OnPropertyChanged( "UserRightsEvaluator" );
				}
			}
		}
		#endregion

		#region property DisplayLevel
		int _displayLevel;
		public int DisplayLevel {
			get { return _displayLevel; }
			private set {
				if ( _displayLevel != value ) {
					_displayLevel = value;
					OnPropertyChanged ("DisplayLevel");
				}
			}
		}
		#endregion

		public UserControlSensorInfo()
		{
			InitializeComponent();
			// Shows the preset length unit over the preset force unit, separated by a slash.
			txDeflectionUnit.Text = String.Format("{0}/{1}", UnitLengthPreset.Unit, UnitForcePreset.Unit);
		}

		public UserControlSensorInfo(BaseSensor sensor, IUserRightsEvaluator userRightsEvaluator, int displayLevel) : this()
		{
			DataContext = sensor;
			UserRightsEvaluator = userRightsEvaluator;
			DisplayLevel = displayLevel;
		}
	}
}
