/*
 * Code-behind for a WPF control whose unit labels are filled once, from the preset length, angle
 * and time units; a read-only flag lives in a dependency property.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged;

namespace WELRORA.SharedClasses
{
  public partial class UserControlVelocityXYZPUserUnits : UserControl
  {
    public bool IsReadOnly
    {
      get { return (bool)GetValue(IsReadOnlyProperty); }
      set { SetValue(IsReadOnlyProperty, value); }
    }

    public UserControlVelocityXYZPUserUnits()
    {
      InitializeComponent();
      // Must follow InitializeComponent, which creates the text blocks; this class never refreshes
      // them afterwards.
      SetUnit();
    }

    private void SetUnit()
    {
      // For example, units m and s give the label m/s.
      this.textUnitVelocity.Text = UnitLengthPreset.Unit + "/" + UnitTimePreset.Unit;
      this.textUnitAngleVelocity.Text = UnitAnglePreset.Unit + "/" + UnitTimePreset.Unit;
    }

    // Using a DependencyProperty as the backing store for IsReadOnlyProperty.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty IsReadOnlyProperty =
    DependencyProperty.Register("IsReadOnly", typeof(bool),
    typeof(UserControlVelocityXYZPUserUnits), new FrameworkPropertyMetadata());

  }
}
