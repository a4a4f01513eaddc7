/*
 * Runs a ShapeModel command. It turns the teached model bytes back into a Halcon shape model,
 * searches the processed image for scaled and rotated matches, and writes all match tuples into
 * the processing data. When anything matched, it replaces the input region with the model contours
 * placed at the match. The base-class entry points cast the command to ShapeModel and forward to
 * typed methods. Settings are stored as one XML element named after the command type, with
 * culture-invariant numbers and byte arrays in Base64.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using HalconDotNet;
using WELRORA.ImageProcessing.Helpers;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.Services.ICommandServices;
using WELRORA.UtilsManaged;

namespace WELRORA.ImageProcessing.Services.CommandServices
{
    /// <summary>
    /// Finds the teached shape model of a ShapeModel command in the processed image, stores the
    /// matches (rows, columns, angles, scores, scales) in the processing data and makes the found
    /// model contours the input region; saves, loads and clones the command.
    /// </summary>
    public class ShapeModelService : BaseAbstractClassForCommandServices, IShapeModelService
    {
        /// <summary>
        /// For any other command type "as" gives null, and ShapeModelExecute then returns without
        /// touching processdata.
        /// </summary>
        public override void Execute(BaseImageProcessingCommand command, ImageProcessingData processdata)
        {
            ShapeModelExecute(command as ShapeModel, processdata);
        }

        /// <summary>
        /// Without a teached model, or without a match, the results are set empty and the input
        /// region stays as it was. Angles of the command are in degrees.
        /// </summary>
        public void ShapeModelExecute(ShapeModel command, ImageProcessingData processdata)
        {
            // Nothing is written here, not even empty results.
            if (command == null || processdata == null) return;

            // An untaught command still overwrites earlier match results with empty arrays, so the
            // processing data never keeps matches of a previous run; InputRegion stays as it was.
            if (command.TeachedShapeModel == null)
            {
                Utils.ReportProgress("Shape model not teached, nothing to find.");
                processdata.SetShapeModelResults(new double[0], new double[0], new double[0], new double[0], new double[0]);
                return;
            }

            // With Subtract set, the search runs on the reduced processed image, otherwise on the
            // unreduced one. The model, the image wrapper and the result dictionary are disposed
            // when the using blocks end.
            HObject source = command.Subtract ? processdata.ReducedProcessedImage : processdata.UnreducedProcessedImage;
            // Find angles are stored in degrees and converted to radians here. For example,
            // FindAngleStart -10 and FindAngleExtend 20 give a search from about -0.1745 rad over
            // 0.349 rad, which is -10° to +10°. The scale range comes from TeachMinScale and
            // TeachMaxScale, and deformation and subpixel are merged into one value by the helper.
            using (HShapeModel model = HOperatorSetHelpers.ByteArrayToHShapeModel(command.TeachedShapeModel))
            using (var image = new HImage(source))
            using (var found = HOperatorSetHelpers.FindScaledShapeModel(model, image,
                       SiUnitsBase.RadiansFromDegrees(command.FindAngleStart), SiUnitsBase.RadiansFromDegrees(command.FindAngleExtend),
                       command.TeachMinScale, command.TeachMaxScale, command.FindMinScore, command.FindNrMatches, command.FindMaxOverlap,
                       HOperatorSetHelpers.SubPixelFromShapeModelDeformationSetting(command.FindMaxDeformation, command.FindSubPixel),
                       command.FindNrLevels, command.FindGreediniss))
            {
                // ToArray turns a null tuple into an empty array, so each result list is set even
                // if a key is missing.
                found.TryGetValue("rows", out HTuple rows);
                found.TryGetValue("cols", out HTuple cols);
                found.TryGetValue("angles", out HTuple angles);
                found.TryGetValue("scores", out HTuple scores);
                found.TryGetValue("scales", out HTuple scales);

                // Results are stored before the match check, so a failed search also replaces
                // previous matches with empty arrays.
                processdata.SetShapeModelResults(ToArray(rows), ToArray(cols), ToArray(angles), ToArray(scores), ToArray(scales));
                // With no match, InputRegion is left unchanged and the method ends after the
                // progress report.
                if (rows == null || rows.Length == 0)
                {
                    Utils.ReportProgress("Shape model not found.");
                    return;
                }

                // Model contours at pyramid level 1 lie around the model origin. The rigid
                // transform from (0, 0, 0) to the found rows, columns and angles (radians, as
                // returned by the search) moves them onto the image. The filled region of the
                // placed contours becomes the new input region for the next commands.
                using (HXLDCont contours = model.GetShapeModelContours(1))
                using (var rigidTrans = HOperatorSetHelpers.VectorAngleToRigid(0, 0, 0, rows, cols, angles))
                using (var placed = HOperatorSetHelpers.AffineTransContourXld(contours, rigidTrans))
                using (var region = HOperatorSetHelpers.GenRegionContourXld(placed, "filled"))
                {
                    processdata.InputRegion = region;
                }
            }
        }

        /// <summary>
        /// Reads each element as a double, for example a three-match tuple gives three doubles;
        /// null gives an empty array.
        /// </summary>
        private static double[] ToArray(HTuple tuple)
        {
            return tuple == null ? new double[0] : Enumerable.Range(0, tuple.Length).Select(i => tuple[i].D).ToArray();
        }

        public override BaseImageProcessingCommand Clone(BaseImageProcessingCommand command)
        {
            // Forwards to the typed clone after the same "as ShapeModel" cast as Execute.
            return CloneShapeModel(command as ShapeModel);
        }

        /// <summary>The byte arrays are shared with the original, not copied.</summary>
        public ShapeModel CloneShapeModel(ShapeModel command)
        {
            // Teach settings come over through CopyTeachParametersFrom, and the name, link, find
            // and subtract settings are copied one by one below. A property added to ShapeModel
            // must also be added here and in both XML methods, or clones and saved programs lose
            // it.
            var copy = new ShapeModel();
            copy.CopyTeachParametersFrom(command);
            copy.Name = command.Name;
            copy.ShapeModelLinked = command.ShapeModelLinked;
            copy.EnableTeachFromImage = command.EnableTeachFromImage;
            copy.FindAngleStart = command.FindAngleStart;
            copy.FindAngleExtend = command.FindAngleExtend;
            copy.FindNrLevels = command.FindNrLevels;
            copy.FindNrMatches = command.FindNrMatches;
            copy.FindMinScore = command.FindMinScore;
            copy.MinScore = command.MinScore;
            copy.FindMaxOverlap = command.FindMaxOverlap;
            copy.FindSubPixel = command.FindSubPixel;
            copy.FindGreediniss = command.FindGreediniss;
            copy.FindResult = command.FindResult;
            copy.FindMaxDeformation = command.FindMaxDeformation;
            copy.Subtract = command.Subtract;
            return copy;
        }

        public override void ReadXml(XmlReader reader, BaseImageProcessingCommand command)
        {
            // Forwards to the typed reader after an "as ShapeModel" cast.
            ReadXmlShapeModel(reader, command as ShapeModel);
        }

        /// <summary>Reads child elements up to its own end tag; unknown ones are skipped, missing ones keep their value.</summary>
        public void ReadXmlShapeModel(XmlReader reader, ShapeModel command)
        {
            // ReadString leaves the reader on the end tag of each value element. That end tag
            // falls into the EndElement case and is skipped because its name is not ShapeModel. If
            // the stream ends first, the loop just stops.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            // bool.Parse accepts the "True" and "False" that WriteXmlShapeModel
                            // produces, and other text throws FormatException.
                            case "Name": command.Name = reader.ReadString(); break;
                            case "ShapeModelLinked": command.ShapeModelLinked = bool.Parse(reader.ReadString()); break;
                            case "EnableTeachFromImage": command.EnableTeachFromImage = bool.Parse(reader.ReadString()); break;
                            // ReadDouble parses with the invariant culture, so "0.5" reads as 0.5
                            // on any system culture, matching the "R" invariant writing.
                            case "TeachAngleStart": command.TeachAngleStart = ReadDouble(reader); break;
                            case "TeachAngleExtend": command.TeachAngleExtend = ReadDouble(reader); break;
                            case "TeachMinScale": command.TeachMinScale = ReadDouble(reader); break;
                            case "TeachMaxScale": command.TeachMaxScale = ReadDouble(reader); break;
                            // Enums are read by member name, as written by ToString; an unknown
                            // name throws ArgumentException.
                            case "TeachMetric": command.TeachMetric = (ENMetric)Enum.Parse(typeof(ENMetric), reader.ReadString()); break;
                            case "ContrastLevel": command.ContrastLevel = ReadDouble(reader); break;
                            case "ContrastLow": command.ContrastLow = ReadInt(reader); break;
                            case "ContrastHigh": command.ContrastHigh = ReadInt(reader); break;
                            case "ContrastMinSize": command.ContrastMinSize = ReadInt(reader); break;
                            case "ContrastAuto": command.ContrastAuto = bool.Parse(reader.ReadString()); break;
                            // The element is called AutoContrast while the property is
                            // ENAutoContrasts, so both XML methods must keep this element name.
                            case "AutoContrast": command.ENAutoContrasts = (ENAutoContrasts)Enum.Parse(typeof(ENAutoContrasts), reader.ReadString()); break;
                            case "TeachedMinContrast": command.TeachedMinContrast = ReadInt(reader); break;
                            case "TeachMaxNumberOfLevels": command.TeachMaxNumberOfLevels = ReadInt(reader); break;
                            case "TeachedImagePath": command.TeachedImagePath = reader.ReadString(); break;
                            // Base64 decoding mirrors the writer. These elements are only written
                            // when the array is non-null, so a missing one keeps the command's
                            // current value.
                            case "TeachedShapeModel": command.TeachedShapeModel = Convert.FromBase64String(reader.ReadString()); break;
                            case "TeachedRegion": command.TeachedRegion = Convert.FromBase64String(reader.ReadString()); break;
                            case "TeachImage": command.TeachImage = Convert.FromBase64String(reader.ReadString()); break;
                            case "FindAngleStart": command.FindAngleStart = ReadDouble(reader); break;
                            case "FindAngleExtend": command.FindAngleExtend = ReadDouble(reader); break;
                            case "FindNrLevels": command.FindNrLevels = ReadInt(reader); break;
                            case "FindNrMatches": command.FindNrMatches = ReadInt(reader); break;
                            case "FindMinScore": command.FindMinScore = ReadDouble(reader); break;
                            case "MinScore": command.MinScore = ReadDouble(reader); break;
                            case "FindMaxOverlap": command.FindMaxOverlap = ReadDouble(reader); break;
                            case "FindSubPixel": command.FindSubPixel = (ENSubPixel)Enum.Parse(typeof(ENSubPixel), reader.ReadString()); break;
                            case "FindGreediniss": command.FindGreediniss = ReadDouble(reader); break;
                            case "FindResult": command.FindResult = (ENFindResult)Enum.Parse(typeof(ENFindResult), reader.ReadString()); break;
                            case "FindMaxDeformation": command.FindMaxDeformation = ReadInt(reader); break;
                            case "Subtract": command.Subtract = bool.Parse(reader.ReadString()); break;
                        }
                        break;
                    // Only the closing ShapeModel tag ends the read. ReadEndElement consumes it,
                    // so the caller's reader continues right after this command.
                    case XmlNodeType.EndElement:
                        if (reader.Name == "ShapeModel")
                        {
                            reader.ReadEndElement();
                            return;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Both helpers parse with the invariant culture and throw FormatException on text that is
        /// not a number.
        /// </summary>
        private static double ReadDouble(XmlReader reader) => double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
        private static int ReadInt(XmlReader reader) => int.Parse(reader.ReadString(), CultureInfo.InvariantCulture);

        public override void WriteXml(XmlWriter writer, BaseImageProcessingCommand command)
        {
            WriteXmlShapeModel(writer, command as ShapeModel);
        }

        public void WriteXmlShapeModel(XmlWriter writer, ShapeModel command)
        {
            // The element is named after the runtime type. ReadXmlShapeModel stops at the closing
            // "ShapeModel" tag, so the two match for ShapeModel commands.
            writer.WriteStartElement(command.GetType().Name);
            // Name and the four text or byte values are skipped when null, and on reading the
            // command then keeps its default for them.
            if (command.Name != null) writer.WriteElementString("Name", command.Name);
            writer.WriteElementString("ShapeModelLinked", command.ShapeModelLinked.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("EnableTeachFromImage", command.EnableTeachFromImage.ToString(CultureInfo.InvariantCulture));
            // The "R" round-trip format makes double.Parse return the identical value, so angles
            // and scales survive save and load unchanged.
            writer.WriteElementString("TeachAngleStart", command.TeachAngleStart.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("TeachAngleExtend", command.TeachAngleExtend.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("TeachMinScale", command.TeachMinScale.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("TeachMaxScale", command.TeachMaxScale.ToString("R", CultureInfo.InvariantCulture));
            // Enums are written by name, which Enum.Parse in the reader expects.
            writer.WriteElementString("TeachMetric", command.TeachMetric.ToString());
            writer.WriteElementString("ContrastLevel", command.ContrastLevel.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("ContrastLow", command.ContrastLow.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("ContrastHigh", command.ContrastHigh.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("ContrastMinSize", command.ContrastMinSize.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("ContrastAuto", command.ContrastAuto.ToString(CultureInfo.InvariantCulture));
            // The property ENAutoContrasts is saved under the element name AutoContrast, the same
            // name the reader looks for.
            writer.WriteElementString("AutoContrast", command.ENAutoContrasts.ToString());
            writer.WriteElementString("TeachedMinContrast", command.TeachedMinContrast.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("TeachMaxNumberOfLevels", command.TeachMaxNumberOfLevels.ToString(CultureInfo.InvariantCulture));
            if (command.TeachedImagePath != null) writer.WriteElementString("TeachedImagePath", command.TeachedImagePath);
            if (command.TeachedShapeModel != null) writer.WriteElementString("TeachedShapeModel", Convert.ToBase64String(command.TeachedShapeModel));
            if (command.TeachedRegion != null) writer.WriteElementString("TeachedRegion", Convert.ToBase64String(command.TeachedRegion));
            if (command.TeachImage != null) writer.WriteElementString("TeachImage", Convert.ToBase64String(command.TeachImage));
            writer.WriteElementString("FindAngleStart", command.FindAngleStart.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("FindAngleExtend", command.FindAngleExtend.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("FindNrLevels", command.FindNrLevels.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("FindNrMatches", command.FindNrMatches.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("FindMinScore", command.FindMinScore.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("MinScore", command.MinScore.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("FindMaxOverlap", command.FindMaxOverlap.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("FindSubPixel", command.FindSubPixel.ToString());
            writer.WriteElementString("FindGreediniss", command.FindGreediniss.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("FindResult", command.FindResult.ToString());
            writer.WriteElementString("FindMaxDeformation", command.FindMaxDeformation.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Subtract", command.Subtract.ToString(CultureInfo.InvariantCulture));
            // Closes the element opened with the type name, the end tag ReadXmlShapeModel
            // consumes.
            writer.WriteEndElement();
        }
    }
}
