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
    /// Interaction logic for UserControlMaintenanceTouchdownSensorMechanicalTest1.xaml
    /// </summary>
    public partial class UserControlMaintenanceTouchdownSensorMechanicalTest1 : UserControlNotifyPropertyChanged
    {
        #region Private fields
        private MaintenanceTouchdownSensorMechanicalTest1 _maintenanceTask;
        #endregion
        #region Constructors

        /// <summary>
        /// Protected, so outside code can create this control only together with a maintenance
        /// task.
        /// </summary>
        protected UserControlMaintenanceTouchdownSensorMechanicalTest1()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Constructor taking the maintenance task to show.
        /// </summary>
        public UserControlMaintenanceTouchdownSensorMechanicalTest1(MaintenanceTouchdownSensorMechanicalTest1 maintenanceTask)
            : this()  // call default constructor first
        {
            MaintenanceTask = maintenanceTask;
            this.DataContext = maintenanceTask;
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
        public MaintenanceTouchdownSensorMechanicalTest1 MaintenanceTask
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
