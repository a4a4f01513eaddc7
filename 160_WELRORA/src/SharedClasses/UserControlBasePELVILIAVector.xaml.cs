using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged;

namespace WELRORA.SharedClasses
{
  /// <summary>
  /// Interaction logic for UserControlBasePELVILIAVector.xaml
  /// </summary>
  public partial class UserControlBasePELVILIAVector : UserControl
  {
    /// <summary>
    /// Bindings, styles and XAML set IsReadOnlyProperty directly and skip this wrapper, so keep the
    /// wrapper to the plain GetValue and SetValue calls.
    /// </summary>
    public bool IsReadOnly
    {
      get { return (bool)GetValue(IsReadOnlyProperty); }
      set { SetValue(IsReadOnlyProperty, value); }
    }

    /// <summary>
    /// Reads the unit preset on every access but raises no change notification, so a binding shows
    /// the unit that was current when it was evaluated.
    /// </summary>
    public string LengthUnit { get => UnitLengthPreset.UnitInBrackets; }

    public UserControlBasePELVILIAVector()
    {
      InitializeComponent();
    }

    // Using a DependencyProperty as the backing store for IsReadOnlyProperty.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool),
            typeof(UserControlBasePELVILIAVector), new FrameworkPropertyMetadata(null));
  }

}
