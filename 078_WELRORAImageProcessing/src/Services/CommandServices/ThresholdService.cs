/*
 * Thresholds an image into a region and merges it into the region held in the processing data, and
 * moves a threshold command's flags and thresholds into and out of XML and into copies. With
 * UseColorChannel set, the image is split into three channels of the chosen colour space, each
 * channel is thresholded with its own entry of Thresholds, and the three regions are intersected;
 * otherwise a grey version of the image is thresholded with the first entry. In both paths the
 * found region can be limited to the currently remembered region, and Subtract decides whether it
 * replaces InputRegion or is united with it. The general overrides cast the base command with as
 * and forward to the typed methods.
 */
using HalconDotNet;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Xml;
using WELRORA.ImageProcessing.Generics;
using WELRORA.ImageProcessing.Helpers;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.Services.ICommandServices;
using WELRORA.UtilsManaged;

namespace WELRORA.ImageProcessing.Services.CommandServices
{
    public class ThresholdService : BaseAbstractClassForCommandServices, IThresholdService
    {
        #region ICommandService Members
        public override void Execute(BaseImageProcessingCommand command, ImageProcessingData processdata)
        {
            ThresholdExecute(command as ThresholdImageProcessingCommand, processdata);
        }

        public void ThresholdExecute(ThresholdImageProcessingCommand command, ImageProcessingData processdata)
        {
            // A null command, including one that failed the cast, or null data leaves InputRegion
            // unchanged.
            if (command == null || processdata == null) return;

            if (command.UseColorChannel)
            {
                // The source image is the one the helper selects by the Subtract flag, and the
                // channel count is checked before any colour conversion.
                using (HTuple channelCount = HOperatorSetHelpers.CountChannels(ImageProcessingDataHelper.GetImageFromProcessData(command.Subtract, processdata)))
                {
                    // Fewer than three channels, for example a single grey channel, stops the step
                    // with a progress message and no change to InputRegion.
                    if (channelCount < 3)
                    {
                        Utils.ReportProgress(string.Format("Image does not have the required 3 channels. Only {0} channels are available.", channelCount));
                        return;
                    }

                    using (DisposableEnumerable<HObject> channels = HOperatorSetHelpers.ColorSpaceToChannels(command.ColorSpace, ImageProcessingDataHelper.GetImageFromProcessData(command.Subtract, processdata)))
                    {
                        // A null channel set also stops the step with a progress message and
                        // leaves InputRegion as it was.
                        if (channels == null)
                        {
                            Utils.ReportProgress("Channels empty. Further processing not supported");
                            return;
                        }

                        // Channels are taken by position 1 to 3 and are paired below with
                        // Thresholds[0] to Thresholds[2], so this path needs at least three
                        // threshold entries.
                        HObject channel1 = HOperatorSetHelpers.SelectChannelFromThreeChannels(channels, 1);
                        HObject channel2 = HOperatorSetHelpers.SelectChannelFromThreeChannels(channels, 2);
                        HObject channel3 = HOperatorSetHelpers.SelectChannelFromThreeChannels(channels, 3);

                        if (channel1 == null || channel2 == null || channel3 == null)
                        {
                            Utils.ReportProgress("One of the channels is empty. Further processing not supported");
                            return;
                        }

                        using (HObject resultChannel1 = HOperatorSetHelpers.PerformThreshold(command.Thresholds[0], channel1))
                        using (HObject resultChannel2 = HOperatorSetHelpers.PerformThreshold(command.Thresholds[1], channel2))
                        using (HObject resultChannel3 = HOperatorSetHelpers.PerformThreshold(command.Thresholds[2], channel3))
                        {
                            // If any channel yields no pixels, the intersection must be empty too,
                            // so the step ends early; with Subtract set InputRegion is cleared to
                            // null, otherwise it is left as it was.
                            if (HalconHelperMethods.IsRegionEmptyCheck(resultChannel1) || HalconHelperMethods.IsRegionEmptyCheck(resultChannel2) || HalconHelperMethods.IsRegionEmptyCheck(resultChannel3))
                            {
                                if (command.Subtract)
                                    processdata.InputRegion = null;

                                return;
                            }

                            // A pixel is kept only if it passes all three channel thresholds:
                            // channels 1 and 2 are intersected first, then that result with
                            // channel 3.
                            using (HObject result1And2 = HOperatorSetHelpers.Intersection(resultChannel1, resultChannel2))
                            {
                                if (HalconHelperMethods.IsRegionEmptyCheck(result1And2))
                                {
                                    Trace.WriteLine("Intersection between channel 1 region and channel 2 region is not available. Found region will be empty.");
                                    if (command.Subtract)
                                    {
                                        processdata.InputRegion = null;
                                        return;
                                    }
                                    return;
                                }

                                using (HObject result1Until3 = HOperatorSetHelpers.Intersection(result1And2, resultChannel3))
                                {
                                    // An empty final intersection clears InputRegion only when
                                    // Subtract is set; without Subtract nothing changes.
                                    if (HalconHelperMethods.IsRegionEmptyCheck(result1Until3))
                                    {
                                        Trace.WriteLine("Intersection between channel 2 region and channel 3 region is not available. Found region will be empty");
                                        if (command.Subtract)
                                        {
                                            processdata.InputRegion = null;
                                            return;
                                        }
                                    }
                                    else if (command.UseCurrentlyRememberedRegion)
                                    {
                                        // The found region is limited to the remembered region;
                                        // when that region is empty, the step ends without
                                        // touching InputRegion.
                                        HObject remeberdedRegion = processdata.GetCurrentlyRememberedRegion()?.Region;

                                        if (HalconHelperMethods.IsRegionEmptyCheck(remeberdedRegion))
                                            return;

                                        using (HObject regionIntersectionResult = HOperatorSetHelpers.Intersection(remeberdedRegion, result1Until3))
                                        {
                                            // The intersection replaces InputRegion when
                                            // InputRegion is the remembered region itself or is
                                            // empty; otherwise it is added by union. For example,
                                            // with an InputRegion A that differs from the
                                            // remembered region R, and a found region F, the
                                            // result is A ∪ (R ∩ F).
                                            if (processdata.DoesCurrentInputRegionEqualRemeberedRegion())
                                                processdata.InputRegion = regionIntersectionResult;                                            
                                            else if (HalconHelperMethods.IsRegionEmptyCheck(processdata.InputRegion))
                                                processdata.InputRegion = regionIntersectionResult;
                                            else
                                            {
                                                using (HObject regionUnionResult = HOperatorSetHelpers.Union2(processdata.InputRegion, regionIntersectionResult))
                                                    processdata.InputRegion = regionUnionResult;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Subtract makes the found region replace InputRegion;
                                        // otherwise it is united with any region already there, so
                                        // an earlier region A and a found region B give A ∪ B.
                                        if (command.Subtract)
                                            processdata.InputRegion = result1Until3;
                                        else if (HalconHelperMethods.IsRegionEmptyCheck(processdata.InputRegion))
                                            processdata.InputRegion = result1Until3;
                                        else
                                        {
                                            using (HObject unionResult = HOperatorSetHelpers.Union2(processdata.InputRegion, result1Until3))
                                                processdata.InputRegion = unionResult;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // The colour path ends here and never falls through to the grey path below.
                return;
            }

            // The image picked by Subtract is converted to grey and thresholded with only the
            // first entry of Thresholds; later entries matter only in the colour path.
            using (HObject imageSource = HOperatorSetHelpers.Rgb1ToGray(ImageProcessingDataHelper.GetImageFromProcessData(command.Subtract, processdata)))
            using (HObject region = HOperatorSetHelpers.PerformThreshold(command.Thresholds.FirstOrDefault(), imageSource))
            {
                // Here an empty result leaves InputRegion as it is, even when Subtract is set.
                if (HalconHelperMethods.IsRegionEmptyCheck(region))
                    return;

                // The remembered region is used only when RememberedRegions is not null; otherwise
                // the found region takes the plain replace-or-unite path below.
                if (command.UseCurrentlyRememberedRegion && processdata.RememberedRegions != null)
                {
                    HObject regionOfInterest = processdata.GetCurrentlyRememberedRegion().Region;

                    if (HalconHelperMethods.IsRegionEmptyCheck(regionOfInterest))
                        return;

                    using (HObject regionIntersectionResult = HOperatorSetHelpers.Intersection(regionOfInterest, region))
                    {
                        // An empty intersection ends the step with no change, so nothing outside
                        // the remembered region is added.
                        if (HalconHelperMethods.IsRegionEmptyCheck(regionIntersectionResult))
                            return;

                        // This is the same choice as in the colour path: replace when InputRegion
                        // is the remembered region or is empty, otherwise unite.
                        if (processdata.DoesCurrentInputRegionEqualRemeberedRegion())
                            processdata.InputRegion = regionIntersectionResult;
                        else if (HalconHelperMethods.IsRegionEmptyCheck(processdata.InputRegion))
                            processdata.InputRegion = regionIntersectionResult;
                        else
                        {
                            using (HObject regionUnionResult = HOperatorSetHelpers.Union2(processdata.InputRegion, regionIntersectionResult))
                                processdata.InputRegion = regionUnionResult;
                        }
                    }
                }
                else
                {
                    if (command.Subtract)
                        processdata.InputRegion = region;
                    else if (HalconHelperMethods.IsRegionEmptyCheck(processdata.InputRegion))
                        processdata.InputRegion = region;
                    else
                    {
                        using (HObject regionUnionResult = HOperatorSetHelpers.Union2(processdata.InputRegion, region))
                            processdata.InputRegion = regionUnionResult;
                    }
                }
            }
        }

        public override BaseImageProcessingCommand Clone(BaseImageProcessingCommand command)
        {
            return CloneThresholdImageProcessingCommand(command as ThresholdImageProcessingCommand);
        }

        /// <summary>
        /// Copies the flags and the thresholds. The first threshold is copied into the clone's
        /// existing default entry if it has one, so the clone does not end up with an extra leading
        /// threshold. The later thresholds are added as new copies, not the same instances.
        /// </summary>
        public ThresholdImageProcessingCommand CloneThresholdImageProcessingCommand(ThresholdImageProcessingCommand command)
        {
            ThresholdImageProcessingCommand cloned = new ThresholdImageProcessingCommand()
            {
                Subtract = command.Subtract,
                ColorSpace = command.ColorSpace,
                UseCurrentlyRememberedRegion = command.UseCurrentlyRememberedRegion
            };

            int iterator = 0;
            // For example, a source with thresholds T0, T1 and T2, and a new command that already
            // holds one entry D, gives D with T0's values followed by copies of T1 and T2, three
            // entries in all.
            foreach (Threshold t in command.Thresholds)
            {
                if (iterator == 0)
                {
                    Threshold originalFirstThreshold = cloned.Thresholds.FirstOrDefault();
                    if (originalFirstThreshold == null)
                    {
                        cloned.Thresholds.Add(ThresholdSerializationHelper.Clone(t));
                    }
                    else
                    {
                        ThresholdSerializationHelper.CopyProperties(t, originalFirstThreshold);
                    }
                }
                else cloned.Thresholds.Add(ThresholdSerializationHelper.Clone(t));

                iterator++;
            }

            // Set after the copy, so the colour mode's three thresholds are the copied ones.
            cloned.UseColorChannel = command.UseColorChannel;
            return cloned;
        }
        public override void ReadXml(XmlReader reader, BaseImageProcessingCommand command)
        {
            ReadXmlThresholdImageProcessingCommand(reader, command as ThresholdImageProcessingCommand);
        }

        /// <summary>
        /// Reads until the closing tag of the command element. Besides the current elements, it
        /// accepts older flat elements that write one value straight into the first entry of
        /// Thresholds, so those elements rely on the command already holding an entry.
        /// </summary>
        public void ReadXmlThresholdImageProcessingCommand(XmlReader reader, ThresholdImageProcessingCommand command)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:

                        switch (reader.Name)
                        {
                            case "AutoThreshold": //legacy
                                bool autothreshold = bool.Parse(reader.ReadString());
                                command.Thresholds.FirstOrDefault().AutoThreshold = autothreshold;
                                break;
                            case "Sigma": //legacy
                                int sigma = int.Parse(reader.ReadString());
                                break;
                            // Both the "Substract" and "Subtract" spellings set Subtract, while
                            // WriteXml writes only "Subtract".
                            case "Substract":
                                command.Subtract = bool.Parse(reader.ReadString());
                                break;
                            case "ThresholdMode": // legacy
                                ENThresholdMode thresholdMode = (ENThresholdMode)Enum.Parse(typeof(ENThresholdMode), reader.ReadString());
                                command.Thresholds.FirstOrDefault().ThresholdMode = thresholdMode;
                                break;
                            case "ThresholdRange": //legacy
                                ENThresholdRange thresholdRange = (ENThresholdRange)Enum.Parse(typeof(ENThresholdRange), reader.ReadString());
                                command.Thresholds.FirstOrDefault().ThresholdRange = thresholdRange;
                                break;
                            case "Threshold1": // legacy
                                int threshold1 = int.Parse(reader.ReadString());
                                command.Thresholds.FirstOrDefault().Threshold1 = threshold1;
                                break;
                            case "Threshold2": // legacy
                                int threshold2 = int.Parse(reader.ReadString());
                                command.Thresholds.FirstOrDefault().Threshold2 = threshold2;
                                break;
                            case "Thresholds":
                                string str = reader.ReadString();
                                break;
                            // Each Threshold element is read by the helper into a new object,
                            // which is appended after whatever entries the command already holds.
                            case "Threshold":
                                Threshold threshold = new Threshold();
                                ThresholdSerializationHelper.ReadXml(reader, threshold);
                                if (threshold != null)
                                    command.Thresholds.Add(threshold);
                                break;
                            // bool.Parse accepts "True" and "False" in any letter case, which
                            // covers what WriteXml produces.
                            case "UseColorChannel":
                                command.UseColorChannel = bool.Parse(reader.ReadString());
                                break;
                            case "ColorSpace":
                                command.ColorSpace = reader.ReadString();
                                break;
                            case "Subtract":
                                command.Subtract = bool.Parse(reader.ReadString());
                                break;
                            case "UseCurrentlyRememberedRegion":
                                command.UseCurrentlyRememberedRegion = bool.Parse(reader.ReadString());
                                break;
                        }


                        break;
                    case XmlNodeType.EndElement:
                        // The closing Thresholds tag is consumed here, and the next check then
                        // looks at whatever node the reader moved to, so a command end tag right
                        // after it is still caught in the same pass.
                        if (reader.Name == "Thresholds")
                            reader.ReadEndElement();

                        if (reader.Name == "ThresholdImageProcessingCommand")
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
            WriteXmlThresholdImageProcessingCommand(writer, command as ThresholdImageProcessingCommand);
        }

        /// <summary>
        /// Writes an element named after the runtime type, then the Thresholds block only when
        /// there is at least one entry, then the three flags and ColorSpace.
        /// </summary>
        public void WriteXmlThresholdImageProcessingCommand(XmlWriter writer, ThresholdImageProcessingCommand command)
        {
            writer.WriteStartElement(command.GetType().Name);

            if ((command.Thresholds != null) && (command.Thresholds.Count > 0))
            {
                writer.WriteStartElement("Thresholds");

                foreach (Threshold t in command.Thresholds)
                    ThresholdSerializationHelper.WriteXml(writer, t);

                writer.WriteEndElement();
            }

            // bool.ToString with the invariant culture gives "True" or "False", which bool.Parse
            // in ReadXml reads back.
            writer.WriteElementString("UseColorChannel", command.UseColorChannel.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("UseCurrentlyRememberedRegion", command.UseCurrentlyRememberedRegion.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("ColorSpace", command.ColorSpace);
            writer.WriteElementString("Subtract", command.Subtract.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
        #endregion
    }
}
