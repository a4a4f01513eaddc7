/*
 * Shows a BaseTool's information. The full constructor makes the tool the data context and sets
 * the rights evaluator, display level, editing flag, and preferred length and force units. Each
 * property raises its change notification only when its value actually changes. The units start as
 * "[m]" and "[kgf]", and the full constructor replaces them with UnitLengthPreset.Unit and
 * UnitForcePreset.Unit.
 */
using System.Windows;
using System.Windows.Controls;

using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;


namespace WELRORA.SensorAssemblies
{
    /// <summary>
    /// Interaction logic for UserControlToolInfo.xaml
    /// </summary>
    partial class UserControlToolInfo : UserControlNotifyPropertyChanged
    {
        #region Attributes

        /// <summary>
        /// This starting value is kept only when the parameterless constructor is used; the full
        /// constructor overwrites it from UnitLengthPreset.
        /// </summary>
        private string _userPreferredUnitOfLength = "[m]";

        /// <summary>
        /// Likewise kept only with the parameterless constructor; the full constructor overwrites
        /// it from UnitForcePreset.
        /// </summary>
        private string _userPreferredUnitOfForce = "[kgf]";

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

        /// <summary>
        /// Stays 0 unless the full constructor sets it. Its setter is private, so the level cannot
        /// change after construction.
        /// </summary>
        private int _displayLevel;
        public int DisplayLevel
        {
            get { return _displayLevel; }
            private set
            {
                if (_displayLevel != value)
                {
                    _displayLevel = value;
                    this.OnPropertyChanged("DisplayLevel");
                }
            }
        }


        /// <summary>
        /// The setter is public, so the unit can be changed after construction; bindings see the
        /// new value through the change notification.
        /// </summary>
        public string UserPreferredUnitOfLength
        {
            get { return _userPreferredUnitOfLength; }
            set
            {
                if (_userPreferredUnitOfLength != value)
                {
                    _userPreferredUnitOfLength = value;
                    this.OnPropertyChanged("UserPreferredUnitOfLength");
                }
            }
        }

        public string UserPreferredUnitOfForce
        {
            get { return _userPreferredUnitOfForce; }
            set
            {
                if (_userPreferredUnitOfForce != value)
                {
                    _userPreferredUnitOfForce = value;
                    this.OnPropertyChanged("UserPreferredUnitOfForce");
                }
            }
        }


        private bool _allowEditing = false;
        public bool AllowEditing
        {
            get { return _allowEditing; }
            set
            {
                if (_allowEditing != value)
                {
                    _allowEditing = value;
                    this.OnPropertyChanged("AllowEditing");
                }
            }
        }

        #endregion Properties


        public UserControlToolInfo()
            : base()
        {
            InitializeComponent();
        }


        /// <summary>
        /// allowEditing defaults to true. Unlike the rights evaluator and display level,
        /// AllowEditing and both unit properties can still be changed later through their public
        /// setters.
        /// </summary>
        public UserControlToolInfo(BaseTool tool,
            IUserRightsEvaluator userRightsEvaluator,
            int displayLevel, 
            bool allowEditing = true)
            : this()
        {
            this.DataContext = tool;

            this.UserRightsEvaluator = userRightsEvaluator;
            this.DisplayLevel = displayLevel;
            this.AllowEditing = allowEditing;
            this.UserPreferredUnitOfLength = UnitLengthPreset.Unit;
            this.UserPreferredUnitOfForce = UnitForcePreset.Unit;
        }
    }
}
