using System.Linq;
using System.Text;
using WELRORA.ImageProcessing.Helpers;
using WELRORA.UtilsManaged45;

namespace WELRORA.ImageProcessing.Models
{
    /// <summary>
    /// ImageProcessingCommand used to select all regions from the input region that fit in a specific minimum and maximum size, width height and/or area.
    /// </summary>
    public class RegionSelectionSizeOrArea : BaseImageProcessingCommand
    {
        #region Fields
        /// <summary>
        /// Flag to check for the width.
        /// </summary>
        bool _checkWidth;
        /// <summary>
        /// Minimum width.
        /// </summary>
        double _minWidth;
        /// <summary>
        /// Maximum width.
        /// </summary>
        double _maxWidth;
        /// <summary>
        /// Flag to check for the height.
        /// </summary>
        bool _checkHeight;
        /// <summary>
        /// Minimum height.
        /// </summary>
        double _minHeight;
        /// <summary>
        /// Maximum height.
        /// </summary>
        double _maxHeight;
        /// <summary>
        /// Flag to check for the area.
        /// </summary>
        bool _checkArea;
        /// <summary>
        /// Minimum area.
        /// </summary>
        double _minArea;
        /// <summary>
        /// Maximum area.
        /// </summary>
        double _maxArea;
        #endregion
        #region Properties
        /// <summary>
        /// Flag to check for the width.
        /// </summary>
        public bool CheckWidth
        {
            // Each check is independent; Min and Max are kept even when their check is off.
            get
            {
                return _checkWidth;
            }
            set
            {
                if (_checkWidth != value)
                {
                    _checkWidth = value;
                    OnPropertyChanged("CheckWidth");
                }
            }
        }
        /// <summary>
        /// Minimum width.
        /// </summary>
        public double MinWidth
        {
            // No ordering between minimum and maximum is enforced here.
            get
            {
                return _minWidth;
            }
            set
            {
                if (_minWidth != value)
                {
                    _minWidth = value;
                    OnPropertyChanged("MinWidth");
                }
            }
        }
        /// <summary>
        /// Maximum width.
        /// </summary>
        public double MaxWidth
        {
            get
            {
                return _maxWidth;
            }
            set
            {
                if (_maxWidth != value)
                {
                    _maxWidth = value;
                    OnPropertyChanged("MaxWidth");
                }
            }
        }
        /// <summary>
        /// Flag to check for the height.
        /// </summary>
        public bool CheckHeight
        {
            get
            {
                return _checkHeight;
            }
            set
            {
                if (_checkHeight != value)
                {
                    _checkHeight = value;
                    OnPropertyChanged("CheckHeight");
                }
            }
        }
        /// <summary>
        /// Minimum height.
        /// </summary>
        public double MinHeight
        {
            get
            {
                return _minHeight;
            }
            set
            {
                if (_minHeight != value)
                {
                    _minHeight = value;
                    OnPropertyChanged("MinHeight");
                }
            }
        }
        /// <summary>
        /// Maximum height.
        /// </summary>
        public double MaxHeight
        {
            get
            {
                return _maxHeight;
            }
            set
            {
                if (_maxHeight != value)
                {
                    _maxHeight = value;
                    OnPropertyChanged("MaxHeight");
                }
            }
        }
        /// <summary>
        /// Flag to check for the area.
        /// </summary>
        public bool CheckArea
        {
            get
            {
                return _checkArea;
            }
            set
            {
                if (_checkArea != value)
                {
                    _checkArea = value;
                    OnPropertyChanged("CheckArea");
                }
            }
        }
        /// <summary>
        /// Minimum area.
        /// </summary>
        public double MinArea
        {
            get
            {
                return _minArea;
            }
            set
            {
                if (_minArea != value)
                {
                    _minArea = value;
                    OnPropertyChanged("MinArea");
                }
            }
        }
        /// <summary>
        /// Maximum area.
        /// </summary>
        public double MaxArea
        {
            get
            {
                return _maxArea;
            }
            set
            {
                if (_maxArea != value)
                {
                    _maxArea = value;
                    OnPropertyChanged("MaxArea");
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
            // An empty string is returned when no check is enabled; the enabled parts are joined
            // without a separator.
            StringBuilder sb = new StringBuilder();

            if (CheckWidth)
            {
                // Both bounds are stated as inclusive in pixels, e.g. minimum 10 and maximum 50
                // accepts widths from 10 to 50.
                sb.Append(string.Format("Region selection size or area, width larger than or equal to {0} and smaller than or equal to {1} [pixels]", MinWidth, MaxWidth));
            }
            if (CheckHeight)
            {
                sb.Append(string.Format("Region selection size or area, height larger than or equal to {0} and smaller than or equal to {1} [pixels]", MinHeight, MaxHeight));
            }
            if (CheckArea)
            {
                sb.Append(string.Format("Region selection size or area, area larger than or equal to {0} and smaller than or equal to {1} [pixels]", MinArea, MaxArea));
            }

            return sb.ToString();
        }
        #endregion
    }
}
