/*
 * Code-behind for the report print data window; its sole constructor only loads the markup-defined
 * layout through InitializeComponent.
 */
namespace WELRORA.TableMapSetupWizard.Views
{
    /// <summary>
    /// Interaction logic for ViewWindowReportPrintData.xaml
    /// </summary>
    public partial class ViewWindowReportPrintData
    {
        #region Constructors

        public ViewWindowReportPrintData()
        {
            InitializeComponent();
        }

        #endregion Constructors
    };
}
