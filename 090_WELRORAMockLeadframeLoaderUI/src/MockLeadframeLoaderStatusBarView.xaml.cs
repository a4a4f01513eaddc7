/*
 * WPF user control with no logic of its own; InitializeComponent builds its content from the
 * companion XAML markup.
 */
#nullable enable

using System.Windows;
using System.Windows.Controls;

namespace WELRORA.Mock.LeadframeLoader.UI
{
    public partial class MockLeadframeLoaderStatusBarView: UserControl
    {
        public MockLeadframeLoaderStatusBarView()
        {
            this.InitializeComponent();
        }
    }
}
