/*
 * A WPF user control that edits one SingleTrigger, which it binds as its DataContext. Browse lets
 * the user pick a file and writes its path into Application. Test launches the trigger. Both
 * handlers log the click and pass any exception to Utils.HandleException.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.DoTriggerImplByCallingExternalApplication
{
    public partial class UserControlSingleTrigger : UserControl
    {
        public SingleTrigger SingleTrigger { get; set; }
        private UserControlSingleTrigger()
        {
            InitializeComponent();
        }

        public UserControlSingleTrigger(SingleTrigger singleTrigger)
            : this()
        {
            SingleTrigger = singleTrigger;
            this.DataContext = SingleTrigger;
        }

        private void btnBrowseApplication_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnBrowseApplication_Click");
            try
            {
                // The filter lists executables first, with an option to show all files.
                OpenFileDialog openFileDialog = new OpenFileDialog()
                {
                    Filter = "Executable (*.exe)|*.exe|All files (*.*)|*.*",
                    FilterIndex = 0,
                    InitialDirectory = "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}"
                };
                bool? result = openFileDialog.ShowDialog();
                // ShowDialog returns a nullable bool, and Application changes only when it is
                // true; a cancel leaves the path as it was.
                if (result == true)
                {
                    SingleTrigger.Application = openFileDialog.FileName;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }


        private void btnTest_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnTest_Click");
            try
            {
                // The null-conditional call does nothing when no trigger has been assigned.
                SingleTrigger?.Launch();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
    }
}
