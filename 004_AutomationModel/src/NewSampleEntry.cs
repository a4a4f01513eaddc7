/*
 * Starts a new sample in the base control as an automation step, using the sample definition
 * chosen for this entry. Execute closes the sample recorded in the definition when it has a
 * positive number, opens a new one when a form number is set, and writes the new sample number
 * back to the definition.
 */
using System;
using System.Xml.Serialization;
using System.Windows;
using SharedClasses;
using WELRORA.SharedClasses;

namespace AutomationModel {
	[Serializable]
	public class NewSampleEntry : AutomationEntryWithSampleDefinition {
		[XmlIgnore]
		public override string TypeName {
			get { return Resources.New_sample; }
		}

		public NewSampleEntry() {
			CommandType = (int)AutomationEntryCommandType.NewSample;
		}

		public override System.Windows.UIElement GetEditControl() {
			return new UserControlDefinitionChoices(this, GetChoices());
		}

		public override void Execute(bool safeZHeight = true) {
			RunSettings runSettings = GetActiveRunSettings();			
			SampleDefinition sampleDefinition = GetSampleDefinition();
			// A SampleNr of 0 or less means no open sample to close.
			if(sampleDefinition.SampleNr > 0) {
				runSettings.BaseControl.CloseCurrentSample(sampleDefinition.SampleNr);
			}
			if(sampleDefinition.FormNr != null) {

				var remote = runSettings.RemoteHostParameters;
				// Remote host form name and key-value pairs are passed only when remote parameters
				// exist; otherwise null is passed for both.
				var sampleNr = runSettings.BaseControl.NewCurrentSample(sampleDefinition.Method, sampleDefinition.FormNr, sampleDefinition.AutoscanBarcode, sampleDefinition.ExternalBarcodeScanner, 
					remote?.formName, remote?.formKeyValuePairs);
				// A null result leaves the old SampleNr in place, which is then closed again on
				// the next run.
				if(sampleNr != null) {
					sampleDefinition.SampleNr = (int)sampleNr;
				}
			}
		}

		/// <summary>
		/// Get a string representation of this automation entry including all parameters
		/// </summary>
		/// <returns>string representation of this automation entry including all parameters</returns>
		public override string ToString() {
			// DefinitionNr indexes the choice list; with no definition the name shows as empty.
			string choice = null;
			if(DefinitionNr != null) {
				int? nr = DefinitionNr;
				var choices = GetChoices();
				choice = choices[(int)nr];
			}
			return string.Format("New sample entry, Definition name: {0}", choice);
		}

	}
}
