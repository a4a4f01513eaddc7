/*
 * Builds the view from its XAML; the second constructor chains to the first, so the elements exist
 * before the controller becomes their DataContext.
 */
using System.Windows.Controls;

namespace WELRORA.SigmaTek.Base
{
    public partial class UserControlPW161Controller : UserControl
    {
        public UserControlPW161Controller()
        {
            InitializeComponent();
        }

        public UserControlPW161Controller(SigmaTekBase sigmaTek, PW161Controller pw161Controller) : this()
        {
            DataContext = pw161Controller;
        }
    }
}
