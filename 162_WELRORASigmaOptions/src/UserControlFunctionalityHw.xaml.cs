/*
 * Defines combinable hardware package flags and the code-behind of a control that acts on a
 * FunctionalityHwImpl. When the control is built with the edit argument, it caches its DataContext
 * each time that context changes. Each button first sends an operator log entry and then calls
 * MkNoOptions or MkAllOptions on the cached object. Any exception from those calls goes to
 * HandleException without a message.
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
    /// The values are distinct powers of two, so packages combine in one ulong mask; for example,
    /// MediumForcePackage | HighSpeedPackage gives 0x01 | 0x04 = 0x05.
    /// </summary>
    [Flags]
    public enum FunctionalityHwBits : ulong
    {
        MediumForcePackage = 0x01,
        MediumSpeedPackage = 0x02,
        HighSpeedPackage   = 0x04,
        AccuracyTuningPackage = 0x08,
        HighForcePackage      = 0x10,
    }

    /// <summary>
    /// Interaction logic for UserControlFunctionalityHw.xaml
    /// </summary>
    public partial class UserControlFunctionalityHw : UserControl, INotifyPropertyChanged
    {
        private bool _edit = false;
        /// <summary>
        /// The event is raised only when the value really changes, so setting the same value again
        /// triggers no binding refresh.
        /// </summary>
        public bool Edit { get { return _edit; } set { if (_edit != value) { _edit = value; OnPropertyChanged(); } } }

        /// <summary>
        /// Only the DataContextChanged handler sets this field. The `as` cast leaves it null when
        /// the context is not a FunctionalityHwImpl, and it also stays null if the parameterless
        /// constructor was used.
        /// </summary>
        FunctionalityHwImpl functionality;

        public UserControlFunctionalityHw()
        {
            InitializeComponent();
        }

        public UserControlFunctionalityHw(bool edit)
            : this()
        {
            Edit = edit;

            // Refreshing the field on every context change keeps the buttons working on the
            // current object rather than on one that has been replaced.
            this.DataContextChanged += (s, e) =>
            {
                functionality  = DataContext as FunctionalityHwImpl;
            };

        }

        private void btnMkLite_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnMkLite_Click");
            try
            {
                functionality.MkNoOptions();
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
                functionality.MkAllOptions();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, showMessage: false);
            }
        }

        /// <summary>
        /// CallerMemberName supplies the calling member's name, so a call from the Edit setter
        /// raises the event with "Edit".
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
