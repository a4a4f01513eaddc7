using System.Windows.Controls;

namespace WELRORA.QueryModel.Views
{
    /// <summary>The stored SPC queries, with commands to run, change, add, delete, export and import them.</summary>
    public partial class ViewUserControlQueriesOverview : UserControl
    {
        public ViewUserControlQueriesOverview()
        {
            InitializeComponent();
        }
    }
}
