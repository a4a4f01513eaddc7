using HalconDotNet;
using Xunit;

namespace WELRORA.Halcon.PatternRecognition.Tests
{
    /// <summary>
    /// Under Mono the plug-in classes (FiducialRecognitionWithHalcon, WireDetectWithHalconProgram) do not load:
    /// their members name WPF types. What runs here is the processing data beneath the Halcon runs.
    /// </summary>
    public class ImageProcessingDataTests
    {
        /// <summary>An image the engine cannot measure (no Halcon here) leaves the run's data empty instead of throwing.</summary>
        [Fact]
        public void AnImageTheEngineCannotMeasureGivesEmptyProcessingData()
        {
            HOperatorSet.GenRectangle1(out HObject rectangle, 0, 0, 10, 10);

            Assert.True(ImageProcessingData.IsRegionEmptyCheck(rectangle));
            using (var data = new ImageProcessingData(rectangle))
            {
                Assert.Null(data.GrabbedImage);
                Assert.Null(data.InputRegion);
            }
        }
    }
}
