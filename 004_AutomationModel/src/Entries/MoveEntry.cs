/*
 * A single stage move step in an automation. It holds a taught MovePosition, either absolute or
 * relative to the preceding position, and moves the tester there with options for speed, spread
 * and homing the p axis. CalculatePosition passes the position into the shared movement
 * calculation. ExecuteAsync resolves the absolute target for the current indexed entry and drives
 * the tester, and Refresh re-teaches the position from where the tool currently is. SetPosition
 * and Refresh keep MovePositionForCalculations equal to MovePosition.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Markup;
using WELRORA.SharedClasses;
using WELRORA.MoveApi;
using AutomationModel.Helpers;
using AutomationModel.Services;
using System.Threading.Tasks;

namespace AutomationModel.Entries
{
    [Serializable]
    public class MoveEntry : AutomationEntry, IAutomationEntryWithPosition, IToolToCameraProvider
    {
        private bool _IsRelativeMove;
        private bool _Spread;
        private bool _HomePAxis;
        private string _Name;

        [XmlIgnore]
        public override string TypeName { get { return Resources.Move; } }

        [XmlIgnore]
        public override bool SupportEditAction => true;

        [XmlIgnore]
        public override bool SupportEditRefresh => true;

        public bool IsRelativeMove
        {
            get { return _IsRelativeMove; }
            set
            {
                if (_IsRelativeMove != value)
                {
                    _IsRelativeMove = value;
                    OnPropertyChanged("IsRelativeMove");
                }
            }
        }

        public bool HighSpeedMove
        {
            get
            {
                return _HighSpeedMove;
            }
            set
            {
                if (_HighSpeedMove != value)
                {
                    _HighSpeedMove = value;
                    OnPropertyChanged("HighSpeedMove");
                }
            }
        }
        /// <summary>
        /// Defaults to true, so a new move runs at the run settings' MaxSpeed until it is switched
        /// to LowSpeed.
        /// </summary>
        private bool _HighSpeedMove = true;

        public bool Spread
        {
            get { return _Spread; }
            set
            {
                if (_Spread != value)
                {
                    _Spread = value;
                    OnPropertyChanged("Spread");
                }
            }
        }

        public bool HomePAxis
        {
            get { return _HomePAxis; }
            set
            {
                if (_HomePAxis != value)
                {
                    _HomePAxis = value;
                    OnPropertyChanged("HomePAxis");
                }
            }
        }

        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public MoveEntry() { CommandType = (byte)ENAutomationCommandTypes.Move; }

        public override void Refresh(IndexedAutomationEntry indexedEntry)
        {
            // The indexed entry must be set for RefreshPosition to look back over preceding
            // entries, and it is cleared at the end.
            SetIndexedAutomationEntry(indexedEntry);

            Position currentToolPosition = GetToolPosition();
            if (currentToolPosition != null)
            {
                if (IsRelativeMove)
                {
                    // refresh the postion by looking at previous indexedentries relative movements. 
                    Position relmove = CalculateMoveHelpersForIndexedItems.RefreshPosition(
                        indexedEntry, currentToolPosition);
                    // A relative move keeps its stored displacement and adds the correction
                    // derived from the preceding entries; an absolute move takes the tool position
                    // directly.
                    if (relmove != null)
                        MovePosition = Position.Add(MovePosition, relmove);
                }
                else
                    // refresh   determined by comparing with preceding indexed entries moves. 
                    MovePosition = currentToolPosition;
                // Keeps the calculation copy in step, so later position calculations use the
                // refreshed value.
                MovePositionForCalculations = MovePosition;
            }
            ClearIndexedAutomationEntry();
        }
        #region Execute move functionality

        public override PositionWithIsRelative CalculatePosition(PositionWithIsRelative poswithisrelative, FiducialPosition fiducialposition,
                                                                  Position calculatedstartpos)
        {
            // The stored position and its relative flag go to the shared helper; the fiducial
            // position and calculated start position are passed through unchanged.
            return CalculateMoveHelpersForAutomationEntries.CalculateMovementPosition(
                poswithisrelative,
                new PositionWithIsRelative(MovePosition, IsRelativeMove),
                fiducialposition,
                calculatedstartpos);
        }

        public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight, bool error = false)
        {
            // Set before CalculateMove, which derives the absolute target from the indexed entry;
            // it is cleared before returning.
            SetIndexedAutomationEntry(indexedentry);

            var tester = GetTester();
            var rs = GetActiveRunSettings();

            SetLogAutomationMessage(string.Format("Moving from stage position {0} to tool position", tester.CurrentStagePosition));

            Parent.ToToolStagePosition(false);

            Position absolutecalcpos = CalculateMoveHelpersForIndexedItems.CalculateMove(indexedentry, false);
            // A null target means no move is made, but the indexed entry is still cleared.
            if (absolutecalcpos != null)
            {
                // The target goes through the alignment-height adjustment before the move;
                // MoveWithOffsetEntry's ExecuteAsync does not do this step.
                absolutecalcpos = EasyAutomationAlignmentHeightPosition(absolutecalcpos);

                // Speed comes from the run settings, MaxSpeed when HighSpeedMove is set and
                // LowSpeed otherwise; useSafeZHeight, Spread and HomePAxis are passed through.
                TesterServices.GotoPosition(
                        tester,
                        rs,
                        Parent.EasyAutomation,
                        this,
                        absolutecalcpos,
                        
                        HighSpeedMove ? rs.MaxSpeed : rs.LowSpeed, useSafeZHeight, Spread, HomePAxis);
            }

            ClearIndexedAutomationEntry();
            return Task.CompletedTask;
        }
        #endregion

        #region AutomationEntry implementation
        public void GetPosition(out Position position, out bool isrelative)
        {
            position = MovePosition;
            isrelative = IsRelativeMove;
        }

        public void SetIsRelative(bool isrelative)
        {
            IsRelativeMove = isrelative;
        }

        public bool CanCalculatePosition()
        {
            return true;
        }

        public void SetPosition(Position position, bool isrelative)
        {
            MovePosition = position;
            IsRelativeMove = isrelative;
            // Updates the calculation copy as well, so the new position is used by calculations at
            // once; GetPosition reports MovePosition.
            MovePositionForCalculations = position;
        }

        public bool IsContainer()
        {
            return false;
        }

        public BasePELVILIAVector GetToolToCameraOffset(Position calcpos)
        {
            var tester = GetTester();

            // Returns null at tool position. Otherwise a fiducial entry found at its camera
            // position supplies the offset, and failing that the tester computes it.
            if (tester.IsAtToolPosition) // shortcut if already at tool position the toolToCameraOffset is always zero
                return null;

            // if this matrix starts with a fiducial entry, and we are at the fiducial, then ..
            SetFiducialEntry fle = FindFiducialEntry();
            if (fle != null && tester.CurrentStagePosition == fle.FiducialCameraPosition)
                // this call to a level below the car park level might be too heavy, but I think the 
                // fiducial is better placed within the automation than determining the offset at run time
                // and adjusting the tool height based on it.
                return fle.GetToolToCameraOffset(calcpos);

            return tester.GetSensorSpecificOffsetFromToolToCameraAccurate(tester.CurrentStagePosition, calcpos, true);
        }
        #endregion
        
        public string Parameters()
        {
            // Shared by this class's ToString and MoveWithOffsetEntry's ToString; the position
            // text comes from EasyAutomationPosition.
            return string.Format("Relative: {0}, High speed: {1}, Pos: {2}, Spread: {3}, Home p-axis {4}",
                                 IsRelativeMove, HighSpeedMove, EasyAutomationPosition(), Spread, HomePAxis);
        }

        public override string ToString()
        {
            return "Move entry, " + Parameters();
        }
    }
}
