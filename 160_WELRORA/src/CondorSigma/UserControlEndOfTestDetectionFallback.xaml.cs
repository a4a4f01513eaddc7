using System.Windows.Controls;
using System.Windows.Data;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Editor of the fallback end-of-test detection: the force drop that ends the test, in the
    /// user's force unit, and whether the surface is cleaned afterwards.
    /// </summary>
    public partial class UserControlEndOfTestDetectionFallback : UserControl
    {
        public UserControlEndOfTestDetectionFallback(EndOfTestDetectionFallback endOfTestDetectionFallback)
        {
            InitializeComponent();
            DataContext = endOfTestDetectionFallback;
            textForceUnit.Text = UnitForcePreset.UnitInBrackets;
            textForceDifference.SetBinding(TextBox.TextProperty, new Binding(nameof(EndOfTestDetectionFallback.ForceDifference)) { Converter = new FormatterForceToUserPreference() });
        }
    }
}
