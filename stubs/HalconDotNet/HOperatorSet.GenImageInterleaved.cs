// Stand-in for Halcon's HalconDotNet.HOperatorSet, the operators image processing (078) calls besides the
// others: making an image from interleaved pixel data needs the engine and throws HOperatorException.
namespace HalconDotNet
{
    public static partial class HOperatorSet
    {
        public static void GenImageInterleaved(out HObject imageRGB, HTuple pixelPointer, HTuple colorFormat, HTuple originalWidth, HTuple originalHeight,
            HTuple alignment, HTuple type, HTuple imageWidth, HTuple imageHeight, HTuple startRow, HTuple startColumn, HTuple bitsPerChannel, HTuple bitShift) => throw E();
    }
}
