/*
 * Matrix entry that steps a loaded lead frame through its index positions, one column per repeat.
 * SetCurrentRepeatNr maps the 1-based repeat number to a prepared location, moves to safe Z height
 * and then to that index, and records the reached X in the run settings. GetOffset turns the
 * difference between that X and the lead frame start X into a pitch offset. The start position
 * comes from the run settings filled when the lead frame is loaded, so setting it on this entry
 * has no effect.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Xml.Serialization;

using WELRORA.CondorSigma;

namespace AutomationModel
{
    [Serializable]
    public class LeadframeIndexEntry : MatrixEntry
    {
        #region Fields
        private int _rows = 1;
        private int _index;
        private int _location;
        private double? _positionOfRightEdgeOfLeadframe;

        #endregion

        #region Methods

        /// <summary>
        /// This function moves the index to the given index and sets the leadframe start position X correspondingly
        /// </summary>
        /// <param name="index"></param>
        private void MoveToIndex(int index)
        {
            var tester = GetTester();
            var settings = GetActiveRunSettings();
            _index = index;

            // The target is given as the start X plus an index number. Afterwards the X actually
            // reached is read back and stored, so GetOffset works from the real position.
            tester.MoveIndexToTargetPosition(settings.LeadFrameStartPosition.x, _index, CancellationToken.None);

            settings.LeadFrameCurrentIndexX = tester.GetPosition(true).x;
        }

        /// <summary>
        /// This function executes all fiducial entries that are placed in the cell, but not those in subcontainers
        /// </summary>
        /// <param name="safeZHeight"></param>
        private void ExecuteFiducialEntriesInCell(bool safeZHeight)
        {
            // Runs ExecFiducial on each SetFiducialEntry that GetEntriesOfType returns, in that
            // order.
            var fiducials = this.GetEntriesOfType<SetFiducialEntry>();
            foreach (var cur in fiducials)
            {
                cur.ExecFiducial(safeZHeight);
            }
        }

        #endregion

        #region Properties

        [XmlIgnore]
        public override string TypeName
        {
            get
            {
                return Resources.Leadframe_index;
            }
        }


        /// <summary>
        /// This property holds the right edge of the lead frame as it was determined when the lead frame index was executed.
        /// </summary>
        [XmlIgnore]
        public double? PositionOfRightEdgeOfLeadframe
        {
            get
            {
                return this._positionOfRightEdgeOfLeadframe;
            }
            set
            {
                if (this._positionOfRightEdgeOfLeadframe != value)
                {
                    this._positionOfRightEdgeOfLeadframe = value;
                    OnPropertyChanged("PositionOfRightEdgeOfLeadframe");
                }
            }
        }

        public override int Rows
        {
            get
            {
                return _rows;
            }
            set
            {
                // Any value written is discarded; the row count stays 1.
                _rows = 1;
            }
        }

        public override int Columns
        {
            get
            {
                var tester = GetTester();
                // Without a tester or lead frame handling module, 10 columns are reported;
                // otherwise the count comes from the tester.
                if (tester == null || tester.LeadframeHandlingModule == null)
                {
                    return 10;
                }
                return tester.GetNumberOfElementsInARow();
            }
            set
            {
                // doesnt work for this entry, leadframe only contains 1 column, columns are to be retreived dynamically 
            }
        }
        #endregion

        #region Public methods
        public override Position GetStartPosition()
        {
            var settings = GetActiveRunSettings();
            GetTester();
            // Throws when no lead frame start position is known. The settings position is stored
            // through base.SetStartPosition, because this class's own override ignores every
            // value.
            if (settings.LeadFrameStartPosition == null)
            {
                throw new RunAutomationException("No start position found, make sure to first load the lead frame!", AutomationApplicationErrors.LeadframeNotLoaded);
            }

            base.SetStartPosition(settings.LeadFrameStartPosition);
            return base.GetStartPosition();
        }

        /// <summary>
        /// This is left empty for this entry, because the POSITION of the leadframe is already defined by the LoadLeadframe entry, thus it makes no sense to redefine that position again
        /// </summary>
        /// <param name="position"></param>
        public override void SetStartPosition(Position position)
        {
            return;
        }

        public override Position GetOffset()
        {
            var settings = GetActiveRunSettings();
            if (settings != null)
            {
                // The offset is along X only: e.g. start X 100 and current index X 112.5 give an
                // offset of (12.5, 0, 0, 0).
                double pitch = settings.LeadFrameCurrentIndexX - settings.LeadFrameStartPosition.x;
                SetLogAutomationMessage(string.Format("Lead frame index: {0}, description {1}, active index {2}, current pitch {3}", Name, Description, CurrentActiveColumn, pitch));
                return new Position { x = pitch, y = 0, z = 0, p = 0 };
            }
            // Null when no run settings are active.
            return null;
        }

        public override string ToString()
        {
            return string.Format("Leadframe index entry, Maximum index: {0}",
                                 Columns);
        }

        #endregion


        public override UIElement GetEditControl()
        {
            // The pattern editor and the lead frame index editor are placed side by side, the
            // first at a fixed width of 600.
            var stack = new StackPanel();
            stack.Orientation = Orientation.Horizontal;
            var upe = new UserControlEditPattern(this as AutomationEntry);
            if (upe != null)
            {
                upe.Width = 600;
                stack.Children.Add(upe);
                stack.Children.Add(new UserControlEditLeadframeIndex { DataContext = this });
                return stack;
            }
            return null;
        }
        #region IRepeatedEntry
        public override string SetCurrentRepeatNr(int repeatNr)
        {
            // Repeat numbers are 1-based and locations 0-based: repeat 1 uses locations[0].
            this._location = repeatNr - 1;
            var settings = GetActiveRunSettings();
            var tester = GetTester();

            var locations = this.PrepareLocations(settings.Cancellation, false);
            // A cancelled location preparation returns null before any movement.
            if (settings.Cancellation.IsCancellationRequested)
            {
                return null;
            }

            // A repeat beyond the prepared locations, or a null location, returns null without
            // moving.
            if (locations != null && locations.Count > _location)
            {
                var location = locations[_location];
                if (location != null)
                {
                    // The move to safe Z height comes before the index move, and the active cell
                    // is then set to column location.X, row 0.
                    Services.TesterServices.GotoSafeZHeight(tester, settings);

                    MoveToIndex(location.X);
                    SetCurrentActiveCell(location.X, 0);

                    // The reported index is 1-based, one more than CurrentActiveColumn.
                    return string.Format("Leadframe: ({0}, {1}), Current index: {2}", Name, Description, 1 + CurrentActiveColumn);
                }
            }
            return null;
        }
        #endregion
    }
}
