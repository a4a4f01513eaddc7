/*
 * Builds the splash window from its XAML and gives it the same window style as the owner passed
 * in.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged;

namespace WELRORA.solbenix
{
    /// <summary>
    /// Interaction logic for Window_SplashScreen.xaml
    /// </summary>
    public partial class Window_SplashScreen : Window
    {
        public Window_SplashScreen(Window owner)
        {
            InitializeComponent();
            Utils.CopyWindowStyle(this, owner);
        }
    }
}
