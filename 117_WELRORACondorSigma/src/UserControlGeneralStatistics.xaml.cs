using System.Windows.Controls;
using WELRORA.Statistics;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The statistics of all results of one test result type (n, min, avg, max, range, s).
    /// </summary>
    public partial class UserControlGeneralStatistics : UserControl
    {
        public UserControlGeneralStatistics(GeneralStatistics stats, TestResultType type)
        {
            InitializeComponent();
            groupStatistics.Header = type.TestResultType2a();
            statistics.DataContext = stats;
        }
    }
}
