// Stand-in for uEye.Camera of the IDS uEye .NET SDK (uEyeDotNet.dll), with only the members this
// program calls. There is no camera behind it: Init and every device call report NO_SUCCESS and
// give default values, and no frame or device event is ever raised.
using System;
using uEye.Defines;
using uEye.Defines.IO;
using uEye.Types;

namespace uEye
{
    public partial class Camera
    {
#pragma warning disable CS0067 // no camera: the events are never raised
        public event EventHandler EventFrame;
        public event EventHandler EventDeviceReconnect;
        public event EventHandler EventDeviceRemove;
        public event EventHandler EventDeviceUnPlugged;
        public event EventHandler EventDevicePluggedIn;
        public event EventHandler EventAutoBrightnessFinished;
        public event EventHandler EventWhitebalanceFinished;
#pragma warning restore CS0067

        /// <summary>True only after a successful Init; without a camera it stays false.</summary>
        public bool IsOpened { get; private set; }

        /// <summary>
        /// Ignores the camera id and never sets IsOpened, whereas the SDK opens the given camera
        /// and reports SUCCESS when one is present.
        /// </summary>
        public Status Init(int cameraId) => Status.NO_SUCCESS;

        /// <summary>
        /// Only clears IsOpened; the SDK also closes the camera and reports SUCCESS when that
        /// works.
        /// </summary>
        public Status Exit()
        {
            IsOpened = false;
            return Status.NO_SUCCESS;
        }

        public AcquisitionFeature Acquisition { get; } = new AcquisitionFeature();
        public TimingFeature Timing { get; } = new TimingFeature();
        public SizeFeature Size { get; } = new SizeFeature();
        public GainFeature Gain { get; } = new GainFeature();
        public AutoFeaturesFeature AutoFeatures { get; } = new AutoFeaturesFeature();
        public Color Color { get; } = new Color();
        public Lut Lut { get; } = new Lut();
        public IOFeature IO { get; } = new IOFeature();
        public I2CFeature I2C { get; } = new I2CFeature();
        public Memory Memory { get; } = new Memory();
        public PersistentMemoryFeature PersistentMemory { get; } = new PersistentMemoryFeature();
        public InformationFeature Information { get; } = new InformationFeature();
        public Saturation Saturation { get; } = new Saturation();
        public RopEffectFeature RopEffect { get; } = new RopEffectFeature();
        public ParameterFeature Parameter { get; } = new ParameterFeature();
        public PixelFormatFeature PixelFormat { get; } = new PixelFormatFeature();
        public VideoFeature Video { get; } = new VideoFeature();

        public class AcquisitionFeature
        {
            /// <summary>
            /// Starts nothing, so EventFrame is never raised; the SDK starts live capture here, and
            /// each captured image raises a frame event.
            /// </summary>
            public Status Capture() => Status.NO_SUCCESS;
            public Status Stop(DeviceParameter parameter) => Status.NO_SUCCESS;
        }

        public class TimingFeature
        {
            public ExposureFeature Exposure { get; } = new ExposureFeature();
            public FramerateFeature Framerate { get; } = new FramerateFeature();
            public PixelClockFeature PixelClock { get; } = new PixelClockFeature();

            /// <summary>
            /// Ignores the timeout and gives zero for both values instead of measuring the best
            /// pixel clock and framerate on the camera.
            /// </summary>
            public Status Optimal(int timeoutInMilliseconds, out int maxPixelClock, out double maxFramerate)
            {
                maxPixelClock = 0;
                maxFramerate = 0;
                return Status.NO_SUCCESS;
            }
        }

        public class ExposureFeature
        {
            public Status Get(out double value) { value = 0; return Status.NO_SUCCESS; }
            public Status GetRange(out double min, out double max, out double inc) { min = max = inc = 0; return Status.NO_SUCCESS; }
            public Status GetRange(out Range<double> range) { range = new Range<double>(); return Status.NO_SUCCESS; }
            public Status Set(double value) => Status.NO_SUCCESS;
        }

        public class FramerateFeature
        {
            public Status Get(out double value) { value = 0; return Status.NO_SUCCESS; }
            public Status GetCurrentFps(out double value) { value = 0; return Status.NO_SUCCESS; }
            public Status GetFrameRateRange(out double min, out double max, out double inc) { min = max = inc = 0; return Status.NO_SUCCESS; }
            public Status GetFrameRateRange(out Range<double> range) { range = new Range<double>(); return Status.NO_SUCCESS; }
            public Status Set(double value) => Status.NO_SUCCESS;
        }

        public class PixelClockFeature
        {
            public Status Get(out int value) { value = 0; return Status.NO_SUCCESS; }
            public Status GetRange(out int min, out int max, out int inc) { min = max = inc = 0; return Status.NO_SUCCESS; }
            public Status GetRange(out Range<int> range) { range = new Range<int>(); return Status.NO_SUCCESS; }
            public Status GetList(out int[] list) { list = new int[0]; return Status.NO_SUCCESS; }
            public Status Set(int value) => Status.NO_SUCCESS;
        }

        public class SizeFeature
        {
            public AoiFeature AOI { get; } = new AoiFeature();
            public SubsamplingFeature Subsampling { get; } = new SubsamplingFeature();
            public BinningFeature Binning { get; } = new BinningFeature();
            public ImageFormatFeature ImageFormat { get; } = new ImageFormatFeature();
        }

        public class AoiFeature
        {
            public Status Set(int x, int y, int width, int height) => Status.NO_SUCCESS;
            public Status Set(System.Drawing.Rectangle rect) => Status.NO_SUCCESS;
            public Status Get(out System.Drawing.Rectangle rect) { rect = System.Drawing.Rectangle.Empty; return Status.NO_SUCCESS; }

            /// <summary>
            /// Gives zero for every size with an increment of 1, so no AOI fits; the SDK reports
            /// the sensor's limits here.
            /// </summary>
            public Status GetSizeRange(out int minWidth, out int minHeight, out int maxWidth, out int maxHeight, out int incWidth, out int incHeight)
            {
                minWidth = minHeight = maxWidth = maxHeight = 0;
                incWidth = incHeight = 1;
                return Status.NO_SUCCESS;
            }

            public Status GetSizeRange(out Range<int> width, out Range<int> height)
            {
                width = height = new Range<int>();
                return Status.NO_SUCCESS;
            }

            public Status GetPosRange(out Range<int> x, out Range<int> y)
            {
                x = y = new Range<int>();
                return Status.NO_SUCCESS;
            }
        }

        public class SubsamplingFeature
        {
            public Status GetSupported(out SubsamplingMode mode) { mode = SubsamplingMode.Disable; return Status.NO_SUCCESS; }
            public Status Get(out SubsamplingMode mode) { mode = SubsamplingMode.Disable; return Status.NO_SUCCESS; }
            public Status Set(SubsamplingMode mode) => Status.NO_SUCCESS;
            public Status GetFactorHorizontal(out int factor) { factor = 1; return Status.NO_SUCCESS; }
            public Status GetFactorVertical(out int factor) { factor = 1; return Status.NO_SUCCESS; }
        }

        public class BinningFeature
        {
            public Status GetSupported(out BinningMode mode) { mode = BinningMode.Disable; return Status.NO_SUCCESS; }
            public Status Get(out BinningMode mode) { mode = BinningMode.Disable; return Status.NO_SUCCESS; }
            public Status Set(BinningMode mode) => Status.NO_SUCCESS;
            public Status GetFactorHorizontal(out int factor) { factor = 1; return Status.NO_SUCCESS; }
            public Status GetFactorVertical(out int factor) { factor = 1; return Status.NO_SUCCESS; }
        }

        public class ImageFormatFeature
        {
            /// <summary>
            /// Gives an empty list, so no image format can be chosen; the SDK lists the formats the
            /// sensor offers.
            /// </summary>
            public Status GetList(out ImageFormatInfo[] list) { list = new ImageFormatInfo[0]; return Status.NO_SUCCESS; }
            public Status GetArbitraryAOISupported(out bool supported) { supported = false; return Status.NO_SUCCESS; }
        }

        public class GainFeature
        {
            public HardwareGainFeature Hardware { get; } = new HardwareGainFeature();
        }

        public class HardwareGainFeature
        {
            public ScaledGainFeature Scaled { get; } = new ScaledGainFeature();

            public Status GetSupported(out bool master, out bool red, out bool green, out bool blue)
            {
                master = red = green = blue = false;
                return Status.NO_SUCCESS;
            }
        }

        public class ScaledGainFeature
        {
            public Status GetMaster(out int value) { value = 0; return Status.NO_SUCCESS; }
            public Status GetRed(out int value) { value = 0; return Status.NO_SUCCESS; }
            public Status GetGreen(out int value) { value = 0; return Status.NO_SUCCESS; }
            public Status GetBlue(out int value) { value = 0; return Status.NO_SUCCESS; }
            public Status SetMaster(int value) => Status.NO_SUCCESS;
            public Status SetRed(int value) => Status.NO_SUCCESS;
            public Status SetGreen(int value) => Status.NO_SUCCESS;
            public Status SetBlue(int value) => Status.NO_SUCCESS;
        }

        public class AutoFeaturesFeature
        {
            public SoftwareAutoFeatures Software { get; } = new SoftwareAutoFeatures();
            public SensorAutoFeatures Sensor { get; } = new SensorAutoFeatures();

            public Status GetInfo(out Types.AutoFeature.Information information)
            {
                information = new Types.AutoFeature.Information();
                return Status.NO_SUCCESS;
            }
        }

        public class AutoFeature
        {
            /// <summary>
            /// Fixed false for every automatic feature, while the SDK answers according to the
            /// camera.
            /// </summary>
            public bool Supported => false;
            public Status SetEnable(bool enable) => Status.NO_SUCCESS;
            public Status GetEnable(out bool enable) { enable = false; return Status.NO_SUCCESS; }
        }

        public class WhiteBalanceAutoFeature : AutoFeature
        {
            public WhiteBalanceOffset Offset { get; } = new WhiteBalanceOffset();
            public UIntValue Hysteresis { get; } = new UIntValue();
            public UIntValue Speed { get; } = new UIntValue();

            public Status SetEnable(ActivateMode mode) => Status.NO_SUCCESS;
            public Status GetEnable(out ActivateMode mode) { mode = ActivateMode.Disable; return Status.NO_SUCCESS; }
            public Status SetType(Whitebalance.Type type) => Status.NO_SUCCESS;
            public Status GetType(out Whitebalance.Type type) { type = Whitebalance.Type.Grayworld; return Status.NO_SUCCESS; }

            public Status GetSupportedColorModel(out ColorTemperatureRgbMode model)
            {
                model = ColorTemperatureRgbMode.None;
                return Status.NO_SUCCESS;
            }
        }

        public class WhiteBalanceOffset
        {
            public Status Get(out int red, out int blue) { red = blue = 0; return Status.NO_SUCCESS; }
        }

        public class UIntValue
        {
            public Status Get(out uint value) { value = 0; return Status.NO_SUCCESS; }
        }

        public class ReferenceFeature
        {
            public Status Get(out uint value) { value = 0; return Status.NO_SUCCESS; }
            public Status GetDefault(out uint value) { value = 0; return Status.NO_SUCCESS; }
            public Status GetRange(out Range<uint> range) { range = new Range<uint>(); return Status.NO_SUCCESS; }
            public Status Set(uint value) => Status.NO_SUCCESS;
        }

        public class SoftwareAutoFeatures
        {
            public AutoFeature Shutter { get; } = new AutoFeature();
            public AutoFeature Gain { get; } = new AutoFeature();
            public AutoFeature Framerate { get; } = new AutoFeature();
            public WhiteBalanceAutoFeature WhiteBalance { get; } = new WhiteBalanceAutoFeature();
            public ReferenceFeature Reference { get; } = new ReferenceFeature();
        }

        public class SensorAutoFeatures
        {
            public AutoFeature Gain { get; } = new AutoFeature();
            public AutoFeature Whitebalance { get; } = new AutoFeature();
        }

        public class IOFeature
        {
            public IOGpio Gpio { get; } = new IOGpio();
        }

        public class I2CFeature
        {
            /// <summary>
            /// Leaves data unchanged and reads nothing from the bus, unlike the SDK, which fills it
            /// from the device register.
            /// </summary>
            public Status Read(int deviceAddress, int registerAddress, ref byte[] data) => Status.NO_SUCCESS;
            public Status Write(int deviceAddress, int registerAddress, byte[] data) => Status.NO_SUCCESS;
        }

        public class PersistentMemoryFeature
        {
            public ExtendedPersistentMemoryFeature Extended { get; } = new ExtendedPersistentMemoryFeature();
            public Status Read(out byte[] data, uint offset) { data = new byte[0]; return Status.NO_SUCCESS; }
            public Status Write(byte[] data) => Status.NO_SUCCESS;
            public Status Write(byte[] data, uint offset) => Status.NO_SUCCESS;
            public Status GetSize(out uint size) { size = 0; return Status.NO_SUCCESS; }
        }

        public class ExtendedPersistentMemoryFeature
        {
            public Status Read(out byte[] data, uint offset) { data = new byte[0]; return Status.NO_SUCCESS; }
            public Status Write(byte[] data) => Status.NO_SUCCESS;
        }

        public class InformationFeature
        {
            public Status GetCameraInfo(out CameraInfo info) { info = new CameraInfo(); return Status.NO_SUCCESS; }
            public Status GetSensorInfo(out SensorInfo info) { info = new SensorInfo(); return Status.NO_SUCCESS; }
            public Status GetDeviceInfo(out DeviceInformation info) { info = new DeviceInformation(); return Status.NO_SUCCESS; }
            public Status GetAvgBandwidth(out double bandwidth) { bandwidth = 0; return Status.NO_SUCCESS; }
            public Status GetPeakBandwidth(out double bandwidth) { bandwidth = 0; return Status.NO_SUCCESS; }
            public Status GetBusSpeed(out int speed) { speed = 0; return Status.NO_SUCCESS; }
            public Status GetCaptureStatus(out CaptureStatus status) { status = new CaptureStatus(); return Status.NO_SUCCESS; }
        }

        public class RopEffectFeature
        {
            public Status Get(out RopEffectMode mode) { mode = RopEffectMode.None; return Status.NO_SUCCESS; }
            public Status Set(RopEffectMode mode, bool enable) => Status.NO_SUCCESS;
        }

        public class ParameterFeature
        {
            /// <summary>
            /// Neither Load nor Save reads or writes the camera or a file; the SDK loads and saves
            /// the parameter set here.
            /// </summary>
            public Status Load() => Status.NO_SUCCESS;
            public Status Load(string file) => Status.NO_SUCCESS;
            public Status Save() => Status.NO_SUCCESS;
            public Status Save(string file) => Status.NO_SUCCESS;
        }

        public class PixelFormatFeature
        {
            public Status Get(out ColorMode mode) { mode = ColorMode.Mono8; return Status.NO_SUCCESS; }
            public Status Set(ColorMode mode) => Status.NO_SUCCESS;
        }

        public class VideoFeature
        {
            /// <summary>
            /// Ignores the path and records nothing, so every count and size below stays 0.
            /// </summary>
            public Status Start(string path) => Status.NO_SUCCESS;
            public Status Stop() => Status.NO_SUCCESS;
            public Status ResetCount() => Status.NO_SUCCESS;
            public Status GetRunning(out bool running) { running = false; return Status.NO_SUCCESS; }
            public Status GetFrameRate(out double frameRate) { frameRate = 0; return Status.NO_SUCCESS; }
            public Status GetQuality(out int quality) { quality = 0; return Status.NO_SUCCESS; }
            public Status GetFrameCount(out uint count) { count = 0; return Status.NO_SUCCESS; }
            public Status GetLostCount(out uint count) { count = 0; return Status.NO_SUCCESS; }
            public Status GetSize(out float sizeMb) { sizeMb = 0; return Status.NO_SUCCESS; }
        }
    }
}
