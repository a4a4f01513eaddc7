/*
 * Describes one sensor readout window: its size in pixels, a skip factor, the share of the full
 * sensor it covers and its centred offset. The constructor derives all of these once from the
 * maximum sensor size, and GetImageFormats builds six preset windows from that maximum. The static
 * ToString renders a list of them as a text table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace WELRORA.CommonVisiosens
{
    public class ImageFormat
    {
        private readonly int maxWidth;
        private readonly int maxHeight;
        /// <summary>
        /// Changing this after construction alters only ZoomFactor; FactorX, FactorY, X and Y keep
        /// the values computed in the constructor, as they also do when WidthInPixels or
        /// HeightInPixels are set.
        /// </summary>
        public int SkipFactor;

        public bool IsSelectable { get; private set; }

        public int X { get; private set; }

        public int Y { get; private set; }

        public int WidthInPixels { get; set; }

        public int HeightInPixels { get; set; }

        public double FactorX { get; private set; }

        public double FactorY { get; private set; }

        public string FractionFieldOfView
        {
            get
            {
                // Exact double comparison; for example equal factors of 0.5 print as "0.50",
                // otherwise both print as a range.
                if (this.FactorX == this.FactorY)
                    return string.Format((IFormatProvider)CultureInfo.InvariantCulture, "{0:F2}", (object)this.FactorX);
                else
                    return string.Format((IFormatProvider)CultureInfo.InvariantCulture, "{0,5:F3}..{1,5:F3}", (object)this.FactorX, (object)this.FactorY);
            }
        }

        public string IconName { get; set; }

        public int ZoomFactor
        {
            get
            {
                // Integer division: a skip of 1 gives 4, 2 gives 2, 4 gives 1, and a skip of 0
                // throws DivideByZeroException.
                return 4 / this.SkipFactor;
            }
        }

        public ImageFormat(int maxWidth, int maxHeight, int widthInPixels, int heightInPixels, int skipFactor)
        {
            this.maxWidth = maxWidth;
            this.maxHeight = maxHeight;
            this.WidthInPixels = widthInPixels;
            this.HeightInPixels = heightInPixels;
            this.SkipFactor = skipFactor;
            // Example with a 2592 x 1944 sensor, a 648 x 486 window and skip 2: the window covers
            // 1296 x 972 sensor pixels, FactorX is 0.5 and X is (2592 - 1296) / 2 = 648.
            this.FactorX = (double)this.SkipFactor * (double)this.WidthInPixels / (double)maxWidth;
            this.FactorY = (double)this.SkipFactor * (double)this.HeightInPixels / (double)maxHeight;
            int coveredWidth = this.SkipFactor * this.WidthInPixels;
            int coveredHeight = this.SkipFactor * this.HeightInPixels;
            this.X = (maxWidth - coveredWidth) / 2;
            this.Y = (maxHeight - coveredHeight) / 2;
            // Y is forced even by rounding odd values down; for example height 486 with skip 1 on
            // 1944 gives (1944 - 486) / 2 = 729, which becomes 728.
            if (this.Y % 2 != 1)
                return;
            --this.Y;
        }

        public override string ToString()
        {
            return string.Format("{0,5}|{1,5}|{2,-12}|{3,4}|{4,4}|{5,6}|", (object)this.WidthInPixels, (object)this.HeightInPixels, (object)this.FractionFieldOfView, (object)this.X, (object)this.Y, (object)this.SkipFactor);
        }

        public static string ToString(IEnumerable<ImageFormat> imageFormats)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("  w  |  h  |    zoom    |  x |  y | skip |");
            stringBuilder.AppendLine("-----+-----+------------+----+----+------+");
            foreach (ImageFormat imageFormat in imageFormats)
                stringBuilder.AppendLine(imageFormat.ToString());
            stringBuilder.Append("-----+-----+------------+----+----+------+");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Integer division truncates the sizes; the presets cover fractions 1, 0.5, 1, 0.25, 0.5
        /// and 1 of the sensor, and all are selectable.
        /// </summary>
        public static List<ImageFormat> GetImageFormats(int maxWidth, int maxHeight)
        {
            return new List<ImageFormat>()
            {
                new ImageFormat(maxWidth, maxHeight, maxWidth/1, maxHeight/1, 1)
                { IsSelectable = true, IconName = @"Resources\frlarge.png" },
                new ImageFormat(maxWidth, maxHeight, maxWidth/2, maxHeight/2, 1)
                { IsSelectable = true, IconName = @"Resources\hrmedium.png" },
                new ImageFormat(maxWidth, maxHeight, maxWidth/2, maxHeight/2, 2)
                { IsSelectable = true, IconName = @"Resources\hrlarge.png" },
                new ImageFormat(maxWidth, maxHeight, maxWidth/4, maxHeight/4, 1)
                { IsSelectable = true, IconName = @"Resources\lrsmall.png" },
                new ImageFormat(maxWidth, maxHeight, maxWidth/4, maxHeight/4, 2)
                { IsSelectable = true, IconName = @"Resources\lrmedium.png" },
                new ImageFormat(maxWidth, maxHeight, maxWidth/4, maxHeight/4, 4)
                { IsSelectable = true, IconName = @"Resources\lrlarge.png" }
            };
        }
    }
}
