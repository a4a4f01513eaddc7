using System;

using WELRORA.MoveApi;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.TableMapSetupWizard.Models
{
    /// <summary>
    /// Model object to save table settings in for creating a map
    /// </summary>
    public class TableSettings : BindableBase
    {
        /// <summary>
        /// 10000 micron is 10 mm. Both pitches start here, and the skip counts start at 0.
        /// </summary>
        private const double DefaultPitchSize = 10000.0; // 10 mm also in micron
        /// <summary>
        /// Kept from the last corner call so that a skip count change can recompute Rows and
        /// Columns without the corners. Both stay 0 until UpdateRowsAndColumns(Position, Position)
        /// runs, which gives one row and one column.
        /// </summary>
        private double _totalXDistanceInMicron;
        private double _totalYDistanceInMicron;
        private int _pitchSkipXCount;
        private int _pitchSkipYCount;

        /// <summary>
        /// Number of pitches to skip in the X direction, resulting in Columns
        /// </summary>
        public int PitchSkipXCount
        {
            get
            {
                return _pitchSkipXCount;
            }
            set
            {
                if (_pitchSkipXCount != value)
                {
                    _pitchSkipXCount = value;
                    // Rows and Columns are updated before this property's own change is raised, so
                    // a PitchSkipXCount listener already sees the new counts.
                    UpdateRowsAndColumns(_totalXDistanceInMicron, _totalYDistanceInMicron);
                    RaisePropertyChanged(nameof(PitchSkipXCount));
                }
            }
        }

        /// <summary>
        /// Number of pitches to skip in the Y direction, resulting in Rows vertically
        /// </summary>
        public int PitchSkipYCount
        {
            get
            {
                return _pitchSkipYCount;
            }
            set
            {
                if (_pitchSkipYCount != value)
                {
                    _pitchSkipYCount = value;
                    UpdateRowsAndColumns(_totalXDistanceInMicron, _totalYDistanceInMicron);
                    RaisePropertyChanged(nameof(PitchSkipYCount));
                }
            }
        }

        /// <summary>
        /// Pitch in the X-direction to be scanned, in micron
        /// </summary>
        public double PitchXSizeInMicron
        {
            // Changing a pitch does not recompute Rows or Columns; only the skip counts and the
            // corner overload do.
            get { return GetProperty<double>(nameof(PitchXSizeInMicron)); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Pitch in the Y-direction to be scanned, in micron
        /// </summary>
        public double PitchYSizeInMicron
        {
            get { return GetProperty<double>(nameof(PitchYSizeInMicron)); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Calculated number of rows in the measured surface
        /// </summary>
        public int Rows
        {
            get { return GetProperty<int>(nameof(Rows)); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Calculated number of columns in the measured surface
        /// </summary>
        public int Columns
        {
            get { return GetProperty<int>(nameof(Columns)); }
            set { SetProperty(value); }
        }

        public bool ErrorInPitchOrSkipForColumns
        {
            get { return GetProperty<bool>(nameof(ErrorInPitchOrSkipForColumns)); }
            set { SetProperty(value); }
        }

        public bool ErrorInPitchOrSkipForRows
        {
            get { return GetProperty<bool>(nameof(ErrorInPitchOrSkipForRows)); }
            set { SetProperty(value); }
        }

        public TableSettings()
        {
            PitchXSizeInMicron = DefaultPitchSize;
            PitchYSizeInMicron = DefaultPitchSize;
        }

        /// <summary>
        /// Corner x and y are scaled by 1,000,000 into micron, so they are read as metres: corners
        /// at x 0.01 and 0.26 give 250000 micron.
        /// </summary>
        public void UpdateRowsAndColumns(Position lowerLeftPositionRaw, Position upperRightPositionRaw)
        {
            // there is only position values from the table, no distance, so calc the total distances in micron once
            _totalXDistanceInMicron = Math.Abs(lowerLeftPositionRaw.x - upperRightPositionRaw.x) * 1000.0 * 1000.0;
            _totalYDistanceInMicron = Math.Abs(lowerLeftPositionRaw.y - upperRightPositionRaw.y) * 1000.0 * 1000.0;

            UpdateRowsAndColumns(_totalXDistanceInMicron, _totalYDistanceInMicron);
        }
        /// <summary>
        /// Both error flags are cleared first, so a valid result removes an earlier error. The step
        /// is pitch times (skip + 1): pitch 10000 with skip 1 gives 20000.
        /// </summary>
        private void UpdateRowsAndColumns(double diffXInMicron, double diffYInMicron)
        {
            ErrorInPitchOrSkipForColumns = false;
            ErrorInPitchOrSkipForRows = false;

            Columns = CalculateFromDistanceAndPitchToNrPoints(diffXInMicron, PitchXSizeInMicron * (PitchSkipXCount + 1), PitchXSizeInMicron);
            if (Columns == 0)
            {
                ErrorInPitchOrSkipForColumns = true;
            }
            Rows = CalculateFromDistanceAndPitchToNrPoints(diffYInMicron, PitchYSizeInMicron * (PitchSkipYCount + 1), PitchYSizeInMicron);
            if (Rows == 0)
            {
                ErrorInPitchOrSkipForRows = true;
            }
        }
        /// <summary>
        /// Returns the number of points between the corners, or 0 when the distance is not a whole
        /// number of steps within a quarter of the unskipped pitch. Example: 250000 with step 10000
        /// gives 26 points and remainder 0. With step 20000, 12.5 rounds to even 12, giving 13
        /// points; the remainder of 10000 is above 2500, so the result is 0.
        /// </summary>
        private int CalculateFromDistanceAndPitchToNrPoints(double diffInMicron, double pitchInMicron, double pitchWithoutSkipInMicron)
        {
            // Rounding to whole micron first keeps fractions from the metre-to-micron scaling out
            // of the remainder check.
            var distanceNormalized = Math.Round(Math.Abs(diffInMicron), 0);
            var nrPoints = Math.Round(distanceNormalized / pitchInMicron, 0) + 1;

            var pitchWithoutSkipInMicronDiff = pitchWithoutSkipInMicron * 0.25;
            if (Math.Abs(distanceNormalized - ((nrPoints - 1) * pitchInMicron)) > pitchWithoutSkipInMicronDiff)
            {
                // That was not exactly 1 division, there is a difference left >25%, show an error 
                return 0;
            }

            return (int)(nrPoints);
        }
    }
}
