using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.ApplicationService.Models
{
    /// <summary>
    /// Settings of the table map service (ServiceIds.TableMap). Property names become JSON keys.
    /// </summary>
    public class TableMapServiceSettings : BindableBase
    {
        /// <summary>
        /// The extension of files with multiple XY table map values, the one the table map wizard
        /// (101) writes.
        /// </summary>
        private string _multipleXyTableMapValuesFileExtension = ".multiplexyttm";

        public string MultipleXyTableMapValuesFileExtension
        {
            get => _multipleXyTableMapValuesFileExtension;
            set => SetProperty(ref _multipleXyTableMapValuesFileExtension, value);
        }
    }
}
