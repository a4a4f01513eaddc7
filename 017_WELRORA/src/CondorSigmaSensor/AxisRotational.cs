using System;
using System.Diagnostics;
using System.Globalization;
using System.ComponentModel;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.MoveApi;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.MeasurementUnitInterface;

namespace WELRORA.CondorSigmaSensor
{
	/// <summary>
	/// A rotational axis, which is a part of a measurement unit.
	/// </summary>
	public class AxisRotational : SimpleINotifyPropertyChangedImplementation, IAxisRotational, IAngleProvider
	{
		#region property AxisId
		MuMotionAxes _axisId;
		/// <summary>
		/// Gets or sets the ID of the axis.
		/// </summary>
		public MuMotionAxes AxisId
		{
			get { return _axisId; }
			set { _axisId = value; OnPropertyChanged( "AxisId" ); }
		}
		#endregion

		#region property MaxSpeed
		double _maxSpeed;
		/// <summary>
		/// Gets or sets the maximum speed of the axis [°/s].
		/// </summary>
		public double MaxSpeed {
			get { return _maxSpeed; }
			set {
				if( _maxSpeed != value ) {
					_maxSpeed = value;
					OnPropertyChanged("MaxSpeed");
				}
			}
		}
		#endregion

		bool _isVirtual;
		/// <summary>
		/// Gets whether this is a virtual axis.
		/// </summary>
		public bool IsVirtual
		{
			get { return _isVirtual; }
			set { if( _isVirtual != value )
				{
					_isVirtual = value;
					OnPropertyChanged( "IsVirtual" );
				}
			}
		}

		#region property HasExternalAxisController
		bool _hasExternalAxisController;
		/// <summary>
		/// Gets whether this axis has an external axis controller: This influences the way how axis positions are computed, e.g. whether these values are normalised between 0 and 360 or not.
		/// </summary>
		public bool HasExternalAxisController
		{
			get { return _hasExternalAxisController; }
			set { if( _hasExternalAxisController != value )
				{
					_hasExternalAxisController = value;
					OnPropertyChanged( "HasExternalAxisController" );
				}
			}
		}
		#endregion

		#region property AngleNormalisationDoneByAxisController
		/// <summary>
		/// True if normalisation is done by axis controller.
		/// </summary>
		public bool AngleNormalisationDoneByAxisController
		{
			// An external controller supplies positions already normalised, so raw differences are
			// used. Without one, values are wrapped into [0, 360).
			get { return HasExternalAxisController; }
		}
		#endregion

		#region property CanHomingStatusBeRetrieved
		public bool CanHomingStatusBeRetrieved
		{
			get { return HasExternalAxisController; }
		}
		#endregion

		#region property RotationTimeMargin
		/// <summary>
		/// Default margin is 2; the unit and how it is applied are not set in this class.
		/// </summary>
		double _rotationTimeMargin = 2;
		public double RotationTimeMargin
		{
			get { return _rotationTimeMargin; }
			set { if( _rotationTimeMargin != value )
				{
					_rotationTimeMargin = value;
					OnPropertyChanged( "RotationTimeMargin" );
				}
			}
		}
		#endregion

		#region property ConcentricityCorrectionVector
		public BaseXYVector ConcentricityCorrectionVector
		{
			get;
			set;
		}
		#endregion

		double _concentricityCorrectionRotVelocityFactor;
		public double ConcentricityCorrectionRotVelocityFactor
		{
			get { return _concentricityCorrectionRotVelocityFactor; }
			set { if( _concentricityCorrectionRotVelocityFactor != value )
				{
					_concentricityCorrectionRotVelocityFactor = value;
					OnPropertyChanged( "ConcentricityCorrectionRotVelocityFactor" );
				}
			}
		}

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public AxisRotational()
		{
			ConcentricityCorrectionVector = new BaseXYVector();
			ConcentricityCorrectionRotVelocityFactor = 1.0;
		}

		#region property EncoderPosition
		double _encoderPosition;
		public double EncoderPosition
		{
			get { return _encoderPosition; }
			set { if( _encoderPosition != value )
				{
					_encoderPosition = value;
					// Every value derived from the encoder position is announced too, so bindings
					// to them refresh.
					OnPropertyChanged( "EncoderPosition" );
					OnPropertyChanged( "AbsPosition" );
					OnPropertyChanged( "RelPosition" );
					OnPropertyChanged( "Angle" );
				}
			}
		}
		#endregion

		#region AbsPosition
		public double AbsPosition
		{
			get
			{
				if( AngleNormalisationDoneByAxisController )
					return _encoderPosition - RotationalOffset;

				// Example: encoder 10°, offset 30° gives -20°, wrapped to 340°.
				return Utils.NormateBetween0InclusiveAnd360( _encoderPosition - RotationalOffset );
			}
		}
		#endregion

		#region Angle
		public double Angle
		{
			get { return AbsPosition; }
		}
		#endregion

		/// <summary>
		/// Reference set by ResetRelativePosition. It starts at 0, so RelPosition equals
		/// AbsPosition until then.
		/// </summary>
		double nullPosition;

		#region RelPosition
		public double RelPosition
		{
			get
			{
				if( AngleNormalisationDoneByAxisController )
					return AbsPosition - nullPosition;

				// Example: AbsPosition 5°, nullPosition 350° gives -345°, wrapped to 15°.
				return Utils.NormateBetween0InclusiveAnd360( AbsPosition - nullPosition );
			}
		}
		#endregion

		#region Speed
		double _speed;
		public double Speed
		{
			get { return _speed; }
			set { if( _speed != value )
				{
					_speed = value;
					OnPropertyChanged( "Speed" );
				}
			}
		}
		#endregion

		/// <summary>
		/// Occurs, when <see cref="RotationalOffset"/> changes its value.
		/// </summary>
		protected event PropertyChangedEventHandler RotationalOffsetPropertyChanged;
		/// <summary>
		/// A separate event so that subclasses can react to offset changes alone, apart from the
		/// general PropertyChanged stream.
		/// </summary>
		protected void OnRotationalOffsetPropertyChanged()
		{
			var handler = RotationalOffsetPropertyChanged;
			if( handler != null )
				handler( this, new PropertyChangedEventArgs( "RotationalOffset" ) );
		}

		#region property RotationalOffset
		/// <summary>
		/// Gets or sets the rotational offset.
		/// </summary>
		public double RotationalOffset
		{
			get { return _rotationalOffset; }
			set {
				if( _rotationalOffset != value )
				{
					_rotationalOffset = value;
					OnPropertyChanged( "RotationalOffset" );
					OnPropertyChanged( "AbsPosition" );
					OnPropertyChanged( "RelPosition" );
					// Angle is not raised here although it depends on the offset, so bindings to
					// Angle update only when EncoderPosition changes.
					OnRotationalOffsetPropertyChanged();
				}
			}
		}
		#endregion
		double _rotationalOffset;

		#region TraceSwitch tsMuPositioningCommands
		protected static TraceSwitch tsMuPositioningCommands = new TraceSwitch( "logMuPositioningCommands", "" );
		#endregion

		/// <summary>
		/// Converts the position to the encoder position.
		/// </summary>
		/// <param name="positionInDegrees"></param>
		/// <returns></returns>
		public double PositionToEncoderPosition( double positionInDegrees )
		{
			double encoderPosition = positionInDegrees + RotationalOffset;
			Trace.WriteLineIf( tsMuPositioningCommands.TraceVerbose, String.Format( CultureInfo.InvariantCulture, "{0}({1:F2} [°]) -> {2:F2} [°]", Utils45.GetNameOfCallingFunction(), positionInDegrees, encoderPosition ) );
			return encoderPosition;
		}

		/// <summary>
		/// Converts the encoder position to the position.
		/// </summary>
		/// <param name="encoderPositionInDegrees"></param>
		/// <returns></returns>
		public double EncoderPositionToPosition( double encoderPositionInDegrees )
		{
			double position = encoderPositionInDegrees - RotationalOffset;
			Trace.WriteLineIf( tsMuPositioningCommands.TraceVerbose, String.Format( CultureInfo.InvariantCulture, "{0}({1:F2} [°]) -> {2:F2} [°]", Utils45.GetNameOfCallingFunction(), encoderPositionInDegrees, position ) );
			return position;
		}

		/// <summary>
		/// Updates the relative position appropriately according to the absolute position and the changed 'nullPosition' of the control e.g. in case of a button click.
		/// </summary>
		public void ResetRelativePosition()
		{
			// The current absolute angle becomes the zero of RelPosition, so RelPosition reads 0
			// right after this call.
			nullPosition = AbsPosition;
			OnPropertyChanged( "RelPosition" );
		}
	}
}
