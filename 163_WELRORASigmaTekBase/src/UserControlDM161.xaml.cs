/*
 * Builds the view from its XAML; the second constructor then binds it to the given DM161 object.
 */
using System.Windows.Controls;

namespace WELRORA.SigmaTek.Base
{
    public partial class UserControlDM161 : UserControl
    {
        public UserControlDM161()
        {
            InitializeComponent();
        }

        public UserControlDM161(SigmaTekBase sigmaTek, DM161 dm161) : this()
        {
            DataContext = dm161;
        }
    }
}
