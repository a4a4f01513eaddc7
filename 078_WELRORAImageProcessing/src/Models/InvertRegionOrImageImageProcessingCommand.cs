using System.Linq;
using System.Text;
using WELRORA.UtilsManaged45;

namespace WELRORA.ImageProcessing.Models
{
    /// <summary>
    /// ImageProcessingCommand used in converting the current active region into it's inverse.
    /// </summary>
    public class InvertRegionOrImageImageProcessingCommand : BaseImageProcessingCommand
    {
        #region Fields
        /// <summary>
        /// True conver image, false, convert region
        /// </summary>
        bool _image=true;
        /// <summary>
        /// True use the currently rembered region.
        /// </summary>
        bool _useCurrentlyRememberedRegion;
        #endregion

        #region Properties
        /// <summary>
        /// Invert the image instead of the region.
        /// </summary>
        public bool Image
        {
            get
            {
                // Defaults to true, so a new command inverts the image unless set otherwise.
                return _image;
            }
            set
            {
                if (_image != value)
                {
                    _image = value;
                    OnPropertyChanged("Image");
                }
            }
        }
        /// <summary>
        /// When inverting a region, then use the currently active remebered region to invert the input region.
        /// </summary>
        public bool UseCurrentlyRememberedRegion
        {
            get
            {
                return _useCurrentlyRememberedRegion;
            }
            set
            {
                if (_useCurrentlyRememberedRegion != value)
                {
                    _useCurrentlyRememberedRegion = value;
                    OnPropertyChanged("UseCurrentlyRememberedRegion");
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
            // In region mode both texts are appended without a separator, and the second text
            // appears whatever UseCurrentlyRememberedRegion holds.
            StringBuilder sb = new StringBuilder();
            if (Image)
            {
                sb.Append("Image");
            }
            else
            {
                sb.Append("Region");
                sb.Append("Use rembered region");
            }
            return sb.ToString();
        }
        #endregion
    }
}
