using System.Windows;

namespace VFUWpfDemoApp
{
    /// <summary>
    /// The VFU camera demo program: it opens its main window (the camera tree), whose windows are
    /// built into WELRORA.vEye_v1_1.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            new MainWindow().Show();
        }
    }
}
