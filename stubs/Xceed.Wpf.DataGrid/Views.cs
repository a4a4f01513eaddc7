// Stand-in for the views of Xceed's "DataGrid for WPF" (ViewBase, TableflowView), which no registry here
// serves. The stand-in grid draws every view as a plain table; the view only keeps its settings.
namespace Xceed.Wpf.DataGrid.Views
{
    public abstract class ViewBase
    {
    }

    public class TableflowView : ViewBase
    {
        /// <summary>Number of leading columns that stay in place while scrolling sideways.</summary>
        public int FixedColumnCount { get; set; }
    }
}
