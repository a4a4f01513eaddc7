using System.Windows;

namespace AutomationModel.Views
{
    /// <summary>
    /// Interaction logic for EditControlsResourceDictionary.xaml
    /// </summary>
    public partial class EditControlsResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// Empty constructor; the class only gives the XAML dictionary a code-behind type.
        /// </summary>
        public EditControlsResourceDictionary()
        {
        }
    }
}
