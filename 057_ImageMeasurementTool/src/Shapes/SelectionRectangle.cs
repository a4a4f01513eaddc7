/*
 * Rubber-band rectangle for drag selection: it reuses Rectangle's resizing but shows no
 * measurement and can never be marked selected, so it never selects itself.
 */
namespace ImageMeasurementTool.Shapes
{
    using System;
    using System.Windows;
    using System.Xml.Serialization;

    [Serializable]
    public sealed class SelectionRectangle : Rectangle
    {
        [XmlIgnore]
        public override string MeasurementsString => string.Empty;

        [XmlIgnore]
        public override Thickness MeasurementLabelMargin => new Thickness(0);

        public SelectionRectangle()
        {
            _mayBeSelected = false;
        }
    }
}
