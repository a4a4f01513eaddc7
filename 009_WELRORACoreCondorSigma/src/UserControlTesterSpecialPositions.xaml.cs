/*
 * Code-behind that only loads the special positions layout from its XAML markup.
 */
using System.Windows.Controls;

namespace WELRORA.CoreCondorSigma
{
  internal partial class UserControlTesterSpecialPositions : UserControl
  {
    internal UserControlTesterSpecialPositions()
    {
      InitializeComponent();
    }
  }
}
