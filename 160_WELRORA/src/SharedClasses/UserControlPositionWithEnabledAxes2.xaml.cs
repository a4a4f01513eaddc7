using System.Windows;
using System.Windows.Controls;

namespace WELRORA.SharedClasses
{
  public partial class UserControlPositionWithEnabledAxes2 : UserControl
  {
    /// <summary>
    /// Bindings and styles set IsReadOnlyProperty directly without calling this wrapper, so keep it
    /// free of extra logic.
    /// </summary>
    public bool IsReadOnly
    {
      get { return (bool)GetValue(IsReadOnlyProperty); }
      set { SetValue(IsReadOnlyProperty, value); }
    }

    public UserControlPositionWithEnabledAxes2()
    {
      InitializeComponent();
    }

    // Using a DependencyProperty as the backing store for IsReadOnly.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty IsReadOnlyProperty =
        DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(UserControlPositionWithEnabledAxes2), new FrameworkPropertyMetadata(null));
  }
}
