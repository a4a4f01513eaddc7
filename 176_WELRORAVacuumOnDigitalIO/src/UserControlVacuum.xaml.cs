/*
 * Code-behind for the vacuum panel, bound to an AirValveImpl through its DataContext. Its buttons
 * switch a single valve's output directly or ask the valve object to save its configuration. Any
 * exception goes to the shared handler instead of leaving the click handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.VacuumOnDigitalIO
{
    /// <summary>
    /// Interaction logic for UserControlVacuum.xaml
    /// </summary>
    public partial class UserControlVacuum : UserControl
    {
        #region fields
        readonly AirValveImpl airValveImpl;
        #endregion

        #region constructors
        public UserControlVacuum()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The DataContext lets the XAML bind to AirValveItems, while the field is kept for the
        /// save button.
        /// </summary>
        public UserControlVacuum(AirValveImpl airValveImpl) : this()
        {
            this.DataContext = airValveImpl;
            this.airValveImpl = airValveImpl;
        }
        #endregion

        #region event handlers
        /// <summary>
        /// The button's DataContext is expected to be an AirValveItem; other contexts do nothing.
        /// Writing the item's output directly skips the Enabled check and vacuum-detect
        /// notification done in AirValveImpl.Apply, and an item with no output throws here, which
        /// the catch passes on.
        /// </summary>
        private void btnSetOutValueOff_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                AirValveItem airValveItem = (sender as Button).DataContext as AirValveItem;
                if (airValveItem != null)
                {
                    airValveItem.DigitalOutput.Write(false);
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        /// <summary>
        /// Mirrors the off handler but writes true, with the same direct write and error handling.
        /// </summary>
        private void btnSetOutValueOn_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                AirValveItem airValveItem = (sender as Button).DataContext as AirValveItem;
                if (airValveItem != null)
                {
                    airValveItem.DigitalOutput.Write(true);
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        /// <summary>
        /// Raises the valve object's save request with its current configuration; with the
        /// parameterless constructor the field is null, so this would throw into the catch.
        /// </summary>
        private void btnSaveConfiguration_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                airValveImpl.RequestSaveConfiguration();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }
        #endregion
    }
}
