namespace WELRORA.Halcon.PatternRecognition.ViewModel
{
    /// <summary>
    /// This additional class has been introduced in order to implement a dynamically created main menu.
    /// It allows for the association of an image file name with a menu item. The image file name is
    /// resolved into an image in xaml with the help of an image converter.
    /// </summary>
    public class ImageProcessingMainMenuItem
    {
        /// <summary>
        /// Image file name that xaml resolves into an image through a converter.
        /// </summary>
        public string ImageResourceName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ToolTip to appear over the menu item.
        /// </summary>
        public string CommandTooltip
        {
            get;
            set;
        }
    }
}
