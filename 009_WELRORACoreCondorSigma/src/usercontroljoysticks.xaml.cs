/*
 * Code-behind connecting two child arrow controls and two joystick controls to the CoreCondorSigma
 * held in the DataContext. Handlers are attached on Loaded and detached on Unloaded, so repeated
 * loading does not attach them twice. Arrow presses become jog moves that run on a background
 * task. Joystick button presses and releases are passed on directly on the thread that raised
 * them.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Diagnostics;

using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.LeadframeDatastructures;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.EasyJoysticks;
using BtnPressedEventArgs = WELRORA.EasyJoysticks.BtnPressedEventArgs;

namespace WELRORA.CoreCondorSigma {
  /// <summary>
  /// Interaction logic for UserControlJoysticks.xaml
  /// </summary>
  partial class UserControlJoysticks : UserControl {
    #region Fields
    /// <summary>
    /// Kept in step with DataContext; it is null whenever the DataContext is not a CoreCondorSigma,
    /// and every handler depends on it.
    /// </summary>
    CoreCondorSigma coreCondorSigma;
    #endregion

    #region Constructor
    public UserControlJoysticks() {
      this.InitializeComponent();
      // Subscribing here and not in the constructor pairs each subscription with the
      // unsubscription in Unloaded.
      this.Loaded += (s, e) => {
        userControlXYArrows.ArrowBtnPressed += SafeArrowBtnPressed;
        userControlZPArrows.ArrowBtnPressed += SafeArrowBtnPressed;
        leftJoystick.BtnPressed += leftJoystick_BtnPressed;
        rightJoystick.BtnPressed += rightJoystick_BtnPressed;
      };
      this.Unloaded += (s, e) => {
        userControlXYArrows.ArrowBtnPressed -= SafeArrowBtnPressed;
        userControlZPArrows.ArrowBtnPressed -= SafeArrowBtnPressed;
        leftJoystick.BtnPressed -= leftJoystick_BtnPressed;
        rightJoystick.BtnPressed -= rightJoystick_BtnPressed;
      };
      this.DataContextChanged += (s, e) => {
        this.coreCondorSigma = this.DataContext as CoreCondorSigma;
      };
    }
    #endregion

    #region Arrow Button Click
    private async void SafeArrowBtnPressed(Object sender, ArrowBtnPressedEventArgs e) {
      // A long-running task keeps a possibly blocking jog move off the UI thread.
      // ConfigureAwait(false) means nothing after the await needs the UI thread.
      await Task.Factory.StartNew(() => {
        Utils45.LogStartBackgroundTask(this, "Move relative (jog move)", "SafeArrowBtnPressed");
        try {
          SharedClasses.JogMoves jogMoves;
          // Arrow buttons without a jog-move mapping are dropped without a move.
          if (ArrowButtonsConverter.TryParseButton2JogMoves(e.ArrowButtons, out jogMoves)) {
            this.coreCondorSigma.HandleJogMove(jogMoves);
          }
        }
        catch(ApplicationTimeoutException ex) {
          // Timeouts are only traced as expected outcomes; any other exception goes to
          // HandleException.
          Trace.WriteLine(Utils.DescribeExpectedException(ex));
        }
        catch(Exception ex2) {
          Utils.HandleException(ex2, false);          
        }
      }, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default).ConfigureAwait(false);
    }
    #endregion

    #region Joystick buttons

    private void rightJoystick_BtnPressed(Object sender, BtnPressedEventArgs e) {
      Utils45.LogFunctionCall(this);

      // The left and right handlers make the same call, so the core receives the buttons and the
      // pressed flag but not which joystick sent them.
      this.coreCondorSigma.SimulateJoystickButtonPressOrRelease(e.Btns, e.Pressed);
    }

    private void leftJoystick_BtnPressed(Object sender, BtnPressedEventArgs e) {
      Utils45.LogFunctionCall(this);

      this.coreCondorSigma.SimulateJoystickButtonPressOrRelease(e.Btns, e.Pressed);
    }

    #endregion
  }
}
