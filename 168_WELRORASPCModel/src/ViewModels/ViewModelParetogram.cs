using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using WELRORA.SigmaInterfaces;
using WELRORA.StatisticsSpcAware;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// Paretogram of the gradings: per grading the number of passed, failed and disabled results,
    /// read from the statistics by the property names below.
    /// </summary>
    public class ViewModelParetogram : IParetogramViewModel
    {
        public ICollectionView CollectionViewValues { get; private set; }
        public string PassProperty { get; } = "P";
        public string FailProperty { get; } = "F";
        public string DisabledProperty { get; } = "D";
        public string CategoryProperty { get; } = "Category";

        /// <summary>
        /// Bars in descending order of passed results, as a paretogram shows them.
        /// </summary>
        public void LoadParetogram(ObservableCollection<GeneralStatisticsWithCategory> statistics)
        {
            CollectionViewValues = CollectionViewSource.GetDefaultView(statistics);
            CollectionViewValues?.SortDescriptions.Add(new SortDescription(PassProperty, ListSortDirection.Descending));
        }
    }
}
