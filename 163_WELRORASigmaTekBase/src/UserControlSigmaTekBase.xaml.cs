/*
 * Builds the view from its XAML and, when given a SigmaTekBase, binds its elements to that object.
 */
using System.Windows.Controls;

namespace WELRORA.SigmaTek.Base
{
    public partial class UserControlSigmaTekBase : UserControl
    {
        public UserControlSigmaTekBase()
        {
            InitializeComponent();
        }

        public UserControlSigmaTekBase(SigmaTekBase sigmaTekBase) : this()
        {
            DataContext = sigmaTekBase;
        }
    }
}
