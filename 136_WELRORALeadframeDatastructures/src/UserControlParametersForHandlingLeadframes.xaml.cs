/*
 * The editor view of ParametersForHandlingLeadframes, created and bound by that class's
 * UserControl property.
 */
using System.Windows.Controls;

namespace WELRORA.LeadframeDatastructures
{
    public partial class UserControlParametersForHandlingLeadframes : UserControl
    {
        public UserControlParametersForHandlingLeadframes()
        {
            InitializeComponent();
        }
    }
}
