/*
 * Code-behind for a WPF user control whose constructor only builds the layout defined in its XAML,
 * with no state or behaviour of its own.
 */
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using WELRORA.SigmaInterfaces.Events_Signals;
using WELRORA.SigmaInterfaces.UISpecific;
using WELRORA.Utils;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlViewEPTStatus.xaml
    /// </summary>
    public partial class UserControlViewEPTStatus : UserControl
    {
        public UserControlViewEPTStatus()
        {
            // Builds the XAML element tree; named elements stay null until this call has run.
            InitializeComponent();            
        }
    }
}
