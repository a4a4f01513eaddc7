/*
 * Applies smoothing to the two processed images held in the processing data, and moves a smoothing
 * command's two settings, Filter and Alpha, into and out of XML and into copies. Each general
 * override casts the base command with as and hands it to its typed method, so a command of
 * another type reaches that method as null. WriteXml writes the elements that ReadXml looks for,
 * and both use the invariant culture for Alpha, so a written command reads back with the same
 * values.
 */
using HalconDotNet;
using System;
using System.Globalization;
using System.Xml;
using WELRORA.ImageProcessing.Helpers;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.Services.ICommandServices;

namespace WELRORA.ImageProcessing.Services.CommandServices
{
    public class SmoothenService : BaseAbstractClassForCommandServices, ISmoothenService
    {
        #region ICommandService Members
        public override void Execute(BaseImageProcessingCommand command, ImageProcessingData processdata)
        {
            SmoothenImageExecute(command as SmoothenImageProcessingCommand, processdata);
        }

        public void SmoothenImageExecute(SmoothenImageProcessingCommand command, ImageProcessingData processdata)
        {
            // A null command, including one that failed the cast, or null data leaves both images
            // unchanged.
            if (command == null || processdata == null) return;

            // The same filter name and Alpha are applied first to the reduced image and then to
            // the unreduced one, so both images are smoothed alike; the filter is passed by its
            // enum name.
            using (HObject reduced = HOperatorSetHelpers.SmoothImage(processdata.ReducedProcessedImage, command.Filter.ToString(), command.Alpha))
                processdata.ReducedProcessedImage = reduced;

            using (HObject unreduced = HOperatorSetHelpers.SmoothImage(processdata.UnreducedProcessedImage, command.Filter.ToString(), command.Alpha))
                processdata.UnreducedProcessedImage = unreduced;
        }
        public override void ReadXml(XmlReader reader, BaseImageProcessingCommand command)
        {
            ReadXmlSmoothenImageProcessingCommand(reader, command as SmoothenImageProcessingCommand);
        }

        public void ReadXmlSmoothenImageProcessingCommand(XmlReader reader, SmoothenImageProcessingCommand command)
        {
            // Reads node by node until the closing tag of the command element; elements with other
            // names are passed over, and Enum.Parse or double.Parse throw on a value they cannot
            // read.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "Filter":
                                command.Filter = (ENSmoothFilters)Enum.Parse(typeof(ENSmoothFilters), reader.ReadString());
                                break;
                            case "Alpha":
                                command.Alpha = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Consuming the end tag here leaves the reader past this command for
                        // whatever reads next.
                        if (reader.Name == "SmoothenImageProcessingCommand")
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
            WriteXmlSmoothenImageProcessingCommand(writer, command as SmoothenImageProcessingCommand);
        }

        public void WriteXmlSmoothenImageProcessingCommand(XmlWriter writer, SmoothenImageProcessingCommand command)
        {
            writer.WriteStartElement(command.GetType().Name);
            writer.WriteElementString("Filter", command.Filter.ToString());
            // The invariant culture writes a dot as the decimal separator, so 0.5 is written as
            // "0.5" rather than "0,5", which matches the invariant parse in ReadXml.
            writer.WriteElementString("Alpha", command.Alpha.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
        public override BaseImageProcessingCommand Clone(BaseImageProcessingCommand command)
        {
            return CloneSmoothenImageProcessingCommand(command as SmoothenImageProcessingCommand);
        }

        public SmoothenImageProcessingCommand CloneSmoothenImageProcessingCommand(SmoothenImageProcessingCommand command)
        {
            return new SmoothenImageProcessingCommand()
            {
                Filter = command.Filter,
                Alpha = command.Alpha
            };
        }
        #endregion
    }
}
