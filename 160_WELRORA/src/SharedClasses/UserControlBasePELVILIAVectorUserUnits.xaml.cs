using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged;

namespace WELRORA.SharedClasses
{
  /// <summary>
  /// Interaction logic for UserControlBasePELVILIAVectorUserUnits.xaml
  /// </summary>
  public partial class UserControlBasePELVILIAVectorUserUnits : UserControl
  {
    public UserControlBasePELVILIAVectorUserUnits()
    {
      InitializeComponent();
      // Must follow InitializeComponent, which assigns textUnitLength. The unit text is written
      // once here and does not follow later changes of the preset.
      SetUnit();
    }

    /// <summary>
    /// No default is registered, so this is false unless set; bindings bypass this wrapper.
    /// </summary>
    public bool IsReadOnly
    {
      get { return (bool)GetValue(IsReadOnlyProperty); }
      set { SetValue(IsReadOnlyProperty, value); }
    }

    private void SetUnit()
    {
      textUnitLength.Text = UnitLengthPreset.Unit;
    }

    // Using a DependencyProperty as the backing store for IsReadOnlyProperty.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty IsReadOnlyProperty =
    DependencyProperty.Register("IsReadOnly", typeof(bool),
    typeof(UserControlBasePELVILIAVectorUserUnits), new FrameworkPropertyMetadata());
  }

}
