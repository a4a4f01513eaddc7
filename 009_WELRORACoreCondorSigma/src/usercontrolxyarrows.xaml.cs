/*
 * Code-behind for four direction buttons. Each click raises ArrowBtnPressed with the matching
 * ArrowButtons value, and a subscriber such as UserControlJoysticks performs the move. The mouse
 * wheel instead changes the XY jog step size directly on the CoreCondorSigma from the DataContext.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.EasyJoysticks;

namespace WELRORA.CoreCondorSigma {
  /// <summary>
  /// Interaction logic for UserControlXYArrows.xaml
  /// </summary>
  partial class UserControlXYArrows : UserControl {
    #region Fields
    private CoreCondorSigma coreCondorSigma;
    #endregion

    #region Events
    public event EventHandler<ArrowBtnPressedEventArgs> ArrowBtnPressed;
    #endregion

    #region Constructor
    public UserControlXYArrows() {
      this.InitializeComponent();
      this.DataContextChanged += (s, e) => {
        // Only the mouse-wheel handler uses this field; the arrow buttons reach the core through
        // the event.
        this.coreCondorSigma = this.DataContext as CoreCondorSigma;
      };
    }
    #endregion
    
    #region Arrow Buttons
    private void btnMoveLeft_Click(Object sender, RoutedEventArgs e) {
      this.safeArrowBtn_Click(ArrowButtons.Left);
    }
    private void btnMoveRight_Click(Object sender, RoutedEventArgs e) {
      this.safeArrowBtn_Click(ArrowButtons.Right);
    }
    private void btnMoveBack_Click(Object sender, RoutedEventArgs e) {
      this.safeArrowBtn_Click(ArrowButtons.Back);
    }
    private void btnMoveFront_Click(Object sender, RoutedEventArgs e) {
      this.safeArrowBtn_Click(ArrowButtons.Front);
    }
    #endregion

    #region Mouse wheel
    private void ucXYArrows_MouseWheel(Object sender, MouseWheelEventArgs e) {
      Utils45.OperatorLogSend(this, "ucXYArrows_MouseWheel");
      try {
        // Delta is negated before cycling. For example, one wheel notch of +120 is passed on as
        // -120.
        Double newMoveStepValue = this.coreCondorSigma.CycleNextMoveStep(this.coreCondorSigma.JogMoveStepXY, -e.Delta);
        this.coreCondorSigma.JogMoveStepXY = newMoveStepValue;
        // Marking the event as handled, only after success, keeps the wheel from also scrolling a
        // parent element.
        e.Handled = true;
      }
      catch(Exception ex) {
        // Failures, including a missing CoreCondorSigma, are handled here and do not propagate to
        // the UI dispatcher.
        ex.HandleException();
      }
    }
    #endregion

    #region Helper methods
    private void safeArrowBtn_Click(ArrowButtons arrowBtns) {
      // Logs the control's type name, the calling click handler's name and the button, for example
      // UserControlXYArrows.btnMoveLeft_Click(Left).
      Utils.OperatorLogSend(String.Format("{0}.{1}({2})", this.GetType().Name, Utils45.GetNameOfCallingFunction(), arrowBtns));
      try {
        // With no subscriber nothing happens; exceptions thrown synchronously by a subscriber are
        // caught below.
        this.ArrowBtnPressed?.Invoke(this, new ArrowBtnPressedEventArgs(arrowBtns));
      }
      catch (Exception ex) {
        ex.HandleException();
      }
    }
    #endregion
  }
}
