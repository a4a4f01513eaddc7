using System.Linq;
using System.Text;
using WELRORA.UtilsManaged45;

namespace WELRORA.ImageProcessing.Models
{
    /// <summary>
    /// ImageProcessingCommand used to set the colors used in creating images with regions and circles and lines.
    /// </summary>
    public class SetColorImageProcessingCommand : BaseImageProcessingCommand
    {
        #region Fields
        /// <summary>
        /// Color used to create regions in the resulting image with regions and circles and lines.
        /// </summary>
        ENColors _regionColor= ENColors.magenta;
        /// <summary>
        /// Color used to create circles in the resulting image with regions and circles and lines.
        /// </summary>
        ENColors _circleColor= ENColors.cyan;
        /// <summary>
        /// Color used to create lines in the resulting image with regions and circles and lines.
        /// </summary>
        ENColors _lineColor=ENColors.red;
        /// <summary>
        /// Color used to create remembered regions in the resulting image with regions and circles and lines.
        /// </summary>
        ENColors _remberedColor= ENColors.blue;
        #endregion
        #region Properties
        /// <summary>
        /// Color used to create regions in the resulting image with regions and circles and lines.
        /// </summary>
        public ENColors RegionColor
        {
            get
            {
                return _regionColor;
            }
            set
            {
                if (_regionColor != value)
                {
                    _regionColor = value;
                    OnPropertyChanged("RegionColor");
                }
            }
        }
        /// <summary>
        /// Color used to create circles in the resulting image with regions and circles and lines.
        /// </summary>
        public ENColors CircleColor
        {
            get
            {
                return _circleColor;
            }
            set
            {
                if (_circleColor != value)
                {
                    _circleColor = value;
                    OnPropertyChanged("CircleColor");
                }
            }
        }
        /// <summary>
        /// Color used to create lines in the resulting image with regions and circles and lines.
        /// </summary>
        public ENColors LineColor
        {
            get
            {
                return _lineColor;
            }
            set
            {
                if (_lineColor != value)
                {
                    _lineColor = value;
                    OnPropertyChanged("LineColor");
                }
            }
        }
        /// <summary>
        /// Color used to create remembered regions in the resulting image with regions and circles and lines.
        /// </summary>
        public ENColors RememberedColor
        {
            get
            {
                return _remberedColor;
            }
            set
            {
                if (_remberedColor != value)
                {
                    _remberedColor = value;
                    OnPropertyChanged("RememberedColor");
                }
            }
        }
        #endregion
        #region Routines
        /// <summary>
        /// Returns a string that describes this instance.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The four parts are joined without separators.
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("Region color={0}", RegionColor));
            sb.Append(string.Format("Circle color={0}", CircleColor));
            sb.Append(string.Format("Line color={0}", LineColor));
            sb.Append(string.Format("Remembered color={0}", RememberedColor));
            return sb.ToString();
        }
        #endregion
    }
}
