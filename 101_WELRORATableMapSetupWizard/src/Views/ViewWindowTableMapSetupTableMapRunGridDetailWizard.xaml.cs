/*
 * WPF window code-behind whose only behaviour is loading its XAML-declared layout when
 * constructed.
 */
namespace WELRORA.TableMapSetupWizard.Views {
    using System.Windows;
    
    
    /// <summary>
    /// ViewWindowTableMapSetupTableMapRunGridDetailWizard
    /// </summary>
    public partial class ViewWindowTableMapSetupTableMapRunGridDetailWizard : System.Windows.Window {
        
        public ViewWindowTableMapSetupTableMapRunGridDetailWizard() {
            // Without this call the XAML markup is never loaded, leaving the window empty.
            this.InitializeComponent();
        }
    }
}
