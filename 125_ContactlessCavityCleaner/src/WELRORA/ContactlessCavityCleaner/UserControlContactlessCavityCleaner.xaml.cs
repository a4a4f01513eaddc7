/*
 * Code-behind for the manual control panel of the contactless jaw cleaner. Each of its four
 * buttons logs the operator action and then switches the heater or the air on or off through the
 * cleaner passed to the constructor. Exceptions from these calls go to Utils.HandleException and
 * never leave the click handler. If the control was built with the parameterless constructor, no
 * cleaner is set, and a click ends in that same handler.
 */
using System;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.ContactlessCavityCleaner
{
    /// <summary>
    /// Interaction logic for UserControlContactlessCavityCleaner.xaml
    /// </summary>
    public partial class UserControlContactlessCavityCleaner : UserControl
    {
        ContactlessJawCleanerImpl contactlessCavityCleaner;

        public UserControlContactlessCavityCleaner()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent before the cleaner is stored.
        /// </summary>
        public UserControlContactlessCavityCleaner(ContactlessJawCleanerImpl contactlessCavityCleaner)
            : this()
        {
            this.contactlessCavityCleaner = contactlessCavityCleaner;
        }

        private void btnHeaterOn_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnHeaterOn_Click");
            try
            {
                contactlessCavityCleaner.ApplyHeater(true);
            }
            catch ( Exception ex )
            {
                // This also catches the configuration error raised when the heater pin was never
                // assigned.
                Utils.HandleException(ex, false);
            }
        }

        private void btnHeaterOff_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnHeaterOff_Click");
            try
            {
                contactlessCavityCleaner.ApplyHeater(false);
            }
            catch ( Exception ex )
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnAirOn_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnAirOn_Click");
            try
            {
                contactlessCavityCleaner.ApplyAir(true);
            }
            catch ( Exception ex )
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnAirOff_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnAirOff_Click");
            try
            {
                contactlessCavityCleaner.ApplyAir(false);
            }
            catch ( Exception ex )
            {
                Utils.HandleException(ex, false);
            }
        }
    }
}
