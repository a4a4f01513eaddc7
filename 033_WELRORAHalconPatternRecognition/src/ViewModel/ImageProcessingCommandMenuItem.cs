namespace WELRORA.Halcon.PatternRecognition.ViewModel
{
    /// <summary>
    /// This additional class has been introduced in order to implement a dynamically created command
    /// menu. It allows for the association of an image with a command instance that triggers the picker
    /// or executes the command automatically.
    /// </summary>
    public class ImageProcessingCommandMenuItem
    {
        /// <summary>
        /// Resource name of the image shown for this command in the dynamically built menu.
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

        /// <summary>
        /// The image processing command associated with the selected menu item.
        /// </summary>
        public IImageProcessingCommand Command
        {
            get;
            set;
        }
    }
}
