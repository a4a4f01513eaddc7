/*
 * Reads, writes and copies the five settings of a Threshold: the auto flag, the mode, the range
 * and the two integer thresholds. ReadXml and WriteXml are counterparts, with enums stored by name
 * and the flag in invariant culture. Clone builds a new Threshold through CopyProperties. A
 * setting added to Threshold therefore has to be added to ReadXml, WriteXml and CopyProperties to
 * survive a save or a copy.
 */
using WELRORA.ImageProcessing.Models;
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

namespace WELRORA.ImageProcessing.Services
{
    public static class ThresholdSerializationHelper
    {
        #region ReadXml
        /// <summary>
        /// Consumes child elements until the end tag Threshold, reads past it and returns; unknown
        /// elements are skipped and absent ones leave their property unchanged. A bad enum name or
        /// number throws from Enum.Parse or int.Parse.
        /// </summary>
        public static void ReadXml(XmlReader reader, Threshold threshold)
        {
            while (reader.Read())
            {

                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "AutoThreshold":
                                threshold.AutoThreshold = bool.Parse(reader.ReadString());
                                break;
                            case "ThresholdMode":
                                threshold.ThresholdMode = (ENThresholdMode)Enum.Parse(typeof(ENThresholdMode), reader.ReadString());
                                break;
                            case "ThresholdRange":
                                threshold.ThresholdRange = (ENThresholdRange)Enum.Parse(typeof(ENThresholdRange), reader.ReadString());
                                break;
                            case "Threshold1":
                                threshold.Threshold1 = int.Parse(reader.ReadString());
                                break;
                            case "Threshold2":
                                threshold.Threshold2 = int.Parse(reader.ReadString());
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == "Threshold")
                        {
                            reader.ReadEndElement();
                            return;
                        }
                        break;
                }
            }
        }
        #endregion ReadXml

        #region WriteXml
        public static void WriteXml(XmlWriter writer, Threshold threshold)
        {
            // The element is named after the runtime type, which matches the reader's Threshold
            // end-tag check while the type is Threshold itself.
            writer.WriteStartElement(threshold.GetType().Name);
            writer.WriteElementString("AutoThreshold", threshold.AutoThreshold.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("ThresholdMode", threshold.ThresholdMode.ToString());
            writer.WriteElementString("ThresholdRange", threshold.ThresholdRange.ToString());
            writer.WriteElementString("Threshold1", threshold.Threshold1.ToString());
            writer.WriteElementString("Threshold2", threshold.Threshold2.ToString());            
            writer.WriteEndElement();
        }

        #endregion

        #region Clone

        public static Threshold Clone(Threshold threshold)
        {
            var clone = new Threshold();
            CopyProperties(threshold, clone);
            return clone;
        }

        /// <summary>
        /// Overwrites all five settings of an existing target in place; Clone applies it to a fresh
        /// Threshold.
        /// </summary>
        public static void CopyProperties(Threshold source, Threshold target)
        {
            target.Threshold1 = source.Threshold1;
            target.Threshold2 = source.Threshold2;
            target.ThresholdMode = source.ThresholdMode;
            target.ThresholdRange = source.ThresholdRange;
            target.AutoThreshold = source.AutoThreshold;
        }
        #endregion Clone
    }
}
