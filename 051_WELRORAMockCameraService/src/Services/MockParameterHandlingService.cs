/*
 * Keeps an in-memory table of simulated camera parameters keyed by GenICam id, each with a
 * declared value type, category, visibility and, for some, a range or a list of allowed values.
 * GetParameter fills in access, name, display name and description on the stored object each time
 * it is read, and GetAllParameters runs every key through it. SetParameterValue converts an
 * incoming object to the stored parameter's declared type and writes it into that same stored
 * object. Reads and writes share the dictionary's instances, so a value set here shows up in later
 * reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.NuGet.GenICam;

namespace WELRORA.Mock.CameraService.Services
{
    class MockParameterHandlingService : IMockParameterHandlingService
    {
        /// <summary>
        /// Category strings shared by the table below, so parameters that belong together carry an
        /// identical Category value.
        /// </summary>
        private const string AcquisitionControl = "AcquisitionControl";
        private const string DeviceControl = "DeviceControl";
        private const string DeviceInformation = "DeviceInformation";
        private const string ImageFormatControl = "ImageFormatControl";
        private const string AnalogControl = "AnalogControl";
        private const string ImageCorrectionControl = "ImageCorrectionControl";

        /// <summary>
        /// The generic argument of each entry must match its GenICamParameterType, because
        /// SetParameterValue picks GetSpecific&lt;long&gt;, &lt;double&gt;, &lt;bool&gt; or
        /// &lt;string&gt; from the type alone. Enumeration entries take their allowed values from
        /// enum member names via Enum.GetNames. ReadOnly is set explicitly on the device
        /// information entries and on WidthMax and HeightMax; any entry still at None is reported
        /// as ReadWrite by GetParameter. SensorShutterMode carries both a Range and a discrete
        /// Values list.
        /// </summary>
        private readonly Dictionary<GenICamParameterId, GenICamParameter> _parameters = new Dictionary<GenICamParameterId, GenICamParameter>
        {
            { GenICamParameterId.AcquisitionFrameRate, new GenICamParameter<double> { GenICamParameterType = GenICamParameterType.Float, Category = AcquisitionControl, Visibility = GenICamVisibility.Beginner, Range = new GenICamRange<double>{ Current = 25, Minimum = 5, Maximum = 30, StepSize = 1} } },
            { GenICamParameterId.AutoExposure, new GenICamParameter<string> { GenICamParameterType = GenICamParameterType.Enumeration, Category = AcquisitionControl, Visibility = GenICamVisibility.Beginner, Values = Enum.GetNames(typeof(CameraAutoSetting)).ToList() } },
            { GenICamParameterId.ColorCorrectionMatrix, new GenICamParameter<string> { GenICamParameterType = GenICamParameterType.Enumeration, Category = ImageCorrectionControl, Visibility = GenICamVisibility.Expert, Values = Enum.GetNames(typeof(ColorCorrectionMatrixType)).ToList() } },
            { GenICamParameterId.ColorCorrectionMode, new GenICamParameter<string> { GenICamParameterType = GenICamParameterType.Enumeration, Category = ImageCorrectionControl, Visibility = GenICamVisibility.Beginner, Values = Enum.GetNames(typeof(ColorCorrectionMode)).ToList() } },
            { GenICamParameterId.DecimationHorizontal, new GenICamParameter<long> { GenICamParameterType = GenICamParameterType.Integer, Category = ImageFormatControl, Visibility = GenICamVisibility.Expert, Range = new GenICamRange<long>{Minimum = 1, Maximum = 16, StepSize = 1} } },
            { GenICamParameterId.AcquisitionModeEx, new GenICamParameter<string> { GenICamParameterType = GenICamParameterType.Enumeration, Category = ImageFormatControl, Visibility = GenICamVisibility.Beginner, Values = new List<string>{"Software"} } },
            { GenICamParameterId.DecimationVertical, new GenICamParameter<long> { GenICamParameterType = GenICamParameterType.Integer, Category = ImageFormatControl, Visibility = GenICamVisibility.Expert, Range = new GenICamRange<long>{ Minimum = 1, Maximum = 16, StepSize = 1 } } },
            { GenICamParameterId.SensorShutterMode, new GenICamParameter<double> { GenICamParameterType = GenICamParameterType.Float, Category = DeviceControl, Visibility = GenICamVisibility.Expert, Range = new GenICamRange<double> { Minimum = 0, Maximum = 474000000, StepSize = 1000000 }, Values = new List<double>{0, 60000000, 118000000, 237000000, 474000000} } },
            { GenICamParameterId.DeviceSerialNumber, new GenICamParameter<string> { GenICamParameterType = GenICamParameterType.String, Category = DeviceInformation, Visibility = GenICamVisibility.Expert, Access = GenICamAccessType.ReadOnly } },
            { GenICamParameterId.DeviceModelName, new GenICamParameter<string> { GenICamParameterType = GenICamParameterType.String, Category = DeviceInformation, Visibility = GenICamVisibility.Expert, Access = GenICamAccessType.ReadOnly } },
            { GenICamParameterId.DeviceVendorName, new GenICamParameter<string> { GenICamParameterType = GenICamParameterType.String, Category = DeviceInformation, Visibility = GenICamVisibility.Expert, Access = GenICamAccessType.ReadOnly } },
            { GenICamParameterId.GainAuto, new GenICamParameter<string> { GenICamParameterType = GenICamParameterType.Enumeration, Category = AcquisitionControl, Visibility = GenICamVisibility.Beginner, Values = Enum.GetNames(typeof(CameraAutoSetting)).ToList() } },
            { GenICamParameterId.DeviceLinkThroughputLimit, new GenICamParameter<double> { GenICamParameterType = GenICamParameterType.Float, Category = AcquisitionControl, Visibility = GenICamVisibility.Beginner, Range = new GenICamRange<double>{Minimum = 1000, Maximum = 50000, StepSize = 1000 } } },
            { GenICamParameterId.AutoBrightnessTarget, new GenICamParameter<double> { GenICamParameterType = GenICamParameterType.Float, Category = AnalogControl, Visibility = GenICamVisibility.Beginner, Range = new GenICamRange<double>{Minimum = 0, Maximum = 100, StepSize = 1 } } },
            { GenICamParameterId.AutoExposureAutoAlgorithm, new GenICamParameter<string> { GenICamParameterType = GenICamParameterType.Enumeration, Category = AnalogControl, Visibility = GenICamVisibility.Beginner, Values = Enum.GetNames(typeof(CameraAutoSetting)).ToList() } },
            { GenICamParameterId.OffsetX, new GenICamParameter<long> { GenICamParameterType = GenICamParameterType.Integer, Category = ImageFormatControl, Visibility = GenICamVisibility.Beginner } },
            { GenICamParameterId.OffsetY, new GenICamParameter<long> { GenICamParameterType = GenICamParameterType.Integer, Category = ImageFormatControl, Visibility = GenICamVisibility.Beginner } },
            { GenICamParameterId.Width, new GenICamParameter<long> { GenICamParameterType = GenICamParameterType.Integer, Category = ImageFormatControl, Visibility = GenICamVisibility.Beginner } },
            { GenICamParameterId.MockSettingBitmapFlipX, new GenICamParameter<bool> { GenICamParameterType = GenICamParameterType.Boolean, Category = ImageFormatControl, Visibility = GenICamVisibility.Expert } },
            { GenICamParameterId.MockSettingBitmapFlipY, new GenICamParameter<bool> { GenICamParameterType = GenICamParameterType.Boolean, Category = ImageFormatControl, Visibility = GenICamVisibility.Expert } },
            { GenICamParameterId.WidthMax, new GenICamParameter<long> { GenICamParameterType = GenICamParameterType.Integer, Category = ImageFormatControl, Visibility = GenICamVisibility.Expert, Access = GenICamAccessType.ReadOnly } },
            { GenICamParameterId.HeightMax, new GenICamParameter<long> { GenICamParameterType = GenICamParameterType.Integer, Category = ImageFormatControl, Visibility = GenICamVisibility.Expert, Access = GenICamAccessType.ReadOnly } },
            { GenICamParameterId.Height, new GenICamParameter<long> { GenICamParameterType = GenICamParameterType.Integer, Category = ImageFormatControl, Visibility = GenICamVisibility.Beginner } },
            { GenICamParameterId.ExposureTime, new GenICamParameter<double> { GenICamParameterType = GenICamParameterType.Float, Category = AnalogControl, Visibility = GenICamVisibility.Beginner } },
            { GenICamParameterId.Gain, new GenICamParameter<double> { GenICamParameterType = GenICamParameterType.Float, Category = AnalogControl, Visibility = GenICamVisibility.Beginner } },
            { GenICamParameterId.BlackLevel, new GenICamParameter<double> { GenICamParameterType = GenICamParameterType.Float, Category = AnalogControl, Visibility = GenICamVisibility.Beginner } }
        };

        /// <summary>
        /// Gets all parameters.
        /// </summary>
        /// <returns>IEnumerable{GenICamParameter}.</returns>
        public IEnumerable<GenICamParameter> GetAllParameters()
        {
            var parameters = new List<GenICamParameter>();
            // Each key goes through GetParameter so the returned objects have their name, display
            // name, description and access filled in. The list holds the stored instances
            // themselves.
            foreach (var parameterId in _parameters.Keys)
            {
                var param = GetParameter(parameterId);
                if (param != null)
                {
                    parameters.Add(param);
                }
            }
            return parameters;
        }

        /// <summary>
        /// Gets the parameter via specified ParameterId.
        /// </summary>
        /// <param name="parameterId">The parameter identifier.</param>
        /// <returns>GenICamParameter.</returns>
        public GenICamParameter GetParameter(GenICamParameterId parameterId)
        {
            // An unknown id yields null rather than throwing.
            if (!_parameters.ContainsKey(parameterId)) return null;

            var parameter = _parameters[parameterId];
            // This changes the stored entry, so once a parameter has been read its Access stays
            // ReadWrite in the dictionary.
            if (parameter.Access == GenICamAccessType.None)
            {
                parameter.Access = GenICamAccessType.ReadWrite;
            }

            // Name, DisplayName and Description are rebuilt from the enum name on every call,
            // overwriting whatever was stored before.
            parameter.Name = parameterId.ToString();
            // For example, DeviceLinkThroughputLimit becomes "Device Link Throughput Limit", and
            // that same text is reused as the description.
            parameter.DisplayName = SplitCamelCase(parameterId.ToString());
            parameter.Description = parameter.DisplayName;
            return parameter;
        }

        /// <summary>
        /// Sets the parameter.
        /// </summary>
        /// <param name="parameterId">The parameter identifier.</param>
        /// <param name="value">The value.</param>
        /// <returns>
        ///   <c>true</c> if the value was set, <c>false</c> otherwise.
        /// </returns>
        public bool SetParameterValue(GenICamParameterId parameterId, object value)
        {
            // An unknown id returns false and leaves every stored value unchanged.
            if (!_parameters.ContainsKey(parameterId)) return false;

            // The stored parameter's declared type, not the runtime type of value, decides the
            // conversion. A value that Convert cannot handle, such as a non-numeric string for an
            // Integer parameter, throws instead of returning false. Range, Values and Access are
            // not consulted here.
            switch (_parameters[parameterId].GenICamParameterType)
            {
                case GenICamParameterType.Integer:
                    // Convert.ToInt64 rounds a floating-point input to the nearest integer, with
                    // halves going to the even neighbour. For example, 2.5 stores 2 and 3.5 stores
                    // 4.
                    _parameters[parameterId].GetSpecific<long>().Value = Convert.ToInt64(value);
                    break;
                case GenICamParameterType.Float:
                    // Integer, string or other convertible inputs are widened or parsed to double.
                    // For example, the string "25" stores 25.0.
                    _parameters[parameterId].GetSpecific<double>().Value = Convert.ToDouble(value);
                    break;
                case GenICamParameterType.Boolean:
                    // Convert.ToBoolean accepts numbers (non-zero is true) and the strings "True"
                    // or "False" in any letter case.
                    _parameters[parameterId].GetSpecific<bool>().Value = Convert.ToBoolean(value);
                    break;
                // Enumeration and String share string storage, so an enumeration accepts any text,
                // including names that are not in its Values list.
                case GenICamParameterType.Enumeration:
                case GenICamParameterType.String:
                    _parameters[parameterId].GetSpecific<string>().Value = Convert.ToString(value);
                    break;
                // Any other declared type is rejected with false and nothing is written.
                default: return false;
            }

            // Reached only after the conversion and assignment both succeeded.
            return true;
        }

        /// <summary>
        /// Splits the camel case.
        /// </summary>
        /// <param name="camelCasedString">The camel cased string.</param>
        /// <returns>string.</returns>
        private string SplitCamelCase(string camelCasedString)
        {
            // The first alternative splits before an uppercase letter that is neither at the start
            // nor preceded by another uppercase letter, which is a lower-to-upper boundary. The
            // second splits before an uppercase letter followed by a lowercase one, which ends a
            // run of capitals. For example, "OffsetX" gives "Offset" and "X",
            // "MockSettingBitmapFlipY" gives "Mock", "Setting", "Bitmap", "Flip" and "Y", and
            // "ABCDef" gives "ABC" and "Def". The group inside the negative lookbehind never
            // captures on a successful match, so Split adds no extra pieces.
            var result = System.Text.RegularExpressions.Regex.Split(camelCasedString, "(?<!(^|[A-Z]))(?=[A-Z])|(?<!^)(?=[A-Z][a-z])");
            // The pieces are joined with single spaces, for example "Width Max" from WidthMax.
            return string.Join(" ", result);
        }
    }
}
