/*
 * Points by Name at a pattern container and passes most calls through to it. GetContainer resolves
 * the name through GetPattern on every call, so a new Name takes effect on the next call. When the
 * name does not resolve, members do nothing or return null, an empty list or 1. The reference
 * keeps its own start position and position dictionaries. PrepareContainer hands the reference to
 * a PatternEntry so the pattern uses these dictionaries during its run. AutomationEntries also
 * hooks the container's CollectionChanged on demand and re-raises it through this object's
 * CollectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Windows;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using static WELRORA.CondorSigma.Tools;

namespace AutomationModel
{
    [Serializable]
    public class PatternReference : AutomationEntry, IAmContainerReference, IAutomationEntryWithPosition
    {
        [XmlIgnore]
        public Dictionary<string, TestImageProcessingPosition> TestImageProcessingPositions { get; set; }

        /// <summary>
        /// Starts empty and ignores null assignments, so this getter never returns null.
        /// TestImageProcessingPositions has no such guard and starts as null.
        /// </summary>
        private Dictionary<string, FiducialPosition> _fiducialPositions = new Dictionary<string, FiducialPosition>();
        [XmlIgnore]
        public Dictionary<string, FiducialPosition> FiducialPositions
        {
            get { return _fiducialPositions; }
            set
            {
                if (value != null)
                    _fiducialPositions = value;
            }
        }
        #region properties
        /// <summary>
        /// Starts as a fresh Position. SetStartPosition stores whatever it is given, including
        /// null.
        /// </summary>
        [XmlIgnore]
        private Position _startPosition = new Position();
        [XmlIgnore]
        public override string TypeName
        {
            get
            {
                // Takes the type name of the pattern it points to, and falls back to the plain
                // pattern name when Name does not resolve.
                var container = GetContainer();
                return container == null ? Resources.Pattern : container.TypeName;
            }
        }

        [XmlIgnore]
        public List<AutomationEntry> AutomationEntries { get
        {
            if (Name != null)
            {

                // The first access that finds a container also forwards its collection changes,
                // and so does the first access after the name resolves to another container.
                var container =  GetContainer();
                if (container != null)
                {
                    var entries = container.AutomationEntries;
                    if (entries != null)
                    {
                        if (!collectionChangedSet || !ReferenceEquals(_hookedContainer, container))
                        {
                            SetCollectionChanged();
                            collectionChangedSet = true;
                        }

                        return entries;
                    }

                }
            }
            // A new empty list is returned whenever there is no container or it has no entries.
            // Adding to this list reaches no container.
            return new List<AutomationEntry>();
        }
        }

        private string _Name;

        public string Name
        {
            get { return _Name; }
            set
            {
                // Renaming does not move the collection hook at once; it moves on the next
                // AutomationEntries access.
                _Name = value;
                OnPropertyChanged("Name");
            }
        }

        private string _Description;

        public string Description
        {
            get { return _Description; }
            set
            {
                _Description = value;
                OnPropertyChanged("Description");
            }
        }
        #endregion
        #region methods

        public PatternReference()
        {
            CommandType = (int)AutomationParameterSetCameraProgram.PatternFunc;
        }

        public virtual Position GetStartPosition()
        {
            return _startPosition;
        }

        public virtual void SetStartPosition(Position position)
        {
            _startPosition = position;
        }

        internal override List<FrameworkElement> GetVisualisation(ref Position position, Position parentPosition)
        {
            Trace.WriteLine($@"getting pattern: {Name}");
            // The placeholder name stands for a pattern not yet created and draws nothing. A null
            // Name draws nothing as well.
            if (Name == null || Name.Equals(@"<create new>"))
                return new List<FrameworkElement>();
            // The resolved container is given this reference's Parent before it draws. A name that
            // does not resolve returns null, not an empty list.
            AutomationEntryContainer container = GetContainer();
            container?.SetParent(Parent);
            return container?.GetVisualisation(ref position, parentPosition);
        }

        /// <summary>
        /// Gets the user control that is used to select and change the values of this entry.
        /// </summary>
        /// <returns></returns>
        public override UIElement GetEditControl()
        {
            // Shows the editor of the referenced pattern, or null when the name does not resolve.
            return GetContainer()?.GetEditControl();
        }



        public override List<T> GetEntriesOfType<T>()
        {
            return GetContainer()?.GetEntriesOfType<T>();
        }


        public override string ToString()
        {
            AutomationEntryContainer container = GetContainer();
            return container != null ? container.ToString() : base.ToString();
        }
        #endregion

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public AutomationEntryContainer GetContainer()
        {
            // Resolves again on every call and holds no cached container.
            return _Name != null ? GetPattern(Name) : null;
        }

        /// <summary>
        /// An unresolved reference counts as one repeat so that it still runs once.
        /// </summary>
        public int GetNrOfRepeats()
        {
            var container = GetContainer();
            if (container != null)
                return container.GetNrOfRepeats();
            return 1;
        }

        public string SetCurrentRepeatNr(int repeatNr)
        {
            var container = GetContainer();
            // Only a repeat pattern produces a message, and no state changes here. repeatNr 2 with
            // 5 repeats gives "Repeat pattern, Repeat 2/5".
            if (container is RepeatPatternEntry)
            {
                return string.Format(@"Repeat pattern, Repeat {0}/{1}", repeatNr, (container as RepeatPatternEntry).GetNrOfRepeats());
            }
            return null;
        }

        /// <summary>
        /// Holds no repeat state, so there is nothing to reset.
        /// </summary>
        public void ResetRepeatNr()
        {
        }

        /// <summary>
        /// Together these tell AutomationEntries whether the forwarding handler is attached and to
        /// which container, so it is hooked once and moved when the name resolves elsewhere.
        /// </summary>
        private bool collectionChangedSet;
        [NonSerialized]
        private AutomationEntryContainer _hookedContainer;
        private void SetCollectionChanged()
        {
            if (Name != null)
            {
                var container = GetContainer();
                if (container != null)
                {
                    // Events are re-raised with this reference as the sender. The handler moves
                    // from the previously hooked container to this one.
                    if (_hookedContainer != null)
                        _hookedContainer.CollectionChanged -= ForwardCollectionChanged;
                    container.CollectionChanged += ForwardCollectionChanged;
                    _hookedContainer = container;
                }
            }
        }

        private void ForwardCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }

        public void PrepareContainer(Position pos)
        {
            // A null position leaves the container unprepared.
            if (pos == null)
                return;
            AutomationEntryContainer container = GetContainer();
            if (container != null)
            {
                // RepeatPatternEntry derives from PatternEntry, so the cast covers both. Both
                // receive this reference, which binds their position dictionaries to it.
                if ((container is PatternEntry) || (container is RepeatPatternEntry))
                    (container as PatternEntry).PreparePatternEntry(pos, this);
                else
                    container.SetStartPosition(pos);
            }
        }

        public bool IsFiducial()
        {
            return false;
        }

        public void AddAutomationEntry(AutomationEntry entry, AutomationEntry nextTo = null, bool after = false)
        {
            AutomationEntryContainer container = GetContainer();
            container?.AddAutomationEntry(entry, nextTo, after);
        }

        public override SetFiducialEntry GetFiducial(string name)
        {
            AutomationEntryContainer container = GetContainer();
            return container?.GetFiducial(name);
        }

        public void ExecuteImageProcessing(bool safeZheight, bool onlyMatrices, bool includetestimageprocessing = true)
        {
            AutomationEntryContainer container = GetContainer();
            if (container != null)
            {
                // Writes the container's start position to the console before running its image
                // processing.
                System.Console.WriteLine(container.GetStartPosition());
                container.ExecuteImageProcessing(safeZheight, onlyMatrices, includetestimageprocessing);
            }
        }
        
        public void PrepareImageProcessing()
        {
            AutomationEntryContainer container = GetContainer();
            container?.PrepareImageProcessing();
        }

        public bool IsContainer()
        {
            return true;
        }

        public void GetPosition(out Position position, out bool isrelative)
        {
            position = null;
            isrelative = false;
            AutomationEntryContainer container = GetContainer();
            if (container != null) 
            {
                // Scans from the last entry backwards and returns the first non-null position it
                // finds, which is the last positioned entry. For [A with a position, B without
                // one, C with null], A's position is returned. An empty container or an unresolved
                // name leaves position null and isrelative false.
                int lastIndex = container.AutomationEntries.Count - 1;
                for (int i = lastIndex; i >= 0; i--) // loop backwards for getting last value
                {
                    var entryWithPos = container.AutomationEntries[i] as IAutomationEntryWithPosition;
                    if (entryWithPos != null)
                    {
                        Position thisPos;
                        bool thisPosIsRelative;
                        entryWithPos.GetPosition(out thisPos, out thisPosIsRelative);
                        if (thisPos != null)
                        {
                            if (i == lastIndex) // to last
                            {
                                position = thisPos;
                                isrelative = thisPosIsRelative;
                                return;
                            }
                            position = thisPos;
                            isrelative = thisPosIsRelative;
                            return;
                        }
                    }
                }
            }
        }

        public void GetAbsolutePosition(out Position position)
        {
            bool isrelative;
            GetPosition(out position, out isrelative);
            if (position != null)
            {
                // The last entry's position goes through CalculateMovementPosition with its
                // relative flag. A null position stays null.
                position = CalculateMovementPosition(position, isrelative);
            }
        }

        public void SetPosition(Position position, bool isrelative)
        {
            // do nothing, it has no positions of its own.
        }

        public void SetIsRelative(bool isrelative)
        {
            // do nothing, it has no positions of its own.
        }

        public void LoadContainerLists()
        {
            AutomationEntryContainer container = GetContainer();
            container?.LoadContainerLists();
        }
    }
}
