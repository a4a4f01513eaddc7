/*
 * Exposes a statistics view model's values as an ICollectionView for binding.
 */
namespace WELRORA.SigmaInterfaces
{
    using System.ComponentModel;

    public interface IBaseStatisticsViewModel
    {
        ICollectionView CollectionViewValues
        {
            get;
        }
    }
}
