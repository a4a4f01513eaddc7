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
        /// <summary>A run that grabbed no image counts as empty and keeps no image or region, instead of throwing.</summary>
        [Fact]
        public void NoGrabbedImageGivesEmptyProcessingData()
        {
            Assert.True(ImageProcessingData.IsRegionEmptyCheck(null));
            using (var data = new ImageProcessingData((HObject)null))
            {
                Assert.Null(data.GrabbedImage);
                Assert.Null(data.InputRegion);
                Assert.Null(data.ReducedProcessedImage);
            }
        }
    }
}
