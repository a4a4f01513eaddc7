/*
 * Edits a working copy of four slow-movement and shake settings for a dialog, copied from the
 * wizard view model at construction. Nothing reaches the wizard until ConfirmSettings runs; it
 * writes all four values back and then closes the window passed as the command parameter.
 * CancelSettings only closes the window, so edits are dropped. The Formatted properties convert
 * between stored values and text in the user's length unit through one shared formatter.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;

namespace WELRORA.ConcentricityCorrectionWizard.ViewModels
{
    public sealed class ViewModelAdvancedConcentricitySettings : ViewModelBase
    {
        #region Private Fields

        /// <summary>
        /// Parent wizard. SetProperties dereferences it during construction, so it cannot be null
        /// there, even though UnitSpeed reads it with ?..
        /// </summary>
        private ViewModelConcentricityCorretionWizard _vmwizard;
        private FormatterLengthToUserPreference _formlength = new FormatterLengthToUserPreference();

        /// <summary>
        /// These defaults are overwritten by SetProperties during construction.
        /// </summary>
        private double _slowMovementSpeed = 0.001;
        private int _waitTime = 1000;
        private double _shakeDistance = 0.0001;
        private int _nrShakes = 1;
        #endregion Private Fields

        #region Public Properties

        #region Slow test movement

        /// <summary>
        /// Raises change notice only when the value really changes, so copying an identical value
        /// in SetProperties stays silent.
        /// </summary>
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

        #endregion Slow test movement

        #region Wait time

        public int WaitTime
        {
            get
            {
                return _waitTime;
            }
            set
            {
                if (_waitTime != value)
                {
                    _waitTime = value;
                    OnPropertyChanged("WaitTime");
                }
            }
        }

        #endregion Wait time

        #region Shake distance

        public double ShakeDistance
        {
            get
            {
                return _shakeDistance;
            }
            set
            {
                if (_shakeDistance != value)
                {
                    _shakeDistance = value;
                    OnPropertyChanged("ShakeDistance");
                }
            }
        }

        #endregion Shake distance

        #region Nr Shakes

        public int NrShakes
        {
            get
            {
                return _nrShakes;
            }
            set
            {
                if (_nrShakes != value)
                {
                    _nrShakes = value;
                    OnPropertyChanged("NrShakes");
                }
            }
        }

        #endregion Nr Shakes


        #endregion Public Properties




        #region User Preferences

        /// <summary>
        /// The getter formats SlowMovementSpeed in the user's length unit, and the setter parses
        /// text back. The unboxing cast needs ConvertBack to return a boxed double; otherwise it
        /// throws InvalidCastException.
        /// </summary>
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

        public string FormattedShakeDistance
        {
            get
            {
                return _formlength.Convert(this.ShakeDistance, typeof(string), null, WELRORA.UtilsManaged.UnitLengthPreset.Culture).ToString();
            }
            set
            {
                this.ShakeDistance = (double)_formlength.ConvertBack(value, typeof(double), null, WELRORA.UtilsManaged.UnitLengthPreset.Culture);
            }
        }

        /// <summary>
        /// Combines the wizard's length unit with the time unit; for example "mm" and "s" give
        /// "[mm/s]". With no wizard the length part is empty.
        /// </summary>
        public string UnitSpeed
        {
            get
            {
                return "[" + _vmwizard?.UnitLength +"/"+UnitTimePreset.Unit+"]";
            }
        }

        public string UnitLength
        {
            get
            {
                return WELRORA.UtilsManaged.UnitLengthPreset.UnitInBrackets;
            }
        }

        #endregion User Preferences

        #region Command


        public ICommand ConfirmSettingsCommand
        {
            get;
            private set;
        }

        public ICommand CancelSettingsCommand { get; set; }


        #endregion Command




        public ViewModelAdvancedConcentricitySettings(ViewModelConcentricityCorretionWizard vmwizard)
        {
            this._vmwizard = vmwizard;
            this.SetProperties();
            this.InitCommands();
        }


        private void SetProperties()
        {
            this.SlowMovementSpeed = _vmwizard.SlowMovementSpeed;
            this.WaitTime = _vmwizard.WaitTime;
            this.ShakeDistance = _vmwizard.ShakeDistance;
            this.NrShakes = _vmwizard.NrShakes;
        }

        /// <summary>
        /// The only place the working copy reaches the wizard; only ConfirmSettings calls it.
        /// </summary>
        private void SaveProperties()
        {
            _vmwizard.SlowMovementSpeed = this.SlowMovementSpeed;
            _vmwizard.WaitTime = this.WaitTime;
            _vmwizard.ShakeDistance = this.ShakeDistance;
            _vmwizard.NrShakes = this.NrShakes;
        }

        #region Command

        public override void InitCommands()
        {
            string parentname = "ViewModelConcentricityCorretionWizard";
            // Each command carries a label prefixed with the wizard's type name. Both wrap the
            // actions returned by the factory methods below.
            this.ConfirmSettingsCommand = new DelegateCommand(ConfirmSettings(), parentname + ".ConfirmSettings", true);
            this.CancelSettingsCommand = new DelegateCommand(this.CancelSettings(), parentname + ".CancelSettings", true);
        }

        /// <summary>
        /// Confirms the settings and closes the calling window.
        /// </summary>
        private Action<object> ConfirmSettings()
        {
            return new Action<object>(x =>
            {
                this.SaveProperties();

                // If the parameter is not a Window, the settings are still saved but nothing
                // closes.
                if (x is Window wnd)
                {
                    wnd.Close();
                }
            });
        }

        /// <summary>
        /// Cancels the settings and closes the calling window.
        /// </summary>
        private Action<object> CancelSettings()
        {
            // Does not call SaveProperties, so the wizard keeps the values it had before the
            // dialog opened.
            return new Action<object>(x =>
            {
                if (x is Window wnd)
                {
                    wnd.Close();
                }
            });
        }

        #endregion Command
    }
}
