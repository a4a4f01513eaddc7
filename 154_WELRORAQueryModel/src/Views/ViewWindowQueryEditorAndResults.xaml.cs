using System.Windows;

namespace WELRORA.QueryModel.Views
{
    /// <summary>Editor of one SPC query: its name, prefilter, units and report.</summary>
    public partial class ViewWindowQueryEditorAndResults : Window
    {
        public ViewWindowQueryEditorAndResults()
        {
            InitializeComponent();
        }
    }
}
