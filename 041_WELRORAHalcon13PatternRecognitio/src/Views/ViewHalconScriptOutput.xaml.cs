/*
 * Code-behind for the script output view that only loads its XAML content.
 */
using System.Windows.Controls;

namespace WELRORA.Halcon13.PatternRecognition.Views
{
    public partial class ViewHalconScriptOutput : UserControl
    {
        public ViewHalconScriptOutput()
        {
            InitializeComponent();
        }
    }
}
