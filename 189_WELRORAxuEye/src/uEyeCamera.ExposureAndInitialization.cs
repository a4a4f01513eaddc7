/*
 * Manages one uEye camera's stored user data, exposure settings and start-up sequence, and builds
 * the WPF elements that show and control it. User data is read from the camera's persistent memory
 * with its length prefix removed, split into comma or NUL separated strings, and copied to or from
 * backup files. Exposure settings travel as compressed XML: GetExposureParameters produces them,
 * and ApplyExposureParameters reads them into a temporary camera object and replays them on this
 * camera. Initialize must run before most other members, because it opens the device, sets up the
 * directories named after the serial number, decides the effective resolution and image formats,
 * reads which auto features the camera supports and starts streaming plus a one-second polling
 * timer. Commands that must not interleave are grouped under syncObjectKeepCommandsTogether.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Schema;
using System.Windows.Threading;
using System.Threading;

using uEye;
using uEye.Types;
using attribute = uEye.Types.INIParameterIdentifiers.Attribute;
using uEye.Defines;

using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.NuGet.BinaryUtilities;
using WELRORA.SigmaInterfaces;

namespace WELRORA.xuEye
{
    public sealed partial class uEyeCamera : 
        SimpleINotifyPropertyChangedImplementation, 
        ICalibrationPropertiesConsumer, ICameraApi,
        IPeripheral, IXYZTECComponent, ISupportsSanityCheck, ISupportsReportConfiguration,
        ISupportsGetOverView, II2CService, IAcceptsCalibrationReportGenerator, IDisposable,
        ICanSetSoftwareUserInterfaceAuthorisations
    {

        /// <summary>
        /// Returns only the user payload from persistent memory, without its length prefix. If the
        /// buffer is blank it throws IDSIncorrectUserDataException, and if the length does not fit
        /// the buffer it falls back to returning the whole trimmed buffer.
        /// </summary>
        private byte[] GetDataFromPersistentMemory()
        {
            byte[] data;
            Camera.PersistentMemory.Read(out data, 0);
            // The whole raw buffer is logged as hex with ASCII before any parsing, so a buffer
            // that fails to parse can still be inspected.
            LogReceive(string.Format("PersistentMemory.Read({0} [bytes])", data.Length) + Environment.NewLine + Utils.byteArray2aWithAscii(data, data.Length));

            int numberOfDataBytes;
            int numberOfLengthBytes;
            // A zero first byte selects the four-byte header. For example, 00 00 00 05 gives 5
            // data bytes starting at index 4, while a first byte of 0x0A gives 10 data bytes
            // starting at index 1.
            if (0 == data[0])
            {
                // Camera content format until October 19th, 2016: the first four
                // bytes contain an int32 (Big endian) indicating the number of data bytes.
                numberOfDataBytes = BitConverterBigEndian.ToInt32(data, 0);
                numberOfLengthBytes = 4;
            }
            else 
            {
                // Camera content format since October 19th, 2016: the first byte contains the
                // number of data bytes.
                numberOfDataBytes = data[0];
                numberOfLengthBytes = 1;
            }

            // This is the largest payload the buffer can hold after its header. For a 64-byte
            // read, it is 60 with a four-byte header and 63 with a one-byte header.
            int maxNumberOfDataBytes = data.Length - numberOfLengthBytes;

            if (numberOfDataBytes == 0 || numberOfDataBytes == -1)
            {
                // If the length number indicates zero or minus 1, the camera is interpreted
                // as having been unconfigured.
                throw new IDSIncorrectUserDataException(string.Format("Ids{0}: Eeprom not yet configured (blank)", DeviceId), ApplicationErrors.EepromDataInvalid);
            }
            else if (numberOfDataBytes > maxNumberOfDataBytes || numberOfDataBytes < -1)
            {
                // The length does not fit the stored data: fall back to the former way of
                // interpreting the camera user data.
                Utils.HandleExpectedException(new IDSIncorrectUserDataException(string.Format("Ids{0}: Eeprom datasize {1} not trusted (max = {2}). Falling back to interpretation prior to 2016-10-19", DeviceId, numberOfDataBytes, maxNumberOfDataBytes), ApplicationErrors.EepromDataInvalid), false, false);
                // The exception is passed to HandleExpectedException instead of being thrown, so
                // the method goes on to return the trimmed raw buffer.
                return Utils.Trim(data);
            }
            else
            {
                // Copy the data after the known bytecount.
                byte[] cammeraUserData = new byte[numberOfDataBytes];

                // The length prefix is skipped by starting the copy at numberOfLengthBytes, so
                // callers and backup files see only the payload.
                System.Array.Copy(data, numberOfLengthBytes, cammeraUserData, 0, numberOfDataBytes);

                return cammeraUserData;
            }
        }

        /// <summary>
        /// Decodes the user payload with the encoder field and splits it into fields. An empty or
        /// unconfigured memory propagates the exception from GetDataFromPersistentMemory.
        /// </summary>
        private string[] GetDataFromPersistentMemoryAsStringArray()
        {
            byte[] data = GetDataFromPersistentMemory();
            string ddd = encoder.GetString(data);

            Trace.WriteLine(string.Format("{0}({1} [bytes]: '{2}')", Utils45.GetNameOfCallingFunction(), data.Length, ddd));

            StringBuilder sb = new StringBuilder();
            sb.AppendLine(explanation06);
            sb.Append("x" + ddd);
            Trace.WriteLine(sb.ToString());

            char[] separators = new char[] { ',', '\0' };

            // Split does not remove empty entries, so trailing NULs or doubled commas produce
            // empty strings. For example, "a,b\0\0" becomes "a", "b", "", "".
            return ddd.Split(separators);
        }

        /// <summary>
        /// Writes a backup file back into persistent memory and then reloads the user data, so the
        /// in-memory values match what was just stored. A missing or unreadable file makes
        /// ReadAllBytes throw before anything is written.
        /// </summary>
        internal void RestoreFromFile(string file)
        {
            Utils.ReportProgress("Restoring camera configuration '" + SerialNumber + "' from '" + file + "'");

            byte[] data = System.IO.File.ReadAllBytes(file);

            // The file holds the payload exactly as BackupToFile wrote it, which is the user bytes
            // without the length prefix.
            StoreDataInPersistentMemory(data, false);

            LoadUserDataFromPersistentMemory();

            Utils.ReportProgress("Restored camera configuration '" + SerialNumber + "' from '" + file + "'");
        }

        /// <summary>
        /// Saves the current user payload to a file. A blank memory throws from
        /// GetDataFromPersistentMemory, and that exception propagates out of this method.
        /// </summary>
        private void BackupToFile(string file)
        {
            Utils.ReportProgress(string.Format("Backing up camera configuration (user section) to '{0}'", file));

            byte[] data = GetDataFromPersistentMemory();

            if (null != data)
            {
                System.IO.File.WriteAllBytes(file, data);
                Utils.ReportProgress(string.Format("Backed up camera configuration (user section) to '{0}'", file));
            }
            else
            {
                Trace.WriteLine("Camera with SerialNumber '" + SerialNumber + "' has not yet been configured: nothing to backup");
            }

        }


        /// <summary>
        /// Scales the maximum field of view by the current image format's factors and recomputes
        /// the cached pixel sizes that GetPixelSizes returns. ImageChoiceIndex must be a valid
        /// index into ImageFormats.
        /// </summary>
        private void MakeFovMatchFovMax()
        {
            ImageFormat format = ImageFormats[ImageChoiceIndex];

            // For example, FactorX 0.5 with FovWidthMax 10 gives FoV.X 5, so half the field is
            // covered by the selected format.
            FoV = new Point() { X = format.FactorX * FovWidthMax, Y = format.FactorY * FovHeightMax };

            DeterminePixelSize(FoV.X, FoV.Y, Resolution.X, Resolution.Y, out pixelSizeX, out pixelSizeY);
        }


        /// <summary>
        /// Queries a GPIO pin and logs the result with the incoming marker after the call, since
        /// the out values only exist once the call returns.
        /// </summary>
        private uEye.Defines.Status GetConfiguration(uEye.Defines.IO.GPIO gpio, out uEye.Defines.IO.GPIOConfiguration supportedConfiguration, out uEye.Defines.IO.GPIOConfiguration configuration, out uEye.Defines.IO.State state)
        {
            uEye.Defines.Status status = Camera.IO.Gpio.GetConfiguration(gpio, out supportedConfiguration, out configuration, out state);
            LogReceive(string.Format("IO.Gpio.GetConfiguration(gpio: {0,-5}, out supportedConfiguration: {1}, out configuration: {2}, out state: {3})", gpio, supportedConfiguration, configuration, state));
            return status;
        }

        /// <summary>
        /// Logs with the outgoing marker before the call, matching the send/receive convention used
        /// throughout the class. The status is returned unchecked, so callers decide whether to
        /// pass it to CheckStatus.
        /// </summary>
        private uEye.Defines.Status SetConfiguration(uEye.Defines.IO.GPIO gpio, uEye.Defines.IO.GPIOConfiguration configuration, uEye.Defines.IO.State state)
        {
            LogSend(string.Format("IO.Gpio.SetConfiguration(gpio: {0,-5}, Configuration: {1}, State: {2})", gpio, configuration, state));
            return Camera.IO.Gpio.SetConfiguration(gpio, configuration, state);
        }

        private uEye.Defines.Status SetConfiguration(uEye.Defines.IO.GPIO gpio, uEye.Defines.IO.GPIOConfiguration configuration)
        {
            LogSend(string.Format("IO.Gpio.SetConfiguration(gpio: {0,-5}, Configuration: {1})", gpio, configuration));
            return Camera.IO.Gpio.SetConfiguration(gpio, configuration);
        }

        /// <summary>
        /// Any non-zero integer counts as true, so "2" gives true. Text that int.Parse cannot read
        /// throws a FormatException.
        /// </summary>
        static bool BoolFromOneOrZero(string s)
        {
            return (int.Parse(s) != 0);
        }

        /// <summary>
        /// Checks, whether the status is well/unsuspicious. Throws an exception if suspicious. 
        /// </summary>
        /// <param name="status"></param>
        internal void CheckStatus(uEye.Defines.Status status, string cmd = null)
        {
            // Every status other than SUCCESS throws, and the exception is always tagged
            // InitializationFailure, even when the status comes from a later command.
            if (status == uEye.Defines.Status.SUCCESS)
            {
                return;
            }
            else
            {
                // The status is converted to a printable wrapper through an implicit conversion so
                // it can be formatted in the message.
                MyPrintableCopyOfIDSStatus statusCopy = status;
                string msg = "Camera " + Description + (cmd != null ? " (" + cmd + ")" : "");

                // CANT_OPEN_DEVICE gets an extended message listing the likely causes: unpowered
                // hub, disconnected device, or use by another application.
                if (status == uEye.Defines.Status.CANT_OPEN_DEVICE)
                {
                    throw new StatusErrorException(string.Format("{0} device is (1) possibly on an unpowered hub (check power!), or (2) probably either not connected or (3) controlled by another application ({1})",
                        msg, statusCopy), status, ApplicationErrors.InitializationFailure);
                }
                else
                {
                    throw new StatusErrorException(string.Format("{0}: {1}", msg, statusCopy.ToString()), status, ApplicationErrors.InitializationFailure);
                }
            }
        }

        /// <summary>
        /// Formats sensor properties as one aligned "label: value" line each for trace output.
        /// String identifiers are quoted, and MaxSize is shown as "width X height".
        /// </summary>
        private static string SensorInfo2String(uEye.Types.SensorInfo sensorInfo)
        {
            StringBuilder sb = new StringBuilder();
            // The {0,-20} field left-aligns each label in a 20-character column, so the values
            // line up in the log.
            string formatStrings = "{0,-20}: {1}";
            string formatStringc = "{0,-20}: '{1}'";
            string formatStringp = "{0,-20}: {1} X {2}";

            sb.AppendLine(string.Format(formatStringc, "SensorID", sensorInfo.SensorID));
            sb.AppendLine(string.Format(formatStringc, "SensorName", sensorInfo.SensorName));
            sb.AppendLine(string.Format(formatStrings, "SensorColorMode", sensorInfo.SensorColorMode));
            sb.AppendLine(string.Format(formatStrings, "MasterGain", sensorInfo.MasterGain));
            sb.AppendLine(string.Format(formatStrings, "RedGain", sensorInfo.RedGain));
            sb.AppendLine(string.Format(formatStrings, "GreenGain", sensorInfo.GreenGain));
            sb.AppendLine(string.Format(formatStrings, "BlueGain", sensorInfo.BlueGain));
            sb.AppendLine(string.Format(formatStrings, "GlobalShutter", sensorInfo.GlobalShutter));
            sb.AppendLine(string.Format(formatStringp, "MaxSize", sensorInfo.MaxSize.Width, sensorInfo.MaxSize.Height));
            sb.AppendLine(string.Format(formatStrings, "UpperLeftBayerPixel", sensorInfo.UpperLeftBayerPixel));

            return sb.ToString();
        }

        /// <summary>
        /// Formats the camera identity fields for the log, with every value quoted.
        /// </summary>
        static string CameraInfo2String(CameraInfo cameraInfo)
        {
            StringBuilder sb = new StringBuilder();

            string formatStringc = "{0,-20}: '{1}'";

            sb.AppendLine(string.Format(formatStringc, "CameraID", cameraInfo.CameraID));
            // The date is formatted with the invariant culture, so the log text does not change
            // with the machine's locale.
            sb.AppendLine(string.Format(formatStringc, "Date", cameraInfo.Date.ToString(CultureInfo.InvariantCulture)));
            sb.AppendLine(string.Format(formatStringc, "ID", cameraInfo.ID));
            sb.AppendLine(string.Format(formatStringc, "SerialNumber", cameraInfo.SerialNumber));
            sb.AppendLine(string.Format(formatStringc, "BoardType", cameraInfo.BoardType));
            sb.AppendLine(string.Format(formatStringc, "Version", cameraInfo.Version));

            return sb.ToString();
        }


        /// <summary>
        /// Marks traffic coming from the camera with "&lt;" after a timestamp and the per-camera
        /// prefix field.
        /// </summary>
        internal void LogReceive(string msg)
        {
            Trace.WriteLine(Utils.Timestamp + " < " + prefix + msg);
        }
        
        /// <summary>
        /// Marks commands sent to the camera with "&gt;" so they can be told apart from replies in
        /// the trace.
        /// </summary>
        internal void LogSend(string msg)
        {
            Trace.WriteLine(Utils.Timestamp + " > " + prefix + msg);
        }
        
        /// <summary>
        /// Accepts either compressed or plain XML. If decompression fails with
        /// InvalidDataException, the raw bytes are parsed as they are. Null or empty input is
        /// silently ignored.
        /// </summary>
        public void ApplyExposureParameters(byte[] exposureParameters)
        {
            if (null == exposureParameters)
            {
                return;
            }

            if (0 == exposureParameters.Length)
            {
                return;
            }

            try
            {
                byte[] uncompressed = exposureParameters;
                try
                {
                    // If this throws, uncompressed still refers to the original bytes, which is
                    // what makes uncompressed XML input work.
                    uncompressed = UtilsCompress.decompress(exposureParameters);
                }
                catch (InvalidDataException ex)
                {
                    Utils.HandleExpectedException(ex, false, false);
                }

                // A throwaway camera instance is used only as a parser. Its ReadXml fills the
                // properties, and those values are then replayed on this camera.
                uEyeCamera cam = new uEyeCamera();
                using (MemoryStream memoryStream = new MemoryStream(uncompressed))
                using (XmlReader xmlReader = XmlReader.Create(memoryStream))
                {
                    cam.ReadXml(xmlReader);
                }
                uEyeCamera c = cam;

                // Apply the values from our selected (possibly earlier ..) camera:
                ApplyExposureParameters(
                   c.ImageChoiceIndex,
                   c.AutoFramerate,
                   c.AutoExposure,
                   c.AutoGain,
                   c.PixelClockInMHz,
                   c.TargetFrameRate,
                   c.ExposureTimeInMs,
                   c.AutoBrightnessTarget,
                   c.MasterGain,
                   c.DomeLightOnAtActivation,
                   c.CoaxialLightOnAtActivation,
                   c.BrightnessDomeLight,
                   c.BrightnessCoaxialLight);
            }
            catch (Exception ex)
            {
                // Every failure, including malformed XML, is reported through HandleException and
                // not rethrown, so the caller cannot tell from the return whether anything was
                // applied.
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Serializes this camera's settings inside an ExposureParameters element that carries the
        /// full type name, then compresses the result. This is the form ApplyExposureParameters
        /// expects.
        /// </summary>
        public byte[] GetExposureParameters()
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(memoryStream, Utils.MyXmlWriterSettings))
                {
                    xmlWriter.WriteStartElement("ExposureParameters");
                    xmlWriter.WriteAttributeString("type", GetType().FullName);
                    WriteXml(xmlWriter);
                    xmlWriter.WriteEndElement();
                }
                // ToArray is called after the inner using block has disposed, and so flushed, the
                // XmlWriter. Otherwise the buffered XML could be incomplete.
                return UtilsCompress.compress(memoryStream.ToArray());
            }
        }

        /// <summary>
        /// Pushes a full set of exposure values to the camera in a fixed order, then records the
        /// light settings and switches the lights.
        /// </summary>
        private void ApplyExposureParameters(int imageChoiceIndex,
            bool autoFramerate,
            bool autoExposure,
            bool autoGain,
            int pixelClock,
            double targetFrameRate, 
            double exposureTimeInMs,
            uint autoBrightnessTarget,
            int masterGain,
            bool domeLightOnAtActivation,
            bool coaxialLightOnAtActivation,
            double brightnessDomeLight,
            double brightnessCoaxialLight)
        {
            // Doubles are logged with three decimals in the invariant culture, so the logged
            // values read the same on every locale.
            Utils45.LogFunctionCall(
                string.Format("{0}: {1}", "imageChoiceIndex", imageChoiceIndex) +
                string.Format(", {0}: {1}", "autoFramerate", autoFramerate) +
                string.Format(", {0}: {1}", "autoExposure", autoExposure) +
                string.Format(", {0}: {1}", "autoGain", autoGain) +
                string.Format(", {0}: {1}", "pixelClock", pixelClock) +
                string.Format(CultureInfo.InvariantCulture, ", {0}: {1:F3}", "targetFrameRate", targetFrameRate) +
                string.Format(CultureInfo.InvariantCulture, ", {0}: {1:F3}", "exposureTimeInMs", exposureTimeInMs) +
                string.Format(", {0}: {1}", "autoBrightnessTarget", autoBrightnessTarget) +
                string.Format(", {0}: {1}", "masterGain", masterGain) +
                string.Format(", {0}: {1}", "domeLightOnAtActivation", domeLightOnAtActivation) +
                string.Format(", {0}: {1}", "coaxialLightOnAtActivation", coaxialLightOnAtActivation) +
                string.Format(CultureInfo.InvariantCulture, ", {0}: {1:F3}", "brightnessDomeLight", brightnessDomeLight) +
                string.Format(CultureInfo.InvariantCulture, ", {0}: {1:F3}", "brightnessCoaxialLight", brightnessCoaxialLight)
                , "ApplyExposureParameters");

            // The lock keeps this command sequence from interleaving with other grouped sequences,
            // such as the one in EnableAutoBrightness.
            lock (syncObjectKeepCommandsTogether)
            {
                // The image format is applied first. Pixel clock follows, then frame rate, then
                // exposure, which is the same order Initialize uses when reading these values
                // back.
                ApplyImageChoice(imageChoiceIndex);

                // Each auto mode is set only if the camera reported support for it in Initialize.
                // Unsupported modes keep whatever state they had.
                if (AutoFramerateSupported) SetAutoFramerate(autoFramerate);
                if (AutoExposureSupported) SetAutoExposure(autoExposure);
                if (AutoGainSupported) SetAutoGain(autoGain);

                SetPixelClock(pixelClock);

                // A manual frame rate or exposure time is only sent when the matching auto mode is
                // off, because otherwise the auto feature controls that value.
                if (!AutoFramerate) SetFrameRate(targetFrameRate);

                if (!AutoExposure)
                {
                    SetExposure(exposureTimeInMs);
                }
                else // Auto exposure ON:
                {
                    // With auto exposure on, the brightness target is sent instead of an exposure
                    // time, and the property is also updated to the same value.
                    SetAutoBrightnessTarget(autoBrightnessTarget);
                    AutoBrightnessTarget = autoBrightnessTarget;
                }

                if (!AutoGain) SetMasterGain(masterGain);
            }

            // The light settings are stored outside the lock, because they concern the dimmer and
            // not the camera command sequence.
            DomeLightOnAtActivation = domeLightOnAtActivation;
            CoaxialLightOnAtActivation = coaxialLightOnAtActivation;

            BrightnessDomeLight = brightnessDomeLight;
            BrightnessCoaxialLight = brightnessCoaxialLight;

            // If supported, switch the lights on:
            SwitchDomeLightOn(domeLightOnAtActivation, false);
            SwitchCoaxialLightOn(coaxialLightOnAtActivation, false);
        }


        /// <summary>
        /// Writes two files named after the serial number into the directory, creating it if
        /// needed. The internal parameter set is saved before the user data, so that file still
        /// exists if the user data backup throws on a blank memory.
        /// </summary>
        public void Backup(string directory)
        {
            Directory.CreateDirectory(directory);


            string values = System.IO.Path.Combine(directory, string.Format("Ids_{0}_internal.ini", SerialNumber));
            SaveParametersToFile(values);


            string userdata = System.IO.Path.Combine(directory, string.Format("Ids_{0}_userdata.txt", SerialNumber));
            BackupToFile(userdata);
        }


        /// <summary>
        /// Enables/disables auto exposure and gain. Returns the former status of the features. Also used for
        /// freezing the auto exposure and auto gain parameters when applying whitebalance (WhiteBalance needs
        /// a specific acquisition setup which requires all factors to be constant).
        /// </summary>
        /// <param name="enable"></param>
        /// <returns></returns>
        /// <exception cref="uEyeCameraException"></exception>
        public bool EnableAutoBrightness(bool enable)
        {
            // Support is checked before anything is sent, so an unsupported camera raises only a
            // warning-level exception and no settings are changed.
            if (!AutoExposureSupported)
            {
                throw new uEyeCameraException(string.Format("Ids{0}: Auto exposure not supported", DeviceId), ApplicationErrors.AutoExposureNotSupported) { ErrorSeverity = ErrorSeverity.warning };
            }

            if (!AutoGainSupported)
            {
                throw new uEyeCameraException(string.Format("Ids{0}: Auto gain not supported", DeviceId), ApplicationErrors.AutoGainNotSupported) { ErrorSeverity = ErrorSeverity.warning };
            }


            lock (syncObjectKeepCommandsTogether)
            {
                // The current states are read from the camera, not taken from the cached
                // properties, so the returned value reflects the actual device.
                AutoGain = GetAutoGain();
                AutoExposure = GetAutoExposure();

                // The former status is true only if both features were on. For example, gain on
                // with exposure off returns false, so restoring with that value turns both off.
                bool formerStatus = AutoGain && AutoExposure;

                SetAutoGain(enable);
                SetAutoExposure(enable);

                return formerStatus;
            }
        }

        /// <summary>
        /// True, if the field of view represents the camera resolution (it can have been set wrongly..)
        /// </summary>
        /// <returns></returns>
        public bool FieldOfViewHasBeenSet()
        {
            // A maximum field of view of exactly 1 × 1 is treated as the unset value. Any other
            // pair, including zero, counts as set.
            if (FovWidthMax == 1 && FovHeightMax == 1)
            {
                return false;
            }
            else
            {
                return true;
            }
        }


        /// <summary>
        /// Returns the pixel sizes cached by DeterminePixelSize. It throws warning-level exceptions
        /// when the camera has no fixed field of view or the field of view is still unset, checked
        /// in that order.
        /// </summary>
        public void GetPixelSizes(out double pixelSizeX, out double pixelSizeY)
        {
            if (!FixedFieldOfView)
            {
                throw new CameraFieldOfViewException(string.Format("Ids{0}: has no fixed field of view", DeviceId), SigmaInterfaceApplicationErrors.UseOfPixelsizeDespiteCameraHasNoFixedFieldOfView) { ErrorSeverity = ErrorSeverity.warning };
            }
            else if (!FieldOfViewHasBeenSet())
            {
                throw new CameraFieldOfViewException(string.Format("Ids{0}: The field of view has not been set right, so the pixel sizes cannot be calculated", DeviceId), SigmaInterfaceApplicationErrors.UseOfPixelsizeDespiteWrongMaximumFieldOfView) { ErrorSeverity = ErrorSeverity.warning };
            }
            pixelSizeX = this.pixelSizeX;
            pixelSizeY = this.pixelSizeY;

            if (tsIdsCommunication.TraceInfo)
            {
                // The trace multiplies by 1,000,000 and labels the result µm, which means the
                // stored sizes are in metres.
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}(out pixelSizeX = {1:F1} [µm], out pixelSizeY = {2:F1} [µm])", Utils45.GetNameOfCallingFunction(), pixelSizeX * 1000000, pixelSizeY * 1000000));
            }
        }


        public void GetResolution(out int width, out int height)
        {
            width = Resolution.X;
            height = Resolution.Y;
        }

        /// <summary>
        /// Some GUI elements are disabled once the current user lacks the right to set particular parameters.
        /// This function sets the authorisations used for that.
        /// </summary>
        /// <param name="softwareAuthorisations"></param>
        public void SetSoftwareUserInterfaceAuthorisations(ISoftwareUserInterfaceAuthorisations softwareAuthorisations)
        {
            // The stored value is handed to the preview control when GetUIElementCameraPreview
            // creates it. Setting it afterwards does not reach a preview that already exists.
            this.softwareAuthorisations = softwareAuthorisations;
        }

        public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
        {
            // Tag holds the camera, so handlers working with the tree item can get back to this
            // instance.
            TreeViewItem treeViewItem = new TreeViewItem()
            {
                Header = string.Format("Ids{0} (S/N '{1}', Id {2})", DeviceId, SerialNumber, DeviceId),
                Tag = this,
            };

            ContextMenu contextMenu = new ContextMenu();
                // The evaluator is kept in Tag for the click handler, and the one-way binding to
                // IsSupervisor enables the item only for supervisors.
                MenuItem menuItemControlManually = new MenuItem() { Header = "Control manually", Tag = userRightsEvaluator };
                menuItemControlManually.Click += new RoutedEventHandler(menuItemControlManually_Click);
                System.Windows.Data.Binding bindingIsControlManuallyEnabled = new System.Windows.Data.Binding("IsSupervisor") { Source = userRightsEvaluator, Mode = System.Windows.Data.BindingMode.OneWay };
                menuItemControlManually.SetBinding(MenuItem.IsEnabledProperty, bindingIsControlManuallyEnabled);

            contextMenu.Items.Add(menuItemControlManually);

                // This item uses the same IsSupervisor binding, so both menu entries are enabled
                // or disabled together.
                MenuItem menuItemuEditProperties = new MenuItem() { Header = "Edit properties", Tag = userRightsEvaluator };
                menuItemuEditProperties.Click += new RoutedEventHandler(menuItemuEditProperties_Click);
                System.Windows.Data.Binding bindingIsuEditPropertiesEnabled = new System.Windows.Data.Binding("IsSupervisor") { Source = userRightsEvaluator, Mode = System.Windows.Data.BindingMode.OneWay };
                menuItemuEditProperties.SetBinding(MenuItem.IsEnabledProperty, bindingIsuEditPropertiesEnabled);

            contextMenu.Items.Add(menuItemuEditProperties);

            treeViewItem.ContextMenu = contextMenu;

            return treeViewItem;
        }

        public UIElement GetUIElementCameraPreview(
            IFiducialRecognitionHostWindow fiducialRecognitionHostWindow,
            IAngleProvider angleProvider)
    {
            return new WELRORA.CameraUtils.UserControlCameraPreviewer(this, fiducialRecognitionHostWindow, angleProvider, this.softwareAuthorisations);
        }

        public UIElement GetUIElement_Exposure_Lights_Resolution()
        {
            return new UserControlCameraParametersLight(this);
        }

        public UIElement GetUIElementCameraParameters(IUserRightsEvaluator userRightsEvaluator)
        {
            return new UserControlCameraParameters(this, userRightsEvaluator);
        }

        /// <summary>
        /// Opens the camera and brings it to streaming. Steps whose status goes to CheckStatus
        /// abort initialization on failure, while dimmer, user data, image choice, timer and LUT
        /// problems are logged and the sequence continues.
        /// </summary>
        public void Initialize(System.Threading.CancellationToken cancellationToken)
        {
            Utils.ReportProgress(string.Format("Initializing Ids{0}", DeviceId));

            // Event handlers are attached before Init, so no completion event raised during
            // start-up is missed.
            Camera.EventAutoBrightnessFinished += Camera_EventAutoBrightnessFinished;
            Camera.EventWhitebalanceFinished += Camera_EventWhitebalanceFinished;

            // Created unsignaled, so waiting on it blocks until the first image arrival sets it.
            waitBitmapArrived = new ManualResetEvent(false);

            LogSend(string.Format("Init({0}) ({1} | deviceId: {2})", (int)DeviceEnumeration.UseDeviceId | (int)DeviceId, DeviceEnumeration.UseDeviceId, DeviceId));
            // The device id is combined with the UseDeviceId flag by bitwise OR, so the number
            // passed is the flag bits plus the id.
            uEye.Defines.Status status = Camera.Init((int)DeviceEnumeration.UseDeviceId | (int)DeviceId);
            CheckStatus(status);


            SetCpuIdleState(IdleState.AllowStateChanges);

            SetInitialParameterSet(true);

            SetOpenMP(true);

            // We set the ipo mode because it has been claimed to be more robust. Additionally this
            // is the method to debayer raw data (since GigE cams do not support debayerring otherwise).
            SetIpo(true);

            // Binning support failures abort initialization, while the subsampling query below is
            // only logged. Its flags later decide whether subsampling formats are offered.
            status = Camera.Size.Binning.GetSupported(out binningModesSupported);
            LogReceive(string.Format("Size.Binning.GetSupported(out {0})", binningModesSupported));
            CheckStatus(status);

            status = Camera.Size.Subsampling.GetSupported(out subsamplingModesSupported);
            LogReceive(string.Format("Size.Subsampling.GetSupported(out {0})", subsamplingModesSupported));

            LogSend(string.Format("Init({0}) (useDeviceId = true, deviceId = {1})", (int)DeviceEnumeration.UseDeviceId | (int)DeviceId, DeviceId));

            uEye.Types.CameraInfo cameraInfo;
            status = Camera.Information.GetCameraInfo(out cameraInfo);
            CheckStatus(status);
            LogReceive(string.Format("Information.GetCameraInfo(out {0})", CameraInfo2String(cameraInfo)));
            // The serial number read here names the per-camera configuration, LUT and saturation
            // paths, so it must be set before those paths are built.
            CameraInfo = cameraInfo;
            SerialNumber = cameraInfo.SerialNumber;

            // Configuration lives under BaseDir/Cameras/<serial>, and the directory is created on
            // first use.
            dirCameraConfig = System.IO.Path.Combine(Utils.BaseDir, "Cameras", SerialNumber);
            if (!Directory.Exists(dirCameraConfig))
            {
              Directory.CreateDirectory( dirCameraConfig );
            }

            lutDirectory = System.IO.Path.Combine(dirCameraConfig, "Lut");
            if (!Directory.Exists(lutDirectory))
            {
              Directory.CreateDirectory( lutDirectory );
            }

            fileUVSaturationValues = System.IO.Path.Combine(dirCameraConfig, "UVStaturationValues.xml");

            uEye.Types.SensorInfo sensorInfo;
            status = Camera.Information.GetSensorInfo(out sensorInfo);
            LogReceive(string.Format("Information.GetSensorInfo(out {0})", SensorInfo2String(sensorInfo)));
            CheckStatus(status);

            Name = sensorInfo.SensorName;

            // The raw sensor size is kept separately from the effective size, and both are passed
            // to GetImageFormats.
            maxCameraResolutionWidthSensor = sensorInfo.MaxSize.Width;
            maxCameraResolutionHeightSensor = sensorInfo.MaxSize.Height;

            try
            {
                // Create may return null. In that case no dimmer is initialized, but the light
                // objects below are still built with the null dimmer.
                Dimmer = DimmerWithPCA9633LedDriver.Create(this, addressDimmerDevice);

                if (Dimmer != null)
                {
                    Dimmer.Initialize();

                    // The camera may hold values that have been left there from previous activity:
                    double brightnessDomeLight;
                    double brightnessCoaxialLight;
                    // Stored brightness values for this serial number override defaults only when
                    // the storage exists and reports a stored entry.
                    if (multipleCameraStorages != null && multipleCameraStorages.GetBrightness(SerialNumber, out brightnessDomeLight, out brightnessCoaxialLight))
                    {
                        BrightnessDomeLight = brightnessDomeLight;
                        BrightnessCoaxialLight = brightnessCoaxialLight;
                    }
                }

                // Create the light objects on any case:
                CoaxialLight = new DimmableLight(Dimmer, 1) { Name = "Coax" };
                DomeLight = new DimmableLight(Dimmer, 0) { Name = "Dome" };
            }
            catch (uEyeCameraException ex)
            {
                Utils.HandleException(ex, false);
            }

            // Stays true for every sensor except the 4912 × 3684 one, and is passed to
            // GetImageFormats.
            bool resolutionOfCameraImprecise = true;


            // Effective resolution:
            if (maxCameraResolutionWidthSensor == 1936 &&
                maxCameraResolutionHeightSensor == 1216)
            {
                // The effective resolution is 1920 X 1200
                maxCameraResolutionWidthEffective = 1920;
                maxCameraResolutionHeightEffective = 1200;
            }
            else if (maxCameraResolutionWidthSensor == 3088 &&
                maxCameraResolutionHeightSensor == 2076)
            {
                // The effective resolution is 3072 X 2064
                maxCameraResolutionWidthEffective = 3072;
                maxCameraResolutionHeightEffective = 2064;
            }
            else if (maxCameraResolutionWidthSensor == 4912 &&
                maxCameraResolutionHeightSensor == 3684)
            {
                // The effective resolution is 4896 X 3680
                maxCameraResolutionWidthEffective = 4896;
                maxCameraResolutionHeightEffective = 3680;

                resolutionOfCameraImprecise = false;
            }
            else
            {
                // Whatever this is, we do not throw an exception here. At least we'll let it run through.
                maxCameraResolutionWidthEffective = maxCameraResolutionWidthSensor;
                // An unknown sensor uses its full sensor size as the effective size, so the image
                // formats are still built from real dimensions.
                maxCameraResolutionHeightEffective = maxCameraResolutionHeightSensor;
            }

            Trace.WriteLine(string.Format("Effective resolution = {0} X {1}", maxCameraResolutionWidthEffective, maxCameraResolutionHeightEffective));


            if (RestoreParametersAtStartup)
            {
                // The camera's own stored parameter set is loaded before the user data, so values
                // from the user data are applied afterwards.
                LoadParametersFromIdsSectionOfEeprom();
            }


            // User data of the camera:
            try
            {
                // Failures such as a blank memory are logged, and initialization continues with
                // whatever values the properties already hold.
                LoadUserDataFromPersistentMemory();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }


            InitGpIO();
            // The lights are kept off while the camera is configured and are switched on only just
            // before streaming starts.
            LightsOn(false);

            // Any non-zero subsampling flag counts as available.
            bool availableModeSubsampling = (uint)subsamplingModesSupported != 0;


            // FovWidthMax and FovHeightMax are read here, after the user data load, and go into
            // every image format's scaling factors.
            ImageFormats = ImageFormat.GetImageFormats(maxCameraResolutionWidthSensor, maxCameraResolutionHeightSensor, maxCameraResolutionWidthEffective, maxCameraResolutionHeightEffective, FovWidthMax, FovHeightMax, availableModeSubsampling, resolutionOfCameraImprecise);

            Trace.WriteLine("Available image formats on " + SerialNumber + ":");
            Trace.WriteLine(ImageFormat.ToString(ImageFormats));

            // Bayer sensors deliver 8-bit BGR, and all other sensors deliver 8-bit mono. The
            // format is set before image memory is allocated below.
            if (sensorInfo.SensorColorMode == SensorColorMode.BayerPixelFormat)
            {
                // Color (more exactly: colour isn't the right word here)
                LogSend("PixelFormat.Set(ColorMode.BGR8Packed)");
                status = Camera.PixelFormat.Set(ColorMode.BGR8Packed);

                CheckStatus(status);
            }
            else
            {
                // Mono
                LogSend("PixelFormat.Set(ColorMode.Mono8)");
                status = Camera.PixelFormat.Set(ColorMode.Mono8);
                CheckStatus(status);
            }

            // Memory allocation is serialized with other image-memory use through
            // syncObjectIdsMemory.
            lock (syncObjectIdsMemory)
            {
                LogSend("Memory.Allocate()");
                status = Camera.Memory.Allocate();
                CheckStatus(status);
            }

            // These support flags gate the auto-mode calls in ApplyExposureParameters and the
            // checks in EnableAutoBrightness, so those methods depend on Initialize having run.
            AutoFramerateSupported = Camera.AutoFeatures.Software.Framerate.Supported;
            LogReceive(string.Format("AutoFeatures.Software.Framerate.Supported(out {0}: {1})", "AutoFramerateSupported", AutoFramerateSupported));

            AutoExposureSupported = Camera.AutoFeatures.Software.Shutter.Supported;
            LogReceive(string.Format("AutoFeatures.Software.Shutter.Supported(out {0}: {1})", "AutoExposureSupported", AutoExposureSupported));

            AutoGainSupported = Camera.AutoFeatures.Software.Gain.Supported;
            LogReceive(string.Format("AutoFeatures.Software.Gain.Supported(out {0}: {1})", "AutoGainSupported", AutoGainSupported));

            AutoWhiteBalanceSupported = Camera.AutoFeatures.Software.WhiteBalance.Supported;
            LogReceive(string.Format("AutoFeatures.Software.WhiteBalance.Supported(out {0}: {1})", "AutoWhiteBalanceSupported", AutoWhiteBalanceSupported));


            // Load all values from the camera:
            UpdateParameters();

            // Bandwidth is updated before the pixel clock range, so ReducePixelclockIfRequired can
            // use both values.
            UpdateBandwidth();

            UpdatePixelclockRange(true);
            UpdatePixelclock(true);

            ReducePixelclockIfRequired();

            // Note, that in this sequence of values to be loaded the autofeatures need to be loaded before the exposure and framerate are updated. 
            UpdateFramerateRange(true);
            UpdateFramerate(true);
            UpdateExposure(true);

            GetAutofeaturesInfo(true);

            RequestAoiPossibilities();


            SetFlipValues();

            // Try to apply the image choice index from former usage. If not successfull,
            // use the full resolution (AOI == 3).
            try
            {
                // ImageChoiceIndex comes from earlier usage and may not fit this sensor's format
                // list.
                ApplyImageChoice(ImageChoiceIndex);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
                
                // This can happen between two UV cameras. It is likely that their effective image size varies.
                // A bk13 camera has an image with 1936 X 1216, whereas 4i07 has an image size of 1936 x 1200.
                // In this case the second initialized camera will have a largeAoi containing zero pixels. Instead
                // of throwing an exception, use the next best AOI choice:
                ApplyImageChoice(3);
            }

            // The lights go on only after the image format is settled, just before streaming
            // starts.
            LightsOn(true);

            // Start the video:
            StartStreaming();

            // Get new values from the camera once per second:
            if (timer == null)
            {
                // The callback runs on a thread-pool thread, so UpdateValues can run at the same
                // time as calls from the UI. Status errors are treated as expected, for example a
                // camera that is briefly unavailable.
                timer = new System.Threading.Timer((o) => 
                {
                    try
                    {
                        if (!_disposed)
                        {
                            UpdateValues();
                        }
                    }
                    catch (StatusErrorException ex)
                    {
                        Utils.HandleExpectedException(ex, false, false);
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }

                    return;
                });
                // This constructor leaves the timer stopped, so this call starts it with a first
                // tick after one second and then one tick per second. The null check keeps a
                // repeated Initialize from creating a second timer.
                timer.Change(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
            }


            if (EnableLut)
            {
                // Try to apply a LUT:
                EnableLastUsedLut();
            }


            try
            {
                // Only a missing file is handled here. Any other exception from reading the
                // saturation values propagates out of Initialize.
                ReadSaturationValues();
            }
            catch (FileNotFoundException ex)
            {
                Utils.HandleExpectedException(ex, false, false);

                // The defaults are applied to the camera and then written to disk, so the next
                // start finds the file and skips this branch.
                SaturationU = 100;
                SaturationV = 100;

                SetSaturation();

                WriteUVSaturationValues();
            }
        }

        /// <summary>
        /// Picks the most recently written file in the LUT directory, whatever its extension, sends
        /// it to the camera and records it as the active LUT.
        /// </summary>
        internal void EnableLastUsedLut()
        {
            try
            {
                if (!Directory.Exists(lutDirectory))
                {
                    return;
                }

                string[] files = Directory.GetFiles(lutDirectory);
                if (Utils.IsNullOrEmpty(files))
                {
                    return;
                }

                // The empty check above guarantees at least one file, so indexing [0] after
                // Take(1) always has an element.
                string lut = files.Select(x => new FileInfo(x)).OrderByDescending(x => x.LastWriteTime).Take(1).ToList()[0].FullName;

                SendLutFileColorCalibrationLut(lut);

                // If the lut has been chosen, use it:
                PathLutinfo = lut;
                // The flag is cleared once the chosen LUT has been sent and recorded as the active
                // path.
                newLutLoaded = false;

                // Infrared is switched off after a LUT has been loaded.
                if (EnableInfrared)
                {
                    DisableInfrafred();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
                // The flag is only ever set here and never cleared in this method, so a later
                // successful load leaves it true.
                LutCouldNotBeFound = true;
            }
        }
    }
}
