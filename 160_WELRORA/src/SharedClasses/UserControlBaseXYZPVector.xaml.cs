using System.Windows;
using System.Windows.Controls;

namespace WELRORA.SharedClasses
{
  /// <summary>
  /// Interaction logic for UserControlBaseXYZPVector.xaml
  /// </summary>
  public partial class UserControlBaseXYZPVector : UserControl
  {
    /// <summary>
    /// The registered metadata gives no default, so WPF uses false until a caller or binding sets
    /// it.
    /// </summary>
    public bool IsReadOnly
    {
      get { return (bool)GetValue(IsReadOnlyProperty); }
      set { SetValue(IsReadOnlyProperty, value); }
    }

    public UserControlBaseXYZPVector()
    {
      InitializeComponent();
    }

    // Using a DependencyProperty as the backing store for IsReadOnlyProperty.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool),
            typeof(UserControlBaseXYZPVector), new FrameworkPropertyMetadata());
  }

}
