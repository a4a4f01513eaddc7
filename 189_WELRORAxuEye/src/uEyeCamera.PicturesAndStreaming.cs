/*
 * Drives a uEye camera through its SDK and keeps this object's cached properties in step with what
 * the camera reports after each change. Setters push timing, exposure and brightness values, then
 * reread the dependent values. Frames are copied out of camera memory into bitmaps under
 * syncObjectIdsMemory, scaled by currentBitmapScaleFactor, and passed to NewBitmapArrived
 * subscribers. While streaming, TakePicture sets requestPicture, and the next frame event hands a
 * clone back through lastBitmap (guarded by syncObjectLastBitmap) and the waitBitmapArrived
 * signal. StartStreaming must run before StartRecordingVideo, which throws otherwise; the rest
 * reports auto-feature status and probes SDK configuration options.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using WELRORA.SigmaInterfaces;
using System.Threading;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Text;
using System.Linq;

namespace WELRORA.xuEye
{
    public sealed partial class uEyeCamera : SimpleINotifyPropertyChangedImplementation, ICameraApi, II2CService
    {
        /// <summary>
        /// Refreshes the brightness target range, then reads the current software reference into
        /// AutoBrightnessTarget, logging each read only when log is true.
        /// </summary>
        void UpdateAutoBrightnessTarget(bool log)
        {
            UpdateAutoBrightnessTargetRange(log);

            uint autoBrightnessTarget;
            Camera.AutoFeatures.Software.Reference.Get(out autoBrightnessTarget);
            if (log)
                LogReceive($"AutoFeatures.Software.Reference.Get(out {nameof(autoBrightnessTarget)}: {autoBrightnessTarget})");
            this.AutoBrightnessTarget = autoBrightnessTarget;

            uint speed;
            // The default reference lands in a local and appears only in the log line; no property
            // receives it.
            Camera.AutoFeatures.Software.Reference.GetDefault(out speed);
            if (log)
                LogReceive($"AutoFeatures.Software.Reference.GetDefault(out {nameof(speed)}: {speed}) (AutoBrightnessTargetSpeed)");
        }

        /// <summary>
        /// Reads the scaled hardware master gain and caches it in MasterGain; logging is on unless
        /// the caller passes false.
        /// </summary>
        void UpdateMasterGain(bool log=true)
        {
            int masterGain;
            Camera.Gain.Hardware.Scaled.GetMaster(out masterGain);
            this.MasterGain = masterGain;
            if (log)
                LogReceive($"Gain.Hardware.Scaled.GetMaster(out masterGain {MasterGain})");
        }

        /// <summary>
        /// Sends a pixel clock to the camera, then rereads the values that follow from it.
        /// </summary>
        internal void SetPixelClock(int pixelClockInMHz)
        {
            // The cap applies only when SubjectToPixelclockReduction is set and the request
            // exceeds SystemwideMaxPixelClockInMHz. The replacement comes from PixelclockList
            // through GetBestMatchLowerOrEqual, so the value sent can be a list entry rather than
            // the systemwide maximum itself.
            if (SubjectToPixelclockReduction)
            {
                if (pixelClockInMHz > this.SystemwideMaxPixelClockInMHz)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("The pixelclock will be reduced from {0} [MHz] to {1} [MHz]", pixelClockInMHz, this.SystemwideMaxPixelClockInMHz));
                    pixelClockInMHz = Utils.GetBestMatchLowerOrEqual(PixelclockList, SystemwideMaxPixelClockInMHz);
                }
            }
            LogSend($"Timing.PixelClock.Set({pixelClockInMHz} [MHz])");
            var status = Camera.Timing.PixelClock.Set(pixelClockInMHz);
            // Rereads the frame rate range before the frame rate, then the exposure, so the cached
            // properties reflect whatever the camera settled on after the clock change.
            UpdateFramerateRange(true);
            UpdateFramerate(true);
            UpdateExposure(true);
        }

        /// <summary>
        /// Invariant formatting keeps a '.' decimal separator in the log whatever the thread
        /// culture. Exposure is reread afterwards so ExposureTimeInMs matches the camera after the
        /// rate change.
        /// </summary>
        internal void SetFrameRate(double targetFrameRate)
        {
            LogSend(FormattableString.Invariant($"Timing.Framerate.Set({targetFrameRate})"));
            var status = Camera.Timing.Framerate.Set(targetFrameRate);
            UpdateExposure(true);
        }
        internal void SetExposure(double value)
        {
            // The F2 format shortens only the logged text; the full double is what reaches the
            // camera.
            LogSend(FormattableString.Invariant($"Timing.Exposure.Set({value:F2})"));
            var status = Camera.Timing.Exposure.Set(value);
            UpdateExposure(true);
        }
        /// <summary>
        /// Sends the software auto brightness reference without reading it back, so
        /// AutoBrightnessTarget keeps its old cached value until UpdateAutoBrightnessTarget runs.
        /// </summary>
        internal void SetAutoBrightnessTarget(uint value)
        {
            LogSend($"AutoFeatures.Software.Reference.Set({value}) (auto brightness target)");
            var status = Camera.AutoFeatures.Software.Reference.Set(value);
        }

        /// <summary>
        /// Copies the most recently filled camera buffer into a bitmap. The buffer stays locked in
        /// the SDK only while it is converted. Callers already hold syncObjectIdsMemory; Monitor
        /// locks are re-entrant, so taking it again here does not block them.
        /// </summary>
        Bitmap GetBitmap(uEye.Memory memory)
        {
            lock (syncObjectIdsMemory)
            {
                uEye.Defines.Status ret;

                // Get the last memory
                int memoryId;
                // GetLast yields the id of the last completed buffer; its status goes to
                // CheckStatus before the id is used for locking.
                ret = memory.GetLast(out memoryId);

                if (tsIdsCommunication.TraceVerbose)
                    LogReceive($"Memory.GetLast(out {memoryId})");
                CheckStatus(ret);

                // Lock the memory
                if (tsIdsCommunication.TraceVerbose)
                    LogSend($"Memory.Lock({memoryId})");
                ret = memory.Lock(memoryId);
                // A buffer the SDK is still holding (SEQ_BUFFER_IS_LOCKED) and any other
                // non-success status both become a StatusErrorException tagged SkippedFrame with
                // Expected severity. Callers filter on the SEQ_BUFFER_IS_LOCKED status to drop or
                // retry a frame.
                switch (ret)
                {
                    case uEye.Defines.Status.SEQ_BUFFER_IS_LOCKED:
                        {
                            var msg = $"Ids{DeviceId}: Unable to lock camera memory; skipping frame";
                            throw new StatusErrorException(msg, ret, ApplicationErrors.SkippedFrame) { ErrorSeverity = ErrorSeverity.Expected };
                        }

                    case uEye.Defines.Status.SUCCESS:
                        // The finally block unlocks the buffer even when ToBitmap or ConvertBitmap
                        // throws; on success the converted bitmap is computed first and the unlock
                        // runs before it is returned.
                        try
                        {
                            System.Drawing.Bitmap bitmap1;
                            ret = memory.ToBitmap(memoryId, out bitmap1);
                            if (tsIdsCommunication.TraceVerbose)
                                LogReceive($"Memory.ToBitmap({memoryId}, out bitmap)");
                            CheckStatus(ret);

                            // ConvertBitmap may dispose bitmap1 and hand back a resized copy, so
                            // only its return value is used from here on.
                            return ConvertBitmap(bitmap1);
                        }
                        finally
                        {
                            if (tsIdsCommunication.TraceVerbose)
                                LogSend($"memory.Unlock({memoryId})");
                            ret = memory.Unlock(memoryId);
                            CheckStatus(ret);
                        }

                    default:
                        {
                            var msg = $"Ids{DeviceId}: skipping frame, status {ret}";
                            throw new StatusErrorException(msg, ret, ApplicationErrors.SkippedFrame) { ErrorSeverity = ErrorSeverity.Expected };
                        }
                }
            }
        }

        /// <summary>
        /// Scales a bitmap by currentBitmapScaleFactor, reading the factor once so a concurrent
        /// change cannot affect width and height differently. Example: factor 0.5 on 1281 x 1024
        /// gives 640.5, rounded away from zero to 641, and 512. When resizing, the input is
        /// disposed and the caller owns the new bitmap; with factor 1.0 the input itself comes
        /// back.
        /// </summary>
        Bitmap ConvertBitmap(Bitmap bitmap)
        {
            var scaleFactor = currentBitmapScaleFactor;
            if (scaleFactor != 1.0)
            {
                int newWith = (int)Math.Round(scaleFactor * bitmap.Width, MidpointRounding.AwayFromZero);
                int newHeight = (int)Math.Round(scaleFactor * bitmap.Height, MidpointRounding.AwayFromZero);
                var newBitmap = UtilsBitmaps.ResizeImage(bitmap, newWith, newHeight, false);
                bitmap.Dispose();
                return newBitmap;
            }
            else
                return bitmap;
        }

        /// <summary>
        /// Frame event handler attached by StartStreaming. It does work only when there is a
        /// subscriber or a pending TakePicture request.
        /// </summary>
        void onFrameEvent(object sender, EventArgs e)
        {
            // Frames that arrive after the camera has been closed are ignored.
            if (!(sender as uEye.Camera).IsOpened)
            {
                return;
            }

            // The delegate is copied to a local, so a subscriber leaving between the null check
            // and the call cannot produce a null invocation.
            var newBitmapAvaliableEvent = this.NewBitmapArrived;
            if (newBitmapAvaliableEvent != null || requestPicture)
            {
                try
                {
                    // Subscribers run while syncObjectIdsMemory is held, so
                    // TakePictureWhenNotStreaming waits until every handler returns.
                    lock (syncObjectIdsMemory)
                    {
                        // The bitmap is disposed when this block ends. Subscribers see it only for
                        // the duration of their call and must copy it to keep it.
                        using (Bitmap bitmap = GetBitmap(Camera.Memory))
                        {
                            // A request is served only while lastBitmap is null. TakePicture
                            // clears lastBitmap before raising the flag, so a picture that has not
                            // been collected is never overwritten.
                            if (requestPicture && (lastBitmap == null))
                            {
                                try
                                {
                                    lock (syncObjectLastBitmap)
                                    {
                                        // A clone is stored because the frame bitmap itself is
                                        // disposed at the end of the using block.
                                        lastBitmap = bitmap.CloneBitmap();
                                    }

                                    // Signals only after lastBitmap has been assigned and its lock
                                    // released, so the waiting TakePicture finds the picture in
                                    // place.
                                    waitBitmapArrived.Set();
                                }
                                finally
                                {
                                    // The flag is cleared even if cloning throws. In that case the
                                    // request is not retried on later frames, and TakePicture
                                    // falls back after its one-second timeout.
                                    requestPicture = false;
                                }
                            }

                            // raise event if any subscriber was found
                            if (newBitmapAvaliableEvent != null)
                            {
                                // The timestamp is local time taken when the handler runs, not the
                                // capture time from the camera.
                                newBitmapAvaliableEvent(this, new NewBitmapEventArgs(bitmap, DateTime.Now));
                            }
                        }
                    }
                }
                catch (StatusErrorException ex) when (ex.Status == uEye.Defines.Status.SEQ_BUFFER_IS_LOCKED)
                {
                    // not an error but information - skip this synchronisation interval
                }
                catch(Exception ex)
                {
                    // Any other failure goes to HandleException so it does not leave the event
                    // handler.
                    ex.HandleException();
                }

            }
        }

        /// <summary>
        /// Queries the auto-feature status from the camera and traces it as an aligned block.
        /// logAll adds the anti-flicker, photometry and ability fields.
        /// </summary>
        void GetAutofeaturesInfo(bool logAll=false)
        {
            var status = Camera.AutoFeatures.GetInfo(out var information);
            LogReceive("AutoFeatures.GetInfo(...)");
            CheckStatus(status);

            System.Diagnostics.Trace.WriteLine("autoFeaturesInformation");
            System.Diagnostics.Trace.WriteLine(AutofeauturesInformation2a(information, logAll));
        }

        /// <summary>
        /// Each line uses "{0,-22}: {1}", which left-aligns the field name in 22 columns so the
        /// values line up. The last line is appended without a newline because Trace.WriteLine
        /// supplies the final line break.
        /// </summary>
        string AutofeauturesInformation2a(uEye.Types.AutoFeature.Information information, bool logAll)
        {
            var format = "{0,-22}: {1}";
            var s = new StringBuilder();

            if (logAll)
            {
                s.AppendLine(string.Format(format, nameof(information.AAntiFlickerMode), information.AAntiFlickerMode.ToString()));
                s.AppendLine(string.Format(format, nameof(information.AGainPhotomMode), information.AGainPhotomMode.ToString()));
                s.AppendLine(string.Format(format, nameof(information.AShutterPhotomMode), information.AShutterPhotomMode.ToString()));
                s.AppendLine(string.Format(format, nameof(information.AutoAbility), information.AutoAbility.ToString()));
            }

            // BrightStatus2a returns several lines beginning with a "BrightStatus" header, so its
            // later lines start at column zero under this label.
            s.AppendLine(string.Format(format, nameof(information.BrightStatus), BrightStatus2a(information.BrightStatus)));
            s.AppendLine(string.Format(format, nameof(information.SensorWhitebalanceMode), information.SensorWhitebalanceMode.ToString()));
            var indent = "  ";
            // WhitebalanceStatus2a begins with a newline, so its controller and channel lines
            // start below this label, each prefixed with the two-space indent.
            s.Append(string.Format(format, nameof(information.WhitebalanceStatus), WhitebalanceStatus2a(information.WhitebalanceStatus, indent)));
            return s.ToString();
        }
        /// <summary>
        /// Formats the brightness controller, control status, error and value as aligned lines
        /// under a header, with no trailing newline.
        /// </summary>
        string BrightStatus2a(uEye.Types.AutoFeature.BrightStatus brightStatus)
        {
            var format = "{0,-22}: {1}";
            var s = new StringBuilder();
            s.AppendLine("BrightStatus");
            s.AppendLine(string.Format(format, nameof(brightStatus.Controller), brightStatus.Controller));
            s.AppendLine(string.Format(format, nameof(brightStatus.CtrlStatus), brightStatus.CtrlStatus));
            s.AppendLine(string.Format(format, nameof(brightStatus.Error), brightStatus.Error));
            s.Append(string.Format(format, nameof(brightStatus.Value), brightStatus.Value));
            return s.ToString();

        }
        /// <summary>
        /// Formats the white balance controller and the blue, green and red channel summaries, each
        /// on its own indented line.
        /// </summary>
        string WhitebalanceStatus2a(uEye.Types.AutoFeature.WhitebalanceStatus whitebalanceStatus, string indent)
        {
            var format = "{0,-22}: {1}";
            var s = new StringBuilder();

            s.AppendLine();
            s.AppendLine(indent + string.Format(format, nameof(whitebalanceStatus.Controller), whitebalanceStatus.Controller));
            s.AppendLine(indent + string.Format(format, nameof(whitebalanceStatus.BlueChannel), WhitebalanceChannelStatus2a(whitebalanceStatus.BlueChannel)));
            s.AppendLine(indent + string.Format(format, nameof(whitebalanceStatus.GreenChannel), WhitebalanceChannelStatus2a(whitebalanceStatus.GreenChannel)));
            s.Append(indent + string.Format(format, nameof(whitebalanceStatus.RedChannel), WhitebalanceChannelStatus2a(whitebalanceStatus.RedChannel)));
            return s.ToString();

        }
        /// <summary>
        /// Condenses one colour channel's status, error and value into a single line.
        /// </summary>
        string WhitebalanceChannelStatus2a(uEye.Types.AutoFeature.WhitebalanceChannelStatus whiteBalanceChannelStatus)
        {
            return $"Status: {whiteBalanceChannelStatus.Status}, Error: {whiteBalanceChannelStatus.Error}, Value: {whiteBalanceChannelStatus.Value}";
        }

        /// <summary>
        /// Switches the light of the framework on/off
        /// </summary>
        public void LightsOn(bool on)
        {
            // Switching on restores the configured activation states. Neither direction saves
            // them.
            if (on)
            {
                SwitchDomeLightOn(this.DomeLightOnAtActivation);
                SwitchCoaxialLightOn(this.CoaxialLightOnAtActivation);
            }
            else
            {
                SwitchDomeLightOn(false);
                SwitchCoaxialLightOn(false);
            }
        }
        public void ToggleLight()
        {
            // Each light is inverted on its own, so mixed states stay mixed.
            SwitchDomeLightOn(!DomeLightOn);
            SwitchCoaxialLightOn(!CoaxialLightOn);
        }

        #region Implementation of IPeripheral

        /// <summary>
        /// Writes one self-closed Camera element carrying the runtime type name, Name and
        /// SerialNumber. The caller owns the writer and the surrounding document, and the writer
        /// ends at the same depth it started.
        /// </summary>
        public void ReportConfiguration(XmlWriter writer)
        {
            System.Diagnostics.Trace.WriteLine($"Ids{DeviceId}.{WELRORA.UtilsManaged45.Utils45.GetNameOfCallingFunction()}");
            writer.WriteStartElement("Camera");
            writer.WriteAttributeString("type", this.GetType().FullName);
            writer.WriteElementString("Name", Name);
            writer.WriteElementString("SerialNumber", SerialNumber);
            writer.WriteEndElement();
        }
        #endregion
        #region Implementation of IXYZTECComponent

        public void SanityCheck()
        {
        }

        #endregion
        /// <summary>
        /// Streaming is a precondition; without it the method throws before touching the SDK.
        /// </summary>
        public void StartRecordingVideo(string path)
        {
            if (!IsStreaming)
                throw new uEyeCameraException($"Ids{DeviceId}: must be streaming before recording video", ApplicationErrors.CaneraMustBeStreamingBeforeRecording);
            var videoMgr = this.Camera.Video;
            LogSend("Video.Start(" + path + ")");
            var status = videoMgr.Start(path);
            CheckStatus(status);
            double frameRate;
            // Frame rate and quality are read only for the log; no property stores them.
            status = videoMgr.GetFrameRate(out frameRate);
            LogReceive(FormattableString.Invariant($"Video.GetFrameRate(out {frameRate:F2})"));
            CheckStatus(status);
            int quality;
            status = videoMgr.GetQuality(out quality);
            LogReceive($"Video.GetQuality(out {quality})");
            CheckStatus(status);
            LogSend("Video.ResetCount()");
            // Counters are reset after Start, so the frame and lost counts read in
            // StopRecordingVideo begin at zero from this point.
            status = videoMgr.ResetCount();
            CheckStatus(status);
            bool isRecording;
            status = videoMgr.GetRunning(out isRecording);
            LogReceive($"Video.GetRunning(out {isRecording})");
            CheckStatus(status);
            // IsRecording takes the state the camera reports rather than assuming Start succeeded.
            // The start time is kept for the duration traced by StopRecordingVideo.
            this.IsRecording = isRecording;
            timeVideoRecordingStarted = DateTime.Now;
        }
        /// <summary>
        /// Returns early when the camera reports no recording, leaving IsRecording unchanged.
        /// </summary>
        public void StopRecordingVideo()
        {
            var videoMgr = this.Camera.Video;

            uEye.Defines.Status status;
            bool wasRecording;
            status = videoMgr.GetRunning(out wasRecording);
            LogReceive($"Video.GetRunning(out {wasRecording})");
            CheckStatus(status);
            if (wasRecording == false)
            {
                System.Diagnostics.Trace.WriteLine($"  Not recording");
                return;
            }

            // Frame count, lost count and size are read while the recording still runs, and they
            // appear only in the log.
            uint frameCount;
            status = videoMgr.GetFrameCount(out frameCount);
            LogReceive($"Video.GetFrameCount(out {frameCount})");
            CheckStatus(status);
            uint lostCount;
            status = videoMgr.GetLostCount(out lostCount);
            LogReceive($"Video.GetLostCount(out {lostCount})");
            CheckStatus(status);
            float sizeMb;
            status = videoMgr.GetSize(out sizeMb);
            LogReceive(FormattableString.Invariant($"Video.GetSize(out {sizeMb:F2} [kBytes])"));
            CheckStatus(status);
            LogSend("Video.Stop()");
            status = videoMgr.Stop();
            CheckStatus(status);
            // The duration is measured from the time stored by StartRecordingVideo, so it is
            // wall-clock time rather than frame-based.
            var recordingDuration = DateTime.Now - this.timeVideoRecordingStarted;
            System.Diagnostics.Trace.WriteLine(FormattableString.Invariant($"Recording time = {recordingDuration.TotalSeconds:F2} [s]"));
            // IsRecording is refreshed from the camera after Stop instead of being set to false
            // directly.
            status = videoMgr.GetRunning(out wasRecording);
            LogReceive($"Video.GetRunning(out {wasRecording})");
            CheckStatus(status);
            this.IsRecording = wasRecording;
        }


        /// <summary>
        /// Starts continuous capture, records IsStreaming and attaches the frame handler.
        /// </summary>
        internal void StartStreaming()
        {
            LogSend("Acquisition.Capture()");
            var status = Camera.Acquisition.Capture();
            switch (status)
            {
                case uEye.Defines.Status.SUCCESS:
                    break;

                // When capture is already running, the method returns at once, leaving IsStreaming
                // and the handler subscription as they are.
                case uEye.Defines.Status.CAPTURE_RUNNING:
                    // skip nonError
                    return;

                // An INVALID_BUFFER_SIZE result gets exactly one retry after a 50 ms pause; a
                // second failure goes to CheckStatus.
                case uEye.Defines.Status.INVALID_BUFFER_SIZE:
                    System.Diagnostics.Trace.WriteLine($"{nameof(status)} = {status}, " + "retry");
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(0.050));
                    LogSend("Acquisition.Capture()");
                    status = Camera.Acquisition.Capture();
                    CheckStatus(status);
                    break;
            }

            Rectangle aoi;
            // The area of interest is read only to be logged.
            status = Camera.Size.AOI.Get(out aoi);
            LogReceive($"Size.AOI.Get(out {aoi})");
            CheckStatus(status);

            IsStreaming = true;
            // Removing before adding keeps exactly one subscription even when StartStreaming runs
            // repeatedly.
            Camera.EventFrame -= this.onFrameEvent;
            Camera.EventFrame += this.onFrameEvent;
        }
        /// <summary>
        /// The handler is detached first, so no frame event starts copying memory while acquisition
        /// is being stopped.
        /// </summary>
        internal void StopStreaming()
        {
            Camera.EventFrame -= this.onFrameEvent;
            var mgr = Camera.Acquisition;
            var param = uEye.Defines.DeviceParameter.FORCE_VIDEO_STOP;
            LogSend($"Acquisition.Stop({param})");
            uEye.Defines.Status status = mgr.Stop(param);
            CheckStatus(status);
            IsStreaming = false;

            // Disposes the last requested picture. A bitmap earlier returned by TakePicture while
            // streaming is this same object, so it is invalid after this.
            lock (syncObjectLastBitmap)
            {
                lastBitmap?.Dispose();
                lastBitmap = null;
            }
        }

        #region Implementation of ICameraApi

        /// <summary>
        /// If streaming then the image from the most recent streamed image is returned, DO NOT DISPOSE IT!!!
        /// else a new picture is taken, which should then be disposed.
        /// </summary>
        public Bitmap TakePicture()
        {
            // While streaming, the returned bitmap is lastBitmap, which stays owned here and is
            // disposed by the next request or by StopStreaming. After a timeout, or when not
            // streaming, a fresh clone is read straight from camera memory.
            if (IsStreaming)
            {
                // Reset comes before the flag is raised, so a signal left from an earlier request
                // cannot satisfy this wait.
                waitBitmapArrived.Reset(); // It is assumed that underlying C implementation allows for efficient calling of Set() and Reset()
                lock (syncObjectLastBitmap)
                {
                    lastBitmap?.Dispose();
                    // lastBitmap is cleared before requestPicture is set, because onFrameEvent
                    // serves a request only while lastBitmap is null.
                    lastBitmap = null;
                }
                requestPicture = true; //this causes the next frame event to do the transfer of the image to a separate buffer
                // Waits at most one second for a frame event to deliver the picture.
                if (waitBitmapArrived.WaitOne(TimeSpan.FromSeconds(1.0)))
                {
                    lock (syncObjectLastBitmap)
                    {
                        return lastBitmap;
                    }
                }
                else
                {
                    // requestPicture may still be true here, and a later frame can then fill
                    // lastBitmap even though this call has already taken the fallback path.
                    System.Diagnostics.Trace.WriteLine($"Timeout while waiting for taking a picture ({nameof(requestPicture)} = {requestPicture} ({Name}, {SerialNumber}))");
                    return TakePictureWhenNotStreaming();
                }
            }
            else
            {
                return TakePictureWhenNotStreaming();
            }
        }


        /// <summary>
        /// Crops to FocusArea only when it is set, has non-zero width and height, and its right and
        /// bottom edges fit inside Resolution. Example: with a resolution 1280 wide, X = 1000 and
        /// Width = 300 give 1300 &gt; 1280, so the full picture comes back instead.
        /// </summary>
        public Bitmap TakePictureFocusArea()
        {
            if (!FocusArea.HasValue)
                return TakePicture();

            var focusArea = FocusArea.Value;
            if ((focusArea.Width == 0) || (focusArea.Height == 0))
                return TakePicture();

            if (
                (focusArea.X + focusArea.Width > Resolution.X) ||
                (focusArea.Y + focusArea.Height > Resolution.Y)
                )
            {
                return TakePicture();
            }

            using (Bitmap bitmap = TakePicture())
            {
                // Clone yields a separate bitmap, so the source taken by TakePicture can be
                // disposed when the using block ends.
                return bitmap.Clone(focusArea, bitmap.PixelFormat);
            }
        }


        /// <summary>
        /// For situations where streaming is not available, takes one picture
        /// </summary>
        Bitmap TakePictureWhenNotStreaming()
        {
            // Retries only on SEQ_BUFFER_IS_LOCKED: the first and second failures each wait 25 ms,
            // and the third is rethrown. Other exceptions propagate at once. The clone makes the
            // result independent of the bitmap disposed by the using block.
            var retryCnt = 0;
            while (true)
            {
                try
                {
                    lock (syncObjectIdsMemory)
                    {
                        using (var bitmap = GetBitmap(Camera.Memory))
                        {
                            return bitmap.CloneBitmap();
                        }
                    }
                }
                catch (StatusErrorException ex) when (ex.Status == uEye.Defines.Status.SEQ_BUFFER_IS_LOCKED)
                {
                    retryCnt++;
                    if (retryCnt >= 3)
                        throw;

                    // skip nonError; retry
                    ex.HandleExpectedException();
                    System.Diagnostics.Trace.WriteLine($"  failure no {retryCnt} taking picture causing 0.025 [s] delay");
                    Thread.Sleep(TimeSpan.FromSeconds(0.025));
                }
            }
        }

        public void TakePicture(string path)
        {
            System.Diagnostics.Trace.WriteLine($"{WELRORA.UtilsManaged45.Utils45.GetNameOfCallingFunction()}('{path}')");
            // Traces the call and delegates to the single-attempt save.
            TakePictureWithoutRetry(path);
        }

        /// <summary>
        /// Takes a picture and writes it to path together with the metadata; progress is reported
        /// only after the save returns.
        /// </summary>
        void TakePictureWithoutRetry(string path)
        {
            using (var bitmap = TakePicture())
            {
                var metadata = GetMetadata(bitmap);
                UtilsBitmaps.SaveBitmapWithMetadata(bitmap, path, metadata);
            }

            Utils.ReportProgress("Saved '" + path + "'");
        }

        /// <summary>
        /// Every value is formatted with the invariant culture, so numbers use '.' and booleans
        /// read "True" or "False". PixelSize divides FoV.X by the width of the bitmap actually
        /// delivered, so scaling changes it. ExposureTime divides ExposureTimeInMs by 1000.
        /// </summary>
        Dictionary<string, string> GetMetadata(Bitmap bitmap)
        {
            var metadata = new Dictionary<string, string>
            {
                { "WELRORA-PixelSize", (this.FoV.X / bitmap.Width).ToString(System.Globalization.CultureInfo.InvariantCulture) },
                { "WELRORA-LightSourceCoaxialOn", this.CoaxialLightOn.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                { "WELRORA-LightSourceCoaxialIntensity", this.BrightnessCoaxialLight.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                { "WELRORA-LightSourceDomeOn", this.DomeLightOn.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                { "WELRORA-LightSourceIntensityDome", this.BrightnessDomeLight.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                { "WELRORA-ExposureTime", (this.ExposureTimeInMs/1000).ToString(System.Globalization.CultureInfo.InvariantCulture) },
                { "WELRORA-FrameRate", this.FrameRate.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                { "WELRORA-Gain", this.MasterGain.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                { "WELRORA-WhiteBalanceOffsetR", this.RedGain.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                { "WELRORA-WhiteBalanceOffsetG", this.GreenGain.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                { "WELRORA-WhiteBalanceOffsetB", this.BlueGain.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                { "WELRORA-InfraRedCorrection", this.EnableInfrared.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                { "WELRORA-EnableLUT", this.EnableLut.ToString(System.Globalization.CultureInfo.InvariantCulture) },
            };
            return metadata;
        }
        #endregion

        /// <summary>
        /// Refreshes the white balance activate mode, the red and blue offsets, and the red, green
        /// and blue hardware gains into their properties. Each status is checked before a property
        /// is written. Hysteresis, speed and type are read and logged only.
        /// </summary>
        void GetWhiteBalanceParameters(bool log=true)
        {
            ActivateModeWhiteBalance = GetAutoWhiteBalanceActivateMode(log);

            uEye.Defines.Status status;

            int redOffset;
            int blueOffset;
            status = Camera.AutoFeatures.Software.WhiteBalance.Offset.Get(out redOffset, out blueOffset);
            if (log)
                LogReceive($"AutoFeatures.Software.WhiteBalance.Offset.Get(out {nameof(redOffset)}: {redOffset}, out {nameof(blueOffset)}: {blueOffset})");
            CheckStatus(status);
            RedOffset = redOffset;
            BlueOffset = blueOffset;

            uint hysteresis;
            status = Camera.AutoFeatures.Software.WhiteBalance.Hysteresis.Get(out hysteresis);
            if (log)
                LogReceive($"AutoFeatures.Software.WhiteBalance.Hysteresis.Get(out {hysteresis})");
            CheckStatus(status);

            uint speed;
            status = Camera.AutoFeatures.Software.WhiteBalance.Speed.Get(out speed);
            if (log)
                LogReceive($"AutoFeatures.Software.WhiteBalance.Speed.Get(out {speed})");
            CheckStatus(status);

            uEye.Defines.Whitebalance.Type type;
            status = Camera.AutoFeatures.Software.WhiteBalance.GetType(out type);
            if (log)
                LogReceive($"AutoFeatures.Software.WhiteBalance.GetType(out {type})");
            CheckStatus(status);

            int redGain;
            status = Camera.Gain.Hardware.Scaled.GetRed(out redGain);
            if (log)
                LogReceive($"Gain.Hardware.Scaled.GetRed(out: {redGain})");
            CheckStatus(status);
            RedGain = redGain;

            int greenGain;
            status = Camera.Gain.Hardware.Scaled.GetGreen(out greenGain);
            if (log)
                LogReceive($"Gain.Hardware.Scaled.GetGreen(out: {greenGain})");
            CheckStatus(status);
            GreenGain = greenGain;

            int blueGain;
            status = Camera.Gain.Hardware.Scaled.GetBlue(out blueGain);
            if (log)
                LogReceive($"Gain.Hardware.Scaled.GetBlue(out: {blueGain})");
            CheckStatus(status);
            BlueGain = blueGain;
        }


        /// <summary>
        /// Maximal pixelclock will be put into: 
        /// - this.PixelClockMaxInMHz
        /// - max pixel frame rate will be put into: 
        /// - this.FramerateMax
        /// </summary>
        internal void DetermineMaximalPixelClock(double autoPixelClockTestPeriod)
        {
            // Turns off auto gain, exposure and frame rate, keeping the states the setters return
            // so they can be restored. It then starts capture and asks the SDK for the optimal
            // pixel clock within the test period. The test period is in seconds: 2.5 becomes a
            // 2500 ms timeout.
            Utils45.LogFunctionCall($"{nameof(autoPixelClockTestPeriod)}: {autoPixelClockTestPeriod}");
            Utils.ReportProgress("Determining maximal pixel clock ...");

            // turn off the automatics
            var auto = new
            {
                Gain = SetAutoGain(false),
                Exposure = SetAutoExposure(false),
                Framerate = SetAutoFramerate(false)
            };

            LogSend("Acquisition.Capture()");
            var status = Camera.Acquisition.Capture();
            CheckStatus(status);

            var timeoutInMilliseconds = (int)Math.Round(autoPixelClockTestPeriod * 1e3);
            int maxPixelClockInMHz;
            double maxFramerate;
            status = Camera.Timing.Optimal(timeoutInMilliseconds, out maxPixelClockInMHz, out maxFramerate);
            LogReceive($"Timing.Optimal({nameof(timeoutInMilliseconds)}: {timeoutInMilliseconds} [ms], out {nameof(maxPixelClockInMHz)}: {maxPixelClockInMHz} [MHz], out {nameof(maxFramerate)}: {maxFramerate:F0} [fps])");
            CheckStatus(status);

            Utils.ReportProgress($"Max pixel clock: {maxPixelClockInMHz} [MHz], max framerate: {maxFramerate:F0} [fps]");

            // A zero result leaves the previous maximum untouched instead of storing zero.
            if (maxPixelClockInMHz != 0)
                PixelClockMaxInMHz = maxPixelClockInMHz;
            if (maxFramerate != 0.0)
            {
                FramerateMax = maxFramerate;
                // The current frame rate is clamped to the new maximum; for example, 60 with a
                // maximum of 45 becomes 45.
                this.FrameRate = Math.Min(this.FrameRate, FramerateMax);
            }


            // The pixel clock range and value are refreshed before the frame rate and exposure are
            // re-sent, since those depend on the clock.
            UpdatePixelclockRange(true); // do not take max pixel clock from SystemwideMaxPixelClockInMHz
            UpdatePixelclock(true);      // PixelClock and Framerate Range may depend on PixelClock

            // The fixed frame rate and exposure are re-sent while the automatics are still off,
            // and the saved auto states are restored only afterwards.
            SetFrameRate(TargetFrameRate);
            SetExposure(ExposureTimeInMs);

            // Turn back on the automatics
            SetAutoGain(auto.Gain);
            SetAutoExposure(auto.Exposure);
            SetAutoFramerate(auto.Framerate);
        }




        #region Implementation of ICanSetUserInterfaceAuthorisations

        /// <summary>
        /// Starts a one-shot software white balance and sets WhiteBalanceCalculationInProgress,
        /// which this method does not clear. The colour model query is informational: NOT_SUPPORTED
        /// is handled as expected, and other status errors propagate.
        /// </summary>
        internal void CalculateWhiteBalance()
        {
            WhiteBalanceCalculationInProgress = true;

            uEye.Defines.Status status;
            try
            {
                uEye.Defines.ColorTemperatureRgbMode colorModel;
                status = Camera.AutoFeatures.Software.WhiteBalance.GetSupportedColorModel(out colorModel);
                LogReceive($"AutoFeatures.Software.WhiteBalance.GetSupportedColorModel(out {colorModel})");
                CheckStatus(status, "GetSupportedColorModel");
            }
            catch (StatusErrorException ex) when (ex.Status == uEye.Defines.Status.NOT_SUPPORTED)
            {
                ex.HandleExpectedException();
            }

            uEye.Defines.Whitebalance.Type type;
            type = uEye.Defines.Whitebalance.Type.SOFTWARE_ONCE;

            LogSend($"AutoFeatures.Software.WhiteBalance.SetType({type})");
            status = Camera.AutoFeatures.Software.WhiteBalance.SetType(type);
            CheckStatus(status);
            // Switching the activate mode to ONCE is what triggers the calculation; the mode is
            // then read back so ActivateModeWhiteBalance shows the camera's state.
            SetAutoWhiteBalanceActivateMode(uEye.Defines.ActivateMode.ONCE);//     where the magic starts
            ActivateModeWhiteBalance = GetAutoWhiteBalanceActivateMode(log: true);
        }

        /// <summary>
        /// Acts only when the SDK reports support and the process runs as administrator; every
        /// exception is handled here, so the caller never sees a failure.
        /// </summary>
        void SetCpuIdleState(uEye.Defines.IdleState newIdleState)
        {
            try
            {
                uEye.Defines.Status status;

                bool supported;
                status = uEye.Configuration.CPUIdleState.GetSupported(out supported);
                CheckStatus(status);
                LogReceive($"CPUIdleState.GetSupported(out {supported})");
                if (supported)
                {
                    if (Utils.IsAdmin())
                    {
                        uEye.Defines.IdleState idleState;
                        status = uEye.Configuration.CPUIdleState.GetEnable(out idleState);
                        CheckStatus(status);
                        LogReceive($"CPUIdleState.IdleState(out '{idleState}')");

                        status = uEye.Configuration.CPUIdleState.GetDisableOnOpen(out idleState);
                        CheckStatus(status);
                        LogReceive($"CPUIdleState.GetDisableOnOpen(out '{idleState}')");
                        // If any bit of newIdleState is missing from the current disable-on-open
                        // value, the whole of newIdleState is written, replacing the old value
                        // rather than adding to it.
                        if ((idleState & newIdleState) != newIdleState)
                        {
                            LogSend($"CPUIdleState.SetDisableOnOpen({newIdleState})");
                            status = uEye.Configuration.CPUIdleState.SetDisableOnOpen(newIdleState);
                            CheckStatus(status);
                        }
                    }
                    else
                        System.Diagnostics.Trace.WriteLine("Ignored (not admin)");
                }
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
        }
        /// <summary>
        /// Checks SDK support and compares the current enable state with enable, tracing a line
        /// when they differ. No setter is called, and every exception is handled here.
        /// </summary>
        void SetInitialParameterSet(bool enable)
        {
            try
            {
                uEye.Defines.Status status;

                bool supported;
                status = uEye.Configuration.InitialParameterset.GetSupported(out supported);
                LogReceive($"InitialParameterset.GetSupported(out {supported})");
                CheckStatus(status);
                if (supported)
                {
                    bool currentEnableStatus;
                    status = uEye.Configuration.InitialParameterset.GetEnable(out currentEnableStatus);
                    LogReceive($"InitialParameterset.GetEnable(out {currentEnableStatus})");
                    CheckStatus(status);

                    if (currentEnableStatus != enable)
                        System.Diagnostics.Trace.WriteLine($"{WELRORA.UtilsManaged45.Utils45.GetNameOfCallingFunction()} currently disabled");
                }
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
        }
        /// <summary>
        /// Same pattern for Ipo: checks support, reads the enable state and traces a line when it
        /// differs from enable; all exceptions are handled.
        /// </summary>
        void SetIpo(bool enable)
        {
            try
            {
                uEye.Defines.Status status;

                bool supported;

                status = uEye.Configuration.Ipo.GetSupported(out supported);
                LogReceive($"Ipo.GetSupported(out {supported})");
                CheckStatus(status);
                if (supported)
                {
                    bool currentEnableStatus;
                    status = uEye.Configuration.Ipo.GetEnable(out currentEnableStatus);
                    LogReceive($"Ipo.GetEnable(out {currentEnableStatus})");
                    CheckStatus(status);

                    if (currentEnableStatus != enable)
                        System.Diagnostics.Trace.WriteLine($"{WELRORA.UtilsManaged45.Utils45.GetNameOfCallingFunction()} currently disabled");
                }
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
        }
        /// <summary>
        /// Same pattern for OpenMP. The default enable state is also read, but only logged; the
        /// comparison uses the current state.
        /// </summary>
        void SetOpenMP(bool enable)
        {
            try
            {
                uEye.Defines.Status status;

                bool supported;
                status = uEye.Configuration.OpenMP.GetSupported(out supported);
                LogReceive($"OpenMP.GetSupported(out {supported})");
                CheckStatus(status);
                if (supported)
                {
                    bool defaultEnableStatus;
                    status = uEye.Configuration.OpenMP.GetEnableDefault(out defaultEnableStatus);
                    LogReceive($"OpenMP.GetEnableDefault(out {defaultEnableStatus})");
                    CheckStatus(status);

                    bool currentEnableStatus;
                    status = uEye.Configuration.OpenMP.GetEnable(out currentEnableStatus);
                    LogReceive($"OpenMP.GetEnable(out {currentEnableStatus})");
                    CheckStatus(status);

                    if (currentEnableStatus != enable)
                        System.Diagnostics.Trace.WriteLine($"{WELRORA.UtilsManaged45.Utils45.GetNameOfCallingFunction()} currently disabled");
                }
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
        }

        #endregion
    }
}
