/*
 * Holds the six settings of one tweezer pinch, and each setter raises PropertyChanged only when
 * the stored value actually changes. The same object serves several uses: it is the DataContext of
 * a WPF grid editor it builds for itself, it formats short texts for reports and logs, and it is
 * written to and read from XML as one child element per property. Doubles are written in invariant
 * culture with "R" and compared exactly in Equals, so a value that goes through WriteXml and
 * ReadXml compares equal to the original.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.Methods
{
    /// <summary>
    /// How the tweezer grips the sample: close with Force (N) or maximally, to ClosingDistance
    /// (m), hold for HoldTime (s), and open by OpeningDistance (m) or maximally.
    /// </summary>
    public partial class PinchParameters : SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<PinchParameters>
    {
        private double _force;
        private double _holdTime;
        private bool _closeMaximally;
        private double _closingDistance;
        private bool _openMaximally;
        private double _openingDistance;

        /// <summary>
        /// The comparison is exact, so setting NaN over NaN still raises PropertyChanged each time,
        /// because NaN != NaN is true.
        /// </summary>
        public double Force
        {
            get { return _force; }
            set { if (_force != value) { _force = value; OnPropertyChanged(); } }
        }

        public double HoldTime
        {
            get { return _holdTime; }
            set { if (_holdTime != value) { _holdTime = value; OnPropertyChanged(); } }
        }

        /// <summary>
        /// Nothing in this class links CloseMaximally to ClosingDistance, or OpenMaximally to
        /// OpeningDistance. Each pair is stored, bound and serialized independently.
        /// </summary>
        public bool CloseMaximally
        {
            get { return _closeMaximally; }
            set { if (_closeMaximally != value) { _closeMaximally = value; OnPropertyChanged(); } }
        }

        public double ClosingDistance
        {
            get { return _closingDistance; }
            set { if (_closingDistance != value) { _closingDistance = value; OnPropertyChanged(); } }
        }

        public bool OpenMaximally
        {
            get { return _openMaximally; }
            set { if (_openMaximally != value) { _openMaximally = value; OnPropertyChanged(); } }
        }

        public double OpeningDistance
        {
            get { return _openingDistance; }
            set { if (_openingDistance != value) { _openingDistance = value; OnPropertyChanged(); } }
        }

        /// <summary>
        /// An editor bound to this object (force in the user's force unit, distances in the length
        /// unit, hold time in seconds).
        /// </summary>
        public UIElement GetUiElementPinchParameters()
        {
            // With DataContext set to this object, every Binding path below resolves to a property
            // of this instance. Column 0 sizes to the labels and column 1 takes the remaining
            // width.
            var grid = new Grid { DataContext = this };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            // Rows appear in the order of these calls. Force and the two distances bind through
            // their formatter converters, while hold time and the two flags bind without a
            // converter.
            AddRow(grid, "Force " + UnitForcePreset.UnitInBrackets, nameof(Force), new FormatterForceToUserPreference());
            AddRow(grid, "Hold time [s]", nameof(HoldTime), null);
            AddRow(grid, "Close maximally", nameof(CloseMaximally), null);
            AddRow(grid, "Closing distance " + UnitLengthPreset.UnitInBrackets, nameof(ClosingDistance), new FormatterLengthToUserPreference());
            AddRow(grid, "Open maximally", nameof(OpenMaximally), null);
            AddRow(grid, "Opening distance " + UnitLengthPreset.UnitInBrackets, nameof(OpeningDistance), new FormatterLengthToUserPreference());
            return grid;
        }

        private static void AddRow(Grid grid, string label, string path, IValueConverter converter)
        {
            // The new row's index is the row count before the row is added, so the first call gets
            // row 0, the second row 1, and so on.
            int row = grid.RowDefinitions.Count;
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var text = new TextBlock { Text = label, Margin = new Thickness(2) };
            Grid.SetRow(text, row);
            grid.Children.Add(text);

            FrameworkElement editor;
            // The editor type is chosen from the property name. Only the two bool properties get a
            // CheckBox; any other path gets a TextBox, so a new bool property would also have to
            // be listed here.
            if (path == nameof(CloseMaximally) || path == nameof(OpenMaximally))
            {
                var check = new CheckBox { Margin = new Thickness(2) };
                check.SetBinding(CheckBox.IsCheckedProperty, new Binding(path));
                editor = check;
            }
            else
            {
                var box = new TextBox { MinWidth = 80, Margin = new Thickness(2) };
                // LostFocus writes the text back to the property only when the box loses focus,
                // not on each keystroke. When converter is null (hold time), WPF's default
                // string-to-double conversion applies.
                box.SetBinding(TextBox.TextProperty, new Binding(path) { Converter = converter, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
                editor = box;
            }
            Grid.SetRow(editor, row);
            Grid.SetColumn(editor, 1);
            grid.Children.Add(editor);
        }

        public string ToStringForReports(FormatterForceToUserPreference forceConverter)
        {
            var sb = new StringBuilder();
            // Only the force goes through the converter, using UnitForcePreset.Culture, while the
            // surrounding text uses invariant culture. The non-breaking space keeps the colon and
            // the value on one line. The distances and the two flags are not reported.
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Pinch force :\u00A0{0} {1}", forceConverter.Convert(Force, typeof(string), null, UnitForcePreset.Culture), UnitForcePreset.UnitInBrackets));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Pinch hold time :\u00A0{0} [s]", HoldTime));
            return sb.ToString();
        }

        public override string ToString()
        {
            // The units are fixed here and no converter is used; for example, Force 2.5 and
            // HoldTime 1 give "Pinch force 2.5 N, hold time 1 s".
            return string.Format(CultureInfo.InvariantCulture, "Pinch force {0} N, hold time {1} s", Force, HoldTime);
        }

        #region IXmlSerializable
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the elements written by WriteXml until the end element of the surrounding
        /// element, whatever its name.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // After XmlUtils.ReadTypeName the reader stands on the type attribute.
            reader.MoveToElement();
            // A self-closing element has no children and no end element, so reading on would
            // consume the elements that follow it.
            if (reader.IsEmptyElement)
                return;
            // The loop stops at the end element at this depth, which is the one belonging to the
            // surrounding element, so it does not stop at the ends of the children one level
            // deeper.
            int depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                    return;
                // Whitespace, text and comment nodes between the children are skipped.
                if (reader.NodeType != XmlNodeType.Element)
                    continue;
                // Unknown element names are ignored. A property with no element keeps its current
                // value, for example 0 or false after the default constructor. Text that cannot be
                // parsed makes Parse throw a FormatException.
                switch (reader.Name)
                {
                    case "Force": Force = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
                    case "HoldTime": HoldTime = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
                    // bool.Parse accepts "True" and "False" without regard to case, which matches
                    // what WriteXml writes.
                    case "CloseMaximally": CloseMaximally = bool.Parse(reader.ReadString()); break;
                    case "ClosingDistance": ClosingDistance = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
                    case "OpenMaximally": OpenMaximally = bool.Parse(reader.ReadString()); break;
                    case "OpeningDistance": OpeningDistance = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // The "R" format writes a double so that parsing it gives back the same value, which
            // the exact comparison in Equals depends on. ReadXml does not depend on the order of
            // the elements.
            writer.WriteElementString("Force", Force.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("HoldTime", HoldTime.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("CloseMaximally", CloseMaximally.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("ClosingDistance", ClosingDistance.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("OpenMaximally", OpenMaximally.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("OpeningDistance", OpeningDistance.ToString("R", CultureInfo.InvariantCulture));
        }
        #endregion

        public bool Equals(PinchParameters other)
        {
            // The cast to object makes this a plain reference check against null.
            if ((object)other == null)
                return false;
            // All six values are compared exactly, so 0.1 + 0.2 stored in Force does not equal
            // 0.3. A NaN in any double makes an instance unequal even to itself.
            return Force == other.Force && HoldTime == other.HoldTime && CloseMaximally == other.CloseMaximally
                && ClosingDistance == other.ClosingDistance && OpenMaximally == other.OpenMaximally && OpeningDistance == other.OpeningDistance;
        }

        public override bool Equals(object obj)
        {
            // For null or any other type, the as cast yields null, and the typed Equals then
            // returns false.
            return Equals(obj as PinchParameters);
        }

        public override int GetHashCode()
        {
            // Equal instances always give equal hashes. Because true hashes to 1 and false to 0,
            // both flags true (1 ^ 1 = 0) hash the same as both flags false.
            return Force.GetHashCode() ^ HoldTime.GetHashCode() ^ CloseMaximally.GetHashCode() ^ ClosingDistance.GetHashCode() ^ OpenMaximally.GetHashCode() ^ OpeningDistance.GetHashCode();
        }
    }
}
