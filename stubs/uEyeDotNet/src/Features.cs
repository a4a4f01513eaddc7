// Stand-in for the camera feature classes of the IDS uEye .NET SDK (uEyeDotNet.dll) that this
// program names by type (uEye.Lut, uEye.Color, uEye.Saturation, uEye.Memory, uEye.IOGpio).
// There is no camera behind them: every call reports NO_SUCCESS and gives default values.
using uEye.Defines;
using uEye.Defines.IO;
using uEye.Types;

namespace uEye
{
    public class Lut
    {
        public bool Enabled => false;
        public Status Load(string filePath) => Status.NO_SUCCESS;
        public Status Save(string filePath) => Status.NO_SUCCESS;
        public Status SetEnable(bool enable) => Status.NO_SUCCESS;
        public Status GetEnable(out bool enable) { enable = false; return Status.NO_SUCCESS; }
        public Status SetMode(LutMode mode) => Status.NO_SUCCESS;
        public Status GetMode(out LutMode mode) { mode = LutMode.Gamma; return Status.NO_SUCCESS; }
        public Status GetState(out Defines.LutState state) { state = Defines.LutState.Disabled; return Status.NO_SUCCESS; }
        public Status GetStateInfo(out Types.LutState info) { info = new Types.LutState(); return Status.NO_SUCCESS; }
        public Status GetSupportedInfo(out LutSupportInfo info) { info = new LutSupportInfo(); return Status.NO_SUCCESS; }

        public Status GetValuesComplete(out double[] red, out double[] green, out double[] blue)
        {
            // Red, green and blue all receive one shared empty array here, so a caller finds no
            // LUT entries, whereas the SDK reports the camera's table values.
            red = green = blue = new double[0];
            return Status.NO_SUCCESS;
        }

        public Status GetValuesUser(out double[] red, out double[] green, out double[] blue)
        {
            red = green = blue = new double[0];
            return Status.NO_SUCCESS;
        }
    }

    public class Color
    {
        public ColorCorrection Correction { get; } = new ColorCorrection();

        public class ColorCorrection
        {
            public Status GetSupported(out ColorCorrectionMode mode) { mode = ColorCorrectionMode.Disable; return Status.NO_SUCCESS; }
            public Status Set(ColorCorrectionMode mode) => Status.NO_SUCCESS;
        }
    }

    public class Saturation
    {
        public Status Get(out int u, out int v) { u = v = 0; return Status.NO_SUCCESS; }
        public Status Set(int u, int v) => Status.NO_SUCCESS;
    }

    public class Memory
    {
        public Status GetList(out int[] memoryIds) { memoryIds = new int[0]; return Status.NO_SUCCESS; }
        public Status Free(int[] memoryIds) => Status.NO_SUCCESS;
        public Status Allocate() => Status.NO_SUCCESS;
        public Status GetLast(out int memoryId) { memoryId = 0; return Status.NO_SUCCESS; }
        public Status Lock(int memoryId) => Status.NO_SUCCESS;
        public Status Unlock(int memoryId) => Status.NO_SUCCESS;
        /// <summary>
        /// The bitmap is always null in this stub, while the SDK gives a Bitmap of the image memory
        /// when the call succeeds.
        /// </summary>
        public Status ToBitmap(int memoryId, out System.Drawing.Bitmap bitmap) { bitmap = null; return Status.NO_SUCCESS; }
    }

    public class IOGpio
    {
        public Status SetConfiguration(GPIO gpio, GPIOConfiguration configuration) => Status.NO_SUCCESS;
        public Status SetConfiguration(GPIO gpio, GPIOConfiguration configuration, State state) => Status.NO_SUCCESS;

        public Status GetConfiguration(GPIO gpio, out GPIOConfiguration supported, out GPIOConfiguration configuration, out State state)
        {
            supported = configuration = GPIOConfiguration.INPUT;
            state = State.Off;
            return Status.NO_SUCCESS;
        }

        public Status GetSupported(GPIO gpio, out bool supported, out bool input, out bool output)
        {
            supported = input = output = false;
            return Status.NO_SUCCESS;
        }

        public Status GetDirection(GPIO gpio, out Direction direction) { direction = Direction.Input; return Status.NO_SUCCESS; }
        public Status SetDirection(GPIO gpio, Direction direction) => Status.NO_SUCCESS;
        public Status GetState(GPIO gpio, out State state) { state = State.Off; return Status.NO_SUCCESS; }
        public Status SetState(GPIO gpio, State state) => Status.NO_SUCCESS;
    }
}
