using System;
using System.IO;
using System.Xml;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    public partial class BaseCalibrationData
    {
        /// <summary>
        /// The calibration data stored as bytes by GetByteArrayFromCalibrationData (of a
        /// SensorCalibrationData or, when it holds segments, a SensorCalibrationDataWithMultipleSegments).
        /// Null for no data or data that is not calibration data.
        /// </summary>
        public static ICalibrationData CalibrationDataFromByteArray(Byte[] bytearray)
        {
            if (bytearray != null)
            {
                string objectAsXmlString = Utils.ByteArrayToString(bytearray);
                if (objectAsXmlString.Contains(GenericRootElementName))
                {
                    ICalibrationData calibration;
                    if (objectAsXmlString.Contains("<Segment"))
                        calibration = new SensorCalibrationDataWithMultipleSegments();
                    else
                        calibration = new SensorCalibrationData();
                    using (StringReader reader = new StringReader(objectAsXmlString))
                    using (XmlReader xmlReader = XmlReader.Create(reader))
                    {
                        ((System.Xml.Serialization.IXmlSerializable)calibration).ReadXml(xmlReader);
                    }
                    return calibration;
                }
            }
            return null;
        }
    }
}
