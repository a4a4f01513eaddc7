using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged;

namespace WELRORA.SharedClasses
{
  /// <summary>
  /// Interaction logic for UserControlBaseXYVector.xaml
  /// </summary>
  public partial class UserControlBaseXYVector : UserControl
  {
    public bool IsReadOnly
    {
      get { return (bool)GetValue(IsReadOnlyProperty); }
      set { SetValue(IsReadOnlyProperty, value); }
    }

    /// <summary>
    /// No default is registered, so this is false unless a caller or binding sets it.
    /// </summary>
    public bool DisplayUnits
    {
      get { return (bool)GetValue(DisplayUnitsProperty); }
      set { SetValue(DisplayUnitsProperty, value); }
    }

    /// <summary>
    /// Reads the unit preset on every access and raises no change notification, so a bound unit
    /// label does not update when the preset changes.
    /// </summary>
    public string LengthUnit { get => UnitLengthPreset.UnitInBrackets; }

    public UserControlBaseXYVector()
    {
      InitializeComponent();
    }

    // Using a DependencyProperty as the backing store for IsReadOnlyProperty.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty IsReadOnlyProperty =
        DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(UserControlBaseXYVector), new FrameworkPropertyMetadata());

    // Using a DependencyProperty as the backing store for DisplayUnitsProperty.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty DisplayUnitsProperty =
        DependencyProperty.Register("DisplayUnits", typeof(bool), typeof(UserControlBaseXYVector), new FrameworkPropertyMetadata());
  }

}
