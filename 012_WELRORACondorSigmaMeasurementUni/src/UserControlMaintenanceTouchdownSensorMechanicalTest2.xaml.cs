namespace WELRORA.CondorSigmaMeasurementUnits
{
    #region using directives
    using System.Windows;
    using System.Windows.Controls;
    using WELRORA.SharedClasses;
    using WELRORA.SigmaInterfaces;
    using WELRORA.Wpf.ControlLibrary;
    #endregion

    /// <summary>
    /// Interaction logic for UserControlMaintenanceTouchdownSensorMechanicalTest2.xaml
    /// </summary>
    public partial class UserControlMaintenanceTouchdownSensorMechanicalTest2 : UserControlNotifyPropertyChanged
    {
        #region Private fields
        private MaintenanceTouchdownSensorMechanicalTest2 _maintenanceTask;
        #endregion

        #region Constructors
        public UserControlMaintenanceTouchdownSensorMechanicalTest2()
        {
            this.InitializeComponent();

        }

        /// <summary>
        /// TouchdownParameters must be non-null here, because its UI element is placed into the
        /// group box straight away.
        /// </summary>
        public UserControlMaintenanceTouchdownSensorMechanicalTest2(MaintenanceTouchdownSensorMechanicalTest2 maintenanceTask)
            : this()  // call default constructor first
        {
            // MaintenanceTask is set before DataContext and before the touchdown parameters are
            // read from it.
            MaintenanceTask = maintenanceTask;
            this.DataContext = maintenanceTask;
            var td = MaintenanceTask.TouchdownParameters;
            placeHolderTouchdownParameters.Content = td.GetUiElementTouchdownParameters();
        }
        #endregion
        #region MyProperty: MaintenanceTask
        /// <summary>
        /// Gets or sets the value of MaintenanceTask
        /// </summary>
        /// <value>Value of MaintenanceTask</value>
        /// <remarks>
        /// This property gets and sets the value of the private class field <see cref="_maintenanceTask"/>
        /// </remarks>
        public MaintenanceTouchdownSensorMechanicalTest2 MaintenanceTask
        {
            get
            {
                return this._maintenanceTask;
            }
            set
            {
                if (this._maintenanceTask != value)
                {
                    this._maintenanceTask = value;
                    OnPropertyChanged("MaintenanceTask");
                }
            }
        }

        #endregion
    }
}
