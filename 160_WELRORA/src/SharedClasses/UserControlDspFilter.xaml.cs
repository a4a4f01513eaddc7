/*
 * Code-behind for a filter control marked obsolete; its constructor only loads the layout defined
 * in XAML.
 */
using System;
using System.Windows.Controls;
using Microsoft.Win32;
using WELRORA.UtilsManaged45;
using WELRORA.UtilsManaged;
using WELRORA.CondorSigma;

namespace WELRORA.SharedClasses
{
    [Obsolete]
    public partial class UserControlDspFilter : UserControl
    {
        public UserControlDspFilter()
        {
            InitializeComponent();
        }
    }
}
