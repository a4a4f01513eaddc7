/*
 * Defines combinable lockdown behaviour flags and the code-behind of a control that sets a due
 * date on a LockdownImpl. The edit constructor caches the DataContext whenever it changes. One
 * button sets the due date to two months from now and the other to DateTime.MaxValue. Each button
 * first sends an operator log entry, and exceptions are reported without a message.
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
    /// Each flag has its own bit, so behaviours combine; for example, IndicateDueTimeInTitle |
    /// NagAddError | InhibitTesting = 0x01 | 0x04 | 0x20 = 0x25.
    /// </summary>
    [Flags]
    public enum LockdownBits : ulong
    {
        IndicateDueTimeInTitle = 0x01,
        IndicateDueTimeWithPopupEachTimePCStarts = 0x02,
        NagAddError    = 0x04,
        NagWithPopupEachMeasurement = 0x08,
        NagWithMarksOnReports = 0x10,
        InhibitTesting = 0x20
    }

    /// <summary>
    /// Interaction logic for UserControlLockdown.xaml
    /// </summary>
    public partial class UserControlLockdown : UserControl, INotifyPropertyChanged
    {
        private bool _edit = false;
        public bool Edit { get { return _edit; } set { if (_edit != value) { _edit = value; OnPropertyChanged(); } } }

        /// <summary>
        /// Set only by the DataContextChanged handler. It is null when the context is not a
        /// LockdownImpl or when the parameterless constructor was used.
        /// </summary>
        LockdownImpl lockdown;

        public UserControlLockdown()
        {
            InitializeComponent();
        }

        public UserControlLockdown(bool edit)
            : this()
        {
            Edit = edit;

            this.DataContextChanged += (s, e) =>
            {
                lockdown = DataContext as LockdownImpl;
            };

        }

        private void btnDueDate2Months_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnDueDate2Months_Click");
            try
            {
                // The date is computed when the button is clicked, not when the control is
                // created.
                lockdown.DueDate = Utils.GetDateInMonthsFromNow(2);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, showMessage: false);
            }
        }

        private void btnDueDateUnlimited_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnDueDateUnlimited_Click");
            try
            {
                // DateTime.MaxValue is the latest possible date, so this due date can never pass.
                lockdown.DueDate = DateTime.MaxValue;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, showMessage: false);
            }
        }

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
