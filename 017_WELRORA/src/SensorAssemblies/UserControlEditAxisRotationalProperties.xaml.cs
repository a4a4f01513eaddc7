/*
 * Shows and edits a rotational axis measurement unit. The full constructor makes the axis the data
 * context and keeps it, sets the rights evaluator, turns ShowAll on for display level 3 or higher,
 * and sets AllowEditing. The only button handler logs the operator action. It then asks the stored
 * axis to take its current encoder position as the rotational offset, and any exception goes to
 * the shared handler.
 */
using System.Windows;

using WELRORA.CondorSigma;
using WELRORA.CondorSigmaSensor;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;


namespace WELRORA.SensorAssemblies
{
    /// <summary>
    /// Interaction logic for UserControlEditAxisRotationalProperties.xaml
    /// </summary>
    internal partial class UserControlEditAxisRotationalProperties : UserControlNotifyPropertyChanged
    {
        #region Attributes

        /// <summary>
        /// Stays null when the parameterless constructor is used, which is why the click handler
        /// checks it before calling it.
        /// </summary>
        private readonly RotationalAxisMeasurementUnit axis = null;

        #endregion Attributes


        #region Properties 

        private IUserRightsEvaluator _userRightsEvaluator = null;
        public IUserRightsEvaluator UserRightsEvaluator
        {
            get { return _userRightsEvaluator; }
            private set
            {
                if (this._userRightsEvaluator != value)
                {
                    this._userRightsEvaluator = value;
                    this.OnPropertyChanged("UserRightsEvaluator");
                }
            }
        }

        private bool _showAll = false;
        public bool ShowAll
        {
            get { return _showAll; }
            private set
            {
                if (_showAll != value)
                {
                    _showAll = value;
                    this.OnPropertyChanged("ShowAll");
                }
            }
        }


        private bool _allowEditing = false;
        public bool AllowEditing
        {
            get { return _allowEditing; }
            private set
            {
                if (_allowEditing != value)
                {
                    _allowEditing = value;
                    this.OnPropertyChanged("AllowEditing");
                }
            }
        }


        #endregion Properties


        #region Construction/Initialization

        public UserControlEditAxisRotationalProperties()
            : base()
        {
            InitializeComponent();
        }


        public UserControlEditAxisRotationalProperties(RotationalAxisMeasurementUnit axis,
            IUserRightsEvaluator userRightsEvaluator,
            int displayLevel,
            bool allowEditing = true)
            : this()
        {
            // Display the data
            this.DataContext = axis;
            this.axis = axis;
            this.UserRightsEvaluator = userRightsEvaluator;
            // Nothing but this line ever sets ShowAll, and it only turns it on. Below
            // DisplayLevel3 it keeps its false default, and the parameterless constructor leaves
            // it false.
            if (displayLevel >= (int)SigmaPelviliaGlobals.DisplayLevel.DisplayLevel3)
            {
                this.ShowAll = true;
            }
            // The optional parameter defaults to true, so a caller that leaves it out gets an
            // editable view.
            this.AllowEditing = allowEditing;
        }

        #endregion Construction/Initialization


        #region Events

        private void btnSetRotationalPositionToCurrentOffset_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnSetRotationalPositionToCurrentOffset_Click");

            try
            {
                // Null only for a control built with the parameterless constructor; then the click
                // is logged and nothing else happens.
                if (axis != null)
                {
                    axis.SetRotationalOffsetToCurrentEncoderPosition();
                }
            }
            catch (System.Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        #endregion Events
    }
}
