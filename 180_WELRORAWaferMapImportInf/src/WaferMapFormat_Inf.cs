/*
 * Reads, holds and writes INF wafer maps: text files of KEY:value header lines followed by one
 * RowData line per wafer row, each row holding one bin word per die. ReadFromFile feeds every line
 * to ParseLine, which fills the header properties. From the first RowData line on, ParseLine
 * detects hex or decimal bin words and parses each row into RowData; afterwards the die size is
 * converted to meters as DiePitch. The WaferMap overrides turn RowData into dies, pixel positions
 * and brushes, with colours from bin code properties held in static lists shared by all instances.
 * ToString writes the same format back, using the bin format detected while reading.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using WELRORA.SigmaInterfaces;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Xml;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.WaferMapImport;

namespace WELRORA.WaferMapImportInf
{
    /// <summary>
    /// Unknown until the first RowData line of a read is parsed; each read of a reader instance
    /// detects its format anew.
    /// </summary>
    public enum InfFileBinFormat
    {
        Unknown = 0,
        /// <summary>
        /// Decimal maps use three-character words per die and Hex maps two-character words;
        /// BinFormatFromLengthOfBinWord picks the format from that width.
        /// </summary>
        Decimal = 1,
        Hex = 2
    }

    /// <summary>
    /// Member names are lower-case so that ParseLine can match the lower-cased DUTMS value with
    /// Enum.Parse, and ToString writes them back upper-cased.
    /// </summary>
    public enum DieUnitsOfMeasure
    {
        mm  = 0,
        mil = 1
    }

    public class WaferMapFormatInf : WaferMap, IWaferMapFormat
    {
        public string Device                 { get; private set; }
        public string Lot                    { get; private set; }
        public string Wafer                  { get; private set; }
        public int FlatOrNotchLocation       { get; private set; }
        /// <summary>
        /// Stored and written back verbatim; nothing in this class interprets it.
        /// </summary>
        public string BinCodeEquivalents     { get; private set; } // Keep as string
        /// <summary>
        /// RefPx and RefPy are 1-based die indices; GetLocationReferenceDie and
        /// GetSampleCenterLocation subtract 1 from them.
        /// </summary>
        public int RefPx                     { get; private set; }
        public int RefPy                     { get; private set; }
        /// <summary>
        /// On a fresh instance this is mm when the file has no DUTMS line, because mm is the enum's
        /// zero value.
        /// </summary>
        public DieUnitsOfMeasure DieUnitsOfMeasure { get; private set; }
        /// <summary>
        /// Given in the unit of DieUnitsOfMeasure, not in meters; factorUnitToMeter converts it.
        /// </summary>
        public double XDieSize               { get; private set; }
        public double YDieSize               { get; private set; }

        /// <summary>
        /// Jagged array indexed [row][column], with one array of NCols codes per RowData line; rows
        /// the file doesn't supply stay null.
        /// </summary>
        private int[][] RowData;
        /// <summary>
        /// ASCII is used alike for format detection, reading and writing.
        /// </summary>
        private static System.Text.Encoding encoding;
        /// <summary>
        /// Set from the first RowData word of the current read, and reused by ChipStates2String
        /// when writing.
        /// </summary>
        private InfFileBinFormat binFormat;
        /// <summary>
        /// Meters per die-size unit; it stays 0 until ReadFromFile has run, so sizes computed
        /// before a read come out as 0.
        /// </summary>
        private double factorUnitToMeter;

        // The following variables are used for the user control displaying the bin code colors and counts:
        public static List<InfBinCodeProperties> BinCodesProperties       { get; set; }
        /// <summary>
        /// Filled by GetBrush with the properties of each bin code actually drawn, and only while
        /// the list is non-null, that is after ReloadBinCodeProperties; GetBinCodes reports this
        /// list.
        /// </summary>
        public static List<InfBinCodeProperties> UsedBinCodeProperties    { get; set; }
        /// <summary>
        /// Lookup from bin code to brush, built from BinCodesProperties; GetBrush builds it from
        /// the defaults if it is still null.
        /// </summary>
        private static Dictionary<int, Brush> BrushDicionary              { get; set; }

        /// <summary>
        /// The two marker values lie far above any parsed bin code (at most 255 in hex or 999 in
        /// decimal), so they cannot collide with real codes.
        /// </summary>
        private enum ChipState
        {
            MatrixPositionOffWafer = 0x40000000,
            NotInspected = 0x20000000,
            Good = 1
        }

        public string Name
        {
            get { return "Inf"; }
        }

        /// <summary>
        /// Static constructor
        /// </summary>
        static WaferMapFormatInf()
        {
            // Runs once, before the first use of the class, so the encoding is ready for the
            // static IsThisTypesFileFormat and the settings upgrade happens only once.
            encoding = System.Text.Encoding.ASCII;
            UpgradeUserSettings();
        }

        /// <summary>
        /// Returns true if the file is of the given type.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsThisTypesFileFormat(string path)
        {
            // Check for the existence of other formats buy checking extension as well as the format
            if (Path.GetExtension(path).ToLower() == ".klarf")
            {
                return false;
            }
            // Check if the INF file starts with "Device:"
            if (Utils.FileContains(path, encoding, 2, "DEVICE"))
            {
                return true;
            }
            // Check if the INF file has a "RowCt" item
            if (Utils.FileContains(path, encoding, 5, "ROWCT"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Read the file given and stores the data in this instance. 
        /// </summary>
        /// <param name="pathName">File path name</param>
        public void ReadFromFile(string pathName)
        {
            Trace.WriteLine(string.Format("{0}('{1}')", Utils45.GetNameOfCallingFunction("ReadFromFile"), pathName));
            // Repeats the content check used for detection, so a file passed in directly must
            // still look like INF.
            if (!IsThisTypesFileFormat(pathName))
            {
                throw new System.IO.FileFormatException(string.Format("The file '{0}' is not of type {1}", pathName, GetType().Name));
            }
            Utils.ReportProgress(string.Format("Reading '{0}' ...", pathName));
            using (var reader = new System.IO.StreamReader(pathName, encoding))
            {
                string line;
                // Passed to ParseLine by ref, so the row index carries over from one RowData line
                // to the next.
                int iRow = 0;
                // Gives a second read a fresh array sized by the new ROWCT. binFormat is
                // reset, so the format is detected again from this file.
                RowData = null;
                // Header properties are not reset, so a key absent from this file keeps its value
                // from an earlier read.
                binFormat = InfFileBinFormat.Unknown;
                // Each line is parsed on its own: a malformed value, or a RowData line past NRows,
                // throws inside ParseLine, goes to Utils.HandleException, and reading continues
                // with the next line.
                while ((line = reader.ReadLine()) != null)
                {
                    try
                    {
                        ParseLine(line, ref iRow);
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                }
            }

            // Example: DUTMS:MIL with XDIES:200 gives 200 × 25.4e-6 = 0.00508 m, and DUTMS:MM with
            // XDIES:5 gives 0.005 m.
            factorUnitToMeter = (DieUnitsOfMeasure == DieUnitsOfMeasure.mm) ? 1e-3 : 25.4e-6;
            // Must come after the loop, because DUTMS, XDIES and YDIES may appear on any line.
            DiePitch = new System.Windows.Point() { X = XDieSize * factorUnitToMeter, Y = YDieSize * factorUnitToMeter };
            Utils.ReportProgress(string.Format("'{0}' read", pathName));
        }

        /// <summary>
        /// Writes the data of this instance to the given file.
        /// </summary>
        /// <param name="pathName"></param>
        /// <param name="uniqueEquipmentId">Not used</param>
        public void WriteToFile(String pathName, string uniqueEquipmentId = null)
        {
            // Writes the text built by ToString in ASCII and overwrites any existing file.
            System.IO.File.WriteAllText(pathName, ToString(), encoding);
        }

        #region Properties dialog

        /// <summary>
        /// Starts a fresh used list, so GetBrush collects again the bin codes it draws next, and
        /// reloads the colours from the saved XML path or from the defaults.
        /// </summary>
        public void ReloadBinCodeProperties()
        {
            UsedBinCodeProperties = new List<InfBinCodeProperties>();
            BinCodesProperties = GetBinCodeProperties();
            BrushDicionary = InfBinCodeProperties.GetDefaultsBrushDictionary(BinCodesProperties);
        }

        /// <summary>
        /// Returns null when no bin code properties are loaded; otherwise it returns only the codes
        /// GetBrush has met while drawing, in the order they were first met.
        /// </summary>
        public List<Tuple<int, System.Windows.Media.Color>> GetBinCodes()
        {
            if (BinCodesProperties == null || BinCodesProperties.Count == 0)
            {
                return null;
            }
            var list = new List<Tuple<int, System.Windows.Media.Color>>();
            foreach (var bin in UsedBinCodeProperties)
            {
                list.Add(new Tuple<int, System.Windows.Media.Color>(bin.BinCode, bin.Color));
            }
            return list;
        }
        #endregion

        #region BinCode properties

        public System.Windows.Controls.UserControl GetUserControlBinCodeDisplay()
        {
            // Hands over the static list, so the display reflects whatever ReloadBinCodeProperties
            // or GetBrush last set.
            return new UserControlBinCodeDisplay(BinCodesProperties);
        }

        #endregion
        #region Equipment-specific map display

        public override void GetSampleSize(out double waferWidth, out double waferHeight)
        {
            // Example: COLCT 40 and XDIES 5 in mm give a width of 40 × 5 × 1e-3 = 0.2 m.
            waferWidth = (NCols * XDieSize) * factorUnitToMeter;
            waferHeight = (NRows * YDieSize) * factorUnitToMeter;
        }

        protected override void DrawOutline(int bitMapXSize, int bitMapYSize, Graphics graphics, Pen pen)
        {
            // Draws the wafer as an ellipse that fills the whole bitmap.
            graphics.DrawEllipse(pen, new Rectangle(0, 0, bitMapXSize, bitMapYSize));
        }

        protected override PointF GetSampleCenterLocation(int bitMapXSize, int bitMapYSize, double waferWidth, double waferHeight)
        {
            // Centre of the reference die: subtracting 1 turns the 1-based RefPx into the die's
            // left edge, and adding 0.5 moves to its middle. RefPx 3 with 5 mm dies gives 2.5 × 5
            // × 1e-3 = 0.0125 m, which MeterToPixel then scales to the bitmap.
            return new PointF()
            {
                X = (float)MeterToPixel((RefPx - 1 + 0.5) * XDieSize * factorUnitToMeter, waferWidth, bitMapXSize),
                Y = (float)MeterToPixel((RefPy - 1 + 0.5) * YDieSize * factorUnitToMeter, waferHeight, bitMapYSize)
            };
        }

        public UserControl GetUserControlWafer(INotifyDieSelected notifyDieSelected, IAxisLinear axisX, IAxisLinear axisY, Point? indexReferencePoint1 = null, Point? indexReferencePoint2 = null)
        {
            // Loads bin code properties on the first display only; later calls reuse the static
            // lists.
            if (BinCodesProperties == null)
            {
                ReloadBinCodeProperties();
            }

            return new UserControlWafer(this, notifyDieSelected, indexReferencePoint1, indexReferencePoint2);
        }

        public void MarkAsTested(IDefect defect)
        {
            // Not implemented
        }
        #endregion

        /// <summary>
        /// Parses one line of the file and stores its value in this instance.
        /// </summary>
        /// <param name="line"></param>
        /// <param name="iRow">Index of the next row to be stored</param>
        private void ParseLine(string line, ref int iRow)
        {
            // Blank lines and lines without a colon are skipped without tracing.
            if (string.IsNullOrWhiteSpace(line))
            {
                return;
            }
            // Only the text between the first and the second colon is used, so a value that
            // contains a colon is cut off there.
            var items = line.Split(':');
            if (items.Length < 2)
            {
                return;
            }
            // Keys are matched case-insensitively, so 'RowData' and 'ROWDATA' reach the same case;
            // values keep their original case.
            string key = items[0].ToUpper();
            switch (key)
            {
                case "DEVICE":
                    Device = items[1];
                    break;
                case "LOT":
                    Lot = items[1];
                    break;
                case "WAFER":
                    Wafer = items[1];
                    break;
                case "FNLOC":
                    // int.Parse throws on a non-numeric value; ReadFromFile catches the exception,
                    // and the property keeps its earlier value.
                    FlatOrNotchLocation = int.Parse(items[1]);
                    break;
                case "ROWCT":
                    // ROWCT must come before the first RowData line, because that line sizes
                    // RowData from NRows.
                    NRows = int.Parse(items[1]);
                    break;
                case "COLCT":
                    NCols = int.Parse(items[1]);
                    break;
                case "BCEQU":
                    BinCodeEquivalents = items[1];
                    break;
                case "REFPX":
                    RefPx = int.Parse(items[1]);
                    break;
                case "REFPY":
                    RefPy = int.Parse(items[1]);
                    break;
                case "DUTMS":
                    // Lower-cased so that MM and MIL match the enum names.
                    DieUnitsOfMeasure = (DieUnitsOfMeasure)Enum.Parse(typeof(DieUnitsOfMeasure), items[1].ToLower());
                    break;
                case "XDIES":
                    // Invariant culture, so a '.' decimal separator is read the same way under any
                    // machine locale.
                    XDieSize = double.Parse(items[1], System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "YDIES":
                    YDieSize = double.Parse(items[1], System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "ROWDATA":
                    // Only the first RowData line of a read allocates the array and detects the
                    // format; later lines reuse both.
                    if (RowData == null)
                    {
                        // More RowData lines than NRows make RowData[iRow++] throw
                        // IndexOutOfRangeException, which ReadFromFile catches line by line. Rows
                        // missing from the file stay null.
                        RowData = new int[NRows][];
                        iRow = 0;
                        var bins = items[1].Split(' ');
                        if (binFormat == InfFileBinFormat.Unknown)
                        {
                            // The width of the first word decides the format: 'RowData:1F 00 __'
                            // gives Hex and 'RowData:031 000 ___' gives Decimal. A value that
                            // starts with a space yields an empty first word, which throws.
                            binFormat = BinFormatFromLengthOfBinWord(bins[0].Length);
                        }
                    }
                    // Every row is parsed with the format detected on the first RowData line.
                    RowData[iRow++] = ParseRowData(items[1], NCols, binFormat);
                    break;
                default:
                    // Unrecognised keys are traced and otherwise ignored, and ToString does not
                    // write them back.
                    Trace.WriteLine(string.Format("Skipping line '{0}'", line));
                    break;
            }
        }

        /// <summary>
        /// Maps the word width to a format; any width other than 2 or 3 throws a FormatError
        /// WaferMapInfException.
        /// </summary>
        private static InfFileBinFormat BinFormatFromLengthOfBinWord(int nrOfCharactersPerDie)
        {
            switch (nrOfCharactersPerDie)
            {
                case 2:
                    return InfFileBinFormat.Hex;
                case 3:
                    return InfFileBinFormat.Decimal;
                default:
                    throw new WaferMapInfException(string.Format("nrOfCharactersPerDie = {0} not supported", nrOfCharactersPerDie), ApplicationErrors.FormatError);
            }
        }

        /// <summary>
        /// Checks that a word's width agrees with the binFormat already detected, and throws a
        /// FormatError exception on a mismatch or an unsupported width.
        /// </summary>
        private void CheckBinFormatFromLengthOfBinWord(int nrOfCharactersPerDie)
        {
            switch (nrOfCharactersPerDie)
            {
                case 2:
                    if (binFormat != InfFileBinFormat.Hex)
                    {
                        throw new WaferMapInfException(string.Format("nrOfCharactersPerDie = {0}, but binFormat = {1}", nrOfCharactersPerDie, binFormat), ApplicationErrors.FormatError);
                    }
                    break;
                case 3:
                    if (binFormat != InfFileBinFormat.Decimal)
                    {
                        throw new WaferMapInfException(string.Format("nrOfCharactersPerDie = {0}, but binFormat = {1}", nrOfCharactersPerDie, binFormat), ApplicationErrors.FormatError);
                    }
                    break;
                default:
                    throw new WaferMapInfException(string.Format("nrOfCharactersPerDie = {0} not supported", nrOfCharactersPerDie), ApplicationErrors.FormatError);
            }
        }

        /// <summary>
        /// Returns the location in pixels of the die with the given index.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="waferWidth"></param>
        /// <param name="waferHeight"></param>
        /// <param name="bitMapXSize"></param>
        /// <param name="bitMapYSize"></param>
        /// <returns></returns>
        protected override System.Windows.Point GetSampleLocationInPixels(int bitMapXSize, int bitMapYSize, double waferWidth, double waferHeight, System.Drawing.Point index)
        {
            // Left and top edges of the die in meters. When waferWidth comes from GetSampleSize
            // this equals index × die pitch; for example, index 4 of 40 columns on 0.2 m gives
            // 0.02 m.
            var location = new System.Windows.Point()
            {
                X = index.X * waferWidth / NCols,
                Y = index.Y * waferHeight / NRows
            };
            return new System.Windows.Point()
            {
                X = (float)MeterToPixel(location.X, waferWidth, bitMapXSize),
                Y = (float)MeterToPixel(location.Y, waferHeight, bitMapYSize)
            };
        }

        /// <summary>
        /// Returns all dies of the wafer map.
        /// The returned list is based on the wafer data given in rowData from this instance.
        /// </summary>
        /// <returns></returns>
        protected override List<BaseDie> GetSampleDies()
        {
            // One die per stored value, in row-major order; Index holds the column as X and the
            // row as Y.
            var dies = new List<BaseDie>();
            for (int iRow = 0; iRow < RowData.Length; iRow++)
            {
                int[] row = RowData[iRow];
                // Rows the file didn't supply are skipped, so a short file yields fewer dies
                // instead of an error.
                if (row == null)
                {
                    continue;
                }
                for (int iCol = 0; iCol < row.Length; iCol++)
                {
                    // Real bin codes are kept as they are. Values of 4096 or more, which include
                    // both marker states, become -1, and GetBrush draws them transparent.
                    int chipState = row[iCol];
                    dies.Add(new Die()
                    {
                        Index = new Point() { X = iCol, Y = iRow },
                        errorCode = (chipState < 4096) ? chipState : -1
                    }
                    );
                }
            }
            return dies;
        }

        protected override Brush GetBrush(BaseDie die)
        {
            int errorCode = (die as Die).errorCode;
            // The die's stored code is used directly as its bin code.
            var binCode = errorCode;
            return GetBrush(binCode);
        }

        private Brush GetBrush(int binCode)
        {
            // Invalid values
            if (binCode == -1)
            {
                return Brushes.Transparent; // On waferMapDiePropeties: Not valid die state
            }
            // Handles the off-wafer marker when it arrives here as a raw code instead of as -1.
            if ((ChipState)binCode == ChipState.MatrixPositionOffWafer)
            {
                return Brushes.Transparent; // On waferMapDiePropeties: '__' Row Data Not Inspected
            }

            // Lazy setup covers drawing that happens before ReloadBinCodeProperties, and keeps any
            // BinCodesProperties already set.
            if (BrushDicionary == null)
            {
                if (BinCodesProperties == null)
                {
                    BinCodesProperties = InfBinCodeProperties.GetDefaultBinCodeProperties();
                }
                BrushDicionary = InfBinCodeProperties.GetDefaultsBrushDictionary(BinCodesProperties);
            }

            // Build list of used binCodeProperties
            if (UsedBinCodeProperties != null)
            {
                // Each bin code is added once, and only if its properties are known, so the list
                // holds just the codes present on the drawn map.
                if (!UsedBinCodeProperties.Exists(b => b.BinCode == binCode))
                {
                    var binCodeProperties = BinCodesProperties.Find(b => b.BinCode == binCode);
                    if (binCodeProperties != null)
                    {
                        UsedBinCodeProperties.Add(binCodeProperties);
                    }
                }
            }

            // Codes without a configured brush are drawn yellow.
            if (!BrushDicionary.ContainsKey(binCode))
            {
                return Brushes.Yellow;
            }
            return BrushDicionary[binCode];
        }

        [Obsolete("Use editable map")]
        private Brush ErrorCode2Brush(BaseDie die)
        {
            // Fixed colour table that does not use the bin code properties; codes of 4096 or more
            // give null and unlisted codes give red.
            int errorCode = (die as Die).errorCode;
            // Invalid values
            if (errorCode == -1)
            {
                return Brushes.Transparent; // On waferMapDiePropeties
            }
            if (errorCode >= 4096)
            {
                return null; // On waferMapDiePropeties: '__' Row Data Not Inspected
            }
            // Valid
            switch (errorCode)
            {
                case 0:
                    return Brushes.Yellow;
                case 1: // Bin 1
                    return Brushes.Yellow;
                case 2: // Bin 2
                    return Brushes.IndianRed;
                case 3: // Bin 3
                    return Brushes.MediumVioletRed;
                case 6: // Bin 6
                    return Brushes.RosyBrown;
                case 7: // Bin 7
                    return Brushes.Azure;
                case 8: // Bin 8
                    return Brushes.OrangeRed;
                case 11: // Bin 11
                    return Brushes.PaleVioletRed;
                case 14: // Bin 14
                    return Brushes.Violet;
                case 135:
                    return Brushes.Beige;
                case 144:
                    return Brushes.Bisque;
                case 255:
                    return Brushes.Red;
                case 272:
                    return Brushes.Brown;
                case 276:
                    return Brushes.AliceBlue;
                case 278:
                    return Brushes.SaddleBrown;
                default:
                    return Brushes.Red;
            }
        }

        public override Point GetLocationReferenceDie()
        {
            // Converts the 1-based REFPX/REFPY to a 0-based die index; REFPX:3 and REFPY:7 give
            // (2, 6).
            return new Point() { X = RefPx - 1, Y = RefPy - 1 };
        }

        /// <summary>
        /// Parse a 2 or 3 characters state
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private static int ParseChipState(string s, InfFileBinFormat binFormat)
        {
            // Unknown reaches the default branch and throws a FormatError exception.
            switch (binFormat)
            {
                case InfFileBinFormat.Decimal:
                    return ParseChipStateDecimal(s);
                case InfFileBinFormat.Hex:
                    return ParseChipStateHex(s);
                default:
                    throw new WaferMapInfException(string.Format("binFormat = {0} not supported", binFormat), ApplicationErrors.FormatError);
            }
        }

        private static int ParseChipStateHex(string s)
        {
            switch (s)
            {
                case "__":
                    return (int)ChipState.MatrixPositionOffWafer;
                case "@@":
                    return (int)ChipState.NotInspected;
                default:
                    // A hex word such as '1F' gives 31; AllowHexSpecifier accepts no '0x' prefix.
                    return int.Parse(s, System.Globalization.NumberStyles.AllowHexSpecifier);
            }
        }

        private static int ParseChipStateDecimal(string s)
        {
            switch (s)
            {
                case "___":
                    return (int)ChipState.MatrixPositionOffWafer;
                case "@@@":
                    return (int)ChipState.NotInspected;
                default:
                    // Decimal words may carry leading zeros, so '031' gives 31.
                    return int.Parse(s);
            }
        }

        private static int[] ParseRowData(string rowData, int nCols, InfFileBinFormat binFormat)
        {
            // Empty rows, and rows with fewer words than COLCT, throw ArgumentException; words
            // beyond COLCT are ignored.
            if (string.IsNullOrWhiteSpace(rowData))
            {
                throw new ArgumentException("rowData");
            }
            // Splits on single spaces, so two adjacent spaces yield an empty word that fails to
            // parse.
            var list = rowData.Split(' ');
            if (list.Length < nCols)
            {
                throw new ArgumentException("rowData");
            }
            var rows = new int[nCols];
            for (int i = 0; i < nCols; i++)
            {
                rows[i] = ParseChipState(list[i], binFormat);
            }
            return rows;
        }

        private static string ChipState2String(int chipState, InfFileBinFormat binFormat)
        {
            // Exception values
            switch ((ChipState)chipState)
            {
                // Marker states are written with the same width as data words, so
                // BinFormatFromLengthOfBinWord detects the same format when the file is read back.
                case ChipState.MatrixPositionOffWafer:
                    if (binFormat == InfFileBinFormat.Hex)
                    {
                        return "__";
                    }
                    else
                    {
                        return "___";
                    }
                case ChipState.NotInspected:
                    if (binFormat == InfFileBinFormat.Hex)
                    {
                        return "@@";
                    }
                    else
                    {
                        return "@@@";
                    }
            }
            // Normal value
            if (binFormat == InfFileBinFormat.Hex)
            {
                // 31 gives '1F'; X2 pads to at least two upper-case digits and does not cut longer
                // values.
                return chipState.ToString("X2");
            }
            else
            { 
                // 31 gives '031'; every format other than Hex, including Unknown, is written as
                // decimal.
                return chipState.ToString("000");
            }
        }
        private string ChipStates2String(int[] chipStates)
        {
            var builder = new StringBuilder();
            // A row missing from the file is written as 'RowData:' with nothing after the colon.
            if (chipStates == null)
            {
                return builder.ToString();
            }
            for (int i = 0; i < chipStates.Length; i++)
            {
                // Uses the format detected while reading, so a map is written in the same number
                // base it was read in.
                builder.Append(ChipState2String(chipStates[i], binFormat));
                if (i != chipStates.Length - 1)
                {
                    builder.Append(" ");
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns the content of this instance in the INF file format.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Header keys are written in upper case and in a fixed order, all before the rows, so
            // ROWCT precedes RowData as ParseLine needs.
            var builder = new StringBuilder();
            builder.AppendLine(string.Format("DEVICE:{0}", Device));
            builder.AppendLine(string.Format("LOT:{0}", Lot));
            builder.AppendLine(string.Format("WAFER:{0}", Wafer));
            builder.AppendLine(string.Format("FNLOC:{0}", FlatOrNotchLocation));
            builder.AppendLine(string.Format("ROWCT:{0}", NRows));
            builder.AppendLine(string.Format("COLCT:{0}", NCols));
            builder.AppendLine(string.Format("BCEQU:{0}", BinCodeEquivalents));
            builder.AppendLine(string.Format("REFPX:{0}", RefPx));
            builder.AppendLine(string.Format("REFPY:{0}", RefPy));
            // Upper-cased to 'MM' or 'MIL'; ParseLine lower-cases it again when reading.
            builder.AppendLine(string.Format("DUTMS:{0}", DieUnitsOfMeasure.ToString().ToUpper()));
            // Invariant culture matches the parse in ParseLine, so 0.5 is written as '0.5' under
            // any locale.
            builder.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "XDIES:{0}", XDieSize));
            builder.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "YDIES:{0}", YDieSize));
            if (RowData != null)
            {
                // RowData was sized from NRows at the first RowData line, so the two can differ if
                // a ROWCT line followed that line.
                Trace.Assert(NRows == RowData.Length);
                for (int iRow = 0; iRow < RowData.Length; iRow++)
                {
                    // The last row gets no line break, so the text ends without a trailing
                    // newline.
                    if (iRow != RowData.Length - 1)
                    {
                        builder.AppendLine("RowData:" + ChipStates2String(RowData[iRow]));
                    }
                    else
                    {
                        builder.Append("RowData:" + ChipStates2String(RowData[iRow]));
                    }
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Upgrades the user settings from a previous version if required and traces them.
        /// </summary>
        private static void UpgradeUserSettings()
        {
            Properties.Settings settings = Properties.Settings.Default;
            // UpgradeSettings defaults to True, so on the first run with fresh user settings
            // ApplicationSettingsBase.Upgrade pulls in previously saved user settings. Clearing
            // the flag and saving makes this happen only once.
            if (settings.UpgradeSettings)
            {
                settings.Upgrade();
                settings.UpgradeSettings = false;
                settings.Save();
            }
            // Traces the effective settings each time the class is initialised.
            Trace.WriteLine("App.config (" + settings.GetType().FullName + "):");
            Trace.WriteLine(GetAppConfig());
        }

        private static string GetAppConfig()
        {
            Properties.Settings settings = Properties.Settings.Default;
            var sb = new StringBuilder();
            sb.AppendLine(string.Format("LastPathBinCodesProperties           : '{0}'", settings.LastPathBinCodesProperties));
            return sb.ToString();
        }

        /// <summary>
        /// Returns the bin codes from the file stored in Properties.Settings.Default.LastPathBinCodesProperties.
        /// It the file dosn't exists the default bin codes are returned.
        /// </summary>
        /// <returns></returns>
        private static List<InfBinCodeProperties> GetBinCodeProperties()
        {
            // The path is a user-scoped setting with an empty default, so the defaults are used
            // until a path has been saved.
            string lastPathBinCodesProperties = Properties.Settings.Default.LastPathBinCodesProperties;
            // Check if the file has a valid name
            if (!string.IsNullOrEmpty(lastPathBinCodesProperties) && File.Exists(lastPathBinCodesProperties))
            {
                // An empty path, a missing file or a failed read all fall back to the default bin
                // code properties; read failures are also passed to Utils.HandleException.
                Trace.WriteLine(string.Format("Reading '{0}'", lastPathBinCodesProperties));
                try
                {
                    using (var reader = XmlReader.Create(lastPathBinCodesProperties))
                    {
                        var list = new List<InfBinCodeProperties>();
                        // ReadXml fills the list passed to it, and the using block disposes the
                        // reader on return.
                        InfBinCodeProperties.ReadXml(list, reader);
                        return list;
                    }
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
            // The last used settings couldn't be read. Return the default settings
            return InfBinCodeProperties.GetDefaultBinCodeProperties();
        }

        #region IWaferMapFormat Members

        /// <summary>
        /// Explicit interface members forward to the WaferMap base, so the interface sees the
        /// values set during ReadFromFile.
        /// </summary>
        System.Windows.Point IWaferMapFormat.DiePitch
        {
            get { return base.DiePitch; }
        }
        int IWaferMapFormat.NCols
        {
            get { return base.NCols; }
        }

        int IWaferMapFormat.NRows
        {
            get { return base.NRows; }
        }

        System.Windows.Point IWaferMapFormat.GetAbsolutePositionOfDie(System.Drawing.Point die, System.Drawing.Point indexReferencePoint1, System.Windows.Point referencePoint1, bool reverseX, bool reverseY)
        {
            return base.GetAbsolutePositionOfDie(die, indexReferencePoint1, referencePoint1, reverseX, reverseY);
        }

        System.Windows.Point IWaferMapFormat.GetAbsolutePositionOfDie(System.Drawing.Point die, System.Drawing.Point indexReferencePoint1, System.Windows.Point referencePoint1, System.Drawing.Point indexReferencePoint2, System.Windows.Point referencePoint2, bool reverseX, bool reverseY)
        {
            return base.GetAbsolutePositionOfDie(die, indexReferencePoint1, referencePoint1, indexReferencePoint2, referencePoint2, reverseX, reverseY);
        }

        Matrix2D IWaferMapFormat.GetRotationMatrix(System.Drawing.Point indexReferencePoint1, System.Windows.Point referencePoint1, System.Drawing.Point indexReferencePoint2, System.Windows.Point referencePoint2, out double rotationAngleWafer, bool reverseX, bool reverseY)
        {
            return base.GetRotationMatrix(indexReferencePoint1, referencePoint1, indexReferencePoint2, referencePoint2, out rotationAngleWafer, reverseX, reverseY);
        }

        System.Windows.Point IWaferMapFormat.GetAbsolutePositionOfDie(System.Drawing.Point die, System.Drawing.Point indexReferencePoint1, System.Windows.Point referencePoint1, Matrix2D rotationMatrix, bool reverseX, bool reverseY, out System.Windows.Point absolutePosition1RefPoint)
        {
            return base.GetAbsolutePositionOfDie(die, indexReferencePoint1, referencePoint1, rotationMatrix, reverseX, reverseY, out absolutePosition1RefPoint);
        }
        #endregion

        /// <summary>
        /// Returns a new instance representing the previous die on the wafer map with the cursor on
        /// the selectedDie on the current wafer map or null if the current at the end of the map, The wrapping of rows are not defined.
        /// </summary>
        /// <param name="selectedDie"></param>
        /// <returns></returns>
        public IDie GetPreviousDie(IDie selectedDie)
        {
            throw new NotSupportedException();
        }


        /// <summary>
        /// Returns a new instance representing the next die on the wafer map with the cursor on 
        /// the selectedDie on the current wafer map or null if the current at the end of the map, The wrapping of rows are not defined.
        /// </summary>
        /// <param name="selectedDie"></param>
        /// <returns></returns>
        public IDie GetNextDie(IDie selectedDie)
        {
            throw new NotSupportedException();
        }

        public System.Windows.Point GetAbsLocationRelativeToDieOriginOfDefect(IDefect defect)
        {
            throw new NotSupportedException();
        }
    }
}
