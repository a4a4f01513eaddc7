/*
 * Keeps only the parts of the input region that are round or rectangular enough, and replaces the
 * input region with their union. ExecuteCircularityorRectangularity splits the region into
 * connected components and selects those whose circularity or rectangularity lies between
 * FromValue and 1. It passes them to RegionIntoProcessdata, which merges them into one region.
 * Clone and the XML pair copy and persist the Circularity flag and FromValue.
 */
using System.Globalization;
using System.Xml;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.Services.ICommandServices;
using WELRORA.ImageProcessing.Helpers;
using HalconDotNet;

namespace WELRORA.ImageProcessing.Services.CommandServices
{
    public class CircularityorRectangularityService : BaseAbstractClassForCommandServices, ICircularityorRectangularityService
    {
        #region Execute
        public override void Execute(BaseImageProcessingCommand command, ImageProcessingData processdata)
        {
            ExecuteCircularityorRectangularity(command as CircularityorRectangularityImageProcessingCommand, processdata);
        }
        #endregion Execute

        #region Circularityor Rectangularity Execute & Clone
        public void ExecuteCircularityorRectangularity(CircularityorRectangularityImageProcessingCommand command, ImageProcessingData processdata)
        {
            if (command == null || processdata == null) return;

            // An empty input region is left unchanged and nothing further runs.
            if (HalconHelperMethods.IsRegionEmptyCheck(processdata?.InputRegion))
                return;
            // Splitting into connected components lets each separate blob be tested on its own
            // shape; if the split yields null, InputRegion is kept as it was.
            using (var img = HOperatorSetHelpers.Connection(processdata.InputRegion))
            {
                if (img != null)
                {
                    // Circularity true tests circularity and false tests rectangularity, both over
                    // the range from FromValue to 1. For example, with FromValue 0.8 a component
                    // with circularity 0.95 is kept and one with 0.5 is dropped.
                    if (command.Circularity)
                    {
                        using (var selected = HOperatorSetHelpers.SelectShape(img, "circularity", "and", command.FromValue, 1))
                            RegionIntoProcessdata(processdata, selected);
                    }
                    else
                    {
                        using (var selected = HOperatorSetHelpers.SelectShape(img, "rectangularity", "and", command.FromValue, 1))
                            RegionIntoProcessdata(processdata, selected);
                    }
                }
            }
        }

        /// <summary>
        /// Merges the selected components into one region and stores it as the new InputRegion; a
        /// null selection sets InputRegion to null, so later steps see no region. The merged object
        /// is disposed when the using block ends, right after it has been assigned.
        /// </summary>
        private void RegionIntoProcessdata(ImageProcessingData processdata, HObject selRegions)
        {
            if (selRegions != null)
                using (var img = HOperatorSetHelpers.Union1(selRegions))
                {
                    processdata.InputRegion = img;
                }
            else
                processdata.InputRegion = null;
        }

        public override BaseImageProcessingCommand Clone(BaseImageProcessingCommand command)
        {
            return CloneCircularityorRectangularity(command as CircularityorRectangularityImageProcessingCommand);
        }
        public CircularityorRectangularityImageProcessingCommand CloneCircularityorRectangularity(CircularityorRectangularityImageProcessingCommand command)
        {
            return new CircularityorRectangularityImageProcessingCommand
            {
                Circularity = command.Circularity,
                FromValue = command.FromValue
            };
        }
        #endregion Circularityor Rectangularity Execute & Clone

        #region Circularityor Rectangularity ReadXml & WriteXml
        public override void ReadXml(XmlReader reader, BaseImageProcessingCommand command)
        {
            ReadXmlCircularityorRectangularity(reader, command as CircularityorRectangularityImageProcessingCommand);
        }
        /// <summary>
        /// Reads child elements until the end tag
        /// CircularityorRectangularityImageProcessingCommand, consumes it and returns; unknown
        /// elements are skipped.
        /// </summary>
        public void ReadXmlCircularityorRectangularity(XmlReader reader, CircularityorRectangularityImageProcessingCommand command)
        {
            while (reader.Read())
            {

                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "Circularity":
                                command.Circularity = bool.Parse(reader.ReadString());
                                break;
                            case "FromValue":
                                command.FromValue = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == "CircularityorRectangularityImageProcessingCommand")
                        {
                            reader.ReadEndElement();
                            return;
                        }
                        break;
                }
            }
        }

        public override void WriteXml(XmlWriter writer, BaseImageProcessingCommand command)
        {
            WriteXmlCircularityorRectangularity(writer, command as CircularityorRectangularityImageProcessingCommand);
        }

        public void WriteXmlCircularityorRectangularity(XmlWriter writer, CircularityorRectangularityImageProcessingCommand command)
        {
            writer.WriteStartElement(command.GetType().Name);
            writer.WriteElementString("Circularity", command.Circularity.ToString(CultureInfo.InvariantCulture));
            // The R format writes FromValue in round-trip form, so the invariant-culture parse in
            // the reader restores exactly the same double.
            writer.WriteElementString("FromValue", command.FromValue.ToString("R", CultureInfo.InvariantCulture));

            writer.WriteEndElement();
        }
        #endregion Circularityor Rectangularity ReadXml & WriteXml
    }
}
