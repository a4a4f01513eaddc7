/*
 * Pairs a sample number with a measurement number as one cell value, ordered numerically by sample
 * and then by measurement. Equality, hashing and the ordering all use both numbers.
 */
using System;
using System.Globalization;

namespace WELRORA.SharedClasses.ViewModels
{
    /// <summary>
    /// The "sample - measurement" number shown as the first column of query views. It sorts by
    /// sample number, then by measurement number, so 2-10 comes after 2-9 (unlike text).
    /// </summary>
    public class ViewModelSortableSampleCell : IComparable, IComparable<ViewModelSortableSampleCell>, IEquatable<ViewModelSortableSampleCell>
    {
        public int SampleNr { get; }
        public int MeasurementNr { get; }

        public ViewModelSortableSampleCell(int sampleNr, int measurementNr)
        {
            SampleNr = sampleNr;
            MeasurementNr = measurementNr;
        }

        public int CompareTo(ViewModelSortableSampleCell other)
        {
            // A null cell sorts before any cell, so this one compares as greater.
            if ((object)other == null)
                return 1;
            int result = SampleNr.CompareTo(other.SampleNr);
            return result != 0 ? result : MeasurementNr.CompareTo(other.MeasurementNr);
        }

        public int CompareTo(object obj)
        {
            // An object of another type becomes null through the as cast, so it compares like null
            // and returns 1 instead of throwing.
            return CompareTo(obj as ViewModelSortableSampleCell);
        }

        public bool Equals(ViewModelSortableSampleCell other)
        {
            return (object)other != null && SampleNr == other.SampleNr && MeasurementNr == other.MeasurementNr;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ViewModelSortableSampleCell);
        }

        public override int GetHashCode()
        {
            // Shifting the measurement number keeps swapped pairs apart: (1,2) hashes to 1^131072
            // = 131073, but (2,1) hashes to 2^65536 = 65538.
            return SampleNr.GetHashCode() ^ (MeasurementNr.GetHashCode() << 16);
        }

        public override string ToString()
        {
            // For example, (2,10) gives "2 - 10".
            return string.Format(CultureInfo.InvariantCulture, "{0} - {1}", SampleNr, MeasurementNr);
        }
    }
}
