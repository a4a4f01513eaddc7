using WELRORA.AutoFocus.Models;
using WELRORA.CameraService.UI.Helper;
using WELRORA.CameraService.UI.ViewModels;
using Xunit;

namespace WELRORA.CameraService.UI.Tests
{
    public class DrawingToolsTests
    {
        /// <summary>
        /// The drawing tools and the camera preview share one focus area: the preview takes the
        /// tools' area and tool, an area drawn in the preview reaches the tools, and clearing in
        /// the tools clears the preview.
        /// </summary>
        [Fact]
        public void DrawingToolsAndPreviewShareTheFocusArea()
        {
            var area = new FocusArea { X = 4, Y = 8, Width = 40, Height = 20 };
            var tools = new ViewModelDrawingTools(DrawingTool.FocusArea) { FocusArea = area };
            var preview = new ViewModelCameraPreview(null, null, null);

            tools.SetCameraPreview(preview);
            Assert.Same(area, preview.FocusArea);
            Assert.True(preview.IsFocusAreaVisible);
            Assert.Equal(DrawingTool.FocusArea, preview.SelectedDrawingTool);

            var drawn = new FocusArea { X = 0, Y = 0, Width = 8, Height = 8 };
            preview.EvaluateFocusArea(drawn);
            Assert.Same(drawn, tools.FocusArea);

            tools.ClearFocusAreaCommand.Execute(null);
            Assert.Equal(0, preview.FocusArea.Width);
            Assert.False(preview.IsFocusAreaVisible);
        }
    }
}
