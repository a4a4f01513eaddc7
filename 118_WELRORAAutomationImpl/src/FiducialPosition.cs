using System;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged45;

namespace WELRORA.AutomationImpl
{
    /// <summary>
    /// Holds one located reference mark: its search settings, the start position found and the
    /// vectors that map sample positions to page positions.
    /// </summary>
    public class FiducialPosition : SimpleINotifyPropertyChangedImplementation
    {
        #region Members

        private WELRORA.MoveApi.Position _startPosition;

        private bool _fiducialOK;

        #endregion

        #region Properties

        /// <summary>
        /// fiducial pattern name
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// level of fiducial, from which it is located in the pattern
        /// </summary>
        public int FiducialLevel
        {
            get;
            set;
        }

        /// <summary>
        /// level of pattern from which this fiducial has been localized
        /// </summary>
        public int? PatternLevel
        {
            get;
            set;
        }

        /// <summary>
        /// fiducial level of the fiducial that needs to be found before this fiducial can be found
        /// </summary>
        public int? FiducialParent
        {
            get;
            set;
        }

        /// <summary>
        /// true if the x,y values are relative to an other fiducial
        /// </summary>
        public bool IsRelative
        {
            get;
            set;
        }

        /// <summary>
        /// the parameters that where used while searching for the fiducial
        /// </summary>
        public FiducialParameters Parameters
        {
            get;
            set;
        }

        /// <summary>
        /// startposition of fiducial
        /// </summary>
        public WELRORA.MoveApi.Position StartPosition
        {
            get
            {
                return _startPosition;
            }
            set
            {
                // Assigning null clears the position only when one is set, so repeated null
                // assignments raise no change event.
                if (value == null && _startPosition != null)
                {
                    _startPosition = null;
                    Trace.WriteLine("Start position set to null");
                    OnPropertyChanged("StartPosition");
                }
                else
                {
                    // A value equal to the current one is ignored, so listeners are notified and
                    // traced only on a real change.
                    if (value != null && !value.Equals(_startPosition))
                    {
                        _startPosition = value;
                        Trace.WriteLine(string.Format("Start position set to {0}", _startPosition));
                        OnPropertyChanged("StartPosition");
                    }
                }
            }
        }
        
        /// <summary>
        /// this object contains both the programmed coordinates and the coordinates at the moment the fiducial was found
        /// with the information of these vectors it is possible to convert a position on the substrate relative to the
        /// position in the page
        /// </summary>
        public WELRORA.AutomationImpl.ReferenceVector RotationCorrection
        {
            get;
            set;
        }

        /// <summary>
        /// boolean value which indicates if the fiducial was localized succesfully during production of the page
        /// </summary>
        public bool FiducialOk
        {
            get
            {
                return _fiducialOK;
            }
            set
            {
                // Raising the event only on a real change keeps bound views from refreshing for
                // nothing.
                if (_fiducialOK != value)
                {
                    _fiducialOK = value;
                    OnPropertyChanged("FiducialOk");
                }
            }
        }

        #endregion
    }
}
