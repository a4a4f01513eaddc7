/*
 * Offers a list of automations with the first one preselected and records the choice when OK is
 * pressed. The caller reads it afterwards through GetSelectedAutomation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for WindowSelectAutomationFromList.xaml
    /// </summary>
    public partial class WindowSelectAutomationFromList : Window
    {
        private MACR_Automations _selected_automation;
        private List<MACR_Automations> _selected_automations;

        public WindowSelectAutomationFromList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// automations must not be null. An empty list leaves nothing selected, and OK then records
        /// null.
        /// </summary>
        public WindowSelectAutomationFromList(List<MACR_Automations> automations)
            : this()
        {
            _selected_automations = automations;
            dbSelectableAutomations.ItemsSource = automations;
            dbSelectableAutomations.SelectedItem = automations.FirstOrDefault();
        }

        /// <summary>
        /// Returns null until OK has been pressed, and also null if nothing was selected; a name is
        /// reported only for a non-null choice.
        /// </summary>
        public MACR_Automations GetSelectedAutomation()
        {
            Utils45.OperatorLogSend(this, "GetSelectedAutomation");
            if (_selected_automation != null)
                Utils.ReportProgress("Selected automation: " + _selected_automation.MACR_AutomationName);
            return _selected_automation;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonOK_Click");
            try
            {
                // DialogResult is set before the selection is read, so the caller sees true even
                // when the recorded choice is null.
                this.DialogResult = true;
                _selected_automation = dbSelectableAutomations.SelectedItem as MACR_Automations;
                this.Close();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, showMessage: false);
            }
        }
    }
}
