using System.Windows.Controls;

namespace WELRORA.Solrilin.Sigmatek.LeadframeLoader
{
    /// <summary>
    /// The loader's item in the main window's status bar (no view came with the part): its name,
    /// bound to the loader.
    /// </summary>
    public class UserControlStatusBar : UserControl
    {
        public UserControlStatusBar(SigmaTekBasedLeadframeLoader leadframeLoader)
        {
            DataContext = leadframeLoader;
            Content = new TextBlock { Text = "Leadframe loader" };
        }
    }
}
