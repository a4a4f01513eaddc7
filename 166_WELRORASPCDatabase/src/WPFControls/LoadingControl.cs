using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WELRORA.SigmaCommon.WPFControls
{
    /// <summary>
    /// Covers a list while it is being filled: a grey veil with a "Loading..." text.
    /// </summary>
    public class LoadingControl : UserControl
    {
        public LoadingControl()
        {
            Background = new SolidColorBrush(Color.FromArgb(0x80, 0xFF, 0xFF, 0xFF));
            Content = new TextBlock
            {
                Text = "Loading...",
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
        }
    }
}
