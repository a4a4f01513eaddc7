/*
 * Narrows the current input region to the connected components around a chosen point and stores
 * the result back as the input region for the next step. Execute casts the generic command and
 * passes it to ClosestRegionsToRowColumnExecute. That method splits the input into components and
 * takes either the image center or the command's Row/Col as the point. It then either selects
 * components whose centroid falls in a window clamped to the image, optionally reduced with
 * FindNearestToRowAndCol, or clips the components to a rectangle around the point. Clone, ReadXml
 * and WriteXml copy and persist the nine command settings.
 */
using HalconDotNet;
using System.Diagnostics;
using WELRORA.ImageProcessing.Helpers;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.Services.ICommandServices;

namespace WELRORA.ImageProcessing.Services.CommandServices
{
    public class ClosestRegionsToRowColumnService
        : BaseAbstractClassForCommandServices, IClosestRegionToRowColumnService
    {
        /// <summary>
        /// Casts with as, so a command of any other type arrives as null and the run returns
        /// without touching the input region.
        /// </summary>
        public override void Execute(
            BaseImageProcessingCommand command,
            ImageProcessingData processdata)
        {
            ClosestRegionsToRowColumnExecute(command as ClosestRegionsToRowColumn, processdata);
        }

        /// <summary>
        /// Reads processData.InputRegion and GrabbedImage and writes its result to
        /// processData.InputRegion. It returns at once with nothing changed when the command, the
        /// data or the input region is missing or empty.
        /// </summary>
        public void ClosestRegionsToRowColumnExecute(
            ClosestRegionsToRowColumn command,
            ImageProcessingData processData)
        {
            if (command == null
                || processData == null
                || HalconHelperMethods.IsRegionEmptyCheck(processData.InputRegion))
            {
                return;
            }
            // Splits the input into connected components so that later selection works per
            // component; the using disposes them when the method leaves.
            using (var connectedregion = HOperatorSetHelpers.Connection(processData.InputRegion))
            {
                // From here on, every early return leaves InputRegion null, so a later step sees
                // no region rather than the unfiltered input.
                processData.InputRegion = null;
                if (HalconHelperMethods.IsRegionEmptyCheck(connectedregion))
                {
                    return;
                }
                // The size comes from GrabbedImage, not from the region, and serves both for the
                // center point and for clamping the window.
                HOperatorSetHelpers.GetImageSize(
                    processData.GrabbedImage,
                    out double width,
                    out double height);
                double center_row;
                double center_column;
                // With Center set, Row and Col are ignored; for a 1280 by 1024 image the point is
                // row 512, column 640.
                if (command.Center)
                {
                    center_row = height / 2d;
                    center_column = width / 2d;
                }
                else
                {
                    center_row = command.Row;
                    center_column = command.Col;
                }
                // CenterRegion keeps or drops whole components by the position of their centroid,
                // whereas the else branch cuts components to a rectangle pixel by pixel.
                if (command.CenterRegion)
                {
                    // Window edges are clamped to the image. With center_row 512 and both row
                    // distances 600 on a 1024-high image, backRow -88 becomes 0 and forwardRow
                    // 1112 becomes 1024.
                    var backRow = center_row - command.RowNegDist;
                    backRow = (backRow < 0) ? 0 : backRow;
                    var forwardRow = center_row + command.RowPosDist;
                    forwardRow = (forwardRow > height) ? height : forwardRow;
                    var backColumn = center_column - command.ColNegDist;
                    var forwardColumn = center_column + command.ColPosDist;
                    backColumn = (backColumn < 0) ? 0 : backColumn;
                    forwardColumn = (forwardColumn > width) ? width : forwardColumn;
                    // Keeps components whose centroid row lies between backRow and forwardRow. The
                    // column selection below runs separately on the full component set, not on
                    // this result.
                    using (var rowSelective = HOperatorSetHelpers.SelectShape(
                        connectedregion,
                        "row",
                        "and",
                        backRow,
                        forwardRow))
                    {
                        // No component in the row band leaves nothing to return, and InputRegion
                        // stays null.
                        if (HalconHelperMethods.IsRegionEmptyCheck(rowSelective))
                        {
                            return;
                        }
                        using (var columnSelective = HOperatorSetHelpers.SelectShape(
                            connectedregion,
                            "column",
                            "and",
                            backColumn,
                            forwardColumn))
                        {
                            if (HalconHelperMethods.IsRegionEmptyCheck(columnSelective))
                            {
                                return;
                            }
                            // Nearest reduces each selection to what FindNearestToRowAndCol
                            // returns for the center point before the two are combined.
                            if (command.Nearest)
                            {
                                using (var rowNearest = HOperatorSetHelpers.FindNearestToRowAndCol(rowSelective, center_row, center_column))
                                {
                                    using (var columnNearest = HOperatorSetHelpers.FindNearestToRowAndCol(columnSelective, center_row, center_column))
                                    {
                                        var rowEmpty = HalconHelperMethods.IsRegionEmptyCheck(rowNearest);
                                        var colEmpty = HalconHelperMethods.IsRegionEmptyCheck(columnNearest);
                                        if (rowEmpty & colEmpty)
                                        {
                                            Trace.WriteLine("Both row distances are zero. Row distances are ignored. Both column distances are zero. Column distances are ignored.");
                                            return;
                                        }
                                        // When only the row pick is non-empty, it is intersected
                                        // with the full component set rather than with the empty
                                        // column pick.
                                        if (!rowEmpty & colEmpty)
                                        {
                                            using (var intersectionregion = HOperatorSetHelpers.Intersection(connectedregion, rowNearest))
                                            {
                                                processData.InputRegion = intersectionregion;
                                                return;
                                            }
                                        }
                                        else if (rowEmpty && !colEmpty)
                                        {
                                            using (var intersectionregion = HOperatorSetHelpers.Intersection(connectedregion, columnNearest))
                                            {
                                                processData.InputRegion = intersectionregion;
                                                return;
                                            }
                                        }
                                        // Components from Connection do not overlap, so when the
                                        // row and column picks are different components this
                                        // intersection is empty.
                                        using (var intersectionregion = HOperatorSetHelpers.Intersection(rowNearest, columnNearest))
                                        {
                                            processData.InputRegion = intersectionregion;
                                            return;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                var rowEmpty = HalconHelperMethods.IsRegionEmptyCheck(rowSelective);
                                var colEmpty = HalconHelperMethods.IsRegionEmptyCheck(columnSelective);
                                if (rowEmpty & colEmpty)
                                {
                                    Trace.WriteLine("Both row distances are zero. Row distances are ignored. Both column distances are zero. Column distances are ignored.");
                                    return;
                                }
                                else if (!rowEmpty & colEmpty)
                                {
                                    Trace.WriteLine("Both column distances are zero. Column distances are ignored.");
                                    using (var intersectionregion = HOperatorSetHelpers.Intersection(connectedregion, rowSelective))
                                    {
                                        processData.InputRegion = intersectionregion;
                                        return;
                                    }
                                }
                                else if (rowEmpty && !colEmpty)
                                {
                                    Trace.WriteLine("Both row distances are zero. Row distances are ignored.");
                                    using (var intersectionregion = HOperatorSetHelpers.Intersection(connectedregion, columnSelective))
                                    {
                                        processData.InputRegion = intersectionregion;
                                        return;
                                    }
                                }
                                // The output is the overlap of the row and column selections,
                                // which keeps components present in both bands.
                                using (var intersectionregion = HOperatorSetHelpers.Intersection(rowSelective, columnSelective))
                                {
                                    processData.InputRegion = intersectionregion;
                                    return;
                                }
                            } 
                        }
                    }             
                }
                else
                {
                    // The rectangle corners are not clamped to the image. With point (100, 200),
                    // both negative distances 10 and both positive distances 20, it spans rows 90
                    // to 120 and columns 190 to 220.
                    using (var rectangle = HOperatorSetHelpers.GenRectangle1(
                        center_row - command.RowNegDist,
                        center_column - command.ColNegDist,
                        center_row + command.RowPosDist,
                        center_column + command.ColPosDist))
                    {
                        // Intersecting clips components to the rectangle, so a component
                        // straddling its edge survives only in part.
                        using (var intersectionregion = HOperatorSetHelpers.Intersection(
                            rectangle,
                            connectedregion))
                        {
                            processData.InputRegion = intersectionregion;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Casts with as, so a command of another type reaches the copy as null, and reading its
        /// first property then throws NullReferenceException.
        /// </summary>
        public override BaseImageProcessingCommand Clone(BaseImageProcessingCommand command)
        {
            return CloneClosestRegionsToRowColumn(command as ClosestRegionsToRowColumn);
        }

        /// <summary>
        /// Builds a new command with all nine settings copied, so editing the clone leaves the
        /// source's values unchanged.
        /// </summary>
        public ClosestRegionsToRowColumn CloneClosestRegionsToRowColumn(
            ClosestRegionsToRowColumn command)
        {
            return new ClosestRegionsToRowColumn
            {
                Center = command.Center,
                CenterRegion = command.CenterRegion,
                Row = command.Row,
                Col = command.Col,
                RowNegDist = command.RowNegDist,
                RowPosDist = command.RowPosDist,
                ColNegDist = command.ColNegDist,
                ColPosDist = command.ColPosDist,
                Nearest = command.Nearest
            };
        }

        public override void ReadXml(System.Xml.XmlReader reader, BaseImageProcessingCommand command)
        {
            ReadXmlCloneClosestRegionsToRowColumn(reader, command as ClosestRegionsToRowColumn);
        }

        /// <summary>
        /// Reads child elements until the ClosestRegionsToRowColumn end tag, consumes that tag and
        /// returns. Unknown element names are skipped, and if that end tag never appears the loop
        /// runs to the end of the reader.
        /// </summary>
        public void ReadXmlCloneClosestRegionsToRowColumn(
            System.Xml.XmlReader reader,
            ClosestRegionsToRowColumn command)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "Center":
                                command.Center = bool.Parse(reader.ReadString());
                                break;
                            case "CenterRegion":
                                command.CenterRegion = bool.Parse(reader.ReadString());
                                break;
                            case "Row":
                                // int.Parse uses the current culture and throws FormatException on
                                // text that is not a whole number.
                                command.Row = int.Parse(reader.ReadString());
                                break;
                            case "Col":
                                command.Col = int.Parse(reader.ReadString());
                                break;
                            case "RowNegDist":
                                command.RowNegDist = int.Parse(reader.ReadString());
                                break;
                            case "ColNegDist":
                                command.ColNegDist = int.Parse(reader.ReadString());
                                break;
                            case "RowPosDist":
                                command.RowPosDist = int.Parse(reader.ReadString());
                                break;
                            case "ColPosDist":
                                command.ColPosDist = int.Parse(reader.ReadString());
                                break;
                            case "Nearest":
                                command.Nearest = bool.Parse(reader.ReadString());
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.EndElement:
                        if (reader.Name == "ClosestRegionsToRowColumn")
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
            WriteXmlCloneClosestRegionsToRowColumn(writer, command as ClosestRegionsToRowColumn);
        }

        public void WriteXmlCloneClosestRegionsToRowColumn(
            System.Xml.XmlWriter writer,
            ClosestRegionsToRowColumn command)
        {
            // The element name is the runtime type name, which matches the end tag ReadXml stops
            // at only when the object is exactly ClosestRegionsToRowColumn.
            writer.WriteStartElement(command.GetType().Name);
            // Booleans are written as True or False, which bool.Parse in ReadXml accepts.
            writer.WriteElementString(
                "Center",
                command.Center.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString(
                "CenterRegion",
                command.CenterRegion.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // Integers use the default ToString, and ReadXml parses them back with int.Parse.
            writer.WriteElementString("Row", command.Row.ToString());
            writer.WriteElementString("Col", command.Col.ToString());
            writer.WriteElementString("RowNegDist", command.RowNegDist.ToString());
            writer.WriteElementString("ColNegDist", command.ColNegDist.ToString());
            writer.WriteElementString("RowPosDist", command.RowPosDist.ToString());
            writer.WriteElementString("ColPosDist", command.ColPosDist.ToString());
            writer.WriteElementString(
                "Nearest",
                command.Nearest.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
    }
}
