/*
 * Code-behind for a user control that shows an optional caller-supplied element inside its
 * overview placeholder.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlInfo.xaml
    /// </summary>
    public partial class UserControlInfo : UserControl
    {
        public UserControlInfo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The base constructor must run first, because placeHolderOverview exists only after
        /// InitializeComponent.
        /// </summary>
        public UserControlInfo(UIElement overview) : this()
        {
            placeHolderOverview.Content = overview;
        }
    }
}
