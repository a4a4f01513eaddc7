/*
 * WPF user control defined in XAML. Its constructor fills the length and angle unit labels once
 * from the global unit presets, and the control also exposes an IsReadOnly dependency property.
 */
using WELRORA.UtilsManaged;

namespace WELRORA.SharedClasses
{
  /// <summary>
  /// Interaction logic for UserControlBaseXYZPVectorUserUnits.xaml
  /// </summary>
  public partial class UserControlBaseXYZPVectorUserUnits : System.Windows.Controls.UserControl
  {
    #region Constructors
    public UserControlBaseXYZPVectorUserUnits()
    {
      this.InitializeComponent();
      // Must follow InitializeComponent, because the unit text blocks exist only after that call.
      // The labels are not refreshed later if the presets change.
      this.SetUnit();
    }

    #endregion // Constructors
    #region Methods

    void SetUnit()
    {
      this.textUnitLength.Text = WELRORA.UtilsManaged.UnitLengthPreset.Unit;
      this.textUnitAngle.Text = WELRORA.UtilsManaged.UnitAnglePreset.Unit;
    }
    #endregion Methods
    #region Properties

    // -- IsReadOnly --
    public bool IsReadOnly { get { return (bool)this.GetValue(IsReadOnlyProperty); } set { this.SetValue(IsReadOnlyProperty, value); } }
    public static readonly System.Windows.DependencyProperty IsReadOnlyProperty
        = System.Windows.DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(UserControlBaseXYZPVectorUserUnits),
            new System.Windows.FrameworkPropertyMetadata(null));

    #endregion // Properties
  }
}
