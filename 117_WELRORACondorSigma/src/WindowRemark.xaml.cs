/*
 * Dialog for editing a remark, returned to the caller in the static Remark field. The constructor
 * first seeds that field with the current remark, so a cancel leaves the caller with the unchanged
 * text. OK or the tester's DoTest button copies the text box into Remark before closing, while
 * Cancel or Delete closes without touching it. Tester button events are subscribed on Loaded and
 * removed on Unloaded.
 */
using System;
using System.Windows;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;
using System.Windows.Interop;
using System.IO.Ports;
using System.Reflection;
using System.Windows.Controls;
using WELRORA.SharedClasses;
using WELRORA.TesterInterface;

namespace WELRORA.CondorSigma
{
    public partial class WindowRemark : Window
    {
        /// <summary>
        /// Shared across all instances and read by the caller once the window has closed.
        /// </summary>
        public static string Remark;
        public WindowRemark()
        {
            InitializeComponent();
        }

        public WindowRemark(Window owner, string cur_remark, string title, string additionalInfo, ITester tester)
            : this()
        {
            this.Owner = owner;
            this.ShowInTaskbar = false;

            this.Title = title;
            // Seeding here means any close other than OK or DoTest returns the original text
            // rather than a value left by an earlier dialog.
            Remark = cur_remark;
            this.textAdditionalInfo.Text = additionalInfo;
            this.textInputRemark.Text = cur_remark;

            // The tester must implement ITesterSupportForEditingMethods, or the cast throws when
            // the window loads.
            this.Loaded += (s, e) =>
            {
                if ((tester != null))
                {
                    ((ITesterSupportForEditingMethods)tester).BtnPressed += tester_BtnPressed;
                }
            };

            this.Unloaded += (s, e) =>
            {
                if ((tester != null))
                {
                    ((ITesterSupportForEditingMethods)tester).BtnPressed -= tester_BtnPressed;
                }
            };
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Remark = textInputRemark.Text;
            Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void tester_BtnPressed(object sender, BtnPressedEventArgs e)
        {
            Utils.OperatorLogSend(string.Format("{0}.{1}('{2}')", GetType().Name, Utils45.GetNameOfCallingFunction(MethodInfo.GetCurrentMethod().Name), e.Btn));

            JoystickButtons btn = e.Btn;
            // Deferred through QueueInvoke, and any exception is passed to Utils.HandleException
            // instead of escaping the event.
            Action a = () =>
            {
                try
                {
                    // DoTest accepts the typed text like the OK button; Delete closes without storing
                    // it.
                    if (btn == JoystickButtons.DoTest)
                    {
                        Remark = textInputRemark.Text;
                        Close();
                    }
                    else if (btn == JoystickButtons.Delete)
                        Close();
                }
                catch (Exception exc)
                {
                    Utils.HandleException(exc);
                }
            };
            this.QueueInvoke(a);
        }
    }


}
