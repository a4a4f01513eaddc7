/*
 * Resource dictionary code-behind whose empty constructor never calls InitializeComponent.
 */
namespace WELRORA.TableMapSetupWizard.Views
{
    public partial class TableMapSetupDictionary
    {
        public TableMapSetupDictionary()
        {
        }
    }
}
