using WELRORA.UtilsManaged45;

namespace WELRORA.ImageProcessing.Models
{
    /// <summary>
    /// Image processing command to resize the current image processing region, not a remebered region.
    /// </summary>
    public class ResizeRegionImageProcessingCommand : BaseImageProcessingCommand
    {
        #region Fields
        /// <summary>
        /// Target size in pixels, applied to the current region only, not to remembered regions.
        /// </summary>
        double _width;
        double _height;
        #endregion
        #region properties
        /// <summary>
        /// Width to set the region to.
        /// </summary>
        public double Width
        {
            get
            {
                return _width;
            }
            set
            {
                if (_width != value)
                {
                    _width = value;
                    OnPropertyChanged("Width");
                }
            }
        }
        /// <summary>
        /// Height to set the region to.
        /// </summary>
        public double Height
        {
            get
            {
                return _height;
            }
            set
            {
                if (_height != value)
                {
                    _height = value;
                    OnPropertyChanged("Height");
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
            // Uses the current culture, so the decimal separator follows the machine's settings.
            return string.Format("Resize region to a width of {0} pixels and a height of {1} pixels.", Width, Height);
        }
        #endregion
    }
}
