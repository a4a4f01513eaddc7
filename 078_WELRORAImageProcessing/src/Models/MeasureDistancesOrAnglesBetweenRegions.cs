using WELRORA.ImageProcessing.Helpers;
using WELRORA.UtilsManaged45;
using System;
using System.Linq;

namespace WELRORA.ImageProcessing.Models
{
    /// <summary>
    /// ImageProcessingCommand used in measuring the distance between two regions.
    /// </summary>
    public class MeasureDistancesOrAnglesBetweenRegions : BaseImageProcessingCommand
    {
        #region Fields
        /// <summary>
        /// Type of distance calculation to use.
        /// </summary>
        int _typeNr= HalconHelperMethods.DistanceTypes.FirstOrDefault().TypeNr;
        /// <summary>
        /// Calculate angle?
        /// </summary>
        bool _angle;
        /// <summary>
        /// Source region.
        /// </summary>
        Guid? _source;
        /// <summary>
        /// Target region.
        /// </summary>
        Guid? _target;
        #endregion
        #region Properties
        /// <summary>
        /// Calculate the angle instead of the distance between regions.
        /// </summary>
        public bool Angle
        {
            // When true, the angle is calculated instead of a distance, so TypeNr selects the
            // distance kind only in distance mode.
            get
            {
                return _angle;
            }
            set
            {
                if (_angle != value)
                {
                    _angle = value;
                    OnPropertyChanged("Angle");
                }
            }
        }
        /// <summary>
        /// Guid of source region.
        /// </summary>
        public Guid? Source
        {
            // Null means no source region has been chosen.
            get
            {
                return _source;
            }
            set
            {
                if (_source != value)
                {
                    _source = value;
                    OnPropertyChanged("Source");
                }
            }
        }
        /// <summary>
        /// Guid of target region.
        /// </summary>
        public Guid? Target
        {
            // Null means no target region has been chosen.
            get
            {
                return _target;
            }
            set
            {
                if (_target != value)
                {
                    _target = value;
                    OnPropertyChanged("Target");
                }
            }
        }
        /// <summary>
        /// Halcon distance calculation to use.
        /// </summary>
        public int TypeNr
        {
            get
            {
                return _typeNr;
            }
            set
            {
                if (_typeNr != value)
                {
                    _typeNr = value;
                    OnPropertyChanged("TypeNr");
                }
            }
        }
        #endregion
    }
}
