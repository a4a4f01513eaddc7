using System.Windows.Controls;

namespace WELRORA.Mock.Camera.Views
{
  /// <summary>
  /// Interaction logic for UserControlCameraParameters.xaml
  /// </summary>
  public partial class UserControlCameraParameters : UserControl
  {
    /// <summary>
    /// Expects a MockCameraApi as DataContext, which GetUIElementCameraParameters sets.
    /// </summary>
    public UserControlCameraParameters()
    {
      InitializeComponent();
    }
  }
}
