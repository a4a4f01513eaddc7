/*
 * Matrix element entry whose work happens when a repeat starts, not in ExecuteAsync.
 * SetCurrentRepeatNr maps the 1-based repeat to a location from GetLocationsToTest, goes to safe Z
 * height and moves the mask over that column index, optionally aligning on the leadframe's right
 * edge first. It then marks the column active and returns a status line. Row and Description are
 * fixed, because their setters ignore the value.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Serialization;
using AutomationModel.Helpers;
using AutomationModel.Matrices;
using AutomationModel.Services;
using WELRORA.SharedClasses;

namespace AutomationModel.Entries
{
    [Serializable]
    public class UseLeadframeIndex : MatrixElementEntry
    {
        /// <summary>
        /// Zero-based position in the location list, set from the repeat number.
        /// </summary>
        private int _location = 0;
        private int _row = 1;
        private bool _performAlignment = true;

        /// <summary>
        /// Not serialized; holds the column choices for display.
        /// </summary>
        private Dictionary<int, string> _columnElementsItemSource;

        [XmlIgnore]
        public override string TypeName => Resources.Use_Leadframe_Index;

        [XmlIgnore]
        public Dictionary<int, string> ColumnElementsItemSource
        {
            get => _columnElementsItemSource;
            set
            {
                if (_columnElementsItemSource != value)
                {
                    _columnElementsItemSource = value;
                    OnPropertyChanged("ColumnElementsItemSource");
                }
            }
        }

        public override int Row
        {
            get => _row;
            // Whatever is assigned, the row becomes 1, so neither deserialization nor editing can
            // change it.
            set => _row = 1;
        }

        public string Description
        {
            get => base.Description;
            set { }
        }

        public bool PerformAlignment
        {
            get => _performAlignment;
            set
            {
                if (_performAlignment != value)
                {
                    _performAlignment = value;
                    OnPropertyChanged("PerformAlignment");
                }
            }
        }

        public UseLeadframeIndex()
        {
        }

        public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true,
            bool error = false)
        {
            return Task.CompletedTask;
        }

        public override string ToString()
        {
            return $"Use leadframe index, Index: {Column}";
        }

        public override string SetCurrentRepeatNr(int repeatNr)
        {
            // Repeats are 1-based: repeat 3 selects location index 2.
            _location = repeatNr - 1;
            var runSettings = GetActiveRunSettings();
            var tester = GetTester();
            var locations = GetLocationsToTest(false);

            PauseIfRequested();

            // Checked before any motion, so a canceled run returns null without moving.
            if (runSettings.CancelAutomation())
                return null;

            // A null list, a list that is too short or a null location also returns null with no
            // motion.
            if (locations != null && locations.Count > _location)
            {
                var location = locations[_location];
                if (location != null)
                {
                    TesterServices.GotoSafeZHeight(tester, runSettings, Matrix.EasyAutomation);
                    // Alignment runs only when PerformAlignment is set and this is not the first
                    // location, so repeat 1 never aligns.
                    MoveToIndex(location.X, (_location != 0 && PerformAlignment));
                    Matrix.SetCurrentActiveCell(location.X, 0);
                    // The column is shown 1-based: active column 4 reads as index 5.
                    return string.Format("Leadframe: ({0}, {1}), Current index: {2}", Name, Description,
                        Matrix.CurrentActiveColumn + 1);
                }
            }

            return null;
        }

        private void MoveToIndex(int index, bool align)
        {
            var tester = GetTester();
            var runSettings = GetActiveRunSettings();
            if (align)
                tester.LeadframeLoadingAlgorithm.DetectPositionOfRightEdgeOfLeadframe(runSettings.CancellationToken);

            // Both leadframe calls take the run's cancellation token, and the x position after the
            // move is stored in the run settings as the current index position.
            tester.LeadframeLoadingAlgorithm.MoveMaskOverElementWithIndex(index, runSettings.CancellationToken);
            runSettings.LeadFrameCurrentIndexX = tester.GetPosition(true).x;
        }
    }
}
