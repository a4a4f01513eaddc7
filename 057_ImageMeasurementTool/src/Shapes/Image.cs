/*
 * Represents the loaded picture as a non-selectable shape sized to the bitmap's pixels; lacking
 * [Serializable], it is filtered out by SerializableShapeList.
 */
namespace ImageMeasurementTool.Shapes
{
    using System.Drawing;
    using System.Windows;
    using System.Xml.Serialization;
    
    public sealed class Image : Shape
    {
        public string Filename { get; set; }

        [XmlIgnore]
        public override string MeasurementsString => string.Empty;

        [XmlIgnore]
        public override Thickness MeasurementLabelMargin => new Thickness(0);

        public Image(string filename)
        {
            Filename = filename;

            // The bitmap is opened only to read its size and is disposed at once.
            using ( var image = new Bitmap(filename) )
            {
                Resize(0, 0, image.Width, image.Height);
            }

            _mayBeSelected = false;
        }
    }
}
