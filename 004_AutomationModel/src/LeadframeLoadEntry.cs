/*
 * Automation step that loads a lead frame from a magazine slot and can place it at a taught start
 * position. Execute, when moving, and Refresh write that start position and the current index X
 * into the active run settings, where the lead frame index entry reads them for its start position
 * and pitch offset. As an IAutomationEntryWithPosition it always reports that start position as
 * absolute. As IToolToCameraProvider it supplies the camera offset, preferring the offset of a
 * found fiducial.
 */
using System;
using System.Diagnostics.PerformanceData;
using System.Threading;
using System.Windows;
using System.Xml.Serialization;
using WELRORA.CondorSigma;

namespace AutomationModel
{
    [Serializable]
    public class LeadframeLoadEntry : AutomationEntry, IAutomationEntryWithPosition, IToolToCameraProvider
    {
        #region Fields

        private int _slotNr = 1;

        private bool _moveToPosition;

        private Position _LeadframeStartPosition = new Position();
        #endregion

        #region Methods

        public LeadframeLoadEntry()
        {
            CommandType = 30;
        }

        public override void Execute(bool safeZHeight = true)
        {
            var tester = GetTester();
            var settings = GetActiveRunSettings();

            var currentpos = tester.GetPosition(false);

            // The current X is kept for the first move, so only y, z and p change before loading.
            if (MoveToPosition)
            {
                var newpos = new Position
                    {
                        x = currentpos.x,
                        y = LeadframeStartPosition.y,
                        z = LeadframeStartPosition.z,
                        p = LeadframeStartPosition.p
                    };
                Services.TesterServices.GotoPosition(tester, settings, null, newpos, settings.MaxSpeed, true, false, false, true);
            }
            // Loading happens in every case; SlotNr defaults to 1.
            tester.LoadLeadFrame(SlotNr, CancellationToken.None);

            // With MoveToPosition, the index is then moved to the start X at index 0, and only
            // after that are the start position and current index X stored in the run settings.
            // Without it the settings keep their previous values.
            if (MoveToPosition)
            {
                tester.MoveIndexToTargetPosition(LeadframeStartPosition.x, 0, CancellationToken.None);
            }

            if (MoveToPosition)
            {
                settings.LeadFrameStartPosition = LeadframeStartPosition;
                settings.LeadFrameCurrentIndexX = LeadframeStartPosition.x;
            }          
        }

        public override void Refresh()
        {
            var tester = GetTester();
            var settings = GetActiveRunSettings();
            // Teaches the current tester position as the start position and publishes it to the
            // run settings at once.
            LeadframeStartPosition = tester.GetPosition(true);

            settings.LeadFrameStartPosition = LeadframeStartPosition;
            settings.LeadFrameCurrentIndexX = LeadframeStartPosition.x;
        }
      
        #endregion

        #region Properties

        [XmlIgnore]
        public override string TypeName
        {
            get
            {
                return Resources.Load_leadframe;
            }
        }

        [XmlIgnore]
        public bool SupportEditAction 
        {
            get { return true; }
        }

        [XmlIgnore]
        public bool SupportEditRefresh
        {
            get { return true; }
        }

        public int SlotNr {
            get
            {
                return _slotNr;
            }
            set
            {
                if (_slotNr != value)
                {
                    _slotNr = value;
                    OnPropertyChanged("SlotNr");
                }
            }
        }

        public bool MoveToPosition {
            get
            {
                return _moveToPosition;
            }
            set
            {
                if (_moveToPosition != value)
                {
                    _moveToPosition = value;
                    OnPropertyChanged("MoveToPosition");
                }
            }
        }

        public Position LeadframeStartPosition
        {
            get
            {
                return _LeadframeStartPosition;
            }
            set
            {
                // The setter copies x, y, z and p into the one Position instance this entry owns
                // instead of storing the given object. Null resets all four to 0, and
                // PropertyChanged is raised only when something changes.
                if (value == null)
                {
                    if (!_LeadframeStartPosition.Equals(new Position()))
                    {
                        _LeadframeStartPosition.x = 0;
                        _LeadframeStartPosition.y = 0;
                        _LeadframeStartPosition.z = 0;
                        _LeadframeStartPosition.p = 0;
                        OnPropertyChanged("LeadframeStartPosition");
                    }
                    return;
                }

                if (!value.Equals(_LeadframeStartPosition))
                {
                    _LeadframeStartPosition.x = value.x;
                    _LeadframeStartPosition.y = value.y;
                    _LeadframeStartPosition.z = value.z;
                    _LeadframeStartPosition.p = value.p;
                    OnPropertyChanged("LeadframeStartPosition");
                }
            }
        }

        #endregion

        #region publicoverride

        public override UIElement GetEditControl()
        {
            return new UserControlEditLeadframeLoadEntryParameters(this);
        }

        public override string ToString()
        {
            return string.Format("Leadframe load entry, Slot Nr. : {0}, Lead frame start position: {1}",
                                 SlotNr, LeadframeStartPosition);
        }
#endregion
        #region IAutomationEntryWithPosition
        /// <summary>
        /// Always absolute. In IndexedAutomationEntryContainer.PrepareContainer this entry
        /// therefore ends a top-level sibling scan, while the nested scan passes over it.
        /// </summary>
        public void GetPosition(out Position position, out bool isrelative)
        {
            position = LeadframeStartPosition;
            isrelative = false;
        }
        public void GetAbsolutePosition(out Position position)
        {
            position = LeadframeStartPosition;
        }
        /// <summary>
        /// Ignored: the position is always reported as absolute.
        /// </summary>
        public void SetIsRelative(bool isrelative)
        {

        }

        public void SetPosition(Position position, bool isrelative)
        {
            // isrelative is ignored; the position goes through the copying property setter.
            LeadframeStartPosition = position;
        }

        public bool IsContainer()
        {
            return false;
        }
        #endregion
        #region IToolToCameraProvider
        /// <summary>
        /// Returns the tool to camera offset for the load leadframe. First its based on the container fiducial (if found).
        /// For all other cases we return the base offset.
        /// </summary>
        /// <returns></returns>
        public BasePELVILIAVector GetToolToCameraOffset(Position calcpos)
        {
            BasePELVILIAVector offset = null;

            var tester = GetTester();

            // At the tool position there is no camera offset, so null is returned.
            if (tester.IsAtToolPosition)
            {
                return null; // immediately leave is no camera
            }

            var setfiducial = FindFiducialEntry();
            if (setfiducial != null)
            {
                // The fiducial's offset is used only while the stage is at that fiducial's camera
                // position. Otherwise, or when it yields null, the tester's sensor-specific offset
                // for the current stage position is used.
                if (tester.CurrentStagePosition == setfiducial.FiducialCameraPosition)
                {
                    offset = setfiducial.GetToolToCameraOffset(calcpos);
                }
            }

            if (offset == null)
                offset = tester.GetSensorSpecificOffsetFromToolToCameraAccurate(tester.CurrentStagePosition, calcpos, true);

            return offset;
        }
        #endregion
    }
}
