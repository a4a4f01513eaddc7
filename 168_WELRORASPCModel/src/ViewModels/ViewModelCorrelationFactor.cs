/*
 * Holds a correlation factor and a Confirmed flag; the factor setter stores only changed values
 * and raises no change notification.
 */
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.ViewModels;

public class ViewModelCorrelationFactor : SimpleINotifyPropertyChangedImplementation
{
    public bool Confirmed { get; set; }

    public double CorrelationFactor
    {
        get => _correlationFactor;
        set
        {
            if (_correlationFactor == value) return;
            _correlationFactor = value;
        }
    }
    private double _correlationFactor;

    public ViewModelCorrelationFactor(double correlationFactor)
    {
        CorrelationFactor = correlationFactor;
    }
}
