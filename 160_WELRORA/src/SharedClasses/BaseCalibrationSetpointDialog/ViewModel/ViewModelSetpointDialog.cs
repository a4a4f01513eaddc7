/*
 * View model for the set-point dialog, holding a weight set name, a set weight and a jig factor. A
 * caller fills it with Prepare, the dialog edits the values through the string properties, and the
 * confirm command copies the weight into the result. GetSetPoint then returns that result together
 * with the factor and the weight set. The three backing fields are static, so every instance
 * shares them and values carry over from one dialog to the next; only the confirmed set point
 * belongs to one instance.
 */
using System;
using System.Windows.Input;
using WELRORA.Wpf.MVVM;
using WELRORA.UtilsManaged;

namespace WELRORA.SharedClasses.BaseCalibrationSetpointDialog.ViewModel
{
	public sealed class ViewModelSetpointDialog : ViewModelBase
    {
        #region Members
        private static double _setWeightValue = 0;
        private static double _jigFactor = 1;
        private static string _weightSet = null;
        /// <summary>
        /// Stays null until ConfirmSetPoint runs, so a null from GetSetPoint shows that the dialog
        /// closed without a confirmation.
        /// </summary>
        private double? SetPointValue = null;
        private FormatterMassToUserPreference formatterMass = new FormatterMassToUserPreference();
        private FormatterJigFactor formatterJigFactor = new FormatterJigFactor();
        #endregion

        #region Properties         
        public double SetWeightValue
        {
            get
            {
                return _setWeightValue;
            }
            set
            {
                if (_setWeightValue != value)
                {
                    _setWeightValue = value;
                    OnPropertyChanged("SetWeightValue");
                }
            }
        }

        public double JigFactor
        {
            get
            {
                return _jigFactor;
            }
            set
            {
                if (_jigFactor != value)
                {
                    _jigFactor = value;
                    OnPropertyChanged("JigFactor");
                }
            }
        }

        public string WeightSet
        {
            get
            {
                return _weightSet;
            }
            set
            {
                if (_weightSet != value)
                {
                    _weightSet = value;
                    OnPropertyChanged("WeightSet");
                }
            }
        }

        /// <summary>
        /// The stored value is a force. The getter divides by NewtonPerKilogramForce to get
        /// kilograms before the mass formatter renders them in the user's unit, and the setter
        /// reverses this: an entry parsed as 2 kg stores 2 × NewtonPerKilogramForce.
        /// </summary>
        public string SetWeightValueString
        {
            get
            {
                 var ret = formatterMass.Convert(_setWeightValue / SiUnitsBase.NewtonPerKilogramForce, typeof(string), null, UnitMassPreset.Culture);
                 return ret?.ToString();
            }
            set
            {
                var value_kg = (double)formatterMass.ConvertBack(value, typeof(double), null, UnitMassPreset.Culture);

                _setWeightValue = SiUnitsBase.NewtonPerKilogramForce * value_kg;
            }
        }

        public string JigFactorString
        {
            get
            {
                var ret = formatterJigFactor.Convert(_jigFactor, typeof(string), null, UnitMassPreset.Culture);
                return ret?.ToString();
            }
            set
            {
                _jigFactor = (double)formatterJigFactor.ConvertBack(value, typeof(double), null, UnitMassPreset.Culture);
            }
        }

        public string UnitMass
        {
            get
            {
                return UnitMassPreset.UnitInBrackets;
            }
        }

        public ICommand ConfirmSetPointCommand { get; set; }                    
        #endregion

        #region Constructor
        public ViewModelSetpointDialog()
        {
            this.SetPointValue = null;
            this.InitCommands();
        }
        #endregion

        #region Public functions
        public override void InitCommands()
        {
            this.ConfirmSetPointCommand = new RelayCommand(this.ConfirmSetPoint, "ViewModelSetpointDialog.ConfirmSetPoint", true);
        }


        /// <summary>
        /// Goes through the properties, so each changed value raises its notification; call it
        /// before the dialog is shown so the bindings display the caller's data.
        /// </summary>
        public void Prepare(string weightset, double setpoint, double factor)
        {
            WeightSet = weightset;
            SetWeightValue = setpoint; 
            JigFactor = factor;
        }

        public void ConfirmSetPoint()
        {
            this.SetPointValue = this.SetWeightValue;            
        }

        /// <summary>
        /// The factor and weight set are returned even when nothing was confirmed; only
        /// setpointvalue tells a confirmed dialog from a cancelled one.
        /// </summary>
        public void GetSetPoint(out double? setpointvalue, out double factor, out string weighset)
        {
            setpointvalue = this.SetPointValue;
            factor = this.JigFactor;
            weighset = this.WeightSet;
        }

        #endregion
    }
}
