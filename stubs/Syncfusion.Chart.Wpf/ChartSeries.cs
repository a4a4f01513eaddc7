// Stand-in for Syncfusion.Windows.Chart's ChartSeries, ChartTypes and ChartSeriesCollection
// (Syncfusion.Chart.Wpf), written from the CondorSigma chart controls: a series reads its points from
// DataSource, X from the BindingPathX property (or the item's index), Y from the first BindingPathsY
// property.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;

namespace Syncfusion.Windows.Chart
{
    public enum ChartTypes { Line, Scatter, Column }

    /// <summary>Turns "A" or "A,B" in XAML into the binding paths { "A" } or { "A", "B" }.</summary>
    public class BindingPathsConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                return Array.ConvertAll(text.Split(','), path => path.Trim());
            }
            return base.ConvertFrom(context, culture, value);
        }
    }

    /// <summary>One data series of a chart area.</summary>
    public class ChartSeries : FrameworkElement
    {
        private object dataSource;
        private string bindingPathX;
        private string[] bindingPathsY;
        private ChartTypes type;
        private bool isVisible = true;
        private bool isIndexed;

        internal ChartArea Area { get; set; }

        public string Label { get; set; }

        public ChartTypes Type
        {
            get { return type; }
            set { type = value; Area?.Refresh(); }
        }

        public object DataSource
        {
            get { return dataSource; }
            set { dataSource = value; Area?.Refresh(); }
        }

        public string BindingPathX
        {
            get { return bindingPathX; }
            set { bindingPathX = value; Area?.Refresh(); }
        }

        [TypeConverter(typeof(BindingPathsConverter))]
        public string[] BindingPathsY
        {
            get { return bindingPathsY; }
            set { bindingPathsY = value; Area?.Refresh(); }
        }

        /// <summary>Places the points at 0, 1, 2, ... in data order instead of at their X values.</summary>
        public bool IsIndexed
        {
            get { return isIndexed; }
            set { isIndexed = value; Area?.Refresh(); }
        }

        /// <summary>Whether the series is drawn; the user can switch it.</summary>
        public new bool IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; Area?.Refresh(); }
        }

        /// <summary>The points (X, Y); items whose X or Y can't be read as a number are skipped,
        /// except that a non-numeric X (a category) falls back to the item's index.</summary>
        internal List<Point> Points()
        {
            var points = new List<Point>();
            string pathY = bindingPathsY != null && bindingPathsY.Length > 0 ? bindingPathsY[0] : null;
            if (!(dataSource is IEnumerable items) || string.IsNullOrEmpty(pathY))
            {
                return points;
            }
            int index = 0;
            foreach (object item in items)
            {
                double? y = ToDouble(Read(item, pathY));
                double? x = isIndexed || string.IsNullOrEmpty(bindingPathX) ? null : ToDouble(Read(item, bindingPathX));
                if (y.HasValue)
                {
                    points.Add(new Point(x ?? index, y.Value));
                }
                index++;
            }
            return points;
        }

        private static object Read(object item, string path)
        {
            return item == null ? null : TypeDescriptor.GetProperties(item).Find(path, false)?.GetValue(item);
        }

        private static double? ToDouble(object value)
        {
            if (value is IConvertible convertible && !(value is string) && !(value is DateTime))
            {
                try
                {
                    return convertible.ToDouble(CultureInfo.InvariantCulture);
                }
                catch (InvalidCastException)
                {
                }
            }
            return null;
        }
    }

    /// <summary>The series of an area; each series it holds belongs to that area.</summary>
    public class ChartSeriesCollection : ObservableCollection<ChartSeries>
    {
        private readonly ChartArea area;

        public ChartSeriesCollection(ChartArea area)
        {
            this.area = area;
        }

        protected override void InsertItem(int index, ChartSeries item)
        {
            item.Area = area;
            base.InsertItem(index, item);
            area.Refresh();
        }

        protected override void RemoveItem(int index)
        {
            this[index].Area = null;
            base.RemoveItem(index);
            area.Refresh();
        }
    }
}
