/*
 * Status bar for the tweezer view that shows the raw diagnostic fields, state and error counters
 * only at the Supervisor level, and offers a menu item that opens the log file.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.Tweezer
{
    /// <summary>
    /// Interaction logic for UserControlTweezerStatusbar.xaml
    /// </summary>
    public partial class UserControlTweezerStatusbar : UserControl
    {
        public UserControlTweezerStatusbar()
        {
            this.InitializeComponent();
        }

        public UserControlTweezerStatusbar(TweezerServiceLevel level)
            : this()
        {
            // Every level other than Supervisor, Factory included, collapses the seven diagnostic
            // elements, so they take no layout space.
            if (level != TweezerServiceLevel.Supervisor)
            {
                UIElement[] uiElements = { this.uiPositionInCounts, this.uiForceInADCcounts, this.uiVoltageInADCcounts, this.uiCurrentInADCcounts, this.uiVRef, this.uiState, this.uiElementErrorCounters };
                foreach (var uiElement in uiElements)
                {
                    uiElement.Visibility = Visibility.Collapsed;
                }
            }

        }

        private void miViewLogFile_Click(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this);
            Utils.ViewLogfile();
        }
    }
}
