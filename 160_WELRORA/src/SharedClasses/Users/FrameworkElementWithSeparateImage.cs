using System.Windows;
using System.Windows.Controls;

namespace WELRORA.SharedClasses.Users
{
    /// <summary>
    /// An element that user rights may restrict, with the 24x24 image that stands for it in the
    /// rights editor.
    /// </summary>
    public class FrameworkElementWithSeparateImage
    {
        public FrameworkElement FrameworkElement { get; set; }
        public Image Image { get; set; }
    }
}
