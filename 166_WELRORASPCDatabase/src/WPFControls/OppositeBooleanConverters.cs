using System.Windows;
using WELRORA.UtilsManaged;

namespace WELRORA.SigmaCommon.WPFControls
{
    /// <summary>
    /// The opposite of the bound flag: true gives false, anything else true.
    /// </summary>
    public class OppositeBooleanConverter : BoolToValueConverter<bool>
    {
        public OppositeBooleanConverter() : base(false, true)
        {
        }
    }

    /// <summary>
    /// Collapses an element while the bound flag is true and shows it otherwise.
    /// </summary>
    public class OppositeBooleanVisibilityConverter : BoolToValueConverter<Visibility>
    {
        public OppositeBooleanVisibilityConverter() : base(Visibility.Collapsed, Visibility.Visible)
        {
        }
    }
}
