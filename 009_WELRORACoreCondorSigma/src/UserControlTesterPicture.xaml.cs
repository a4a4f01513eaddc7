/*
 * Code-behind that only loads the tester picture layout from its XAML.
 */
using System.Windows.Controls;

namespace WELRORA.CoreCondorSigma
{
  public partial class UserControlTesterPicture : UserControl
  {
    public UserControlTesterPicture()
    {
      InitializeComponent();
    }
  }
}
