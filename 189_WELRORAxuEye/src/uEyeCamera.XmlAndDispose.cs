/*
 * Saves and restores a uEye camera's settings as XML, keeps UV saturation values in a separate XML
 * file, checks find-focus parameters, mirrors fiducial X coordinates when a horizontal flip
 * applies, and shuts the camera down on disposal. ReadXml and WriteXml use the same element names,
 * and both handle doubles in invariant culture, so a written block reads back into the same
 * properties. Dispose and the manual-control menu handler both detach the frame handler, call Exit
 * and clear IsStreaming. Dispose also stores light brightnesses per serial number in user
 * settings.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Serialization;
using uEye.Defines;
using uEye.Types;
using WELRORA.CameraUtils;
using WELRORA.ColorCalibration;
using WELRORA.SigmaInterfaces;
using WELRORA.Statistics;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.xuEye.Properties;
using Rectangle = System.Drawing.Rectangle;

namespace WELRORA.xuEye
{
    public sealed partial class uEyeCamera : SimpleINotifyPropertyChangedImplementation,
        ICalibrationPropertiesConsumer, ICameraApi, IPeripheral, IXYZTECComponent, ISupportsSanityCheck, ISupportsReportConfiguration, ISupportsGetOverView, 
        II2CService, IAcceptsCalibrationReportGenerator, IDisposable, ICanSetSoftwareUserInterfaceAuthorisations
    {
        /// <summary>
        /// Each member is a single distinct bit, so any set of options combines with bitwise OR
        /// into one 16-bit value; the 14 defined bits run from 0x0001 to 0x2000.
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        [Flags]
        private enum CameraConfigFlags : ushort
        {
            domeLightOnAtActivation = 0x0001,
            coaxialLightOnAtActivation = 0x0002,
            hasDomeLight = 0x0004,
            hasCoaxialLight = 0x0008,
            fitImage = 0x0010,
            flipX = 0x0020,
            flipY = 0x0040,
            findFocusBeforeTakePicture = 0x0080,
            fixedFieldOfView = 0x0100,
            allowShowToolOverlay = 0x0200,
            showToolOverlay = 0x0400,
            enableLut = 0x0800,
            enableInfrared = 0x1000,
            useHFRelatedFlipX = 0x2000
        }

        internal class LockClass
        {
        }

        public void CheckFindFocusParameters()
        {
            // The travel must be covered by pictures spaced one focal depth apart. Example: travel
            // 100e-6 m, focal depth 20e-6 m and 4 pictures give 80e-6 m, which is less than
            // 100e-6, so this throws and the message suggests Math.Ceiling(100/20) = 5 pictures.
            if (TravelDistanceFindFocus > NrOfPicturesPerTravelDistance * FocalDepth)
            {
                var sb = new StringBuilder();
                sb.AppendLine(string.Format("Ids{0}: ", DeviceId));
                sb.AppendLine(string.Format("{0}: {1}", nameof(NrOfPicturesPerTravelDistance), NrOfPicturesPerTravelDistance));
                // The units must be in µm here. This differs from the properties section, where units are in m. 
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}: {1} [µm]", nameof(TravelDistanceFindFocus), 1e6 * TravelDistanceFindFocus));
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}: {1} [µm]", nameof(FocalDepth), 1e6 * FocalDepth));
                sb.AppendLine(string.Format("{0} should be >= {1} ({2} / {3}", nameof(NrOfPicturesPerTravelDistance), Math.Ceiling(TravelDistanceFindFocus/FocalDepth), nameof(TravelDistanceFindFocus), nameof(FocalDepth)));

                // The exception carries the whole multi-line report built above, plus a specific
                // error code so callers can tell this failure apart.
                throw new uEyeCameraException(sb.ToString(), ApplicationErrors.FindFocusParametersNotGood);
            }
        }

        #region IAcceptCalibrationReportGenerator

        public void SetCalibrationReportGenerator(ICalibrationReportGenerator calibrationReportGenerator)
        {
            this.calibrationReportGenerator = calibrationReportGenerator;
        }

        #endregion

        #region ICameraApi

        public void CorrectPixelLocationsFiducialsForFlipping(ref double fiducialLocationXInPixels, ref double fiducialLocationYInPixels)
        {
            // Only X is mirrored, and only when UseHFRelatedFlipX is set; for example, 12.5
            // becomes -12.5. Y is never changed here.
            fiducialLocationXInPixels = UseHFRelatedFlipX ? -fiducialLocationXInPixels: fiducialLocationXInPixels;
        }

        public void CorrectPositionUnderCameraForFlipping(out bool negateX, out bool negateY)
        {
            // The negate flags follow the same rule as the pixel correction above: X follows
            // UseHFRelatedFlipX and Y is always false.
            if (UseHFRelatedFlipX) { negateX = true; }
            else negateX = false;

            negateY = false;
        }
        #endregion

        // this is required for tools and the outer controls. This is the camera used to calibrate positions.
        #region ICalibrationPropertiesConsumer Members

        public void SetCalibrationProperties(ICalibrationPropertiesProvider calibrationPropertiesProvider)
        {
            CalibrationPropertiesProvider = calibrationPropertiesProvider;
        }

        #endregion

        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            // Not needed
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Cleared first, so a block with no FocusArea element ends up with no focus area
            // instead of keeping the previous one.
            FocusArea = null;

            // The loop handles each child element in turn. The first EndElement it meets is taken
            // as the end of this object's own element.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            switch (reader.Name)
                            {
                                // These are (partly) removed from this xml (we save all exposure parameters to uEyeExposureParameters.xml)
                                // can be removed at some date.
                                case ("ExposureParameters"):
                                    // ReadSubtree().Close() skips the whole ExposureParameters
                                    // element, including any child elements, without applying
                                    // anything from it.
                                    reader.ReadSubtree().Close();
                                    break;
                                case ("SerialNumber"):
                                    var serialNumber = reader.ReadString();
                                    // A camera with no serial number yet adopts the stored one. A
                                    // different stored serial only writes a trace line; the cases
                                    // after it still assign the remaining values.
                                    if(SerialNumber == null)
                                    {
                                        SerialNumber = serialNumber;
                                    }
                                    else if(SerialNumber != serialNumber)
                                    {
                                        Trace.WriteLine($"For the camera with serial number '{SerialNumber}', we cannot accept the parameters of camera with serial number '{serialNumber}'. (This happens when importing an" +
                                                        " automation script with fiducial recognition parameters from another Sigma).");
                                    }
                                    break;
                                case ("ImageChoiceIndex"):
                                    // Integers and booleans are parsed with the current culture,
                                    // and malformed text throws out of ReadXml. bool.Parse accepts
                                    // the "True"/"False" text that WriteXml produces.
                                    ImageChoiceIndex = int.Parse(reader.ReadString());
                                    break;
                                case ("AutoFramerate"):
                                    AutoFramerate = bool.Parse(reader.ReadString());
                                    break;
                                case ("AutoExposure"):
                                    AutoExposure = bool.Parse(reader.ReadString());
                                    break;
                                case ("AutoGain"):
                                    AutoGain = bool.Parse(reader.ReadString());
                                    break;
                                case ("PixelClock"):
                                // Both element names set the same property, so either spelling is
                                // read.
                                case ("PixelClockInMHz"):
                                    PixelClockInMHz = int.Parse(reader.ReadString());
                                    break;
                                case ("FrameRate"):
                                    // The stored element is named FrameRate but sets
                                    // TargetFrameRate. The double parses below use invariant
                                    // culture to match the "R" invariant formatting in WriteXml.
                                    TargetFrameRate = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;
                                case ("ExposureTimeInMs"):
                                    ExposureTimeInMs = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;
                                case ("AutoBrightnessTarget"):
                                    AutoBrightnessTarget = uint.Parse(reader.ReadString());
                                    break;
                                case ("MasterGain"):
                                    MasterGain = int.Parse(reader.ReadString());
                                    break;
                                case ("DomeLightOnAtActivation"):
                                    DomeLightOnAtActivation = bool.Parse(reader.ReadString());
                                    break;
                                case ("BrightnessDomeLight"):
                                    BrightnessDomeLight = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;
                                case ("CoaxialLightOnAtActivation"):
                                    CoaxialLightOnAtActivation = bool.Parse(reader.ReadString());
                                    break;
                                case ("BrightnessCoaxialLight"):
                                    BrightnessCoaxialLight = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;
                                case ("FitImage"):
                                    FitImage = bool.Parse(reader.ReadString());
                                    break;
                                case ("ShowToolOverlay"):
                                    ShowToolOverlay = bool.Parse(reader.ReadString());
                                    break;
                                case ("EnableLut"):
                                    EnableLut = bool.Parse(reader.ReadString());
                                    break;
                                case ("EnableInfrared"):
                                    EnableInfrared = bool.Parse(reader.ReadString());
                                    break;
                                case "FocusArea":
                                    // The rectangle is read by a helper, which matches the helper
                                    // used to write it in WriteXml.
                                    FocusArea = Utils.ReadElementRectangle(reader);
                                    break;
                                case "TravelDistanceFindFocus":
                                    TravelDistanceFindFocus = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;
                                case "NrOfPicturesPerTravelDistance":
                                    NrOfPicturesPerTravelDistance = int.Parse(reader.ReadString());
                                    break;
                                default:
                                    // in case we are not done
                                    reader.ReadString();
                                    break;
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // ReadEndElement consumes the closing tag, so the caller's reader
                        // continues after this object's element.
                        reader.ReadEndElement();
                        return;
                }
            }
        }
        internal void ReadSaturationValues()
        {
            // A missing file is an error here rather than a fallback to defaults.
            if (!File.Exists(fileUVSaturationValues))
            {
                throw new FileNotFoundException(fileUVSaturationValues);
            }

            using (XmlReader reader = XmlReader.Create(fileUVSaturationValues))
            {
                while (reader.Read())
                {
                    // The values are read from attributes, not element text. If an element is
                    // absent, its property keeps its previous value. If an element appears twice,
                    // the last one wins.
                    if ((reader.NodeType == XmlNodeType.Element)
                       && (reader.Name == "uSaturation")
                       && (reader.HasAttributes))
                    {
                        var uValue = reader.GetAttribute("uValue");
                        SaturationU = int.Parse(uValue);
                    }

                    if ((reader.NodeType == XmlNodeType.Element)
                       && (reader.Name == "vSaturation")
                       && (reader.HasAttributes))
                    {
                        var vValue = reader.GetAttribute("vValue");
                        SaturationV = int.Parse(vValue);
                    }
                }
            }
            // The values are applied only after the whole file has been read, so both U and V are
            // in place before SetSaturation runs.
            SetSaturation();
        }
        public void WriteUVSaturationValues()
        {
            XmlWriter writer = XmlWriter.Create(fileUVSaturationValues);
            writer.WriteStartDocument();

            // ReadSaturationValues never checks the root element's name; it only looks for the
            // uSaturation and vSaturation elements and their attributes.
            writer.WriteStartElement("UVStaturation");

            writer.WriteStartElement("uSaturation");
            writer.WriteAttributeString("uValue", $"{SaturationU}");
            writer.WriteEndElement();

            writer.WriteStartElement("vSaturation");
            writer.WriteAttributeString("vValue", $"{SaturationV}");
            writer.WriteEndElement();


            // WriteEndDocument closes the still-open root element before the writer is closed and
            // the file is flushed.
            writer.WriteEndDocument();
            writer.Close();
        }


        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // The live light states are copied into the at-activation flags before writing, so the
            // saved values record whether the lights are on at save time.
            DomeLightOnAtActivation = DomeLightOn;
            CoaxialLightOnAtActivation = CoaxialLightOn;

            writer.WriteElementString("SerialNumber", SerialNumber);

            writer.WriteElementString("ImageChoiceIndex", ImageChoiceIndex.ToString());
            writer.WriteElementString("AutoFramerate", AutoFramerate.ToString());
            writer.WriteElementString("AutoExposure", AutoExposure.ToString());
            writer.WriteElementString("AutoGain", AutoGain.ToString());
            // Get acutal pixelclock! (This is important for cmos cameras where pixelclock cannot be set, depends instead on framerate and exposuretime)
            writer.WriteElementString("PixelClockInMHz", PixelClockInMHz.ToString());
            // The "R" format with invariant culture writes each double in a form that double.Parse
            // in ReadXml restores exactly, whatever the machine's locale.
            writer.WriteElementString("FrameRate", TargetFrameRate.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("ExposureTimeInMs", ExposureTimeInMs.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("AutoBrightnessTarget", AutoBrightnessTarget.ToString());
            writer.WriteElementString("MasterGain", MasterGain.ToString());

            writer.WriteElementString("FitImage", FitImage.ToString());
            writer.WriteElementString("ShowToolOverlay", ShowToolOverlay.ToString());
            writer.WriteElementString("EnableLut", EnableLut.ToString());
            writer.WriteElementString("EnableInfrared", EnableInfrared.ToString());

            writer.WriteElementString("DomeLightOnAtActivation", DomeLightOnAtActivation.ToString());
            writer.WriteElementString("BrightnessDomeLight",
                BrightnessDomeLight.ToString("R", CultureInfo.InvariantCulture));

            writer.WriteElementString("CoaxialLightOnAtActivation", CoaxialLightOnAtActivation.ToString());
            writer.WriteElementString("BrightnessCoaxialLight",
                BrightnessCoaxialLight.ToString("R", CultureInfo.InvariantCulture));

            // FocusArea is written only when it is set. Because ReadXml clears it first, a missing
            // focus area survives a write and read round trip.
            if (FocusArea != null)
                Utils.WriteElementRectangle(writer, "FocusArea", (Rectangle)FocusArea);

            writer.WriteElementString("TravelDistanceFindFocus", TravelDistanceFindFocus.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("NrOfPicturesPerTravelDistance", NrOfPicturesPerTravelDistance.ToString());
    }
        #endregion

        public override string ToString()
        {
            // The text joins the prefix, name and serial number with ", ".
            return prefix + ", " + Name + ", " + SerialNumber;
        }

        private void Dispose(bool disposing)
        {
            // The call is logged every time, even when the object is already disposed.
            Utils45.LogFunctionCall($"Ids{DeviceId}", GetType(), "Dispose");
            // The _disposed guard makes repeat calls do nothing beyond the log line.
            if (!_disposed)
            {
                if (disposing)
                {
                    timer?.Dispose();
                    try
                    {
                        // Dome and coaxial brightness are stored per serial number in the user
                        // settings, but only when a dimmer is present. The storage object is
                        // created on first use if none exists.
                        if (Dimmer != null)
                        {
                            if (multipleCameraStorages == null) multipleCameraStorages = new MultipleCameraPerUserStorage();
                            multipleCameraStorages.SetBrightness(SerialNumber, BrightnessDomeLight, BrightnessCoaxialLight);
                            Settings.Default.MultipleCameraStorages = WELRORA.UtilsManaged.UtilsXmlSerializer.ToBytesArray(multipleCameraStorages);
                            Settings.Default.Save();
                        }
                        // Lights are switched off after the brightness is saved, so the stored
                        // values are the ones in use before shutdown.
                        LightsOn(false);

                    }
                    catch (StatusErrorException ex) when (ex.Status == Status.CantCommunicateWithDriver)
                    {
                        // this can be ignored, the camera is removed
                        Utils.HandleExpectedException(ex, false, false);
                    }
                    catch (StatusErrorException ex) when (ex.Status == Status.InvalidCameraHandle)
                    {
                        Utils.HandleExpectedException(ex, false, false);
                    }

                    // The frame handler is removed before Exit, so frames raised during or after
                    // shutdown no longer reach onFrameEvent.
                    Camera.EventFrame -= onFrameEvent;
                    LogSend("Exit()");
                    Status stat = Camera.Exit();
                    CheckStatus(stat);
                    IsStreaming = false;

                    if (waitBitmapArrived != null)
                    {
                        waitBitmapArrived.Dispose();
                        waitBitmapArrived = null;
                    }
                    // The dispose and null-out of lastBitmap happen as one step for any other code
                    // that locks syncObjectLastBitmap.
                    lock (syncObjectLastBitmap)
                    {
                        lastBitmap?.Dispose();
                        lastBitmap = null;
                    }
                    _disposed = true;
                }
                // No unmanaged resources
            }
        }
        public void Dispose()
        {
            Dispose(true);
            // The public entry always passes true, so the managed cleanup path runs, and it
            // suppresses finalization.
            GC.SuppressFinalize(this);
        }

        #region event handlers
        private void menuItemControlManually_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The camera is released the same way Dispose does it before the separate cockpit
                // form is shown without blocking. This handler never restarts streaming
                // afterwards.
                Camera.EventFrame -= onFrameEvent;
                LogSend("Exit()");
                Status stat = Camera.Exit();
                CheckStatus(stat);
                IsStreaming = false;
                DotnetCockpit.MainForm frm = new DotnetCockpit.MainForm();
                frm.Show();
            }
            catch (Exception ex)
            {
                // Any failure, including one from Exit or CheckStatus, goes to the shared handler
                // and is not rethrown.
                Utils.HandleException(ex, false);
            }
        }


        private void menuItemuEditProperties_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The menu item's Tag is expected to hold the rights evaluator. If the sender is
                // not a MenuItem or the Tag is another type, the next line throws
                // NullReferenceException, which the catch below handles.
                var evaluator = (sender as MenuItem).Tag as IUserRightsEvaluator;

                var ownerWindow = evaluator.ParentWindow;
                var userControl = new UserControlCameraParameters(this, evaluator);
                // The parameters control opens in a modal dialog owned by the evaluator's parent
                // window, so this handler blocks until that dialog closes.
                Utils.GetSimpleWindowClose("Camera parameters", userControl, ownerWindow).ShowDialog();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
        #endregion
    }
}
