/*
 * A WPF user control for editing a peel method. The constructor binds the method as the data
 * context and fills placeholders with editors supplied by the method's optional sub-objects. It
 * also defaults the pinch opening distance from the tester support. Unit labels are set once the
 * control loads. A button opens a modal tweezer control window, and a joystick special-function
 * press toggles the tweezer on a background thread, but only for methods that carry pinch
 * parameters.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
namespace WELRORA.Methods
{
    /// <summary>
    /// Interaction logic for MethodPeelView.xaml
    /// </summary>
    public partial class MethodPeelView : UserControlBaseMethod
    {
        private ITesterSupportForEditingMethods _testerSupportForEditingMethods;
        private MethodPeel _method;

        public ITesterSupportForEditingMethods TesterSupportForEditingMethods
        {
            get { return _testerSupportForEditingMethods; }

            set
            {
                _testerSupportForEditingMethods = value;
                // Notification is raised on every assignment, even when the same instance is set
                // again.
                OnPropertyChanged(nameof(TesterSupportForEditingMethods));
            }
        }

        public MethodPeel Method
        {
            get { return _method; }

            set
            {
                // Unlike the tester-support property, notification fires only when the reference
                // actually changes.
                if (_method != value)
                {
                    _method = value;
                    OnPropertyChanged(nameof(Method));
                }
            }
        }

        public MethodPeelView()
        {

            // Builds the named XAML controls that the other constructor fills in.
            InitializeComponent();
        }


        /// <summary>
        /// Chaining to this() runs InitializeComponent first, so the placeholders and text blocks
        /// exist before they are filled.
        /// </summary>
        public MethodPeelView(MethodPeel method, SigmaInterfaces.IUserRightsEvaluator userRightsEvaluator, ITesterSupportForEditingMethods testerSupportForEditingMethods) : this()
        {
            // the order of assignments may vary, please do not assign these properties to local fields.
            Method = method;
            TesterSupportForEditingMethods = testerSupportForEditingMethods;
            UserRightsEvaluator = userRightsEvaluator;
            // Bindings in the XAML resolve against the MethodPeel itself, not against this view.
            DataContext = method;

            // Each optional sub-object that is null leaves its placeholder with whatever the XAML
            // declares.
            var rtsp = method.ReturnToStartPositionParameters;
            if (rtsp != null)
                groupCleanSurfaceParameters.Content = rtsp.GetUIElementReturntoStartParameters();

            var td = method.TestXYDirection;
            if (td != null)
                borderDirection.Child = td.GetUIElementTestXYDirection();

            var ed = method.EndOfTestDetection;
            if (ed != null)
                placeHolderEndOfTestDetection.Content = ed.GetUIElementEndOfTestDetection();

            GraphPeakFinder pf = method.PeakFinder;
            if (pf != null)
                groupPeakFinder.Content = pf.GetUserControl();

            // Only the pinch setup is guarded, so a failure here is reported and the constructor
            // still goes on to register the Loaded handler.
            try
            {
                var pp = method.PinchParameters;
                if (pp != null)
                {
                    placeHolderPinchParameters.Content = pp.GetUiElementPinchParameters();
                    // An opening distance of 0 counts as unset and takes the tester default. For
                    // example, 0 becomes TweezerDefaultOpeningDistance, while a nonzero value is
                    // left unchanged. Nothing happens without tester support.
                    if (pp.OpeningDistance == 0 && testerSupportForEditingMethods != null)
                        pp.OpeningDistance = testerSupportForEditingMethods.TweezerDefaultOpeningDistance;
                }
            }
            catch (Exception ex)
            { Utils.HandleExpectedException(ex, false, false); }

            // Units are read from the presets at load time, so the labels show the presets current
            // when the control is displayed.
            Loaded += (s, e) =>
            {
                imageMethodType.Source = method.PictogramForLightBackground;
                tbForceUnit2.Text = UnitForcePreset.Unit;
                tbLengthUnit.Text = UnitLengthPreset.Unit;
                tbTimeUnit.Text = UnitTimePreset.Unit;
                // The velocity unit is composed from the other presets, so a length unit "mm" and
                // a time unit "s" give "mm/s".
                tbVelocityUnit.Text = UnitLengthPreset.Unit + "/" + UnitTimePreset.Unit;
            };
        }


        private void btnControlTweezer_Click(object sender, RoutedEventArgs e)
        {
            // The click is logged before anything else, so it is recorded even when tester support
            // is missing and no window opens.
            Utils45.OperatorLogSend(this, nameof(btnControlTweezer_Click));
            try
            {
                if (TesterSupportForEditingMethods != null)
                {
                    var content = TesterSupportForEditingMethods.GetUIElementForControllingTweezer();
                    // The dialog is owned by the window hosting this control, and ShowDialog
                    // blocks until it closes.
                    var wnd = Utils.GetSimpleWindowClose("Tweezer light", content, Window.GetWindow(this), true);
                    wnd.ShowDialog();
                }
            }
            catch (Exception ex)
            { Utils.HandleException(ex, false); }
        }

        /// <summary>
        /// Because this is async void, any exception must be caught inside. The catch also receives
        /// exceptions thrown by the background toggle through the await.
        /// </summary>
        private async void testerSupportForEditingMethods_BtnPressed(object sender, WELRORA.CondorSigma.BtnPressedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(testerSupportForEditingMethods_BtnPressed));
            try
            {
                // Every other joystick button is ignored.
                if (e.Btn == WELRORA.TesterInterface.JoystickButtons.SpecialFunction)
                {
                    // Methods without pinch parameters never reach the tweezer call, so it is
                    // never given missing pinch settings.
                    var methodWithPinchParameters = Method as IMethodWithPinchParameters;
                    if (methodWithPinchParameters == null)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("The method '{0}' has no pinch parameters associated with it. To avoid damage to the tweezertip we will not attempt to close it", Method.Name));
                        return;
                    }

                    // The special-function button runs ToggleTweezer on a LongRunning task with the default
                    // scheduler, so a tweezer that blocks holds a dedicated thread and leaves the
                    // UI responsive. ConfigureAwait(false) means nothing after the await may touch
                    // controls.
                    await Task.Factory.StartNew(() =>
                    {// must be run in backgroundmode because tweezer may block a while
                        Utils45.LogStartBackgroundTask(this, nameof(TesterSupportForEditingMethods.ToggleTweezer), nameof(testerSupportForEditingMethods_BtnPressed));
                        TesterSupportForEditingMethods.ToggleTweezer(methodWithPinchParameters.PinchParameters);
                    },
                        System.Threading.CancellationToken.None,
                        TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
                        TaskScheduler.Default).ConfigureAwait(false);
                }

            }
            catch (Exception ex)
            {
                // Handled without rethrowing, so the failure does not propagate out of this async
                // void handler.
                Utils.HandleException(ex, false);
            }
        }
    }



}
