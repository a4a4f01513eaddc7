/*
 * Grows the current input region with a rectangular or circular structuring element, merges the
 * grown parts into one region and writes it back as processData.InputRegion. DilationExecute picks
 * the operator from StructElement and passes the union to RegionToProcessData, which can limit it
 * to the currently remembered region. Clone, ReadXml and WriteXml copy and persist the five
 * settings. Doubles are written in invariant round-trip form so they read back unchanged.
 */
using HalconDotNet;
using WELRORA.ImageProcessing.Helpers;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.Services.ICommandServices;

namespace WELRORA.ImageProcessing.Services.CommandServices
{
    public class DilationService
        : BaseAbstractClassForCommandServices, IDilationService
    {
        /// <summary>
        /// Casts with as; a command of an unrelated type arrives as null and leaves the data
        /// unchanged.
        /// </summary>
        public override void Execute(
            BaseImageProcessingCommand command,
            ImageProcessingData processdata)
        {
            DilationExecute(
                command as DilationImageProcessingCommand,
                processdata);
        }

        public void DilationExecute(
            DilationImageProcessingCommand command,
            ImageProcessingData processData)
        {
            if (command == null
                || processData == null)
            {
                return;
            }
            // An empty or missing input region leaves InputRegion as it was.
            if (HalconHelperMethods.IsRegionEmptyCheck(processData?.InputRegion))
            {
                return;
            }
            // Rectangle uses Width and Height. Any other StructElement value falls through to the
            // circle with Diameter, and Width and Height are then not read.
            if (command.StructElement == ENStructuringElements.Rectangle)
            {
                using (var dilationregion = HOperatorSetHelpers.DilationRectangle(
                    processData.InputRegion,
                    command.Width,
                    command.Height))
                {
                    // Union1 merges all dilated regions into one, whether or not they grew into
                    // each other.
                    using (var regionunion = HOperatorSetHelpers.Union1(dilationregion))
                    {
                        RegionToProcessData(command, processData, regionunion);
                    }
                }
            }
            else
            {
                using (var dilationregion = HOperatorSetHelpers.DilationCircle(
                    processData.InputRegion,
                    command.Diameter))
                {
                    using (var regionunion = HOperatorSetHelpers.Union1(dilationregion))
                    {
                        RegionToProcessData(command, processData, regionunion);
                    }
                }
            }
        }

        /// <summary>
        /// Decides what becomes InputRegion. With UseCurrentlyRememberedRegion set and at least one
        /// region remembered, it is the union cut to the current remembered region; otherwise it is
        /// the union as is.
        /// </summary>
        private void RegionToProcessData(
            DilationImageProcessingCommand command,
            ImageProcessingData processData,
            HObject regionunion)
        {
            if (command.UseCurrentlyRememberedRegion
                && processData.RememberedRegions != null
                && processData.RememberedRegions.Count > 0)
            {
                var rememberedRegion = processData.GetCurrentlyRememberedRegion()?.Region;
                // A null or empty remembered region falls back to the plain union instead of
                // intersecting with nothing, which would give an empty result.
                if (!HalconHelperMethods.IsRegionEmptyCheck(rememberedRegion))
                {
                    // The intersection keeps the dilation from reaching past the remembered
                    // region.
                    using (var intersectionregion = HOperatorSetHelpers.Intersection(rememberedRegion, regionunion))
                    {
                        processData.InputRegion = intersectionregion;
                    }
                }
                else
                {
                    processData.InputRegion = regionunion;
                    return;
                }
            }
            else
            {
                processData.InputRegion = regionunion;
            }
        }

        public override BaseImageProcessingCommand Clone(BaseImageProcessingCommand command)
        {
            return CloneDilationImageProcessingCommand(command as DilationImageProcessingCommand);
        }

        /// <summary>
        /// Copies all five settings into a new command.
        /// </summary>
        public DilationImageProcessingCommand CloneDilationImageProcessingCommand(DilationImageProcessingCommand command)
        {
            return new DilationImageProcessingCommand
            {
                StructElement = command.StructElement,
                Width = command.Width,
                Height = command.Height,
                Diameter = command.Diameter,
                UseCurrentlyRememberedRegion = command.UseCurrentlyRememberedRegion
            };
        }

        public override void ReadXml(System.Xml.XmlReader reader, BaseImageProcessingCommand command)
        {
            ReadXmlDilationImageProcessingCommand(reader, command as DilationImageProcessingCommand);
        }

        /// <summary>
        /// Reads elements until the DilationImageProcessingCommand end tag, skipping unknown names.
        /// Enum.Parse is case-sensitive and throws on a name that is not in ENStructuringElements.
        /// </summary>
        public void ReadXmlDilationImageProcessingCommand(
            System.Xml.XmlReader reader,
            DilationImageProcessingCommand command)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "StructElement":
                                command.StructElement = (ENStructuringElements)
                                    System.Enum.Parse(
                                        typeof(ENStructuringElements),
                                        reader.ReadString());
                                break;
                            case "Width":
                                // Invariant culture matches WriteXml, so 2.5 reads back as 2.5
                                // whatever the machine's locale.
                                command.Width = double.Parse(
                                    reader.ReadString(),
                                    System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            case "Height":
                                command.Height = double.Parse(
                                    reader.ReadString(),
                                    System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            case "Diameter":
                                command.Diameter = double.Parse(
                                    reader.ReadString(),
                                    System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            case "UseCurrentlyRememberedRegion":
                                command.UseCurrentlyRememberedRegion = bool.Parse(
                                    reader.ReadString());
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.EndElement:
                        if (reader.Name == "DilationImageProcessingCommand")
                        {
                            reader.ReadEndElement();
                            return;
                        }
                        break;
                }
            }
        }

        public override void WriteXml(System.Xml.XmlWriter writer, BaseImageProcessingCommand command)
        {
            WriteXmlDilationImageProcessingCommand(writer, command as DilationImageProcessingCommand);
        }

        public void WriteXmlDilationImageProcessingCommand(
            System.Xml.XmlWriter writer,
            DilationImageProcessingCommand command)
        {
            // The runtime type name must equal DilationImageProcessingCommand for ReadXml to find
            // its end tag.
            writer.WriteStartElement(command.GetType().Name);
            writer.WriteElementString(
                "StructElement",
                command.StructElement.ToString());
            // The R format round-trips the double exactly, so 0.1 is still 0.1 after reading back.
            writer.WriteElementString(
                "Width",
                command.Width.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString(
                "Height",
                command.Height.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString(
                "Diameter",
                command.Diameter.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString(
                "UseCurrentlyRememberedRegion",
                command.UseCurrentlyRememberedRegion.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
    }
}
