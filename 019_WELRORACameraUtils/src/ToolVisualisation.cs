using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.CameraUtils
{
    /// <summary>
    /// Builds WPF overlay shapes sized from a tool's physical width and depth and the camera field
    /// of view; all methods are stateless apart from the shared fill brush.
    /// </summary>
    public static class ToolVisualisation
    {

        /// <summary>
        /// Only tool names "Chisel" and "Hook" set a base angle; any other name starts from 0 and
        /// only the two 180 degree adjustments apply.
        /// </summary>
        public static double ConvertHalconAngleToCanvasAngle(ITool tool, double halconAngle, double testDistance, bool testDirectionBlue, bool clockwise)
        {

            double overlayAngle = 0;



            if (tool.Name.Equals("Chisel"))
            {
                // The canvas angle runs the opposite way to the image analysis angle, so a chisel
                // only needs the sign flipped. Example: an analysis angle of 30 gives -30.
                overlayAngle = -halconAngle;
            }
            else if (tool.Name.Equals("Hook"))
            {
                if (clockwise)
                {
                    // A hook's arrow lies at a right angle to the analysed angle, on the side
                    // given by the rotation direction. Example: clockwise with an analysis angle
                    // of 10 gives -100, counter-clockwise gives 80.
                    overlayAngle = -90 - halconAngle;
                }
                else
                {
                    overlayAngle = 90 - halconAngle;
                }
            }

            // Both 180 degree flips are independent, so a blue direction with a negative distance
            // cancels out to the base angle. The result is not wrapped into any range and can fall
            // outside -180 to 180.
            if(testDirectionBlue)
                overlayAngle = overlayAngle + 180;

            if (testDistance < 0)
                overlayAngle = overlayAngle - 180;

            return overlayAngle;
        }




        /// <summary>
        /// Shared by every tool outline: blue at alpha 32 of 255, so the camera image shows through
        /// the tool area.
        /// </summary>
        private static readonly Brush toolFill = new SolidColorBrush(Color.FromArgb(32, 0, 0, 255));

        /// <summary>
        /// Gets a visual representation of a tool
        /// </summary>
        /// <param name="tool">The tool to visualise</param>
        /// <param name="overlaySize">The size of the overlay on which the visualisation will appear</param>
        /// <param name="fov">The field of view of the camera</param>
        /// <returns></returns>
        public static List<UIElement> GetTool(ITool tool, Size overlaySize, Point fov, Brush color, double scale = 1.0)
        {
            // A zero field of view would divide by zero in the pixel scaling below, so nothing is
            // drawn. Callers must handle a null return, which also comes from an unknown or null
            // tool.
            if (fov.X == 0 || fov.Y == 0)
                return null;

            switch (tool?.Name)
            {
                case "Chisel":
                    return GetChisel(tool, overlaySize, fov, scale, color);
                case "Hook":
                    return GetHook(tool, overlaySize, fov, scale, color);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Creates a visualisation of the Hook tool
        /// </summary>
        /// <param name="tool">The tool to visualise</param>
        /// <param name="overlaySize">The size of the overlay on which the visualisation will appear</param>
        /// <param name="fov">The field of view of the camera</param>
        /// <param name="scale">A scaling factor</param>
        /// <returns>A visual representation of the Hook tool</returns>
        private static List<UIElement> GetHook(ITool tool, Size overlaySize, Point fov, double scale, Brush color)
        {
            // StrokeThickness is rounded so that a scale of 1 gives a 3 pixel outline; a scale
            // below about 0.17 rounds to 0 and draws no outline.
            var hookGraphic = new Path
            {
                Fill = toolFill,
                StrokeThickness = Math.Round(3 * scale),
                Stroke = color
            };

            var centreMarkerCentre = new Point(overlaySize.Width / 2, overlaySize.Height / 2);
            // Millimetres to pixels: the tool size over the field of view times the overlay size.
            // The extra 2 pixels make the hook outline slightly larger than the tool. Example:
            // width 2 over field of view 10 on a 500 pixel overlay gives 100 + 2 = 102.
            var diameter = Math.Round(tool.Width / fov.X * overlaySize.Width + 2);
            var length = Math.Round(tool.Depth / fov.Y * overlaySize.Height + 2);

            var pf = new PathFigure
            {
                StartPoint = new Point(centreMarkerCentre.X - diameter / 2, centreMarkerCentre.Y)
            };
            // A clockwise half circle from left to right bulges upwards on a y-down canvas,
            // forming the rounded top of the hook above the overlay centre.
            pf.Segments.Add(new ArcSegment
            {
                Point = new Point(centreMarkerCentre.X + diameter / 2, centreMarkerCentre.Y),
                Size = new Size(diameter/2, diameter/2),
                SweepDirection = SweepDirection.Clockwise
            });
            // The straight sides go down from the centre line; subtracting the radius and 2 makes
            // the total drawn height from arc top to bottom about equal to length minus 2.
            pf.Segments.Add(new LineSegment
            {
                Point = new Point(centreMarkerCentre.X + diameter / 2, centreMarkerCentre.Y + length-diameter/2-2)
            });
            pf.Segments.Add(new LineSegment
            {
                Point = new Point(centreMarkerCentre.X - diameter / 2, centreMarkerCentre.Y + length - diameter/2-2)
            });
            // Returns to the start so the outline is closed without relying on IsClosed.
            pf.Segments.Add(new LineSegment
            {
                Point = new Point(centreMarkerCentre.X - diameter / 2, centreMarkerCentre.Y)
            });

            var pathGeometry = new PathGeometry();
            pathGeometry.Figures.Add(pf);
            hookGraphic.Data = pathGeometry;
            return new List<UIElement>() { hookGraphic };
        }

        /// <summary>
        /// Creates a visualisation of the Chisel tool
        /// </summary>
        /// <param name="tool">The tool to visualise</param>
        /// <param name="overlaySize">The size of the overlay on which the visualisation will appear</param>
        /// <param name="fov">The field of view of the camera</param>
        /// <param name="scale">A scaling factor</param>
        /// <returns>A visual representation of the Chisel tool</returns>
        private static List<UIElement> GetChisel(ITool tool, Size overlaySize, Point fov, double scale, Brush color)
        {
            var chiselGraphic = new Rectangle
            {
                Fill = toolFill,
                Stroke = color,
                StrokeThickness = Math.Round(3 * scale),
                Width = Math.Round(tool.Width / fov.X * overlaySize.Width),
                Height = Math.Round(tool.Depth / fov.Y * overlaySize.Height)
            };

            // A tool that rounds to zero pixels in either direction gives no chisel at all, rather
            // than an empty rectangle.
            if (chiselGraphic.Width == 0 || chiselGraphic.Height == 0)
                return null;

            // Centres the chisel horizontally and puts its bottom edge on the overlay centre line;
            // the margin parts go through ValidateThicknessComponent before use as a Thickness.
            chiselGraphic.Margin = new Thickness((WpfControlExtensions.ValidateThicknessComponent(Math.Round(overlaySize.Width / 2 - chiselGraphic.Width / 2))),
                (WpfControlExtensions.ValidateThicknessComponent(Math.Round(overlaySize.Height / 2 - chiselGraphic.Height))), 0, 0);

            // The target line is drawn at two thirds of the chisel height from its top, in
            // absolute canvas coordinates matching the rectangle's margin.
            var targetLine = new Line
            {
                X1 = Math.Round(chiselGraphic.Margin.Left),
                X2 = Math.Round(chiselGraphic.Margin.Left + chiselGraphic.Width),
                Y1 = Math.Round(chiselGraphic.Margin.Top + (2 * chiselGraphic.Height / 3)),
                Y2 = Math.Round(chiselGraphic.Margin.Top + (2 * chiselGraphic.Height / 3)),
                Stroke = chiselGraphic.Stroke,
                StrokeThickness = chiselGraphic.StrokeThickness
            };
            return new List<UIElement>() { chiselGraphic, targetLine };
        }

        /// <summary>
        /// Gets a visual representation of the tools expected motion along the test direction
        /// </summary>
        /// <param name="tool">ITool parameters for the currently engaged tool</param>
        /// <param name="cameraSize">Size of the camera's overlay</param>
        /// <param name="fov">Field of view of the camera</param>
        /// <param name="testDistance">Physical size of the motion</param>
        /// <param name="clockWiseHookRotation">Is the hook tool's rotation clockwise? CCW = false</param>
        /// <param name="color">Colour of the arrow</param>
        /// <param name="strokeThickness">Drawn thickness of the arrow</param>
        /// <returns></returns>
        public static List<UIElement> GetTestDirectionArrow(ITool tool, Size cameraSize, Point fov, double testDistance, bool clockWiseHookRotation, Brush color, double strokeThickness = 2)
        {
            var uiElements = new List<UIElement>();
            // Only the size of the movement is drawn here; its sign is applied as a 180 degree
            // turn by ConvertHalconAngleToCanvasAngle.
            testDistance = Math.Abs(testDistance);
            switch (tool?.Name)
            {
                case "Chisel":
                    return GetChiselTestDirectionArrow(tool, cameraSize, fov, testDistance, color, strokeThickness);
                case "Hook":
                    return GetHookTestDirectionArrow(cameraSize, fov, testDistance, clockWiseHookRotation, color, strokeThickness);
                default:
                    // Unlike GetTool, an unknown or null tool gives an empty list here, not null.
                    return uiElements;
            }
        }

        /// <summary>
        /// Draws an arrow showing the chisel tool's motion in the test direction
        /// </summary>
        /// <param name="tool">The tool to visualise</param>
        /// <param name="cameraSize">The size of the overlay on which the visualisation will appear</param>
        /// <param name="fov">The field of view of the camera</param>
        /// <param name="testDistance">The intended distance the tool will move in the test direction</param>
        /// <returns>A visual representation of the tool's test direction</returns>
        private static List<UIElement> GetChiselTestDirectionArrow(ITool tool, Size cameraSize, Point fov, double testDistance, Brush color, double strokeThickness)
        {
            var uiElements = new List<UIElement>();
            var chiselWidthInPixels = Math.Round(tool.Width / fov.X * cameraSize.Width);
            var toolDepthInPixels = Math.Round(tool.Depth / fov.Y * cameraSize.Height);
            // The displacement is scaled with the horizontal field of view even though the chisel
            // arrow is vertical, so it matches the hook arrow's scale.
            var displacementInPixels = Math.Round(testDistance / fov.X * cameraSize.Width);

            // These repeat the placement in GetChisel so the arrow starts at the middle of the
            // chisel's bottom edge.
            var left = WpfControlExtensions.ValidateThicknessComponent(Math.Round(cameraSize.Width / 2 - chiselWidthInPixels / 2));
            var top = WpfControlExtensions.ValidateThicknessComponent(Math.Round(cameraSize.Height / 2 - toolDepthInPixels));

            Path arrow = GetArrow(new Line()
            {
                X1 = Math.Round(left + chiselWidthInPixels / 2),
                Y1 = Math.Round(top + toolDepthInPixels),
                X2 = Math.Round(left + chiselWidthInPixels / 2),
                Y2 = Math.Round(top + toolDepthInPixels + displacementInPixels)
            }, strokeThickness, color, Brushes.Black);

            uiElements.Add(arrow);

            return uiElements;
        }


        /// <summary>
        /// Draws an arrow showing the hook tool's motion in the test direction
        /// </summary>
        /// <param name="cameraSize">The size of the overlay on which the visualisation will appear</param>
        /// <param name="fov">The field of view of the camera</param>
        /// <param name="testDistance">The intended distance the tool will move in the test direction</param>
        /// <param name="clockWiseHookRotation">Whether to visualise rotating the hook clockwise or counter clockwise</param>
        /// <returns>A visual representation of the tool's test direction</returns>
        public static List<UIElement> GetHookTestDirectionArrow(Size cameraSize, Point fov, double testDistance, bool clockWiseHookRotation, Brush color, double strokeThickness)
        {
            var uiElements = new List<UIElement>();

            Point centreMarkerCentre = new Point(cameraSize.Width / 2, cameraSize.Height / 2);

            // A zero field of view here is not checked and gives an infinite or undefined pixel
            // length.
            var displacementInPixels = Math.Round(testDistance / fov.X * cameraSize.Width);

            Path arrow = GetArrow(new Line()
            {
                X1 = centreMarkerCentre.X,
                Y1 = centreMarkerCentre.Y,
                X2 = clockWiseHookRotation ? Math.Round(centreMarkerCentre.X - displacementInPixels) : Math.Round(centreMarkerCentre.X + displacementInPixels),
                Y2 = centreMarkerCentre.Y
            }, strokeThickness, color, Brushes.Black);

            uiElements.Add(arrow);

            return uiElements;
        }

        /// <summary>
        /// Builds one closed outline for a shaft arrow: the shaft is arrowWidth wide and the head
        /// is twice arrowWidth wide and twice arrowWidth long. Example: arrowWidth 2 gives a 4 by 4
        /// head on a 2 pixel shaft.
        /// </summary>
        private static Path GetArrow(Line arrowLine, double arrowWidth, Brush fillColor, Brush borderColor)
        {

            const double arrowLength = 2d;
            const double arrowHeadDistance = 2d;

            // A zero-length line, for example a testDistance of 0, makes the direction below
            // divide by zero and every point becomes NaN.
            double strokeHeight = arrowLength * arrowWidth;
            double arrowHeadLength = arrowHeadDistance * arrowWidth;

            //vector in direction of line
            var unitVector = new Point { X = arrowLine.X2 - arrowLine.X1, Y = arrowLine.Y2 - arrowLine.Y1 };

            //length of line
            double unitVectorLengthSquaredFromOrigin = Math.Sqrt(unitVector.X * unitVector.X + unitVector.Y * unitVector.Y);

            //scale to unit vector
            var scaledUnitVector = new Point(unitVector.X / unitVectorLengthSquaredFromOrigin, unitVector.Y / unitVectorLengthSquaredFromOrigin);

            //unit vectors 90 degrees to (direction of line, in direction away from the arrow head)
            var perpendicular = new Point(scaledUnitVector.Y, -scaledUnitVector.X);
            // The two perpendiculars give the left and right sides of the shaft and head around
            // the line.
            var minusPerpendicular = new Point(-scaledUnitVector.Y, scaledUnitVector.X);

            //point where the arrow head base intersects the line
            var headCenter = new Point(arrowLine.X2 - scaledUnitVector.X * arrowHeadLength, arrowLine.Y2 - scaledUnitVector.Y * arrowHeadLength);

            //base of arrow head
            var headExtent1 = new Point(headCenter.X + perpendicular.X * (strokeHeight / 2), headCenter.Y + perpendicular.Y * (strokeHeight / 2));
            var headExtent2 = new Point(headCenter.X + minusPerpendicular.X * (strokeHeight / 2), headCenter.Y + minusPerpendicular.Y * (strokeHeight / 2));

            //tip of the arrow head
            var headTip = new Point(arrowLine.X2, arrowLine.Y2);

            //base of the line
            var lineExtent1 = new Point(arrowLine.X1 + perpendicular.X * (arrowWidth / 2), arrowLine.Y1 + perpendicular.Y * (arrowWidth / 2));
            var lineExtent2 = new Point(arrowLine.X1 + minusPerpendicular.X * (arrowWidth / 2), arrowLine.Y1 + minusPerpendicular.Y * (arrowWidth / 2));

            //line in direct towards the head
            var lineToHead1 = new Point(headCenter.X + minusPerpendicular.X * (arrowWidth / 2), headCenter.Y + minusPerpendicular.Y * (arrowWidth / 2));
            var lineToHead2 = new Point(headCenter.X + perpendicular.X * (arrowWidth / 2), headCenter.Y + perpendicular.Y * (arrowWidth / 2));

            var pathArrow = new Path
            {
                Fill = fillColor,
                StrokeThickness = 1,
                Stroke = borderColor
            };
            // The outline runs across the shaft base, up one side, out to one head corner, to the
            // tip, to the other corner and back down the other side, so the figure does not cross
            // itself and fills as one shape.
            var pf = new PathFigure
            {
                StartPoint = lineExtent1
            };
            pf.Segments.Add(new LineSegment
            {
                Point = lineExtent2
            });

            pf.Segments.Add(new LineSegment
            {
                Point = lineToHead1
            });


            pf.Segments.Add(new LineSegment
            {
                Point = headExtent2
            });
            pf.Segments.Add(new LineSegment
            {
                Point = headTip
            });
            pf.Segments.Add(new LineSegment
            {
                Point = headExtent1
            });
            pf.Segments.Add(new LineSegment
            {
                Point = lineToHead2
            });

            pf.Segments.Add(new LineSegment
            {
                Point = lineExtent1
            });

            var pathGeometry = new PathGeometry();
            pathGeometry.Figures.Add(pf);
            pathArrow.Data = pathGeometry;
            return pathArrow;
        }

    }
}
