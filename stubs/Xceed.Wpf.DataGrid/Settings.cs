// Stand-in for Xceed.Wpf.DataGrid.Settings (SettingsRepository, UserSettings) of Xceed's "DataGrid for WPF",
// which no registry here serves. The repository keeps a grid's column layout, sorting, grouping and fixed
// column count, and reads and writes them as plain XML.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Xceed.Wpf.DataGrid.Views;

namespace Xceed.Wpf.DataGrid.Settings
{
    [Flags]
    public enum UserSettings
    {
        None = 0,
        ColumnPositions = 1,
        ColumnVisibilities = 2,
        ColumnWidths = 4,
        SortDescriptions = 8,
        GroupDescriptions = 16,
        FixedColumnCount = 32,
        /// <summary>Card views are not drawn by the stand-in grid, so there is nothing to keep for them.</summary>
        CardWidths = 64,
        All = ColumnPositions | ColumnVisibilities | ColumnWidths | SortDescriptions | GroupDescriptions | FixedColumnCount | CardWidths
    }

    public class SettingsRepository : IXmlSerializable
    {
        private sealed class ColumnSetting
        {
            public string FieldName;
            public int? VisiblePosition;
            public bool? Visible;
            public double? Width;
        }

        private readonly List<ColumnSetting> _columns = new List<ColumnSetting>();
        private List<SortDescription> _sorts;
        private List<string> _groups;
        private int? _fixedColumnCount;

        internal void Save(DataGridControl grid, UserSettings settings)
        {
            foreach (ColumnBase column in grid.Columns)
            {
                ColumnSetting setting = _columns.FirstOrDefault(c => c.FieldName == column.FieldName);
                if (setting == null)
                    _columns.Add(setting = new ColumnSetting { FieldName = column.FieldName });
                if (settings.HasFlag(UserSettings.ColumnPositions))
                    setting.VisiblePosition = column.VisiblePosition;
                if (settings.HasFlag(UserSettings.ColumnVisibilities))
                    setting.Visible = column.Visible;
                if (settings.HasFlag(UserSettings.ColumnWidths))
                    setting.Width = column.Width.Value;
            }
            if (settings.HasFlag(UserSettings.SortDescriptions))
                _sorts = grid.Items.SortDescriptions.ToList();
            if (settings.HasFlag(UserSettings.GroupDescriptions))
                _groups = grid.GroupLevelDescriptions.Select(g => g.FieldName).ToList();
            if (settings.HasFlag(UserSettings.FixedColumnCount) && grid.View is TableflowView tableflow)
                _fixedColumnCount = tableflow.FixedColumnCount;
        }

        internal void Load(DataGridControl grid, UserSettings settings)
        {
            foreach (ColumnBase column in grid.Columns)
            {
                ColumnSetting setting = _columns.FirstOrDefault(c => c.FieldName == column.FieldName);
                if (setting == null)
                    continue;
                if (settings.HasFlag(UserSettings.ColumnPositions) && setting.VisiblePosition.HasValue)
                    column.VisiblePosition = setting.VisiblePosition.Value;
                if (settings.HasFlag(UserSettings.ColumnVisibilities) && setting.Visible.HasValue)
                    column.Visible = setting.Visible.Value;
                if (settings.HasFlag(UserSettings.ColumnWidths) && setting.Width.HasValue)
                    column.Width = setting.Width.Value;
            }
            if (settings.HasFlag(UserSettings.SortDescriptions) && _sorts != null)
            {
                grid.Items.SortDescriptions.Clear();
                foreach (SortDescription sort in _sorts)
                    grid.Items.SortDescriptions.Add(sort);
            }
            if (settings.HasFlag(UserSettings.GroupDescriptions) && _groups != null)
            {
                grid.Items.GroupDescriptions.Clear();
                foreach (string field in _groups)
                    grid.Items.GroupDescriptions.Add(new DataGridGroupDescription(field));
            }
            if (settings.HasFlag(UserSettings.FixedColumnCount) && _fixedColumnCount.HasValue && grid.View is TableflowView tableflow)
                tableflow.FixedColumnCount = _fixedColumnCount.Value;
        }

        XmlSchema IXmlSerializable.GetSchema() => null;

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Columns");
            foreach (ColumnSetting column in _columns)
            {
                writer.WriteStartElement("Column");
                writer.WriteAttributeString("FieldName", column.FieldName);
                if (column.VisiblePosition.HasValue)
                    writer.WriteAttributeString("VisiblePosition", XmlConvert.ToString(column.VisiblePosition.Value));
                if (column.Visible.HasValue)
                    writer.WriteAttributeString("Visible", XmlConvert.ToString(column.Visible.Value));
                if (column.Width.HasValue)
                    writer.WriteAttributeString("Width", XmlConvert.ToString(column.Width.Value));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            if (_sorts != null)
            {
                writer.WriteStartElement("SortDescriptions");
                foreach (SortDescription sort in _sorts)
                {
                    writer.WriteStartElement("Sort");
                    writer.WriteAttributeString("FieldName", sort.PropertyName);
                    writer.WriteAttributeString("Direction", sort.Direction.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            if (_groups != null)
            {
                writer.WriteStartElement("GroupDescriptions");
                foreach (string field in _groups)
                {
                    writer.WriteStartElement("Group");
                    writer.WriteAttributeString("FieldName", field);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            if (_fixedColumnCount.HasValue)
                writer.WriteElementString("FixedColumnCount", XmlConvert.ToString(_fixedColumnCount.Value));
        }

        /// <summary>Reads the element the reader stands on (any name) with the content WriteXml wrote.</summary>
        public void ReadXml(XmlReader reader)
        {
            _columns.Clear();
            _sorts = null;
            _groups = null;
            _fixedColumnCount = null;
            reader.MoveToContent();
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            int depth = reader.Depth;
            reader.Read();
            while (reader.Depth > depth && !reader.EOF)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Read();
                    continue;
                }
                switch (reader.LocalName)
                {
                    case "Column":
                        _columns.Add(new ColumnSetting
                        {
                            FieldName = reader.GetAttribute("FieldName"),
                            VisiblePosition = ReadNullable(reader, "VisiblePosition", XmlConvert.ToInt32),
                            Visible = ReadNullable(reader, "Visible", XmlConvert.ToBoolean),
                            Width = ReadNullable(reader, "Width", XmlConvert.ToDouble)
                        });
                        break;
                    case "SortDescriptions":
                        _sorts = new List<SortDescription>();
                        break;
                    case "Sort":
                        _sorts?.Add(new SortDescription(reader.GetAttribute("FieldName"),
                            (ListSortDirection)Enum.Parse(typeof(ListSortDirection), reader.GetAttribute("Direction"))));
                        break;
                    case "GroupDescriptions":
                        _groups = new List<string>();
                        break;
                    case "Group":
                        _groups?.Add(reader.GetAttribute("FieldName"));
                        break;
                    case "FixedColumnCount":
                        _fixedColumnCount = XmlConvert.ToInt32(reader.ReadElementContentAsString());
                        continue;
                }
                reader.Read();
            }
            if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                reader.Read();
        }

        private static T? ReadNullable<T>(XmlReader reader, string name, Func<string, T> parse) where T : struct
        {
            string text = reader.GetAttribute(name);
            return text == null ? (T?)null : parse(text);
        }
    }
}
