/*
 * Holds the default tuning values for the auto-adjustable workholder: three absolute move
 * positions, the allowed strip size range, the vacuum table size, and the timeouts and wait times
 * for each gripper, cylinder and vacuum step. The workholder configuration model builds its
 * initial Settings JSON from a fresh instance of this class through JObject.FromObject, so the
 * initializers below are exactly what a new configuration holds. Every setter goes through
 * SetProperty from BindableBase, so each change is handled the same way. Nothing here calls
 * hardware; the class only stores values.
 */
using WELRORA.MoveApi;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.ApplicationService.Models
{
    /// <summary>
    /// The field initializers are the defaults. A new instance, or the JSON serialized from one,
    /// carries these numbers until a setter or the stored configuration replaces them.
    /// </summary>
    public class AutoAdjustableWorkholderSettings: BindableBase
    {
        /// <summary>
        /// Starts as true, so a fresh configuration is handled as first-time usage until something
        /// sets it to false.
        /// </summary>
        private bool _isFirstTimeUsage = true;
        /// <summary>
        /// Each of the three positions gets its own PositionWithEnabledAxes instance with the same
        /// flags: X and Y enabled, concentricity correction off and the virtual P axis switched
        /// off. Because they are separate objects, editing one position never changes the others.
        /// Members not set here keep the defaults of PositionWithEnabledAxes.
        /// </summary>
        private PositionWithEnabledAxes _absPositionFoilHome = new PositionWithEnabledAxes
        {
            MoveX = true,
            MoveY = true,
            ApplyConcentricityCorrection = false,
            SwitchOffVirtualPAxis = true
        };
        private PositionWithEnabledAxes _absPositionStripLoad = new PositionWithEnabledAxes
        {
            MoveX = true,
            MoveY = true,
            ApplyConcentricityCorrection = false,
            SwitchOffVirtualPAxis = true
        };
        private PositionWithEnabledAxes _absPositionStripUnload = new PositionWithEnabledAxes
        {
            MoveX = true,
            MoveY = true,
            ApplyConcentricityCorrection = false,
            SwitchOffVirtualPAxis = true
        };
        /// <summary>
        /// The strip limits form min/max pairs: length 0.140 to 0.240 and width 0.025 to 0.100. The
        /// maximums equal the vacuum table size, 0.240 by 0.100. The setters store any value as
        /// given, so this class does not keep min at or below max.
        /// </summary>
        private double _maxAllowedStripLength = 0.240;
        private double _minAllowedStripWidth = 0.025;
        private double _minAllowedStripLength = 0.140;
        private double _maxAllowedStripWidth = 0.100;
        /// <summary>
        /// Table length and width use the same scale as the strip limits above, which is why the
        /// default maximum strip size matches them one for one.
        /// </summary>
        private double _vacuumTableLength = 0.240;
        private double _vacuumTableWidth = 0.100;
        /// <summary>
        /// All timing values are doubles on one shared scale. Each Timeout field is larger than the
        /// WaitTime field for the same cylinder, for example 10.0 against 1.0 for the adjusting
        /// cylinder moving up.
        /// </summary>
        private double _stripDetectionTimeout = 1.0;
        private double _gripperOpenTimeout = 2.5;
        private double _gripperOpenWaitTime = 0.5;
        private double _gripperCloseWaitTime = 1.5;
        private double _adjustingCylinderDownTimeout = 2.5;
        private double _adjustingCylinderUpTimeout = 10.0;
        private double _adjustingCylinderUpWaitTime = 1.0;
        private double _maskAdjustingPosOkTimeout = 10.0;
        private double _vacuumFoilReleaseWaitTime = 1.0;
        private double _vacuumFoilOnWaitTime = 1.0;
        private double _foilHomeCylinderOffWaitTime = 1.0;
        private double _positionCylinderOpenTimeout = 3.0;
        private double _positionCylinderCloseWaitTime = 2.0;
        private double _xCylinderLoadPosTimeout = 10.0;
        private double _xCylinderWorkPosWaitTime = 2.0;

        /// <summary>
        /// Indicates if the action should be handled as the first time usage
        /// </summary>
        public bool IsFirstTimeUsage
        {
            get => _isFirstTimeUsage;
            set => SetProperty(ref _isFirstTimeUsage, value);
        }
        /// <summary>
        /// The setter replaces the whole position object. Changing a member such as MoveX on the
        /// instance this getter returns does not pass through SetProperty.
        /// </summary>
        public PositionWithEnabledAxes AbsPositionFoilHome
        {
            get => _absPositionFoilHome;
            set => SetProperty(ref _absPositionFoilHome, value);
        }
        public PositionWithEnabledAxes AbsPositionStripLoad
        {
            get => _absPositionStripLoad;
            set => SetProperty(ref _absPositionStripLoad, value);
        }
        public PositionWithEnabledAxes AbsPositionStripUnload
        {
            get => _absPositionStripUnload;
            set => SetProperty(ref _absPositionStripUnload, value);
        }
        /// <summary>
        /// The four strip limit properties below are independent. Setting one does not adjust or
        /// check its partner.
        /// </summary>
        public double MaxAllowedStripLength
        {
            get => _maxAllowedStripLength;
            set => SetProperty(ref _maxAllowedStripLength, value);
        }
        public double MinAllowedStripWidth
        {
            get => _minAllowedStripWidth;
            set => SetProperty(ref _minAllowedStripWidth, value);
        }
        public double MinAllowedStripLength
        {
            get => _minAllowedStripLength;
            set => SetProperty(ref _minAllowedStripLength, value);
        }
        public double MaxAllowedStripWidth
        {
            get => _maxAllowedStripWidth;
            set => SetProperty(ref _maxAllowedStripWidth, value);
        }
        public double VacuumTableLength
        {
            get => _vacuumTableLength;
            set => SetProperty(ref _vacuumTableLength, value);
        }
        public double VacuumTableWidth
        {
            get =>_vacuumTableWidth;
            set => SetProperty(ref _vacuumTableWidth, value);
        }
        /// <summary>
        /// From here on, each property wraps one timing field declared above, with the same
        /// default.
        /// </summary>
        public double StripDetectionTimeout
        {
            get => _stripDetectionTimeout;
            set => SetProperty(ref _stripDetectionTimeout, value);
        }
        public double GripperOpenTimeout
        {
            get => _gripperOpenTimeout;
            set => SetProperty(ref _gripperOpenTimeout, value);
        }
        public double GripperOpenWaitTime
        {
            get => _gripperOpenWaitTime;
            set => SetProperty(ref _gripperOpenWaitTime, value);
        }
        public double GripperCloseWaitTime
        {
            get => _gripperCloseWaitTime;
            set => SetProperty(ref _gripperCloseWaitTime, value);
        }
        public double AdjustingCylinderDownTimeout
        {
            get => _adjustingCylinderDownTimeout;
            set => SetProperty(ref _adjustingCylinderDownTimeout, value);
        }
        public double AdjustingCylinderUpTimeout
        {
            get => _adjustingCylinderUpTimeout;
            set => SetProperty(ref _adjustingCylinderUpTimeout, value);
        }

        public double AdjustingCylinderUpWaitTime
        {
            get => _adjustingCylinderUpWaitTime;
            set => SetProperty(ref _adjustingCylinderUpWaitTime, value);
        }
        public double MaskAdjustingPosOkTimeout
        {
            get => _maskAdjustingPosOkTimeout;
            set => SetProperty(ref _maskAdjustingPosOkTimeout, value);
        }
        public double VacuumFoilReleaseWaitTime
        {
            get => _vacuumFoilReleaseWaitTime;
            set => SetProperty(ref _vacuumFoilReleaseWaitTime, value);
        }
        public double VacuumFoilOnWaitTime
        {
            get => _vacuumFoilOnWaitTime;
            set => SetProperty(ref _vacuumFoilOnWaitTime, value);
        }
        public double FoilHomeCylinderOffWaitTime
        {
            get => _foilHomeCylinderOffWaitTime;
            set => SetProperty(ref _foilHomeCylinderOffWaitTime, value);
        }
        public double PositionCylinderOpenTimeout
        {
            get => _positionCylinderOpenTimeout;
            set => SetProperty(ref _positionCylinderOpenTimeout, value);
        }
        public double PositionCylinderCloseWaitTime
        {
            get => _positionCylinderCloseWaitTime;
            set => SetProperty(ref _positionCylinderCloseWaitTime, value);
        }
        public double XCylinderLoadPosTimeout
        {
            get => _xCylinderLoadPosTimeout;
            set => SetProperty(ref _xCylinderLoadPosTimeout, value);
        }
        public double XCylinderWorkPosWaitTime
        {
            get => _xCylinderWorkPosWaitTime;
            set => SetProperty(ref _xCylinderWorkPosWaitTime, value);
        } 
    }
}
