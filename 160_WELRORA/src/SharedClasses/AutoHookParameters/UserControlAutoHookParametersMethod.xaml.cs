/*
 * A WPF control for editing an auto-hook parameter object, which becomes its DataContext so the
 * XAML binds straight to that object's members. It also has two bool properties of its own that
 * raise PropertyChanged, and its unit labels are built from the length, angle and time presets.
 * The parameterized constructor runs the default one first, then sets the data context and both
 * flags. When the return-to-lower-limit option is off, it switches EnableAutoHookReturnZHeight on.
 * Checking the positioned-across-wire radio button after loading switches EnableAutoHookZHeight
 * on.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged;

namespace WELRORA.SharedClasses.AutoHookParameters
{
    /// <summary>
    /// Interaction logic for UserControlAutoHookParametersMethod.xaml
    /// </summary>
    public partial class UserControlAutoHookParametersMethod : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Only the parameterized constructor sets this, so it stays null when the default
        /// constructor is used; both helpers check for null before writing to it.
        /// </summary>
        CondorSigma.AutoHookParameters autoHookParameters;
        bool _isAutomationCommand;
        public bool IsAutomationCommand
        {
            get { return _isAutomationCommand; }
            set
            {
                // PropertyChanged is raised only on a real change, so assigning the same value
                // twice gives a single notification.
                if (_isAutomationCommand != value)
                {
                    _isAutomationCommand = value;
                    this.OnPropertyChanged();
                }
            }
        }

        bool _optionToReturnTolowerLimitEnabled;
        public bool OptionToReturnTolowerLimitEnabled
        {
            get { return _optionToReturnTolowerLimitEnabled; }
            set
            {
                if (_optionToReturnTolowerLimitEnabled != value)
                {
                    _optionToReturnTolowerLimitEnabled = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public UserControlAutoHookParametersMethod()
        {
            InitializeComponent();

            // The rotation unit is the angle unit and the time unit joined by a slash.
            txRotUnit.Text = UnitAnglePreset.Unit + "/" + UnitTimePreset.Unit;
            txUnitDistance.Text = UnitLengthPreset.Unit;
            txUnitVelocity.Text = UnitLengthPreset.Unit + "/" + UnitTimePreset.Unit;
        }

        /// <summary>
        /// The this() call runs InitializeComponent and fills the unit labels before anything here
        /// touches the controls.
        /// </summary>
        public UserControlAutoHookParametersMethod(bool isAutomationCommand, bool optionToReturnTolowerLimitEnabled, CondorSigma.AutoHookParameters autoHookParameters) : this()
        {
            this.autoHookParameters = autoHookParameters;
            DataContext = autoHookParameters;

            IsAutomationCommand = isAutomationCommand;
            OptionToReturnTolowerLimitEnabled = optionToReturnTolowerLimitEnabled;

            // This tests the argument, which matches the property just set on the line above.
            if (!optionToReturnTolowerLimitEnabled)
            {
                EnableAutoHookReturnZHeight();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void EnableAutoHookReturnZHeight()
        {
            if (autoHookParameters != null)
            {
                autoHookParameters.EnableAutoHookReturnZHeight = true;
            }
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so the setters pass no argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private void radioPositionedAcrosWire_Checked(object sender, RoutedEventArgs e)
        {
            // The IsLoaded guard stops a Checked raised before the control is loaded, such as by
            // the initial binding, from changing the parameters.
            if (IsLoaded)
            {
                if (autoHookParameters != null)
                {
                    autoHookParameters.EnableAutoHookZHeight = true;
                }
            }
        }
    }
}
