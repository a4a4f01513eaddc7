/*
 * A WPF view for editing a pull-test method. The constructor binds the method object as
 * DataContext, fills placeholder controls with UI elements from the method's parameter objects,
 * and hides the sections that have no parameters or that do not apply to tweezer methods. Event
 * handlers keep the method's result definitions and basic-clean settings in step with the
 * checkboxes. Tweezer requests are passed to the tester support object, which may be null, in
 * which case those handlers do nothing or fail into the exception handler. Method and
 * TesterSupportForEditingMethods raise change notifications so that bindings refresh.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.Methods {
  /// <summary>
  /// View for method pull
  /// </summary>
  public partial class MethodPullView : UserControlBaseMethod {

    /// <inheritdoc cref="MethodPullView" />
    public MethodPullView() {
      InitializeComponent();
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="method">method to be shown/edited</param>
    /// <param name="userRightsEvaluator">User rights evaluator</param>
    /// <param name="testerSupportForEditingMethods">Tester support for editing methods</param>
    public MethodPullView(MethodPull method, IUserRightsEvaluator userRightsEvaluator, ITesterSupportForEditingMethods testerSupportForEditingMethods) : this() {

      Method = method;

      // Runs before DataContext is set and before the loop height element is built below, so both
      // see whatever values this call leaves.
      method.LoopheightParameters?.VerifyAndSetWireDetectForce();

      TesterSupportForEditingMethods = testerSupportForEditingMethods;
      UserRightsEvaluator = userRightsEvaluator;

      // XAML bindings resolve against the method object itself, not against this view.
      DataContext = method;

      // Auto hook settings
      if (method.AutoHookParameters is AutoHookParameters autoHookParameters) {
        grpAutoHook.Children.Add(autoHookParameters.GetAutoHookUserControlMethod(true));
      }

      // Both branches set visibility explicitly, so a tweezer method hides the auto-hook and
      // loop-height sections and any other method shows them.
      if (method.EnableTweezer) {
        grpAutoHook.Visibility = Visibility.Collapsed;
        stackLoopHeight.Visibility = Visibility.Collapsed;
      } else {
        grpAutoHook.Visibility = Visibility.Visible;
        stackLoopHeight.Visibility = Visibility.Visible;
      }

      // Touchdown
      TouchdownParameters touchdownParameters = method.TouchdownParameters;
      if (touchdownParameters != null) {
        placeHolderTouchdownParameters.Content = touchdownParameters.GetUiElementTouchdownParameters();
      }

      // Set View
      uiElementsTouchdown.Visibility = touchdownParameters == null ? Visibility.Collapsed : Visibility.Visible;

      //For cleaning
      if (method.TouchdownParametersForCleaning is TouchdownParameters touchdownParametersForCleaning) {
        placeHolderTouchdownParametersForCleaning.Content = touchdownParametersForCleaning.GetUiElementTouchdownParameters();
      }

      if (method.LoopheightParameters is Loopheight loopheight) {
        groupLoopheight.Content = loopheight.GetUiElementLoopheight();
      }

      // Non-Destructive Parameters
      try {
        if (method.PinchParameters is PinchParameters pinchParameters) {
          placeHolderPinchParameters.Content = pinchParameters.GetUiElementPinchParameters();

          // Get opening distance when opening a method for the first time, and Tweezer Default Opening Distance is defined
          // Will catch the case of when method is added via method chooser

          if (pinchParameters.OpeningDistance == 0 && testerSupportForEditingMethods != null) {
            pinchParameters.OpeningDistance = testerSupportForEditingMethods.TweezerDefaultOpeningDistance;
          }
        }
      } catch (Exception exception) {
        // Errors while building the pinch section are handled as expected ones, so the remaining
        // sections are still built.
        Utils.HandleExpectedException(exception);
      }

      // End of Test Detection
      if (Method.EndOfTestDetection is IEndOfTestDetection endOfTestDetection) {
        placeHolderEndOfTestDetection.Content = endOfTestDetection.GetUIElementEndOfTestDetection();
      }

      //Return to Start Position Parameters
      if (Method.ReturnToStartPositionParameters is ReturnToStartPositionParameters returnToStartPositionParameters) {
        groupCleanSurfaceParameters.Content = returnToStartPositionParameters.GetUIElementReturntoStartParameters();
      }

      // Set units
      Loaded += (s, e) => {
        imageMethodType.Source = method.PictogramForLightBackground;

        tbForceUnit.Text = UnitForcePreset.Unit;
        tbLengthUnit.Text = UnitLengthPreset.Unit;
        tbTimeUnit.Text = UnitTimePreset.Unit;
        tbVelocityUnit.Text = UnitLengthPreset.Unit + "/" + UnitTimePreset.Unit;
        tbMoveToolUpAfterTestDistance.Text = UnitLengthPreset.Unit;
      };
    }

    private void cbEnableLoopHeight_Checked(object sender, RoutedEventArgs e) {
      // Ignores Checked events raised before the checkbox is loaded, such as when the binding sets
      // its initial state, so opening a method does not change its results.
      if (cbEnableLoopHeight.IsLoaded) {
        Utils45.OperatorLogSend(this, nameof(cbEnableLoopHeight_Checked));

        //Find the measurement result distance for the additional distance result, if it is not already there. Otherwise, save.
        if (Method != null) {
          Trace.WriteLine("Try to find the distance result");

          // A Distance result is added only when none exists, so checking the box repeatedly never
          // adds duplicates.
          TestResultDefinition testResultsFiltered = Method.TestResultDefinitions.Find(m => m.TestResultType == TestResultType.Distance);
          if (testResultsFiltered == null) {
            //has to be added
            Trace.WriteLine("Result not found. Add a distance result");
            testResultsFiltered = new TestResultDefinition() {
              TestResultType = TestResultType.Distance,
              SPCParameters = new SPCParameters(),
            };
            Method.TestResultDefinitions.Add(testResultsFiltered);
          }
        }
      }
    }
    private void cbEnableLoopHeight_UnChecked(object sender, RoutedEventArgs e) {
      if (cbEnableLoopHeight.IsLoaded) {
        Utils45.OperatorLogSend(this, nameof(cbEnableLoopHeight_UnChecked));
        if (Method != null) {
          Trace.WriteLine("Try to find the distance result");

          // Removes the first Distance result, including one that was present before the box was
          // checked.
          TestResultDefinition testResultsFiltered = Method.TestResultDefinitions.Find(m => m.TestResultType == TestResultType.Distance);
          if (testResultsFiltered != null) {
            // Aready existing, remove.
            Trace.WriteLine("Result found. Remove distance result");
            Method.TestResultDefinitions.Remove(testResultsFiltered);
          }
        }
      }
    }

    private void btnControlTweezer_Click(object sender, RoutedEventArgs e) {
      Utils45.OperatorLogSend(this, nameof(btnControlTweezer_Click));
      try {
        // Without tester support the click does nothing.
        if (TesterSupportForEditingMethods != null) {
          var forControllingTweezer = TesterSupportForEditingMethods.GetUIElementForControllingTweezer();
          // The dialog is owned by this view's window and blocks it until closed.
          var simpleWindowClose = Utils.GetSimpleWindowClose("Tweezer", forControllingTweezer, Window.GetWindow(this), true);
          simpleWindowClose.ShowDialog();
        }
      } catch (Exception exception) {
        Utils.HandleException(exception);
      }
    }

    private async void testerSupportForEditingMethods_BtnPressed(object sender, BtnPressedEventArgs e) {
      Utils45.OperatorLogSend(this, nameof(testerSupportForEditingMethods_BtnPressed));
      try {
        // Joystick buttons other than SpecialFunction are ignored.
        if (e.Btn == WELRORA.TesterInterface.JoystickButtons.SpecialFunction) {

          // The tweezer is only toggled with a method's own pinch parameters; any other method
          // returns without touching the hardware.
          if (!(Method is IMethodWithPinchParameters methodWithPinchParameters)) {
            Trace.WriteLine($"The method '{Method.Name}' has no pinch parameters associated with it. To avoid damage to the tweezertip we will not attempt to close it");
            return;
          }

          // ToggleTweezer runs on a long-running background task so the UI stays responsive. An
          // exception from the task is rethrown at the await and handled by the catch below.
          // Because of ConfigureAwait(false), any code added after the await may not run on the UI
          // thread.
          await Task.Factory.StartNew(() => {
            Utils45.LogStartBackgroundTask(this, nameof(TesterSupportForEditingMethods.ToggleTweezer), nameof(testerSupportForEditingMethods_BtnPressed));
            TesterSupportForEditingMethods.ToggleTweezer(methodWithPinchParameters.PinchParameters);
          }, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default).ConfigureAwait(continueOnCapturedContext: false);
        }
      } catch (Exception exception) {
        Utils.HandleException(exception);
      }
    }

    /// <summary>
    /// Tester support for editing methods
    /// </summary>
    public ITesterSupportForEditingMethods TesterSupportForEditingMethods {
      get {
        return _testerSupportForEditingMethods;
      }
      set {
        // Unlike Method, this setter notifies even when the same value is assigned again.
        _testerSupportForEditingMethods = value;
        OnPropertyChanged(nameof(TesterSupportForEditingMethods));
      }
    }
    /// <summary>
    /// Method edited
    /// </summary>
    public MethodPull Method {
      get => _method;
      set {
        // Notifies only when the reference changes, so assigning the same method raises no event.
        if (_method != value) {
          _method = value;
          OnPropertyChanged(nameof(Method));
        }
      }
    }

    private ITesterSupportForEditingMethods _testerSupportForEditingMethods;
    private MethodPull _method;

    private void cbEnableBasicClean_Click(object sender, RoutedEventArgs e) {
      Utils45.OperatorLogSend(this, nameof(cbEnableBasicClean_Click));
      try {
        //Get default values.
        if ((sender as CheckBox).IsChecked.GetValueOrDefault()) {
          Method.BasicCleanParameters = new BasicCleanParametersWithInterval(this.TesterSupportForEditingMethods.GetDefaultBasicCleanParameters()) {
            Interval = 10, //Default
            PerformAtStartOfTestMethod = false,
          };
        } else {
          Method.BasicCleanParameters = null;
        }
      } catch (Exception ex) {
        Utils.HandleException(ex);
      }
    }
  }
}
