/*
 * Holds one alignment measurement as five double values, each stored through BindableBase's
 * GetProperty and SetProperty so bindings see every change. The class has no logic, and nothing
 * here ties the values to one another.
 */
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.TableMapSetupWizard.Models
{
    public class AlignmentMeasurement : BindableBase
    {
        public double Distance { get { return GetProperty<double>(); } set { SetProperty(value); } }
        public double Offset { get { return GetProperty<double>(); } set { SetProperty(value); } }
        public double DeltaOffset { get { return GetProperty<double>(); } set { SetProperty(value); } }
        public double MeasuredDistance { get { return GetProperty<double>(); } set { SetProperty(value); } }
        public double EncoderCalibrationFactor { get { return GetProperty<double>(); } set { SetProperty(value); } }
    }
}
