using System.ComponentModel;
using System.Windows.Media;

namespace WELRORA.SharedClasses.AOIOverView
{
    /// <summary>
    /// Display settings of the AOI overview that every measurement tile follows: the zoom factor
    /// and the border brushes for pass and fail. Changes raise PropertyChanged.
    /// </summary>
    public interface IContainAOIOverviewInformation : INotifyPropertyChanged
    {
        double SizeFactor { get; }
        Brush BorderBrushPassColor { get; }
        Brush BorderBrushFailColor { get; }
    }
}
