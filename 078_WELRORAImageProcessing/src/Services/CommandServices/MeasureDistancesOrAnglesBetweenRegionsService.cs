/*
 * Records measurements between two previously remembered regions and appends them to
 * processData.MeasurementData. The regions are found by the command's Source and Target GUIDs in
 * processData.RememberedRegions. MeasureDistanceBetweenRegions picks one of three private
 * measurers: the angle between the regions' smallest enclosing rectangles, the shortest distance
 * between their closest points, or the distance between their centroids. The last two come in a
 * Euclidean or a Manhattan form. Both distance measurers first append Width, Height, Area and
 * Angle entries through AddDefaultMeasurementsForAOIView and then their own Distance entry, each
 * entry taking the current list count as its Index, so indexes follow insertion order. The
 * remaining methods copy the command and write or read its four settings as XML.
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
    /// This Command implements the distance and angle measurement between regions. 
    /// </summary>
    public class MeasureDistancesOrAnglesBetweenRegionsService : BaseAbstractClassForCommandServices,
                                                                 IMeasureDistancesOrAnglesBetweenRegionsService {
        #region Public methods

        /// <summary>
        /// The Execute method of this Service.
        /// </summary>
        /// <param name="command">The Command which to Execute.</param>
        /// <param name="processdata">The Processdata from an earlier Command.</param>
        public override void Execute(BaseImageProcessingCommand command, ImageProcessingData processdata) {
            // The as-cast yields null when the command is of another type, and the measuring
            // method then returns without adding anything.
            this.MeasureDistanceBetweenRegions(command as MeasureDistancesOrAnglesBetweenRegions, processdata);
        }

        /// <summary>
        /// Actual measuring distance or angle between regions method.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="processData">The process data.</param>
        public void MeasureDistanceBetweenRegions(MeasureDistancesOrAnglesBetweenRegions command,
                                                  ImageProcessingData processData) {
            // Guard clauses
            if (command == null || processData == null) {
                // Nothing is measured and processData is left unchanged when either argument is
                // null.
                return;
            }

            // A GUID with no remembered entry gives a null region through the null-conditional
            // operator, and the emptiness check below then decides whether to stop. With duplicate
            // GUIDs the first matching entry wins.
            var sourceregion =
                processData.RememberedRegions.FirstOrDefault(
                    r => r.GuID == command.Source)?.Region;
            var targetregion =
                processData.RememberedRegions.FirstOrDefault(
                    r => r.GuID == command.Target)?.Region;
            // Both regions must be non-empty; if either check reports empty, no measurement at all
            // is recorded, not even the default entries.
            if (HalconHelperMethods.IsRegionEmptyCheck(sourceregion) ||
                HalconHelperMethods.IsRegionEmptyCheck(targetregion)) {
                return;
            }

            // Find label string
            var sourcelabel =
                processData.RememberedRegions.FirstOrDefault(r => r.GuID == command.Source)?.Label;
            // Labels come from the same first matching entries as the regions and only feed the
            // text of the recorded labels; an unmatched GUID would give a null label.
            var targetlabel =
                processData.RememberedRegions.FirstOrDefault(r => r.GuID == command.Target)?.Label;

            // The Angle flag takes precedence, so TypeNr is ignored whenever it is set.
            if (command.Angle) {
                this.MeasureAngleBetweenRegions(processData, sourceregion, targetregion, sourcelabel, targetlabel);
            }
            else {
                // TypeNr 0 and 2 measure between closest points, 1 and 3 between centroids, and 2
                // and 3 pass true for the Manhattan form. Any other value matches no case, so
                // nothing is recorded.
                switch (command.TypeNr) {
                    case 0:
                        this.MeasureShortestDistance(processData, sourceregion, targetregion, sourcelabel, targetlabel,
                                                     false);
                        break;
                    case 1:
                        this.MeasureCenterDistance(processData, sourceregion, targetregion, sourcelabel, targetlabel,
                                                   false);
                        break;
                    case 2:
                        this.MeasureShortestDistance(processData, sourceregion, targetregion, sourcelabel, targetlabel,
                                                     true);
                        break;
                    case 3:
                        this.MeasureCenterDistance(processData, sourceregion, targetregion, sourcelabel, targetlabel,
                                                   true);
                        break;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The measure angle between regions.
        /// </summary>
        /// <param name="processData">The process data.</param>
        /// <param name="inSource">The input source.</param>
        /// <param name="inTarget">The input target.</param>
        /// <param name="sourcelabel">The source label.</param>
        /// <param name="targetlabel">The target label.</param>
        private void MeasureAngleBetweenRegions(ImageProcessingData processData,
                                                HObject inSource,
                                                HObject inTarget,
                                                string sourcelabel,
                                                string targetlabel) {
            // Each region is merged with Union1 so that it is treated as one object. Its border is
            // then turned into a contour, and the smallest rotated enclosing rectangle of that
            // contour is computed. The using blocks dispose of every intermediate Halcon object
            // when the measurement ends, also on an exception.
            using (var source = HOperatorSetHelpers.Union1(inSource))
            using (var target = HOperatorSetHelpers.Union1(inTarget))
            using (var contoursource = HOperatorSetHelpers.GenContourRegionXld(source, "border"))
            using (var contourtarget = HOperatorSetHelpers.GenContourRegionXld(target, "border"))
            using (var smallestrectanglesource = HOperatorSetHelpers.SmallestRectangle2Xld(contoursource))
            using (var smallestrectangletarget = HOperatorSetHelpers.SmallestRectangle2Xld(contourtarget)) {
                // The rectangle results are looked up by key; a key that is absent leaves its out
                // value null.
                smallestrectanglesource.TryGetValue("row", out var row1);
                smallestrectanglesource.TryGetValue("column", out var col1);
                smallestrectanglesource.TryGetValue("phi", out var angle1);

                smallestrectangletarget.TryGetValue("row", out var row2);
                smallestrectangletarget.TryGetValue("column", out var col2);
                smallestrectangletarget.TryGetValue("phi", out var angle2);
                // Only the two phi values are checked; the entry is skipped when either
                // orientation is missing.
                if (angle1 != null && angle2 != null) {
                    // Value is the target orientation minus the source orientation with no
                    // normalisation, so its sign follows the Source and Target order: phi 0.3 for
                    // the source and 0.8 for the target give 0.5, and swapping them gives -0.5.
                    // Row and Column are the midpoint of the two rectangle centres, for example
                    // rows 10 and 30 give row 20.
                    processData.MeasurementData.Add(new MeasurementData {
                                                                            Index = processData.MeasurementData.Count,
                                                                            Label =
                                                                                $"Angle between '{sourcelabel}' and '{targetlabel}'",
                                                                            Type = "Angle",
                                                                            Value = (double)(angle2 - angle1),
                                                                            Row = (double)(row1 + new HTuple(0.5) * (row2 - row1)),
                                                                            Column = (double)(col1 + new HTuple(0.5) * (col2 - col1)),
                                                                            Angle = 0d
                                                                        });
                }
            }
        }

        /// <summary>
        /// The measure shortest distance.
        /// </summary>
        /// <param name="processData">The process data.</param>
        /// <param name="inSource">The in source.</param>
        /// <param name="inTarget">The in target.</param>
        /// <param name="sourcelabel">The source label.</param>
        /// <param name="targetlabel">The target label.</param>
        /// <param name="manhattan">If true distance is manhattan.</param>
        private void MeasureShortestDistance(ImageProcessingData processData,
                                             HObject inSource,
                                             HObject inTarget,
                                             string sourcelabel,
                                             string targetlabel,
                                             bool manhattan) {
            // The unions let the distance call treat each region as one region, even when it
            // consists of several parts.
            using (var source = HOperatorSetHelpers.Union1(inSource))
            using (var target = HOperatorSetHelpers.Union1(inTarget)) {
                // distance is the minimal distance between the two regions, and (ymin1, xmin1) and
                // (ymin2, xmin2) are the closest points on the source and on the target.
                HOperatorSetHelpers.DistanceRrMin(source, target, out var distance, out var ymin1, out var xmin1, out var ymin2, out var xmin2);

                // These are signed differences, target minus source; the default entries below
                // receive their absolute values.
                var rowdist = ymin2 - ymin1;   // Row distance
                var coldist = xmin2 - xmin1;   // Col distance

                // The midpoint of the two closest points is the display position of every entry
                // this method adds.
                var centerrow = ymin1 + (0.5 * (ymin2 - ymin1));
                var centercol = xmin1 + (0.5 * (xmin2 - xmin1));

                // Worked example: closest points (10, 20) and (40, 60) give rowdist 30, coldist 40
                // and centre (25, 40). The default entries then hold Width 40, Height 30 and Area
                // 1200, all labelled with the source label only.
                this.AddDefaultMeasurementsForAOIView(processData, sourcelabel, centerrow, centercol, Math.Abs(rowdist), Math.Abs(coldist));

                // The Manhattan value is computed from the closest points, 30 + 40 = 70 in the
                // example above, rather than taken from the operator's distance.
                if (manhattan) {
                    processData.MeasurementData.Add(new MeasurementData {
                        Index = processData.MeasurementData.Count,
                        Label = $"Shortest Manhattan distance From '{sourcelabel}' to '{targetlabel}'",
                        Type = "Distance",
                        Value = Math.Abs(ymin2 - ymin1) + Math.Abs(xmin2 - xmin1),
                        Row = centerrow,
                        Column = centercol,
                        Angle = 0d
                    });
                }
                else {
                    // The Euclidean value is the operator's own minimal distance, which for the
                    // example points is sqrt(900 + 1600) = 50.
                    processData.MeasurementData.Add(new MeasurementData {
                                                                            Index = processData.MeasurementData.Count,
                                                                            Label =
                                                                                $"Shortest distance From '{sourcelabel}' to '{targetlabel}'",
                                                                            Type = "Distance",
                                                                            Value = distance,
                                                                            Row = centerrow,
                                                                            Column = centercol,
                                                                            Angle = 0d
                                                                        });
                }
            }
        }

        /// <summary>
        /// Appends four entries with the given label at the given position: Width from the column
        /// difference, Height from the row difference, Area as their product and an Angle of zero.
        /// Both callers pass absolute differences, so the values are never negative there. The
        /// entries land in the order Width, Height, Area, Angle, each with the next Index, and the
        /// caller's Distance entry follows them.
        /// </summary>
        private void AddDefaultMeasurementsForAOIView(ImageProcessingData processData, 
                                                     string label, 
                                                     double centerrow, 
                                                     double centercol, 
                                                     double rowdist, 
                                                     double coldist) {
            // Width comes first, so its Index equals the list count when the method is entered.
            processData.MeasurementData.Add(new MeasurementData {
                                                                    Index = processData.MeasurementData.Count,
                                                                    Label = label,
                                                                    Type = "Width",
                                                                    Value = coldist,
                                                                    Row = centerrow,
                                                                    Column = centercol,
                                                                    Angle = 0d
                                                                });

            processData.MeasurementData.Add(new MeasurementData {
                                                                    Index = processData.MeasurementData.Count,
                                                                    Label = label,
                                                                    Type = "Height",
                                                                    Value = rowdist,
                                                                    Row = centerrow,
                                                                    Column = centercol,
                                                                    Angle = 0d
                                                                });

            // Area is the area of the axis-parallel box spanned by the two points, not of either
            // region: 30 by 40 gives 1200.
            processData.MeasurementData.Add(new MeasurementData {
                                                                    Index = processData.MeasurementData.Count,
                                                                    Label = label,
                                                                    Type = "Area",
                                                                    Value = rowdist*coldist,
                                                                    Row = centerrow,
                                                                    Column = centercol,
                                                                    Angle = 0d
                                                                });

            // The Angle entry is always zero, matching the axis-parallel box whose sides the Width
            // and Height entries give.
            processData.MeasurementData.Add(new MeasurementData {
                                                                    Index = processData.MeasurementData.Count,
                                                                    Label = label,
                                                                    Type = "Angle",
                                                                    Value = 0d,
                                                                    Row = centerrow,
                                                                    Column = centercol,
                                                                    Angle = 0d
                                                                });

        }

        /// <summary>
        /// The measure center distance.
        /// </summary>
        /// <param name="processData">The process data.</param>
        /// <param name="inSource">The in source.</param>
        /// <param name="inTarget">The in target.</param>
        /// <param name="sourcelabel">The source label.</param>
        /// <param name="targetlabel">The target label.</param>
        /// <param name="manhattan">If true distance is manhattan.</param>
        private void MeasureCenterDistance(ImageProcessingData processData,
                                           HObject inSource,
                                           HObject inTarget,
                                           string sourcelabel,
                                           string targetlabel,
                                           bool manhattan) {
            // The unions make AreaCenter describe each region as a whole, giving one centroid for
            // the source and one for the target.
            using (var source = HOperatorSetHelpers.Union1(inSource))
            using (var target = HOperatorSetHelpers.Union1(inTarget)) {
                // The source centroid is read first, so row1 and col1 belong to the source and
                // row2 and col2 to the target.
                using (var parameters = HOperatorSetHelpers.AreaCenter(source)) {
                    parameters.TryGetValue("area", out var area1);
                    parameters.TryGetValue("row", out var row1);
                    parameters.TryGetValue("column", out var col1);
                    using (var parameters2 = HOperatorSetHelpers.AreaCenter(target)) {
                        parameters2.TryGetValue("area", out var area2);
                        parameters2.TryGetValue("row", out var row2);
                        parameters2.TryGetValue("column", out var col2);
                        // These are signed centroid differences, target minus source, kept as
                        // tuples until .D converts them.
                        var rowdist = row2 - row1;   // Row distance
                        var coldist = col2 - col1;   // Col distance

                        var centerrow = row1 + new HTuple(0.5) * (row2 - row1);
                        var centercol = col1 + new HTuple(0.5) * (col2 - col1);

                        // Euclidean centre distance: centroids (100, 50) and (130, 90) give
                        // rowdist 30, coldist 40 and sqrt(900 + 1600) = 50, with midpoint (115,
                        // 70).
                        var distance = Math.Sqrt((rowdist * rowdist + coldist * coldist).D);

                        // The default entries use the absolute differences (Width 40, Height 30,
                        // Area 1200 in the example) at the centroids' midpoint.
                        this.AddDefaultMeasurementsForAOIView(processData, sourcelabel, centerrow.D, centercol.D, Math.Abs(rowdist.D), Math.Abs(coldist.D));

                        // The Manhattan form sums the absolute centroid differences, 30 + 40 = 70
                        // in the example.
                        if (manhattan) {
                            processData.MeasurementData.Add(new MeasurementData {
                                Index = processData.MeasurementData.Count,
                                Label = $"Center Manhattan distance From '{sourcelabel}' to '{targetlabel}'",
                                Type = "Distance",
                                Value = Math.Abs((double)row2 - (double)row1) + Math.Abs((double)col2 - (double)col1),
                                Row = centerrow.D,
                                Column = centercol.D,
                                Angle = 0d
                            });
                        }
                        else {
                            processData.MeasurementData.Add(new MeasurementData {
                                Index = processData.MeasurementData.Count,
                                Label = $"Center distance From '{sourcelabel}' to '{targetlabel}'",
                                Type = "Distance",
                                Value = distance,
                                Row = centerrow.D,
                                Column = centercol.D,
                                Angle = 0d
                            });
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
            return this.CloneMeasureDistancesOrAnglesBetweenRegions(command as MeasureDistancesOrAnglesBetweenRegions);
        }

        /// <summary>
        /// A Clone method for this Command.
        /// </summary>
        /// <param name="command">The Command to Clone.</param>
        /// <returns>Returns a Clone of this Command.</returns>
        public MeasureDistancesOrAnglesBetweenRegions
            CloneMeasureDistancesOrAnglesBetweenRegions(MeasureDistancesOrAnglesBetweenRegions command) {
            // Only Source, Target, TypeNr and Angle are copied into a new instance.
            return new MeasureDistancesOrAnglesBetweenRegions {
                Source = command.Source,
                Target = command.Target,
                TypeNr = command.TypeNr,
                Angle = command.Angle
            };
        }

        /// <summary>
        /// The Read Xml method for the Command.
        /// </summary>
        /// <param name="reader">The XmlReader as input.</param>
        /// <param name="command">The Command which to output into.</param>
        public override void ReadXml(XmlReader reader, BaseImageProcessingCommand command) {
            this.ReadXmlMeasureDistancesOrAnglesBetweenRegions(
                                                               reader,
                                                               command as MeasureDistancesOrAnglesBetweenRegions);
        }

        /// <summary>
        /// The Read Xml method for this Command.
        /// </summary>
        /// <param name="reader">The XmlReader as input.</param>
        /// <param name="command">This Command which will be output to.</param>
        public void ReadXmlMeasureDistancesOrAnglesBetweenRegions(XmlReader reader,
                                                                  MeasureDistancesOrAnglesBetweenRegions command) {
            // Reads forward until the end tag of this command's element, filling the command from
            // child elements in whatever order they appear. Elements with other names are passed
            // over. If the reader runs out first, the loop just ends.
            while (reader.Read()) {
                switch (reader.NodeType) {
                    case XmlNodeType.Element:
                        switch (reader.Name) {
                            case "Source":
                                // Guid.Parse throws on text that is not a GUID, so a malformed
                                // Source or Target stops the read with an exception. Absent
                                // elements leave the property as it was.
                                command.Source = Guid.Parse(reader.ReadString());
                                break;
                            case "Target":
                                command.Target = Guid.Parse(reader.ReadString());
                                break;
                            case "TypeNr":
                                // Boolean.Parse for Angle below accepts True or False in any
                                // letter case, which matches the text WriteXml produces.
                                command.TypeNr = Int32.Parse(reader.ReadString());
                                break;
                            case "Angle":
                                command.Angle = Boolean.Parse(reader.ReadString());
                                break;
                        }

                        break;
                    case XmlNodeType.EndElement:
                        // Consuming the end tag leaves the reader positioned just after this
                        // command's element for the caller. End tags of child elements do not
                        // match and only lead to the next Read.
                        if (reader.Name == "MeasureDistancesOrAnglesBetweenRegions") {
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
            this.WriteXmlMeasureDistancesOrAnglesBetweenRegions(
                                                                writer,
                                                                command as MeasureDistancesOrAnglesBetweenRegions);
        }

        /// <summary>
        /// The Write Xml method for this Command.
        /// </summary>
        /// <param name="writer">The XmlWriter as input.</param>
        /// <param name="command">This Command which will be output.</param>
        public void WriteXmlMeasureDistancesOrAnglesBetweenRegions(XmlWriter writer,
                                                                   MeasureDistancesOrAnglesBetweenRegions command) {
            // The element is named after the runtime type of the command; the reader stops at a
            // closing tag named MeasureDistancesOrAnglesBetweenRegions.
            writer.WriteStartElement(command.GetType().Name);
            // Source and Target are written only when they hold a value, so an unset one is absent
            // from the XML and the reader leaves that property untouched.
            if (command.Source.HasValue) {
                writer.WriteElementString("Source", command.Source.ToString());
            }

            if (command.Target.HasValue) {
                writer.WriteElementString("Target", command.Target.ToString());
            }

            writer.WriteElementString("TypeNr", command.TypeNr.ToString());
            // Invariant culture writes True or False, the form Boolean.Parse reads back.
            writer.WriteElementString("Angle", command.Angle.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        #endregion
    }
}
