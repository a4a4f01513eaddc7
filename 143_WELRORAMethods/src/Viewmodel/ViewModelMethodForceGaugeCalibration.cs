/*
 * Binds the editing view of a force-gauge calibration method to its MethodForceGaugeCalibration
 * object. Distance, speed and time fields are strings converted to and from the stored doubles by
 * the user-preference length and time formatters, using the preset cultures. Setters write only
 * when a method is attached. Without a method, getters fall back to null, zero, false or fixed
 * serial defaults. Array properties feed selection lists, and the unit strings combine into
 * bracketed and speed forms that notify together. The output type decides whether serial details
 * or the unit choice is visible.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Windows;
using WELRORA.CondorSigma;
using WELRORA.Methods.UIServices;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace WELRORA.Methods.Viewmodel
{
    public class ViewModelMethodForceGaugeCalibration : ViewModelBase
    {
        /// <summary>
        /// Set by the constructor from the time preset; UnitTimeInBrackets, UnitSpeed and
        /// UnitSpeedInBrackets are built from it.
        /// </summary>
        private string _unitTime;
        private string _unitDistance;
        private readonly FormatterLengthToUserPreference _formatterLength = new FormatterLengthToUserPreference();
        private readonly FormatterTimeToUserPreference _formatterTime = new FormatterTimeToUserPreference();

        public MethodForceGaugeCalibration CalibrationMethod
        {
            get; private set;
        }
        public Array OutputTypes
        {
            get
            {
                // Evaluated on every get and lists every ForceGaugeOutputType value.
                return Enum.GetValues(typeof(WELRORA.Methods.Model.ForceGaugeOutputType));
            }
        }

        public string[] SerialPortNames
        {
            get
            {
                // Queried from the system each time the binding reads it, so it shows the ports
                // present at that moment and can be empty.
                return SerialPort.GetPortNames();
            }
        }

        public int[] SerialPortBaudrates
        {
            get
            {
                // Fixed choices; the BaudRate getter's fallback of 9600 is one of them.
                return new int[] { 4800, 9600, 19200, 38400, 57600, 115200, 230400 };
            }
        }

        public Array SerialPortStopBits
        {
            get
            {
                return Enum.GetValues(typeof(System.IO.Ports.StopBits));
            }
        }

        public int[] SerialPortDataBits
        {
            get
            {
                // Fixed choices; the DataBits fallback of 8 is one of them.
                return new int[] { 5, 6, 7, 8 };
            }
        }

        public Array SerialPortParityValues
        {
            get
            {
                return Enum.GetValues(typeof(System.IO.Ports.Parity));
            }
        }

        public Array ForceUnitQuantities
        {
           get
           {
                // Only these two units are offered, and they are the only ones the GSV measurement
                // loop accepts without throwing.
                return new EnUnitQuantity[] { EnUnitQuantity.KilogramForce, EnUnitQuantity.KiloNewton };
           }
        }

        public System.Windows.Media.Imaging.BitmapImage Pictogram
        {
            get
            {
                // Null when no method is attached, or when the pictogram is not a BitmapImage,
                // because of the as cast.
                return CalibrationMethod?.PictogramForLightBackground as System.Windows.Media.Imaging.BitmapImage;
            }
        }

        public string UnitTime
        {
            get
            {
                return _unitTime;
            }

            set
            {
                // Notifies the speed strings as well, because UnitSpeed is built from both unit
                // names.
                if (_unitTime != value)
                {
                    _unitTime = value;
                    OnPropertyChanged(nameof(UnitTime));
                    OnPropertyChanged(nameof(UnitTimeInBrackets));
                    OnPropertyChanged(nameof(UnitSpeed));
                    OnPropertyChanged(nameof(UnitSpeedInBrackets));
                }
            }
        }

        public string UnitTimeInBrackets
        {
            get
            {
                return $"[{UnitTime}]";
            }
        }

        public string UnitDistanceInBrackets
        {
            get
            {
                return $"[{UnitDistance}]";
            }
        }

        public string UnitSpeedInBrackets
        {
            get
            {
                return $"[{UnitSpeed}]";
            }
        }


        public string UnitDistance
        {
            get
            {
                return _unitDistance;
            }

            set
            {
                // Notifies the speed strings as well, because UnitSpeed is built from both unit
                // names.
                if (_unitDistance != value)
                {
                    _unitDistance = value;
                    OnPropertyChanged(nameof(UnitDistance));
                    OnPropertyChanged(nameof(UnitDistanceInBrackets));
                    OnPropertyChanged(nameof(UnitSpeed));
                    OnPropertyChanged(nameof(UnitSpeedInBrackets));
                }
            }
        }

        public string UnitSpeed
        {
            get
            {
                // Example: distance unit "mm" and time unit "s" give "mm/s".
                return $"{UnitDistance}/{UnitTime}";
            }
        }

        public string SearchDistanceDuringPrelift
        {
            get
            {
                // The getter formats the stored value in the preferred length unit. The setter
                // parses text back through ConvertBack and casts the result to double. Neither
                // raises a change notification.
                if(CalibrationMethod == null) return null;

                return _formatterLength.Convert(CalibrationMethod.SearchDistanceDuringPrelift, typeof(string), null, UnitLengthPreset.Culture).ToString();
            }

            set
            {
                if (CalibrationMethod != null)
                {
                    CalibrationMethod.SearchDistanceDuringPrelift = (double)_formatterLength.ConvertBack(value, typeof(double), null, UnitLengthPreset.Culture);
                }
            }
        }

        public string SearchSpeedDuringPrelift
        {
            // Converted with the length formatter, the same as the distance fields.
            get
            {
                if (CalibrationMethod == null) return null;

                return _formatterLength.Convert(CalibrationMethod.SearchSpeedDuringPrelift, typeof(string), null, UnitLengthPreset.Culture).ToString();
            }

            set
            {
                if (CalibrationMethod != null)
                {
                    CalibrationMethod.SearchSpeedDuringPrelift = (double)_formatterLength.ConvertBack(value, typeof(double), null, UnitLengthPreset.Culture);
                }
            }
        }

        public string MovementSpeed
        {
            get
            {
                // Converted with the length formatter, like the other speed fields.
                if (CalibrationMethod == null) return null;

                return _formatterLength.Convert(CalibrationMethod.MoveSpeed, typeof(string), null, UnitLengthPreset.Culture).ToString();
            }

            set
            {
                if (CalibrationMethod != null)
                {
                    CalibrationMethod.MoveSpeed = (double)_formatterLength.ConvertBack(value, typeof(double), null, UnitLengthPreset.Culture);
                }
            }
        }

        public string JoystickSpeed
        {
            get
            {
                if (CalibrationMethod == null) return null;

                return _formatterLength.Convert(CalibrationMethod.JoystickSpeed, typeof(string), null, UnitLengthPreset.Culture).ToString();
            }

            set
            {
                if (CalibrationMethod != null)
                {
                    // Only values in the range (0, 0.005] after conversion are stored; anything
                    // else is dropped and the old speed stays. Example: 0.002 is kept, while 0 or
                    // 0.01 is ignored.
                    var v = (double)_formatterLength.ConvertBack(value, typeof(double), null, UnitLengthPreset.Culture);
                    if (v > 0 && v <= 0.005)
                    {
                        CalibrationMethod.JoystickSpeed = (double)_formatterLength.ConvertBack(value, typeof(double), null, UnitLengthPreset.Culture);
                    }
                }
            }
        }

        public string ReturnToStartSpeed
        {
            get
            {
                if (CalibrationMethod == null) return null;

                // Converted with the length formatter, like the other speed fields.
                return _formatterLength.Convert(CalibrationMethod.ReturnToStartSpeed, typeof(string), null, UnitLengthPreset.Culture).ToString();
            }

            set
            {
                if (CalibrationMethod != null)
                {
                    CalibrationMethod.ReturnToStartSpeed = (double)_formatterLength.ConvertBack(value, typeof(double), null, UnitLengthPreset.Culture);
                }
            }
        }

        public string MeasurementTime
        {
            get
            {
                if (CalibrationMethod == null) return null;

                // Time fields use the time formatter and the time preset culture instead of the
                // length ones.
                return _formatterTime.Convert(CalibrationMethod.MeasurementTime, typeof(string), null, UnitTimePreset.Culture).ToString();
            }

            set
            {
                if (CalibrationMethod != null)
                {
                    CalibrationMethod.MeasurementTime = (double)_formatterTime.ConvertBack(value, typeof(double), null, UnitTimePreset.Culture);
                }
            }
        }

        public int WaitAfterMove
        {
            get
            {
                // Passed through as an integer with no unit conversion; 0 without a method.
                return CalibrationMethod == null ? 0 : CalibrationMethod.WaitAfterMove;
            }

            set
            {
                if (CalibrationMethod != null)
                {
                    CalibrationMethod.WaitAfterMove = value;
                }

            }
        }


        public string NullTime
        {
            get
            {
                if (CalibrationMethod == null) return null;

                // Converted with the time formatter and the time preset culture.
                return _formatterTime.Convert(CalibrationMethod.NullTime, typeof(string), null, UnitTimePreset.Culture).ToString();
            }

            set
            {
                if (CalibrationMethod != null)
                {
                    CalibrationMethod.NullTime = (double)_formatterTime.ConvertBack(value, typeof(double), null, UnitTimePreset.Culture);
                }
            }
        }

        public double NullTolerance
        {
            get
            {
                // Passed through without unit conversion; 0 without a method.
                return CalibrationMethod == null ? 0 : CalibrationMethod.NullTolerance;
            }

            set
            {
                if (CalibrationMethod != null)
                {
                    CalibrationMethod.NullTolerance = value;
                }

            }
        }

        public int NrRetriesForNull
        {
            get
            {
                // Maps to NrOfRetriesForNull on the method; 0 without a method.
                return CalibrationMethod == null ? 0 : CalibrationMethod.NrOfRetriesForNull;
            }

            set
            {
                if (CalibrationMethod != null)
                {
                    CalibrationMethod.NrOfRetriesForNull = value;
                }
            }
        }

        public bool EnableLiftDetection
        {
            get
            {
                return CalibrationMethod == null ? false : CalibrationMethod.EnableLiftDetection;
            }

            set
            {
                // Toggle setters notify only when a method is attached and the value actually
                // changes.
                if (CalibrationMethod != null && CalibrationMethod.EnableLiftDetection != value)
                {
                    CalibrationMethod.EnableLiftDetection = value;
                    OnPropertyChanged(nameof(EnableLiftDetection));
                }
            }
        }

        public bool EnableTouchdown
        {
            get
            {
                return CalibrationMethod == null ? false : CalibrationMethod.EnableTouchdown;
            }

            set
            {
                if (CalibrationMethod != null && CalibrationMethod.EnableTouchdown != value)
                {
                    CalibrationMethod.EnableTouchdown = value;
                    OnPropertyChanged(nameof(EnableTouchdown));
                }
            }
        }

        public UIElement TouchdownParameters
        {
            get
            {
                // The first read with no parameters stores defaults on the method: 0.002 maximum
                // search distance, 0.0001 landing speed and 200 gram-force landing force. A read
                // can therefore change the model. Without a method it returns null.
                if (CalibrationMethod == null)
                {
                    return null;
                }

                if (CalibrationMethod.TouchdownParameters == null)
                {
                    CalibrationMethod.TouchdownParameters = new TouchdownParameters()
                    {
                        MaxDistanceFindSurface = 0.002,
                        LandingSpeed = 0.0001,
                        LandingForce = SiUnitsBase.FromGramForce(200)
                    };
                }

                return CalibrationMethod.TouchdownParameters.GetUiElementTouchdownParameters();
            }
        }

        public string TestHeight
        {
            get
            {
                if (CalibrationMethod == null)
                {
                    return null;
                }

                return _formatterLength.Convert(CalibrationMethod.TestHeight, typeof(string), null, UnitLengthPreset.Culture).ToString();
            }

            set
            {
                if (CalibrationMethod != null)
                {
                    double testheight = (double)_formatterLength.ConvertBack(value, typeof(double), null, UnitLengthPreset.Culture);
                    // Unlike the other text fields, this setter notifies, and only when the
                    // converted value differs from the stored one.
                    if (CalibrationMethod.TestHeight != testheight)
                    {
                        CalibrationMethod.TestHeight = testheight;
                        OnPropertyChanged(nameof(TestHeight));
                    }
                }
            }
        }

        public bool EnableForceGaugeReadOut
        {
            get
            {
                return CalibrationMethod == null ? false : CalibrationMethod.EnableForceGaugeReadOut;
            }
            set
            {
                if (CalibrationMethod != null && CalibrationMethod.EnableForceGaugeReadOut != value)
                {
                    CalibrationMethod.EnableForceGaugeReadOut = value;
                    OnPropertyChanged(nameof(EnableForceGaugeReadOut));
                }
            }
        }

        public WELRORA.Methods.Model.ForceGaugeOutputType ForceGaugeOutputType
        {
            // The getter reads CalibrationMethod directly, so it needs an attached method; the
            // visibility properties below read it too.
            get
            {
                return CalibrationMethod.ForceGaugeOutputType;
            }
            set
            {
                // A change also notifies IsDetailsVisible and IsUnitVisible, which are derived
                // from this value.
                if (CalibrationMethod != null && CalibrationMethod.ForceGaugeOutputType != value)
                {
                    CalibrationMethod.ForceGaugeOutputType = value;
                    OnPropertyChanged(nameof(ForceGaugeOutputType));
                    OnPropertyChanged(nameof(IsDetailsVisible));
                    OnPropertyChanged(nameof(IsUnitVisible));
                }
            }
        }

        public bool IsDetailsVisible
        {
            get
            {
                // True only for the Chatillon output type; for any other type the serial detail
                // fields are hidden.
                return ForceGaugeOutputType == WELRORA.Methods.Model.ForceGaugeOutputType.Chatillon;
            }
        }

        public bool IsUnitVisible
        {
            get
            {
                // True only for the GSV output type; for any other type the unit choice is hidden.
                return ForceGaugeOutputType == WELRORA.Methods.Model.ForceGaugeOutputType.GSV;
            }
        }

        public string ComPort
        {
            get
            {
                // Null when no method is attached; the setter notifies only on an actual change.
                return CalibrationMethod?.ComPort;
            }
            set
            {
                if (CalibrationMethod != null && CalibrationMethod.ComPort != value)
                {
                    CalibrationMethod.ComPort = value;
                    OnPropertyChanged(nameof(ComPort));
                }
            }
        }

        public int BaudRate
        {
            get
            {
                // Without a method the serial getters return 9600 baud, 8 data bits, one stop bit
                // and no parity, and writes are ignored.
                if (CalibrationMethod != null)
                {
                    return CalibrationMethod.BaudRate;
                }

                return 9600;
            }
            set
            {
                if (CalibrationMethod != null && CalibrationMethod.BaudRate != value)
                {
                    CalibrationMethod.BaudRate = value;
                    OnPropertyChanged(nameof(BaudRate));
                }
            }
        }

        public int DataBits
        {
            get
            {
                if (CalibrationMethod != null)
                {
                    return CalibrationMethod.DataBits;
                }

                return 8;
            }
            set
            {
                if (CalibrationMethod != null && CalibrationMethod.DataBits != value)
                {
                    CalibrationMethod.DataBits = value;
                    OnPropertyChanged(nameof(DataBits));
                }
            }
        }

        public System.IO.Ports.StopBits StopBits
        {
            get
            {
                if (CalibrationMethod != null)
                {
                    return CalibrationMethod.StopBits;
                }

                return System.IO.Ports.StopBits.One;
            }
            set
            {
                if (CalibrationMethod != null && CalibrationMethod.StopBits != value)
                {
                    CalibrationMethod.StopBits = value;
                    OnPropertyChanged(nameof(StopBits));
                }
            }
        }

        public System.IO.Ports.Parity Parity
        {
            get
            {
                if (CalibrationMethod != null)
                {
                    return CalibrationMethod.Parity;
                }

                return System.IO.Ports.Parity.None;
            }
            set
            {
                if (CalibrationMethod != null && CalibrationMethod.Parity != value)
                {
                    CalibrationMethod.Parity = value;
                    OnPropertyChanged(nameof(Parity));
                }
            }
        }

        public bool NullForceGauge
        {
            get
            {
                // False without a method; the setter notifies only on an actual change.
                return CalibrationMethod == null ? false : CalibrationMethod.NullForceGauge;
            }
            set
            {
                if (CalibrationMethod != null && CalibrationMethod.NullForceGauge != value)
                {
                    CalibrationMethod.NullForceGauge = value;
                    OnPropertyChanged(nameof(NullForceGauge));
                }
            }
        }

        public EnUnitQuantity SelectedForceUnit
        {
            get
            {
                if (CalibrationMethod != null)
                {
                    // Falls back to kgf without a method; the GSV loop divides readings by this
                    // unit's factor.
                    return CalibrationMethod.SelectedForceUnit;
                }

                return EnUnitQuantity.KilogramForce;
            }
            set
            {
                if (CalibrationMethod != null && CalibrationMethod.SelectedForceUnit != value)
                {
                    CalibrationMethod.SelectedForceUnit = value;
                    OnPropertyChanged(nameof(SelectedForceUnit));
                }
            }
        }

        /// <summary>
        /// No commands are created; the view binds only to properties.
        /// </summary>
        public override void InitCommands()
        {
        }

        public ViewModelMethodForceGaugeCalibration(MethodForceGaugeCalibration methodForceGaugeCalibration) : base()
        {
            // Assigned before the units, so the property getters have the method once the unit
            // setters raise their notifications.
            this.CalibrationMethod = methodForceGaugeCalibration;
            this.UnitTime = UnitTimePreset.Unit;
            this.UnitDistance = UnitLengthPreset.Unit;
        }
    }
}
