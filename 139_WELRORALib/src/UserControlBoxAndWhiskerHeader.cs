using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WELRORA.Lib
{
    /// <summary>
    /// The scale above the box-and-whisker rows: nrOfLines equal steps from min to max, each tick
    /// labelled with its value, the unit at the right. The rows draw their values as fractions of
    /// the same width, so min is the left edge and max the right edge.
    /// </summary>
    [ComVisible(false)]
    public class UserControlBoxAndWhiskerHeader : UserControl
    {
        private readonly Canvas canvas = new Canvas { Height = 30 };
        private double min;
        private double max;
        private int nrOfLines;
        private string unit;
        private int precision;

        public UserControlBoxAndWhiskerHeader()
        {
            Content = canvas;
            SizeChanged += (s, e) => Draw();
        }

        public void SetScale(double min, double max, int nrOfLines, string unit, int precision)
        {
            this.min = min;
            this.max = max;
            this.nrOfLines = nrOfLines;
            this.unit = unit;
            this.precision = precision;
            Draw();
        }

        private void Draw()
        {
            canvas.Children.Clear();
            if (nrOfLines <= 0)
            {
                return;
            }
            for (int i = 0; i <= nrOfLines; i++)
            {
                double x = ActualWidth * i / nrOfLines;
                canvas.Children.Add(new Line { X1 = x, X2 = x, Y1 = 20, Y2 = 30, Stroke = Brushes.Black, StrokeThickness = 1 });
                TextBlock label = new TextBlock { Text = (min + (max - min) * i / nrOfLines).ToString("F" + precision, CultureInfo.InvariantCulture) };
                Canvas.SetLeft(label, x);
                canvas.Children.Add(label);
            }
            TextBlock unitLabel = new TextBlock { Text = unit };
            Canvas.SetRight(unitLabel, 0);
            Canvas.SetTop(unitLabel, 0);
            canvas.Children.Add(unitLabel);
        }
    }
}
