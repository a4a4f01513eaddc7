using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WELRORA.NuGet.CameraService.Common.Models;

namespace WELRORA.CameraManagementService.Models
{
    /// <summary>
    /// The state of a camera component that should be kept between sessions
    /// </summary>
    public record CameraMemory
    {
        /// <summary>Whether the field of view is fixed</summary>
        public bool FixedFieldOfView { get; set; }

        /// <summary>Whether to show the overlay of the region in which tools are run</summary>
        public bool AllowShowToolOverlay { get; set; }

        /// <summary>Whether the tool overlay is currently showing</summary>
        public bool ShowToolOverlay { get; set; }

        /// <summary>Whether to allow relative moves</summary>
        public bool AllowRelativeMoves { get; set; }

        /// <summary>Whether to fit the entire image in the camera's field of view</summary>
        public bool FitImage { get; set; }

        /// <summary>Whether to flip the x coordinate (for tool-generated motions)</summary>
        public bool FlipXCoordinate { get; set; }

        /// <summary>Whether the image should be flipped on the x-axis</summary>
        public bool ShouldFlipImageHorizontally { get; set; }

        /// <summary>Whether the image should be flipped on the y-axis</summary>
        public bool ShouldFlipImageVertically { get; set; }

        /// <summary>Attempt to focus before taking every picture</summary>
        public bool ShouldAutoFocusWhenTakingPictures { get; set; }

        /// <summary>Whether full resolution or a binned picture should be taken</summary>
        public bool AllowFullResolution { get; set; }

        /// <summary>Whether the camera has a coaxial light</summary>
        public bool HasCoaxialLight { get; set; }

        /// <summary>Whether the camera has a dome light</summary>
        public bool HasDomeLight { get; set; }

        /// <summary>Whether the coaxial light is currently on</summary>
        public bool IsOnCoaxial { get; set; }

        /// <summary>Whether the dome light is currently on</summary>
        public bool IsOnDome { get; set; }

        /// <summary>Whether the lights have dimmer functions</summary>
        public bool HasDimmer { get; set; }

        /// <summary>The brightness factor applied to achieve the full, definitely on brightness (to be multiplied with BrightnessCalibrationFactor)</summary>
        public double CurrentDimmerBrightnessFactorCoaxial { get; set; }

        /// <summary>The brightness factor applied to start the calibration routine (to be multiplied with DimmerBrightnessFactor)</summary>
        public double CurrentBrightnessCalibrationFactorCoaxial { get; set; }

        /// <summary>The target brightness value used in calibration</summary>
        public double CalibrationTargetLightIntensityCoaxial { get; set; }

        /// <summary>The brightness factor applied to achieve the full, definitely on brightness (to be multiplied with BrightnessCalibrationFactorDome)</summary>
        public double CurrentDimmerBrightnessFactorDome { get; set; }

        /// <summary>The brightness factor applied to start the calibration routine (to be multiplied with DimmerBrightnessFactorDome)</summary>
        public double CurrentBrightnessCalibrationFactorDome { get; set; }

        /// <summary>The target brightness value used in calibration for the dome light</summary>
        public double CalibrationTargetLightIntensityDome { get; set; }

        /// <summary>The default format of the image to be taken next</summary>
        public ImageFormatType DefaultImageFormat { get; set; }

        /// <summary>The maximum height of the camera in millimeters when the camera is zoomed all the way out and binning is disabled</summary>
        public double MaxFieldOfViewHeight { get; set; }

        /// <summary>The maximum width of the camera in millimeters when the camera is zoomed all the way out and binning is disabled</summary>
        public double MaxFieldOfViewWidth { get; set; }

        /// <summary>The camera's master gain</summary>
        public double MasterGain { get; set; }

        /// <summary>The red channels gain</summary>
        public double RedGain { get; set; }

        /// <summary>The green channels gain</summary>
        public double GreenGain { get; set; }

        /// <summary>The blue channels gain</summary>
        public double BlueGain { get; set; }

        /// <summary>How many entries into the past shall be used for the trend calculation.</summary>
        public double NumberEntriesForTrendCalculation { get; set; }

        /// <summary>The threshold for an entry to count as a downward entry in DeviationFromTrend.</summary>
        public double DownwardTrendThreshold { get; set; }

        /// <summary>
        /// Converts the instance to a byte array to be stored on the persistent settings.
        /// </summary>
        /// <returns>A byte array containing all the information.</returns>
        public byte[] ToBytes()
        {
            // Bit positions are fixed by array index: entry 0 lands in the highest bit. FromBytes
            // reads the flags back by the same indexes, so reordering or inserting entries here
            // changes how blocks already stored are read.
            bool[] boolSet1 = new[]
            {
                FixedFieldOfView,
                AllowShowToolOverlay,
                ShowToolOverlay,
                AllowRelativeMoves,
                FitImage,
                FlipXCoordinate,
                ShouldAutoFocusWhenTakingPictures,
                AllowFullResolution
            };

            // The trailing false pads this set to 8 entries so the seven flags keep bits 7 to 1.
            // With only seven entries they would fill the lowest bits and shift by one against the
            // indexes FromBytes uses.
            bool[] boolSet2 = new[]
            {
                HasCoaxialLight,
                HasDomeLight,
                IsOnCoaxial,
                IsOnDome,
                HasDimmer,
                ShouldFlipImageHorizontally,
                ShouldFlipImageVertically,
                false
            };

            // Layout is 3 header bytes (two flag bytes and the image format) followed by 14
            // doubles of 8 bytes each, 3 + 14 * 8 = 115 bytes in all.
            List<byte> result = new List<byte>()
            {
                ConvertBoolArrayToByte(boolSet1),
                ConvertBoolArrayToByte(boolSet2),
                (byte)DefaultImageFormat
            };

            // BitConverter writes in the machine's byte order, so a block reads back correctly
            // only on a machine with the same order.
            result.AddRange(BitConverter.GetBytes(MaxFieldOfViewWidth));
            result.AddRange(BitConverter.GetBytes(MaxFieldOfViewHeight));
            result.AddRange(BitConverter.GetBytes(CurrentDimmerBrightnessFactorCoaxial));
            result.AddRange(BitConverter.GetBytes(CurrentBrightnessCalibrationFactorCoaxial));
            result.AddRange(BitConverter.GetBytes(CalibrationTargetLightIntensityCoaxial));
            result.AddRange(BitConverter.GetBytes(CurrentDimmerBrightnessFactorDome));
            result.AddRange(BitConverter.GetBytes(CurrentBrightnessCalibrationFactorDome));
            result.AddRange(BitConverter.GetBytes(CalibrationTargetLightIntensityDome));
            result.AddRange(BitConverter.GetBytes(MasterGain));
            result.AddRange(BitConverter.GetBytes(RedGain));
            result.AddRange(BitConverter.GetBytes(GreenGain));
            result.AddRange(BitConverter.GetBytes(BlueGain));
            // New fields must be appended after the last double, because FromBytes reads older,
            // shorter blocks by stopping at the first field that does not fully fit.
            result.AddRange(BitConverter.GetBytes(NumberEntriesForTrendCalculation));
            result.AddRange(BitConverter.GetBytes(DownwardTrendThreshold));

            return result.ToArray();
        }

        /// <summary>
        /// Parses a camera memory instance from bytes
        /// </summary>
        /// <param name="bytes">The bytes as returned by <see cref="ToBytes"/>.</param>
        /// <returns>The parsed camera memory or null if not enough bytes were provided.</returns>
        public static CameraMemory FromBytes(byte[] bytes)
        {
            // Without the three header bytes no flags or format can be read, so no partial
            // instance is built.
            if (bytes.Length < 3)
            {
                return null;
            }

            bool[] boolSet1 = ConvertByteToBoolArray(bytes[0]);
            bool[] boolSet2 = ConvertByteToBoolArray(bytes[1]);

            var cam = new CameraMemory
            {
                FixedFieldOfView = boolSet1[0],
                AllowShowToolOverlay = boolSet1[1],
                ShowToolOverlay = boolSet1[2],
                AllowRelativeMoves = boolSet1[3],
                FitImage = boolSet1[4],
                FlipXCoordinate = boolSet1[5],
                ShouldAutoFocusWhenTakingPictures = boolSet1[6],
                AllowFullResolution = boolSet1[7],
                HasCoaxialLight = boolSet2[0],
                HasDomeLight = boolSet2[1],
                IsOnCoaxial = boolSet2[2],
                IsOnDome = boolSet2[3],
                HasDimmer = boolSet2[4],
                ShouldFlipImageHorizontally = boolSet2[5],
                ShouldFlipImageVertically = boolSet2[6],
                DefaultImageFormat = (ImageFormatType)bytes[2]
            };

            int index = 3;
            // hasMore stays false once one field does not fully fit, so every following field is
            // skipped too. Skipped fields keep their default of 0. For example, a 19-byte block (3
            // + 2 * 8) sets only the two field-of-view values.
            bool hasMore = bytes.Length >= index + 8;

            if (hasMore)
            {
                // The order of these reads must match the order of the writes in ToBytes, field by
                // field.
                cam.MaxFieldOfViewWidth = ParseDouble(bytes, ref hasMore, ref index);
            }

            if (hasMore)
            {
                cam.MaxFieldOfViewHeight = ParseDouble(bytes, ref hasMore, ref index);
            }

            if (hasMore)
            {
                cam.CurrentDimmerBrightnessFactorCoaxial = ParseDouble(bytes, ref hasMore, ref index);
            }

            if (hasMore)
            {
                cam.CurrentBrightnessCalibrationFactorCoaxial = ParseDouble(bytes, ref hasMore, ref index);
            }

            if (hasMore)
            {
                cam.CalibrationTargetLightIntensityCoaxial = ParseDouble(bytes, ref hasMore, ref index);
            }

            if (hasMore)
            {
                cam.CurrentDimmerBrightnessFactorDome = ParseDouble(bytes, ref hasMore, ref index);
            }

            if (hasMore)
            {
                cam.CurrentBrightnessCalibrationFactorDome = ParseDouble(bytes, ref hasMore, ref index);
            }

            if (hasMore)
            {
                cam.CalibrationTargetLightIntensityDome = ParseDouble(bytes, ref hasMore, ref index);
            }

            if (hasMore)
            {
                cam.MasterGain = ParseDouble(bytes, ref hasMore, ref index);
            }

            if (hasMore)
            {
                cam.RedGain = ParseDouble(bytes, ref hasMore, ref index);
            }

            if (hasMore)
            {
                cam.GreenGain = ParseDouble(bytes, ref hasMore, ref index);
            }

            if (hasMore)
            {
                cam.BlueGain = ParseDouble(bytes, ref hasMore, ref index);
            }

            if (hasMore)
            {
                cam.NumberEntriesForTrendCalculation = ParseDouble(bytes, ref hasMore, ref index);
            }

            if (hasMore)
            {
                cam.DownwardTrendThreshold = ParseDouble(bytes, ref hasMore, ref index);
            }

            return cam;
        }

        /// <summary>
        /// Parses a double from the byte array.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <param name="hasMore">Whether there are still more bytes to parse (checks to not parse too much).</param>
        /// <param name="index">The start index (position where the information should be parsed, will be incremented by 8 right after).</param>
        /// <returns>The double.</returns>
        private static double ParseDouble(byte[] bytes, ref bool hasMore, ref int index)
        {
            // Callers only get here when hasMore held, which guarantees at least 8 bytes from
            // index on.
            var result = BitConverter.ToDouble(bytes, index);
            index += 8;
            // Recomputed for the next field. Leftover bytes shorter than 8 are ignored, so a
            // 20-byte block reads the same as a 19-byte one.
            hasMore = bytes.Length >= index + 8;
            return result;
        }
        
        /// <summary>
        /// Converts a bool array of at most 8 entries to a byte.
        /// </summary>
        /// <param name="source">A bool array (false = 0, true = 1), the first entry being the highest bit. If shorter
        /// than 8, the entries fill the lowest bits. <code>{true,false} = 2</code></param>
        /// <returns>The resulting byte.</returns>
        private static byte ConvertBoolArrayToByte(bool[] source)
        {
            byte result = 0;
            // A shorter array starts further down so its entries fill the lowest bits. For
            // example, with {true,false} index starts at 6 and the true entry sets bit 7 - 6 = 1,
            // giving 2.
            int index = 8 - source.Length;
            foreach (bool b in source)
            {
                if (b)
                {
                    result |= (byte)(1 << (7-index));
                }

                index++;
            }

            return result;
        }

        /// <summary>
        /// Converts a byte to a bool array.
        /// </summary>
        /// <param name="b">The byte (example: 0b000000011).</param>
        /// <returns>The bool array (example: {0,0,0,0,0,0,1,1}).</returns>
        private static bool[] ConvertByteToBoolArray(byte b)
        {
            bool[] result = new bool[8];
            for (int i = 0; i < 8; i++)
            {
                // Fills result[i] with bit i, so index 0 starts out as the lowest bit.
                result[i] = (b & (1 << i)) != 0;
            }

            // After reversing, index 0 is the highest bit, which mirrors ConvertBoolArrayToByte
            // for 8-entry arrays. For example, 0b00000011 becomes {0,0,0,0,0,0,1,1}.
            Array.Reverse(result);
            return result;
        }
    }
}
