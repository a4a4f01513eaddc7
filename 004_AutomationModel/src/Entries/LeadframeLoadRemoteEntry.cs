/*
 * Acts as a container whose slot list is supplied from outside through
 * SetRemotelyControlledSlotNumbers. It repeats its child entries once per supplied slot.
 * ExecuteAsync does nothing, so this entry performs no loading or unloading itself. Each repeat
 * only records the current slot, which then appears in the cell postfixes. TestAllLeadframes and
 * PreselectedSlotNr are only stored and raise change notifications here. The start position
 * behaves as in LeadframeLoadMultipleEntry: null resets it to zero, and every read pushes it into
 * the base start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using WELRORA.MoveApi;
using AutomationModel.Matrices;
using System.Threading.Tasks;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SigmaInterfaces;
using WELRORA.SubstrateMapService.ServiceUI;
using AutomationModel.Helpers;

namespace AutomationModel.Entries
{
	[Serializable]
	public class LeadframeLoadRemoteEntry : AutomationContainerWithNameAndDescription, IAmContainerReference, IAutomationEntryWithPosition, IRemoteControlledLeadframeLoadEntry
	{
		[XmlIgnore]
		public override string TypeName
		{
			get { return Resources.Load_leadframe_remote; }
		}

		[XmlIgnore]
		public override bool SupportEditRefresh
		{
			get { return false; }
		}

		/// <summary>
		/// The slot of the current repeat. It is 0 until SetCurrentRepeatNr runs.
		/// </summary>
		private int _slotNr;

		private bool _testAllLeadframes;

		public bool TestAllLeadframes
		{
			get
			{
				return _testAllLeadframes;
			}
			set
			{
				if (_testAllLeadframes != value)
				{
					_testAllLeadframes = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Filled only by SetRemotelyControlledSlotNumbers. It sets both the repeat count and the
		/// slot for each repeat.
		/// </summary>
		private readonly List<int> _selectedSlots = new List<int>();
		
		private int _preSelectedslotNr = 1;
		public int PreselectedSlotNr
		{
			get { return _preSelectedslotNr; }
			set
			{
				if (_preSelectedslotNr != value)
				{
					_preSelectedslotNr = value;
					OnPropertyChanged();
				}
			}
		}

		private Position _leadframeStartPosition = new Position();


		public Position LeadframeStartPosition
		{
			get
			{
				// Every read pushes the position into the base start position.
				SetStartPosition(_leadframeStartPosition);
				return _leadframeStartPosition;
			}
			set
			{
				// A null value counts as the all-zero position. Components are copied into the
				// existing instance.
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



		public LeadframeLoadRemoteEntry() : base() // Parameterless constructor needed, so the class can be serialized to (and deserialized from) xml
		{
			CommandType = (byte)ENAutomationCommandTypes.LoadLeadframeRemote;
		}
		#region AutomationContainer

		public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight, bool error)
		{
            // Completes at once without loading anything.
            return Task.CompletedTask;
        }

		private void UnloadLeadframe(RunSettings runSettings)
		{

        }

        public override string ToString()
		{
			return $"Leadframe load remote entry, Lead frame start position: {EasyAutomationPosition()}";
		}

		#endregion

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
		/// The position passed in is ignored.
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
			// With no slots supplied yet, this is 0 and the children are not repeated.
			int nrOfRepeats = _selectedSlots.Count;
            SetRunAutomationMessage($"Get number of repeats: {nrOfRepeats}");
			return nrOfRepeats;
		}

		public override int GetNrOfExecutions()
		{
			// For example, 2 host slots times 3 base executions gives 6.
			return _selectedSlots.Count * base.GetNrOfExecutions();
		}

		public virtual string SetCurrentRepeatNr(int repeatNr)
		{
			// The repeat number is 1-based. With host slots [4, 8], repeat 1 selects slot 4.
			// Numbers outside 1 to Count throw ArgumentOutOfRangeException.
			_slotNr = _selectedSlots[repeatNr - 1];
            SetRunAutomationMessage($"Repeat number {repeatNr}, prepared leadframe slot number for {_slotNr}");
			return null;
		}

		public void ResetRepeatNr()
		{
		}
		

		#endregion
	
		#region IAmContainerWithCellSelection

		public override string GetCurrentCellPostfix()
		{
			// Before any repeat, this falls back to the first host slot, or to 0 when none have
			// been given.
			int actualSlotNr = _slotNr > 0 ? _slotNr : _selectedSlots.FirstOrDefault();
			string containerPostfix = base.GetCurrentCellPostfix();
			return $"{containerPostfix}o:0c:0r:{actualSlotNr}";

		}
		public override string GetCurrentCellAndMatrixPostfix()
		{
			int actualSlotNr = _slotNr > 0 ? _slotNr : _selectedSlots.FirstOrDefault();
			string containerPostfix = base.GetCurrentCellAndMatrixPostfix();
			// Slot 4 appends "Leadframe|0|4|" to the base postfix.
			return $"{containerPostfix}Leadframe|0|{actualSlotNr}|";
		}

        #endregion
        public bool ExceptionMayBeSwallowedToContinueWithNextLeadframe(WELRORAApplicationException ex)
        {
            // Only an empty magazine slot may be swallowed so the run can continue with the next
            // leadframe.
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
		#region IRemoteControlledLeadframeLoadEntry

		public void SetRemotelyControlledSlotNumbers(IEnumerable<int> slotNumbers)
		{
			// The sequence is copied once, so logging and storing see the same values.
			List<int> slotNumberList = slotNumbers.ToList();
			Utils45.LogFunctionCall($"{nameof(slotNumbers)}: {string.Join(", ", slotNumberList)}");
			// Replaces the whole earlier selection. An empty sequence leaves no slots and
			// therefore no repeats.
			_selectedSlots.Clear();
			_selectedSlots.AddRange(slotNumberList);
		}

		#endregion IRemoteControlledLeadframeLoadEntry
	}
}
