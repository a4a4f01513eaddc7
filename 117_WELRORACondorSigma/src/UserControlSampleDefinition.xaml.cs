/*
 * Edits one sample definition: the form it uses and the measurement method attached to it. The
 * sample definition is the DataContext, and the form list backs comboForms. The New, Change and
 * Load buttons each end in LoadMethodSettings, which shows the method settings dialog and, on
 * confirm, stores the method number and description. LoadMethod then refreshes the method display
 * and which button is visible. Every stored change is persisted through
 * _automationDataService.SavePendingChanges.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using WELRORA.AutomationDataService.ServiceUI;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SPCDatabase;
using WELRORA.SharedClasses;
using WELRORA.SPCModel;


namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlSampleDefinition.xaml
    /// </summary>
    public partial class UserControlSampleDefinition : UserControl
    {
        MachineParameters machineParameters;
        ITester _tester; 
        /// <summary>
        /// Set by LoadMethod from the stored method number; the Change button handler reads its
        /// METH_MethodNr.
        /// </summary>
        METH_Methods sampleMethod;
        IAutomationDataServiceUI _automationDataService;

        /// <summary>
        /// Only reachable through the public constructor, which chains here so the controls and the
        /// machine parameters exist first.
        /// </summary>
        private UserControlSampleDefinition()
        {
            InitializeComponent();
            var context = Context.GetInstance();
            machineParameters = (MachineParameters)context.MachineParameters;
        }
        
        public UserControlSampleDefinition(MACR_SampleDefinitions sampleDefinition, List<FORM_Forms> formList, ITester tester, IAutomationDataServiceUI automationDataService)
            : this()
        {
            _tester = tester;
            _automationDataService = automationDataService;

            this.DataContext = sampleDefinition;
            comboForms.DataContext = formList;
            // Index 0 is the default whenever the definition has no form number or its form is not
            // in the list.
            comboForms.SelectedIndex = 0;
            if (sampleDefinition.MACR_FormNr.HasValue)
            {
                var formsel = formList.Find(f => f.FORM_FormNr == sampleDefinition.MACR_FormNr.Value);
                if (formsel != null)
                {
                    comboForms.SelectedIndex = formList.IndexOf(formsel);
                }
                else
                {
                    comboForms.SelectedIndex = 0;
                    if (sampleDefinition.MACR_FormNr != null)
                    {
                        // A stored form number that is not in the list is cleared and saved at
                        // once, so the stored value agrees with the combo showing the first entry.
                        sampleDefinition.MACR_FormNr = null;
                        _automationDataService.SavePendingChanges();
                    }
                }
            }

            try
            {
                LoadMethod(sampleDefinition);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }

            // Deal with user actions
            ButtonNewMethod.Click += (s, e) =>
            {
                Utils.OperatorLogSend("ButtonNewMethod_Click");
                try
                {
                    NewMethod(sampleDefinition);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            };
            // Depends on sampleMethod being set by LoadMethod; the button is only made visible
            // when that lookup succeeded.
            ButtonChangeMethod.Click += (s, e) =>
            {
                Utils.OperatorLogSend("ButtonChangeMethod_Click");
                try
                {
                    ISPCMethods meth = _automationDataService.GetSPCMethodByNumber(sampleMethod.METH_MethodNr);
                    ChangeMethod(sampleDefinition, meth);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            };
            ButtonLoadMethod.Click += (s, e) =>
            {
                Utils.OperatorLogSend("ButtonLoadMethod_Click");
                try
                {
                    CopyMethod(sampleDefinition);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            };
            // FormChanged ignores changes made before the combo is loaded, so the SelectedIndex
            // settings above do not trigger a save.
            comboForms.SelectionChanged += (s, e) =>
            {
                try
                {
                    FormChanged(sampleDefinition, formList);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            };

        }


        /// <summary>
        /// Cuts a method name to at most 50 characters; for example, a 60-character name keeps its
        /// first 50 characters, and null stays null.
        /// </summary>
        private string MethodNameToSampleDefinitionDescription(string name)
        {
            if (name == null)
            {
                return null;
            }
            else
            {
                if (name.Length > 50)
                {
                    return name.Substring(0, 50);
                }
                else
                {
                    return name;
                }           
            }
        }

        /// <summary>
        /// Confirmation is asked only when a method is already attached, with No as the default
        /// answer. The chosen method is read from the static WindowSelectMethod.MethodNr after the
        /// dialog closes. A copy is created and opened with insert set to true, so cancelling the
        /// settings deletes that copy.
        /// </summary>
        private void CopyMethod(MACR_SampleDefinitions sampleDefinition)
        {
            Utils45.LogFunctionCall(this, "CopyMethod");
            bool acceptOverwrite = false;
            if(!sampleDefinition.MACR_MethodNr.HasValue)
            {
                acceptOverwrite = true;
            }
            else if(MessageBoxResult.Yes == Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), WELRORA.CondorSigma.Resources.The_current_method_will_be_overwritten_with_the_copied_method_Are_you_sure,
                     MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, false))
            {
                acceptOverwrite = true;
            }

            if (acceptOverwrite)
            {
                // Select the method 
                WindowSelectMethod win = new WindowSelectMethod(Window.GetWindow(this), _tester);
                win.ShowDialog();

                if (WindowSelectMethod.MethodNr != null)
                {
                    int methodNr = WindowSelectMethod.MethodNr.Value;
                    ISPCMethods selMethod = _automationDataService.GetSPCMethodByNumber(methodNr);
                    if (selMethod != null)
                    {
                        // make a copy of the selected method
                        ISPCMethods copiedMethod = _automationDataService.CopyMethod(selMethod, true);
                        if (copiedMethod != null)
                        {
                            // Stores the truncated name now; if the settings dialog is confirmed,
                            // LoadMethodSettings then overwrites it with the method's full name.
                            sampleDefinition.MACR_DefinitionDescription = MethodNameToSampleDefinitionDescription(copiedMethod.MethodName);
                            _automationDataService.SavePendingChanges();
                            LoadMethodSettings(sampleDefinition, copiedMethod, true);
                            LoadMethod(sampleDefinition);
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Starts from the no-method state, with New visible and Change collapsed. It switches to
        /// Change only when both the method record and its settings object are found. The force
        /// range is shown in the user's culture only when the method has a range and a user is
        /// logged in.
        /// </summary>
        private void LoadMethod(MACR_SampleDefinitions sampleDefinition)
        {
            Utils45.LogFunctionCall(this, "LoadMethod");
            IMethod meth = null;
            // default mode is: no items selected
            ButtonChangeMethod.Visibility = Visibility.Collapsed;
            ButtonNewMethod.Visibility = Visibility.Visible;

            if (sampleDefinition.MACR_MethodNr.HasValue)
            {
                sampleMethod = _automationDataService.GetMethodByNumber(sampleDefinition.MACR_MethodNr.Value);

                meth = _automationDataService.GetMethodSetting(sampleMethod) as IMethod;
                if (sampleMethod != null && meth != null)
                {
                    // Method exists, so check method mode
                    ButtonNewMethod.Visibility = Visibility.Collapsed;
                    ButtonChangeMethod.Visibility = Visibility.Visible;

                    groupMethod.DataContext = sampleMethod;
                    textMethodName.Text = sampleMethod.METH_MethodName;
                    User user = machineParameters.CurrentUser;

                    if (sampleMethod.METH_SensorMaxForceRange != null && user != null)
                    {
                        FormatterForceToUserPreference converter = new FormatterForceToUserPreference();
                        textForceRange.Text = converter.Convert((double)sampleMethod.METH_SensorMaxForceRange.Value, typeof(string), null, user.Culture).ToString();
                        textForceUnit.Text = UnitForcePreset.Unit;
                    }
                }
            }
        }

        /// <summary>
        /// The user picks a method type; the method built from it is inserted and marked as an
        /// automation method, then opened with insert set to true, so cancelling removes it again.
        /// </summary>
        private void NewMethod(MACR_SampleDefinitions sampleDefinition)
        {
            Utils45.LogFunctionCall(this, "NewMethod");
            try
            {
                IMethod meth = SPCModel.SPCModel.ShowMethodTypeSelectionView();

                if (meth != null)
                {
                    // Show the method settings control and write all settings to datamodel
                    ISPCMethods spcmeth = _automationDataService.InsertMethodObject(meth.GetSampleMethod());
                    spcmeth.AutomationMethod = true;

                    if (spcmeth != null)
                    {
                        LoadMethodSettings(sampleDefinition, spcmeth, true);
                        LoadMethod(sampleDefinition);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }

        }

        /// <summary>
        /// Opens the existing method with insert set to false, so cancelling leaves the method in
        /// place and only LoadMethod refreshes the display.
        /// </summary>
        private void ChangeMethod(MACR_SampleDefinitions sampleDefinition, ISPCMethods spcmethod)
        {
            Utils45.LogFunctionCall(this, "ChangeMethod");
            try
            {
                LoadMethodSettings(sampleDefinition, spcmethod, false);
                			
			    LoadMethod(sampleDefinition);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }            
        }

        private void LoadMethodSettings(MACR_SampleDefinitions sampleDefinition, ISPCMethods spcmethod, bool insert)
        {
            // A null dialog result counts as cancel through GetValueOrDefault.
            if (SPCModel.SPCModel.ShowMethodSettingsControlForMethod(spcmethod, true).GetValueOrDefault())
            {
                sampleDefinition.MACR_MethodNr = spcmethod.MethodNr;
                sampleDefinition.MACR_DefinitionDescription = spcmethod.MethodName;
                _automationDataService.SavePendingChanges();
            }
            else
            {
                // Cancel is pressed, undo created method
                if (insert)
                {
                    _automationDataService.DeleteMethod(spcmethod);
                }

            }
        }


        /// <summary>
        /// Acts only once comboForms is loaded; form number 0 is stored as null, meaning no form,
        /// and any other form number is stored as it is.
        /// </summary>
        private void FormChanged(MACR_SampleDefinitions sampleDefinition, List<FORM_Forms> formlist)
        {
            if (comboForms.IsLoaded)
            {
                Utils45.LogFunctionCall(this, "FormChanged");
                FORM_Forms selForm = comboForms.SelectedItem as FORM_Forms;
                if (selForm != null)
                {
                    // Save the current selection in the sampledefinition
                    if (selForm.FORM_FormNr == 0)
                    {
                        sampleDefinition.MACR_FormNr = null;
                    }
                    else
                    {
                        sampleDefinition.MACR_FormNr = selForm.FORM_FormNr;
                    }
                    _automationDataService.SavePendingChanges();
                }
            }
        }
    }
}
