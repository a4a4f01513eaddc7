/*
 * Reduces the image to one channel or to grey, applying the same step to the reduced and the
 * unreduced processed image so both stay in the same form. Execute downcasts the generic command
 * and hands it to ExecuteAccesChannel. That method either converts to grey or picks one channel,
 * going through GetColorSpaceChannel when the colour space is not rgb. It also writes the chosen
 * colour space name, or null in grey mode, to the shared editor singleton. Clone and the XML pair
 * copy and persist ChannelNr, BWMode and ColorSpace.
 */
using HalconDotNet;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using WELRORA.ImageProcessing.Generics;
using WELRORA.ImageProcessing.Helpers;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.Services.ICommandServices;
using WELRORA.ImageProcessing.ViewModels;

namespace WELRORA.ImageProcessing.Services.CommandServices
{
    public class AccesChannelService : BaseAbstractClassForCommandServices, IAccessChannelService
    {
        #region Execute
        public override void Execute(BaseImageProcessingCommand command, ImageProcessingData processdata)
        {
            ExecuteAccesChannel(command as AccessChannelImageProcessingCommand, processdata);
        }
        #endregion Execute

        #region AccesChannel Execute & Clone
        public void ExecuteAccesChannel(AccessChannelImageProcessingCommand command, ImageProcessingData imageprocessdata)
        {
            // The as-cast in Execute yields null for any other command type, so a mismatched
            // command or missing data returns without touching either image.
            if (command == null || imageprocessdata == null) return;
            // The channel count is taken from the reduced image only, and that one count decides
            // the branch for both images.
            using (HTuple countChannels = HOperatorSetHelpers.CountChannels(imageprocessdata.ReducedProcessedImage))
            {
                // Grey mode applies only to multi-channel input; a single-channel image with
                // BWMode set falls to the else branch, where the channel count check leaves it
                // unchanged.
                if (command.BWMode && countChannels > 1)
                {
                    // Clearing the colour space name marks the picture as grey for the editor
                    // singleton.
                    ImageProcessingEditorSingleton.Instance.PictureColorSpaceName = null;
                    // Each converted image is disposed when its using block ends, right after it
                    // has been assigned.
                    using (var img = HOperatorSetHelpers.Rgb1ToGray(imageprocessdata.ReducedProcessedImage)) imageprocessdata.ReducedProcessedImage = img;
                    using (var img = HOperatorSetHelpers.Rgb1ToGray(imageprocessdata.UnreducedProcessedImage)) imageprocessdata.UnreducedProcessedImage = img;
                }
                else
                {
                    // The colour space name is recorded even when no channel is extracted below,
                    // for example when ChannelNr is 0.
                    ImageProcessingEditorSingleton.Instance.PictureColorSpaceName = command.ColorSpace;
                    // ChannelNr 0 means keep all channels: nothing is extracted and both images
                    // stay as they are.
                    if (command.ChannelNr != 0 && countChannels > 1)
                    {
                        // For rgb the channel is read straight from the image, with no colour
                        // transform.
                        if (command.ColorSpace == "rgb")
                        {
                            using (var img = HOperatorSetHelpers.AccessChannel(imageprocessdata.ReducedProcessedImage, command.ChannelNr)) imageprocessdata.ReducedProcessedImage = img;
                            using (var img = HOperatorSetHelpers.AccessChannel(imageprocessdata.UnreducedProcessedImage, command.ChannelNr)) imageprocessdata.UnreducedProcessedImage = img;
                        }
                        else
                        {
                            // If the image does not have exactly three channels,
                            // GetColorSpaceChannel returns null, and the image is then left as
                            // it is.
                            using (var img = GetColorSpaceChannel(imageprocessdata.ReducedProcessedImage, command.ColorSpace, command.ChannelNr)) if (img != null) imageprocessdata.ReducedProcessedImage = img;
                            using (var img = GetColorSpaceChannel(imageprocessdata.UnreducedProcessedImage, command.ColorSpace, command.ChannelNr)) if (img != null) imageprocessdata.UnreducedProcessedImage = img;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits a three-channel image into its single channels, transforms them from rgb into
        /// colorSpace when that is not rgb, and returns the channel chosen by channelNr as a new
        /// HObject; any other channel count returns null. For example, a three-channel image with
        /// colorSpace hsv and channelNr 2 is split into three grey images, transformed to hsv, and
        /// the channel selected by 2 is returned. ExecuteAccesChannel disposes the result after
        /// assigning it.
        /// </summary>
        private HObject GetColorSpaceChannel(HObject image, string colorSpace, int channelNr)
        {
            HObject resultImage = null;
            using (HTuple countChannels = HOperatorSetHelpers.CountChannels(image))
            {
                if ((int)countChannels == 3)
                {
                    // The three single-channel images are disposed by the nested using blocks
                    // after the result has been built from them.
                    using (HObject grey1 = HOperatorSetHelpers.AccessChannel(image, 1))
                    {
                        using (HObject grey2 = HOperatorSetHelpers.AccessChannel(image, 2))
                        {
                            using (HObject grey3 = HOperatorSetHelpers.AccessChannel(image, 3))
                            {
                                if (colorSpace != "rgb")
                                {
                                    // The transformed channels are disposed together with the
                                    // enumerable once the selected one has been wrapped.
                                    using (DisposableEnumerable<HObject> grayChannels = HOperatorSetHelpers.TransFromRgb(grey1, grey2, grey3, colorSpace))
                                    {
                                        using (var resultRegion = HOperatorSetHelpers.SelectChannelFromThreeChannels(grayChannels, channelNr))
                                        {
                                            // The selected channel is wrapped in a new HObject
                                            // before the using block disposes resultRegion, and
                                            // that new object is what the caller receives.
                                            resultImage = new HObject(resultRegion);
                                            return resultImage;
                                        }
                                    }
                                }
                                else
                                {
                                    List<HObject> grayChannels = new List<HObject>
                                    {
                                        grey1,grey2,grey3
                                    };
                                    using (var resultRegion = HOperatorSetHelpers.SelectChannelFromThreeChannels(grayChannels, channelNr))
                                    {
                                        resultImage = new HObject(resultRegion);
                                        return resultImage;
                                    }
                                }

                            }
                        }
                    }
                }
            }
            // Reached only when the image does not have exactly three channels, so the result is
            // null.
            return resultImage;
        }

        public override BaseImageProcessingCommand Clone(BaseImageProcessingCommand command)
        {
            return CloneAccessChannel(command as AccessChannelImageProcessingCommand);
        }
        /// <summary>
        /// Carries the channel choice, grey mode and colour space over into a new command.
        /// </summary>
        public AccessChannelImageProcessingCommand CloneAccessChannel(AccessChannelImageProcessingCommand command)
        {
            return new AccessChannelImageProcessingCommand
            {
                ChannelNr = command.ChannelNr,
                BWMode = command.BWMode,
                ColorSpace = command.ColorSpace
            };
        }
        #endregion AccesChannel Execute & Clone

        #region AccesChannel ReadXml & WriteXml
        public override void ReadXml(XmlReader reader, BaseImageProcessingCommand command)
        {
            ReadXmlAccessChannel(reader, command as AccessChannelImageProcessingCommand);
        }
        /// <summary>
        /// Reads child elements until the end tag AccessChannelImageProcessingCommand, consumes
        /// that tag and returns; unknown elements are skipped. A Channel element holds an
        /// ENColorChannel name whose numeric value becomes ChannelNr, while ChannelNr holds the
        /// number itself. Either form sets the same property, and a later element overrides an
        /// earlier one.
        /// </summary>
        public void ReadXmlAccessChannel(XmlReader reader, AccessChannelImageProcessingCommand command)
        {
            while (reader.Read())
            {

                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "Channel":
                                // Enum.Parse throws ArgumentException for a name not in
                                // ENColorChannel, and int.Parse and bool.Parse below throw
                                // FormatException on malformed text.
                                var enchannel = (ENColorChannel)Enum.Parse(typeof(ENColorChannel), reader.ReadString());
                                command.ChannelNr = (int)enchannel;
                                break;
                            case "ChannelNr":
                                command.ChannelNr = int.Parse(reader.ReadString());
                                break;
                            case "ColorSpace":
                                command.ColorSpace = reader.ReadString();
                                break;
                            case "BWMode":
                                command.BWMode = bool.Parse(reader.ReadString());
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == "AccessChannelImageProcessingCommand")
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
            WriteXmlAccessChannel(writer, command as AccessChannelImageProcessingCommand);
        }

        /// <summary>
        /// Writes under the runtime type name, which the reader's end-tag check matches while that
        /// name is AccessChannelImageProcessingCommand; ChannelNr is always stored as a number,
        /// never as a Channel name.
        /// </summary>
        public void WriteXmlAccessChannel(XmlWriter writer, AccessChannelImageProcessingCommand command)
        {
            writer.WriteStartElement(command.GetType().Name);
            writer.WriteElementString("ChannelNr", $"{command.ChannelNr.ToString()}");
            writer.WriteElementString("BWMode", command.BWMode.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("ColorSpace", command.ColorSpace);

            writer.WriteEndElement();
        }
        #endregion AccesChannel ReadXml & WriteXml
    }
}
