/*
 * Models a carrier as a material object keyed by the inherited ObjId, with per-slot status and
 * content arrays sized by its capacity. Every instance first runs the protected constructor, which
 * creates the logger and sets the ID, slot-map and accessing states to their starting values. An
 * internal constructor then fills attributes from a SECS list item, a capacity or a carrier action
 * request. Capacity must be set before a content map is parsed, because parsing writes into the
 * arrays that capacity allocates.
 */
using System;
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Common.CustomAttributes;
using Alraro.Talranix.SecsLib.Common.CustomException;
using Alraro.Talranix.SecsLib.Data;
using Alraro.Talranix.SecsLib.Data.Messages;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.ObjectServices;
using Alraro.Logger;
using System.Linq;

namespace Alraro.Talranix.SecsLib.CarrierManagement
{
	#region Carrier Object
	[OssObject(ObjectType.Carrier)]
	public class CarrierObject : MaterialObject, IProcessingCarrier
	{
		#region Fields
		ILogger logger;
		/// <summary>
		/// Both arrays are indexed by slot number minus one and get length Capacity from
		/// InitCapacity; until then they are null.
		/// </summary>
		CarrierContent[] contentMap;
		SlotStatus[] slotMap;
		#endregion Fields


		#region Events
		#region CarrierAccessingStatusChanged
		/// <summary>
		/// Raised by the matching Transition after the new state is stored, carrying the old and
		/// new values; the On method skips the call when no handler is attached.
		/// </summary>
		public event EventHandler<StateChangedEventArgs<CarrierAccessingStatus>> CarrierAccessingStatusChanged;
		protected virtual void OnCarrierAccessingStatusChanged(StateChangedEventArgs<CarrierAccessingStatus> e)
		{
			if (CarrierAccessingStatusChanged != null)
			{
				CarrierAccessingStatusChanged(this, e);
			}
		}
		#endregion CarrierAccessingStatusChanged

		#region SlotMapStatusChanged
		public event EventHandler<StateChangedEventArgs<CarrierSlotMapStatus>> SlotMapStatusChanged;
		protected virtual void OnSlotMapStatusChanged(StateChangedEventArgs<CarrierSlotMapStatus> e)
		{
			if (SlotMapStatusChanged != null)
			{
				SlotMapStatusChanged(this, e);
			}
		}
		#endregion SlotMapStatusChanged

		#region CarrierIDStatusChanged
		public event EventHandler<StateChangedEventArgs<CarrierIDStatus>> CarrierIDStatusChanged;
		protected virtual void OnCarrierIDStatusChanged(StateChangedEventArgs<CarrierIDStatus> e)
		{
			if (CarrierIDStatusChanged != null)
			{
				CarrierIDStatusChanged(this, e);
			}
		}
		#endregion CarrierIDStatusChanged
		#endregion Events


		#region Properties
		#region Attribute
		/// <summary>
		/// Number of processing units that the carrier can hold.
		/// </summary>
		[AttributeDefinition(AttributeID="Capacity",Access= Access.Read)]
		public byte Capacity { get; private set; }

		/// <summary>
		/// Access ownership state.
		/// </summary>
		[AttributeDefinition(AttributeID="CarrierAccessingStatus",Access= Access.Read)]
		public CarrierAccessingStatus CarrierAccessingStatus { get; private set; }

		/// <summary>
		/// Unique carrier ID used as the primary key in the carrier repository.</summary>
		/// <remarks> Corresponds to carrier ID reader output. 
		/// <para>It is constrained as a unique value across all instances and all parameter values of <see cref="P:Alraro.Talranix.SecsLib.ObjectServices.MaterialObject.ObjId" />.</para></remarks>
		[AttributeDefinition(AttributeID="CarrierID",Access= Access.Read)]
		public string CarrierID {
			get
			{
				return ObjId;
			}
			internal set
			{
				// Returns early when the new ID equals the current ObjId, so an unchanged ID is
				// not reassigned.
				if (ObjId.Equals(value))
					return;
				ObjId = value;
			}
		}

		/// <summary>
		/// Carrier identification status.
		/// </summary>
		[AttributeDefinition(AttributeID="CarrierIDStatus",Access= Access.Read)]
		public CarrierIDStatus CarrierIDStatus { get; private set; }

		/// <summary>
		/// List of substrates for process job creation and substrate-level bookkeeping.
		/// </summary>
		[AttributeDefinition(AttributeID="ContentMap",Access= Access.Read)]
		public CarrierContent[] ContentMap
		{
			get
			{
				return contentMap;
			}
			internal set
			{
				// SequenceEqual compares element by element with default equality, which for
				// CarrierContent is reference equality, so a new array holding the same objects is
				// not assigned while one holding equal-valued copies is.
				if (contentMap.SequenceEqual(value))
					return;

				contentMap = value;
			}
		}

		/// <summary>
		/// ID of the current location of the carrier.
		/// </summary>
		[AttributeDefinition(AttributeID="LocationID",Access= Access.Read)]
		public string LocationID { get; private set; }

		/// <summary>
		/// Process material type of a carrier.
		/// </summary>
		public override ProcessMaterialType PrMtlType
		{
			get
			{
				return ProcessMaterialType.Carrier;
			}
		}

		public IProcessingCarrier ProcessingCarrier
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// Map of physical substrate location states which are maintained on a slot-by-slot basis.
		/// </summary>
		public SlotStatus[] SlotMap
		{
			get
			{
				return slotMap;
			}
			internal set
			{
				if (slotMap.SequenceEqual(value))
					return;

				slotMap = value;
			}
		}

		/// <summary>
		/// SlotMap related processing state.
		/// </summary>
		[AttributeDefinition(AttributeID="SlotMapStatus",Access= Access.Read)]
		public CarrierSlotMapStatus SlotMapStatus { get; private set; }

		/// <summary>
		/// Number of valid substrates in carrier.
		/// </summary>
		[AttributeDefinition(AttributeID="SubstrateCount",Access= Access.Read)]
		public byte SubstrateCount { get; private set; }

		/// <summary>
		/// Usage.
		/// </summary>
		[AttributeDefinition(AttributeID="Usage",Access= Access.Read)]
		public string Usage { get; set; }
		#endregion Attribute
		#endregion Properties


		#region Construction
		/// <summary>
		/// Expects a list of two-element lists, each a name followed by a value, matched
		/// case-sensitively; unknown names are skipped and byte attributes use only the first byte
		/// of their array. InitCapacity resets SlotMapStatus and SubstrateCount, and InitContentMap
		/// checks against Capacity, so Capacity has to come before those entries.
		/// </summary>
		internal CarrierObject(string carrierID, Item item)
			: this(carrierID)
		{
			var l = item as ListItem;
			foreach (ListItem item0 in l.Items)
			{
				string name = item0[0].Value.ToString();
				if (string.Compare(name, "ObjID", false) == 0)
				{
					string value = item0[1].Value.ToString();
					if (!carrierID.Equals(value))
					{
						throw new SecsLibException("ObjID of ObjSpec is not equals ObjID of Attributes");
					}
					ObjId = value;
				}
				else if (string.Compare(name, "Capacity", false) == 0)
				{
					byte[] value = (byte[])item0[1].Value;
					this.InitCapacity(value[0]);
				}
				else if (string.Compare(name, "CarrierAccessingStatus", false) == 0)
				{
					byte[] value = (byte[])item0[1].Value;
					// These status values are assigned directly instead of through Transition, so
					// loading them logs nothing and raises no changed event.
					CarrierAccessingStatus = (CarrierAccessingStatus)value[0];
				}
				else if (string.Compare(name, "CarrierIDStatus", false) == 0)
				{
					byte[] value = (byte[])item0[1].Value;
					CarrierIDStatus = (CarrierIDStatus)value[0];
				}
				else if (string.Compare(name, "ContentMap", false) == 0)
				{
					this.InitContentMap(item0[1] as ListItem);
				}
				else if (string.Compare(name, "LocationID", false) == 0)
				{
					LocationID = item0[1].Value.ToString();
				}
				else if (string.Compare(name, "SlotMapStatus", false) == 0)
				{
					byte[] value = (byte[])item0[1].Value;
					SlotMapStatus = (CarrierSlotMapStatus)value[0];
				}
				else if (string.Compare(name, "SubstrateCount", false) == 0)
				{
					byte[] value = (byte[])item0[1].Value;
					SubstrateCount = value[0];
				}
				else if (string.Compare(name, "Usage", false) == 0)
				{
					Usage = item0[1].Value.ToString();
				}
			}
		}

		/// <summary>
		/// For capacity 25 this leaves 25 default slot states, 25 empty content entries,
		/// SubstrateCount 0 and SlotMapStatus SlotMapNotRead.
		/// </summary>
		internal CarrierObject(string carrierID, byte capacity)
			: this(carrierID)
		{
			CarrierID = carrierID;
			Capacity = capacity;
			this.InitCapacity(capacity);
		}
		protected CarrierObject(string carrierID)
			: base(carrierID, "Carrier")
		{
			// The logger is created first because each Transition below writes a debug line
			// through it. These transitions run before any handler can subscribe, so they only set
			// and log the starting states.
			logger = LogManager.GetInstance().CreateLogger("CarrierManagement");
			Transition(CarrierIDStatus.IDNotRead);
			Transition(CarrierSlotMapStatus.SlotMapNotRead);
			Transition(CarrierAccessingStatus.CarrierNotAccessed);
		}

		/// <summary>
		/// Creates a carrier object based on a carrier action request.
		/// </summary>
		/// <param name="req">CarrierActionRequest containing information to create carrier.</param>
		internal CarrierObject(CarrierActionRequest req) 
			: this(req.CarrierId)
		{
			// Attribute names are matched ignoring case here, unlike the list-item constructor; if
			// ContentMap is listed before Capacity, its length is checked against a capacity of
			// zero.
			CarrierID = req.CarrierId;
			foreach (var c in req.CarrierAttributes)
			{
				if (string.Compare(c.Key, "Capacity", true) == 0)
				{
					this.InitCapacity((byte)c.Value.Value);
				}
				if (string.Compare(c.Key, "ContentMap", true) == 0)
				{
					this.InitContentMap(c.Value as ListItem);
				}
			}
		}

		/// <summary>
		/// Fills the slot map with default states and the content map with fresh empty entries, so
		/// the slot accessors never meet a null entry once capacity is set. SlotMapStatus goes back
		/// to SlotMapNotRead without an event.
		/// </summary>
		void InitCapacity(byte capacity)
		{
			Capacity = capacity;
			this.slotMap = new SlotStatus[capacity];
			SlotMapStatus = CarrierSlotMapStatus.SlotMapNotRead;
			SubstrateCount = 0;

			Capacity = capacity;
			this.contentMap = new CarrierContent[capacity];
			for (int i = 0; i < capacity; i++)
				this.contentMap[i] = new CarrierContent();
		}

		/// <summary>
		/// A null list leaves the empty entries in place. Otherwise the length must equal Capacity,
		/// and each child must be a list whose first two items give the lot and substrate IDs as
		/// text. Any failure in the loop, including a child that is not a ListItem, becomes one
		/// SecsLibException that drops the original exception.
		/// </summary>
		void InitContentMap(ListItem item)
		{
			if (item == null)
				return;
			if (item.Length != this.Capacity)
			{
				throw new SecsLibException("Capacity does not match content map length");
			}
			try
			{
				int i = 0;
				foreach (ListItem c in item.Items)
				{
					ContentMap[i].LotID = c.Items[0].ToString();
					ContentMap[i].SubstrateID = c.Items[1].ToString();
					i++;
				}
			}
			catch
			{
				throw new SecsLibException("Error parsing content map");
			}
		}
		#endregion Construction



		#region Methods
		internal void Transition(CarrierIDStatus to)
		{
			// The old state is captured before overwriting so the event carries both values; the
			// event fires even when the new state equals the old one.
			var was = CarrierIDStatus;
			CarrierIDStatus = to;
			logger.Debug("Carrier ({0}).CarrierIDStatus changed to [{1}]", ObjId, to.ToEnumValueString());
			OnCarrierIDStatusChanged(new StateChangedEventArgs<CarrierIDStatus>(was, to));
		}

		internal void Transition(CarrierSlotMapStatus to)
		{
			var was = SlotMapStatus;
			SlotMapStatus = to;
			logger.Debug("Carrier ({0}).SlotMapStatus changed to [{1}]", ObjId, to.ToEnumValueString());
			OnSlotMapStatusChanged(new StateChangedEventArgs<CarrierSlotMapStatus>(was, to));
		}

		internal void Transition(CarrierAccessingStatus to)
		{
			var was = CarrierAccessingStatus;
			CarrierAccessingStatus = to;
			logger.Debug("Carrier ({0}).CarrierAccessingStatus changed to [{1}]", ObjId, to.ToEnumValueString());
			OnCarrierAccessingStatusChanged(new StateChangedEventArgs<CarrierAccessingStatus>(was, to));
		}

		/// <summary>
		/// Slot numbers are 1-based: with capacity 25, slot 1 reads index 0 and slot 25 reads index
		/// 24, while 0 or 26 returns Undefined instead of throwing.
		/// </summary>
		SlotStatus IProcessingCarrier.GetSlotState(uint slotId)
		{
			if (slotId > 0 && slotId <= ProcessingCarrier.Capacity)
			{
				return SlotMap[(int)slotId - 1];
			}
			else
			{
				return SlotStatus.Undefined;
			}
		}

		string IProcessingCarrier.GetWaferID(uint slotId)
		{
			if (slotId > 0 && slotId <= ProcessingCarrier.Capacity)
			{
				return ContentMap[(int)slotId - 1].SubstrateID;
			}
			else
			{
				// An out-of-range slot gives null rather than an exception.
				return null;
			}
		}

		void IProcessingCarrier.SetSlotState(uint slotId, SlotStatus state)
		{
			// An out-of-range slot is ignored, with no error and no log.
			if (slotId > 0 && slotId <= ProcessingCarrier.Capacity)
			{
				SlotMap[(int)slotId - 1] = state;
			}
		}

		void IProcessingCarrier.SetWaferID(uint slot, string waferID)
		{
			if (slot > 0 && slot <= ProcessingCarrier.Capacity)
			{
				ContentMap[(int)slot - 1].SubstrateID = waferID;
			}
		}
		#endregion Methods

	}
	#endregion Carrier Object
}
