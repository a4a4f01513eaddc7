namespace WELRORA.NuGet.MVVM.Commands
{
    /// <summary>
    /// Base of the view models that take their commands from this package: change notification
    /// (SetProperty, OnPropertyChanged) is that of WELRORA.Wpf.MVVM.ViewModelBase.
    /// </summary>
    public abstract class ViewModelBase : WELRORA.Wpf.MVVM.ViewModelBase
    {
    }
}
