// Stand-in for uEye.Camera of the IDS uEye .NET SDK (uEyeDotNet.dll), with only the members this
// program calls. There is no camera behind it: Init and every device call report NO_SUCCESS and
// give default values, and no frame or device event is ever raised.
using System;
using uEye.Defines;
using uEye.Defines.IO;
using uEye.Types;

namespace uEye
{
    public class Camera
    {
        public event EventHandler EventFrame;
        public event EventHandler EventDeviceReconnect;
        public event EventHandler EventDeviceRemove;
        public event EventHandler EventDeviceUnPlugged;
        public event EventHandler EventDevicePluggedIn;

        public Status Init(int cameraId) => Status.NO_SUCCESS;
        public Status Exit() => Status.NO_SUCCESS;

        public AcquisitionFeature Acquisition { get; } = new AcquisitionFeature();
        public TimingFeature Timing { get; } = new TimingFeature();
        public SizeFeature Size { get; } = new SizeFeature();
        public GainFeature Gain { get; } = new GainFeature();
        public AutoFeaturesFeature AutoFeatures { get; } = new AutoFeaturesFeature();
        public ColorFeature Color { get; } = new ColorFeature();
        public LutFeature Lut { get; } = new LutFeature();
        public IOFeature IO { get; } = new IOFeature();
        public I2CFeature I2C { get; } = new I2CFeature();
        public MemoryFeature Memory { get; } = new MemoryFeature();
        public PersistentMemoryFeature PersistentMemory { get; } = new PersistentMemoryFeature();
        public InformationFeature Information { get; } = new InformationFeature();
        public SaturationFeature Saturation { get; } = new SaturationFeature();
        public RopEffectFeature RopEffect { get; } = new RopEffectFeature();

        public class AcquisitionFeature
        {
            public Status Capture() => Status.NO_SUCCESS;
        }

        public class TimingFeature
        {
            public ExposureFeature Exposure { get; } = new ExposureFeature();
            public FramerateFeature Framerate { get; } = new FramerateFeature();
            public PixelClockFeature PixelClock { get; } = new PixelClockFeature();
        }

        public class ExposureFeature
        {
            public Status Get(out double value) { value = 0; return Status.NO_SUCCESS; }
            public Status GetRange(out double min, out double max, out double inc) { min = max = inc = 0; return Status.NO_SUCCESS; }
            public Status Set(double value) => Status.NO_SUCCESS;
        }

        public class FramerateFeature
        {
            public Status Get(out double value) { value = 0; return Status.NO_SUCCESS; }
            public Status GetFrameRateRange(out double min, out double max, out double inc) { min = max = inc = 0; return Status.NO_SUCCESS; }
            public Status Set(double value) => Status.NO_SUCCESS;
        }

        public class PixelClockFeature
        {
            public Status Get(out int value) { value = 0; return Status.NO_SUCCESS; }
            public Status GetRange(out int min, out int max, out int inc) { min = max = inc = 0; return Status.NO_SUCCESS; }
            public Status GetList(out int[] list) { list = new int[0]; return Status.NO_SUCCESS; }
            public Status Set(int value) => Status.NO_SUCCESS;
        }

        public class SizeFeature
        {
            public AoiFeature AOI { get; } = new AoiFeature();
            public SubsamplingFeature Subsampling { get; } = new SubsamplingFeature();
            public ImageFormatFeature ImageFormat { get; } = new ImageFormatFeature();
        }

        public class AoiFeature
        {
            public Status Set(int x, int y, int width, int height) => Status.NO_SUCCESS;

            public Status GetSizeRange(out int minWidth, out int minHeight, out int maxWidth, out int maxHeight, out int incWidth, out int incHeight)
            {
                minWidth = minHeight = maxWidth = maxHeight = 0;
                incWidth = incHeight = 1;
                return Status.NO_SUCCESS;
            }
        }

        public class SubsamplingFeature
        {
            public Status GetSupported(out SubsamplingMode mode) { mode = SubsamplingMode.Disable; return Status.NO_SUCCESS; }
            public Status Set(SubsamplingMode mode) => Status.NO_SUCCESS;
            public Status GetFactorHorizontal(out int factor) { factor = 1; return Status.NO_SUCCESS; }
            public Status GetFactorVertical(out int factor) { factor = 1; return Status.NO_SUCCESS; }
        }

        public class ImageFormatFeature
        {
            public Status GetList(out ImageFormatInfo[] list) { list = new ImageFormatInfo[0]; return Status.NO_SUCCESS; }
        }

        public class GainFeature
        {
            public HardwareGainFeature Hardware { get; } = new HardwareGainFeature();
        }

        public class HardwareGainFeature
        {
            public ScaledGainFeature Scaled { get; } = new ScaledGainFeature();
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
        }

        public class AutoFeature
        {
            public bool Supported => false;
            public Status SetEnable(bool enable) => Status.NO_SUCCESS;
        }

        public class WhiteBalanceAutoFeature : AutoFeature
        {
            public Status SetEnable(ActivateMode mode) => Status.NO_SUCCESS;
            public Status SetType(Whitebalance.Type type) => Status.NO_SUCCESS;
        }

        public class SoftwareAutoFeatures
        {
            public AutoFeature Shutter { get; } = new AutoFeature();
            public AutoFeature Gain { get; } = new AutoFeature();
            public WhiteBalanceAutoFeature WhiteBalance { get; } = new WhiteBalanceAutoFeature();
        }

        public class SensorAutoFeatures
        {
            public AutoFeature Gain { get; } = new AutoFeature();
            public AutoFeature Whitebalance { get; } = new AutoFeature();
        }

        public class ColorFeature
        {
            public ColorCorrectionFeature Correction { get; } = new ColorCorrectionFeature();
        }

        public class ColorCorrectionFeature
        {
            public Status GetSupported(out ColorCorrectionMode mode) { mode = ColorCorrectionMode.Disable; return Status.NO_SUCCESS; }
            public Status Set(ColorCorrectionMode mode) => Status.NO_SUCCESS;
        }

        public class LutFeature
        {
            public bool Enabled => false;
            public Status Load(string filePath) => Status.NO_SUCCESS;
            public Status SetEnable(bool enable) => Status.NO_SUCCESS;
            public Status SetMode(LutMode mode) => Status.NO_SUCCESS;
            public Status GetSupportedInfo(out LutSupportInfo info) { info = new LutSupportInfo(); return Status.NO_SUCCESS; }
        }

        public class IOFeature
        {
            public GpioFeature Gpio { get; } = new GpioFeature();
        }

        public class GpioFeature
        {
            public Status SetConfiguration(GPIO gpio, GPIOConfiguration configuration) => Status.NO_SUCCESS;
            public Status SetConfiguration(GPIO gpio, GPIOConfiguration configuration, State state) => Status.NO_SUCCESS;

            public Status GetConfiguration(GPIO gpio, out GPIOConfiguration supported, out GPIOConfiguration configuration, out State state)
            {
                supported = configuration = GPIOConfiguration.INPUT;
                state = State.Off;
                return Status.NO_SUCCESS;
            }
        }

        public class I2CFeature
        {
            public Status Read(int deviceAddress, int registerAddress, ref byte[] data) => Status.NO_SUCCESS;
            public Status Write(int deviceAddress, int registerAddress, byte[] data) => Status.NO_SUCCESS;
        }

        public class MemoryFeature
        {
            public Status GetList(out int[] memoryIds) { memoryIds = new int[0]; return Status.NO_SUCCESS; }
            public Status Free(int[] memoryIds) => Status.NO_SUCCESS;
            public Status Allocate() => Status.NO_SUCCESS;
            public Status GetLast(out int memoryId) { memoryId = 0; return Status.NO_SUCCESS; }
            public Status Lock(int memoryId) => Status.NO_SUCCESS;
            public Status Unlock(int memoryId) => Status.NO_SUCCESS;
            public Status ToBitmap(int memoryId, out System.Drawing.Bitmap bitmap) { bitmap = null; return Status.NO_SUCCESS; }
        }

        public class PersistentMemoryFeature
        {
            public ExtendedPersistentMemoryFeature Extended { get; } = new ExtendedPersistentMemoryFeature();
            public Status Read(out byte[] data, uint offset) { data = new byte[0]; return Status.NO_SUCCESS; }
            public Status Write(byte[] data) => Status.NO_SUCCESS;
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
        }

        public class SaturationFeature
        {
            public Status Get(out int u, out int v) { u = v = 0; return Status.NO_SUCCESS; }
            public Status Set(int u, int v) => Status.NO_SUCCESS;
        }

        public class RopEffectFeature
        {
            public Status Get(out RopEffectMode mode) { mode = RopEffectMode.None; return Status.NO_SUCCESS; }
            public Status Set(RopEffectMode mode, bool enable) => Status.NO_SUCCESS;
        }
    }
}
