/*
 * Builds the WPF shapes that outline the current tool over the camera image, centred on the
 * overlay. Tool width and depth are converted from field-of-view units to pixels as tool size /
 * fov * camera pixels. GetHook returns one closed path: a half-circle cap on top of a rectangle.
 * GetChisel returns a rectangle plus a line across it. Both share one semi-transparent blue fill
 * and a yellow stroke.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;
using Rectangle = System.Windows.Shapes.Rectangle;
using Size = System.Windows.Size;

namespace AutomationModel.ViewModels
{
    public static class ToolOverlayHelper
    {
        /// <summary>
        /// Alpha 32 of 255 keeps the fill faint so the camera image stays visible through the tool
        /// outline.
        /// </summary>
        private readonly static Brush toolFill = new SolidColorBrush(Color.FromArgb(32, 0, 0, 255));
        private readonly static Brush toolStroke = Brushes.Yellow;
        public static List<UIElement> GetHook(ITool tool, Size overlaySize, Size cameraSize, Point fov)
        {
            Path hook = new Path
            {
                Fill = toolFill,
                StrokeThickness = 3,
                Stroke = toolStroke
            };

            Point center = new Point(overlaySize.Width / 2, overlaySize.Height / 2);
            // Example: Width 0.5, fov.X 2 and camera width 400 give 0.5 / 2 * 400 + 2 = 102
            // pixels; the 2 extra pixels widen the outline slightly beyond the tool.
            double toolWidthpixels = tool.Width / fov.X * cameraSize.Width + 2;
            double toolDepthpixels = tool.Depth / fov.Y * cameraSize.Height + 2;
            var pf = new PathFigure
            {
                StartPoint = new Point(center.X - toolWidthpixels / 2, center.Y)
            };
            // Going clockwise from the left point to the right point with radius half the width
            // draws the upper half-circle, with its flat side on the overlay's centre line.
            pf.Segments.Add(new ArcSegment { Point = new Point(center.X + toolWidthpixels / 2, center.Y), Size = new Size(toolWidthpixels / 2, toolWidthpixels / 2), SweepDirection = SweepDirection.Clockwise });
            // The "- 2" cancels the padding added to the depth, so the straight sides reach
            // exactly the unpadded depth below the centre line.
            pf.Segments.Add(new LineSegment(new Point(center.X + toolWidthpixels / 2, center.Y + toolDepthpixels - 2), true));
            pf.Segments.Add(new LineSegment(new Point(center.X - toolWidthpixels / 2, center.Y + toolDepthpixels - 2), true));
            pf.Segments.Add(new LineSegment(new Point(center.X - toolWidthpixels / 2, center.Y), true));
            var pg = new PathGeometry();
            pg.Figures.Add(pf);
            hook.Data = pg;
            return new List<UIElement> { hook };
        }

        public static List<UIElement> GetChisel(ITool tool, Size overlaySize, Size cameraSize, Point fov)
        {
            Rectangle chisel = new Rectangle
            {
                Fill = toolFill,
                Stroke = toolStroke,
                StrokeThickness = 3,
                Width = tool.Width / fov.X * cameraSize.Width,//pixels
                Height = tool.Depth / fov.Y * cameraSize.Height,//pixels
            };
            // Centres the rectangle horizontally and puts its bottom edge on the overlay's
            // vertical centre, so the chisel hangs above the centre point.
            chisel.Margin = new Thickness(overlaySize.Width / 2 - chisel.Width / 2, overlaySize.Height / 2 - chisel.Height, 0, 0);
            // The line spans the rectangle's full width, two thirds of the way down; with a height
            // of 90 pixels it sits 60 pixels below the top, 30 above the centre.
            Line tipline = new Line
            {
                X1 = chisel.Margin.Left,
                X2 = chisel.Margin.Left + chisel.Width,
                Y1 = chisel.Margin.Top + (2 * chisel.Height / 3),
                Y2 = chisel.Margin.Top + (2 * chisel.Height / 3),
                Stroke = chisel.Stroke,
                StrokeThickness = chisel.StrokeThickness
            };
            return new List<UIElement> { chisel, tipline };
        }
    }
}
