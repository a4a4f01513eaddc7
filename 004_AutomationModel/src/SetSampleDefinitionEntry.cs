/*
 * When executed, copies the entry's barcode, grading and picture-run settings onto the sample
 * definition from GetSampleDefinition. If that definition has a form number, it asks BaseControl
 * to create a new current sample and stores the returned number in SampleNr. A null result throws
 * RunAutomationException. The editor receives the definition choices from GetChoices, and ToString
 * looks up the chosen definition's name in the same choices.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;

namespace AutomationModel
{
    [Serializable]
    public class SetSampleDefinitionEntry : AutomationEntryWithSampleDefinition
    {
        [XmlIgnore]
        public override string TypeName
        {
            get { return Resources.Set_sample_definition; }

        }
        private bool _automaticBarcodeScan;

        /// <summary>
        /// This setter and the other flag setters raise PropertyChanged only when the value
        /// actually changes.
        /// </summary>
        public bool AutomaticBarcodeScan
        {
            get { return _automaticBarcodeScan; }
            set
            {
                if (_automaticBarcodeScan != value)
                {
                    _automaticBarcodeScan = value;
                    OnPropertyChanged("AutomaticBarcodeScan");
                }
            }
        }

        private bool _ExternalBarcodeScanner;

        public bool ExternalBarcodeScanner
        {
            get { return _ExternalBarcodeScanner; }
            set
            {
                if (_ExternalBarcodeScanner != value)
                {
                    _ExternalBarcodeScanner = value;
                    OnPropertyChanged("ExternalBarcodeScanner");
                }
            }
        }

        private bool _performAutoGradingWhenClosed;

        public bool PerformAutoGradingWhenClosed
        {
            get { return _performAutoGradingWhenClosed; }
            set
            {
                if (_performAutoGradingWhenClosed != value)
                {
                    _performAutoGradingWhenClosed = value;
                    OnPropertyChanged("PerformAutoGradingWhenClosed");
                }
            }
        }

        private bool _performPictureRunWhenClosed;
        public bool PerformPictureRunWhenClosed
        {
            get { return _performPictureRunWhenClosed; }
            set
            {
                if (_performPictureRunWhenClosed != value)
                {
                    _performPictureRunWhenClosed = value;
                    OnPropertyChanged("PerformPictureRunWhenClosed");
                }
            }
        }
        

        /// <summary>
        /// Starts with a constructed GradingRunSettings, so a new entry never holds null here. The
        /// setter stores a value as given, null included. Exceptions from the assignment or from
        /// PropertyChanged go to HandleException and are not thrown back to the caller.
        /// </summary>
        private GradingRunSettings _GradingRunForAutomation = new GradingRunSettings(true);


        public GradingRunSettings GradingRunForAutomation
        {
            get
            {
                return _GradingRunForAutomation;
            }

            set { try { _GradingRunForAutomation = value; OnPropertyChanged("GradingRunForAutomation"); } catch (Exception e) { e.HandleException(); } }
        }

        public SetSampleDefinitionEntry()
        {
            CommandType = (int)Tools.AutomationParameterSetCameraProgram.SetSampleDefinitionFunc;
        }

        public override void Execute(bool safeZHeight = true)
        {
            RunSettings runSettings = GetActiveRunSettings();
            SampleDefinition sampleDefinition = GetSampleDefinition();
            // These settings are applied before the form step, so they stay on the definition even
            // when sample creation then fails.
            sampleDefinition.GradingRunForAutomation = GradingRunForAutomation;
            sampleDefinition.AutoscanBarcode = AutomaticBarcodeScan;
            sampleDefinition.ExternalBarcodeScanner = ExternalBarcodeScanner;
            sampleDefinition.PerformAutoGradingWhenClosed = PerformAutoGradingWhenClosed;
            sampleDefinition.PerformPictureRunWhenClosed = PerformPictureRunWhenClosed;
            
            //this must only be done if there is a form
            if (sampleDefinition.FormNr != null)
            {

                var remoteHostParameters = runSettings.RemoteHostParameters;
                // The form name and key/value pairs come from RemoteHostParameters and are passed
                // as null when no remote host parameters exist.
                int? definitionNr = runSettings.BaseControl.NewCurrentSample(sampleDefinition.Method, sampleDefinition.FormNr, AutomaticBarcodeScan, ExternalBarcodeScanner, remoteHostParameters?.formName, remoteHostParameters?.formKeyValuePairs);
            // A null number means no sample was created. The run stops with
            // ErrorInFormFieldAndValues and SampleNr is left unchanged.
            if (definitionNr == null)
                throw new RunAutomationException("No sample created. Form was canceled or incorrect input!", AutomationApplicationErrors.ErrorInFormFieldAndValues);
            sampleDefinition.SampleNr = definitionNr.Value;
        }
        
        }

        public override UIElement GetEditControl()
        {
            return new UserControlEditSampleDefinitionParameters(this, GetChoices());
        }

        public override string ToString()
        {
            // The name stays empty when DefinitionNr or the choices are null. A missing key sets
            // it to null, which string.Format also prints as empty.
            string definitionName = string.Empty;
            Dictionary<int, string> choices = GetChoices();
            if (DefinitionNr != null && choices != null)
                choices.TryGetValue(DefinitionNr.Value, out definitionName);
            return string.Format("Set sample definition entry, Definition name: {0}", definitionName);
        }


    }
}
