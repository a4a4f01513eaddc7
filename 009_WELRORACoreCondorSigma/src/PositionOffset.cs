/*
 * Extends BasicPositionOffset with a grid column and row plus two flags, and each setter raises
 * OnPropertyChanged only when the value actually changes. PositionOffsets2CSV turns a sequence of
 * offsets into CSV text: a header line, then one line per offset. Each line gives the position,
 * the offset and its distance multiplied by 1e6, and the angle of the offset in degrees. Equality
 * and the hash code combine the base comparison with the four added members.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;

using WELRORA.MoveApi;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Contains the offsets as measured in the automatic setup's map measurement.
    /// </summary>
    [Serializable]
    public class PositionOffset: BasicPositionOffset, IEquatable<PositionOffset>
    {
        private int _column;
        
        private int _row;

        private bool _disabled;

        private bool _interOrExtraPolated;

        public int Column
        {
            get { return _column; }
            set { if (_column != value) { _column = value; OnPropertyChanged("Column"); } }
        }

        public int Row
        {
            get { return _row; }
            set { if (_row != value) { _row = value; OnPropertyChanged("Row"); } }
        }

        /// <summary>
        /// A disabled offset is still written to the CSV, but its angle is reported as 0.
        /// </summary>
        public bool Disabled
        {
            get { return _disabled; }
            set { if (_disabled != value) { _disabled = value; OnPropertyChanged("Disabled"); } }
        }

        public bool InterOrExtraPolated
        {
            get { return _interOrExtraPolated; }
            set { if (_interOrExtraPolated != value) { _interOrExtraPolated = value; OnPropertyChanged("InterOrExtraPolated"); } }
        }

        /// <summary>
        /// Formats the position offsets as CSV text, one line per offset
        /// </summary>
        public static string PositionOffsets2CSV(IEnumerable<PositionOffset> positionOffsets)
        {
            StringBuilder stringBuilder = new StringBuilder();

            // Position and Offset each fill two columns (x and y), so the header leaves an empty
            // field after each of them.
            stringBuilder.AppendLine("X (Column), Y (Row), Position [µm],,Offset [µm],,Distance [µm], Angle [°], Disabled, InterOrExtraPolated");

            foreach (PositionOffset positionOffset in positionOffsets)
            {

                stringBuilder.AppendFormat("{0}, {1}", positionOffset.Column, positionOffset.Row);

                Point offset = positionOffset.Offset;
                double x = offset.X;
                double y = offset.Y;
                // Length of the offset vector. For example, offset (3e-6, 4e-6) gives 5e-6, which
                // is printed as 5.0 after scaling.
                double distance = Math.Sqrt(x * x + y * y);
                
                double angle;
                if (positionOffset.Disabled)
                {
                    angle = 0;
                }
                else
                {
                    // When x is exactly 0, the angle is set to π/2 (90°) whatever y is. Otherwise
                    // Atan2 gives the full-quadrant angle, for example (1, 1) gives π/4, which is
                    // printed as 45.0.
                    angle = x == 0 ? Math.PI / 2 : Math.Atan2(y, x);
                }

                
                BaseXYVector position = positionOffset.Position;
                // This continues the line after column and row, so it starts with a comma. The
                // invariant culture keeps '.' as the decimal separator, so commas only separate
                // fields. Scaling by 1e6 gives the µm of the header, for example 1.25e-5 is
                // printed as 12.5.
                stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, ", {0:F1}, {1:F1}, {2:F2}, {3:F2}, {4:F1}, {5:F1}, {6}, {7}",
                    1e6 * position.x,
                    1e6 * position.y,
                    1e6 * x,
                    1e6 * y,
                    1e6 * distance,
                    angle * 180 / Math.PI,
                    positionOffset.Disabled,
                    positionOffset.InterOrExtraPolated));
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// The base members are compared first; column, row and both flags must then also match.
        /// </summary>
        public bool Equals(PositionOffset other)
        {
            if (!base.Equals(other)) { return false; }
            if (this.Column != other.Column) { return false; }
            if (this.Row != other.Row) { return false; }
            if (this.Disabled != other.Disabled) { return false; }
            if (this.InterOrExtraPolated != other.InterOrExtraPolated) { return false; }
            return true;
        }

        public override bool Equals(object other)
        {
            if (!(other is PositionOffset)) { return false; }
            return this.Equals((PositionOffset)other);
        }

        /// <summary>
        /// XOR of the base hash with the hashes of the four added members, so instances that Equals
        /// calls equal also get equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode() ^ Column.GetHashCode() ^ Row.GetHashCode() ^ Disabled.GetHashCode() ^ InterOrExtraPolated.GetHashCode();
        }
    }
}
