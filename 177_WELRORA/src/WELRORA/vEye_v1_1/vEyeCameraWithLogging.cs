/*
 * Wraps another IVFUCam and forwards every call to it unchanged, writing a trace line for each
 * call so that traffic to and from the camera can be followed in the log. Commands that change the
 * camera are logged before forwarding and marked with '>', while queries and supported-flag checks
 * are forwarded first so their results can be logged, marked with '<'. Each line carries a
 * timestamp and a per-instance prefix such as "Vfu1.", so several wrapped cameras can be told
 * apart in one log. Most lines are written only when the static TraceSwitch is at Info or Verbose,
 * but some calls log unconditionally. Disposing the wrapper disposes the wrapped camera.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using VFU;
using VFU.SelfDescribingInformation;
using VFU.Streaming;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.vEye_v1_1
{
    /// <summary>
    /// Decorator over IVFUCam. Each member keeps the wrapped camera's results and exceptions as
    /// they are and only adds Trace output, so it can replace the wrapped camera anywhere an
    /// IVFUCam is expected.
    /// </summary>
    public class vEyeCameraWithLogging : IVFUCam, System.IDisposable
    {
        /// <summary>
        /// The wrapped camera that receives every forwarded call. It is set once in the constructor
        /// and is never null afterwards.
        /// </summary>
        IVFUCam original;
        /// <summary>
        /// Shared by all instances. Its level comes from the application's trace configuration
        /// under this switch name, so Info-level lines need Info or Verbose, and supported-flag
        /// lines need Verbose.
        /// </summary>
        static TraceSwitch tsLog = new TraceSwitch("logDataCommunicationToVFUCamera", "");
        /// <summary>
        /// Counter shared by all instances, used only to give each new wrapper its own number in
        /// the log prefix. It is never decremented, so numbers are not reused after disposal.
        /// </summary>
        static int index;
        /// <summary>
        /// The initial value is always replaced in the constructor, so every instance logs with a
        /// numbered prefix such as "Vfu3.".
        /// </summary>
        internal string prefix = "Vfu.";
        /// <summary>
        /// Set by Dispose(bool) so the wrapped camera is disposed at most once, however often
        /// Dispose is called.
        /// </summary>
        bool disposedValue;

        /// <summary>
        /// Takes ownership of the wrapped camera in the sense that Dispose on this wrapper also
        /// disposes it.
        /// </summary>
        public vEyeCameraWithLogging(IVFUCam original)
        {
            // A null camera throws ArgumentException (not ArgumentNullException) with "original"
            // as its message, so the object is never built with a null target.
            this.original = original ?? throw new System.ArgumentException("original");
            // The assignment expression increments the shared counter and uses the new value. The
            // first wrapper created gets "Vfu1.", the second "Vfu2.", and so on.
            prefix = $"Vfu{index = index + 1}.";
        }

        /// <summary>
        /// Chains to the main constructor, so the prefix is already numbered before the name is
        /// derived.
        /// </summary>
        public vEyeCameraWithLogging(IVFUCam original, out string name) : this(original)
        {
            // Drops the trailing dot from the prefix, for example "Vfu2." gives "Vfu2", so callers
            // can show the same label that appears in the log.
            name = prefix.Substring(0, prefix.Length - 1);
        }

        /// <summary>
        /// Queries are forwarded first so the value the camera returned can be included in the
        /// receive line, which is written only at Info level or above.
        /// </summary>
        public void StrobeDelayGet(out ushort strobeDelayReg)
        {
            original.StrobeDelayGet(out strobeDelayReg);
            LogReceiveIf(tsLog.TraceInfo, $"{Utils45.GetNameOfCallingFunction("StrobeDelayGet")}({strobeDelayReg})");
        }

        /// <summary>
        /// Supported-flag overloads forward the passed value and log the flag and info object the
        /// camera returned. They are written only when the switch is at Verbose, because Info does
        /// not enable them.
        /// </summary>
        public void StrobeDelayGet(ushort strobeDelayReg, out bool supported, out StrobeDelayRegInfo info)
        {
            original.StrobeDelayGet(strobeDelayReg, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose,
                $"{Utils45.GetNameOfCallingFunction("StrobeDelayGet")}({strobeDelayReg}, supported = {supported}, {info})");
        }

        /// <summary>
        /// The send line is written before the call is forwarded. If the camera throws, the log
        /// still shows the command that was attempted.
        /// </summary>
        public void StrobeDurationSet(ushort strobeDurationReg)
        {
            LogSendIf(tsLog.TraceInfo, $"{Utils45.GetNameOfCallingFunction("StrobeDurationSet")}({strobeDurationReg})");
            original.StrobeDurationSet(strobeDurationReg);
        }

        /// <summary>
        /// The flag and info only exist after the call returns, so this overload logs afterwards.
        /// It still uses the send marker, at Verbose level.
        /// </summary>
        public void StrobeDurationSet(ushort strobeDurationReg, out bool supported,
            out StrobeDurationRegInfo info)
        {
            original.StrobeDurationSet(strobeDurationReg, out supported, out info);
            LogSendIf(tsLog.TraceVerbose,
                $"{Utils45.GetNameOfCallingFunction("StrobeDurationSet")}({strobeDurationReg}, supported = {supported}, {info})");
        }

        /// <summary>
        /// Forwards first, then logs the register value read back from the camera.
        /// </summary>
        public void StrobeDurationGet(out ushort strobeDurationReg)
        {
            original.StrobeDurationGet(out strobeDurationReg);
            LogReceiveIf(tsLog.TraceInfo, $"{Utils45.GetNameOfCallingFunction("StrobeDurationGet")}({strobeDurationReg})");
        }

        /// <summary>
        /// The logged register value is the one passed in, because this overload does not read a
        /// value back.
        /// </summary>
        public void StrobeDurationGet(ushort strobeDurationReg, out bool supported,
            out StrobeDurationRegInfo info)
        {
            original.StrobeDurationGet(strobeDurationReg, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose,
                $"{Utils45.GetNameOfCallingFunction("StrobeDurationGet")}({strobeDurationReg}, supported = {supported}, {info})");
        }

        /// <summary>
        /// Logged unconditionally, whatever the switch level, and before forwarding. Every software
        /// trigger therefore appears in the log even with the switch off.
        /// </summary>
        public void SoftwareTriggerPerform()
        {
            LogSend(Utils45.GetNameOfCallingFunction("SoftwareTriggerPerform"));
            original.SoftwareTriggerPerform();
        }

        /// <summary>
        /// Only checks whether software trigger is supported. The line is written at Verbose after
        /// the call.
        /// </summary>
        public void SoftwareTriggerPerform(out bool supported)
        {
            original.SoftwareTriggerPerform(out supported);
            LogReceiveIf(tsLog.TraceVerbose,
                $"{Utils45.GetNameOfCallingFunction("SoftwareTriggerPerform")}(supported = {supported})");
        }

        /// <summary>
        /// Always logged before the write, with the text in single quotes so leading or trailing
        /// blanks remain visible in the log.
        /// </summary>
        public void UserFlashSet(UserFlashBank bank, string text)
        {
            LogSend($"{Utils45.GetNameOfCallingFunction("UserFlashSet")}({bank}, '{text}')");
            original.UserFlashSet(bank, text);
        }

        public void UserFlashSet(UserFlashBank bank, string text, out bool supported, out UserFlashInfo info)
        {
            original.UserFlashSet(bank, text, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose,
                $"{Utils45.GetNameOfCallingFunction("UserFlashSet")}({bank}, '{text}', supported = {supported}, {info})");
        }

        /// <summary>
        /// The text is read back from the given bank and logged in quotes at Info level.
        /// </summary>
        public void UserFlashGet(UserFlashBank bank, out string text)
        {
            original.UserFlashGet(bank, out text);
            LogReceiveIf(tsLog.TraceInfo, $"{Utils45.GetNameOfCallingFunction("UserFlashGet")}({bank}, '{text}')");
        }

        /// <summary>
        /// The text argument is an input here, so the quoted text in the log is what the caller
        /// passed, not what the camera holds.
        /// </summary>
        public void UserFlashGet(UserFlashBank bank, string text, out bool supported, out UserFlashInfo info)
        {
            original.UserFlashGet(bank, text, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose,
                $"{Utils45.GetNameOfCallingFunction("UserFlashGet")}({bank}, '{text}', supported = {supported}, {info})");
        }

        /// <summary>
        /// Forwards first so the value read back can be logged.
        /// </summary>
        public void VerticalBlankingLinesGet(out int verticalBlankingLines)
        {
            original.VerticalBlankingLinesGet(out verticalBlankingLines);
            LogReceiveIf(tsLog.TraceInfo,
                $"{Utils45.GetNameOfCallingFunction("VerticalBlankingLinesGet")}({verticalBlankingLines})");
        }

        /// <summary>
        /// Unlike most supported-flag overloads, this one logs at Info level and records only the
        /// line count, not the flag or info.
        /// </summary>
        public void VerticalBlankingLinesGet(int verticalBlankingLines, out bool supported,
            out VerticalBlankingLinesInfo info)
        {
            original.VerticalBlankingLinesGet(verticalBlankingLines, out supported, out info);
            LogReceiveIf(tsLog.TraceInfo,
                $"{Utils45.GetNameOfCallingFunction("VerticalBlankingLinesGet")}({verticalBlankingLines})");
        }

        public void VerticalBlankingLinesSet(int verticalBlankingLines)
        {
            LogSendIf(tsLog.TraceInfo,
                $"{Utils45.GetNameOfCallingFunction("VerticalBlankingLinesSet")}({verticalBlankingLines})");
            original.VerticalBlankingLinesSet(verticalBlankingLines);
        }

        /// <summary>
        /// Logged at Info level after the call, with the supported flag but without the info
        /// object.
        /// </summary>
        public void VerticalBlankingLinesSet(int verticalBlankingLines, out bool supported,
            out VerticalBlankingLinesInfo info)
        {
            original.VerticalBlankingLinesSet(verticalBlankingLines, out supported, out info);
            LogReceiveIf(tsLog.TraceInfo,
                $"{Utils45.GetNameOfCallingFunction("VerticalBlankingLinesSet")}({verticalBlankingLines}, {supported})");
        }

        /// <summary>
        /// Logged before forwarding, at Info level, with the status named in the text so it is easy
        /// to search.
        /// </summary>
        public void WhiteBalanceStatusSet(bool swbStatus)
        {
            LogSendIf(tsLog.TraceInfo,
                $"{Utils45.GetNameOfCallingFunction("WhiteBalanceStatusSet")}(swbStatus={swbStatus})");
            original.WhiteBalanceStatusSet(swbStatus);
        }

        public void WhiteBalanceStatusSet(bool swbStatus, out bool supported)
        {
            original.WhiteBalanceStatusSet(swbStatus, out supported);
            LogReceiveIf(tsLog.TraceVerbose,
                $"{Utils45.GetNameOfCallingFunction("WhiteBalanceStatusSet")}({swbStatus}, supported = {supported})");
        }

        public void WhiteBalanceStatusGet(out bool swbStatus)
        {
            original.WhiteBalanceStatusGet(out swbStatus);
            LogReceiveIf(tsLog.TraceInfo,
                $"{Utils45.GetNameOfCallingFunction("WhiteBalanceStatusGet")}(swbStatus={swbStatus})");
        }

        public void WhiteBalanceStatusGet(bool swbStatus, out bool supported)
        {
            original.WhiteBalanceStatusGet(swbStatus, out supported);
            LogReceiveIf(tsLog.TraceVerbose,
                $"{Utils45.GetNameOfCallingFunction("WhiteBalanceStatusGet")}({swbStatus}, supported = {supported})");
        }

        /// <summary>
        /// ExtendedToString runs while the message is built, before LogSendIf checks the switch, so
        /// the factors are formatted even when nothing is written.
        /// </summary>
        public void WhiteBalanceFactorsSet(WhiteBalanceFactors wbFactors)
        {
            LogSendIf(tsLog.TraceInfo,
                $"{Utils45.GetNameOfCallingFunction("WhiteBalanceFactorsSet")}({wbFactors.ExtendedToString()})");
            original.WhiteBalanceFactorsSet(wbFactors);
        }

        /// <summary>
        /// Both the input factors and the returned info are formatted with ExtendedToString; the
        /// line is written at Verbose.
        /// </summary>
        public void WhiteBalanceFactorsSet(WhiteBalanceFactors wbFactors, out bool supported,
            out WhiteBalanceFactorsInfo info)
        {
            original.WhiteBalanceFactorsSet(wbFactors, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose,
                $"{Utils45.GetNameOfCallingFunction("WhiteBalanceFactorsSet")}({wbFactors.ExtendedToString()}, supported = {supported}, info = {info.ExtendedToString()})");
        }

        public void WhiteBalanceFactorsGet(out WhiteBalanceFactors wbFactors)
        {
            original.WhiteBalanceFactorsGet(out wbFactors);
            LogReceiveIf(tsLog.TraceInfo,
                $"{Utils45.GetNameOfCallingFunction("WhiteBalanceFactorsGet")}({wbFactors.ExtendedToString()})");
        }

        public void WhiteBalanceFactorsGet(WhiteBalanceFactors wbFactors, out bool supported,
            out WhiteBalanceFactorsInfo info)
        {
            original.WhiteBalanceFactorsGet(wbFactors, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose,
                $"{Utils45.GetNameOfCallingFunction("WhiteBalanceFactorsGet")}({wbFactors.ExtendedToString()}, supported = {supported}, info = {info.ExtendedToString()})");
        }

        /// <summary>
        /// Always logged before forwarding. The unit is written as [MHz] so the byte value reads as
        /// a frequency in the log.
        /// </summary>
        public void PixelClockSet(byte frequencyMhz)
        {
            LogSend($"{Utils45.GetNameOfCallingFunction("PixelClockSet")}({frequencyMhz} [MHz])");
            original.PixelClockSet(frequencyMhz);
        }

        /// <summary>
        /// Logs the returned info's frequency formatted with ExtendedToString, next to the value
        /// passed in.
        /// </summary>
        public void PixelClockSet(byte frequencyMhz, out bool supported, out PixelClockInfo info)
        {
            original.PixelClockSet(frequencyMhz, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose,
                $"{Utils45.GetNameOfCallingFunction("PixelClockSet")}({frequencyMhz} [MHz], supported = {supported}, {info.FrequencyMHz.ExtendedToString()} [MHz])");
        }

        /// <summary>
        /// Always logged, whatever the switch level, after the clock value is read back.
        /// </summary>
        public void PixelClockGet(out byte pixelClock)
        {
            original.PixelClockGet(out pixelClock);
            LogReceive($"{Utils45.GetNameOfCallingFunction("PixelClockGet")}({pixelClock} [MHz])");
        }

        /// <summary>
        /// The returned frequency is marked "(max? =)" in the log text. The value passed in is only
        /// an argument and is not read from the camera.
        /// </summary>
        public void PixelClockGet(byte pixelClock, out bool supported, out PixelClockInfo info)
        {
            original.PixelClockGet(pixelClock, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose,
                $"{Utils45.GetNameOfCallingFunction("PixelClockGet")}({pixelClock} [MHz], supported = {supported}, (max? =) {info.FrequencyMHz.ExtendedToString()} [MHz])");
        }

        /// <summary>
        /// Always logged before forwarding, so a reset that drops the connection still leaves its
        /// send line in the log.
        /// </summary>
        public void ResetCameraPerform()
        {
            LogSend(Utils45.GetNameOfCallingFunction("ResetCameraPerform"));
            original.ResetCameraPerform();
        }

        public void ResetCameraPerform(out bool supported)
        {
            original.ResetCameraPerform(out supported);
            LogReceiveIf(tsLog.TraceVerbose,
                $"{Utils45.GetNameOfCallingFunction("ResetCameraPerform")}(supported = {supported})");
        }

        /// <summary>
        /// The callback delegates are written into the log text as they are formatted by string
        /// interpolation. The line is always written, before the stream starts.
        /// </summary>
        public void StreamStart(VfImageFormat imageFormat, StreamCallbackDelegate imageCallback,
            StreamFrameDroppedCallbackDelegate frameDroppedCallback,
            StreamErrorCallbackDelegate streamErrorCallback)
        {
            LogSend(
                $"{Utils45.GetNameOfCallingFunction("StreamStart")}({imageFormat}, {imageCallback}, {frameDroppedCallback}, {streamErrorCallback})");
            // Pushes buffered trace output to the listeners before the camera starts streaming.
            // The send line is then already written out even if the call does not return.
            Trace.Flush();
            original.StreamStart(imageFormat, imageCallback, frameDroppedCallback, streamErrorCallback);
        }

        /// <summary>
        /// Does not start anything of its own. It forwards the supported check with the callbacks
        /// and logs the format and flag at Verbose.
        /// </summary>
        public void StreamStart(VfImageFormat imageFormat, out bool supported,
            StreamCallbackDelegate imageCallback, StreamFrameDroppedCallbackDelegate frameDroppedCallback,
            StreamErrorCallbackDelegate streamErrorCallback)
        {
            original.StreamStart(imageFormat, out supported, imageCallback, frameDroppedCallback,
                streamErrorCallback);
            LogReceiveIf(tsLog.TraceVerbose,
                $"{Utils45.GetNameOfCallingFunction("StreamStart")}({imageFormat}, supported = {supported})");
        }

        /// <summary>
        /// Always logged, then flushed before forwarding, in the same order as StreamStart.
        /// </summary>
        public void StreamStop()
        {
            LogSend(Utils45.GetNameOfCallingFunction("StreamStop"));
            // Flushing here makes sure the StreamStop line reaches the listeners before the
            // wrapped camera starts stopping the stream.
            Trace.Flush();
            original.StreamStop();
        }

        public void StreamStop(out bool supported)
        {
            original.StreamStop(out supported);
            LogReceiveIf(tsLog.TraceVerbose,
                $"{Utils45.GetNameOfCallingFunction("StreamStop")}(supported = {supported})");
        }

        /// <summary>
        /// Logs the running state the camera reported at Info level.
        /// </summary>
        public void IsStreamRunning(out bool running)
        {
            original.IsStreamRunning(out running);
            LogReceiveIf(tsLog.TraceInfo, $"{Utils45.GetNameOfCallingFunction("IsStreamRunning")}(running = {running})");
        }

        public void IsStreamRunning(bool running, out bool supported)
        {
            original.IsStreamRunning(running, out supported);
            LogReceiveIf(tsLog.TraceVerbose,
                $"{Utils45.GetNameOfCallingFunction("IsStreamRunning")}({running}, supported = {supported})");
        }

        /// <summary>
        /// Logged before the mode is forwarded, so an exception from the camera follows the logged
        /// attempt.
        /// </summary>
        public void TriggerModeSet(TriggerMode triggerMode)
        {
            LogSendIf(tsLog.TraceInfo, $"{Utils45.GetNameOfCallingFunction("TriggerModeSet")}({triggerMode})");
            original.TriggerModeSet(triggerMode);
        }

        public void TriggerModeSet(TriggerMode triggerMode, out bool supported)
        {
            original.TriggerModeSet(triggerMode, out supported);
            LogReceiveIf(tsLog.TraceVerbose,
                $"{Utils45.GetNameOfCallingFunction("TriggerModeSet")}({triggerMode}, supported = {supported})");
        }

        /// <summary>
        /// From here on, several members write a literal method name instead of calling
        /// Utils45.GetNameOfCallingFunction, so their log text has a fixed name.
        /// </summary>
        public void TriggerModeGet(out TriggerMode triggerMode)
        {
            original.TriggerModeGet(out triggerMode);
            LogReceiveIf(tsLog.TraceInfo, $"TriggerModeGet({triggerMode})");
        }

        /// <summary>
        /// The mode in the log is the argument passed in; only the supported flag comes from the
        /// camera.
        /// </summary>
        public void TriggerModeGet(TriggerMode triggerMode, out bool supported)
        {
            original.TriggerModeGet(triggerMode, out supported);
            LogReceiveIf(tsLog.TraceVerbose, $"TriggerModeGet({triggerMode}, supported = {supported})");
        }

        /// <summary>
        /// Logs the trigger input status read back from the camera at Info level.
        /// </summary>
        public void TriggerStatusGet(out IOStatus triggerIn)
        {
            original.TriggerStatusGet(out triggerIn);
            LogReceiveIf(tsLog.TraceInfo, $"TriggerStatusGet({triggerIn})");
        }

        public void TriggerStatusGet(IOStatus triggerIn, out bool supported)
        {
            original.TriggerStatusGet(triggerIn, out supported);
            LogReceiveIf(tsLog.TraceVerbose, $"TriggerStatusGet({triggerIn}, supported = {supported})");
        }

        /// <summary>
        /// Logged before forwarding at Info level. The parameter name triggerIn holds a TriggerType
        /// here.
        /// </summary>
        public void TriggerTypeSet(TriggerType triggerIn)
        {
            LogSendIf(tsLog.TraceInfo, $"TriggerTypeSet({triggerIn})");
            original.TriggerTypeSet(triggerIn);
        }

        public void TriggerTypeSet(TriggerType triggerIn, out bool supported)
        {
            original.TriggerTypeSet(triggerIn, out supported);
            LogReceiveIf(tsLog.TraceVerbose, $"TriggerTypeSet({triggerIn}, supported = {supported})");
        }

        public void TriggerTypeGet(out TriggerType triggerIn)
        {
            original.TriggerTypeGet(out triggerIn);
            LogReceiveIf(tsLog.TraceInfo, $"TriggerTypeGet({triggerIn})");
        }

        public void TriggerTypeGet(TriggerType triggerIn, out bool supported)
        {
            original.TriggerTypeGet(triggerIn, out supported);
            LogReceiveIf(tsLog.TraceVerbose, $"TriggerTypeGet({triggerIn}, supported = {supported})");
        }

        /// <summary>
        /// Send line at Info before the delay register is forwarded.
        /// </summary>
        public void TriggerDelaySet(ushort triggerDelayReg)
        {
            LogSendIf(tsLog.TraceInfo, $"TriggerDelaySet({triggerDelayReg})");
            original.TriggerDelaySet(triggerDelayReg);
        }

        public void TriggerDelaySet(ushort triggerDelayReg, out bool supported,
            out TriggerDelayRegInfo info)
        {
            original.TriggerDelaySet(triggerDelayReg, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose,
                $"{Utils45.GetNameOfCallingFunction("TriggerDelaySet")}({triggerDelayReg}, supported = {supported}, {info})");
        }

        /// <summary>
        /// The register value is read back first and then logged.
        /// </summary>
        public void TriggerDelayGet(out ushort triggerDelayReg)
        {
            original.TriggerDelayGet(out triggerDelayReg);
            LogReceiveIf(tsLog.TraceInfo, $"TriggerDelayGet({triggerDelayReg})");
        }

        public void TriggerDelayGet(ushort triggerDelayReg, out bool supported, out TriggerDelayRegInfo info)
        {
            original.TriggerDelayGet(triggerDelayReg, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose, $"TriggerDelayGet({triggerDelayReg}, supported = {supported}, {info})");
        }

        /// <summary>
        /// Same order as the other plain setters: log at Info, then forward.
        /// </summary>
        public void StrobeDelaySet(ushort strobeDelayReg)
        {
            LogSendIf(tsLog.TraceInfo, $"StrobeDelaySet({strobeDelayReg})");
            original.StrobeDelaySet(strobeDelayReg);
        }

        public void StrobeDelaySet(ushort strobeDelayReg, out bool supported, out StrobeDelayRegInfo info)
        {
            original.StrobeDelaySet(strobeDelayReg, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose,
                $"StrobeDelaySet({strobeDelayReg}, supported = {supported}, {info})");
        }

        /// <summary>
        /// Register-based query overload. It logs the value passed as "regValue =" with the
        /// returned flag and info at Verbose.
        /// </summary>
        public void IntegrationTimeGet(int integrationRegValue, out bool supported,
            out IntegrationTimeRegInfo info)
        {
            original.IntegrationTimeGet(integrationRegValue, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose,
                $"{Utils45.GetNameOfCallingFunction("IntegrationTimeGet")}(regValue = {integrationRegValue}, supported = {supported}, {info})");
        }

        /// <summary>
        /// FormattableString.Invariant formats the double with the invariant culture, so the
        /// decimal separator does not depend on the machine's locale. F0 rounds to whole units, so
        /// 1234.6 is logged as "1235 [µs]".
        /// </summary>
        public void IntegrationTimeSet(double integrationTimeFactor)
        {
            LogSendIf(tsLog.TraceInfo,
                FormattableString.Invariant($"{Utils45.GetNameOfCallingFunction("IntegrationTimeSet")}({integrationTimeFactor:F0} [µs])"));
            original.IntegrationTimeSet(integrationTimeFactor);
        }

        /// <summary>
        /// This overload logs the double without F0, so a value such as 1234.6 appears in full as
        /// "1234.6 [µs]".
        /// </summary>
        public void IntegrationTimeSet(double integrationTimeFactor, out bool supported)
        {
            original.IntegrationTimeSet(integrationTimeFactor, out supported);
            LogReceiveIf(tsLog.TraceVerbose,
                FormattableString.Invariant($"{Utils45.GetNameOfCallingFunction("IntegrationTimeSet")}({integrationTimeFactor} [µs], supported = {supported})"));
        }

        /// <summary>
        /// Reads the time back and logs it rounded to whole units with F0 in the invariant culture.
        /// </summary>
        public void IntegrationTimeGet(out double integrationTimeFactorUsec)
        {
            original.IntegrationTimeGet(out integrationTimeFactorUsec);
            LogReceiveIf(tsLog.TraceInfo,
                FormattableString.Invariant($"{Utils45.GetNameOfCallingFunction("IntegrationTimeGet")}({integrationTimeFactorUsec:F0} [µs])"));
        }

        /// <summary>
        /// The time is logged unrounded, and only the supported flag comes from the camera.
        /// </summary>
        public void IntegrationTimeGet(double integrationTimeFactorUsec, out bool supported)
        {
            original.IntegrationTimeGet(integrationTimeFactorUsec, out supported);
            LogReceiveIf(tsLog.TraceVerbose,
                FormattableString.Invariant($"{Utils45.GetNameOfCallingFunction("IntegrationTimeGet")}({integrationTimeFactorUsec} [µs], supported = {supported})"));
        }

        /// <summary>
        /// Logged at Info before forwarding. The name is not quoted here, while CameraNameGet
        /// quotes it.
        /// </summary>
        public void CameraNameSet(string cameraName)
        {
            LogSendIf(tsLog.TraceInfo, $"{Utils45.GetNameOfCallingFunction("CameraNameSet")}({cameraName})");
            original.CameraNameSet(cameraName);
        }

        public void CameraNameSet(string cameraName, out bool supported, out CameraNameInfo nameInfo)
        {
            original.CameraNameSet(cameraName, out supported, out nameInfo);
            LogReceiveIf(tsLog.TraceVerbose,
                $"{Utils45.GetNameOfCallingFunction("CameraNameSet")}({cameraName}, supported = {supported}, {nameInfo})");
        }

        /// <summary>
        /// Always logged after reading, with the name in quotes so an empty name shows as ''.
        /// </summary>
        public void CameraNameGet(out string cameraName)
        {
            original.CameraNameGet(out cameraName);
            LogReceive(
                $"{Utils45.GetNameOfCallingFunction("CameraNameGet")}('{cameraName}')");
        }

        /// <summary>
        /// The info object is also wrapped in quotes in the log text; only the flag and info come
        /// from the camera.
        /// </summary>
        public void CameraNameGet(string cameraName, out bool supported, out CameraNameInfo nameInfo)
        {
            original.CameraNameGet(cameraName, out supported, out nameInfo);
            LogReceiveIf(tsLog.TraceVerbose,
                $"CameraNameGet('{cameraName}', supported = {supported}, '{nameInfo}')");
        }


        /// <summary>
        /// Logs the firmware string read back, quoted, at Info level.
        /// </summary>
        public void CameraInfoFirmwareVersionGet(out string cameraFirmwareVersion)
        {
            original.CameraInfoFirmwareVersionGet(out cameraFirmwareVersion);
            LogReceiveIf(tsLog.TraceInfo, $"CameraInfoFirmwareVersionGet('{cameraFirmwareVersion}')");
        }

        public void CameraInfoFirmwareVersionGet(string cameraFirmwareVersion, out bool supported)
        {
            original.CameraInfoFirmwareVersionGet(cameraFirmwareVersion, out supported);
            LogReceiveIf(tsLog.TraceVerbose,
                $"CameraInfoFirmwareVersionGet('{cameraFirmwareVersion}', supported = {supported})");
        }

        /// <summary>
        /// Always logged, whatever the switch level, with the serial number in quotes.
        /// </summary>
        public void CameraInfoSerialNumberGet(out string cameraSerialNumber)
        {
            original.CameraInfoSerialNumberGet(out cameraSerialNumber);
            LogReceive($"CameraInfoSerialNumberGet('{cameraSerialNumber}')");
        }

        public void CameraInfoSerialNumberGet(string cameraSerialNumber, out bool supported)
        {
            original.CameraInfoSerialNumberGet(cameraSerialNumber, out supported);
            LogReceiveIf(tsLog.TraceVerbose,
                $"CameraInfoSerialNumberGet('{cameraSerialNumber}', supported = {supported})");
        }

        /// <summary>
        /// Logged at Info level without quotes, unlike the firmware and serial number lines.
        /// </summary>
        public void CameraInfoHardwareVersionGet(out string cameraHardwareVersion)
        {
            original.CameraInfoHardwareVersionGet(out cameraHardwareVersion);
            LogReceiveIf(tsLog.TraceInfo,
                $"CameraInfoHardwareVersionGet({cameraHardwareVersion})");
        }

        public void CameraInfoHardwareVersionGet(string cameraHardwareVersion, out bool supported)
        {
            original.CameraInfoHardwareVersionGet(cameraHardwareVersion, out supported);
            LogReceiveIf(tsLog.TraceVerbose,
                $"CameraInfoHardwareVersionGet({cameraHardwareVersion}, supported = {supported})");
        }

        /// <summary>
        /// Always logged after the type is read. There is no supported-flag overload for this
        /// query.
        /// </summary>
        public void CameraInfoCameraTypeGet(out string cameraType)
        {
            original.CameraInfoCameraTypeGet(out cameraType);
            LogReceive($"CameraInfoCameraTypeGet({cameraType})");
        }

        /// <summary>
        /// This setter writes its line before forwarding, like the other setters, but uses the
        /// receive marker '&lt;' at Info level.
        /// </summary>
        public void LedModeSet(LedTarget ledTarget, LedMode led1, LedMode led2, LedMode led3, LedMode led4)
        {
            LogReceiveIf(tsLog.TraceInfo, $"LedModeSet({ledTarget}, {led1}, {led2}, {led3}, {led4})");
            original.LedModeSet(ledTarget, led1, led2, led3, led4);
        }

        public void LedModeSet(LedTarget ledTarget, LedMode led1, LedMode led2, LedMode led3, LedMode led4,
            out bool supported)
        {
            original.LedModeSet(ledTarget, led1, led2, led3, led4, out supported);
            LogReceiveIf(tsLog.TraceVerbose,
                $"LedModeSet({ledTarget}, {led1}, {led2}, {led3}, {led4}, supported = {supported})");
        }

        /// <summary>
        /// All four LED modes are read back first and logged in order, after the target.
        /// </summary>
        public void LedModeGet(LedTarget ledTarget, out LedMode led1, out LedMode led2, out LedMode led3,
            out LedMode led4)
        {
            original.LedModeGet(ledTarget, out led1, out led2, out led3, out led4);
            LogReceiveIf(tsLog.TraceInfo, $"LedModeGet({ledTarget}, {led1}, {led2}, {led3}, {led4})");
        }

        public void LedModeGet(LedTarget ledTarget, LedMode led1, LedMode led2, LedMode led3, LedMode led4,
            out bool supported)
        {
            original.LedModeGet(ledTarget, led1, led2, led3, led4, out supported);
            LogReceiveIf(tsLog.TraceVerbose,
                $"LedModeGet({ledTarget}, {led1}, {led2}, {led3}, {led4}, supported = {supported})");
        }

        /// <summary>
        /// Logs target, blink channel and prescaler byte at Info before forwarding.
        /// </summary>
        public void LedPrescalerSet(LedTarget ledTarget, LedMode blinkChannel, byte prescalerValue)
        {
            LogSendIf(tsLog.TraceInfo, $"LedPrescalerSet({ledTarget}, {blinkChannel}, {prescalerValue})");
            original.LedPrescalerSet(ledTarget, blinkChannel, prescalerValue);
        }

        public void LedPrescalerSet(LedTarget ledTarget, LedMode blinkChannel, byte prescalerValue,
            out bool supported, out LedPrescalerInfo info)
        {
            original.LedPrescalerSet(ledTarget, blinkChannel, prescalerValue, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose,
                $"LedPrescalerSet({ledTarget}, {blinkChannel}, {prescalerValue}, supported = {supported}, {info})");
        }

        /// <summary>
        /// The prescaler byte is read back for the given target and channel, then logged.
        /// </summary>
        public void LedPrescalerGet(LedTarget ledTarget, LedMode blinkChannel, out byte prescalerValue)
        {
            original.LedPrescalerGet(ledTarget, blinkChannel, out prescalerValue);
            LogReceiveIf(tsLog.TraceInfo,
                $"LedPrescalerGet({ledTarget}, {blinkChannel}, {prescalerValue})");
        }

        public void LedPrescalerGet(LedTarget ledTarget, LedMode blinkChannel, byte prescalerValue,
            out bool supported, out LedPrescalerInfo info)
        {
            original.LedPrescalerGet(ledTarget, blinkChannel, prescalerValue, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose,
                $"LedPrescalerGet({ledTarget}, {blinkChannel}, {prescalerValue}, supported = {supported}, {info})");
        }

        /// <summary>
        /// Send line at Info before the PWM value is forwarded.
        /// </summary>
        public void LedPwmSet(LedTarget ledTarget, LedMode blinkChannel, byte pwmValue)
        {
            LogSendIf(tsLog.TraceInfo, $"LedPwmSet({ledTarget}, {blinkChannel}, {pwmValue})");
            original.LedPwmSet(ledTarget, blinkChannel, pwmValue);
        }

        public void LedPwmSet(LedTarget ledTarget, LedMode blinkChannel, byte pwmValue, out bool supported,
            out LedPWMInfo info)
        {
            original.LedPwmSet(ledTarget, blinkChannel, pwmValue, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose,
                $"LedPwmSet({ledTarget}, {blinkChannel}, {pwmValue}, supported = {supported}, {info})");
        }

        /// <summary>
        /// Reads the PWM byte back first, then logs it at Info.
        /// </summary>
        public void LedPwmGet(LedTarget ledTarget, LedMode blinkChannel, out byte pwmValue)
        {
            original.LedPwmGet(ledTarget, blinkChannel, out pwmValue);
            LogReceiveIf(tsLog.TraceInfo, $"LedPwmGet({ledTarget}, {blinkChannel}, {pwmValue})");
        }

        public void LedPwmGet(LedTarget ledTarget, LedMode blinkChannel, byte pwmValue, out bool supported,
            out LedPWMInfo info)
        {
            original.LedPwmGet(ledTarget, blinkChannel, pwmValue, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose,
                $"LedPwmGet({ledTarget}, {blinkChannel}, {pwmValue}, supported = {supported}, {info})");
        }

        /// <summary>
        /// Logs both output states at Info level before forwarding.
        /// </summary>
        public void CameraGPIOSet(IOStatus out1, IOStatus out2)
        {
            LogSendIf(tsLog.TraceInfo, $"CameraGPIOSet({out1}, {out2})");
            original.CameraGPIOSet(out1, out2);
        }

        public void CameraGPIOSet(IOStatus out1, IOStatus out2, out bool supported)
        {
            original.CameraGPIOSet(out1, out2, out supported);
            LogReceiveIf(tsLog.TraceVerbose, $"CameraGPIOSet({out1}, {out2}, supported = {supported})");
        }

        /// <summary>
        /// The Rectangle is logged through its own formatting, which includes position and size,
        /// before the ROI is forwarded.
        /// </summary>
        public void ImageRoiSet(Rectangle imageRoi)
        {
            LogSendIf(tsLog.TraceInfo, $"ImageRoiSet({imageRoi})");
            original.ImageRoiSet(imageRoi);
        }

        public void ImageRoiSet(Rectangle imageRoi, out bool supported, out ImageRoiInfo info)
        {
            original.ImageRoiSet(imageRoi, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose, $"ImageRoiSet({imageRoi}, supported = {supported}, {info})");
        }

        /// <summary>
        /// The subsampling overload always logs before forwarding, while the plain ROI overload
        /// logs only at Info.
        /// </summary>
        public void ImageRoiSet(Rectangle imageRoi, SubsamplingMode sMode, SkipFactor xSkipFactor,
            SkipFactor ySkipFactor)
        {
            LogSend($"ImageRoiSet({imageRoi}, {sMode}, {xSkipFactor}, {ySkipFactor})");
            original.ImageRoiSet(imageRoi, sMode, xSkipFactor, ySkipFactor);
        }

        /// <summary>
        /// Logs ROI, subsampling mode, both skip factors, flag and extended info at Verbose after
        /// the call.
        /// </summary>
        public void ImageRoiSet(Rectangle imageRoi, SubsamplingMode sMode, SkipFactor xSkipFactor,
            SkipFactor ySkipFactor, out bool supported, out ImageRoiInfoExt info)
        {
            original.ImageRoiSet(imageRoi, sMode, xSkipFactor, ySkipFactor, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose,
                $"ImageRoiSet({imageRoi}, {sMode}, {xSkipFactor}, {ySkipFactor}, supported = {supported}, {info})");
        }

        /// <summary>
        /// The ROI read back is logged at Info level.
        /// </summary>
        public void ImageRoiGet(out Rectangle imageRoi)
        {
            original.ImageRoiGet(out imageRoi);
            LogReceiveIf(tsLog.TraceInfo, $"ImageRoiGet({imageRoi})");
        }

        public void ImageRoiGet(Rectangle imageRoi, out bool supported, out ImageRoiInfo info)
        {
            original.ImageRoiGet(imageRoi, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose, $"ImageRoiGet({imageRoi}, supported = {supported}, {info})");
        }

        /// <summary>
        /// Always logged after reading all four out values: ROI, subsampling mode and both skip
        /// factors.
        /// </summary>
        public void ImageRoiGet(out Rectangle imageRoi, out SubsamplingMode sMode, out SkipFactor xSkipFactor,
            out SkipFactor ySkipFactor)
        {
            original.ImageRoiGet(out imageRoi, out sMode, out xSkipFactor, out ySkipFactor);
            LogReceive($"ImageRoiGet({imageRoi}, {sMode}, {xSkipFactor}, {ySkipFactor})");
        }

        public void ImageRoiGet(Rectangle imageRoi, SubsamplingMode sMode, SkipFactor xSkipFactor,
            SkipFactor ySkipFactor, out bool supported, out ImageRoiInfoExt info)
        {
            original.ImageRoiGet(imageRoi, sMode, xSkipFactor, ySkipFactor, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose,
                $"ImageRoiGet({imageRoi}, {sMode}, {xSkipFactor}, {ySkipFactor}, supported = {supported}, {info})");
        }

        /// <summary>
        /// Forwards and logs the preset array at Info level, inserted into the text by string
        /// interpolation.
        /// </summary>
        public void ImageRoiPresetsGet(out ImageRoiPresets[] preset)
        {
            original.ImageRoiPresetsGet(out preset);
            LogReceiveIf(tsLog.TraceInfo, $"ImageRoiPresetsGet({preset})");
        }

        /// <summary>
        /// Logs the flip mode at Info before forwarding.
        /// </summary>
        public void FlipImageSet(FlipMode flipMode)
        {
            LogSendIf(tsLog.TraceInfo, $"FlipImageSet({flipMode})");
            original.FlipImageSet(flipMode);
        }

        public void FlipImageSet(FlipMode flipMode, out bool supported)
        {
            original.FlipImageSet(flipMode, out supported);
            LogReceiveIf(tsLog.TraceVerbose, $"FlipImageSet({flipMode}, supported={supported})");
        }

        public void FlipImageGet(out FlipMode flipMode)
        {
            original.FlipImageGet(out flipMode);
            LogReceiveIf(tsLog.TraceInfo, $"FlipImageGet({flipMode})");
        }

        public void FlipImageGet(FlipMode flipMode, out bool supported)
        {
            original.FlipImageGet(flipMode, out supported);
            LogReceiveIf(tsLog.TraceVerbose,
                $"FlipImageGet({flipMode}, supported = {supported})");
        }

        /// <summary>
        /// Always logged, with the double written in the invariant culture so 1.5 appears as "1.5"
        /// on every locale.
        /// </summary>
        public void GainSet(Gain analogGain, double gainFactor)
        {
            LogSend(FormattableString.Invariant($"GainSet({analogGain}, {gainFactor})"));
            original.GainSet(analogGain, gainFactor);
        }

        /// <summary>
        /// Verbose line after the call; the invariant culture keeps the gain factor in the same
        /// format as the plain setter.
        /// </summary>
        public void GainSet(Gain analogGain, double gainFactor, out bool supported, out GainInfo info)
        {
            original.GainSet(analogGain, gainFactor, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose,
                FormattableString.Invariant($"GainSet({analogGain}, {gainFactor}, supported = {supported}, {info})"));
        }

        /// <summary>
        /// Reads the factor back first, then logs it at Info in the invariant culture.
        /// </summary>
        public void GainGet(Gain analogGain, out double gainFactor)
        {
            original.GainGet(analogGain, out gainFactor);
            LogReceiveIf(tsLog.TraceInfo, FormattableString.Invariant($"GainGet({analogGain}, {gainFactor})"));
        }

        public void GainGet(Gain analogGain, double gainFactor, out bool supported, out GainInfo info)
        {
            original.GainGet(analogGain, gainFactor, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose,
                FormattableString.Invariant($"GainGet({analogGain}, {gainFactor}, supported = {supported}, info = {info})"));
        }

        /// <summary>
        /// Register-value overload. C# picks it over the double overload when the second argument
        /// is an int, and the log marks it with "regValue =" so the two can be told apart.
        /// </summary>
        public void GainSet(Gain analogGain, int gainRegValue)
        {
            LogSendIf(tsLog.TraceInfo, $"GainSet({analogGain}, regValue = {gainRegValue})");
            original.GainSet(analogGain, gainRegValue);
        }

        /// <summary>
        /// Logs the register value, flag and register info at Verbose after the call.
        /// </summary>
        public void GainSet(Gain analogGain, int gainRegValue, out bool supported, out GainRegInfo info)
        {
            original.GainSet(analogGain, gainRegValue, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose,
                $"GainSet({analogGain}, regValue = {gainRegValue}, supported = {supported}, info = {info})");
        }

        /// <summary>
        /// Reads the raw register value back first, then logs it at Info.
        /// </summary>
        public void GainGet(Gain analogGain, out int gainRegValue)
        {
            original.GainGet(analogGain, out gainRegValue);
            LogReceiveIf(tsLog.TraceInfo, $"GainGet({analogGain}, regValue = {gainRegValue})");
        }

        public void GainGet(Gain analogGain, int gainRegValue, out bool supported, out GainRegInfo info)
        {
            original.GainGet(analogGain, gainRegValue, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose,
                $"GainGet({analogGain}, regValue = {gainRegValue}, supported = {supported}, info = {info})");
        }

        /// <summary>
        /// The image is fetched first, then its ImageFormat is logged next to the requested format,
        /// so the log shows whether the camera returned a different format.
        /// </summary>
        public void ImageGet(VfImageFormat imageFormat, out VfImage vfImage)
        {
            original.ImageGet(imageFormat, out vfImage);
            LogReceiveIf(tsLog.TraceInfo,
                $"{Utils45.GetNameOfCallingFunction("ImageGet")}(imageFormat = {imageFormat}, out vfImage.ImageFormat = {vfImage.ImageFormat})");
        }

        /// <summary>
        /// Logs only the requested format and flag at Verbose; the image object appears as the
        /// literal word "vfImage".
        /// </summary>
        public void ImageGet(VfImageFormat imageFormat, VfImage vfImage, out bool supported)
        {
            original.ImageGet(imageFormat, vfImage, out supported);
            LogReceiveIf(tsLog.TraceVerbose,
                $"{Utils45.GetNameOfCallingFunction("ImageGet")}(imageFormat = {imageFormat}, vfImage, supported = {supported})");
        }

        /// <summary>
        /// The register overload of IntegrationTimeSet always logs before forwarding, while the
        /// microsecond overload logs only at Info.
        /// </summary>
        public void IntegrationTimeSet(int integrationRegValue)
        {
            LogSend($"{Utils45.GetNameOfCallingFunction("IntegrationTimeSet")}(regValue = {integrationRegValue})");
            original.IntegrationTimeSet(integrationRegValue);
        }

        /// <summary>
        /// Logs the register value, flag and info at Verbose after the call.
        /// </summary>
        public void IntegrationTimeSet(int integrationRegValue, out bool supported,
            out IntegrationTimeRegInfo info)
        {
            original.IntegrationTimeSet(integrationRegValue, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose,
                $"{Utils45.GetNameOfCallingFunction("IntegrationTimeSet")}(regValue = {integrationRegValue}, supported = {supported}, info = {info})");
        }

        /// <summary>
        /// Reads the integration register back first, then logs it with "regValue =" at Info.
        /// </summary>
        public void IntegrationTimeGet(out int integrationRegValue)
        {
            original.IntegrationTimeGet(out integrationRegValue);
            LogReceiveIf(tsLog.TraceInfo,
                $"{Utils45.GetNameOfCallingFunction("IntegrationTimeGet")}(regValue = {integrationRegValue})");
        }

        /// <summary>
        /// Forwarded directly with no log line, so reads of this property do not appear in the
        /// trace.
        /// </summary>
        public OperationDeviceInfo DataProcessingTarget => original.DataProcessingTarget;

        /// <summary>
        /// Logs the id the camera returned at Info level.
        /// </summary>
        public void CamIdGet(out int camId)
        {
            original.CamIdGet(out camId);
            LogReceiveIf(tsLog.TraceInfo, $"CamIdGet({camId})");
        }

        /// <summary>
        /// Logs both targets at Info before forwarding.
        /// </summary>
        public void AutoBrightnessControlSet(Target aecTarget, Target agcTarget)
        {
            LogSendIf(tsLog.TraceInfo, $"AutoBrightnessControlSet(aecTarget = {aecTarget}, agcTarget = {agcTarget})");
            original.AutoBrightnessControlSet(aecTarget, agcTarget);
        }

        public void AutoBrightnessControlSet(Target aecTarget, Target agcTarget, out bool supported)
        {
            original.AutoBrightnessControlSet(aecTarget, agcTarget, out supported);
            LogReceiveIf(tsLog.TraceVerbose,
                $"AutoBrightnessControlSet(aecTarget = {aecTarget}, agcTarget = {agcTarget}, supported = {supported})");
        }

        /// <summary>
        /// Reads both targets back, then logs them together at Info.
        /// </summary>
        public void AutoBrightnessControlGet(out Target aecTarget, out Target agcTarget)
        {
            original.AutoBrightnessControlGet(out aecTarget, out agcTarget);
            LogReceiveIf(tsLog.TraceInfo,
                $"AutoBrightnessControlGet(aecTarget = {aecTarget}, agcTarget = {agcTarget})");
        }

        /// <summary>
        /// This supported-flag query logs at Info level rather than Verbose.
        /// </summary>
        public void AutoBrightnessControlGet(Target aecTarget, Target agcTarget, out bool supported)
        {
            original.AutoBrightnessControlGet(aecTarget, agcTarget, out supported);
            LogReceiveIf(tsLog.TraceInfo,
                $"AutoBrightnessControlGet(aecTarget = {aecTarget}, agcTarget = {agcTarget}, supported = {supported})");
        }

        /// <summary>
        /// Logs the measurement rectangle at Info before forwarding.
        /// </summary>
        public void AutoBrightnessRoiSet(Rectangle messRoi)
        {
            LogSendIf(tsLog.TraceInfo, $"AutoBrightnessRoiSet({messRoi})");
            original.AutoBrightnessRoiSet(messRoi);
        }

        public void AutoBrightnessRoiSet(Rectangle messRoi, out bool supported, out AutoBrightnessRoiInfo info)
        {
            original.AutoBrightnessRoiSet(messRoi, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose,
                $"AutoBrightnessRoiSet({messRoi}, supported = {supported}, {info})");
        }

        /// <summary>
        /// Reads the measurement rectangle back first, then logs it at Info.
        /// </summary>
        public void AutoBrightnessRoiGet(out Rectangle messRoi)
        {
            original.AutoBrightnessRoiGet(out messRoi);
            LogReceiveIf(tsLog.TraceInfo, $"AutoBrightnessRoiGet({messRoi})");
        }

        public void AutoBrightnessRoiGet(Rectangle messRoi, out bool supported, out AutoBrightnessRoiInfo info)
        {
            original.AutoBrightnessRoiGet(messRoi, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose,
                $"AutoBrightnessRoiGet({messRoi}, supported = {supported}, {info})");
        }

        /// <summary>
        /// Always logged, formatted with two decimals in the invariant culture, so 0.5 is written
        /// as "0.50".
        /// </summary>
        public void AutoBrightnessTargetBrightnessSet(double targetBrightness)
        {
            LogSend(FormattableString.Invariant($"{Utils45.GetNameOfCallingFunction("AutoBrightnessTargetBrightnessSet")}({targetBrightness:F2})"));
            original.AutoBrightnessTargetBrightnessSet(targetBrightness);
        }

        public void AutoBrightnessTargetBrightnessSet(double targetBrightness, out bool supported,
            out AutoBrightnessTargetBrightnessInfo info)
        {
            original.AutoBrightnessTargetBrightnessSet(targetBrightness, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose,
                FormattableString.Invariant($"{Utils45.GetNameOfCallingFunction("AutoBrightnessTargetBrightnessSet")}({targetBrightness:F2}, supported = {supported}, {info})"));
        }

        /// <summary>
        /// Reads the target brightness back and logs it with two decimals, for example 0.456 as
        /// "0.46".
        /// </summary>
        public void AutoBrightnessTargetBrightnessGet(out double targetBrightness)
        {
            original.AutoBrightnessTargetBrightnessGet(out targetBrightness);
            LogReceiveIf(tsLog.TraceInfo,
                FormattableString.Invariant($"{Utils45.GetNameOfCallingFunction("AutoBrightnessTargetBrightnessGet")}({targetBrightness:F2})"));
        }

        public void AutoBrightnessTargetBrightnessGet(double targetBrightness, out bool supported,
            out AutoBrightnessTargetBrightnessInfo info)
        {
            original.AutoBrightnessTargetBrightnessGet(targetBrightness, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose,
                FormattableString.Invariant($"{Utils45.GetNameOfCallingFunction("AutoBrightnessTargetBrightnessGet")}({targetBrightness:F2}, supported = {supported}, {info})"));
        }

        /// <summary>
        /// Logged at Info before forwarding, with two decimals in the invariant culture.
        /// </summary>
        public void AutoBrightnessSpeedFactorSet(double speedFactor)
        {
            LogSendIf(tsLog.TraceInfo,
                FormattableString.Invariant($"{Utils45.GetNameOfCallingFunction("AutoBrightnessSpeedFactorSet")}({speedFactor:F2})"));
            original.AutoBrightnessSpeedFactorSet(speedFactor);
        }

        public void AutoBrightnessSpeedFactorSet(double speedFactor, out bool supported,
            out AutoBrightnessSpeedFactorInfo info)
        {
            original.AutoBrightnessSpeedFactorSet(speedFactor, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose,
                FormattableString.Invariant($"{Utils45.GetNameOfCallingFunction("AutoBrightnessSpeedFactorSet")}({speedFactor:F2}, supported = {supported}, {info})"));
        }

        /// <summary>
        /// The speed factor is read back first, then logged with two decimals.
        /// </summary>
        public void AutoBrightnessSpeedFactorGet(out double speedFactor)
        {
            original.AutoBrightnessSpeedFactorGet(out speedFactor);
            LogReceiveIf(tsLog.TraceInfo,
                FormattableString.Invariant($"{Utils45.GetNameOfCallingFunction("AutoBrightnessSpeedFactorGet")}({speedFactor:F2})"));
        }

        public void AutoBrightnessSpeedFactorGet(double speedFactor, out bool supported,
            out AutoBrightnessSpeedFactorInfo info)
        {
            original.AutoBrightnessSpeedFactorGet(speedFactor, out supported, out info);
            LogReceiveIf(tsLog.TraceVerbose,
                FormattableString.Invariant($"{Utils45.GetNameOfCallingFunction("AutoBrightnessSpeedFactorGet")}({speedFactor:F2}, supported = {supported}, {info})"));
        }

        /// <summary>
        /// Always logged before forwarding, so switching auto brightness on or off is recorded at
        /// every switch level.
        /// </summary>
        public void AutoBrightnessEnableSet(bool enable)
        {
            LogSend($"{Utils45.GetNameOfCallingFunction("AutoBrightnessEnableSet")}({enable})");
            original.AutoBrightnessEnableSet(enable);
        }

        public void AutoBrightnessEnableSet(bool enable, out bool supported)
        {
            original.AutoBrightnessEnableSet(enable, out supported);
            LogReceiveIf(tsLog.TraceVerbose,
                $"{Utils45.GetNameOfCallingFunction("AutoBrightnessEnableSet")}({enable}, supported =  {supported})");
        }

        /// <summary>
        /// Reads the enable state back first, then logs it at Info.
        /// </summary>
        public void AutoBrightnessEnableGet(out bool enable)
        {
            original.AutoBrightnessEnableGet(out enable);
            LogReceiveIf(tsLog.TraceInfo, $"{Utils45.GetNameOfCallingFunction("AutoBrightnessEnableGet")}({enable})");
        }

        public void AutoBrightnessEnableGet(bool enable, out bool supported)
        {
            original.AutoBrightnessEnableGet(enable, out supported);
            LogReceiveIf(tsLog.TraceVerbose,
                $"{Utils45.GetNameOfCallingFunction("AutoBrightnessEnableGet")}({enable}, supported = {supported})");
        }

        /// <summary>
        /// Logs the transfer mode at Info before it is forwarded.
        /// </summary>
        public void AsynchronousImageTransferSet(bool asyncMode)
        {
            LogSendIf(tsLog.TraceInfo, $"AsynchronousImageTransferSet({asyncMode})");
            original.AsynchronousImageTransferSet(asyncMode);
        }

        public void AsynchronousImageTransferSet(bool asyncMode, out bool supported)
        {
            original.AsynchronousImageTransferSet(asyncMode, out supported);
            LogReceiveIf(tsLog.TraceVerbose,
                $"AsynchronousImageTransferSet({asyncMode}, supported = {supported})");
        }

        /// <summary>
        /// Reads the mode back from the camera, then logs it at Info.
        /// </summary>
        public void AsynchronousImageTransferGet(out bool asyncMode)
        {
            original.AsynchronousImageTransferGet(out asyncMode);
            LogReceiveIf(tsLog.TraceInfo, $"AsynchronousImageTransferGet({asyncMode})");
        }

        public void AsynchronousImageTransferGet(bool asyncMode, out bool supported)
        {
            original.AsynchronousImageTransferGet(asyncMode, out supported);
            LogReceiveIf(tsLog.TraceVerbose,
                $"AsynchronousImageTransferGet({asyncMode}, supported = {supported})");
        }

        /// <summary>
        /// Reads all four GPIO states in a single forwarded call, then logs them in order: in1,
        /// in2, out1, out2.
        /// </summary>
        public void CameraGPIOGet(out IOStatus in1, out IOStatus in2, out IOStatus out1, out IOStatus out2)
        {
            original.CameraGPIOGet(out in1, out in2, out out1, out out2);
            LogReceiveIf(tsLog.TraceInfo,
                $"CameraGPIOGet({in1}, {in2}, {out1}, {out2})");
        }

        /// <summary>
        /// The four states in the log are the arguments passed in; only the supported flag comes
        /// from the camera.
        /// </summary>
        public void CameraGPIOGet(IOStatus in1, IOStatus in2, IOStatus out1, IOStatus out2, out bool supported)
        {
            original.CameraGPIOGet(in1, in2, out1, out2, out supported);
            LogReceiveIf(tsLog.TraceVerbose,
                $"CameraGPIOGet({in1}, {in2}, {out1}, {out2}, supported = {supported})");
        }


        /// <summary>
        /// Writes through Trace.WriteLine to all configured trace listeners. A result line looks
        /// like "&lt;timestamp&gt; &lt; Vfu1.CamIdGet(3)", where '&lt;' marks data coming back from
        /// the camera.
        /// </summary>
        void LogReceive(string msg)
        {
            Trace.WriteLine($"{Utils.Timestamp} < {prefix}{msg}");
        }

        /// <summary>
        /// Same layout as LogReceive, but '&gt;' marks a command going to the camera.
        /// </summary>
        void LogSend(string msg)
        {
            Trace.WriteLine($"{Utils.Timestamp} > {prefix}{msg}");
        }

        /// <summary>
        /// The message has already been built by the caller before this check runs, so a false flag
        /// only skips the write, not the formatting.
        /// </summary>
        void LogReceiveIf(bool log, string msg)
        {
            if (log)
                LogReceive(msg);
        }

        /// <summary>
        /// Gate for send lines. The callers pass tsLog.TraceInfo or tsLog.TraceVerbose as the flag.
        /// </summary>
        void LogSendIf(bool log, string msg)
        {
            if (log)
                LogSend(msg);
        }

        /// <summary>
        /// Standard dispose pattern. The wrapped camera is disposed only on the explicit path
        /// (disposing true), never on a call with disposing false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Guards against repeated calls, so a second Dispose does not dispose the wrapped
            // camera again.
            if (!disposedValue)
            {
                // The wrapped camera is cast to IDisposable and disposed only on the explicit
                // Dispose path.
                if (disposing)
                {
                    ((IDisposable)original)?.Dispose();
                }
                // Set even when disposing is false, so a later call with disposing true will not
                // dispose the wrapped camera.
                disposedValue = true;
            }
        }
        /// <summary>
        /// Public entry point. It always passes disposing true, so the wrapped camera is disposed
        /// on the first call.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
}
