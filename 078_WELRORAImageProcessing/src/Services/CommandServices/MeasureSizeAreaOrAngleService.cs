/*
 * Records the area, width, height and orientation of a region in processData.MeasurementData.
 * MeasureSizeAreaOrAngleExecute takes one of two inputs and hands it to
 * PerformMeasureSizeAreaOrAngleExecute: a remembered region found by the command's Source GUID
 * together with its stored label, or processData.InputRegion with the command's own Label.
 * PerformMeasureSizeAreaOrAngleExecute splits the region into connected components and measures
 * the border contour of each. When Combine is set it adds one Area entry for all components plus
 * Width, Height and Angle entries for their union; otherwise it adds four entries per component.
 * Each entry takes the current list count as its Index, and the remaining methods copy the command
 * and write or read its settings as XML.
 */
namespace WELRORA.ImageProcessing.Services.CommandServices {
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Xml;

    using HalconDotNet;

    using WELRORA.ImageProcessing.Generics;
    using WELRORA.ImageProcessing.Helpers;
    using WELRORA.ImageProcessing.Models;
    using WELRORA.ImageProcessing.Services.ICommandServices;

    /// <summary>
    /// This Command implements the area, size and angle measurement of regions. 
    /// </summary>
    public class MeasureSizeAreaOrAngleService : BaseAbstractClassForCommandServices,
                                                 IMeasureSizeAreaOrAngleService {
        #region Public methods

        /// <summary>
        /// The Execute method of this Service.
        /// </summary>
        /// <param name="command">The Command which to Execute.</param>
        /// <param name="processdata">The Processdata from an earlier Command.</param>
        public override void Execute(BaseImageProcessingCommand command, ImageProcessingData processdata) {
            // A command of another type becomes null here and is ignored by the guard that
            // follows.
            this.MeasureSizeAreaOrAngleExecute(command as MeasureSizeAreaOrAngle, processdata);
        }

        /// <summary>
        /// Actual Measure Size Area Or Angle method.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="processData">The process data.</param>
        public void MeasureSizeAreaOrAngleExecute(MeasureSizeAreaOrAngle command,
                                                  ImageProcessingData processData) {
            // Guard clauses
            if (command == null || processData == null) {
                // Null arguments end the call with no entries added.
                return;
            }

            // With UseRememberedRegions the region and label come from the first remembered entry
            // whose GUID equals Source. An unmatched Source passes a null region and label, and
            // the emptiness check in the next method decides what happens.
            if (command.UseRememberedRegions) {
                var specificRegion =
                    processData.RememberedRegions.FirstOrDefault(f => f.GuID == command.Source);
                this.PerformMeasureSizeAreaOrAngleExecute(
                                                          command,
                                                          processData,
                                                          specificRegion?.Region,
                                                          specificRegion?.Label);
            }
            else {
                // Otherwise the input region of the processing data is measured, and the command's
                // own Label names the entries.
                this.PerformMeasureSizeAreaOrAngleExecute(
                                                          command,
                                                          processData,
                                                          processData.InputRegion,
                                                          command.Label);
            }
        }

        /// <summary>
        /// Measures area, width, height and angle of an image region.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="processData">The process data.</param>
        /// <param name="region">The region.</param>
        /// <param name="label">The label.</param>
        private void PerformMeasureSizeAreaOrAngleExecute(MeasureSizeAreaOrAngle command,
                                                          ImageProcessingData processData,
                                                          HObject region,
                                                          string label) {
            // An empty region adds nothing.
            if (HalconHelperMethods.IsRegionEmptyCheck(region)) {
                return;
            }

            // Connection splits the region into its connected components so that each part is
            // measured on its own. If no component remains, the method returns without entries.
            using (var connection = HOperatorSetHelpers.Connection(region)) {
                if (HalconHelperMethods.IsRegionEmptyCheck(connection)) {
                    return;
                }

                // Each component's border becomes a contour. AreaCenterXld then gives an area and
                // centroid per contour, and SmallestRectangle2Xld gives a rotated rectangle per
                // contour with centre, phi and the half-lengths length1 and length2. The using
                // blocks dispose of all three Halcon objects when measuring ends.
                using (var xld = HOperatorSetHelpers.GenContourRegionXld(connection, "border"))
                using (var areacentersXld = HOperatorSetHelpers.AreaCenterXld(xld))
                using (var smallestRectangle2XLD = HOperatorSetHelpers.SmallestRectangle2Xld(xld)) {
                    areacentersXld.TryGetValue("area", out var arearesults);
                    areacentersXld.TryGetValue("row", out var rowresults);
                    areacentersXld.TryGetValue("column", out var colresults);

                    // largestRowResults and largestColResults hold the centre of each contour's
                    // rectangle, parallel to the area tuples, so index cnt refers to the same
                    // contour in every tuple.
                    smallestRectangle2XLD.TryGetValue("row", out var largestRowResults);
                    smallestRectangle2XLD.TryGetValue("column", out var largestColResults);
                    smallestRectangle2XLD.TryGetValue("phi", out var smallestAngleResults);
                    smallestRectangle2XLD.TryGetValue("length1", out var smallestLength1Results);
                    smallestRectangle2XLD.TryGetValue("length2", out var smallestLength2Results);

                    // The number of areas sets the loop bound and the naming rule below; zero
                    // areas add nothing.
                    int len = arearesults.Length;

                    if (len > 0) {
                        if (command.Combine) {
                            // Area is the sum of the contour areas. Row, Column and Angle are
                            // plain averages over the contours, not weighted by area: areas 100
                            // and 300 with centroid rows 10 and 30 give Area 400 and Row 20.
                            processData.MeasurementData.Add(new MeasurementData {
                                Index = processData.MeasurementData.Count,
                                Label = label,
                                Type = "Area",
                                Value = (double)arearesults.TupleSum(),
                                Row = (double)(rowresults.TupleSum() / rowresults.Length),
                                Column = (double)(colresults.TupleSum() / colresults.Length),
                                Angle = (double)(smallestAngleResults.TupleSum() / smallestAngleResults.Length)
                            });

                            // For the combined size the components are merged back and measured as
                            // one region. That region's centroid and rectangle give the position
                            // and phi of the remaining three entries.
                            using (var union = HOperatorSetHelpers.Union1(connection)) {
                                using (var areacenters = HOperatorSetHelpers.AreaCenter(union)) {
                                    // rowresults1 and colresults2 are the centroid of the union
                                    // region, not of its contours.
                                    areacenters.TryGetValue("row", out var rowresults1);
                                    areacenters.TryGetValue("column", out var colresults2);
                                    using (var smallestRectangle2 = HOperatorSetHelpers.SmallestRectangle2(union)) {
                                        // Phi and both half-lengths are read from the rectangle
                                        // of the union.
                                        smallestRectangle2.TryGetValue("phi", out var phi);
                                        smallestRectangle2.TryGetValue("length1", out var length1);
                                        smallestRectangle2.TryGetValue("length2", out var length2);

                                        // Width is the smaller of the union rectangle's full
                                        // length and the sum of the contour rectangles' full
                                        // lengths. Example: union length1 40 and contour length1
                                        // values 12 and 18 give 80 and 60, so the width is 60.
                                        // With a component sum of 50 (100 doubled) the width would
                                        // be 80. A single component may give two different
                                        // lengths, because one is measured on the region and the
                                        // other on its contour.
                                        HTuple twiceLength1 = 2 * length1;
                                        HTuple twiceLength1Sum = 2 * smallestLength1Results.TupleSum();
                                        var widthresult = twiceLength1Sum > twiceLength1 ? twiceLength1 : twiceLength1Sum;

                                        processData.MeasurementData.Add(new MeasurementData {
                                                                                                Index =
                                                                                                    processData
                                                                                                        .MeasurementData
                                                                                                        .Count,
                                                                                                Label = label,
                                                                                                Type = "Width",
                                                                                                Value = widthresult,
                                                                                                Row = rowresults1,
                                                                                                Column = colresults2,
                                                                                                Angle = phi
                                                                                            });

                                        // Height follows the same minimum rule with length2, the
                                        // rectangle's other half-length.
                                        HTuple twiceLength2 = 2 * length2;
                                        HTuple twiceLength2Sum = 2 * smallestLength2Results.TupleSum();
                                        var heightresult = twiceLength2Sum > twiceLength2 ? twiceLength2 : twiceLength2Sum;

                                        processData.MeasurementData.Add(new MeasurementData {
                                                                                                Index =
                                                                                                    processData
                                                                                                        .MeasurementData
                                                                                                        .Count,
                                                                                                Label = label,
                                                                                                Type = "Height",
                                                                                                Value = heightresult,
                                                                                                Row = rowresults1,
                                                                                                Column = colresults2,
                                                                                                Angle = phi
                                                                                            });

                                        // The Angle entry repeats phi of the union rectangle as
                                        // its value and as its angle.
                                        processData.MeasurementData.Add(new MeasurementData {
                                                                                                Index =
                                                                                                    processData
                                                                                                        .MeasurementData
                                                                                                        .Count,
                                                                                                Label = label,
                                                                                                Type = "Angle",
                                                                                                Value = phi,
                                                                                                Row = rowresults1,
                                                                                                Column = colresults2,
                                                                                                Angle = phi
                                                                                            });
                                    }
                                }
                            }
                        }
                        else {
                            // Without Combine every contour adds four entries in the order Area,
                            // Width, Height, Angle, so three components give twelve entries.
                            for (int cnt = 0; cnt < len; cnt++) {
                                string current = $"{label}";
                                // Labels carry the component index only when there are at least
                                // two components. Label "Hole" with three components gives "Hole
                                // 0", "Hole 1" and "Hole 2", while a single component keeps
                                // "Hole".
                                if (len >= 2) {
                                    current = $"{label} {cnt}";
                                }

                                // The Area entry is placed at the contour's centroid, while the
                                // three entries that follow use the rectangle centre.
                                processData.MeasurementData.Add(new MeasurementData {
                                                                                        Index =
                                                                                            processData.MeasurementData
                                                                                                .Count,
                                                                                        Label = $"{current}",
                                                                                        Type = "Area",
                                                                                        Value = arearesults[cnt],
                                                                                        Row = rowresults[cnt],
                                                                                        Column = colresults[cnt],
                                                                                        Angle = smallestAngleResults[cnt]
                                                                                    });


                                // Width and Height double the half-lengths, so length1 12 gives a
                                // width of 24; all four entries carry the rectangle's phi.
                                processData.MeasurementData.Add(new MeasurementData {
                                                                                        Index =
                                                                                            processData.MeasurementData
                                                                                                .Count,
                                                                                        Label = $"{current}",
                                                                                        Type = "Width",
                                                                                        Value = 2 * smallestLength1Results[cnt],
                                                                                        Row = largestRowResults[cnt],
                                                                                        Column = largestColResults[cnt],
                                                                                        Angle = smallestAngleResults[cnt]
                                                                                    });

                                processData.MeasurementData.Add(new MeasurementData {
                                                                                        Index =
                                                                                            processData.MeasurementData
                                                                                                .Count,
                                                                                        Label = $"{current}",
                                                                                        Type = "Height",
                                                                                        Value = 2 * smallestLength2Results[cnt],
                                                                                        Row = largestRowResults[cnt],
                                                                                        Column = largestColResults[cnt],
                                                                                        Angle = smallestAngleResults[cnt]
                                                                                    });

                                processData.MeasurementData.Add(new MeasurementData {
                                                                                        Index =
                                                                                            processData.MeasurementData
                                                                                                .Count,
                                                                                        Label = $"{current}",
                                                                                        Type = "Angle",
                                                                                        Value = smallestAngleResults[cnt],
                                                                                        Row = largestRowResults[cnt],
                                                                                        Column = largestColResults[cnt],
                                                                                        Angle = smallestAngleResults[cnt]
                                                                                    });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A Clone method for the Command.
        /// </summary>
        /// <param name="command">The Command to Clone.</param>
        /// <returns>Returns a Clone of this Command</returns>
        public override BaseImageProcessingCommand Clone(BaseImageProcessingCommand command) {
            // A command of another type becomes null here, and the copy method expects a non-null
            // command.
            return this.CloneMeasureSizeAreaOrAngle(command as MeasureSizeAreaOrAngle);
        }

        /// <summary>
        /// A Clone method for this Command.
        /// </summary>
        /// <param name="command">The Command to Clone.</param>
        /// <returns>Returns a Clone of this Command.</returns>
        public MeasureSizeAreaOrAngle CloneMeasureSizeAreaOrAngle(MeasureSizeAreaOrAngle command) {
            // All eight settings are copied into a new instance, including the MeasureArea,
            // MeasureWidth, MeasureHeight and MeasureAngle flags.
            return new MeasureSizeAreaOrAngle {
                UseRememberedRegions = command.UseRememberedRegions,
                MeasureArea = command.MeasureArea,
                MeasureWidth = command.MeasureWidth,
                MeasureHeight = command.MeasureHeight,
                MeasureAngle = command.MeasureAngle,
                Label = command.Label,
                Source = command.Source,
                Combine = command.Combine
            };
        }

        /// <summary>
        /// The Read Xml method for the Command.
        /// </summary>
        /// <param name="reader">The XmlReader as input.</param>
        /// <param name="command">The Command which to output into.</param>
        public override void ReadXml(XmlReader reader, BaseImageProcessingCommand command) {
            this.ReadXmlMeasureSizeAreaOrAngle(
                                               reader,
                                               command as MeasureSizeAreaOrAngle);
        }

        /// <summary>
        /// The Read Xml method for this Command.
        /// </summary>
        /// <param name="reader">The XmlReader as input.</param>
        /// <param name="command">This Command which will be output to.</param>
        public void ReadXmlMeasureSizeAreaOrAngle(XmlReader reader,
                                                          MeasureSizeAreaOrAngle command) {
            // Reads forward until the end tag named MeasureSizeAreaOrAngle, filling the command
            // from child elements in any order. Elements with other names are skipped, and absent
            // ones leave their property unchanged.
            while (reader.Read()) {
                switch (reader.NodeType) {
                    case XmlNodeType.Element:
                        switch (reader.Name) {
                            case "MeasureArea":
                                // Boolean.Parse accepts True or False in any letter case and
                                // throws on other text, as Guid.Parse does for a malformed Source
                                // below.
                                command.MeasureArea = Boolean.Parse(reader.ReadString());
                                break;
                            case "MeasureWidth":
                                command.MeasureWidth = Boolean.Parse(reader.ReadString());
                                break;
                            case "MeasureHeight":
                                command.MeasureHeight = Boolean.Parse(reader.ReadString());
                                break;
                            case "MeasureAngle":
                                command.MeasureAngle = Boolean.Parse(reader.ReadString());
                                break;
                            case "Label":
                                // Label is taken as the raw element text.
                                command.Label = reader.ReadString();
                                break;
                            case "Source":
                                command.Source = Guid.Parse(reader.ReadString());
                                break;
                            case "UseRememberedRegions":
                                command.UseRememberedRegions = Boolean.Parse(reader.ReadString());
                                break;
                            case "Combine":
                                command.Combine = Boolean.Parse(reader.ReadString());
                                break;
                        } 

                        break;
                    case XmlNodeType.EndElement:
                        // Consuming the closing tag leaves the reader just after this command's
                        // element for whoever reads next. Child end tags do not match and are
                        // passed over.
                        if (reader.Name == "MeasureSizeAreaOrAngle") {
                            reader.ReadEndElement();
                            return;
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// The Write Xml method for the Command.
        /// </summary>
        /// <param name="writer">The XmlWriter as input.</param>
        /// <param name="command">The Command which will be output.</param>
        public override void WriteXml(XmlWriter writer, BaseImageProcessingCommand command) {
            this.WriteXmlMeasureSizeAreaOrAngle(
                                                writer,
                                                command as MeasureSizeAreaOrAngle);
        }

        /// <summary>
        /// The Write Xml method for this Command.
        /// </summary>
        /// <param name="writer">The XmlWriter as input.</param>
        /// <param name="command">This Command which will be output.</param>
        public void WriteXmlMeasureSizeAreaOrAngle(XmlWriter writer,
                                                           MeasureSizeAreaOrAngle command) {
            // The element is named after the command's runtime type, the name the reader looks for
            // when it stops.
            writer.WriteStartElement(command.GetType().Name);

            // Invariant culture gives True or False, which Boolean.Parse reads back.
            writer.WriteElementString("MeasureArea", command.MeasureArea.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("MeasureWidth", command.MeasureWidth.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("MeasureHeight", command.MeasureHeight.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("MeasureAngle", command.MeasureAngle.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(
                                      "UseRememberedRegions",
                                      command.UseRememberedRegions.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Combine", command.Combine.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Label", command.Label);
            // Source is written only when set, so an unset Source is absent from the XML and the
            // reader leaves that property untouched.
            if (command.Source.HasValue) {
                writer.WriteElementString("Source", command.Source.ToString());
            }

            writer.WriteEndElement();
        }

        #endregion
    }
}
