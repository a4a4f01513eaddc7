using System.Windows;
using System.Windows.Controls;

namespace WELRORA.SharedClasses
{
  public partial class UserControlPositionWithEnabledAxes : UserControl
  {
    /// <summary>
    /// Registered with a default of true, so it stays true until a caller or binding sets it to
    /// false.
    /// </summary>
    public bool DisplayAdvanced
    {
      get { return (bool)GetValue(DisplayAdvancedProperty); }
      set { SetValue(DisplayAdvancedProperty, value); }
    }

    public UserControlPositionWithEnabledAxes()
    {
      InitializeComponent();
    }

    // Using a DependencyProperty as the backing store for DisplayAdvanced.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty DisplayAdvancedProperty =
        DependencyProperty.Register("DisplayAdvanced", typeof(bool), typeof(UserControlPositionWithEnabledAxes), new UIPropertyMetadata(true)); 
  }
}
