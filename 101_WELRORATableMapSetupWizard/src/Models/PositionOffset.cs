/*
 * Extends the position-and-offset pair of one measured point with the grid cell it belongs to and
 * its status flags, and exports a list of such points as CSV text. The copy constructor builds a
 * new position vector and a new Point from the source. Equality and hashing add column, row,
 * Disabled, InterOrExtraPolated and ZHeight to the base comparison, leaving OutOfFocus and
 * FiducialNotFound out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using WELRORA.MoveApi;


namespace WELRORA.TableMapSetupWizard.Models
{
    [Serializable]
    public class PositionOffset : BasicPositionOffset, System.IEquatable<PositionOffset>
    {
        int _column, _row;

        bool _disabled, _outOfFocus, _fiducialNotFound, _interOrExtraPolated;

        double _zHeight;
        
        public int Column
        {
            get
            {
                return _column;
            }
            set
            {
                if (_column != value)
                {
                    _column = value;
                    OnPropertyChanged();
                }
            }
        }

        public int Row
        {
            get
            {
                return _row;
            }
            set
            {
                if (_row != value)
                {
                    _row = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool Disabled
        {
            get
            {
                return _disabled;
            }
            set
            {
                if (_disabled != value)
                {
                    _disabled = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool OutOfFocus
        {
            get
            {
                return _outOfFocus;
            }
            set
            {
                if (_outOfFocus != value)
                {
                    _outOfFocus = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool FiducialNotFound
        {
            get
            {
                return _fiducialNotFound;
            }
            set
            {
                if (_fiducialNotFound != value)
                {
                    _fiducialNotFound = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool InterOrExtraPolated
        {
            get
            {
                return _interOrExtraPolated;
            }
            set
            {
                if (_interOrExtraPolated != value)
                {
                    _interOrExtraPolated = value;
                    OnPropertyChanged();
                }
            }
        }


        /// <summary>
        /// Unlike the other properties, ZHeight raises no change notification and is assigned even
        /// when unchanged.
        /// </summary>
        public double ZHeight
        {
            get
            {
                return _zHeight;
            }
            set
            {
                _zHeight = value;
            }
        }

        public PositionOffset() { }

        /// <summary>
        /// A null source leaves every member at its default, the same as the parameterless
        /// constructor. A null source Position leaves Position null.
        /// </summary>
        public PositionOffset(PositionOffset source)
        {
            if (source == null) return;

            Column = source.Column;
            Row = source.Row;

            if (source.Position != null) Position = new BaseXYZPVector(source.Position);
            Offset = new Point(source.Offset.X, source.Offset.Y);

            Disabled = source.Disabled;
            InterOrExtraPolated = source.InterOrExtraPolated;
            OutOfFocus = source.OutOfFocus;
            FiducialNotFound = source.FiducialNotFound;
            ZHeight = source.ZHeight;
        }

        /// <summary>
        /// Writes one header line, then one line per point. Values are scaled by 1e6 to match the
        /// header's micrometre columns, and the numeric part uses the invariant culture, so
        /// decimals are written with dots.
        /// </summary>
        public static string PositionOffsets2CSV(IEnumerable<PositionOffset> positionOffsets)
        {
            StringBuilder csvData = new StringBuilder();

            csvData.AppendLine("X (Column), Y (Row), Position [µm],,Offset [µm],,Distance [µm], Angle [°], Disabled, InterOrExtraPolated");
            
            foreach (var measPositionOffset in positionOffsets)
            {
                // Column and row start the line; the rest, which begins with its own comma, is
                // added in a single AppendLine.
                csvData.AppendFormat("{0}, {1}", measPositionOffset.Column, measPositionOffset.Row);

                var offset = measPositionOffset.Offset;
                // Length of the offset vector: an offset of (3e-6, 4e-6) gives 5e-6, written as
                // 5.0.
                var distance = Math.Sqrt(offset.X * offset.X + offset.Y * offset.Y);

                double angle;
                // Disabled points report an angle of 0 whatever their offset.
                if (measPositionOffset.Disabled)
                {
                    angle = 0;
                }
                else
                {
                    // A zero X gives 90° whatever the sign of Y, so a zero offset or one pointing
                    // along negative Y also reads 90°.
                    if (offset.X == 0)
                    {
                        angle = Math.PI / 2;
                    }
                    else
                    {
                        // Atan2 keeps the quadrant: (3e-6, 4e-6) gives 0.927 rad, written as
                        // 53.1°.
                        angle = Math.Atan2(offset.Y, offset.X);
                    }
                }
                
                var position = measPositionOffset.Position;
                csvData.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, ", {0:F1}, {1:F1}, {2:F2}, {3:F2}, {4:F1}, {5:F1}, {6}, {7}",
                                                 1e6 * position.x, 1e6 * position.y, 1e6 * offset.X, 1e6 * offset.Y,
                                                 1e6 * distance, angle * 180 / Math.PI,
                                                 measPositionOffset.Disabled, measPositionOffset.InterOrExtraPolated));
            }

            return csvData.ToString();
        }

        /// <summary>
        /// When other is null, base.Equals returns false before any member of other is read.
        /// </summary>
        public bool Equals(PositionOffset other)
        {
            if (!base.Equals(other)) return false;
            
            if (Column != other.Column) return false;

            if (Row != other.Row) return false;

            if (Disabled != other.Disabled) return false;

            if (InterOrExtraPolated != other.InterOrExtraPolated) return false;

            if (ZHeight != other.ZHeight) return false;

            return true;
        }

        public override bool Equals(object other)
        {
            if (!(other is PositionOffset)) return false;

            return Equals((PositionOffset)other);
        }

        /// <summary>
        /// Combines the base hash with the same five members that Equals adds, so the flags Equals
        /// ignores are left out here as well.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode() ^ Column.GetHashCode() ^ Row.GetHashCode() ^ Disabled.GetHashCode() ^ InterOrExtraPolated.GetHashCode() ^ ZHeight.GetHashCode();
        }
    }
}
