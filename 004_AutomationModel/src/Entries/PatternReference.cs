/*
 * Entry that stands in for a pattern container found by its Name. It hands almost every container
 * operation to that container and falls back to a neutral result when the name is null or does not
 * resolve. Each call looks the container up again through GetPattern, so renaming the reference
 * switches the target without extra bookkeeping. The container's CollectionChanged events are
 * re-raised from this object once AutomationEntries has been read and found entries, and the hook
 * moves whenever a different container resolves. Its position is taken from the last child of the
 * container that reports one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using AutomationModel.Services;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged;
using Position = WELRORA.MoveApi.Position;
using System.Collections.Specialized;

namespace AutomationModel.Entries
{
    [Serializable]
    public class PatternReference : AutomationEntry, IAmContainerReference, IAutomationEntryWithPosition
    {
        /// <summary>
        /// Set after the first hook is made; together with _hookedContainer it decides in
        /// AutomationEntries whether the event hook must be made again.
        /// </summary>
        private bool collectionChangedSet = false;
        [NonSerialized]
        private AutomationEntryContainer _hookedContainer;
        private string _Name;
        private string _Description;
        private Dictionary<string, FiducialPosition> _fiducialPositions = new Dictionary<string, FiducialPosition>();

		[XmlIgnore]
		public Dictionary<string, TestImageProcessingPosition> TestImageProcessingPositions { get; set; } = new Dictionary<string, TestImageProcessingPosition>();

		[XmlIgnore]
		public Dictionary<string, FiducialPosition> FiducialPositions
        {
            get { return _fiducialPositions; }
            set
            {
                // Null assignments are ignored, so FiducialPositions is never null.
                if(value != null)
                    _fiducialPositions = value;
            }
        }

        [XmlIgnore]
        private Position _startPosition = new Position();

        [XmlIgnore]
        public override string TypeName
		{
            // Shows the referenced container's type name, or the generic pattern name when nothing
            // resolves.
            get
            {
                var container = GetContainer();
                return container == null ? Resources.Pattern : container.TypeName;
            }
        }

        [XmlIgnore]
        public List<AutomationEntry> AutomationEntries
        { 
            // When nothing resolves, a new empty list is returned each time, so entries added to
            // it are lost. Change forwarding is hooked lazily, on the first read that finds
            // entries, and again when the resolved container differs.
            get 
            { 
                // try to find an included container, if none is found check the shared ones
                if(Name != null)
                {
					var container = GetContainer();

					if (container != null)
                    {
                        var entries = container.AutomationEntries;
                        if (entries != null)
                        {
                            // hook for notification if nested automationentriescontainer changes, only call once per container
                            if(!collectionChangedSet || !ReferenceEquals(_hookedContainer, container))
                            {
                                SetCollectionChanged();
                                collectionChangedSet = true;
                            }

                            return entries;
                        }
                    }
                }

                return new List<AutomationEntry>();
            }
        }

        [XmlIgnore] 
        public AutomationEntryContainer Pattern {
			get { return GetPattern(Name); }
        }

        public string Name
        {
            get { return _Name; }
            // Also raises Pattern, since Pattern is computed from Name; both notifications fire
            // even when the same name is assigned again. The event hook is not moved here but on
            // the next AutomationEntries read.
            set
            {
                _Name = value;
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(Pattern));
            }
        }

        public string Description
        {
            get { return _Description; }
            set
            {
                _Description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

		public PatternReference()
        {
            CommandType = (byte)ENAutomationCommandTypes.Pattern;
        }

        /// <summary>
        /// Returns null, not an empty list, when Name is null or no container resolves, so callers
        /// need to handle null.
        /// </summary>
        public override List<T> GetEntriesOfType<T>()
        {
            // as soon as an automationentry is not found in the nested automation, 
            // try to find an included container, if none is found check the shared ones
            return GetContainer()?.GetEntriesOfType<T>();
        }


		// get pattern to be overwritten by the calculateposition testflowsnippet
		public virtual Position GetStartPosition()
        {
            return _startPosition;
        }

        public virtual void SetStartPosition(Position position)
        {
            _startPosition = position;
        }

        public override string ToString()
        {
            var entry = GetContainer();
			return entry != null ? entry.ToString() : base.ToString();
        }

        public AutomationEntryContainer GetContainer()
        {
            return Name != null ? GetPattern(Name) : null;
        }

        /// <summary>
        /// A reference that resolves to nothing counts as one repeat; otherwise the container's own
        /// count is used.
        /// </summary>
        public int GetNrOfRepeats()
        {
            var container = GetContainer(); 
			return container != null ? container.GetNrOfRepeats() : 1;
		}

        public bool EndRepeatingExecution()
        {
            return false;
        }

        /// <summary>
        /// Only a RepeatPatternEntry container yields text: for example, repeatNr 2 with NrRepeats
        /// 5 gives "Repeat pattern, Repeat 2/5". Any other container, or none, gives null.
        /// </summary>
        public string SetCurrentRepeatNr(int repeatNr)
        {
            var container = GetContainer() as RepeatPatternEntry;
            return container != null ? $"Repeat pattern, Repeat {repeatNr}/{container.GetNrOfRepeats()}" : null;
        }

        public void ResetRepeatNr()
        {
            // there is no repeat counter to reset
        }

        /// <summary>
        /// Moves the forwarding hook by unsubscribing from the previously hooked container before
        /// subscribing to the current one. This way at most one container forwards into this
        /// object, and calling again for the same container does not double the events. When
        /// nothing resolves, it does nothing and the old hook stays in place.
        /// </summary>
        private void SetCollectionChanged()
        {
            // try to find an included container, if none is found check the shared ones
            if(Name != null)
            {
                var container = GetContainer();
				if (container != null)
				{
					if (_hookedContainer != null)
						_hookedContainer.CollectionChanged -= ForwardCollectionChanged;
					container.CollectionChanged += ForwardCollectionChanged;
					_hookedContainer = container;
				}
			}
        }

        private void ForwardCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Re-raises the event with this reference as sender, so listeners see the reference
            // rather than the inner container.
            CollectionChanged?.Invoke(this, e);
        }

        public bool IsFiducial()
        {
            return false;
		}

        public bool SupportsAdd()
        {
            return true;
        }

        /// <summary>
        /// Returns -1 when there is no container to add to; otherwise returns the container's own
        /// result.
        /// </summary>
        public int AddAutomationEntry(AutomationEntry entry, AutomationEntry nextTo = null, bool after=false)
        {
			var container = GetContainer();
            return container?.AddAutomationEntry(entry, nextTo, after) ?? -1;
        }

        public override SetFiducialEntry GetFiducial(string name)
        {
			var container = GetContainer();
            return container?.GetFiducial(name);
        }

        public void PrepareImageProcessing()
        {
			var container = GetContainer();
            container?.PrepareImageProcessing();
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public bool ExceptionMayBeSwallowedToContinueWithNextLeadframe(WELRORAApplicationException exception)
        {
            return false;
        }

        public bool IsContainer()
        {
            return true;
        }

        /// <summary>
        /// Scans the container's entries from last to first and takes the position and relative
        /// flag of the first entry that implements IAutomationEntryWithPosition and reports a
        /// non-null position. For example, with entries A (has a position), B (no position
        /// interface) and C (reports null), the scan skips C and B and returns A's values. With no
        /// container or no such entry, position stays null and isrelative stays false.
        /// </summary>
        public void GetPosition(out Position position, out bool isrelative)
        {
            position = null;
            isrelative = false;

            var activecontainer = GetContainer();

            // return the position of the first positionwiththatisrelative, starting at the end of the container
            if (activecontainer != null)
            {
                var lastentry = activecontainer.AutomationEntries.Count - 1;
                for (var i = lastentry; i >= 0; i--)
                {
                    var entry = activecontainer.AutomationEntries[i];
                    if (!(entry is IAutomationEntryWithPosition entrywithposition))
                        continue;

                    entrywithposition.GetPosition(out var tempposition, out var tempisrelative);

                    if (tempposition != null)
                    {
                        if (i == lastentry)
                        {
                            position = tempposition;
                            isrelative = tempisrelative;
                        }
                        else
                        {
                            position = tempposition;
                            isrelative = tempisrelative;
                        }
                        break;
                    }
                }
            }
        }

        public void SetPosition(Position position, bool isrelative)
        {
            // not used, the getposition stuff uses the position from child entry
        }

        public void SetIsRelative(bool isrelative)
        {
        }

        public bool CanCalculatePosition()
        {
            // calculate position doesn't use the get functions but perhaps can do so
            return false;
        }

        /// <summary>
        /// Forwards to the resolved container and does nothing when none resolves.
        /// </summary>
        public void LoadContainerLists()
        {
            GetContainer()?.LoadContainerLists();
        }
    }
}
