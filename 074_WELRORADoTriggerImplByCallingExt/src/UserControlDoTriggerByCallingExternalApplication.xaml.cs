/*
 * A WPF user control that shows a DoTriggerByCallingExternalApplication through its DataContext
 * and handles three buttons. Edit and Test act on the SingleTrigger bound to the clicked button:
 * Edit opens that trigger's own editor in a modal window, and Test launches it. Save calls Save on
 * the whole object. Each handler logs the click first and passes any exception to
 * Utils.HandleException, so errors do not leave the event handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.DoTriggerImplByCallingExternalApplication
{
    public partial class UserControlDoTriggerByCallingExternalApplication : UserControl
    {
        public DoTriggerByCallingExternalApplication DoTriggerByCallingExternalApplication { get; set; }

        /// <summary>
        /// The private constructor only loads the XAML, so the public constructor must chain to it
        /// before it sets the DataContext.
        /// </summary>
        private UserControlDoTriggerByCallingExternalApplication()
        {
            InitializeComponent();
        }

        public UserControlDoTriggerByCallingExternalApplication(DoTriggerByCallingExternalApplication doTriggerByCallingExternalApplication)
            : this()
        {
            DoTriggerByCallingExternalApplication = doTriggerByCallingExternalApplication;
            // The XAML bindings resolve against the object passed in here.
            this.DataContext = doTriggerByCallingExternalApplication;
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnEdit_Click");
            try
            {
                // If the button's DataContext is not a SingleTrigger, the as cast yields null, the
                // next line throws, and the catch below reports the exception.
                var singleTrigger = ((Button)sender).DataContext as SingleTrigger;
                // The dialog's title is the trigger's Description, it hosts the trigger's
                // UserControl, and it is owned by the window that contains this control.
                var window = Utils.GetSimpleWindowClose(singleTrigger.Description, singleTrigger.UserControl, Window.GetWindow(this), true);
                window.ShowDialog();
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
                var singleTrigger = ((Button)sender).DataContext as SingleTrigger;
                singleTrigger.Launch();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnSave_Click");
            try
            {
                // This saves the whole object held by the property, not just one trigger.
                DoTriggerByCallingExternalApplication.Save();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
    }
}
