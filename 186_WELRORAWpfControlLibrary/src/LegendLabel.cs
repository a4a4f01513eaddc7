/*
 * Builds a horizontal StackPanel with a 10×10 coloured square and a text block. Both properties
 * read and write those children directly, so the panel keeps no state of its own. DrawLegend
 * creates one per labelled value type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WELRORA.Wpf.ControlLibrary
{
    /// <summary>
    /// A legend entry: a small square in labelColor followed by labelText.
    /// </summary>
    public class LegendLabel : StackPanel
    {
        private readonly Rectangle colorBox = new Rectangle { Width = 10, Height = 10, Margin = new Thickness(4, 0, 2, 0) };
        private readonly TextBlock textBlock = new TextBlock { Margin = new Thickness(0, 0, 6, 0) };

        public LegendLabel()
        {
            Orientation = Orientation.Horizontal;
            Children.Add(colorBox);
            Children.Add(textBlock);
        }

        public string labelText
        {
            get { return textBlock.Text; }
            set { textBlock.Text = value; }
        }

        public Color labelColor
        {
            // An unset Fill is null, so this returns Transparent until a colour has been assigned.
            get { return (colorBox.Fill as SolidColorBrush)?.Color ?? Colors.Transparent; }
            set { colorBox.Fill = new SolidColorBrush(value); }
        }
    }
}
