/*
 * Defines combinable software package flags and the code-behind of a control that acts on a
 * FunctionalitySwImpl. The edit constructor caches the DataContext whenever it changes, and every
 * button first sends an operator log entry. Two buttons call mkNoOptions or mkAllOptions inside a
 * try/catch that reports errors without a message. The other six buttons set one package's end
 * time, either to two months from now or to DateTime.MaxValue.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SigmaOptions
{
    /// <summary>
    /// The powers of two combine into one mask; for example, AdvancedAccuracyTuningPackage |
    /// FullAutomationPackage = 0x01 | 0x04 = 0x05.
    /// </summary>
    [Flags]
    public enum FunctionalitySwBits : ulong
    {
        AdvancedAccuracyTuningPackage = 0x01,
        ManualAutomationPackage = 0x02,
        FullAutomationPackage = 0x04
    }

    /// <summary>
    /// Interaction logic for UserControlFunctionalitySw.xaml
    /// </summary>
    public partial class UserControlFunctionalitySw : UserControl, INotifyPropertyChanged
    {
        private bool _edit = false;
        /// <summary>
        /// PropertyChanged is raised only when the value actually differs from the current one.
        /// </summary>
        public bool Edit { get { return _edit; } set { if (_edit != value) { _edit = value; OnPropertyChanged(); } } }

        /// <summary>
        /// This field is set only by the DataContextChanged handler from the edit constructor. It
        /// is null when the context is not a FunctionalitySwImpl.
        /// </summary>
        FunctionalitySwImpl functionality;

        public UserControlFunctionalitySw()
        {
            InitializeComponent();
        }

        public UserControlFunctionalitySw(bool edit)
            : this()
        {
            Edit = edit;

            // The field is re-read on each context change, so the handlers below always write to
            // the object currently bound.
            this.DataContextChanged += (s, e) =>
            {
                functionality = DataContext as FunctionalitySwImpl;
            };

        }

        private void btnMkLite_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnMkLite_Click");
            try
            {
                functionality.mkNoOptions();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, showMessage: false);
            }
        }

        private void btnMkFull_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnMkFull_Click");
            try
            {
                functionality.mkAllOptions();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, showMessage: false);
            }
        }

        /// <summary>
        /// The end time is computed by Utils.GetDateInMonthsFromNow(2) at the moment of the click.
        /// This handler has no local try/catch, so exceptions from the setter are not handled here.
        /// </summary>
        private void btn_D_2MonthsTrial_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btn_D_2MonthsTrial_Click");
            functionality.EndTimeAdvancedAccuracyTuningPackage = Utils.GetDateInMonthsFromNow(2);
        }

        /// <summary>
        /// DateTime.MaxValue is the latest representable date, so an end time set this way is never
        /// reached.
        /// </summary>
        private void btn_D_Unlimited_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btn_D_Unlimited_Click");
            functionality.EndTimeAdvancedAccuracyTuningPackage = DateTime.MaxValue;
        }

        /// <summary>
        /// Same pattern as the first pair, applied to the ManualAutomationPackage end time.
        /// </summary>
        private void btn_F_2MonthsTrial_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btn_F_2MonthsTrial_Click");
            functionality.EndTimeManualAutomationPackage = Utils.GetDateInMonthsFromNow(2);
        }

        private void btn_F_Unlimited_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btn_F_Unlimited_Click");
            functionality.EndTimeManualAutomationPackage = DateTime.MaxValue;
        }

        /// <summary>
        /// Same pattern, applied to the FullAutomationPackage end time.
        /// </summary>
        private void btn_G_2MonthsTrial_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btn_G_2MonthsTrial_Click");
            functionality.EndTimeFullAutomationPackage = Utils.GetDateInMonthsFromNow(2);
        }

        private void btn_G_Unlimited_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btn_G_Unlimited_Click");
            functionality.EndTimeFullAutomationPackage = DateTime.MaxValue;
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, for example "Edit".
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public new event PropertyChangedEventHandler PropertyChanged;
    }
}
