/*
 * One top-level menu entry: an icon resource path and its tooltip text.
 */
namespace WELRORA.Halcon.VersionIndependent.ViewModels
{
    public class ImageProcessingMainMenuItem
    {
        public string ImageResourceName { get; set; }
        public string CommandTooltip { get; set; }
    }
}
