/*
 * One menu entry: an icon resource path, tooltip text and the image processing command object it
 * holds.
 */
namespace WELRORA.Halcon.VersionIndependent.ViewModels
{
    public class ImageProcessingCommandMenuItem
    {
        public string ImageResourceName { get; set; }
        public string CommandTooltip { get; set; }
        public IImageProcessingCommand Command { get; set; }
    }
}
