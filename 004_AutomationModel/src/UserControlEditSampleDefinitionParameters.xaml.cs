/*
 * Edits a sample definition entry. The constructor picks a default definition number, hosts a
 * choices control for the entry and binds the entry as data context. The grading run button opens
 * the entry's grading run settings, or fresh ones, in a modal window, then stores them back on the
 * entry.
 */
using System.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using WELRORA.UtilsManaged;
using System.Windows;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged45;

namespace AutomationModel
{
    /// <summary>
    /// Interaction logic for UserControlEditSampleDefinitionParameters.xaml
    /// </summary>
    public partial class UserControlEditSampleDefinitionParameters : UserControl
    {
        #region local members

        private SetSampleDefinitionEntry _SetSampleDefinitionEntry;

        #endregion

        #region constructors & destructors
        
        public UserControlEditSampleDefinitionParameters()
        {
            // InitializeComponent 
            InitializeComponent();
        }


        public UserControlEditSampleDefinitionParameters(SetSampleDefinitionEntry automationEntry, Dictionary<int, String> choices) : this()
        {
            if (automationEntry == null)
                return;

            if (choices == null)
                return;

            _SetSampleDefinitionEntry = automationEntry;

            // When no number is set, the first key of the choices is taken. With an empty
            // dictionary FirstOrDefault gives a default pair, so the number becomes 0.
            if(_SetSampleDefinitionEntry.DefinitionNr == null)            
                _SetSampleDefinitionEntry.DefinitionNr = choices.FirstOrDefault().Key;


            coChoices.Content = new UserControlDefinitionChoices(_SetSampleDefinitionEntry, choices);
            DataContext = _SetSampleDefinitionEntry;
        }


        #endregion

        #region Control events

        private void buttonGradingRunSettings_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonGradingRunSettings_Click");

            try
            {
                GradingRunSettings gradingRunSettings = _SetSampleDefinitionEntry.GradingRunForAutomation;

                // When the entry has no settings yet, a new instance is edited instead and
                // attached to the entry only after the dialog closes.
                if (gradingRunSettings == null)
                    gradingRunSettings = new GradingRunSettings(true);

                UIElement userControl = gradingRunSettings.GetGradingRunControl();

                // When no control comes back, nothing is shown and the entry is left as it was.
                if (userControl != null)
                {
                    var parent = Window.GetWindow(this);
                    var tempWin = Utils.GetSimpleWindowClose("Grading run setttings", userControl, parent, true);
                    tempWin.ShowDialog();
                    if (_SetSampleDefinitionEntry.GradingRunForAutomation == null)
                        _SetSampleDefinitionEntry.GradingRunForAutomation = new GradingRunSettings(true);
                    // The edited instance is stored however the dialog was closed.
                    _SetSampleDefinitionEntry.GradingRunForAutomation = gradingRunSettings;
                }
            }
            catch (Exception excExceptionOccurred)
            {
                Utils.HandleException(excExceptionOccurred);
            }
        }

        #endregion
    }
}
