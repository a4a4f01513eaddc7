/*
 * Shows the status of one MU in a WPF user control whose XAML bindings read from that MU, set as
 * DataContext, while the control raises PropertyChanged for its own display options and unit
 * labels. The public constructor chains to the private one, which loads the XAML and shares the
 * control's name scope with the main context menu. It then stores the MU, the rights evaluator and
 * the virtual-axis provider and fills the unit labels. The three display toggles are kept in
 * application settings, not in fields, so they persist across sessions and every instance of this
 * control reads the same values.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigmaMeasurementUnits {
    /// <summary>
    /// Interaction logic for UserControlMUStatus.xaml
    /// </summary>
    internal partial class UserControlMUStatus : System.Windows.Controls.UserControl, IHasUnitsThatDependOnUserPreferences, INotifyPropertyChanged
    {
        #region General Properties

        /// <summary>
        /// Assigned once in the public constructor and also used as DataContext; the P-axis menu
        /// handler still tolerates it being null.
        /// </summary>
        public MU Mu { get; private set; }
        /// <summary>
        /// May be null, in which case the P-axis toggle does nothing.
        /// </summary>
        private WELRORA.SigmaInterfaces.IVirtualAxesProvider virtualAxisProvider;

        private SigmaInterfaces.IUserRightsEvaluator _userRightsEvaluator;
        /// <summary>
        /// Access to API that provides evaluation of current user rights
        /// </summary>
        public WELRORA.SigmaInterfaces.IUserRightsEvaluator UserRightsEvaluator
        {
            get { return _userRightsEvaluator; }
            // Assigned only in the constructor; it raises PropertyChanged only when the reference
            // actually changes.
            private set
            {
                if(_userRightsEvaluator != value)
                {
                    _userRightsEvaluator = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Backed directly by the Settings.Default value, not a field: each change is saved at once
        /// and the getter reads the setting each time. A change made to that setting elsewhere
        /// raises no PropertyChanged here, so bindings see it only when they read the value again.
        /// </summary>
        public bool ShowAngleGraphically
        {
            [System.Diagnostics.DebuggerStepThrough]
            get => Settings.Default.ShowAngleGraphically;
            set
            {
                if (Settings.Default.ShowAngleGraphically != value)
                {
                    Settings.Default.ShowAngleGraphically = value;
                    Settings.Default.Save();
                    OnPropertyChanged(nameof(ShowAngleGraphically));
                }
            }
        }

        /// <summary>
        /// Same settings-backed pattern as ShowAngleGraphically, for the sensor temperature option.
        /// </summary>
        public bool ShowSensorTemperature
        {
            [System.Diagnostics.DebuggerStepThrough]
            get => Settings.Default.ShowSensorTemperature;
            set
            {
                if (Settings.Default.ShowSensorTemperature != value)
                {
                    Settings.Default.ShowSensorTemperature = value;
                    Settings.Default.Save();
                    OnPropertyChanged(nameof(ShowSensorTemperature));
                }
            }
        }

        /// <summary>
        /// Same settings-backed pattern again, for the tool-protect force option.
        /// </summary>
        public bool ShowToolProtectForce
        {
            [System.Diagnostics.DebuggerStepThrough]
            get => Settings.Default.ShowToolProtectForce;
            set
            {
                if (Settings.Default.ShowToolProtectForce != value)
                {
                    Settings.Default.ShowToolProtectForce = value;
                    Settings.Default.Save();
                    OnPropertyChanged(nameof(ShowToolProtectForce));
                }
            }
        }
        #endregion


        private string _angleUnit;
        /// <summary>
        /// Filled by ApplyUserUnits; raises PropertyChanged only when the text differs from the
        /// stored value.
        /// </summary>
        public string AngleUnit
        {
            [System.Diagnostics.DebuggerStepThrough]
            get => _angleUnit;
            set
            {
                if(_angleUnit != value)
                {
                    _angleUnit = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _forceUnit;
        public string ForceUnit
        {
            [System.Diagnostics.DebuggerStepThrough]
            get => _forceUnit;
            set
            {
                if (_forceUnit != value)
                {
                    _forceUnit = value;
                    OnPropertyChanged();
                }
            }
        }




        private UserControlMUStatus()
        {
            this.InitializeComponent();
            // А на этом всё и держалось: если отключить такую магию, то свойство 'IsVisibleChanged' почему-то
            // начало логиться и из меню равно как заходить.
            foreach (FrameworkElement fe in new DependencyObject[] { this.contextMenuMain })
            {
                // A ContextMenu is not part of the control's visual tree, so without sharing the
                // control's name scope, names and ElementName bindings inside the menu would not
                // resolve to elements of this control.
                System.Windows.NameScope.SetNameScope(fe, System.Windows.NameScope.GetNameScope(this));
            }
        }

        public UserControlMUStatus(in MU rmu, in SigmaInterfaces.IUserRightsEvaluator userRightsEvaluator, SigmaInterfaces.IVirtualAxesProvider virtualAxisProvider):
            this()
        {
            this.Mu = rmu;
            this.UserRightsEvaluator = userRightsEvaluator;
            this.virtualAxisProvider = virtualAxisProvider;
            // Bindings without an explicit source therefore resolve against the MU, not against
            // this control's own properties.
            this.DataContext = rmu;
            ApplyUserUnits();
        }

        /// <summary>
        /// Reads the current force and angle presets on every call, so calling it again after those
        /// presets change refreshes both labels; the setters notify only when the text actually
        /// changes.
        /// </summary>
        public void ApplyUserUnits()
        {
            ForceUnit = UnitForcePreset.UnitInBrackets;
            AngleUnit = UnitAnglePreset.UnitInBrackets;
        }


        #region Необходимые classы и методы для работы Databinding

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion Необходимые методы для работы Databinding
      
        /// <summary>
        /// Switches the P axis to the opposite of its current IsVirtual state through the provider.
        /// If Mu, its P axis or the provider is null, nothing happens. It runs on the UI thread,
        /// and any exception goes to the shared handler.
        /// </summary>
        private void miTogglePAxisVirtual_Click(object sender, RoutedEventArgs e)
        {
            WELRORA.UtilsManaged45.Utils45.OperatorLogSend(this);
            try
            {
                var pAxis = this.Mu?.AxisP;
                if(pAxis != null)
                {
                    virtualAxisProvider?.SwitchToVirtualPAxis(!pAxis.IsVirtual);
                }
            }
            catch (Exception exc)
            {

                Utils.HandleException(exc);
            }
        }
    }
}
