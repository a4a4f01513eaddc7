using System;
using System.Collections.Generic;
using System.Linq;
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
using WELRORA.Wpf.MVVM;
using AutomationModel.ViewModels;
using AutomationModel.Views;
using System.Windows;
using System.Security.Cryptography;
using System.Xml.Schema;

namespace AutomationModel.Entries
{
	/// <summary>
	/// A container for entries that are executed on a and any new leadframe that is loaded.
	/// The first line of the container contains how to select a leadframe.
	/// </summary>
	[Serializable]
	public class SetLeadframeEntry : AutomationContainerWithNameAndDescription, IAmContainer, IAmContainerReference, IAutomationEntryWithPosition, IRemoteControlledLeadframeLoadEntry, IAutomationEntryWithCellSelection
	{
		/// <summary>
		/// Used to overrule all other allowNesstedLeadframeSelection settings
		/// </summary>
		[XmlIgnore]
        public bool OverruleAndDissalowNestedMatrixSelection { get; set; }

        private bool _allowNestedMatrixSelection;

		private int _maxNrOfUnitsToTest;

		private const int slotNrDoNothing = 0;

		/// <inheritdoc/>
		[XmlIgnore]
		public override string TypeName
		{
			get { return Resources.SetLeadframe; }
		}

		private int _slotNr = 1;

		private bool _slotNumberChanged;

		private bool _slotNumbersPassedFromRemote;

		private bool _processContainer = true;

		private Position _leadframeStartPosition = new Position();

		/// <summary>
		/// Relative start position for leadframe center
		/// </summary>
		public Position LeadframeStartPosition
		{
			get
			{
				// SetStartPosition runs on every read, so the start position stays applied even
				// when it was set through the field.
				SetStartPosition(_leadframeStartPosition);
				return _leadframeStartPosition;
			}
			set
			{
				// A null value is treated as the origin, so setting null zeroes the stored
				// position instead of replacing the instance.
				if (_leadframeStartPosition.Equals(value ?? new Position()) == false)
				{
					// Copies each coordinate into the existing object, which keeps references that
					// were handed out earlier pointing at the current position.
					_leadframeStartPosition.x = value?.x ?? 0;
					_leadframeStartPosition.y = value?.y ?? 0;
					_leadframeStartPosition.z = value?.z ?? 0;
					_leadframeStartPosition.p = value?.p ?? 0;
					SetStartPosition(_leadframeStartPosition);
					OnPropertyChanged(nameof(LeadframeStartPosition));
				}
			}
		}

		/// <inheritdoc/>
		[XmlIgnore]
		public override bool SupportEditRefresh
		{
			get { return false; }
		}

		/// <summary>
		/// Instantiate empty entry, slot nr 1
		/// </summary>
		public SetLeadframeEntry()
		{
			CommandType = (byte)ENAutomationCommandTypes.SetLeadframe;
		}

		/// <summary>
		/// Gets if the container should be processed, only when the slot number changes from  the previous
		/// </summary>
		/// <returns></returns>
		public override bool ProcessContainer()
		{
			return _processContainer;
		}

		/// <inheritdoc/>
		public override PositionWithIsRelative CalculatePosition(PositionWithIsRelative poswithisrelative, FiducialPosition fiducialposition, Position calculatedstartpos)
		{
			if (LeadframeStartPosition == null)
			{
				return AutomationModel.Helpers.CalculateMoveHelpersForAutomationEntries.ReturnSamePositionForCalculation(poswithisrelative);
			}

			return AutomationModel.Helpers.CalculateMoveHelpersForAutomationEntries.CalculateMovementPosition(poswithisrelative, new PositionWithIsRelative(LeadframeStartPosition, false), null, null);
		}

		/// <inheritdoc/>
		public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight, bool error)
		{
			_processContainer = true;

			// A slot number of zero or less means no leadframe is selected yet, so nothing is
			// loaded.
			if (_slotNr > 0)
			{
				RunSettings runSettings = GetActiveRunSettings();
				ITester tester = runSettings.Tester;
				var useLeadframeEntry = Parent?.AutomationEntries?.OfType<UseLeadframeEntry>()?.FirstOrDefault();
				// if the child uses Slotnumber -4, the slotnumber should come from the remote host
				// Exception: if the slotnumbers selects a matrix element, the job partition (host job) uses job ids instead of slotnumbers
				//            so we need to set a fall-back value to load the magazine
				if (useLeadframeEntry?.SlotNr == AutomationSpecialSlotNumbersDependingOnConnectionMode.RemoteControlledId)
				{
					if (!_slotNumbersPassedFromRemote)
					{
						throw new RunAutomationException("Slotnumbers are remotely selected, slotnumber(s) should have been passed from the host",
							AutomationApplicationErrors.WhenUnderRemoteControlSlotnumbersShouldHaveBeenPassedFromTheHost);
					}
				}

				var remotelyControlledMatrixLocations = ThisLeadframeEntryContainsMatrixElementsThatWillBeSetRemotely();
				try
				{
					SetRunAutomationMessage(string.Format("Loading leadframe from slot number {0}", _slotNr));
					if (_slotNumberChanged)
                    {
						tester.Loader.LoadSubstrate(_slotNr, remotelyControlledMatrixLocations, runSettings.CancellationToken );
						// Records the start position only after a new leadframe was loaded, so
						// repeats on the same slot keep the position of the first load.
						LeadframeStartPosition = tester.GetPosition(true, true);
						runSettings.LeadFrameStartPosition = new Position(LeadframeStartPosition);
					}
					
					if (remotelyControlledMatrixLocations)
					{
						var substrateMapService = runSettings.SubstrateMapService;
						// On a new slot the map comes from the substrate map service; on a repeat
						// of the same slot it comes from the stored mapping.
						var substrateMapData = _slotNumberChanged ? substrateMapService.GetCurrentSubstrateMapData() : runSettings.SubstrateMapToAutomation.SubstrateMapDataForSlotNr();
						System.Diagnostics.Trace.WriteLine($"{nameof(substrateMapData)} = {substrateMapData}");
						// A missing map stops this leadframe and tells the remote host the strip
						// id failed before throwing.
						if (substrateMapData == null)
						{
							runSettings?.RemoteHost?.ReportStripIdFail();
							throw new CannotGetBarcodeFromSubstrateException($"substrateMapId required, invalid for leadframe in slot nr {_slotNr}", SubstrateLoadingErrors.CannotUseBarcodeAsSubstomapId);
						}
					    
						runSettings.SubstrateMapToAutomation.SetSubstrateMapForSlotnumber(substrateMapData);
					}
				}
				catch (WELRORAApplicationException ex) when (ExceptionMayBeSwallowedToContinueWithNextLeadframe(ex))
				{
					Utils.HandleExpectedException(ex, true);
					UnloadLeadframe(runSettings);
					throw;
				}
			}

			return Task.CompletedTask;
		}

		private bool ThisLeadframeEntryContainsMatrixElementsThatWillBeSetRemotely()
		{
			return GetAutomation().RemoteHostDefinesMatrixElementsToTest();
		}

		private void UnloadLeadframe(RunSettings runSettings)
		{
			try
			{
				// Unload errors are handled here and not thrown, so they cannot hide the exception
				// being rethrown by the caller.
				runSettings.Tester.Loader.UnloadSubstrate(runSettings.CancellationToken);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex, false);
			}
		}

		/// <inheritdoc/>
		public override string ToString()
		{
			return $"Set leadframe entry, Lead frame start position: {EasyAutomationPosition()}";
		}

		#region IAmContainerReference

		/// <inheritdoc/>
		public void GetPosition(out Position position, out bool isrelative)
		{
			position = LeadframeStartPosition;
			isrelative = false;
		}

		/// <inheritdoc/>
		public void SetIsRelative(bool isrelative)
		{
			/* not implemented */
		}

		/// <inheritdoc/>
		public bool CanCalculatePosition()
		{
			return false;
		}

		/// <inheritdoc/>
		public void SetPosition(Position position, bool isrelative)
		{
			/* not implemented */
		}

		/// <inheritdoc/>
		public bool IsContainer()
		{
			return true;
		}

		/// <inheritdoc/>
		public AutomationEntryContainer GetContainer()
		{
			return this;
		}

		/// <inheritdoc/>
		public bool IsFiducial()
		{
			return false;
		}

		/// <inheritdoc/>
		public bool SupportsAdd()
		{
			return true;
		}

		#endregion

		/// <inheritdoc/>
		public override int GetNrOfRepeats()
		{
			// By default the number of repeats is the number of selected slots; only an online
			// remote host with remote matrix elements replaces it with the mapping count.
			int count = _selectedSlots.Count;
			var runSettings = GetActiveRunSettings();
			if (GetTester().OnlineRemote)
			{
				var substrateMapServiceUI = runSettings.SubstrateMapService;
				var remotelyControlledMatrixLocations = ThisLeadframeEntryContainsMatrixElementsThatWillBeSetRemotely();
				var substrateMapEntries = Parent.AutomationEntries.OfType<UseLeadframeEntry>();
				var substrateMapEntry = substrateMapEntries.FirstOrDefault();

				var mapping = runSettings.SubstrateMapToAutomation;
				// if the leadframe substarte map is to be completetly inherited from a host
				// we need to know the automation entry containing the substrate map INDEXING elements
				if (mapping == null)
				{
					mapping = new SubstrateMapToAutomationMapping();
					var indexedAutomation = ViewModelAutomationCommands.Instance.GetIndexedAutomation();
					_maxNrOfUnitsToTest = substrateMapEntry.MaxNrOfUnitsToTest;
					bool numberOfUnitsToTestIsEnforced = substrateMapEntry.UseMagazineBasedBookkeeping;
					// Without remote matrix elements only the highest priority bincode is used.
					var bincodePriorities = remotelyControlledMatrixLocations ? substrateMapServiceUI.GetBincodePriorities() :
						new List<char> { substrateMapServiceUI.GetBincodePriorities().FirstOrDefault() };

					var alwaysUseSubstrateMap = remotelyControlledMatrixLocations ? AutomationSpecialSlotNumbersDependingOnConnectionMode.RemoteControlledId :
						AutomationSpecialSlotNumbersDependingOnConnectionMode.SubstrateMap;
					
					switch (substrateMapEntry.SlotNr)
					{
						case AutomationSpecialSlotNumbersDependingOnConnectionMode.RemoteControlledId:
						case AutomationSpecialSlotNumbersDependingOnConnectionMode.SubstrateMap:
							mapping.Initialize(indexedAutomation, _selectedSlots, bincodePriorities, substrateMapServiceUI.GetBincodeForTest(), 
								substrateMapServiceUI.GetBincodeForSkip(), _maxNrOfUnitsToTest, numberOfUnitsToTestIsEnforced, alwaysUseSubstrateMap);
							break;
						// For the user case the mapping gets every slot of the magazine, numbered
						// from 1 to the magazine count.
						case AutomationSpecialMagazineIndexingBasedOnConnectionMode.User:
							var slotnumbers = new List<int>();
							var nr = GetTester().LeadframeLoader.GetNumberOfLeadframesInMagazine();
							for (int i = 1; i <= nr; ++i)
							{
								slotnumbers.Add(i);
							}
							mapping.Initialize(indexedAutomation, slotnumbers, bincodePriorities, substrateMapServiceUI.GetBincodeForTest(),
								substrateMapServiceUI.GetBincodeForSkip(), _maxNrOfUnitsToTest, numberOfUnitsToTestIsEnforced, alwaysUseSubstrateMap);
							break;
						// Application indexing leaves the mapping empty but still stores it in the
						// run settings.
						case AutomationSpecialMagazineIndexingBasedOnConnectionMode.Application:
							break;
						default:
							// when the selection is in a UseLeadframeEntry BEFORE the container
							// we need the mapping to have all slotnumbers in it regardless of how often
							// each slotnumber is used
							var slotnumberList = new List<int>();
							foreach (var m in substrateMapEntries)
							{
								slotnumberList.Add(m.SlotNr);
							}
							mapping.Initialize(indexedAutomation, slotnumberList, bincodePriorities, substrateMapServiceUI.GetBincodeForTest(),
								substrateMapServiceUI.GetBincodeForSkip(), _maxNrOfUnitsToTest, numberOfUnitsToTestIsEnforced, alwaysUseSubstrateMap);
							break;
					}

					runSettings.SubstrateMapToAutomation = mapping;
				}

				// The mapping count is used only when the remote host sets the matrix elements.
				if (mapping != null && remotelyControlledMatrixLocations)
				{
				    count = mapping.GetNrRepeats();
				}
			}

            SetRunAutomationMessage($"Get number of repeats: {count}");

			return count;
		}

		/// <inheritdoc/>
		public override bool EndRepeatingExecution()
		{
			var mapping = GetActiveRunSettings()?.SubstrateMapToAutomation;
			// Without a mapping there is no count to reach, so repeating never stops early.
			if (mapping == null)
			{
				return false;
			}
			return mapping.CheckCount();

		}

		/// <inheritdoc/>
		public override int GetNrOfExecutions()
		{
			// Each repeat runs the whole content of the container, so the total is repeats times
			// the executions of the children.
			return GetNrOfRepeats() * base.GetNrOfExecutions();
		}

		/// <inheritdoc/>
		public virtual string SetCurrentRepeatNr(int repeatNr)
		{
            _slotNumberChanged = false;
            var oldSlotNr = _slotNr;

			var mapping = GetActiveRunSettings()?.SubstrateMapToAutomation;
			var remotelyControlledMatrixLocations = ThisLeadframeEntryContainsMatrixElementsThatWillBeSetRemotely();
			// if we do not have remote host locations for the slot numbers, do NOT use substrate mapping
			if(mapping == null || remotelyControlledMatrixLocations == false)
            {
				// Repeat numbers start at 1, so repeat 1 uses the first selected slot; a repeat
				// number above the slot count throws.
				_slotNr = _selectedSlots[repeatNr - 1];
			}
			else
            {
				_slotNr = mapping.SetCurrentRepeatNr(repeatNr);
			}

			// Marks a reload only when the slot differs from the previous repeat, so repeats on
			// the same slot do not load again.
			if (oldSlotNr != _slotNr)
			{
				_slotNumberChanged = true;
			}

            SetRunAutomationMessage($"Repeat number {repeatNr}, prepared leadframe slot number for {_slotNr}, slot number changed required '{_slotNumberChanged}'");

			return null;
		}

		/// <inheritdoc/>
		public void ResetRepeatNr()
		{
			GetActiveRunSettings()?.SubstrateMapToAutomation?.Reset();
		}

		#region IAutomationEntryWithCellSelection 

		/// <inheritdoc/>
		public void SetCurrentActiveCell(int x, int y)
		{
            // Rows count from the top of the magazine; with 10 leadframes, row y = 2 gives slot 8.
            _slotNr = GetTester().LeadframeLoader.GetNumberOfLeadframesInMagazine() - y;
		}

		/// <inheritdoc/>
		public override string GetCurrentCellPostfix()
		{
			var useLeadframeEntry = Parent.AutomationEntries.OfType<UseLeadframeEntry>().FirstOrDefault();

			// with special slot values, do not use this slot number to replace the o or r postfix value
			if (useLeadframeEntry != null && useLeadframeEntry.SlotNr >= AutomationSpecialSlotNumbersDependingOnConnectionMode.SubstrateMap)
			{
				// but in case of a remote controlled slot number guess based on slots that not been processed
				if (_allowNestedMatrixSelection == false)
				{
					return base.GetCurrentCellPostfix();
				}
			}

			// Before the first repeat sets a slot, the first selected slot is used; with no
			// selected slots this gives 0.
			int slotNr = _slotNr > 0 ? _slotNr : _selectedSlots.FirstOrDefault();
			var cellPostfix = base.GetCurrentCellPostfix();
			return $"{cellPostfix}o:0c:0r:{slotNr}";
		}

		/// <inheritdoc/>
        public override string GetCurrentCellAndMatrixPostfix()
        {
			int slotNr = _slotNr > 0 ? _slotNr : _selectedSlots.FirstOrDefault();
			var cellAndMatrixPostfix = base.GetCurrentCellAndMatrixPostfix();
			return $"{cellAndMatrixPostfix}Leadframe|0|{slotNr}|";
		}

		/// <inheritdoc/>
		public bool ExceptionMayBeSwallowedToContinueWithNextLeadframe(WELRORAApplicationException ex)
		{
			if (ex is LeadframeMagazineSlotEmptyException)
			{
				return true;
			}
			return false;
		}
		#endregion
		#region List of selected slots

		private readonly List<int> _selectedSlots = new List<int>();

        /// <inheritdoc/>
        public override List<MatrixLocation> PrepareLocations(bool onlyMatrices = false)
		{
			_allowNestedMatrixSelection = false;
			var substrateMapEntries = Parent.AutomationEntries.OfType<UseLeadframeEntry>();
			var substrateMapEntry = substrateMapEntries.FirstOrDefault();
			// Without an enforced maximum the limit is int.MaxValue, so the unit count never
			// restricts the run.
			_maxNrOfUnitsToTest = substrateMapEntry?.EnforceMaxNrOfUnitsToTest == true ? substrateMapEntry.MaxNrOfUnitsToTest : int.MaxValue;

			// if we're being serviced by a remote host, build list from that
			if (_slotNumbersPassedFromRemote)
			{

				var indexedAutomation = ViewModelAutomationCommands.Instance.GetIndexedAutomation();
				if (indexedAutomation != null)
				{
					var listOfNonMatrices = IndexedAutomationHelpers.MatricesFromIndexedAutomation(indexedAutomation, AutomationSpecialSlotNumbersDependingOnConnectionMode.SubstrateMap);
					// a local build list from remote proxy calls
					if (listOfNonMatrices != null && listOfNonMatrices.Count > 0)
					{
						var remoteControlledSetLeadframeEntry = substrateMapEntries
							.FirstOrDefault(e => e.SlotNr == AutomationSpecialSlotNumbersDependingOnConnectionMode.RemoteControlledId);
						SelectSlotsDuringRun(remoteControlledSetLeadframeEntry);
					}
				}
			}
			else
			{
				// The list is rebuilt on every prepare; slots passed from the host are kept, so
				// that branch does not clear it.
				_selectedSlots.Clear();
				// this section determines all leadframes the build list also contains (depending on ther Id selected in the UseLeadframeEntry)
				if (substrateMapEntries.Any(e => e.SlotNr == AutomationSpecialMagazineIndexingBasedOnConnectionMode.SubstrateMap))
				{
					// A remote controlled build list request, fill the list with leadframes found in the remote controlled slot map
					// here at PREPARE
					var remoteControlledSetLeadframeEntry = substrateMapEntries.FirstOrDefault(e => e.SlotNr == AutomationSpecialMagazineIndexingBasedOnConnectionMode.SubstrateMap);
					SelectSlotsDuringRun(remoteControlledSetLeadframeEntry);
				}
				else if (substrateMapEntries.Any(e => e.SlotNr == AutomationSpecialMagazineIndexingBasedOnConnectionMode.User))
				{
					AddAllSlots();
			    }
				else
				{
					// add the slot numbers we are told to
					foreach (var u in substrateMapEntries)
					{
						AddSelectedSlot(u.SlotNr);
					}
				}

			}
			// reset these counters for the actual run
			_slotNr = 0;
			return base.PrepareLocations(onlyMatrices);
		}

		private void SelectSlotsDuringRun(UseLeadframeEntry useLeadframeEntry)
		{
			// Nested selection is allowed for a run-time selection unless the overrule setting
			// turns it off.
			_allowNestedMatrixSelection = true;
			
			if (OverruleAndDissalowNestedMatrixSelection)
			{
				_allowNestedMatrixSelection = false;
			}
			
			int numberOfLeadframesInMagazine = GetTester().LeadframeLoader.GetNumberOfLeadframesInMagazine();
			// The selection dialog must run on the UI thread; a cancel is passed on to the caller
			// as an exception.
			bool selectionCanceled = false;
			WpfControlExtensions.Invoke(() =>
			{
				try
				{
					var vm = new  ViewModelMatrixSelector();
					vm.SetupLeadframeEntry(this, useLeadframeEntry, numberOfLeadframesInMagazine, _selectedSlots);
					var matrixSelectionView = new ViewWindowMatrixSelection() { DataContext = vm };
					matrixSelectionView.WrapAroundShowDialogWindow();
					if (!vm.Confirmed)
					{
						throw new RunAutomationException("Leadframe selection was canceled.", AutomationApplicationErrors.OperatorCancelRequested);
					}
				}
				catch (RunAutomationException)
				{
					selectionCanceled = true;
				}
				catch (Exception e)
				{
					Utils.HandleException(e, false);
				}
			});
			if (selectionCanceled)
			{
				throw new RunAutomationException("Leadframe selection was canceled.", AutomationApplicationErrors.OperatorCancelRequested);
			}
		}

		private void AddAllSlots()
		{
			// The magazine count is read again on each pass of the loop.
			for (int i = 1; i <= GetTester().LeadframeLoader.GetNumberOfLeadframesInMagazine(); ++i)
			{
				AddSelectedSlot(i);
			}
		}

		/// <summary>
		/// Adds a slot to the selected slots of this leadframe entry
		/// </summary>
		/// <param name="slot"></param>
		internal void AddSelectedSlot(int slot)
		{
			// Duplicate slots are skipped, so each slot is loaded once whatever the number of
			// entries naming it.
			if (!_selectedSlots.Contains(slot))
			{
				_selectedSlots.Add(slot);
			}
		}

		/// <summary>
		/// Slot numbers depending on remotely selecting a matrix element (other than [0][0])
		/// or that use a virtual leadframe in this position, must be transferred from the host system (the timestamp will be
		/// retreived/set seperately).
		/// Local should have NOTHING more to do with this, because the entire substrate was to be resolved in advance, which should have
		/// caused the correct slot numbers to found for the entire job.
		/// Once the local automation knows what leadframe to load, it returns to local control (manual page any value, not isLeadframeInitialized, do-while with or without CheckRepeatsInContainer)
		/// After the set lead frame container, the automation begins to repeat the container to resolve which matrix element or elements may be found in the container
		/// from local calls to GetRemoteControlledLocations
		/// 
		/// </summary>
		/// <param name="slotNumbers"></param>
		public void SetRemotelyControlledSlotNumbers(IEnumerable<int> slotNumbers)
		{
			// The slots are cleared first; they are only taken over when a UseLeadframeEntry asks
			// for remote controlled slot numbers, otherwise the list stays empty.
			_slotNumbersPassedFromRemote = false;
			_selectedSlots.Clear();
			var useLeadframeEntries = Parent?.AutomationEntries?.OfType<UseLeadframeEntry>()?.ToList();
			if (useLeadframeEntries != null && useLeadframeEntries.Count > 0)
			{
				if (useLeadframeEntries.Exists(u => u.SlotNr == AutomationSpecialSlotNumbersDependingOnConnectionMode.RemoteControlledId))
				{
					Utils45.LogFunctionCall("slotNumbers: " + string.Join(", ", slotNumbers), "SetRemotelyControlledSlotNumbers");
					_slotNumbersPassedFromRemote = true;
					_selectedSlots.AddRange(slotNumbers);
				}
			}

}
		#endregion

	}
}
