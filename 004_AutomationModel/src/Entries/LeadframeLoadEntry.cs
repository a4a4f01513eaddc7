/*
 * Loads one leadframe from a magazine slot and can then move the index stage to a stored start
 * position. On execution the substrate is loaded from the chosen slot. If MoveToPosition is set,
 * the stage moves to the start x, and the start and current index x are written into the active
 * run settings, where LeadframeIndexEntry reads them. The slot is SlotNr unless
 * SetRemotelyControlledSlotNumbers has switched the entry to remote control. Refresh captures the
 * current stage position as the new start and seeds the run settings in the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged45;

namespace AutomationModel.Entries
{
    [Serializable]
    public class LeadframeLoadEntry : AutomationEntry, IAutomationEntryWithPosition, IToolToCameraProvider, IRemoteControlledLeadframeLoadEntry
    {
        [XmlIgnore]
        public override string TypeName
        {
            get { return Resources.Load_leadframe; }
        }

        [XmlIgnore]
        public override bool SupportEditAction
        {
            get { return true; }
        }

        [XmlIgnore]
        public override bool SupportEditRefresh
        {
            get { return true; }
        }

        /// <summary>
        /// Slot numbers start at 1. This is the slot used when the entry is not under remote
        /// control.
        /// </summary>
        private int _slotNr = 1;
        public int SlotNr
        {
            get { return _slotNr; }
            set
            {
                if (_slotNr != value)
                {
                    _slotNr = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool _moveToPosition = false;
        public bool MoveToPosition
        {
            get { return _moveToPosition; }
            set
            {
                if (_moveToPosition != value)
                {
                    _moveToPosition = value;
                    OnPropertyChanged();
                }
            }
        }


        /// <summary>
        /// This instance is never replaced. The setter copies the components into it, so anything
        /// holding the reference, such as runSettings.LeadFrameStartPosition, sees later changes.
        /// </summary>
        private Position _LeadframeStartPosition = new Position();
        public Position LeadframeStartPosition
        {
            get
            {
                return _LeadframeStartPosition;
            }
            set
            {
                // A null value resets every component to 0. The notification is raised only if the
                // position was not already all zero.
                if (value == null)
                {
                    if (!_LeadframeStartPosition.Equals(new Position()))
                    {
                        _LeadframeStartPosition.x = 0;
                        _LeadframeStartPosition.y = 0;
                        _LeadframeStartPosition.z = 0;
                        _LeadframeStartPosition.p = 0;
                        OnPropertyChanged();
                    }
                }
                else
                {
                    if (!value.Equals(_LeadframeStartPosition))
                    {
                        _LeadframeStartPosition.x = value.x;
                        _LeadframeStartPosition.y = value.y;
                        _LeadframeStartPosition.z = value.z;
                        _LeadframeStartPosition.p = value.p;
                        OnPropertyChanged();
                    }
                }
            }
        }

        public LeadframeLoadEntry() // Parameterless constructor needed, so the class can be serialized to (and deserialized from) xml
        {
            // Tags the entry with the load-leadframe command type from ENAutomationCommandTypes.
            CommandType = (byte)ENAutomationCommandTypes.LoadLeadframe;
        }
        public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            var tester = GetTester();
            // Once remote control is set, the slot given by the host replaces the configured
            // SlotNr.
            int slotToUse = _underRemoteControl ? _remoteSlotNr : SlotNr;
            RunSettings runSettings = GetActiveRunSettings();
            tester.Loader.LoadSubstrate(slotToUse, false, runSettings.CancellationToken);
            // The stage is moved only when MoveToPosition is set. After the move, the start and
            // the current index x are equal, so LeadframeIndexEntry.GetOffset gives a pitch of 0
            // until an index step changes the current x.
            if (MoveToPosition)
            {
                tester.LeadframeLoadingAlgorithm.MoveIndexToTargetPosition(LeadframeStartPosition.x, 0, runSettings.CancellationToken);
                runSettings.LeadFrameStartPosition = LeadframeStartPosition;
                runSettings.LeadFrameCurrentIndexX = LeadframeStartPosition.x;
            }

            return Task.CompletedTask;
        }
        public override PositionWithIsRelative CalculatePosition(PositionWithIsRelative poswithisrelative, FiducialPosition fiducialposition, Position calculatedstartpos)
        {
            // The stored start is passed as an absolute position. The fiducial and calculated
            // start arguments are not used.
            return AutomationModel.Helpers.CalculateMoveHelpersForAutomationEntries.CalculateMovementPosition(poswithisrelative, new PositionWithIsRelative(LeadframeStartPosition, false, false), null, null);
        }


        public override void Refresh(IndexedAutomationEntry indexedEntry)
        {
            Position position = GetTester().GetPosition(true, true);
            // With EasyAutomation enabled, z is replaced by its alignment height, so only x, y and
            // p come from the stage.
            if (Parent.EasyAutomation.IsEnabled)
            {
                position.z = Parent.EasyAutomation.AlignmentHeight;
            }
            LeadframeStartPosition = position;
            var runSettings = GetActiveRunSettings();
            // This seeds the run settings exactly as ExecuteAsync does after a move, so index
            // entries work from the refreshed start.
            runSettings.LeadFrameStartPosition = LeadframeStartPosition;
            runSettings.LeadFrameCurrentIndexX = LeadframeStartPosition.x;
        }

        public override string ToString()
        {
            int slot = _underRemoteControl ? _remoteSlotNr : SlotNr;
            return $"Leadframe load entry, Slot Nr. : {slot}, Lead frame start position: {EasyAutomationPosition()}";
        }

        #region IAutomationEntryWithPosition

        public void GetPosition(out Position position, out bool isrelative)
        {
            position = LeadframeStartPosition;
            isrelative = false;
        }
        /// <summary>
        /// Does nothing, because the start position is always absolute.
        /// </summary>
        public void SetIsRelative(bool isrelative)
        {
        }

        public bool CanCalculatePosition()
        {
            return false;
        }

        public void SetPosition(Position position, bool isrelative)
        {
            LeadframeStartPosition = position;
        }

        #endregion

        #region IAmContainer

        public bool IsContainer()
        {
            return false;
        }
        #endregion

        #region IToolToCameraProvider

        /// <summary>
        /// Gives the tool-to-camera offset for the current stage position. At the tool position it
        /// returns null. When the stage is at the fiducial entry's camera position, that entry
        /// computes the offset. Otherwise the tester's sensor-specific accurate offset is used.
        /// </summary>
        public BasePELVILIAVector GetToolToCameraOffset(Position calcpos)
        {
            ITester tester = GetTester();
            if (tester.IsAtToolPosition)
			{
                //When the stages are at tool-position, the offset between tool and camera has no meaning, so return null
				return null;
			}

            SetFiducialEntry fiducialEntry = FindFiducialEntry();
            if (fiducialEntry != null && tester.CurrentStagePosition == fiducialEntry.FiducialCameraPosition)
            {
                return fiducialEntry.GetToolToCameraOffset(calcpos);
            }
            else
            {
                return tester.GetSensorSpecificOffsetFromToolToCameraAccurate(tester.CurrentStagePosition, calcpos, true);
            }
        }
        #endregion


        #region IRemoteControlledLeadframeLoadEntry
        /// <summary>
        /// Both fields are set only by SetRemotelyControlledSlotNumbers and are never reset here,
        /// so remote control stays on for the life of the instance.
        /// </summary>
        private bool _underRemoteControl;
        private int _remoteSlotNr;


        public void SetRemotelyControlledSlotNumbers(IEnumerable<int> slotNumbers)
        {
            Utils45.LogFunctionCall($"{nameof(slotNumbers)}: {string.Join(", ", slotNumbers)}");
            _underRemoteControl = true;
            // Only the first slot number is used. First throws InvalidOperationException when the
            // sequence is empty. The sequence is also enumerated twice, once by Join and once by
            // First.
            _remoteSlotNr = slotNumbers.First();
        }

        #endregion IRemoteControlledLeadframeLoadEntry
    }
}
