/*
 * Code-behind for a WPF status-bar control of a tester machine, built around one CoreCondorSigma
 * instance that also serves as its DataContext. The main constructor builds the axis position rows
 * with bindings, hosts the rotating-table and wafer-loader status elements, and starts a timer
 * that fills the MU placeholder once a measurement unit exists. Core events are subscribed on
 * Loaded and unsubscribed on Unloaded, and SetAuthorisations runs on each Loaded to set valve,
 * cleaner and vacuum controls from per-control authorisations. Most click handlers log the
 * operator action, then call the core inside a try/catch that routes errors to
 * Utils.HandleException, running long hardware work on background tasks. The abort button reaches
 * a running duration test through the shared cancellationTokenSource field.
 */
using MvvmFoundation.Wpf;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Collections.ObjectModel;

using Microsoft.Win32;

using WELRORA.CameraManagementService.ServiceUI;
using WELRORA.CoreCondorSigma.FiducialRecognitionImpl;
using WELRORA.CameraService.UI.ViewModels;
using WELRORA.CameraService.UI.Views;
using WELRORA.CondorSigma;
using WELRORA.LeadframeDatastructures;
using WELRORA.MoveApi;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlTesterStatus.xaml
    /// </summary>
    public partial class UserControlTesterStatus : UserControl, IHasUnitsThatDependOnUserPreferences, INotifyPropertyChanged, IMustBeNotifiedWhenFiducialParametersSaved
    {
        // Backing fields
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Filled once by the main constructor as a new ObservableCollection built from the core's
        /// list, so later changes to the core's list do not appear here. The cockpit and
        /// camera-window code reads the core's list directly, not this copy.
        /// </summary>
        private ObservableCollection<MachineSpecificStagePositionWithCamera> _machineSpecificStagePositionsWithCamera = null;

        /// <summary>
        /// Gets or VerifiedStagePositionWithCameras with stage positions, camera and recognitionUnits in use.
        /// </summary>
        public ObservableCollection<MachineSpecificStagePositionWithCamera> MachineSpecificStagePositionsWithCamera
            {
                get
                {
                    return _machineSpecificStagePositionsWithCamera;
                }
                private set
                {
                    // Reference comparison, so assigning the same collection instance again raises
                    // no PropertyChanged.
                    if (_machineSpecificStagePositionsWithCamera != value)
                    {
                        _machineSpecificStagePositionsWithCamera = value;
                        OnPropertyChanged("MachineSpecificStagePositionsWithCamera");
                    }
                }
            }

        /// <summary>
        /// Supplies IsEngineer and IsSupervisor checks and is passed to the MU status element, the
        /// wafer-loader status line, the cockpit view model and the camera windows. The default is
        /// null; the main constructor assigns it, and the sensor-overload handler treats null as
        /// "not a supervisor".
        /// </summary>
        public static readonly DependencyProperty UserRightsEvaluatorProperty = DependencyProperty.Register(nameof(UserRightsEvaluator), typeof(SigmaInterfaces.IUserRightsEvaluator), typeof(UserControlTesterStatus), new FrameworkPropertyMetadata(null));
        public SigmaInterfaces.IUserRightsEvaluator UserRightsEvaluator
        {
            get { return (SigmaInterfaces.IUserRightsEvaluator)GetValue(UserRightsEvaluatorProperty); }
            set { this.SetValue(UserRightsEvaluatorProperty, value); }
        }

        /// <summary>
        /// SetAuthorisations dereferences this without a null check, and it runs on every Loaded
        /// when a core was given, so it must be set before the control enters the visual tree.
        /// </summary>
        public static readonly DependencyProperty AuthorizableUserControlFinderProperty = DependencyProperty.Register(nameof(AuthorizableUserControlFinder), typeof(IAuthorizableUserControlFinder), typeof(UserControlTesterStatus), new FrameworkPropertyMetadata(null));
        public IAuthorizableUserControlFinder AuthorizableUserControlFinder
            {
                get { return (IAuthorizableUserControlFinder)GetValue(AuthorizableUserControlFinderProperty); }
                set { this.SetValue(AuthorizableUserControlFinderProperty, value); }
            }

        private CoreCondorSigma _coreCondorSigma;

        /// <summary>
        /// Only the constructor assigns this. Most handlers dereference it without a null check, so
        /// they assume the main constructor ran with a non-null core.
        /// </summary>
        public CoreCondorSigma CoreCondorSigma
        {
            get
            {
                return _coreCondorSigma;
            }
            private set
            {
                if (_coreCondorSigma != value)
                {
                    _coreCondorSigma = value;
                    OnPropertyChanged("CoreCondorSigma");
                }
            }
        }

        /// <summary>
        /// Recomputed on every read and never announced through PropertyChanged in this class. It
        /// dereferences both UserRightsEvaluator and CoreCondorSigma, so reading it before the main
        /// constructor has set them throws a NullReferenceException.
        /// </summary>
        public bool IsLightCurtainMenuItemVisible => UserRightsEvaluator.IsEngineer && CoreCondorSigma.LightCurtain != null;

        /// <summary>
        /// The valve, tool-cleaner and vacuum fields start enabled=false and visible.
        /// SetAuthorisations overwrites them on each Loaded, so until then the controls bound to
        /// them are disabled.
        /// </summary>
        private bool _valve1Enabled = false;

        public bool Valve1Enabled
        {
            get
            {
                return _valve1Enabled;
            }
            private set
            {
                if (_valve1Enabled != value)
                {
                    _valve1Enabled = value;
                    OnPropertyChanged("Valve1Enabled");
                }
            }
        }
        /// <summary>
        /// Visibility rather than bool so the value from UIAuthorisation.UAVisibility can be bound
        /// directly, including Collapsed or Hidden.
        /// </summary>
        private Visibility _valve1Visibility = Visibility.Visible;

        public Visibility Valve1Visibility
        {
            get
            {
                return _valve1Visibility;
            }
            private set
            {
                if (_valve1Visibility != value)
                {
                    _valve1Visibility = value;
                    OnPropertyChanged("Valve1Visibility");
                }
            }
        }

        /// <summary>
        /// Second air valve; ToggleAirvalve(1) in rbValve2_Click acts on it, while its enabled and
        /// visibility state come from the "valve2" authorisation entry.
        /// </summary>
        private bool _valve2Enabled = false;

        public bool Valve2Enabled
        {
            get
            {
                return _valve2Enabled;
            }
            private set
            {
                if (_valve2Enabled != value)
                {
                    _valve2Enabled = value;
                    OnPropertyChanged("Valve2Enabled");
                }
            }
        }
        private Visibility _valve2Visibility = Visibility.Visible;

        public Visibility Valve2Visibility
        {
            get
            {
                return _valve2Visibility;
            }
            private set
            {
                if (_valve2Visibility != value)
                {
                    _valve2Visibility = value;
                    OnPropertyChanged("Valve2Visibility");
                }
            }
        }

        /// <summary>
        /// Gates the tool-cleaner button; its value comes from the "toolCleaner" authorisation
        /// entry.
        /// </summary>
        private bool _toolCleanerEnabled = false;

        public bool ToolCleanerEnabled
        {
            get
            {
                return _toolCleanerEnabled;
            }
            private set
            {
                if (_toolCleanerEnabled != value)
                {
                    _toolCleanerEnabled = value;
                    OnPropertyChanged("ToolCleanerEnabled");
                }
            }
        }
        private Visibility _toolCleanerVisibility = Visibility.Visible;

        public Visibility ToolCleanerVisibility
        {
            get
            {
                return _toolCleanerVisibility;
            }
            private set
            {
                if (_toolCleanerVisibility != value)
                {
                    _toolCleanerVisibility = value;
                    OnPropertyChanged("ToolCleanerVisibility");
                }
            }
        }

        /// <summary>
        /// Gates the wafer-table vacuum button handled by btnHoldWaferOnChuck_Click; its value
        /// comes from the "vacuumWaferTable" entry.
        /// </summary>
        private bool _vacuumWaferTableEnabled = false;

        public bool VacuumWaferTableEnabled
        {
            get
            {
                return _vacuumWaferTableEnabled;
            }
            private set
            {
                if (_vacuumWaferTableEnabled != value)
                {
                    _vacuumWaferTableEnabled = value;
                    OnPropertyChanged("VacuumWaferTableEnabled");
                }
            }
        }
        private Visibility _vacuumWaferTableVisibility = Visibility.Visible;

        public Visibility VacuumWaferTableVisibility
        {
            get
            {
                return _vacuumWaferTableVisibility;
            }
            private set
            {
                if (_vacuumWaferTableVisibility != value)
                {
                    _vacuumWaferTableVisibility = value;
                    OnPropertyChanged("VacuumWaferTableVisibility");
                }
            }
        }

        private bool _isLightCurtainOn = false;

        public bool IsLightCurtainOn
        {
            // Each read queries the light curtain and overwrites the cache, so the setter compares
            // against the value from the most recent read. A missing light curtain reads as false.
            // Example: the getter last read true, then the Off menu sets false, so the values
            // differ and PropertyChanged fires.
            get
            {
                _isLightCurtainOn = CoreCondorSigma.LightCurtain?.IsOn() ?? false;
                return _isLightCurtainOn;
            }
            set
            {
                if (_isLightCurtainOn != value)
                {
                    _isLightCurtainOn = value;
                    OnPropertyChanged("IsLightCurtainOn");
                }
            }
        }

      /// <summary>
      /// Backed by application Settings rather than a field, and saved on every change, so the
      /// choice persists between runs. The equality check avoids a Save and a notification when a
      /// binding writes back the same value.
      /// </summary>
      public bool ShowForce
        {
            get { return Settings.Default.ShowForce; }
            set
            {
                if (Settings.Default.ShowForce != value)
                {
                    Settings.Default.ShowForce = value;
                    Settings.Default.Save();
                    OnPropertyChanged("ShowForce");
                }
            }
        }

        /// <summary>
        /// Same persisted pattern as ShowForce, for the inputs display.
        /// </summary>
        public bool ShowInputs
        {
            get { return Settings.Default.ShowInputs; }
            set
            {
                if (Settings.Default.ShowInputs != value)
                {
                    Settings.Default.ShowInputs = value;
                    Settings.Default.Save();
                    OnPropertyChanged("ShowInputs");
                }
            }
        }

        /// <summary>
        /// Same persisted pattern as ShowForce, for the outputs display.
        /// </summary>
        public bool ShowOutputs
        {
            get { return Settings.Default.ShowOutputs; }
            set
            {
                if (Settings.Default.ShowOutputs != value)
                {
                    Settings.Default.ShowOutputs = value;
                    Settings.Default.Save();
                    OnPropertyChanged("ShowOutputs");
                }
            }
        }

        /// <summary>
        /// Same persisted pattern, for the memory-usage indicator.
        /// </summary>
        public bool ShowMemoryUsage
        {
            get { return Settings.Default.ShowMemoryUsage; }
            set
            {
                if (Settings.Default.ShowMemoryUsage != value)
                {
                    Settings.Default.ShowMemoryUsage = value;
                    Settings.Default.Save();
                    OnPropertyChanged("ShowMemoryUsage");
                }
            }
        }

        /// <summary>
        /// Same persisted pattern, for the choice between showing every memory indicator or fewer.
        /// </summary>
        public bool ShowMemoryUsageAllIndicators
        {
            get { return Settings.Default.ShowMemoryUsageAllIndicators; }
            set
            {
                if (Settings.Default.ShowMemoryUsageAllIndicators != value)
                {
                    Settings.Default.ShowMemoryUsageAllIndicators = value;
                    Settings.Default.Save();
                    OnPropertyChanged("ShowMemoryUsageAllIndicators");
                }
            }
        }

        /// <summary>
        /// Stored in the static Utils.EnableSpeechSynthesis, so every reader of that static sees
        /// the change. Unlike the Show* properties, nothing is saved to Settings here.
        /// </summary>
        public bool EnableSpeechSynthesis
        {
            get { return Utils.EnableSpeechSynthesis; }
            set
            {
                if (Utils.EnableSpeechSynthesis != value)
                {
                    Utils.EnableSpeechSynthesis = value;
                    OnPropertyChanged("EnableSpeechSynthesis");
                }
            }
        }

        /// <summary>
        /// Set to true by the mouse-wheel handler once the jog step has been changed; nothing in
        /// this class sets it back to false.
        /// </summary>
        private bool _showArrowKeysMoveStep;

        public bool ShowArrowKeysMoveStep
        {
            get
            {
                return _showArrowKeysMoveStep;
            }
            private set
            {
                if (_showArrowKeysMoveStep != value)
                {
                    _showArrowKeysMoveStep = value;
                    OnPropertyChanged("ShowArrowKeysMoveStep");
                }
            }
        }

        /// <summary>
        /// Decided once in the main constructor: true only when a camera management service exists
        /// and reports more than one opened camera. Example: two opened cameras give true; one or
        /// none gives false.
        /// </summary>
        private bool _showCockpitButton = false;
        public bool ShowCockpitButton
        {
            get
            {
                return _showCockpitButton;
            }
            set
            {
                if (_showCockpitButton != value)
                {
                    _showCockpitButton = value;
                    OnPropertyChanged("ShowCockpitButton");
                }
            }
        }

        /// <summary>
        /// Remembers the last hold command sent to the wafer table. Each click flips it first, so
        /// the first click holds (false to true) and the next one releases. It is flipped inside
        /// Task.Run, on a thread-pool thread.
        /// </summary>
        private bool lastActionOnPressHoldWafer;

        /// <summary>
        /// Used on its own when the control is created from XAML without arguments, and run first
        /// by the main constructor through this(), so the named placeholders exist before that
        /// constructor fills them.
        /// </summary>
        public UserControlTesterStatus()
        {
            InitializeComponent();

            // Context menus and tooltips are shown in their own popup tree outside the control's
            // visual tree, so they are given this control's NameScope for names declared in the
            // XAML to resolve inside them.
            foreach (var frameworkElementWithContextMenu in new DependencyObject[] {contextMenuHoming, contextMenuTesterIcon, contextMenuJoysticks, gridToolTip})
            {
                // Make the names known in sub-menu via NameScope
                // https://stackoverflow.com/questions/15880295/wpf-name-scope-without-visual-tree
                NameScope.SetNameScope(frameworkElementWithContextMenu, NameScope.GetNameScope(this));
            }

            // When reached through this() from the main constructor, CoreCondorSigma has not been
            // assigned yet, so the null-conditional chain yields false instead of throwing.
            IsLightCurtainOn = CoreCondorSigma?.LightCurtain?.IsOn() ?? false;
        }

        /// <summary>
        /// The main constructor. The order matters: the core must be assigned before
        /// GetUIElementPosition reads its Axes, and the placeholders filled here come from
        /// InitializeComponent in the parameterless constructor.
        /// </summary>
        public UserControlTesterStatus(
            CoreCondorSigma coreCondorSigma,
            IAuthorizableUserControlFinder authorizableUserControlFinder,
            IUserRightsEvaluator userRightsEvaluator,
            IMachineParametersCamera machineParametersCamera)
            : this()
        {
            CoreCondorSigma = coreCondorSigma;
            AuthorizableUserControlFinder = authorizableUserControlFinder;
            UserRightsEvaluator = userRightsEvaluator;
            // XAML bindings without an explicit source resolve against the core, not against this
            // control's own properties.
            DataContext = coreCondorSigma; // data context for bound buttons (enabled (isSupervisor))

            // Size in device-independent units of each read-only position box; each axis label is
            // a fixed 20 units wide inside GetUIElementPosition.
            int width = 60;
            int height = 20;
            // The same builder serves both rows: absolute positions get colour coding, a tooltip
            // and the clear-lower-limit menu, while relative positions show only the value.
            placeHolderAbsPositions.Content = GetUIElementPosition(width, height, "AbsPosition", true);
            placeHolderRelPositions.Content = GetUIElementPosition(width, height, "RelPosition", false);

            IRotatingTable rotatingTable = coreCondorSigma.RotatingTable;

            if (rotatingTable != null)
            {
                // Only a machine with a rotating table gets a status element; otherwise the
                // placeholder keeps its XAML content.
                placeHolderRotatingTable.Content = rotatingTable.GetStatusbarElement();
            }

            // The 'in' modifiers pass both arguments as read-only references to the wafer-loader
            // status line's constructor.
            placeHolderStatusLineWaferLoader.Child = new UserControlStatusLineWaferLoader(in coreCondorSigma, in userRightsEvaluator);

            // At this point the MU placeholder is normally still empty, so in practice only the
            // two unit labels are updated.
            ApplyUserUnits();

            if (coreCondorSigma != null)
            {
                // Subscribing on Loaded and removing on Unloaded keeps the core from holding this
                // control's handlers while it is out of the tree. Loaded can fire more than once,
                // each time paired with an Unloaded, so the handlers are never added twice in a
                // row. SetAuthorisations is repeated on every load.
                this.Loaded += (s, e) =>
                {
                    coreCondorSigma.ActiveSensorAssemblyChanged += coreCondorSigma_ActiveSensorAssemblyChanged;
                    coreCondorSigma.MuChanged += coreCondorSigma_MuChanged;
                    SetAuthorisations();
                };
                this.Unloaded += (s, e) =>
                {
                    coreCondorSigma.MuChanged -= coreCondorSigma_MuChanged;
                    coreCondorSigma.ActiveSensorAssemblyChanged -= coreCondorSigma_ActiveSensorAssemblyChanged;
                };
            }

            // PreviewKeyDown tunnels from the root down, so arrow keys reach the jog handling
            // before child controls such as text boxes can consume them.
            this.PreviewKeyDown += KeyDownCatcher;
            // Keyboard focus events bubble from child elements, so moving focus between two
            // children fires Lost then Got and leaves ArrowKeysActive true. The core only jogs on
            // arrow keys while focus is somewhere inside this control.
            this.GotKeyboardFocus += UserControlTesterStatus_GotKeyboardFocus;
            this.LostKeyboardFocus += UserControlTesterStatus_LostKeyboardFocus;

            // Polls every 1.5 s until an MU status element exists, then
            // testAvailabilityMeasurementUnit stops the timer. If no measurement unit ever
            // appears, the timer keeps ticking.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1.5) };
            timer.Tick += testAvailabilityMeasurementUnit;
            timer.Start();

            MachineSpecificStagePositionsWithCamera = new ObservableCollection<MachineSpecificStagePositionWithCamera>(coreCondorSigma.MachineSpecificStagePositionsWithCamera);

            var cameraManagementServiceUi = CoreCondorSigma?.CameraManagementService;
            // Count() enumerates the opened cameras once; the button is only useful with more than
            // one camera.
            ShowCockpitButton = cameraManagementServiceUi != null && cameraManagementServiceUi.GetOpenedCameras().Count() > 1;
        }

        private void UserControlTesterStatus_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Disables keyboard jogging in the core as soon as focus leaves this control or any of
            // its children.
            CoreCondorSigma.ArrowKeysActive = false;
        }

        private void UserControlTesterStatus_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            CoreCondorSigma.ArrowKeysActive = true;
        }

        /// <summary>
        /// async void event handler, so every exception is caught inside; an exception escaping an
        /// async void method would be rethrown on the dispatcher. e.Handled must be set before the
        /// first await, because WPF continues routing the key as soon as the handler returns at
        /// that await.
        /// </summary>
        private async void KeyDownCatcher(object sender, KeyEventArgs e)
        {
            try
            {
                if (CoreCondorSigma.Key2JogMoves(e, out JogMoves jogMove))
                {
                    e.Handled = true;
                    // The jog move runs on a thread-pool thread so the UI stays responsive;
                    // nothing follows the await, so ConfigureAwait(false) has no effect on later
                    // UI access.
                    await Task.Run(() =>
                    {
                        Utils.LogStartBackgroundTask(this, Utils45.GetNameOfCallingFunction("KeyDownCatcher"), $"Call HandleJogMove({e.Key}) from MainWindow");
                        CoreCondorSigma.HandleJogMove(jogMove);
                    }).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Update user Interface 
        /// </summary>
        private void coreCondorSigma_ActiveSensorAssemblyChanged(object sender, ActiveSensorAssemblyChangedEventArgs e)
        {
            // A change to no sensor assembly leaves the current MU element in place.
            if (e.SensorAssembly == null)
            {
                return;
            }

            // The lambda reads the core's current MeasurementUnitOrBootLoader when it runs, not
            // any value carried in the event arguments, and rebuilds the placeholder content from
            // it.
            this.QueueInvoke(() =>
            {
                try
                {
                    if (CoreCondorSigma != null)
                    {
                        var mu = CoreCondorSigma.MeasurementUnitOrBootLoader;
                        placeHolderMU.Child = AddUIElementMu(mu);
                    }
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            });
        }

        /// <summary>
        /// Add indicator in status bar to show MU connection state (MU is created after start up of the tester)
        /// </summary>
        private void testAvailabilityMeasurementUnit(object sender, EventArgs e)
        {
            try
            {
                // Only fills an empty placeholder, so an element already set by MuChanged or
                // ActiveSensorAssemblyChanged is never replaced by the timer.
                if (placeHolderMU.Child == null)
                {
                    if (CoreCondorSigma == null)
                    {
                        placeHolderMU.Child = null; // add empty placeholder
                    }
                    else
                    {
                        placeHolderMU.Child = AddUIElementMu(CoreCondorSigma.MeasurementUnitOrBootLoader);
                    }
                }

                // stop the timer after the MU is available
                if (placeHolderMU.Child != null)
                {
                    if (sender is DispatcherTimer timer)
                    {
                        timer.Stop();
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Unlike ActiveSensorAssemblyChanged, this handler also accepts a null unit, which empties
        /// the placeholder. If the polling timer has already stopped, only a later event refills
        /// it.
        /// </summary>
        private void coreCondorSigma_MuChanged(object sender, MuChangedEventArgs e)
        {
            Utils45.LogFunctionCall(this, $"{nameof(coreCondorSigma_MuChanged)}");

            var mu = e.measurementUnitOrBootLoader;
            if (mu != null)
            {
                // Logs the concrete runtime type, which tells a measurement unit apart from a boot
                // loader in the trace.
                Trace.WriteLine($"Type of mu: {mu.GetType().Name}");
            }

            this.QueueInvoke(() =>
            {
                try
                {
                    placeHolderMU.Child = AddUIElementMu(mu);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            });
        }

        /// <summary>
        /// Returns null for a null unit, which callers use as "nothing to show". The element comes
        /// from the unit itself, and user units are applied at once so it shows the current length
        /// preference without waiting for the next ApplyUserUnits call.
        /// </summary>
        private UIElement AddUIElementMu(IMuCommandParser mu)
        {
            if (mu == null)
            {
                return null;
            }

            UIElement uiElement = mu.GetUIElementStatus(UserRightsEvaluator, CoreCondorSigma);

            if (uiElement is IHasUnitsThatDependOnUserPreferences hasUnitsThatDependOnUserPreferences)
            {
                hasUnitsThatDependOnUserPreferences.ApplyUserUnits();
            }
            return uiElement;
        }

        /// <summary>
        /// Builds one horizontal row of an axis-name label plus a read-only text box for each axis,
        /// in the order of CoreCondorSigma.Axes. If the axes list is null, the row comes back
        /// empty. bindingPropertyPosition is a property path on each axis object, for example
        /// "AbsPosition".
        /// </summary>
        private UIElement GetUIElementPosition(int width, int height, string bindingPropertyPosition, bool useColorEncoding)
        {
            var stackPanel = new StackPanel() { Orientation = Orientation.Horizontal };
            List<IAxis> axes = CoreCondorSigma.Axes;
            if (axes != null)
            {
                foreach (var axis in axes)
                {
                    stackPanel.Children.Add(new TextBlock()
                    {
                        TextAlignment = TextAlignment.Right,
                        Width = 20d,
                        Height = height,
                        Text = axis.Name,
                        Margin = new Thickness(0, 0, 1, 0)
                    });

                    var textBox = new TextBox
                    {
                        TextAlignment = TextAlignment.Right,
                        Width = width,
                        Height = height,
                        IsReadOnly = true,
                        Margin = new Thickness(1, 0, 1, 0)
                    };

                    // OneWay because the boxes are read-only displays; the source is the axis
                    // object itself, not the DataContext.
                    var binding = new Binding(bindingPropertyPosition)
                    {
                        Source = axis,
                        Mode = BindingMode.OneWay
                    };

                    // Only linear axes are converted to the user's preferred length unit; axes
                    // that do not implement IAxisLinear show their raw value.
                    if (axis is IAxisLinear)
                    {
                        binding.Converter = new FormatterLengthToUserPreference();
                    }

                    textBox.SetBinding(TextBox.TextProperty, binding);

                    // The foreground and tooltip each get their own MultiBinding because
                    // GetBinding returns a new instance on every call, which lets each carry a
                    // different converter.
                    if (useColorEncoding)
                    {
                        textBox.SetBinding(TextBox.ForegroundProperty, GetBindingForeGround(axis));
                        textBox.SetBinding(TextBox.ToolTipProperty, GetBindingTooltip(axis));
                        textBox.ContextMenu = GetContextMenuClearLowerLimit(axis);
                    }

                    stackPanel.Children.Add(textBox);
                }
            }
            return stackPanel;
        }

        /// <summary>
        /// Returns a new Binding on every call. A WPF binding cannot be changed once it is in use,
        /// so the menu's visibility binding can get its converter only because it receives a fresh
        /// instance here.
        /// </summary>
        private static Binding GetBindingLowerLimitActive(object bindingSource)
        {
            return new Binding("LowerLimitActive")
            {
                Source = bindingSource,
                Mode = BindingMode.OneWay
            };
        }

        /// <summary>
        /// One menu per axis, shown only while that axis reports LowerLimitActive;
        /// BooleanToVisibilityConverter maps true to Visible and false to Collapsed. The click
        /// handler does not receive the axis; it calls ClearLowerLimit on the core.
        /// </summary>
        private ContextMenu GetContextMenuClearLowerLimit(object bindingSource)
        {
            var contextMenu = new ContextMenu();
            {
                var miClearLowerLimit = new MenuItem
                {
                    Header = WELRORA.CoreCondorSigma.Resources.ContextMenuClearLowerLimit
                };
                miClearLowerLimit.Click +=
                    new RoutedEventHandler(miClearLowerLimit_Click);
                contextMenu.Items.Add(miClearLowerLimit);
                Binding bindingLowerLimitActive = GetBindingLowerLimitActive(bindingSource);
                bindingLowerLimitActive.Converter = new BooleanToVisibilityConverter();
                contextMenu.SetBinding(VisibilityProperty, bindingLowerLimitActive);
            }
            return contextMenu;
        }

        /// <summary>
        /// The converters receive these three values by position: WorkAreaOverruled first,
        /// LowerLimitActive second, CloseToWorkArea third. Reordering them changes which colour and
        /// which tooltip text go with which condition.
        /// </summary>
        private static MultiBinding GetBinding(IAxis bindingSource)
        {
            var multiBinding = new MultiBinding()
            {
                Bindings =
                {
                    new Binding("WorkAreaOverruled")
                    {
                        Source = bindingSource,
                        Mode = BindingMode.OneWay
                    },
                    GetBindingLowerLimitActive(bindingSource),
                    new Binding("CloseToWorkArea")
                    {
                        Source = bindingSource,
                        Mode = BindingMode.OneWay
                    }
                }
            };
            return multiBinding;
        }

        private static MultiBinding GetBindingForeGround(IAxis bindingSource)
        {
            MultiBinding multiBinding = GetBinding(bindingSource);
            // One brush more than the number of inputs; the converter chooses among them from the
            // three booleans in the order set by GetBinding.
            multiBinding.Converter =
                new ThreeBooleansToBrushConverter(Brushes.Black, Brushes.Orange,
                Brushes.Blue, Brushes.Red);
            return multiBinding;
        }

        private static MultiBinding GetBindingTooltip(IAxis bindingSource)
        {
            MultiBinding multiBinding = GetBinding(bindingSource);
            // The three texts line up with the binding order: work area overruled, lower limit
            // active, close to work area.
            multiBinding.Converter =
                new ThreeBooleansToTextConverter(
                WELRORA.CoreCondorSigma.Resources.AbsPosZAxisTooltipWhenWorkAreaOverruled,
                WELRORA.CoreCondorSigma.Resources.TooltipLowerLimitActive,
                WELRORA.CoreCondorSigma.Resources.AbsPosZAxisTooltipWhenCloseToWorkArea);
            return multiBinding;
        }

        /// <summary>
        /// Shared by three handlers: normal homing (false, false), unconditional homing (true,
        /// false) and unconditional homing without tool protection (true, true). The token source
        /// is local, so the abort button's cancellationTokenSource?.Cancel does not reach it;
        /// cancelling goes through the wait window's Cancel event, which reports a warning and
        /// aborts the core.
        /// </summary>
        private void Home(bool unconditionally, bool withoutToolProtection)
        {
            using (var source = new CancellationTokenSource())
            {
                CancellationToken cancellationToken = source.Token;

                Window w = Window.GetWindow(this);
                var windowModalPleaseWait =
                    new WindowModalPleaseWait(w, WELRORA.CoreCondorSigma.Resources.Please_wait_until_all_axes_have_been_homed, source) { Canceable = true };
                windowModalPleaseWait.Cancel += (s, eventArgs) =>
                {
                    Utils.ReportError(new GenericTesterException("User requested abort (homing cancelled)", TesterApplicationErrors.OperatorRequestedAbort) { ErrorSeverity = ErrorSeverity.Warning, Accumulate = false });
                    CoreCondorSigma.Abort(false);
                };

                windowModalPleaseWait.doAction(() =>
                {
                    try
                    {
                        // Calibration mode is switched on only for the variant without tool
                        // protection, and the finally block switches it off again even when homing
                        // throws.
                        if (withoutToolProtection)
                        {
                            CoreCondorSigma.EnableCalibrationMode(true);
                        }

                        // If function throws, call finally before handling exception
                        CoreCondorSigma.WrapAroundJoyStick(() =>
                        {
                            // Peripherals are homed first. The cancellation check between the two
                            // steps means a cancel during peripheral homing stops before axis
                            // homing begins.
                            CoreCondorSigma.HomePeripherals(windowModalPleaseWait, cancellationToken);
                            cancellationToken.ThrowIfCancellationRequested();
                            // pAxisUnconditionallyIfNoEncoder is always false from this control,
                            // whatever the unconditionally argument says.
                            CoreCondorSigma.PerformHomingAction(cancellationToken, unconditionally: unconditionally, pAxisUnconditionallyIfNoEncoder: false);
                        });
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                    finally
                    {
                        if (withoutToolProtection)
                        {
                            CoreCondorSigma.EnableCalibrationMode(false);
                        }
                    }
                });
            }
        }

        #region Implementation IHasUnitsThatDependOnUserPreferences
        /// <summary>
        /// Updates the two unit labels beside the position rows and passes the call on to the MU
        /// status element when it supports it. The number boxes themselves are converted by
        /// FormatterLengthToUserPreference in their bindings.
        /// </summary>
        public void ApplyUserUnits()
        {
            textAbsLengthUnit.Text = UnitLengthPreset.UnitInBrackets;
            textRelLengthUnit.Text = UnitLengthPreset.UnitInBrackets;

            if (placeHolderMU.Child is IHasUnitsThatDependOnUserPreferences mu)
            {
                mu.ApplyUserUnits();
            }
        }
        #endregion // Implementation IHasUnitsThatDependOnUserPreferences

        #region Implementation INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills the name when none is given; the properties in this class pass
        /// their names explicitly as strings, so renaming a property means updating that string
        /// too.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        #region Implementation IMustBeNotifiedWhenFiducialParametersSaved
        /// <summary>
        /// Offers a save dialog that opens in the temp folder with a default file name, and writes
        /// the exposure, recognition and bitmap bytes only when the dialog returns true; cancelling
        /// or closing the dialog (false or null) writes nothing.
        /// </summary>
        public void FiducialParametersSaved(byte[] exposureParameters, byte[] fiducialRecognitionParameters, byte[] bitmapAsByteArray, double xOffset, double yOffset)
        {
            Utils45.LogFunctionCall(this, nameof(FiducialParametersSaved));
            String initialFolder = System.IO.Path.GetTempPath();
            var saveFileDialog = new SaveFileDialog
            {
                InitialDirectory = initialFolder,
                FileName = "fiducialParameters"
            };

            // Display SaveFileDialog by calling ShowDialog method
            bool? result = saveFileDialog.ShowDialog();
            if (result == true)
            {
                UserControlCameraAndFiducialRecognition.SaveFiducialParametersToFile(saveFileDialog.FileName, exposureParameters, fiducialRecognitionParameters, bitmapAsByteArray);
            }
        }
        #endregion

        /// <summary>
        /// The click handlers follow one pattern: log the operator action by method name, then call
        /// the core inside a try/catch whose exceptions go to Utils.HandleException with false as
        /// its second argument.
        /// </summary>
        private void btnResetRelPositions_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            try
            {
                // The null-conditional call means a control without a core silently does nothing
                // here.
                CoreCondorSigma?.ResetRelativePositions();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void miViewLogFile_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            try
            {
                Utils.ViewLogfile();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void miViewLogFileWithSnakeTail_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            try
            {
                // Passes a viewer program name, so the log opens in that tool instead of through
                // the plain ViewLogfile() path.
                Utils.ViewLogfile("SnakeTail.exe");
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void miViewAllLogFiles_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            try
            {
                Utils.ViewAllLogfiles();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void miInsertCommentIntoLogFile_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            try
            {
                // AcceptsReturn lets the comment span several lines; focus is set before
                // ShowDialog so typing can start at once.
                var commentBox = new TextBox()
                {
                    Width = 400,
                    Height = 200,
                    AcceptsReturn = true
                };

                Window w = Utils.GetSimpleWindowOkCancel("Add comment to the logfile (describe the problem)", commentBox, Window.GetWindow(this));

                commentBox.Focus();
                // Only an OK result writes the comment; cancelling discards the text. The cast to
                // bool throws if ShowDialog returns null, and that exception is caught below.
                if ((bool)w.ShowDialog())
                {
                    Trace.WriteLine(Utils.MakeStandout(@"Comment", commentBox.Text));
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void miStartNewLogFile_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            try
            {
                Utils.StartNewLogfile();

                // Writing the core's summary right after rolling over means each new log file
                // starts with the machine state.
                Trace.WriteLine(CoreCondorSigma.GetSummary());
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnAbort_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            try
            {
                // Accumulate = false and Warning severity are set on the report object before it
                // is passed to ReportError.
                Utils.ReportError(new GenericTesterException("User requested abort (abort button)", TesterApplicationErrors.OperatorRequestedAbort) { ErrorSeverity = ErrorSeverity.Warning, Accumulate = false });
                // Cancels the duration test's loop if one is running (the field is null
                // otherwise), before the core itself is aborted. Cancel(true) makes an exception
                // thrown by a registered callback propagate at once, where it lands in the catch
                // below.
                cancellationTokenSource?.Cancel(true);
                CoreCondorSigma.Abort();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnUndoAbort_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            // Clears only the core's abort flag; there is no try/catch, so an exception here is
            // not routed to HandleException.
            CoreCondorSigma.AbortInProgress = false;
            Utils.ReportProgress("Abort cleared");
        }

        private void BtnOpenCockpit_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            try
            {
                // The list and the dictionary are both built from the core's own collection, not
                // from this control's MachineSpecificStagePositionsWithCamera copy. Assigning
                // through the indexer means a repeated StagePosition keeps the control made for
                // its last occurrence.
                var stagePositionsWithCamera = CoreCondorSigma.MachineSpecificStagePositionsWithCamera.Cast<IStagePositionWithCamera>().ToList();

                var stagePosition2UserControls = new Dictionary<StagePosition, UserControl>();

                foreach (MachineSpecificStagePositionWithCamera sp in CoreCondorSigma.MachineSpecificStagePositionsWithCamera)
                {
                    UserControl uc = new UserControlSetStagePosition(CoreCondorSigma, sp);
                    stagePosition2UserControls[sp.StagePosition] = uc;
                }
                // GetWindowCameraControl is passed as a factory, so the cockpit can open a camera
                // window for a stage position on demand.
                ViewModelCockpit viewModelCockpit = new ViewModelCockpit(CoreCondorSigma, UserRightsEvaluator, stagePositionsWithCamera, stagePosition2UserControls, GetWindowCameraControl);
                // Shown non-modally with this window as owner, so the operator can keep using the
                // main window.
                Window w = new WindowCockpit(viewModelCockpit) { Owner = Window.GetWindow(this) };
                w.Show();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private async void miEnableJoysticks_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(miEnableJoysticks_Click));
            try
            {
                // Acts as a toggle: enabled joysticks are switched off synchronously and the
                // handler returns.
                if (CoreCondorSigma.JoysticksEnabled)
                {
                    CoreCondorSigma.EnableJoysticks(false, false);
                    return;
                }

                User user = CoreCondorSigma?.MachineParameters?.CurrentUser;

                // Enabling needs a logged-in user whose JoystickSpeedLevel is at least
                // LimitedSpeed in the enum's order. Otherwise nothing happens and no message is
                // shown.
                if (user != null && user.JoystickSpeedLevel >= OperatorJoystickSpeedLevel.LimitedSpeed)
                {
                    await Task.Run(() =>
                    {
                        try
                        {
                            // The inner try/catch handles errors on the background thread; the
                            // outer one covers the synchronous part and the await.
                            CoreCondorSigma.EnableJoysticks(true, false);
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex, false);
                        }
                    }).ConfigureAwait(false);
                }

            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void miClearLowerLimit_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            try
            {
                CoreCondorSigma.ClearLowerLimit();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnStartHoming_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            try
            {
                Home(false, false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void miHomeUnconditionally_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            try
            {
                Home(true, false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void miHomeUnconditionallyWithoutToolProtection_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            try
            {
                Home(true, true);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void miReferenceAll_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            try
            {
                // The owning window is passed so the core can parent its own dialogs to it.
                CoreCondorSigma.CalibrationRunAllAxes(Window.GetWindow(this));
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void miMarkAllAxesHomed_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            try
            {
                // Marks both homing states at once; the two menu items below clear them
                // separately.
                CoreCondorSigma.SetHomingStatePELVILIA(true);
                CoreCondorSigma.SetHomingStateP(true);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void miClearHomingStatePELVILIA_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            try
            {
                CoreCondorSigma.SetHomingStatePELVILIA(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void miClearHomingStateP_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            try
            {
                CoreCondorSigma.SetHomingStateP(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void miPositionToolbar_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            // Shown non-modally without a try/catch, so a construction error is not routed to
            // HandleException.
            var windowToolbarPositioning = new WindowToolbarPositioning(
                    Window.GetWindow(this),
                    CoreCondorSigma);
            windowToolbarPositioning.Show();
        }

        private void btnResolveSensorOverload_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            try
            {
                // Without an active force overload the click is only traced and nothing else
                // happens.
                if (!CoreCondorSigma.ForceSensorOverloadError)
                {
                    Trace.WriteLine("No force overload, ignore");
                    return;
                }

                // Resolving force error requires supervisor rights. 
                // In case of pump check -> logout the operator, login as supervisor, resolve the force error and logout the supervisor --> loging with the operator account again.
                if (UserRightsEvaluator == null || !UserRightsEvaluator.IsSupervisor)
                {
                    // A null evaluator is treated like a non-supervisor. After the refusal message
                    // the clear call for older firmware versions still runs.
                    Utils.MessageBoxImpl.MessageBoxFail(Window.GetWindow(this), WELRORA.CoreCondorSigma.Resources.Resolving_sensor_overload_requires_super_user_privileges);
                    CoreCondorSigma.ClearSensorOverloadOnOlderFirmwareVersions();
                }
                else
                {
                    // Supervisors get the core's resolve window as a modal dialog owned by this
                    // window.
                    Window window = CoreCondorSigma.GetResolveSensorOverloadWindow(Window.GetWindow(this));
                    window.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void miConfigureAutomaticApplicationOfAirValve_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            // The configuration control binds to the core through its DataContext; the dialog is
            // modal.
            var uc = new UserControlConfigureAutomaticApplicationOfAirValve { DataContext = CoreCondorSigma };
            Window w = Utils.GetSimpleWindowClose("Configure automatic application of air valve", uc, Window.GetWindow(this));
            w.ShowDialog();
        }

        private void miDisableSensorOverload_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            try
            {
                CoreCondorSigma.DisableSensorOverLoad();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void miDisableToolProtection_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            try
            {
                CoreCondorSigma.DisableToolProtection();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void miRecordForceData4MeasuringCreep_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            try
            {
                // Toggles recording by passing the opposite of the current RecordingForceData
                // flag. Example: when recording is false, true is passed and recording starts.
                CoreCondorSigma.RecordForceData4MeasuringCreep(!CoreCondorSigma.RecordingForceData);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private async void btnUpdateSafeZHeight_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(btnUpdateSafeZHeight_Click));
            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "Get position z-axis", nameof(btnUpdateSafeZHeight_Click));
                    // Runs on a thread-pool thread, so the UI stays free while the core reads the
                    // z position.
                    CoreCondorSigma.UpdateSafeZHeight();
                }).ConfigureAwait(false);

            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void miShowJoystickControls_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            try
            {
                // Shows the core's own joystick control inside a simple non-modal window rather
                // than creating a new one.
                Window w = Utils.GetSimpleWindowClose(WELRORA.CoreCondorSigma.Resources.Move_the_stage_by_pressing_the_arrow_keys, CoreCondorSigma.UserControlJoySticks, Window.GetWindow(this));
                w.Show();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void rbValve1_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            try
            {
                // The valves are addressed by zero-based index: 0 for valve 1 and 1 for valve 2.
                CoreCondorSigma.ToggleAirvalve(0);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void rbValve2_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            try
            {
                CoreCondorSigma.ToggleAirvalve(1);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private async void btnCleanTool_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(btnCleanTool_Click));
            try
            {
                ICleanDebris cleaner = CoreCondorSigma.ToolCleaner;
                // Machines without a tool cleaner ignore the click. The blow duration is the
                // core's per-measurement air-valve duration, and CancellationToken.None means the
                // abort button cannot stop it through this call.
                if (cleaner != null)
                {
                    await Task.Run(() =>
                    {
                        Utils45.LogStartBackgroundTask(this, $"Blow debris from tool (or surface)", nameof(btnCleanTool_Click));
                        cleaner.BlowDebrisFromSurface(CoreCondorSigma.DurationAirValveAfterEachMeasurement, CancellationToken.None);
                    }).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private async void btnHoldWaferOnChuck_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(btnHoldWaferOnChuck_Click));
            try
            {
                // Machines without a wafer table ignore the click; the toggle field is flipped
                // only when a table exists.
                IWaferTable table = CoreCondorSigma.WaferTable;
                if (table != null)
                {
                    await Task.Run(() =>
                    {
                        Utils45.LogStartBackgroundTask(this, $"Hold wafer on chuck", nameof(btnHoldWaferOnChuck_Click));
                        lastActionOnPressHoldWafer = !lastActionOnPressHoldWafer;
                        table.HoldWaferToWorkholder(hold: lastActionOnPressHoldWafer);
                    }).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnArrowKeys_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            try
            {
                // Select move step using mouse wheel. 
                double jogMoveStepXY = CoreCondorSigma.CycleNextMoveStep(CoreCondorSigma.JogMoveStepXY, -e.Delta);
                CoreCondorSigma.JogMoveStepXY = jogMoveStepXY;
                ShowArrowKeysMoveStep = true;
                // Marking the event handled stops the wheel from also scrolling a parent element.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void miViewLeadframeLoaderRelatedControls_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            try
            {
                var uc = new UserControlLeadframeLoaderAndIndexer(CoreCondorSigma, UserRightsEvaluator);
                Window w = Utils.GetSimpleWindowClose($@"Leadframe loader and indexer", uc, Window.GetWindow(this));
                w.Show();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void miSelectLeadframeType_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            try
            {
                LeadframeParameters leadframeParameters = null;
                try
                {
                    // The previous leadframe preselects the dialog; when no type was ever chosen,
                    // the expected exception is handled without logging and the dialog opens with
                    // nothing preselected.
                    leadframeParameters = (LeadframeParameters)CoreCondorSigma.LeadframeLoader.GetLastLeadframeParameters();
                }
                catch (NoLeadframeTypeSelectedException noLeadframeTypeSelectedException)
                {
                    Utils.HandleExpectedException(noLeadframeTypeSelectedException, log: false);
                }
                var uc = new UserControlSelectLeadframe(CoreCondorSigma.LeadframeLoader.GetLeadframeParameters().Cast<LeadframeParameters>(), leadframeParameters);
                Window w = Utils.GetSimpleWindowOkCancel("Select a leadframe type", uc, Window.GetWindow(this));

                if ((bool)w.ShowDialog())
                {
                    // A scanned or typed barcode takes precedence; only an empty barcode falls
                    // back to the name of the leadframe selected in the list.
                    string leadframeTypeName = uc.Barcode;
                    if (string.IsNullOrEmpty(leadframeTypeName))
                    {
                        leadframeTypeName = uc.SelectedLeadframe.Name;
                    }
                    // Runs synchronously on the UI thread once the dialog is confirmed;
                    // MoveInDirectly comes from the dialog's own option.
                    CoreCondorSigma.LeadframeLoadingAlgorithm.PrepareEquipmentForLeadframe(leadframeTypeName, uc.MoveInDirectly);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private async void miUnloadMagazine_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(miUnloadMagazine_Click));
            try
            {
                // CancellationToken.None means neither the abort button nor the core can cancel
                // this unload through the token. LongRunning asks the default scheduler for a
                // dedicated thread instead of a pool thread.
                CancellationToken cancellationToken = CancellationToken.None;
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(null, nameof(miUnloadMagazine_Click));
                    CoreCondorSigma.PerformAction(() =>
                    {
                        CoreCondorSigma.LeadframeLoader.UnloadCarrier(cancellationToken);
                    }, cancellationToken);
                }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default
                    ).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private async void miLoadMagazine_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(miLoadMagazine_Click));
            try
            {
                // Same pattern as unloading: uncancellable token, dedicated thread, wrapped in the
                // core's PerformAction.
                CancellationToken cancellationToken = CancellationToken.None;
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(null, nameof(miLoadMagazine_Click));
                    CoreCondorSigma.PerformAction(() =>
                    {
                        CoreCondorSigma.LeadframeLoader.LoadCarrier(cancellationToken);
                    }, cancellationToken);
                }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default
                    ).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private async void miUnloadLeadframe_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(miUnloadLeadframe_Click));
            try
            {
                // This local hides the field of the same name, so the abort button's field access
                // does not see it; cancelling happens through the core's registration instead.
                using (var cancellationTokenSource = new CancellationTokenSource())
                {
                    CoreCondorSigma.RegisterCancellationTokenSource(cancellationTokenSource);
                    try
                    {
                        CancellationToken cancellationToken = cancellationTokenSource.Token;
                        await Task.Factory.StartNew(() =>
                        {
                            Utils45.LogStartBackgroundTask(null, nameof(miUnloadLeadframe_Click));
                            CoreCondorSigma.PerformAction(() =>
                            {
                                if (!CoreCondorSigma.LeadframeLoader.UnloadSubstrate(cancellationToken))
                                {
                                    // A false return means the loader refused to unload; the
                                    // failure box is shown with no owner window because this runs
                                    // on a background thread.
                                    Utils.MessageBoxImpl.MessageBoxFail(null, "Leadrame loader is not ready for unloading");
                                }
                            }, cancellationToken);
                        }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default
                         ).ConfigureAwait(false);

                    }
                    finally
                    {
                        // Deregistered in finally, before the using block disposes the source, so
                        // the core does not keep a disposed source.
                        CoreCondorSigma.DeregisterCancellationTokenSource(cancellationTokenSource);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void MiChangeSemiE10SystemState_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            try
            {
                // Only a state manager that provides its own user control gets a window; otherwise
                // the menu item does nothing.
                if (CoreCondorSigma.SystemStateManager is IHasUserControl hasUserControl)
                {
                    Window w = Utils.GetSimpleWindowClose(@"Select a combination of SEMI E10 states", hasUserControl.UserControl, Window.GetWindow(this));
                    w.Show();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void MiViewEPTModuleStatus_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            try
            {
                var module = CoreCondorSigma.KnowModuleEptStatus;

                // A null EPT status module means the item does nothing.
                if (module != null)
                {
                    UserControlViewEPTStatus uc = new UserControlViewEPTStatus() { DataContext = new Viewmodels.ViewModelUserControlViewEPTStatus(module) };
                    Window w = Utils.GetSimpleWindowClose(@"Overview of all modules EPTState", uc, Window.GetWindow(this));
                    w.Show();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private async void miDurationTestLoadPortEtc_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(miDurationTestLoadPortEtc_Click));
            try
            {
                // Assigns both the field and the local in one statement, so btnAbort_Click can
                // cancel this run through the field.
                using (var source = cancellationTokenSource = new CancellationTokenSource())
                {
                    try
                    {
                        CancellationToken cancellationToken = source.Token;
                        await Task.Factory.StartNew(() =>
                        {
                            Utils45.LogStartBackgroundTask($@"Duration Test loadport, loader etc", nameof(miDurationTestLoadPortEtc_Click));
                            CoreCondorSigma.WrapAroundJoyStick(() =>
                            {
                                // Runs single load-port test cycles one after another until the
                                // token is cancelled; a cancel lets the current cycle finish, or
                                // stop early if it watches the token itself.
                                while (!cancellationToken.IsCancellationRequested)
                                {
                                    CoreCondorSigma.SingleTestLoadPortEtc(cancellationToken);
                                }
                            });
                        }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default
                        ).ConfigureAwait(true);
                    }
                    finally
                    {
                        // Cleared on the UI thread before the using block disposes the source, so
                        // a later Abort finds null and its ?.Cancel call does nothing.
                        if (cancellationTokenSource == source)
                        {
                            cancellationTokenSource = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void MiTurnOnLightCurtain_Click(object sender, RoutedEventArgs e)
        {
            CoreCondorSigma.LightCurtain?.TurnOn();
            // The cached flag is set even when no light curtain exists; the next read of
            // IsLightCurtainOn queries the hardware again and returns false in that case.
            IsLightCurtainOn = true;
        }

        private void MiTurnOffLightCurtain_Click(object sender, RoutedEventArgs e)
        {
            CoreCondorSigma.LightCurtain?.TurnOff();
            IsLightCurtainOn = false;
        }

        private Window GetWindowCameraControl(StagePosition stagePosition)
        {
            // Matches on StagePosition and takes the first hit; when nothing matches, the factory
            // returns null instead of a window.
            MachineSpecificStagePositionWithCamera machineSpecificStagePositionWithCamera = CoreCondorSigma.MachineSpecificStagePositionsWithCamera.FirstOrDefault(sp => sp.StagePosition == stagePosition);
            if (machineSpecificStagePositionWithCamera != null)
            {
                // No explicit user authorisations are passed; rights come only from
                // UserRightsEvaluator.
                var windowCameraControl = new WindowCameraControl(
                    machineSpecificStagePositionWithCamera.Camera,
                    CoreCondorSigma,
                    machineSpecificStagePositionWithCamera,
                    userAuthorisations: null,
                    userRightsEvaluator: UserRightsEvaluator);

                return windowCameraControl;
            }
            return null;
        }

        private void ContextMenuHoming_OnOpened(object sender, RoutedEventArgs e)
        {
            // Raising the notification makes bindings read IsLightCurtainOn again, and its getter
            // queries the hardware, so the menu shows the live state each time it opens.
            OnPropertyChanged(nameof(IsLightCurtainOn));
        }

        /// <summary>
        /// Called on every Loaded. The list is looked up by this control's runtime type name, and
        /// the four entries are then found by exact, case-sensitive UAName.
        /// </summary>
        public void SetAuthorisations()
        {
            // Get Authorisations for this specific usercontrol
            List<UIAuthorisation> authorisations = AuthorizableUserControlFinder.GetUserControlAuthorisations(this.GetType().Name);

            UIAuthorisation valve1 = authorisations.Find(c => c.UAName == @"valve1");
            Valve1Enabled = valve1.UAEnabled;
            Valve1Visibility = valve1.UAVisibility;

            UIAuthorisation valve2 = authorisations.Find(c => c.UAName == @"valve2");
            Valve2Enabled = valve2.UAEnabled;
            Valve2Visibility = valve2.UAVisibility;

            UIAuthorisation cleanTool = authorisations.Find(c => c.UAName == @"toolCleaner");
            ToolCleanerEnabled = cleanTool.UAEnabled;
            ToolCleanerVisibility = cleanTool.UAVisibility;

            UIAuthorisation vacuumWaferTable = authorisations.Find(c => c.UAName == @"vacuumWaferTable");
            VacuumWaferTableEnabled = vacuumWaferTable.UAEnabled;
            VacuumWaferTableVisibility = vacuumWaferTable.UAVisibility;

            List<UIAuthorisation> stagePositionsAuthorisation = AuthorizableUserControlFinder.GetUserControlAuthorisations(typeof(UserControlStagePositionStatusbarCamera).Name);
            // The null-conditional call and the check below make this part optional: when the
            // stage-position list or its entry is missing, the shared singleton keeps its current
            // rights.
            UIAuthorisation rbSetDefaultCameraForTakingPictures = stagePositionsAuthorisation?.Find(c => c.UAName == @"rbSetDefaultCameraForTakingPictures");
            if (rbSetDefaultCameraForTakingPictures != null)
                SingletonStagePositionUserRights.Instance.SetAuthorisations(rbSetDefaultCameraForTakingPictures.UAVisibility == Visibility.Visible, rbSetDefaultCameraForTakingPictures.UAEnabled);
        }
    }
}
