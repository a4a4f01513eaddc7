using System.Windows;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// The area of interest of a measurement graph along one axis, taken from the method's graph
    /// settings: the X area is the time range (force-time graph only), the Y area the force range
    /// (both graphs). Without a limit the area is hidden.
    /// </summary>
    public class ViewModelGraphArea : SimpleINotifyPropertyChangedImplementation, IMeasurementAreaOfInterest
    {
        private readonly bool _xAxis;

        public double ValueStart { get; private set; }
        public double ValueWidth { get; private set; }
        public Visibility ShowArea { get; private set; } = Visibility.Collapsed;
        public Visibility ShowFDArea => _xAxis ? Visibility.Collapsed : ShowArea;
        public Visibility ShowFTArea => ShowArea;

        public ViewModelGraphArea(bool xAxis)
        {
            _xAxis = xAxis;
        }

        public void MeasurementGraphSettingsToViewGraphArea(MeasurementGraphSettings settings)
        {
            bool limited = settings != null && (_xAxis ? settings.LimitXAxis : settings.LimitYAxis);
            if (limited)
            {
                double minimum = _xAxis ? settings.DomainMinX : settings.DomainMinY;
                double maximum = _xAxis ? settings.DomainMaxX : settings.DomainMaxY;
                ValueStart = minimum;
                ValueWidth = maximum - minimum;
            }
            else
            {
                ValueStart = 0;
                ValueWidth = 0;
            }
            ShowArea = limited ? Visibility.Visible : Visibility.Collapsed;
            OnPropertyChanged(nameof(ValueStart));
            OnPropertyChanged(nameof(ValueWidth));
            OnPropertyChanged(nameof(ShowArea));
            OnPropertyChanged(nameof(ShowFDArea));
            OnPropertyChanged(nameof(ShowFTArea));
        }
    }
}
