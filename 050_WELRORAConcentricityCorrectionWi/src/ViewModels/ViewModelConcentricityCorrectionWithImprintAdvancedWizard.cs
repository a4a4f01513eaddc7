/*
 * Holds a snapshot of the imprint wizard's settings, taken at construction and exposed for
 * editing. As the comment in SaveSettings notes, the dialog's fields edit the wizard itself.
 * Cancel therefore writes the snapshot back to undo the edits, while Save only reloads the
 * snapshot. Angle and NrOfRotations are two views of one value, and the Formatted properties
 * convert through angle and length formatters in the user's units.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;
using WELRORA.UtilsManaged;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace WELRORA.ConcentricityCorrectionWizard.ViewModels
{
    public class ViewModelConcentricityCorrectionWithImprintAdvancedWizard : SimpleINotifyPropertyChangedImplementation
    {
        #region Public Properties

        private FormatterAngleToUserPreference _formangle = new FormatterAngleToUserPreference();
        private FormatterLengthToUserPreference _formlength = new FormatterLengthToUserPreference();

        public ViewModelConcentricityCorrectionWithImprintWizard _imprintWizard { get; set; }

        //Rotation at Paxis intervals in degrees
        private double _angle = 180;
        public double Angle
        {
            get
            {
                return _angle;
            }
            set
            {
                // Rejects 0, infinity and NaN, which keeps the division in NrOfRotations finite. A
                // rejected value leaves the old angle and raises no notice.
                if (_angle != value && value != 0&&!Double.IsInfinity(value) && !Double.IsNaN(value))
                {
                    _angle = value;
                    OnPropertyChanged("Angle");
                    OnPropertyChanged("FormattedAngle");
                    OnPropertyChanged("NrOfRotations");
                }
            }
        }

        //Nr of rotations.
        public int NrOfRotations
        {
            get
            {
                // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
                // one: Angle 180 gives 2 and 100 gives 3.6, which rounds to 4.
                return System.Convert.ToInt32(360.0 / Angle);
            }
            set
            {
                // Integer division: a count of 7 gives 51, not 51.43. A count above 360 gives 0,
                // which the Angle setter ignores, and a count of 0 throws DivideByZeroException.
                this.Angle = 360 / value;
            }
        }

        //The speed at which the tool moves to make its indentation.
        private double _imprintSpeed = 100;
        public double ImprintSpeed
        {
            get
            {
                return _imprintSpeed;
            }
            set
            {
                // Unlike Angle, these setters raise change notice even when the value is
                // unchanged.
                _imprintSpeed = value;
                OnPropertyChanged("ImprintSpeed");
            }
        }

        //The depth of the indentation in [m].
        private double _imprintDepth = 0.00012;
        public double ImprintDepth
        {
            get
            {
                return _imprintDepth;
            }
            set
            {
                _imprintDepth = value;
                OnPropertyChanged("ImprintDepth");
            }
        }

        //How often we need to repeat making an imprint per location.
        private double _repeatPerLocation = 2;
        public double RepeatPerLocation
        {
            get
            {
                return _repeatPerLocation;
            }
            set
            {
                _repeatPerLocation = value;
                OnPropertyChanged("RepeatPerLocation");
            }
        }

        //The wait time in ms between the low movement and the start of the indentation.
        private int _waitTime = 1000;
        public int WaitTime
        {
            get
            {
                return _waitTime;
            }
            set
            {
                _waitTime = value;
                OnPropertyChanged("WaitTime");
            }
        }

        //The speed at which the tool moves slow.
        private double _slowMovementSpeed = 0.0001;
        public double SlowMovementSpeed
        {
            get
            {
                return _slowMovementSpeed;
            }
            set
            {
                if (_slowMovementSpeed != value)
                {
                    _slowMovementSpeed = value;
                    OnPropertyChanged("SlowMovementSpeed");
                }
            }
        }

        public string FormattedAngle
        {
            get
            {
                return _formangle.Convert(this.Angle, typeof(string), null, UnitAnglePreset.Culture).ToString();
            }
            set
            {
                this.Angle = (double)_formangle.ConvertBack(value, typeof(double), null, UnitAnglePreset.Culture);
            }
        }

        public string UnitAngle
        {
            get
            {
                return WELRORA.UtilsManaged.UnitAnglePreset.Unit;
            }
        }


        public string FormattedSlowTestSpeed
        {
            get
            {
                return _formlength.Convert(this.SlowMovementSpeed, typeof(string), null, WELRORA.UtilsManaged.UnitLengthPreset.Culture).ToString();
            }
            set
            {
                this.SlowMovementSpeed = (double)_formlength.ConvertBack(value, typeof(double), null, WELRORA.UtilsManaged.UnitLengthPreset.Culture);
            }
        }

        public string FormattedImprintDepth
        {
            get
            {
                return _formlength.Convert(this.ImprintDepth, typeof(string), null, WELRORA.UtilsManaged.UnitLengthPreset.Culture).ToString();
            }
            set
            {
                this.ImprintDepth = (double)_formlength.ConvertBack(value, typeof(double), null, WELRORA.UtilsManaged.UnitLengthPreset.Culture);
            }
        }
        #endregion Public Properties

        #region Command

        public ICommand CancelCommand { get; private set; }

        public ICommand SaveSettingsCommand { get; private set; }

        #endregion Command

        public ViewModelConcentricityCorrectionWithImprintAdvancedWizard(ViewModelConcentricityCorrectionWithImprintWizard imprintWizard)
        {
            this._imprintWizard = imprintWizard;

            this.FillImprintWizardSettings();
            this.InitCommands();
        }

        #region Command

        private void InitCommands()
        {
            string parentname = "ViewModelConcentricityCorrectionWithImprintAdvancedWizard";
            this.CancelCommand = new DelegateCommand(Cancel(), parentname + ".Cancel", true);
            this.SaveSettingsCommand = new DelegateCommand(SaveSettings(), parentname + ".SaveSettings", true);
        }

        private Action<object> Cancel()
        {
            return new Action<object>(x =>
            {
                if (x is Window wnd)
                {
                    // Restores the wizard only when the parameter is a Window, in the same branch
                    // that closes it.
                    this.CancelImprintWizardSettings();
                    wnd.Close();
                }
            });
        }

        private Action<object> SaveSettings()
        {
            return new Action<object>(x =>
            {
                if (x is Window wnd)
                {
                    // The dialog's fields edit the wizard directly, so the edits are already kept;
                    // Save only reloads this copy from the wizard.
                    this.FillImprintWizardSettings();
                    wnd.Close();
                }
            });
        }

        /// <summary>
        /// Writes the snapshot back over the wizard's edited values. It assigns in the same order
        /// as FillImprintWizardSettings, so the formatted writes at the end decide the final
        /// numbers.
        /// </summary>
        private void CancelImprintWizardSettings()
        {
            this._imprintWizard.Angle = this.Angle;
            this._imprintWizard.NrOfRotations = this.NrOfRotations;
            this._imprintWizard.ImprintSpeed = this.ImprintSpeed;
            this._imprintWizard.ImprintDepth = this.ImprintDepth;
            this._imprintWizard.RepeatPerLocation = this.RepeatPerLocation;
            this._imprintWizard.WaitTime = this.WaitTime;
            this._imprintWizard.SlowMovementSpeed = this.SlowMovementSpeed;

            // Each formatted value goes back through the wizard's ConvertBack, so the numbers
            // restored are those that survive a round trip to text.
            this._imprintWizard.FormattedAngle = this.FormattedAngle;
            this._imprintWizard.FormattedImprintDepth = this.FormattedImprintDepth;
            this._imprintWizard.FormattedSlowTestSpeed = this.FormattedSlowTestSpeed;
        }

        private void FillImprintWizardSettings()
        {
            this.Angle = this._imprintWizard.Angle;
            // Assigning NrOfRotations sets Angle again to 360 / count in integer arithmetic, and
            // FormattedAngle below sets it once more. The last of these three writes decides
            // Angle.
            this.NrOfRotations = this._imprintWizard.NrOfRotations;
            this.ImprintSpeed = this._imprintWizard.ImprintSpeed;
            this.ImprintDepth = this._imprintWizard.ImprintDepth;
            this.RepeatPerLocation = this._imprintWizard.RepeatPerLocation;  
            this.WaitTime = this._imprintWizard.WaitTime;
            this.SlowMovementSpeed = this._imprintWizard.SlowMovementSpeed;

            // The formatted strings are parsed back through the setters, overwriting Angle,
            // ImprintDepth and SlowMovementSpeed with their round-tripped values.
            this.FormattedAngle = _imprintWizard.FormattedAngle;
            this.FormattedImprintDepth = _imprintWizard.FormattedImprintDepth;
            this.FormattedSlowTestSpeed = _imprintWizard.FormattedSlowTestSpeed;
        }

        #endregion Command

    }
}
