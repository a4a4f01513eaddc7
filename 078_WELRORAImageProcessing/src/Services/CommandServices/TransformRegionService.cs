/*
 * Reshapes the region held in the processing data with a chosen shape transform, applied either to
 * the region as one piece or to each connected part on its own. It also moves the command's Shape
 * and FullSelection settings into and out of XML and into copies. The general overrides cast the
 * base command with as and forward to the typed methods, so a command of another type arrives as
 * null and leaves the data unchanged. WriteXml writes the elements that ReadXml looks for, so a
 * written command reads back with the same settings.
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
    public class TransformRegionService : BaseAbstractClassForCommandServices, ITransformRegionService
    {
        public override void Execute(BaseImageProcessingCommand command, ImageProcessingData processdata)
        {
            TransformRegionExecute(command as TransformRegionImageProcessingCommand, processdata);
        }

        public void TransformRegionExecute(TransformRegionImageProcessingCommand command, ImageProcessingData processdata)
        {
            if (command == null || processdata == null) return;

            //check if empty
            if (HalconHelperMethods.IsRegionEmptyCheck(processdata.InputRegion)) return;

            // FullSelection transforms the whole region at once: several objects are first merged
            // by Union1 into one, so two separate blobs get one shape computed over both rather
            // than one shape each.
            if (command.FullSelection)
            {
                // channelCount holds the number of objects in InputRegion, not a number of image
                // channels.
                using (HTuple channelCount = HOperatorSetHelpers.CountObj(processdata.InputRegion))
                {
                    if (channelCount > 1)
                    {
                        using (HObject temp = HOperatorSetHelpers.Union1(processdata.InputRegion))
                            processdata.InputRegion = temp;
                    }

                    if (!HalconHelperMethods.IsRegionEmptyCheck(processdata.InputRegion))
                    {
                        using (HObject temp = HOperatorSetHelpers.ShapeTrans(processdata.InputRegion, command.Shape.ToString()))
                            processdata.InputRegion = temp;
                    }
                }
            }
            else
            {
                // Otherwise the region is split into its connected components, each component is
                // transformed separately, and the results are united, so three blobs give the
                // union of three shapes.
                using (HObject tempConnected = HOperatorSetHelpers.Connection(processdata.InputRegion))
                {
                    if (tempConnected == null) return;

                    using (HTuple channelCount = HOperatorSetHelpers.CountObj(tempConnected))
                    {
                        HObject tempFinal = null;
                        try
                        {
                            // Components are selected with 1-based indices, as SelectObj expects,
                            // from 1 up to the object count.
                            for (int c = 1; c <= channelCount; c++)
                            {
                                using (HObject partitionResult = HOperatorSetHelpers.SelectObj(tempConnected, c))
                                {
                                    //check if empty
                                    if (HalconHelperMethods.IsRegionEmptyCheck(partitionResult)) continue;

                                    using (HObject transformResult = HOperatorSetHelpers.ShapeTrans(partitionResult, command.Shape.ToString()))
                                    {
                                        // The first non-empty result starts the accumulator
                                        // through Union1; each later result is united with it, and
                                        // the previous accumulator is disposed before it is
                                        // replaced by a clone of the union.
                                        if (HalconHelperMethods.IsRegionEmptyCheck(tempFinal))
                                            using (HObject tempResult = HOperatorSetHelpers.Union1(transformResult)) tempFinal = tempResult?.Clone(); // once it goes out of scope this object must not get disposed nor can it use AutoDispose
                                        else
                                            using (HObject unionResult = HOperatorSetHelpers.Union2(tempFinal, transformResult))
                                            {
                                                tempFinal?.Dispose();
                                                tempFinal = unionResult?.Clone(); // once it goes out of scope this object must not get disposed nor can it use AutoDispose
                                            }
                                    }
                                }

                            }
                            // If every component was empty, tempFinal is still null and
                            // InputRegion is set to null.
                            processdata.InputRegion = tempFinal;
                        }
                        finally
                        {
                            // The finally block disposes the local accumulator on every exit,
                            // including an exception inside the loop.
                            tempFinal?.Dispose();
                        }
                    }
                }
            }
        }
        #region ICommandService Members
        public override BaseImageProcessingCommand Clone(BaseImageProcessingCommand command)
        {
            return CloneTransformRegionImageProcessingCommand(command as TransformRegionImageProcessingCommand);
        }

        public TransformRegionImageProcessingCommand CloneTransformRegionImageProcessingCommand(TransformRegionImageProcessingCommand command)
        {
            return new TransformRegionImageProcessingCommand()
            {
                Shape = command.Shape,
                FullSelection = command.FullSelection
            };
        }

        public override void ReadXml(XmlReader reader, BaseImageProcessingCommand command)
        {
            ReadXmlTransformRegionImageProcessingCommand(reader, command as TransformRegionImageProcessingCommand);
        }

        public void ReadXmlTransformRegionImageProcessingCommand(XmlReader reader, TransformRegionImageProcessingCommand command)
        {
            // Reads until the closing tag of the command element; other elements are passed over,
            // and Enum.Parse or bool.Parse throw on values they cannot read.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:

                        switch (reader.Name)
                        {
                            case "Shape":
                                command.Shape = (ENShapeTypes)Enum.Parse(typeof(ENShapeTypes), reader.ReadString());
                                break;

                            case "FullSelection":
                                command.FullSelection = bool.Parse(reader.ReadString());
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == "TransformRegionImageProcessingCommand")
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
            WriteXmlTransformRegionImageProcessingCommand(writer, command as TransformRegionImageProcessingCommand);
        }

        public void WriteXmlTransformRegionImageProcessingCommand(XmlWriter writer, TransformRegionImageProcessingCommand command)
        {
            writer.WriteStartElement(command.GetType().Name);
            writer.WriteElementString("Shape", command.Shape.ToString());
            // FullSelection is written as "True" or "False", which bool.Parse in ReadXml reads
            // back.
            writer.WriteElementString("FullSelection", command.FullSelection.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
        #endregion
    }
}
