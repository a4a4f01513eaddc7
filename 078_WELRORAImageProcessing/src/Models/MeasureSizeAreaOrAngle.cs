using System;
using WELRORA.UtilsManaged45;

namespace WELRORA.ImageProcessing.Models
{
    /// <summary>
    /// ImageProcessingCommand used in measuring the width, height and area of a region.
    /// </summary>
    public class MeasureSizeAreaOrAngle : BaseImageProcessingCommand
    {
        #region Fields
        /// <summary>
        /// Use the rembered regions, if true, else use the active image processing region.
        /// </summary>
        bool _useRememberedRegions;
        /// <summary>
        /// Source region.
        /// </summary>
        Guid? _source;
        /// <summary>
        /// Measure the area.
        /// </summary>
        bool _measureArea;
        /// <summary>
        /// Measure the width.
        /// </summary>
        bool _measureWidth;
        /// <summary>
        /// Measure the height.
        /// </summary>
        bool _measureHeight;
        /// <summary>
        /// Measure the angle.
        /// </summary>
        bool _measureAngle;
        /// <summary>
        /// Label of this measurement.
        /// </summary>
        string _label;
        /// <summary>
        /// Backs the Combine property; the shown code gives no further meaning to it.
        /// </summary>
        bool _combine;
        #endregion
        #region Properties
        /// <summary>
        /// Use the rembered regions, if true, else use the active image processing region.
        /// </summary>
        public bool UseRememberedRegions
        {
            // When false, Source is not needed because the active image processing region is
            // measured.
            get
            {
                return _useRememberedRegions;
            }
            set
            {
                if (_useRememberedRegions != value)
                {
                    _useRememberedRegions = value;
                    OnPropertyChanged("UseRememberedRegions");
                }
            }
        }
        /// <summary>
        /// Guid of source region.
        /// </summary>
        public Guid? Source
        {
            // Null means no remembered region has been chosen.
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
        /// Measure the area.
        /// </summary>
        public bool MeasureArea
        {
            get
            {
                return _measureArea;
            }
            set
            {
                if (_measureArea != value)
                {
                    _measureArea = value;
                    OnPropertyChanged("MeasureArea");
                }
            }
        }
        /// <summary>
        /// Measure the width.
        /// </summary>
        public bool MeasureWidth
        {
            get
            {
                return _measureWidth;
            }
            set
            {
                if (_measureWidth != value)
                {
                    _measureWidth = value;
                    OnPropertyChanged("MeasureWidth");
                }
            }
        }
        /// <summary>
        /// Measure the height.
        /// </summary>
        public bool MeasureHeight
        {
            get
            {
                return _measureHeight;
            }
            set
            {
                if (_measureHeight != value)
                {
                    _measureHeight = value;
                    OnPropertyChanged("MeasureHeight");
                }
            }
        }
        /// <summary>
        /// Measure the angle.
        /// </summary>
        public bool MeasureAngle
        {
            get
            {
                return _measureAngle;
            }
            set
            {
                if (_measureAngle != value)
                {
                    _measureAngle = value;
                    OnPropertyChanged("MeasureAngle");
                }
            }
        }
        /// <summary>
        /// Label of this measurement.
        /// </summary>
        public string Label
        {
            // Label given to the results of this measurement.
            get
            {
                return _label;
            }
            set
            {
                if (_label != value)
                {
                    _label = value;
                    OnPropertyChanged("Label");
                }
            }
        }
        public bool Combine
        {
            get
            {
                return _combine;
            }
            set
            {
                if (_combine != value)
                {
                    _combine = value;
                    OnPropertyChanged("Combine");
                }
            }
        }
        #endregion
    }
}
