using System;
using WELRORA.CameraManagementService;
using WELRORA.CameraService;
using WELRORA.CondorSigma;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.CameraService.UI.BackwardsCompatibility;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.HalconScriptRunner.UI;
using WELRORA.NuGet.DialogService;

using WELRORA.SubstrateMapService.ServiceUI;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using AutomationModel.Matrices;
using AutomationModel.Helpers;
using AutomationModel.Services;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace AutomationModel.Entries
{
	/// <summary>
	/// Contains the settings to start a new sample run.
	/// </summary>
	[Serializable]
	public class SetSampleDefinitionEntry : AutomationEntryWithSampleDefinition
	{
		/// <summary>
		/// The constructor argument is passed in as true; its meaning is given by
		/// GradingRunSettings.
		/// </summary>
		private WELRORA.CondorSigma.GradingRunSettings _GradingRunForAutomation = new WELRORA.CondorSigma.GradingRunSettings(true);

		private bool _performAutoGradingWhenClosed;
		private bool _performPictureRunWhenClosed;
		private bool _showGradingOverViewWhenClosed;
		private bool _offline;
		private bool _fullAutomationRun;
		private PictureRunSettings _pictureRunSettings = new PictureRunSettings();
		private bool _preFillForm = true;

		/// <inheritdoc/>
		[XmlIgnore]
		public override string TypeName
		{
			get { return Resources.Set_sample_definition; }
		}

		/// <summary>
		/// Should autoGrading be performed for autosave
		/// </summary>
		public bool PerformAutoGradingWhenClosed
		{
			get
			{
				return _performAutoGradingWhenClosed;
			}
			set
			{
				if (_performAutoGradingWhenClosed != value)
				{
					_performAutoGradingWhenClosed = value;
					OnPropertyChanged(nameof(PerformAutoGradingWhenClosed));
				}
			}
		}

		/// <summary>
		/// Should picture run be performed after the run
		/// </summary>
		public bool PerformPictureRunWhenClosed
		{
			get
			{
				return _performPictureRunWhenClosed;
			}
			set
			{
				if (_performPictureRunWhenClosed != value)
				{
					_performPictureRunWhenClosed = value;
					OnPropertyChanged(nameof(PerformPictureRunWhenClosed));
				}
			}
		}

		/// <summary>
		/// Should the grading overview be shown after the run
		/// </summary>
		public bool ShowGradingOverViewWhenClosed
		{
			get
			{
				return _showGradingOverViewWhenClosed;
			}
			set
			{
				if (_showGradingOverViewWhenClosed != value)
				{
					_showGradingOverViewWhenClosed = value;
					OnPropertyChanged(nameof(ShowGradingOverViewWhenClosed));
				}
			}
		}

		/// <summary>
		/// If the bond heads should be offline at the start of the run.
		/// </summary>
		public bool Offline
		{
			get
			{
				return _offline;
			}
			set
			{
				if (_offline != value)
				{
					_offline = value;
					OnPropertyChanged(nameof(Offline));
				}
			}
		}

		/// <summary>
		/// When the value is true, the run will always go through grab, save image and grade automatically, otherwise the operator needs to confirm.
		/// </summary>
		public bool FullAutomationRun
		{
			get
			{
				return _fullAutomationRun;
			}
			set
			{
				if (_fullAutomationRun != value)
				{
					_fullAutomationRun = value;
					OnPropertyChanged(nameof(FullAutomationRun));
				}
			}
		}

		/// <summary>
		/// Grading run settings
		/// </summary>
		public WELRORA.CondorSigma.GradingRunSettings GradingRunForAutomation
		{
			get { return _GradingRunForAutomation; }
			set
			{
				// Exceptions from property change handlers are handled here so that setting the
				// value cannot fail for the caller.
				try
				{
					_GradingRunForAutomation = value;
					OnPropertyChanged(nameof(GradingRunForAutomation));
				}
				catch (Exception e)
				{
					Utils.HandleException(e, false);
				}
			}
		}

		/// <summary>
		/// PictureRun settings
		/// </summary>
		public PictureRunSettings PictureRunSettings
		{
			get
			{
				return _pictureRunSettings;
			}
			// The value is stored as given, with no equality check, so every set raises a change
			// notification, also for null.
			set
			{
				_pictureRunSettings = value;
				OnPropertyChanged(nameof(PictureRunSettings));
			}
		}
		/// <summary>
		/// True to prefill form with the last values used (in operator panel and stand alone has this been possible)
		/// </summary>
		public bool PreFillForm
		{
			get { return _preFillForm; }
			set
			{
				if (_preFillForm != value)
				{
					_preFillForm = value;
					OnPropertyChanged(nameof(PreFillForm));
				}
			}
		}

		/// <summary>
		/// New empty entry.
		/// </summary>
		public SetSampleDefinitionEntry()
		{
			CommandType = (byte)ENAutomationCommandTypes.SetSampleDefinition;
		}

		/// <inheritdoc/>
		public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
		{
			IAmContainer container = Parent;
			// Inside a matrix entry the run is started per element, so this entry does nothing on
			// its own.
			if (container is MatrixEntry) //Is part of a repeating container, the operator or WMX will start each run
			{
				return Task.CompletedTask;
			}

			SetSampleDefinition(null, null);

			return Task.CompletedTask;
		}

		internal SampleDefinition GetSampleDefinitionForSampleDefinitionEntry()
		{
			var sampleDef = GetSampleDefinition();
			// A missing sample definition stops the automation with an error that points to a
			// method not being selected.
			if (sampleDef == null)
			{
				throw new RunAutomationException("The sample definition is not good. Did you select a method?",
					AutomationApplicationErrors.SampleDefinitionPossiblyHasNoMethod);
			}

			return sampleDef;
		}

		internal void SetSampleDefinition(int? locationX, int? locationY)
		{
			RunSettings runSettings = GetActiveRunSettings();
			SampleDefinition sampleDefinitionToUse = GetSampleDefinitionForSampleDefinitionEntry();
			// All settings of this entry are copied onto the definition before the sample is
			// created, so the new run starts with them.
			sampleDefinitionToUse.GradingRunForAutomation = GradingRunForAutomation;
			sampleDefinitionToUse.PerformAutoGradingWhenClosed = PerformAutoGradingWhenClosed;
			sampleDefinitionToUse.PerformPictureRunWhenClosed = PerformPictureRunWhenClosed;
			sampleDefinitionToUse.PictureRunSettings = PictureRunSettings;
			sampleDefinitionToUse.ShowGradingOverViewWhenClosed = ShowGradingOverViewWhenClosed;
			sampleDefinitionToUse.Offline = Offline;
			sampleDefinitionToUse.FullAutomationRun = FullAutomationRun;
			sampleDefinitionToUse.PreFillForm = PreFillForm;

			var w = GetAutomation();
			// Without an automation the new sample is never started, and no error is raised.
			w?.WrapAroundWaitingOnOperatorConfirmation(() =>
			{
				// The location stays null when called from ExecuteAsync; only callers that pass
				// cell coordinates give a position.
				AutomationServices.NewSample(sampleDefinitionToUse, runSettings, locationX, locationY);
			});
		}

		/// <inheritdoc/>
		public override string ToString()
		{
			string defName = string.Empty;
			var choices = GetChoices();
			// The definition name stays empty when no definition is chosen or its number is not
			// among the choices.
			if(DefinitionNr.HasValue && choices != null)
            {
				choices.TryGetValue(DefinitionNr.Value, out defName);
            }

			return "Set sample definition entry, Definition name: " + defName;
		}
	}
}
