/*
 * Sensor configuration screen bound to the measurement unit. The constructor stores the unit,
 * sensor controller, force reader, filter-capable machine parameters and apply-load provider,
 * partly as dependency properties and partly as notifying properties, and sets DataContext to the
 * unit. Choosing a position in the sensor combo box rotates that sensor into place, or selects it
 * without rotating when the unit is set to do so. This runs behind a modal please-wait window,
 * with sensor overload protection switched off during the rotation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using WELRORA.BaseClasses;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    /// <summary>
    /// Interaction logic for UserControlConfigureSensors.xaml
    /// </summary>
    public partial class UserControlConfigureSensors : UserControlNotifyPropertyChanged
    {
        /// <summary>
        /// These dependency properties default to null (IsSelected to false), so they stay empty
        /// when only the parameterless constructor is used.
        /// </summary>
        public static readonly DependencyProperty ForceReaderProperty = DependencyProperty.Register("ForceReader", typeof(IForceReader), typeof(UserControlConfigureSensors), new FrameworkPropertyMetadata(null));
        public IForceReader ForceReader { get { return (IForceReader)GetValue(ForceReaderProperty); } set { SetValue(ForceReaderProperty, value); } }

        public static readonly DependencyProperty ApplyLoadProviderProperty = DependencyProperty.Register("ApplyLoadProvider", typeof(IApplyLoadProvider), typeof(UserControlConfigureSensors), new FrameworkPropertyMetadata(null));
        public IApplyLoadProvider ApplyLoadProvider { get { return (IApplyLoadProvider)GetValue(ApplyLoadProviderProperty); } set { SetValue(ApplyLoadProviderProperty, value); } }

        
        private MU _mu;
        private bool allTasksDone = false;
        private ISensorController _sensorController;

        public static readonly DependencyProperty MachineParametersSensorsWithFiltersProperty = DependencyProperty.Register("MachineParametersSensorsWithFilters", typeof(IMachineParametersSensorsWithFilters), typeof(UserControlConfigureSensors), new FrameworkPropertyMetadata(null));
        public IMachineParametersSensorsWithFilters MachineParametersSensorsWithFilters { get { return (IMachineParametersSensorsWithFilters)GetValue(MachineParametersSensorsWithFiltersProperty); } set { SetValue(MachineParametersSensorsWithFiltersProperty, value); } }

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(UserControlConfigureSensors), new FrameworkPropertyMetadata(false));
        public bool IsSelected { get { return (bool)GetValue(IsSelectedProperty); } set { SetValue(IsSelectedProperty, value); } }

        public MU Mu 
        {
            get { return _mu; }
            private set 
            {
                if (_mu != value)
                {
                    _mu = value;
                    OnPropertyChanged("Mu");
                }
            }
        }

        public bool AllTasksDone
        {
            get { return allTasksDone; }
            private set 
            {
                if (allTasksDone != value)
                {
                    allTasksDone = value;
                    OnPropertyChanged("AllTasksDone");
                }
            }
        }

        public ISensorController SensorController 
        {
            get { return _sensorController; }
            private set 
            {
                if (_sensorController != value)
                {
                    _sensorController = value;
                    OnPropertyChanged("SensorController");
                }
            }
        }

        public UserControlConfigureSensors()
        {
            InitializeComponent();
        }

        public UserControlConfigureSensors(MU mu, ISensorController sensorController, IForceReader forceReader, IMachineParameters MachineParameters, IApplyLoadProvider ApplyLoadProvider) : this()
        {
            Mu = mu;
            SensorController = sensorController;
            ForceReader = forceReader;
            // The IMachineParameters argument is assigned to an
            // IMachineParametersSensorsWithFilters property, which compiles only because the first
            // interface converts implicitly to the second.
            MachineParametersSensorsWithFilters = MachineParameters;
            this.ApplyLoadProvider = ApplyLoadProvider;
            // DataContext is the unit, not this control, so plain bindings resolve against MU.
            DataContext = mu;
        }

        private void cbSelectSensor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "cbSelectSensor_SelectionChanged");
            try
            {
                var comboBox = sender as ComboBox;
                var selectedIndex = comboBox.SelectedIndex;
                // An index of -1 means nothing is selected, for example while the list is cleared,
                // and is ignored.
                if (selectedIndex == -1)
                {
                    return;
                }

                // Picking the position that is already active does nothing, which avoids a
                // needless rotation.
                if (selectedIndex == Mu.PositionIndexActiveSensor)
                {
                    System.Diagnostics.Trace.WriteLine("selectedIndex equals rmu.PositionIndexActiveSensor");
                    return;
                }

                // The controller is read once here, so the waiting action uses this reference.
                var localSensorController = SensorController;
                // Positions are zero-based internally but shown one-based: index 2 is announced as
                // position 3.
                new WindowModalPleaseWait(Window.GetWindow(this), $"Rotating to position {1 + selectedIndex}").doAction(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "SelectSensorByPosition");
                    if (Mu.SelectSensorWithoutRotation)
                    {
                        // In this mode the index is passed as a string, and overload protection is
                        // left untouched.
                        Mu.TestSelectSensorWithoutRotating(selectedIndex.ToString());
                    }
                    else
                    {
                        // The null-conditional call skips the toggle when there is no controller.
                        localSensorController?.DisableSensorOverloadProtection(true);
                        try
                        {
                            Mu.SelectSensorByPosition(selectedIndex);
                        }
                        finally
                        {
                            // Protection is turned back on whether or not the selection succeeded,
                            // but only when the assembly at that index exists and is not disabled;
                            // for an empty or disabled slot it stays off.
                            var sa = Mu.SensorAssemblies[selectedIndex];
                            if (sa != null && !sa.Disabled)
                            {
                                localSensorController?.DisableSensorOverloadProtection(false);
                            }
                        }
                    }
                });
            }
            catch(Exception ex)
            {
                // Failures in the handler are passed to HandleException instead of reaching WPF's
                // event dispatch.
                ex.HandleException(false);
            }
        }
    }
}
