/*
 * Wraps the export instance as the settings view's data context so the view binds to its notifying
 * properties.
 */
namespace WELRORA.RenroMex.ViewModels
{
    public class ViewModelRenroMex
    {
        public RenroMex RenroMexSettings { get; set; } = null;

        public ViewModelRenroMex(RenroMex renroMexSettings)
        {
            this.RenroMexSettings = renroMexSettings;
        }
    }

}
