/*
 * A view that shows the given control through its DataContext; the parameterless constructor
 * leaves DataContext unset.
 */
using System.Windows.Controls;
using WELRORA.SigmaTek.Base;

namespace WELRORA.LeadframeIndexerWithSigmatek
{
    public partial class UserControlControl : UserControl
    {
        public UserControlControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// this() runs InitializeComponent before DataContext is set.
        /// </summary>
        public UserControlControl(SigmaTekBase sigmaTek, Control control) : this()
        {
            DataContext = control;
        }
    }
}
