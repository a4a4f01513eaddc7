/*
 * Acts as a container that runs its child entries once for each selected magazine slot and loads
 * the leadframe of that slot before each pass. The repeat count is the number of entries in
 * _selectedSlots. SetCurrentRepeatNr maps a 1-based repeat number to a slot and stores it in
 * _slotNr. ExecuteAsync loads that slot and records the stage position after loading as the
 * leadframe start. With AllowNestedMatrixSelection set, the cell postfixes and the nested matrix
 * element gain a leadframe level keyed by the current slot. A leadframe-magazine-slot-empty
 * exception is reported as one the run may swallow to go on with the next slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using WELRORA.MoveApi;
using AutomationModel.Matrices;
using System.Drawing;
using System.Threading.Tasks;
using System.Threading;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.SigmaInterfaces;
using AutomationModel.Helpers;

namespace AutomationModel.Entries
{
	[Serializable]
	public class LeadframeLoadMultipleEntry : AutomationContainerWithNameAndDescription, IAmContainer, IAmContainerReference, IAutomationEntryWithPosition, IAutomationEntryWithCellSelection
	{
		[XmlIgnore]
		public override string TypeName
		{
			get { return Resources.Load_leadframe_multiple; }
		}

		[XmlIgnore]
		public override bool SupportEditAction
		{
			get { return true; }
		}

		[XmlIgnore]
		public override bool SupportEditRefresh
		{
			get { return false; }
		}

		private int _numberOfElements = 1;
		public int NumberOfSlots
		{
			get
			{
				return _numberOfElements;
			}
			set
			{
				if (_numberOfElements != value)
				{
					_numberOfElements = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// This is a plain auto-property, so changing it raises no change notification.
		/// </summary>
		public bool GetSlotsFromHost { get; set; }
		

		private bool _allowNestedMatrixSelection;
		public bool AllowNestedMatrixSelection
		{
			get
			{
				return _allowNestedMatrixSelection;
			}
			// Unlike the other setters, this one raises the notification even when the value is
			// unchanged.
			set
			{
				_allowNestedMatrixSelection = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Holds the slot numbers to process. Repeat number n uses the entry at index n - 1.
		/// </summary>
		private readonly List<int> _selectedSlots = new List<int>();

		private Position _leadframeStartPosition = new Position();
		private bool _processContainer = true;

		public Position LeadframeStartPosition
		{
			get
			{
				// Every read pushes the position into the base start position, so the base start
				// follows this field.
				SetStartPosition(_leadframeStartPosition);
				return _leadframeStartPosition;
			}
			set
			{
				// A null value counts as the all-zero position and resets every component to 0.
				// Components are copied into the existing instance.
				if (!_leadframeStartPosition.Equals(value ?? new Position()))
				{
					_leadframeStartPosition.x = value?.x ?? 0;
					_leadframeStartPosition.y = value?.y ?? 0;
					_leadframeStartPosition.z = value?.z ?? 0;
					_leadframeStartPosition.p = value?.p ?? 0;
					SetStartPosition(_leadframeStartPosition);
					OnPropertyChanged();
				}
			}
		}


        public LeadframeLoadMultipleEntry() : base() // Parameterless constructor needed, so the class can be serialized to (and deserialized from) xml
        {
            CommandType = (byte)ENAutomationCommandTypes.LoadMultipleLeadframe;
        }

		/// <summary>
		/// Runs the entry by itself: it prepares the locations, selects the first slot, then
		/// executes. With no selected slots, SetCurrentRepeatNr(1) throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public override async Task ActionAsync(IndexedAutomationEntry indexedentry)
		{
			PrepareLocations(true);
			SetCurrentRepeatNr(1);
			await ExecuteAsync(indexedentry, true, false).ConfigureAwait(false);
		}

		public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight, bool error)
		{
			_processContainer = true;
			// A _slotNr of 0 means no repeat has chosen a slot yet, so nothing is loaded.
			if (_slotNr > 0)
			{
				SetRunAutomationMessage($"Loading leadframe from slot number {_slotNr}");
				var runSettings = GetActiveRunSettings();
				var tester = GetTester();
				tester.Loader.LoadSubstrate(_slotNr, false, runSettings.CancellationToken);
				// The stage position right after loading becomes the start position used by the
				// children of this pass.
				LeadframeStartPosition = tester.GetPosition(true, true);
			}
            return Task.CompletedTask;
		}

		public override bool ProcessContainer()
		{
            return _processContainer;
		}

		/// <summary>
		/// The slot chosen for the current repeat. It stays 0 until SetCurrentRepeatNr runs.
		/// </summary>
		private int _slotNr = 0;
		public override void Refresh(IndexedAutomationEntry indexedEntry)
		{
        }

		public override string ToString()
		{
			return $"Leadframe load multiple entry, Lead frame start position: {EasyAutomationPosition()}";
		}

		#region IAutomationEntryWithPosition

		public void GetPosition(out Position position, out bool isrelative)
		{
			position = LeadframeStartPosition;
			isrelative = false;
		}
		public void SetIsRelative(bool isrelative)
		{
		}

		public bool CanCalculatePosition()
		{
			return false;
		}

		/// <summary>
		/// Does nothing, so the start position can only change through ExecuteAsync or the
		/// LeadframeStartPosition setter.
		/// </summary>
		public void SetPosition(Position position, bool isrelative)
		{
		}

		#endregion

		#region IAmContainer

		public bool IsContainer()
		{
			return true;
		}

		public AutomationEntryContainer GetContainer()
		{
			return this;
		}

		public bool IsFiducial()
		{
			return false;
		}

		public bool SupportsAdd() //Support drag and drop entries in UI
		{
			return true;
		}


		#endregion

		#region IAmContainerReference

		public override int GetNrOfRepeats()
		{
			int numberOfRepeats = _selectedSlots.Count;

			SetRunAutomationMessage($"Get number of repeats: {numberOfRepeats}");
			return numberOfRepeats;
		}

		/// <summary>
		/// Multiplies the slot count by the base execution count. For example, 3 slots times 4 base
		/// executions gives 12.
		/// </summary>
		public override int GetNrOfExecutions()
		{
			return _selectedSlots.Count * base.GetNrOfExecutions();
		}

		public virtual string SetCurrentRepeatNr(int repeatNr)
		{
			// The repeat number is 1-based. With slots [5, 7, 9], repeat 2 selects slot 7. A
			// number outside 1 to Count throws ArgumentOutOfRangeException.
			_slotNr = _selectedSlots[repeatNr - 1];
			SetRunAutomationMessage($"Repeat number {repeatNr}, prepared leadframe slot number for {_slotNr}");
			return null;
		}

		public void ResetRepeatNr()
		{
		}

		#endregion

		#region IAmContainerWithCellSelection

		public void SetCurrentActiveCell(int x, int y)
		{
		}

		public override string GetCurrentCellPostfix()
		{
			if (!AllowNestedMatrixSelection)
			{
				return base.GetCurrentCellPostfix();
			}

			// Before any repeat, the first selected slot is used. If the list is empty,
			// FirstOrDefault gives 0. The slot is appended as "o:0c:0r:{slot}".
			int actualSlotNr = _slotNr > 0 ? _slotNr : _selectedSlots.FirstOrDefault();
			string containerPostfix = base.GetCurrentCellPostfix();
			return $"{containerPostfix}o:0c:0r:{actualSlotNr}";
		}

		public override string GetCurrentCellAndMatrixPostfix()
		{
			if (!AllowNestedMatrixSelection)
			{
				return base.GetCurrentCellAndMatrixPostfix();
			}

			int actualSlotNr = _slotNr > 0 ? _slotNr : _selectedSlots.FirstOrDefault();
			string containerPostfix = base.GetCurrentCellAndMatrixPostfix();
			// Slot 7 appends "Leadframe|0|7|" to the base postfix.
			return $"{containerPostfix}Leadframe|0|{actualSlotNr}|";
		}

		public override IList<Point> GetCurrentMatrixElementNested()
		{
			if (!AllowNestedMatrixSelection)
			{
				return base.GetCurrentMatrixElementNested();
			}

			int actualSlotNr = _slotNr > 0 ? _slotNr : _selectedSlots.FirstOrDefault();
			IList<Point> currentMatrixElementNested = base.GetCurrentMatrixElementNested();
			// Adds the leadframe level as Point(0, slot) to the list returned by the base.
			currentMatrixElementNested.Add(new Point(0, actualSlotNr));
			return currentMatrixElementNested;
		}

		#endregion

		public bool ExceptionMayBeSwallowedToContinueWithNextLeadframe(WELRORAApplicationException ex)
		{
			// Only an empty magazine slot lets the run skip to the next leadframe. Any other
			// exception returns false.
			if (ex is LeadframeMagazineSlotEmptyException)
			{
				return true;
			}
			return false;
		}

		public override List<MatrixLocation> PrepareLocations(bool onlyMatrices = false)
		{
			List<MatrixLocation> locations = base.PrepareLocations(onlyMatrices);
            return locations;
        }
    }
}
