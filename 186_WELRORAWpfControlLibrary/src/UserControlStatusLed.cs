/*
 * Stacks a 14-pixel ellipse and a text block side by side as the control's content. The LED's
 * state lives in three fields, and the setters of ColorOn, ColorOff and IsOn each store their
 * value and then call UpdateLed. UpdateLed repaints from all three, so the properties can be set
 * in any order.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WELRORA.Wpf.ControlLibrary
{
    /// <summary>
    /// A round LED with an optional text beside it. It shows ColorOn while IsOn is set and
    /// ColorOff otherwise.
    /// </summary>
    public class UserControlStatusLed : UserControl
    {
        private readonly Ellipse led = new Ellipse { Width = 14, Height = 14, Stroke = Brushes.DimGray, Margin = new Thickness(2) };
        private readonly TextBlock textBlock = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(2, 0, 2, 0) };
        private Color colorOn = Colors.LightGreen;
        private Color colorOff = Colors.Gray;
        private bool isOn;

        public UserControlStatusLed()
        {
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(led);
            panel.Children.Add(textBlock);
            Content = panel;
            // Paints the LED once so that it shows ColorOff (gray) before any property is set; an
            // ellipse's Fill starts null.
            UpdateLed();
        }

        public Color ColorOn
        {
            get { return colorOn; }
            set { colorOn = value; UpdateLed(); }
        }

        public Color ColorOff
        {
            get { return colorOff; }
            set { colorOff = value; UpdateLed(); }
        }

        public bool IsOn
        {
            get { return isOn; }
            set { isOn = value; UpdateLed(); }
        }

        public string Text
        {
            get { return textBlock.Text; }
            set { textBlock.Text = value; }
        }

        private void UpdateLed()
        {
            // Chooses by isOn, so changing ColorOn while the LED is off has no visible effect
            // until IsOn becomes true.
            led.Fill = new SolidColorBrush(isOn ? colorOn : colorOff);
        }
    }
}
