/*
 * Code-behind whose constructor only loads the XAML content; the control keeps no state and does
 * not track its data context.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.SigmaOptions
{
    public partial class UserControlOptionWithTrialPeriod : UserControl
    {

        public UserControlOptionWithTrialPeriod()
            : base()
        {
            InitializeComponent();
        }

        private void btn_2MonthsTrial_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btn_Unlimited_Click(object sender, RoutedEventArgs e)
        {

        }

    }
}
