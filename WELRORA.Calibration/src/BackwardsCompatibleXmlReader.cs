using System.Xml;

namespace WELRORA.Calibration
{
    /// <summary>
    /// Reads calibration runs saved as XML, as the screens did before they saved JSON. The reader
    /// is positioned after the start tag of the file's root element; elements a file lacks keep
    /// their defaults and elements this version does not know are skipped.
    /// </summary>
    public class BackwardsCompatibleXmlReader
    {
        public CalibrationDataBrightness ReadCalibrationDataBrightnessXml(XmlReader reader)
        {
            var data = new CalibrationDataBrightness();
            data.ReadXml(reader);
            return data;
        }

        public CalibrationDataDimensional ReadCalibrationDataDimensionalXml(XmlReader reader)
        {
            var data = new CalibrationDataDimensional();
            data.ReadXml(reader);
            return data;
        }
    }
}
