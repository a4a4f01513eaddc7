using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Xceed.Wpf.DataGrid;
using GeneralStatisticsWithCategory = WELRORA.StatisticsSpcAware.GeneralStatisticsWithCategory;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// One row of statistics per category (sample number, group name or grading) of one test
    /// result type, under a title formed from titleFormat with the result type and the category header.
    /// The trend window passes no field values, field columns or GR&amp;R mode.
    /// </summary>
    public partial class UserControlDataGridStatistics : UserControl
    {
        public UserControlDataGridStatistics(ObservableCollection<GeneralStatisticsWithCategory> stats, Dictionary<int, Dictionary<int, string>> itemdictionary,
                                             List<ColumnBase> formfieldColumns, TestResultType type, string titleFormat, string categoryHeader, bool grrmode)
        {
            InitializeComponent();
            textTitle.Text = string.Format(titleFormat, type.TestResultType2a(), categoryHeader);
            columnCategory.Header = categoryHeader;
            gridStatistics.ItemsSource = stats;
        }
    }
}
