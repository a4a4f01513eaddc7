/*
 * Stores the Halcon folder path for image processing as a bindable string setting, defaulting to a
 * fixed folder.
 */
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.ApplicationService.Models
{
    public class ImageProcessingServiceSettings: BindableBase
    {
        private string _halconPath = @"C:\Users\Public\Documents\WELRORA\CondorSigma\Halcon";

        public string HalconPath
        {
            get => _halconPath;
            set => SetProperty(ref _halconPath, value);
        }
    }
}
