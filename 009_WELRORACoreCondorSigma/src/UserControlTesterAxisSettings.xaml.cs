/*
 * Axis settings panel: binds to the CoreCondorSigma instance and appends one settings element for
 * each linear axis, in list order.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace WELRORA.CoreCondorSigma
{
  internal partial class UserControlTesterAxisSettings : UserControl
  {
    internal UserControlTesterAxisSettings()
    {
      InitializeComponent();
    }

    internal UserControlTesterAxisSettings(CoreCondorSigma coreCondorSigma) : this()
    {
      DataContext = coreCondorSigma;
      List<BaseAxisLinear> linearAxes = coreCondorSigma.LinearAxes;
      // With no axis list, the panel keeps only its XAML content.
      if (linearAxes != null)
      {
        foreach (BaseAxisLinear axis in linearAxes)
          stackTesterAxis.Children.Add(axis.GetUiElementAxisSettings(coreCondorSigma));
      }
    }
  }
}
