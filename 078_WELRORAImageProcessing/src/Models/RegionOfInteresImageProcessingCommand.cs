using System.Globalization;
using System.Text;
using WELRORA.UtilsManaged45;

namespace WELRORA.ImageProcessing.Models
{
    /// <summary>
    /// Image processing command used to define a region as input region.
    /// </summary>
    public class RegionOfInteresImageProcessingCommand : BaseImageProcessingCommand
    {
        #region Fields
        /// <summary>
        /// The corners are stored as set; no ordering such as Row1 below Row2 is enforced here.
        /// </summary>
        double _row1;
        double _col1;
        double _row2;
        double _col2;
        /// <summary>
        /// Only has an effect together with Ellipse.
        /// </summary>
        double _rotation;
        /// <summary>
        /// Defaults to true, so a new region is subtracted unless set otherwise.
        /// </summary>
        bool _subtract=true;
        bool _ellipse;
        #endregion
        #region Properties
        /// <summary>
        /// Row/Y-position of the first corner of the region.
        /// </summary>
        public double Row1
        {
            get
            {
                return _row1;
            }
            set
            {
                if (_row1 != value)
                {
                    _row1 = value;
                    OnPropertyChanged("Row1");
                }
            }
        }
        /// <summary>
        /// Column/X-Position of the first corner of the region.
        /// </summary>
        public double Col1
        {
            get
            {
                return _col1;
            }
            set
            {
                if (_col1 != value)
                {
                    _col1 = value;
                    OnPropertyChanged("Col1");
                }
            }
        }
        /// <summary>
        ///  Row/Y-position of the second corner of the region.
        /// </summary>
        public double Row2
        {
            get
            {
                return _row2;
            }
            set
            {
                if (_row2 != value)
                {
                    _row2 = value;
                    OnPropertyChanged("Row2");
                }
            }
        }
        /// <summary>
        /// Column/X-Position of the second corner of the region.
        /// </summary>
        public double Col2
        {
            get
            {
                return _col2;
            }
            set
            {
                if (_col2 != value)
                {
                    _col2 = value;
                    OnPropertyChanged("Col2");
                }
            }
        }
        /// <summary>
        /// Rotation of the region used when defining an ellips.
        /// </summary>
        public double Rotation
        {
            get
            {
                return _rotation;
            }
            set
            {
                if (_rotation != value)
                {
                    _rotation = value;
                    OnPropertyChanged("Rotation");
                }
            }
        }
        /// <summary>
        /// Should the region be subtracted when region of interest is used in combination with mulitple remembered regions, this is the default.
        /// </summary>
        public bool Subtract
        {
            get
            {
                return _subtract;
            }
            set
            {
                if (_subtract != value)
                {
                    _subtract = value;
                    OnPropertyChanged("Subtract");
                }
            }
        }
        /// <summary>
        /// Is the region an ellipse.
        /// </summary>
        public bool Ellipse
        {
            get
            {
                return _ellipse;
            }
            set
            {
                if (_ellipse != value)
                {
                    _ellipse = value;
                    OnPropertyChanged("Ellipse");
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
            StringBuilder sb = new StringBuilder();
            // InvariantCulture keeps decimals with a point, e.g. 12.5, whatever the machine's
            // culture.
            sb.Append(string.Format(CultureInfo.InvariantCulture, "Row 1={0}, col 1={1}, row 2={2}, col 2={3}, rot={4}, Ellipse={5}, subtract={6}",
                Row1, Col1, Row2, Col2, Rotation, Ellipse, Subtract));
            return sb.ToString();
        }
        #endregion
    }
}
