/*
 * Builds a full 256×256×256 RGB correction table from a LUT file and answers per-pixel lookups
 * from it. Initialize must run first to supply the serializer and reset the flags.
 * LoadLutFileAsync reads two chroma factors from the file name, deserializes the per-channel
 * curves and precomputes every corrected color, all synchronously before it returns a completed
 * Task. CorrectColor then only indexes that table, while the enabled flag is just stored and
 * reported for callers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using WELRORA.CameraService.GenICam.Peak.Models;
using WELRORA.NuGet.SerializationService.ServiceUI;

namespace WELRORA.CameraService.GenICam.Peak.Services
{
    internal class GenICamPeakLutService : IGenICamPeakLutService
    {
        public void Initialize( ISerializationServiceUi xmlSerializer)
        {
            _xmlSerializer = xmlSerializer;
            _isLoadingLutFile = false;
            _isLutFileLoaded = false;
            _isLutEnabled = false;
        }
        public Task LoadLutFileAsync(string filePath)
        {
            // An empty path or a missing file returns without touching any state, so a previously
            // loaded table stays in use.
            if (string.IsNullOrEmpty(filePath))
                return Task.CompletedTask;

            if (!File.Exists(filePath))
                return Task.CompletedTask;

            // Keeps the last underscore-separated part of the file name minus its final four
            // characters. For example, "x_U1.00V0.95.xml" gives "U1.00V0.95", so u is read from
            // positions 1–4 ("1.00") and v from 6–9 ("0.95"). A shorter or non-numeric part throws
            // here.
            string colorBalanceString = Path.GetFileName(filePath).Split('_')
                .Last().Substring(0, Path.GetFileName(filePath).Split('_').Last().Length - 4);
            _uValue = Convert.ToDouble(colorBalanceString.Substring(1, 4), CultureInfo.InvariantCulture);
            _vValue = Convert.ToDouble(colorBalanceString.Substring(6, 4), CultureInfo.InvariantCulture);

            // Set before deserializing; if a later step throws, this stays true and the loaded
            // flag and path keep their old values.
            _isLoadingLutFile = true;
            var lut = _xmlSerializer.Deserialize<CameraLut>(filePath);
            // A nonzero ChannelsEqual reuses the All curve for all three channels. Each curve's
            // values are the public properties of its object, read by reflection and converted to
            // double.
            if (lut.ChannelsEqual >= 1)
            { 
                _lutRedValues = lut.All.GetType().GetProperties().Select(p => Convert.ToDouble(p.GetValue(lut.All, null))).ToList();
                _lutGreenValues = lut.All.GetType().GetProperties().Select(p => Convert.ToDouble(p.GetValue(lut.All, null))).ToList();
                _lutBlueValues = lut.All.GetType().GetProperties().Select(p => Convert.ToDouble(p.GetValue(lut.All, null))).ToList();
            }
            else
            {
                _lutRedValues = lut.Red.GetType().GetProperties().Select(p => Convert.ToDouble(p.GetValue(lut.Red, null))).ToList();
                _lutGreenValues = lut.Green.GetType().GetProperties().Select(p => Convert.ToDouble(p.GetValue(lut.Green, null))).ToList();
                _lutBlueValues = lut.Blue.GetType().GetProperties().Select(p => Convert.ToDouble(p.GetValue(lut.Blue, null))).ToList();
            }
            // Must come after the three lists are assigned, because the table is built from them.
            CalculateCorrectedColors();

            _isLoadingLutFile = false;
            _isLutFileLoaded = true;
            _lutFilePath = filePath;

            return Task.CompletedTask;
        }

        private void CalculateCorrectedColors()
        {
            // One entry for every 8-bit RGB triple, three bytes each: 256³ × 3 = 50,331,648.
            _correctedColors = new byte[50331648];
            try
            {
                // About 16.7 million iterations, each doing three curve interpolations and two
                // matrix products, so loading is slow.
                for (var r = 0; r < 256; r++)
                {
                    for (var g = 0; g < 256; g++)
                    {
                        for (var b = 0; b < 256; b++)
                        {
                            var rCorrected = CorrectColorWithLut((byte)r, _lutRedValues);
                            var gCorrected = CorrectColorWithLut((byte)g, _lutGreenValues);
                            var bCorrected = CorrectColorWithLut((byte)b, _lutBlueValues);

                            var y = _rgbToYuv[0, 0] * rCorrected + _rgbToYuv[0, 1] * gCorrected + _rgbToYuv[0, 2] * bCorrected;
                            var u = _rgbToYuv[1, 0] * rCorrected + _rgbToYuv[1, 1] * gCorrected + _rgbToYuv[1, 2] * bCorrected;
                            var v = _rgbToYuv[2, 0] * rCorrected + _rgbToYuv[2, 1] * gCorrected + _rgbToYuv[2, 2] * bCorrected;

                            // Scales only the chroma components, so a factor of 1.0 leaves the
                            // curve-corrected color as it is, apart from rounding.
                            u *= _uValue;
                            v *= _vValue;

                            var rCorrectedFinal = Convert.ToInt32(_yuvToRgb[0, 0] * y + _yuvToRgb[0, 1] * u + _yuvToRgb[0, 2] * v);
                            var gCorrectedFinal = Convert.ToInt32(_yuvToRgb[1, 0] * y + _yuvToRgb[1, 1] * u + _yuvToRgb[1, 2] * v);
                            var bCorrectedFinal = Convert.ToInt32(_yuvToRgb[2, 0] * y + _yuvToRgb[2, 1] * u + _yuvToRgb[2, 2] * v);

                            // Clamps to 0–255 because the round trip through YUV with scaled
                            // chroma can leave the byte range.
                            rCorrected = (byte) Math.Max(0, Math.Min(255, rCorrectedFinal));
                            gCorrected = (byte) Math.Max(0, Math.Min(255, gCorrectedFinal));
                            bCorrected = (byte)Math.Max(0, Math.Min(255, bCorrectedFinal));

                            // Red-major layout. For example, (1, 2, 3) maps to 196608 + 1536 + 9 =
                            // 198153.
                            var valueIndex = r * 256 * 256 * 3 + g * 256 * 3 + b * 3;
                            _correctedColors[valueIndex] = rCorrected;
                            _correctedColors[valueIndex + 1] = gCorrected;
                            _correctedColors[valueIndex + 2] = bCorrected;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        public string GetLutFilePath()
        {
            return _lutFilePath;
        }

        public bool IsLutFileLoaded()
        {
            return _isLutFileLoaded;
        }

        public bool IsLutEnabled()
        {
            return _isLutEnabled;
        }

        public void EnableLut()
        {
            _isLutEnabled = true;
        }

        public void DisableLut()
        {
            _isLutEnabled = false;
        }

        public bool IsLoadingLutFile()
        {
            return _isLoadingLutFile;
        }

        public void CorrectColor(byte r, byte g, byte b, out byte rCorrected, out byte gCorrected, out byte bCorrected)
        {
            // Uses the same layout as the table build. Before any file has loaded, the table is
            // null.
            var valueIndex = r * 256 * 256 * 3 + g * 256 * 3 + b * 3;
            rCorrected = _correctedColors[valueIndex];
            gCorrected = _correctedColors[valueIndex + 1];
            bCorrected = _correctedColors[valueIndex + 2];
        }

        private byte CorrectColorWithLut(byte color, List<double> lut)
        {
            try
            {
                // Maps 0–255 onto the curve's index range. With 11 entries, color 128 gives
                // 5.0196, so the result lies 1.96% of the way from lut[5] to lut[6].
                var lutValue = (double)color / 255 * (lut.Count - 1);
                var lutCheckpoint = (int)Math.Floor(lutValue);
                var fromValue = lut[lutCheckpoint];
                // The last entry has no successor, so the curve stays flat at its end.
                var toValue = lutCheckpoint == lut.Count - 1 ? lut[lutCheckpoint] : lut[lutCheckpoint + 1];
                var newColorValue = fromValue + (toValue - fromValue) * (lutValue - lutCheckpoint);
                // The curve values are scaled by 255, and the cast truncates the result rather
                // than rounding it.
                return  (byte)(newColorValue * 255d );
            }
            catch (Exception)
            {
                // Any failure, such as an empty curve making the index throw, returns the input
                // color unchanged.
                return color; // don't correct
            }
        }

        private ISerializationServiceUi _xmlSerializer;

        private bool _isLutFileLoaded;

        // for gui
        private bool _isLoadingLutFile;

        private bool _isLutEnabled;

        private string _lutFilePath;

        private double _uValue, _vValue;

        /// <summary>
        /// Inverse of the matrix below, so that with unit chroma factors the conversion roughly
        /// returns the original RGB.
        /// </summary>
        private double[,] _yuvToRgb =
        {
            { 1, 0, 1.13983 },
            { 1, -0.39465, -0.5806 },
            { 1, 2.03211, 0 },
        };

        /// <summary>
        /// Standard BT.601 RGB-to-YUV coefficients, with rows producing Y, U and V.
        /// </summary>
        private double[,] _rgbToYuv =
        {
            { 0.299, 0.587, 0.114 },
            { -0.14713, -0.28886, 0.436 },
            { 0.615, -0.51499, -0.10001 }
        };

        private List<double> _lutRedValues, _lutGreenValues, _lutBlueValues;

        private byte[] _correctedColors;
    }
}
