/*
 * Code-behind for the rotation buttons and the up/down buttons. Each click raises ArrowBtnPressed
 * with the matching ArrowButtons value, leaving the move to whoever subscribes. This control holds
 * no reference to CoreCondorSigma. It exposes a DisplayRotationControls dependency property that
 * defaults to true.
 */
using System;
using System.Windows.Controls;
using System.Windows;

using WELRORA.EasyJoysticks;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma {
  /// <summary>
  /// Interaction logic for UserControlZPArrows.xaml
  /// </summary>
  partial class UserControlZPArrows : UserControl {
    #region Events
    public event EventHandler<ArrowBtnPressedEventArgs> ArrowBtnPressed;
    #endregion

    #region Dependency properties
    /// <summary>
    /// Registered with a default of true, so the value is true unless a setter, style or binding
    /// changes it.
    /// </summary>
    public static readonly DependencyProperty DisplayRotationControlsProperty = DependencyProperty.Register("DisplayRotationControls", typeof(Boolean), typeof(UserControlZPArrows), new UIPropertyMetadata(true));
    /// <summary>
    /// The wrapper only calls GetValue and SetValue, because bindings and styles set the dependency
    /// property without going through it.
    /// </summary>
    public Boolean DisplayRotationControls {
      get {
        return (Boolean)GetValue(DisplayRotationControlsProperty);
      }
      set {
        SetValue(DisplayRotationControlsProperty, value);
      }
    }
    #endregion

    #region Constructor
    public UserControlZPArrows() {
      this.InitializeComponent();
    }
    #endregion

    #region Arrow Button Click
    #region Rotation
    private void btnMoveCCW_Click(Object sender, RoutedEventArgs e) {
      this.safeArrowBtn_Click(ArrowButtons.CCW);
    }

    private void btnMoveCW_Click(Object sender, RoutedEventArgs e) {
      this.safeArrowBtn_Click(ArrowButtons.CW);
    }
    #endregion

    #region Up/Down
    private void btnMoveUp_Click(Object sender, RoutedEventArgs e) {
      this.safeArrowBtn_Click(ArrowButtons.Up);
    }

    private void btnMoveDown_Click(Object sender, RoutedEventArgs e) {
      this.safeArrowBtn_Click(ArrowButtons.Down);
    }
    #endregion

    private void safeArrowBtn_Click(ArrowButtons arrowBtns) {
      // Logs the type name, the calling click handler's name and the button, such as
      // UserControlZPArrows.btnMoveCW_Click(CW).
      Utils.OperatorLogSend(String.Format("{0}.{1}({2})", this.GetType().Name, Utils45.GetNameOfCallingFunction(), arrowBtns));
      try {
        // Does nothing when no one has subscribed; synchronous subscriber exceptions are caught
        // and handled below.
        this.ArrowBtnPressed?.Invoke(this, new ArrowBtnPressedEventArgs(arrowBtns));
      }
      catch (Exception ex) {
        ex.HandleException();
      }
    }
    #endregion
  }
}
