using System;
using System.Threading.Tasks;
using System.Windows.Input;
using AutomationModel.Services;
using WELRORA.Wpf.MVVM;
namespace AutomationModel.Entries
{
	[Serializable()]
	public class TakePictureEntry : AutomationEntryWithSampleDefinition
	{
		#region fields
		bool _storePictureForLatestMeasurement;
		bool _useOCR;
		byte[]? _ocrScript;
		#endregion
		/// <summary>
		/// returns name for entry type
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public override string TypeName
		{
			get
			{
				return Resources.TakePicture;
			}
		}
		/// <summary>
		/// Command to create the script for text checking in the image.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public ICommand EditScanTextScriptCommand { get; private set; }
		/// <summary>
		/// true if picture should be stored for the latest measured sample
		/// </summary>
		public bool StorePictureForLatestMeasurement
		{
			get
			{
				return _storePictureForLatestMeasurement;
			}
			set
			{
				if (_storePictureForLatestMeasurement != value)
				{
					_storePictureForLatestMeasurement = value;
					OnPropertyChanged(nameof(StorePictureForLatestMeasurement));
				}
			}
		}
		/// <summary>
		/// true, if picture parser should be used
		/// </summary>
		public bool UseOCR
		{
			get
			{
				return _useOCR;
			}
			set
			{
				if (_useOCR != value)
				{
					_useOCR = value;
					OnPropertyChanged(nameof(UseOCR));
				}
			}
		}
		/// <summary>
		/// true, if the image processing service offers text or barcode and data code scanning
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public bool? OCRAvailable
		{
			get
			{
				var runSettings = GetActiveRunSettings();
				// Either OCR or barcode and data code scanning is enough; with no run settings or
				// service this returns false, never null.
				return runSettings?.ImageProcessingService?.IsOCRServiceAvailable() == true || runSettings?.ImageProcessingService?.IsBarCodeAndDataCodeServiceAvailable() == true;
			}
		}
		/// <summary>
		/// Byte array to save script for text checking in the image.
		/// </summary>
		public byte[]? OCRScript
		{
			get
			{
				return _ocrScript;
			}
			set
			{
				// Compares array references, not contents, so assigning a changed copy raises the
				// change notification.
				if (_ocrScript != value)
				{
					_ocrScript = value;
					OnPropertyChanged(nameof(OCRScript));
				}
			}
		}
		/// <summary>
		/// Constructor sets command to create OCR script for text checking in the image.
		/// </summary>
		public TakePictureEntry()
		{
			EditScanTextScriptCommand = new DelegateCommand(EditImageProcessingScanTextResult(), "TakePictureEntry.EditScanTextScriptCommand", true);
		}
		/// <summary>
		/// asynchronous method to execute entry
		/// </summary>
		/// <param name="entry">automation entry with sample number and sequence number</param>
		/// <param name="useSafeZHeight">useSafeZHeight true to use the save height for the moves</param>
		/// <returns></returns>
		public override async Task ExecuteAsync(IndexedAutomationEntry entry, bool useSafeZHeight = true, bool error = false)
		{
			SetIndexedAutomationEntry(entry);
			var tester = GetTester();
			var runSettings = GetActiveRunSettings();
			string? mediaFileName = null;
			var sampleDef = GetSampleDefinition();
			if (StorePictureForLatestMeasurement)
			{
				if (sampleDef != null)
				{
					// The file name comes from the current sample number and its current sequence
					// number, so the picture joins the latest measurement of that sample.
					mediaFileName = runSettings.BaseControl.GetMeasurementFileNameWithAdditionalInfo(sampleDef.GetCurrentSampleNr(),
						sampleDef.CurrentSequenceNrForSampleNr(sampleDef.GetCurrentSampleNr()));
					// No picture is taken when no measurement file name is returned, and the
					// screen is then not refreshed.
					if (!string.IsNullOrEmpty(mediaFileName))
					{
						await TakePictureDuringAutomationService.TakePictureAsync(tester,
						mediaFileName, runSettings, tester.GetPosition(false, true), true).ConfigureAwait(false);
						// Refreshes the pictures shown for the current sample after the new one is
						// stored.
						runSettings.BaseControl.UpdatePicturesOnScreen(sampleDef.GetCurrentSampleNr());
					}
				}
			}
			else
			{
				// Any missing link in this chain yields null, and then no picture is taken.
				mediaFileName = GetAutomation()?.AutomationModelServices?.GetMachineParameters()?.SuggestMediaFilename();
				if (!string.IsNullOrEmpty(mediaFileName))
				{
					await TakePictureDuringAutomationService.TakePictureAsync(tester, mediaFileName, runSettings, tester.GetPosition(false, true), false).ConfigureAwait(false);
				}
			}
			// OCR runs only when enabled and a script exists; mediaFileName may still be null here
			// if no picture was taken, and it is passed on unchanged.
			if (UseOCR && OCRScript != null)
			{
				// The monitor is switched on before analysis and switched off again only when
				// runSettings is not null.
				runSettings?.ImageProcessingService?.ImageProcessingMonitor(true);
				string? ret = runSettings?.ImageProcessingService?.ExecuteAnalyseForOCROrBarCodeDataCode(
					mediaFileName, OCRScript);
				if (runSettings != null)
				{
					// The result is kept on the run settings for later steps; a null result
					// overwrites any earlier scanned text.
					runSettings.ScannedTextResult = ret;
					// Waits two seconds before closing the monitor so the result stays visible.
					await Task.Delay(2000).ConfigureAwait(false);
					((WELRORA.SigmaInterfaces.IAOIImageprocessingInterface)runSettings.ImageProcessingService)?.ImageProcessingMonitor(false);
				}
			}
			ClearIndexedAutomationEntry();
		}
		/// <summary>
		/// Opens the editor for creating a script that determines whether a valid text was detected in the image.
		/// </summary>
		/// <returns></returns>
		private Action<object?> EditImageProcessingScanTextResult()
		{
			return (_) =>
			{
				var runSettings = GetActiveRunSettings();
				var tester = GetTester();

				// Starts the editor from the stored script, which may be null for a new script.
				byte[]? tmpBuf = OCRScript;

				var tmp = runSettings?.ShapeModelDictionary;

				var imageProcessingService = runSettings?.ImageProcessingService;
				if (imageProcessingService != null)
				{
					string? tmpPath = ((WELRORA.SigmaInterfaces.IAOIImageprocessingInterface?)runSettings?.ImageProcessingService)?.GetHalconImagePath();
					if (!string.IsNullOrEmpty(tmpPath))
					{
						// The shape model dictionary of the active run is handed to the shared
						// singleton before the editor opens.
						WELRORA.ImageProcessing.Models.ShapeModelDictionarySingleton.Instance.SetDictionary(tmp);
						tmpBuf = imageProcessingService.OpenScannedTextDetectionEditor(tmpPath, tmpBuf, tester.GetCameraControlsForAutomationEditor(),
							tester as WELRORA.SigmaInterfaces.IGetStagePosition);
						// A null editor result keeps the existing script.
						if (tmpBuf != null)
							OCRScript = tmpBuf;
					}
				}
			};
		}
	}
}
