/*
 * Wraps one ImageFormat and the maximum field-of-view width and height to produce display texts.
 * The texts give a speed or resolution label, then either a physical size or the covered fraction.
 * Icon name and selectability pass straight through from the wrapped format.
 */
using System;
using System.Globalization;
using System.Text;

namespace WELRORA.CommonVisiosens
{
    public class SimplifiedImageFormats
    {
        private double fovWidthMax;
        private double fovHeightMax;
        private ImageFormat imageFormat;
        private const int resolutionWidth1 = 648;
        private const int resolutionWidth2 = 1296;
        private const int resolutionWidth3 = 2592;
        private const int thresholdHiRes = 972;
        private const int thresholdUltraHiRex = 1944;

        public string ResolutionIndication
        {
            get
            {
                // The thresholds lie midway between widths 648, 1296 and 2592, so for example a
                // width of 1296 returns "hi-res".
                if (this.imageFormat.WidthInPixels < 972)
                    return "fast";
                return this.imageFormat.WidthInPixels < 1944 ? "hi-res" : "ultra hi-res but slow";
            }
        }

        public string FovIndication
        {
            get
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append(this.ResolutionIndication);
                stringBuilder.Append(' ');
                // Exactly 1.0 selects the fraction text; any other value scales each factor by
                // 1000 times the maximum, so FactorX 0.5 with width 0.0018784 prints "0.9".
                if ((double)this.fovWidthMax != 1.0)
                    stringBuilder.AppendFormat("({0:F1}X{1:F1} mm)", (object)(this.imageFormat.FactorX * 1000.0 * this.fovWidthMax), (object)(this.imageFormat.FactorY * 1000.0 * this.fovHeightMax));    // FOV am Objektiv 
                else
                    stringBuilder.AppendFormat("({0}X)", (object)this.imageFormat.FractionFieldOfView);    // Zoomfaktor    
                return stringBuilder.ToString();
            }
        }

        public string FovIndicationLong
        {
            get
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append(this.ResolutionIndication);
                stringBuilder.Append(' ');
                // This branch formats with the current culture and the other with
                // InvariantCulture; the closing parenthesis of both comes from the pixel suffix
                // below.
                if ((double)this.fovWidthMax != 1.0)
                    stringBuilder.AppendFormat("({0:F1} [mm] X {1:F1} [mm]", (object)(this.imageFormat.FactorX * 1000.0 * this.fovWidthMax), (object)(this.imageFormat.FactorY * 1000.0 * this.fovHeightMax));
                else
                    stringBuilder.AppendFormat((IFormatProvider)CultureInfo.InvariantCulture, "({0} X", (object)this.imageFormat.FractionFieldOfView);
                // Always appends the pixel size, for example "hi-res (0.50 X on 1296 [pixels] X
                // 972 [pixels])".
                stringBuilder.AppendFormat(" on {0} [pixels] X {1} [pixels])", (object)this.imageFormat.WidthInPixels, (object)this.imageFormat.HeightInPixels);
                return stringBuilder.ToString();
            }
        }

        public string IconName
        {
            get
            {
                return this.imageFormat.IconName;
            }
        }

        public bool IsSelectable
        {
            get
            {
                return this.imageFormat.IsSelectable;
            }
        }

        public SimplifiedImageFormats(ImageFormat imageFormat, double fovWidthMax, double fovHeightMax)
        {
            this.fovWidthMax = fovWidthMax;
            this.fovHeightMax = fovHeightMax;
            this.imageFormat = imageFormat;
        }
    }
}
