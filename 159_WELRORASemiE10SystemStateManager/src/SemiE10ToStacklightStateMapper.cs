/*
 * Maps SEMI E10 sub-states to stacklight states in two layers: a dictionary of named stacklight
 * states, and five per-category lists that pair each sub-state with one of those names.
 * StacklightStateFromSubState finds the sub-state's entry in the matching list and then indexes
 * the dictionary with that entry's name, so every name used in the lists must be a dictionary key.
 * The data comes either from the built-in default in InitializeAccordingToSemiE10 or from XML
 * through SetConfiguration and ReadXml, and WriteXml writes it back. An editor view model is built
 * lazily over this object, and Clone(object) turns that view model's edited list of named states
 * into a new mapper.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using MvvmFoundation.Wpf;
using StacklightState;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.UtilsManaged45;


namespace WELRORA.SemiE10SystemStateManager
{
	// This is the data state only (no view model)
    public class SemiE10ToStacklightStateMapper : ObservableObject, IClone, ISemiE10ToStacklightStateMapper, IBackup, IRestore, IXmlSerializable, IEquatable<SemiE10ToStacklightStateMapper>
    {
        /// <summary>
        /// Passed to the view model, which passes it on to each named-state view model it builds.
        /// The copy constructor carries it over so that clones can still build editors.
        /// </summary>
        private readonly IDialogService dialogService;

		#region Update view model

		/// <summary>
		/// Cached editor view model. It stays null until ViewModel is read, and
		/// SetConfiguration(bytes, rootElement) sets it back to null so that the next read builds a
		/// fresh list from the newly read dictionary.
		/// </summary>
		private object _viewModel;

		/// <summary>
		/// The editor's view model of this mapper, made on first use.
		/// </summary>
		public object ViewModel
		{
			get { return _viewModel ?? (_viewModel = new SemiE10ToStacklightStateMapperViewModel(this, dialogService)); }
		}
		#endregion

		#region Deep clone

		/// <summary>
		/// Explicit IClone implementation. It gives the same result as the public Clone() but is
		/// typed as object.
		/// </summary>
		object IClone.Clone()
		{
			return new SemiE10ToStacklightStateMapper(this);
		}

		// Link between Data (SemiE10ToStacklightStateMapper) and Presentation (view model)
		[SuppressMessage("Style", "IDE0060:Remove unused parameter")]
		public object Clone(object viewModel)
		{
            // The cast uses as, so an argument of any other type leaves vm null and the next line
            // throws. Callers must pass this mapper's editor view model.
            SemiE10ToStacklightStateMapperViewModel vm = viewModel as SemiE10ToStacklightStateMapperViewModel;
            // The copy starts from the view model's own mapper, so the lookup lists come from that
            // mapper unchanged and only the named states are replaced below.
            SemiE10ToStacklightStateMapper semiE10ToStacklightStateMapper = new SemiE10ToStacklightStateMapper(vm.SemiE10ToStacklightStateMapper);
            ObservableCollection<NamedStacklightStateViewModel> namedStacklightStateViewModels = vm.NamedStacklightStateViewModels;
			SerializableDictionary<string, StacklightState.StacklightState> namedStacklightStates = semiE10ToStacklightStateMapper.NamedStacklightStates;
			// Clear works on the copy's dictionary in place, so the setter's change notification
			// does not fire. Afterwards the dictionary holds only the names now in the editor
			// list, including added and renamed items and leaving out deleted ones.
			namedStacklightStates.Clear();
            foreach (NamedStacklightStateViewModel namedStacklightStateViewModel in namedStacklightStateViewModels)
            {
	            NamedStacklightState nss = namedStacklightStateViewModel.NamedStacklightState;
                // Each entry is keyed by the name currently shown in the editor. For example, an
                // item added as "Undefined" and not renamed lands under the key "Undefined".
                namedStacklightStates[nss.Name] = nss.StacklightState;
            }
			return semiE10ToStacklightStateMapper;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Keys are the names that the LookupString values in the five lists refer to. The setter
		/// raises a change only when a different dictionary instance is assigned; adding or
		/// removing entries in place raises nothing.
		/// </summary>
		private SerializableDictionary<string, StacklightState.StacklightState> _namedStacklightStates;
		public SerializableDictionary<string, StacklightState.StacklightState> NamedStacklightStates
		{
			get { return _namedStacklightStates; }
			set
			{
				if (_namedStacklightStates == value) return;
				_namedStacklightStates = value;
				RaisePropertyChanged("NamedStacklightStates");
			}
		}

		/// <summary>
		/// Each entry pairs an unscheduled-downtime sub-state with a state name. Lookup returns the
		/// first entry whose sub-state matches, so a later entry for the same sub-state is never
		/// reached. The other four lists follow the same rule for their own category.
		/// </summary>
		private List<LookupStructUnscheduledDownTime> _lookupStructsUnscheduledDownTime;
		public List<LookupStructUnscheduledDownTime> LookupStructsUnscheduledDownTime
		{
			get { return _lookupStructsUnscheduledDownTime; }
			set
			{
				if (_lookupStructsUnscheduledDownTime == value) return;
				_lookupStructsUnscheduledDownTime = value;
				RaisePropertyChanged("LookupStructsUnscheduledDownTime");
			}
		}

		private List<LookupStructScheduledDownTime> _lookupStructsScheduledDownTime;
		public List<LookupStructScheduledDownTime> LookupStructsScheduledDownTime
		{
			get { return _lookupStructsScheduledDownTime; }
			set
			{
				if (_lookupStructsScheduledDownTime == value) return;
				_lookupStructsScheduledDownTime = value;
				RaisePropertyChanged("LookupStructsScheduledDownTime");
			}
		}

		private List<LookupStructEngineeringTime> _lookupStructsEngineeringTime;
		public List<LookupStructEngineeringTime> LookupStructsEngineeringTime
		{
			get { return _lookupStructsEngineeringTime; }
			set
			{
				if (_lookupStructsEngineeringTime == value) return;
				_lookupStructsEngineeringTime = value;
				RaisePropertyChanged("LookupStructsEngineeringTime");
			}
		}

		private List<LookupStructStandbyTime> _lookupStructsStandbyTime;
		public List<LookupStructStandbyTime> LookupStructsStandbyTime
		{
			get { return _lookupStructsStandbyTime; }
			set
			{
				if (_lookupStructsStandbyTime == value) return;
				_lookupStructsStandbyTime = value;
				RaisePropertyChanged("LookupStructsStandbyTime");
			}
		}

		private List<LookupStructProductiveTime> _lookupStructsProductiveTime;
		public List<LookupStructProductiveTime> LookupStructsProductiveTime
		{
			get { return _lookupStructsProductiveTime; }
			set
			{
				if (_lookupStructsProductiveTime == value) return;
				_lookupStructsProductiveTime = value;
				RaisePropertyChanged("LookupStructsProductiveTime");
			}
		}
		#endregion


		/// <summary>
		/// Leaves the dictionary and all five lists null. InitializeAccordingToSemiE10 or
		/// SetConfiguration must fill them before StacklightStateFromSubState or the copy
		/// constructor is used with this instance.
		/// </summary>
		public SemiE10ToStacklightStateMapper(IDialogService dialogService)
        {
	        this.dialogService = dialogService;
        }

        /// <summary>
        /// Copy p.
        /// </summary>
        /// <param name="p"></param>
        public SemiE10ToStacklightStateMapper(SemiE10ToStacklightStateMapper p)
        {
			dialogService = p.dialogService;

			// The source dictionary is read without a null check, so p.NamedStacklightStates must
			// be set. Each list below is copied only when present; otherwise it stays null in the
			// copy.
			NamedStacklightStates = new SerializableDictionary<string, StacklightState.StacklightState>();
			foreach (KeyValuePair<string, StacklightState.StacklightState> kvp in p.NamedStacklightStates)
	        {
		        StacklightState.StacklightState stacklightState = kvp.Value;
		        // Each value goes through the StacklightState constructor that takes a ref. The
		        // copy's dictionary therefore holds newly constructed StacklightState values under
		        // the same names, not the source's instances.
		        NamedStacklightStates.Add(kvp.Key, new StacklightState.StacklightState(ref stacklightState));
	        }

			// ConvertAll yields a new list whose items come from each lookup struct type's copy
			// constructor, so adding to or removing from the copy's lists leaves the source's
			// lists as they were.
			if (p.LookupStructsUnscheduledDownTime != null)
				LookupStructsUnscheduledDownTime = p.LookupStructsUnscheduledDownTime.ConvertAll(
					q =>
						new LookupStructUnscheduledDownTime(q));

			if (p.LookupStructsScheduledDownTime != null)
				LookupStructsScheduledDownTime = p.LookupStructsScheduledDownTime.ConvertAll(
					q =>
						new LookupStructScheduledDownTime(q));

			if (p.LookupStructsEngineeringTime != null)
				LookupStructsEngineeringTime = p.LookupStructsEngineeringTime.ConvertAll(
					q =>
						new LookupStructEngineeringTime(q));

			if (p.LookupStructsStandbyTime != null)
				LookupStructsStandbyTime = p.LookupStructsStandbyTime.ConvertAll(
					q =>
						new LookupStructStandbyTime(q));

			if (p.LookupStructsProductiveTime != null)
				LookupStructsProductiveTime = p.LookupStructsProductiveTime.ConvertAll(
					q =>
						new LookupStructProductiveTime(q));
		}

		/// <summary>
		/// Typed counterpart of IClone.Clone. It copies this instance through the copy constructor;
		/// the cached view model is not carried over.
		/// </summary>
		public ISemiE10ToStacklightStateMapper Clone()
		{
			return new SemiE10ToStacklightStateMapper(this);
		}

		/// <summary>
		/// Replaces all data with the default mapping: five one-segment states, then lists that
		/// point each listed sub-state at one of them. New instances are assigned, so each setter
		/// raises its change. An editor already built over this mapper is not rebuilt by that,
		/// which is why the view model refreshes its own list after calling this.
		/// </summary>
		public void InitializeAccordingToSemiE10()
		{
			SerializableDictionary<string, StacklightState.StacklightState> namedStacklightStates = new SerializableDictionary<string, StacklightState.StacklightState>();
			// Segment ids run from 0 to 3: red on 0, yellow on 1, green on 2 and blue on 3. "Green
			// blinking" reuses segment 2 with Blink set.
			namedStacklightStates.Add("Simply red", new StacklightState.StacklightState()
			{
				Segments = new List<IStacklightSegment>()
				{
					new StacklightSegment()
					{
						SegmentId = 0,
						SegmentColor = SegmentColors.Red
					}
				}
			});
			namedStacklightStates.Add("Simply yellow", new StacklightState.StacklightState()
			{
				Segments = new List<IStacklightSegment>()
				{
					new StacklightSegment()
					{
						SegmentId = 1,
						SegmentColor = SegmentColors.Yellow
					}
				}
			});
			namedStacklightStates.Add("Simply green", new StacklightState.StacklightState()
			{
				Segments = new List<IStacklightSegment>()
				{
					new StacklightSegment()
					{
						SegmentId = 2,
						SegmentColor = SegmentColors.Green
					}
				}
			});
			namedStacklightStates.Add("Green blinking", new StacklightState.StacklightState()
			{
				Segments = new List<IStacklightSegment>()
				{
					new StacklightSegment()
					{
						SegmentId = 2,
						SegmentColor = SegmentColors.Green,
						Blink = true
					}
				}
			});
			namedStacklightStates.Add("Simply blue", new StacklightState.StacklightState()
			{
				Segments = new List<IStacklightSegment>()
				{
					new StacklightSegment()
					{
						SegmentId = 3,
						SegmentColor = SegmentColors.Blue
					}
				}
			});
			NamedStacklightStates = namedStacklightStates;

			// Every LookupString below names a key added above. A sub-state with no entry in its
			// list, such as one not named here, makes Lookup throw.
			LookupStructsUnscheduledDownTime = new List<LookupStructUnscheduledDownTime>()
			{
				new LookupStructUnscheduledDownTime()
				{
					SubState = SystemStateSubStateUnscheduledDownTime.BreakDown,
					LookupString = "Simply red",
				},
				new LookupStructUnscheduledDownTime()
				{
					SubState = SystemStateSubStateUnscheduledDownTime.NonScheduledInterruption,
					LookupString = "Simply red",
				},
			};
			LookupStructsScheduledDownTime = new List<LookupStructScheduledDownTime>()
			{
				new LookupStructScheduledDownTime()
				{
					SubState = SystemStateSubStateScheduledDownTime.OtherScheduledDownEquipment,
					LookupString = "Simply yellow",
				},
				new LookupStructScheduledDownTime()
				{
					SubState = SystemStateSubStateScheduledDownTime.PreventiveMaintenance,
					LookupString = "Simply yellow",
				},
				new LookupStructScheduledDownTime()
				{
					SubState = SystemStateSubStateScheduledDownTime.ScheduledInterruption,
					LookupString = "Simply yellow",
				},
			};
			LookupStructsEngineeringTime = new List<LookupStructEngineeringTime>()
			{
				new LookupStructEngineeringTime()
				{
					SubState = SystemStateSubStateEngineeringTime.OperatorEngineeringTime,
					LookupString = "Simply yellow",
				},
			};
			LookupStructsStandbyTime = new List<LookupStructStandbyTime>()
			{
				new LookupStructStandbyTime()
				{
					SubState = SystemStateSubStateStandbyTime.NoOperator,
					LookupString = "Simply yellow",
				},
				new LookupStructStandbyTime()
				{
					SubState = SystemStateSubStateStandbyTime.NoMaterial,
					LookupString = "Simply yellow",
				},
			};
			// Worked example: FullyAutomaticOperation finds "Simply blue", which gives segment 3
			// in blue. SemiAutomaticOperation finds "Green blinking", which gives segment 2 in
			// green with Blink set.
			LookupStructsProductiveTime = new List<LookupStructProductiveTime>()
			{
				new LookupStructProductiveTime()
				{
					SubState = SystemStateSubStateProductiveTime.ManualOperation,
					LookupString = "Simply green",
				},
				new LookupStructProductiveTime()
				{
					SubState = SystemStateSubStateProductiveTime.ManuallyAssistedManufacturingOperation,
					LookupString = "Simply green",
				},
				new LookupStructProductiveTime()
				{
					SubState = SystemStateSubStateProductiveTime.SemiAutomaticOperation,
					LookupString = "Green blinking",
				},
				new LookupStructProductiveTime()
				{
					SubState = SystemStateSubStateProductiveTime.FullyAutomaticOperation,
					LookupString = "Simply blue",
				},
			};
		}

        /// <summary>
        /// Each overload returns null for Unset without touching the lists. Otherwise it resolves
        /// the name through Lookup and returns the dictionary entry for that name. The category's
        /// list must be non-null, since foreach over a null list throws NullReferenceException, and
        /// the name found must be a key of NamedStacklightStates.
        /// </summary>
        public IStacklightState StacklightStateFromSubState(SystemStateSubStateUnscheduledDownTime subState)
        {
	        if (subState == SystemStateSubStateUnscheduledDownTime.Unset)
	        {
		        return null;
	        }

	        // The enum is cast to int and compared with SubStateAsInt, so list entries match by
	        // the numeric value of the sub-state.
	        string stacklightStateName = Lookup(LookupStructsUnscheduledDownTime, (int)subState);
	        return NamedStacklightStates[stacklightStateName];
		}
        public IStacklightState StacklightStateFromSubState(SystemStateSubStateScheduledDownTime subState)
        {
	        if (subState == SystemStateSubStateScheduledDownTime.Unset)
	        {
		        return null;
	        }

	        string stacklightStateName = Lookup(LookupStructsScheduledDownTime, (int)subState);
            return NamedStacklightStates[stacklightStateName];
		}
        public IStacklightState StacklightStateFromSubState(SystemStateSubStateEngineeringTime subState)
        {
	        if (subState == SystemStateSubStateEngineeringTime.Unset)
	        {
		        return null;
	        }
	        string stacklightStateName = Lookup(LookupStructsEngineeringTime, (int)subState);
			return NamedStacklightStates[stacklightStateName];
		}
        public IStacklightState StacklightStateFromSubState(SystemStateSubStateStandbyTime subState)
        {
	        if (subState == SystemStateSubStateStandbyTime.Unset)
	        {
		        return null;
	        }
	        string stacklightStateName = Lookup(LookupStructsStandbyTime, (int)subState);
			return NamedStacklightStates[stacklightStateName];
		}
        public IStacklightState StacklightStateFromSubState(SystemStateSubStateProductiveTime subState)
        {
	        if (subState == SystemStateSubStateProductiveTime.Unset)
	        {
		        return null;
	        }
	        string stacklightStateName = Lookup(LookupStructsProductiveTime, (int)subState);
			return NamedStacklightStates[stacklightStateName];
		}

		/// <summary>
		/// Linear scan that returns the LookupString of the first entry whose sub-state value
		/// equals subStateAsInt. If nothing matches, it throws ArgumentException with the number in
		/// the message; for example, an unmatched 5 gives "subStateAsInt = 5".
		/// </summary>
		private static string Lookup<T>(IEnumerable<T> lookupStructs, int subStateAsInt) where T : LookupStruct
		{
			foreach (T lookupStruct in lookupStructs)
			{
				if (lookupStruct.SubStateAsInt == subStateAsInt)
					return lookupStruct.LookupString;
			}
			throw new ArgumentException($"{nameof(subStateAsInt)} = {subStateAsInt}");
		}

		#region XML
    	/// <summary>
    	/// Serializes through WriteXml under the given root element name. The overload below passes
    	/// null as the root instead.
    	/// </summary>
    	public byte[] GetConfiguration(string rootElement)
		{
			return XmlUtils.GetConfiguration(WriteXml, rootElement);
		}
		public byte[] GetConfiguration()
		{
			return XmlUtils.GetConfiguration(WriteXml, null);
		}

		/// <summary>
		/// After reading, the cached view model is dropped and "ViewModel" is raised. A bound view
		/// then reads the property again and gets an editor built from the new dictionary rather
		/// than the old list.
		/// </summary>
		public void SetConfiguration(byte[] bytes, string rootElement)
		{
			XmlUtils.SetConfiguration(bytes, ReadXml, rootElement);
			_viewModel = null; // for update by GraphicalConfigView
			RaisePropertyChanged("ViewModel");
		}
		/// <summary>
		/// Reads the same XML but leaves _viewModel as it is and raises no "ViewModel" change.
		/// </summary>
		public void SetConfiguration(byte[] bytes)
		{
			XmlUtils.SetConfiguration(bytes, ReadXml, null);
		}

        /// <summary>
        /// Required by IXmlSerializable; returning null is the customary value here.
        /// </summary>
        public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// XmlUtils.ReadXml receives ReadXmlElement as its per-element callback. Properties whose
		/// elements are absent from the input keep the values they had before the call.
		/// </summary>
		public void ReadXml(XmlReader reader)
        {
			XmlUtils.ReadXml(reader, ReadXmlElement);
			// This is for compatibility with the existing configuration file that does not have this data
			if (LookupStructsEngineeringTime == null)
			{
				// This default matches the engineering entry in InitializeAccordingToSemiE10, so
				// OperatorEngineeringTime resolves to "Simply yellow". That resolution only works
				// if the read dictionary has that key. No other list gets such a default.
				LookupStructsEngineeringTime = new List<LookupStructEngineeringTime>()
				{
					new LookupStructEngineeringTime()
					{
						SubState = SystemStateSubStateEngineeringTime.OperatorEngineeringTime,
						LookupString = "Simply yellow",
					},
				};
			}
		}

		/// <summary>
		/// The element names here must match the container names that WriteXml uses. The item names
		/// passed to ReadLookupStruct match WriteXml's per-item element names. Each case replaces
		/// the property with a newly read object, and any other element goes to
		/// XmlUtils.HandleUnhandledElement.
		/// </summary>
		private void ReadXmlElement(XmlReader reader, string elementName)
		{
			switch (elementName)
			{
				case "NamedStacklightStates":
					// A fresh dictionary is filled and then assigned, so the setter sees a new
					// instance and raises its change.
					SerializableDictionary<string, StacklightState.StacklightState> snsDict = new SerializableDictionary<string, StacklightState.StacklightState>();
					snsDict.ReadXml(reader);
					NamedStacklightStates = snsDict;
					break;
				case "LookupStructsUnscheduledDownTime":
					LookupStructsUnscheduledDownTime = LookupStruct.ReadLookupStruct<LookupStructUnscheduledDownTime>(reader, "LookupStructUnscheduledDownTime");
					break;
				case "LookupStructsScheduledDownTime":
					LookupStructsScheduledDownTime = LookupStruct.ReadLookupStruct<LookupStructScheduledDownTime>(reader, "LookupStructScheduledDownTime");
					break;
				case "LookupStructsEngineeringTime":
					LookupStructsEngineeringTime = LookupStruct.ReadLookupStruct<LookupStructEngineeringTime>(reader, "LookupStructEngineeringTime");
					break;
				case "LookupStructsStandbyTime":
					LookupStructsStandbyTime = LookupStruct.ReadLookupStruct<LookupStructStandbyTime>(reader, "LookupStructStandbyTime");
					break;
				case "LookupStructsProductiveTime":
					LookupStructsProductiveTime = LookupStruct.ReadLookupStruct<LookupStructProductiveTime>(reader, "LookupStructProductiveTime");
					break;
				default:
					XmlUtils.HandleUnhandledElement(reader, elementName, GetType(), false, true);
					break;
			}
		}

        /// <summary>
        /// Writes the sections in a fixed order, the dictionary first and then the five lists, and
        /// skips any that is null. An empty list still writes its empty container element, so an
        /// empty list and a null list produce different XML.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
			if (NamedStacklightStates != null)
			{
				writer.WriteStartElement("NamedStacklightStates");
				NamedStacklightStates.WriteXml(writer);
				writer.WriteEndElement();
			}

			if (LookupStructsUnscheduledDownTime != null)
			{
				writer.WriteStartElement("LookupStructsUnscheduledDownTime");
				foreach (LookupStructUnscheduledDownTime lookupStruct in LookupStructsUnscheduledDownTime)
				{
					writer.WriteStartElement("LookupStructUnscheduledDownTime");
					writer.WriteAttributeString("LookupString", lookupStruct.LookupString);
					// SubState is stored as the enum's ToString text, which is the member name
					// such as "BreakDown" and not its number. Lookup, by contrast, matches on the
					// number.
					writer.WriteAttributeString("SubState", lookupStruct.SubState.ToString());
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}

			if (LookupStructsScheduledDownTime != null)
			{
				writer.WriteStartElement("LookupStructsScheduledDownTime");
				foreach (LookupStructScheduledDownTime lookupStruct in LookupStructsScheduledDownTime)
				{
					writer.WriteStartElement("LookupStructScheduledDownTime");
					writer.WriteAttributeString("LookupString", lookupStruct.LookupString);
					writer.WriteAttributeString("SubState", lookupStruct.SubState.ToString());
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}

			if (LookupStructsEngineeringTime != null)
			{
				writer.WriteStartElement("LookupStructsEngineeringTime");
				foreach (LookupStructEngineeringTime lookupStruct in LookupStructsEngineeringTime)
				{
					writer.WriteStartElement("LookupStructEngineeringTime");
					writer.WriteAttributeString("LookupString", lookupStruct.LookupString);
					writer.WriteAttributeString("SubState", lookupStruct.SubState.ToString());
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}

			if (LookupStructsStandbyTime != null)
			{
				writer.WriteStartElement("LookupStructsStandbyTime");
				foreach (LookupStructStandbyTime lookupStruct in LookupStructsStandbyTime)
				{
					writer.WriteStartElement("LookupStructStandbyTime");
					writer.WriteAttributeString("LookupString", lookupStruct.LookupString);
					writer.WriteAttributeString("SubState", lookupStruct.SubState.ToString());
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}

			if (LookupStructsProductiveTime != null)
			{
				writer.WriteStartElement("LookupStructsProductiveTime");
				foreach (LookupStructProductiveTime lookupStruct in LookupStructsProductiveTime)
				{
					writer.WriteStartElement("LookupStructProductiveTime");
					writer.WriteAttributeString("LookupString", lookupStruct.LookupString);
					writer.WriteAttributeString("SubState", lookupStruct.SubState.ToString());
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
        }
		#endregion

		#region Equality
		[SuppressMessage("Style", "IDE0060:Remove unused parameter")]
		public override Boolean Equals(Object other)
		{
			// A null argument, or one of another type, fails the is test and gives false before
			// the typed overload is reached.
			if (!(other is SemiE10ToStacklightStateMapper))
				return false;

			return Equals((SemiE10ToStacklightStateMapper)other);
		}

		/// <summary>
		/// Combines the hash codes of the dictionary and the five lists with XOR. All six must be
		/// non-null, or this throws.
		/// </summary>
		public override int GetHashCode()
		{
			return NamedStacklightStates.GetHashCode() ^
				LookupStructsUnscheduledDownTime.GetHashCode() ^
				LookupStructsScheduledDownTime.GetHashCode() ^
				LookupStructsEngineeringTime.GetHashCode() ^
				LookupStructsStandbyTime.GetHashCode() ^
				LookupStructsProductiveTime.GetHashCode();
		}

		/// <summary>
		/// Writes one line per named state in the form name: 'state', then one line per lookup list
		/// with the text from Utils.array2a. NamedStacklightStates must be non-null for the loop.
		/// </summary>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine("NamedStacklightStates");
			foreach (KeyValuePair<string, StacklightState.StacklightState> kvp in NamedStacklightStates)
			{
				stringBuilder.AppendLine($"{kvp.Key}: '{kvp.Value}'");
			}
			stringBuilder.AppendLine("LookupStructsUnscheduledDownTime: " + Utils.array2a(LookupStructsUnscheduledDownTime));
			stringBuilder.AppendLine("LookupStructsScheduledDownTime: " + Utils.array2a(LookupStructsScheduledDownTime));
			stringBuilder.AppendLine("LookupStructsEngineeringTime: " + Utils.array2a(LookupStructsEngineeringTime));
			stringBuilder.AppendLine("LookupStructsStandbyTime: " + Utils.array2a(LookupStructsStandbyTime));
			stringBuilder.AppendLine("LookupStructsProductiveTime: " + Utils.array2a(LookupStructsProductiveTime));
			return stringBuilder.ToString();
			}
		/// <summary>
		/// Compares the dictionary first and then the five lists in their usual order, returning
		/// false at the first difference. other must be non-null here, since its properties are
		/// read directly.
		/// </summary>
		public Boolean Equals(SemiE10ToStacklightStateMapper other)
		{
			if (!Utils.DictionaryEqual(NamedStacklightStates, other.NamedStacklightStates))
				return false;

			if (!Utils.CompareLists(LookupStructsUnscheduledDownTime, other.LookupStructsUnscheduledDownTime))
				return false;
			if (!Utils.CompareLists(LookupStructsScheduledDownTime, other.LookupStructsScheduledDownTime))
				return false;
			if (!Utils.CompareLists(LookupStructsEngineeringTime, other.LookupStructsEngineeringTime))
				return false;
			if (!Utils.CompareLists(LookupStructsStandbyTime, other.LookupStructsStandbyTime))
				return false;
			if (!Utils.CompareLists(LookupStructsProductiveTime, other.LookupStructsProductiveTime))
				return false;

			return true;
		}
		#endregion

	}
}
