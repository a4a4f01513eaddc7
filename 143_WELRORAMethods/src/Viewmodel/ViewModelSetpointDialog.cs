/*
 * Backs a dialog for choosing a distance percentage and a weight set. Prepare seeds the values.
 * The confirm command copies the percentage into SetPointValue. GetSetPoint hands back that value,
 * a fixed factor of 1, and the weight set. The percentage and weight set are static, so a new
 * dialog starts with the values last set in any instance.
 */
using System;
using System.Text;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;
using System.Windows.Input;

namespace WELRORA.Methods.Viewmodel
{
    public class ViewModelSetpointDialog : ViewModelBase
    {
        /// <summary>
        /// Shared by all instances and starts at 100 before any dialog sets it.
        /// </summary>
        private static double _distancePercentage = 100.0;
        private static string _weightSet = null;
        /// <summary>
        /// Stays null until ConfirmSetPoint runs, which lets the caller tell a confirmed value from
        /// a cancelled dialog.
        /// </summary>
        private double? SetPointValue;

        public bool FocusInputText
        {
            get
            {
                return true;
            }
        }

        public double MinimumPercentage
        {
            get
            {
                // Lower bound offered to the view; the DistancePercentage setter does not check
                // it.
                return 10.0;
            }
        }

        public double MaximumPercentage
        {
            get
            {
                // Upper bound offered to the view; the DistancePercentage setter does not check
                // it.
                return 100.0;
            }
        }


        public double DistancePercentage
        {
            get { return _distancePercentage; }
            set
            {
                if (_distancePercentage != value)
                {
                    _distancePercentage = value;
                    OnPropertyChanged(nameof(DistancePercentage));
                    OnPropertyChanged(nameof(DistancePercentageString));
                }
            }
        }

        FormatterPercentageToUserPreference formatpercentage = new FormatterPercentageToUserPreference();

        /// <summary>
        /// Formatted text of the percentage. Setting it parses back and goes through
        /// DistancePercentage, so both properties notify when the value changes.
        /// </summary>
        public string DistancePercentageString
        {
            get
            {
                return formatpercentage.Convert(DistancePercentage, typeof(string), null, UnitPercentagePreset.Culture).ToString();
            }
            set
            {
                DistancePercentage = (double)formatpercentage.ConvertBack(value, typeof(double), null, UnitPercentagePreset.Culture);
            }
        }


        public string WeightSet
        {
            get { return _weightSet; }
            set
            {
                if (_weightSet != value)
                {
                    _weightSet = value;
                    OnPropertyChanged(nameof(WeightSet));
                }
            }
        }

        public ICommand ConfirmSetPointCommand
        {
            get;
            set;
        }

        public ViewModelSetpointDialog()
        {
            SetPointValue = null;
            InitCommands();
        }

        public override void InitCommands()
        {
            // The command calls ConfirmSetPoint.
            this.ConfirmSetPointCommand = new RelayCommand(ConfirmSetPoint, "ViewModelSetpointDialog.ConfirmSetPoint", true);
        }

        public void Prepare(string weightset, double setpoint, double factor)
        {
            // A setpoint of 0 or below keeps the previous shared percentage. Example: Prepare("A",
            // 0, 2) leaves the percentage as it was and only sets WeightSet to "A".
            if (setpoint > 0)
            {
                this.DistancePercentage = setpoint;
            }

            this.WeightSet = weightset;
        }

        public void ConfirmSetPoint()
        {
            SetPointValue = DistancePercentage;
        }

        public void GetSetPoint(out double? setpointvalue, out double factor, out string weighset)
        {
            // Null unless ConfirmSetPoint has run on this instance; factor is 1 in every case.
            setpointvalue = SetPointValue;
            factor = 1;
            weighset = WeightSet;
        }
    }
}
