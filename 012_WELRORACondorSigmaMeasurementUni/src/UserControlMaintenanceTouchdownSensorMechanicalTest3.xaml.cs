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
    /// Interaction logic for UserControlMaintenanceTouchdownSensorMechanicalTest3.xaml
    /// </summary>
    public partial class UserControlMaintenanceTouchdownSensorMechanicalTest3 : UserControlNotifyPropertyChanged
    {
        #region Private fields
        private MaintenanceTouchdownSensorMechanicalTest3 _maintenanceTask;
        #endregion

        #region Constructors

        /// <summary>
        /// Public parameterless constructor, used for design-time creation; it leaves
        /// MaintenanceTask null.
        /// </summary>
        public UserControlMaintenanceTouchdownSensorMechanicalTest3()
        {
            this.InitializeComponent();

        }

        /// <summary>
        /// The task becomes the data context, so XAML bindings resolve against the task and not
        /// against this control.
        /// </summary>
        public UserControlMaintenanceTouchdownSensorMechanicalTest3(MaintenanceTouchdownSensorMechanicalTest3 maintenanceTask)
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
        public MaintenanceTouchdownSensorMechanicalTest3 MaintenanceTask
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
