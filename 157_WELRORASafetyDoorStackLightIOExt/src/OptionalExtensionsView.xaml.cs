/*
 * Code-behind for the optional extensions view: it loads the XAML-defined content and hands any
 * exception raised while doing so to Utils.HandleException instead of letting it escape the
 * constructor.
 */
using WELRORA.UtilsManaged;


namespace WELRORA.SafetyDoor_StackLight_IOExtension
{
    /// <summary>
    /// Interaction logic for OptionalExtensionsView.xaml
    /// </summary>
    public partial class OptionalExtensionsView
    {
        public OptionalExtensionsView()
        {
            try
            {

                InitializeComponent();
            }
            catch (System.Exception E)
            {
                Utils.HandleException(E);
            }
        }
    }
}
