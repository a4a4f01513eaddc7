/*
 * Edits a result code group through bindings on the object passed in. OK closes without setting
 * DialogResult, and the window itself does not save the change.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for WindowResultcodeGroup.xaml
    /// </summary>
    public partial class WindowResultcodeGroup : Window
    {
        public WindowResultcodeGroup()
        {
            InitializeComponent();
        }

        public WindowResultcodeGroup(Window owner,RCGR_ResultcodeGroups edit_group)
            : this()
        {
            this.Owner = owner;
            this.DataContext = edit_group;
        }

        private void Click_ButtonOk(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
