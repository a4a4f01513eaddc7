/*
 * Holds the shared behaviour of automation entries that contain other entries: an ordered child
 * list, side lists of patterns, matrices and fiducials, and per-cell lookup tables for fiducial
 * and test-image-processing positions. Children are added and removed through AddAutomationEntry
 * and RemoveAutomationEntry, which set the parent, keep the side lists and known names in step,
 * raise CollectionChanged and report upward through ChildHasChanged. Queries such as choices, cell
 * postfixes, sample definitions and automation depth walk up the Parent chain. Counting,
 * searching, resetting and location preparation walk down the child tree. After loading,
 * LoadContainerLists and UpdateParents rebuild the XmlIgnore side lists and set the parent links.
 */
namespace AutomationModel.Entries
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows.Media;
    using System.Xml.Serialization;

    using WELRORA.MoveApi;
    using WELRORA.AutoFocus.Models;

    using AutomationModel.Helpers;
    using AutomationModel.Matrices;
    using AutomationModel.ViewModels;
    
    /// <summary>
    /// Base for every entry that owns child entries; concrete containers override the virtual hooks
    /// (repeats, start position, choices, cell postfixes) to change how the tree is run.
    /// </summary>
    [System.Serializable]
    public abstract class AutomationEntryContainer : AutomationEntry, IAmContainer, IShouldPrepareLocations
    {
        /// <summary>
        /// These two lists are the serialized content of the container; MatrixEntries and
        /// FiducialEntries are derived from AutomationEntries and are not written to XML.
        /// </summary>
        public List<PatternEntry> PatternEntries { get; set; }
        public List<AutomationEntry> AutomationEntries { get; set; }

        /// <summary>
        /// Runtime-only start position, left out of [Serializable]-based serialization, so it
        /// starts as default after loading until SetStartPosition is called.
        /// </summary>
        [System.NonSerialized]
        private Position _startPosition;

        private EasyAutomation _easyAutomation;
        public EasyAutomation EasyAutomation
        {
            get
            {
                return _easyAutomation;
            }
            set
            {
                // A null assignment is ignored, so the property keeps its previous instance; each
                // accepted instance gets a handler that re-raises the change and pushes the
                // settings down to child containers.
                if (value != null)
                {
                    _easyAutomation = value;
                    value.PropertyChanged += (s, e) => {
                        OnPropertyChanged("EasyAutomation");
                        UpdateEasyAutomationInChildContainers();
                    };
                    OnPropertyChanged("EasyAutomation");
                }
            }
        }

        [XmlIgnore]
        public List<SetFiducialEntry> FiducialEntries { get; set; }

        [XmlIgnore]
        public List<MatrixEntry> MatrixEntries { get; set; }

        [XmlIgnore]
        public virtual Dictionary<string, TestImageProcessingPosition> TestImageProcessingPositions { get; set; }

        private Dictionary<string, FiducialPosition> _fiducialPositions = new Dictionary<string, FiducialPosition>();

        /// <summary>
        /// The setter ignores null, so the backing field always holds a dictionary and lookups can
        /// use it directly.
        /// </summary>
        [XmlIgnore]
        public virtual Dictionary<string, FiducialPosition> FiducialPositions
        {
            get { return _fiducialPositions; }
            set { if (value != null) _fiducialPositions = value; }
        }

        [XmlIgnore]
        public override Brush ContainerBackGround
        {
            get
            {
                // Walks up the Parent chain; only the top-level container (or an override) decides
                // the colour, and a root with no override is Transparent.
                if (Parent != null)
                    return Parent.ContainerBackGround;

                return Brushes.Transparent;
            }
        }

        public AutomationEntryContainer()
            : base()
        {
            AutomationEntries = new List<AutomationEntry>();
            PatternEntries = new List<PatternEntry>();
            FiducialEntries = new List<SetFiducialEntry>();
            MatrixEntries = new List<MatrixEntry>();
            
            // set in constructor to preven init order errors when initialized by serializer
            EasyAutomation = new EasyAutomation();
        }

        /// <summary>
        /// Default hooks for subclasses: process the container, run it once, and never stop
        /// repeating early.
        /// </summary>
        public virtual bool ProcessContainer()
        {
            return true;
        }

        public virtual void ChildHasChanged()
        {
            // Bubbles the change notification up the whole Parent chain to the root.
            Parent?.ChildHasChanged();
        }

        public virtual Position GetStartPosition()
        {
            return _startPosition;
        }

        public virtual void SetStartPosition(Position position)
        {
            _startPosition = position;
        }

        public virtual Dictionary<int, string> GetChoices()
        {
            // No null check on Parent, so this relies on Parent being set or on an override higher
            // up; the same holds for ToToolStagePosition, GetSampleDefinition and
            // GetAutomationDepth below.
            return Parent.GetChoices();
        }

        public virtual int GetNrOfRepeats()
        {
            return 1;
        }

        public virtual bool EndRepeatingExecution()
        {
            return false;
        }

        public override int GetNrOfExecutions()
        {
            // Counts the container itself as one execution plus all nested ones; for example a
            // container with two leaf children that each return 1 yields 1 + 2 = 3.
            return 1 + AutomationEntries.Sum(e => e.GetNrOfExecutions());
        }

        /// <summary>
        /// Makes sure a testimageprocessing entry can be found and used within the runtime recipe (for use in measurement database)
        /// </summary>
        public virtual void LoadTestImageProcessing()
        {
            // Creates the table on demand because the property is XmlIgnore and may be null after
            // loading.
            if (TestImageProcessingPositions == null)
                TestImageProcessingPositions = new Dictionary<string, TestImageProcessingPosition>();

            var testImageProcessingEntries = AutomationEntries.OfType<TestImageProcessingEntry>();

            if (testImageProcessingEntries != null && testImageProcessingEntries.Count() > 0)
            {
                foreach (var entry in testImageProcessingEntries)
                {
                    var position = new TestImageProcessingPosition()
                    {
                        TestWithImageProcessing = entry
                    };

                    // The key is the child's index in AutomationEntries, passed through
                    // AddTestImageProcessingPosition, which prefixes the current cell postfix; an
                    // entry at index 2 with an empty postfix is stored under "2", and a later call
                    // with the same key overwrites it.
                    AddTestImageProcessingPosition(string.Format("{0}", AutomationEntries.IndexOf(entry)), position);
                }
            }
        }

        public virtual string GetCurrentCellPostfix()
        {
            // Cell postfixes come from the nearest ancestor that overrides these methods; at the
            // root they end as an empty string or an empty point list.
            return Parent?.GetCurrentCellPostfix() ?? "";
        }

        public virtual string GetCurrentCellAndMatrixPostfix()
        {
            return Parent?.GetCurrentCellAndMatrixPostfix() ?? "";
        }

        public virtual IList<System.Drawing.Point> GetCurrentMatrixElementNested()
        {
            return Parent?.GetCurrentMatrixElementNested() ?? new List<System.Drawing.Point>();
        }

        public virtual List<MatrixLocation> PrepareLocations(bool onlyMatrices = false)
        {
            // Location-asking and leadframe entries are searched across the tree returned by
            // GetAutomation, not just this container.
            var container = GetAutomation() as AutomationEntryContainer;

            var askLocationsEntries = container.GetEntriesOfType<AskMatrixLocationsEntry>().Where(e => e.IsDisabled == false).ToList();

            foreach (var innerEntry in AutomationEntries.OfType<IShouldPrepareLocations>())
            {
                bool execute = true;

                MatrixElementEntry mee = innerEntry as MatrixElementEntry;
                if (mee != null)
                {
                    // A matrix element chosen during the run is skipped when any enabled
                    // AskMatrixLocationsEntry exists, and disabled elements or elements of a
                    // disabled matrix are always skipped.
                    if (mee.SelectDuringRun && askLocationsEntries.Count > 0)
                        execute = false;
                    
                    if (mee.IsDisabled || mee.Matrix.IsDisabled)
                        execute = false;
                }
                    
                if (execute)
                {
                    var innerEntryAsSetLeadframeEntry = innerEntry as SetLeadframeEntry;
                    if (innerEntryAsSetLeadframeEntry != null)
                    {
                        // The flag is reset first so that it is only true while an enabled
                        // UseLeadframeEntry with SlotNr of -2 or higher and an enabled
                        // AskMatrixLocationsEntry both exist.
                        innerEntryAsSetLeadframeEntry.OverruleAndDissalowNestedMatrixSelection = false;

                        var useLeadframeEntries = container.GetEntriesOfType<UseLeadframeEntry>()
                            .Where(e => e.IsDisabled == false
                                && e.SlotNr >= -2).ToList();

                        var useLeadframeEntry = useLeadframeEntries.Count > 0 ? useLeadframeEntries.First() : null;

                        if (useLeadframeEntry != null && askLocationsEntries.Count > 0)
                            innerEntryAsSetLeadframeEntry.OverruleAndDissalowNestedMatrixSelection = true;
                    }

                    // Matrices are not prepared from here, and references are handled in the
                    // second loop so they can be skipped as a group.
                    if (!(innerEntry is MatrixEntry) && !(innerEntry is AutomationReferenceEntry))
                        innerEntry.PrepareLocations(onlyMatrices);
                }                
            }

            // Referenced containers are prepared only when no enabled AskMatrixLocationsEntry
            // exists; this base version returns null after the recursion.
            foreach (var innerEntry in AutomationEntries.OfType<AutomationReferenceEntry>())
            {
                if (askLocationsEntries.Count <= 0)
                    innerEntry.PrepareLocations(onlyMatrices);
            }

            return null;
        }

        public virtual void PrepareImageProcessing()
        {
            // Replaces the table with a new empty one, dropping all positions stored by earlier
            // runs.
            TestImageProcessingPositions = new Dictionary<string,  TestImageProcessingPosition>();
        }

        public override AutomationEntryContainer GetPattern(string name)
        {
            // Lookups compare names with Equals on each stored entry, so a stored entry with a
            // null Name would throw; LoadContainerLists replaces null pattern names with empty
            // strings for this reason.
            return PatternEntries.FirstOrDefault(p => p.Name.Equals(name));
        }

        public override MatrixEntry GetMatrix(string name)
        {
            return MatrixEntries.FirstOrDefault(m => m.Name.Equals(name));
        }

        public override SetFiducialEntry GetFiducial(string name)
        {
            return FiducialEntries.FirstOrDefault(f => f.Name.Equals(name));
        }
        
        public override void AddFiducialPosition(string name, FiducialPosition fidpos)
        {
            // Positions are kept per matrix cell by prefixing the name with the current cell
            // postfix; with postfix "x" and name "A" the key is "xA", and adding the same key
            // again overwrites the old position.
            var fidName = GetCurrentCellPostfix() + name;

            if (FiducialPositions.ContainsKey(fidName))
                FiducialPositions[fidName] = fidpos;
            else
                FiducialPositions.Add(fidName, fidpos);
        }

        public override void AddTestImageProcessingPosition(string index, TestImageProcessingPosition tip)
        {
            var name = GetCurrentCellPostfix() + index;

            if (TestImageProcessingPositions.ContainsKey(name))
                TestImageProcessingPositions[name] = tip;
            else
                TestImageProcessingPositions.Add(name, tip);
        }

        public override FiducialPosition GetFiducialPosition(string name)
        {
            if (name == null) return null;
            if (FiducialPositions == null) return null;

            // The same prefix rule as AddFiducialPosition applies, so a position stored in one
            // cell is only found while that cell's postfix is current.
            var fidName = GetCurrentCellPostfix() + name;

            if (FiducialPositions.ContainsKey(fidName))
                return FiducialPositions[fidName];

            return null;
        }

        public override TestImageProcessingPosition GetTestImageProcessingPosition(string index)
        {
            if (index == null)
                return null;

            if (TestImageProcessingPositions == null)
                TestImageProcessingPositions = new Dictionary<string, TestImageProcessingPosition>();

            var name = GetCurrentCellPostfix() + index;

            if (TestImageProcessingPositions.ContainsKey(name))
                return TestImageProcessingPositions[name];

            return null;
        }

        public override void SetParent(AutomationEntryContainer parent)
        {
            Parent = parent;
        }

        public override List<T> GetEntriesOfType<T>()
        {
            // Combines the base result with the results of every child, recursively, and Distinct
            // removes entries reached by more than one path.
            List<T> list = base.GetEntriesOfType<T>();

            foreach (AutomationEntry entry in AutomationEntries)
            {
                List<T> innerList = entry.GetEntriesOfType<T>();
                if (innerList != null)
                {
                    list.AddRange(innerList);
                }
            }
            return list.Distinct().ToList<T>();
        }

        public override int CountEntries()
        {
            // Unlike GetNrOfExecutions, the container itself is not counted, only what its
            // children report.
            return AutomationEntries.Sum(e => e.CountEntries());
        }
        
		internal virtual void ToToolStagePosition(bool enforce = false)
        {
            Parent.ToToolStagePosition(enforce);
        }

        internal virtual SampleDefinition GetSampleDefinition(int? definitionNr)
        {
            return Parent.GetSampleDefinition(definitionNr);
        }
        
        public override void ResetRemoteControlledLocations()
        {
            foreach (var entry in AutomationEntries)
                entry.ResetRemoteControlledLocations();
        }
        
        public override void SetRemoteControlledLocation(string location)
        {
            foreach (var entry in AutomationEntries)
                entry.SetRemoteControlledLocation(location);
        }
        
        public override bool RemoteHostDefinesMatrixElementsToTest()
        {
            // Stops at the first child that reports true.
            foreach (var entry in AutomationEntries)
            {
                if (entry.RemoteHostDefinesMatrixElementsToTest())
                    return true;
            }

            return false;
        }

        private bool _disposed;
        protected override void Dispose(bool disposing)
        {
            // The guard makes repeated Dispose calls harmless once a disposing call has finished.
            if (_disposed)
                return;

            if (disposing)
            {
                // Clearing Parent first breaks the link to the ancestor before the children are
                // disposed and the lists emptied.
                Parent = null;

                if (AutomationEntries != null)
                {
                    foreach (var entry in AutomationEntries)
                        entry.Dispose();
                    AutomationEntries.Clear();
                }

                if (PatternEntries != null)
                {
                    foreach (var entry in PatternEntries)
                        entry.Dispose();
                    PatternEntries.Clear();
                }

                if (FiducialEntries != null)
                {
                    foreach (var entry in FiducialEntries)
                        entry.Dispose();
                    FiducialEntries.Clear();
                }

                if (MatrixEntries != null)
                {
                    foreach (var entry in MatrixEntries)
                        entry.Dispose();
                    MatrixEntries.Clear();
                }

                if (FiducialPositions != null)
                {
                    foreach (var pair in FiducialPositions)
                        pair.Value?.Dispose();
                    FiducialPositions.Clear();
                }

                if (TestImageProcessingPositions != null)
                {
                    foreach (var pair in TestImageProcessingPositions)
                        pair.Value?.Dispose();
                    TestImageProcessingPositions.Clear();
                }

                _disposed = true;
            }

            // The base class is still called on every pass, including the non-disposing one.
            base.Dispose(disposing);
        }

        #region Matrix

        public void ResetMatrixLocations()
        {
            if (AutomationEntries != null && AutomationEntries.Count > 0)
            {
                // Element locations are reset at this level and then recursively in child
                // containers; afterwards each direct matrix is set back to active cell (0, 0).
                foreach (MatrixElementEntry entry in AutomationEntries.OfType<MatrixElementEntry>())
                    entry.ResetLocations();

                foreach (AutomationEntryContainer container in AutomationEntries.OfType<AutomationEntryContainer>())
                    container.ResetMatrixLocations();

                var matrixEntries = AutomationEntries.OfType<MatrixEntry>();
                foreach (MatrixEntry entry in matrixEntries)
                    entry.SetCurrentActiveCell(0, 0);
            }
        }

        #endregion

        public void LoadContainerLists()
        {
            // Rebuilds the XmlIgnore side lists from the children and fixes pattern parents and
            // names; container references do the same for the containers they point to.
            MatrixEntries = AutomationEntries.OfType<MatrixEntry>().ToList();
            FiducialEntries = AutomationEntries.OfType<SetFiducialEntry>().ToList();

            foreach (var p in PatternEntries)
            {
                p.UpdateParents();
                p.SetParent(this);

                if (p.Name == null)
                    p.Name = string.Empty;
            }

            foreach (var item in AutomationEntries.OfType<IAmContainerReference>())
                item.LoadContainerLists();
        }

        public List<AutomationEntry> GetAutomationEntries()
        {
            return AutomationEntries;
        }

        public void AddSetFiducialEntry(SetFiducialEntry entry)
        {
            // No duplicate check here, unlike AddSetMatrixEntry and AddPatternEntry.
            FiducialEntries.Add(entry);
            AddNameToKnownNames(entry.Name);
        }

        public void DeleteSetFiducialEntry(SetFiducialEntry entry)
        {
            // Removes every fiducial with the same name, not just this instance, then updates
            // stored fiducial positions and known names for that name.
            FiducialEntries.RemoveAll(f => { return f.Name == entry.Name; });            
            FindFiducialHelpers.UpdateFiducialPositionsAfterDelete(this, entry.Name);
            RemoveNameFromKnownNames(entry.Name);
        }

        public void DeleteSetMatrixEntry(MatrixEntry entry)
        {   
            // Named matrices are removed by name, unnamed ones only by reference.
            MatrixEntries.RemoveAll(m => entry.Name != null ? entry.Name.Equals(m.Name) : m == entry);
            RemoveNameFromKnownNames(entry.Name);
        }

        public void AddSetMatrixEntry(MatrixEntry entry)
        {
            // Existing matrices with a null or empty name never count as a match, so unnamed
            // matrices can be added more than once.
            var exists = MatrixEntries.Any(m => !string.IsNullOrEmpty(m.Name) && m.Name.Equals(entry.Name));
            if (!exists)
            {
                MatrixEntries.Add(entry);
                AddNameToKnownNames(entry.Name);
            }
        }

        public void AddPatternEntry(PatternEntry entry)
        {
            // A pattern whose name already exists is ignored and gets no parent from this call.
            var exists = PatternEntries.Any(p => { return p.Name.Equals(entry.Name); });
            if (!exists)
            {
                entry.SetParent(this);
                PatternEntries.Add(entry);
                AddNameToKnownNames(entry.Name);
            }
        }

        public void DeletePatternEntryIfNeeded(PatternReference entry)
        {
            List<AutomationEntry> entries = new List<AutomationEntry>();

            // Searches this container's whole subtree; when called from RemoveAutomationEntry the
            // removed reference has already left the list, so only the remaining uses of the name
            // are found, and with none left the removal dialog is shown.
            var references = this.GetEntriesOfType<PatternReference>().Where(e => e.Name == entry.Name);            
            var patternEntries = this.GetEntriesOfType<PatternEntry>().Where(e => e.Name == entry.Name);
            var repeatPatternEntries = this.GetEntriesOfType<RepeatPatternEntry>().Where(e => e.Name == entry.Name);

            if (references != null)
                references.ToList();

            if (references != null)
                entries.AddRange(references);

            if (patternEntries != null)
                entries.AddRange(patternEntries);

            if (repeatPatternEntries != null)
                entries.AddRange(repeatPatternEntries);
                        
            if (entries.Count == 0)            
                ViewModelAutomationCommands.Instance.RemovePatternsDialog(entry, this);            
        }

        #region IEnumerable Members
        // generics causes trouble with x-low-unittests that use nsubstitute (imageprocessing powershellscript tests)
        public IEnumerator GetEnumerator()
        {
            return this.AutomationEntries.GetEnumerator();
        }
        #endregion

        public void Clear()
        {
            // Only the child list is emptied; side lists, known names and position tables are left
            // as they are and children are not disposed.
            this.AutomationEntries.Clear();
            if (CollectionChanged != null)
                this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void UpdateParents()
        {
            foreach (var i in this.AutomationEntries)
            {
                // Every direct child gets this container as parent; only container references
                // recurse, so their target container is reparented to this container and updated
                // in turn.
                i.SetParent(this);
                var containerRef = i as IAmContainerReference;
                if (containerRef != null)
                {
                    var refC = containerRef.GetContainer();
                    if (refC != null)
                    {
                        refC.SetParent(this);
                        refC.UpdateParents();
                    }
                }
            }
        }

        public int AddAutomationEntry(AutomationEntry entry, AutomationEntry nextTo = null, bool after = false)
        {
            // The parent is set before the type checks below, so lookups made from the entry
            // during them can go through this container.
            entry.SetParent(this);

            #region Manage sets after pastle

            // do this to re-add these entries to the container lists
            // (since these lists are lost during serialization)
            var setFiducial = entry as SetFiducialEntry;
            if (setFiducial != null)
            {
                this.AddSetFiducialEntry(setFiducial);

            } else
            {
                var setMatrix = entry as MatrixEntry;
                if (setMatrix != null)
                {
                    this.AddSetMatrixEntry(setMatrix);
                }
                else
                {
                    var setPattern = entry as PatternEntry;
                    if (setPattern != null)
                    {
                        this.AddPatternEntry(setPattern);
                    }
                    else
                    {
                        var patternRef = entry as PatternReference;
                        if (patternRef != null)
                        {                            
                            var pat = entry.GetPattern(patternRef.Name);
                            if (pat != null)
                                pat.SetParent(this);
                        }
                    }
                }    
            }
            #endregion

            // Returns the index of the new entry; with entries [A, B, C], nextTo B and after true,
            // oldpos is 1, the entry goes to index 2 between B and C, and 2 is returned.
            int position = 0;
            if (nextTo == null)
            {
                this.AutomationEntries.Add(entry);
                position = this.AutomationEntries.Count - 1;
            }
            else
            {
                // If nextTo is not in the list IndexOf gives -1, so after true inserts at index 0
                // and after false makes Insert throw ArgumentOutOfRangeException.
                var oldpos = this.AutomationEntries.IndexOf(nextTo);
                var pos = after ? oldpos + 1 : oldpos;
                this.AutomationEntries.Insert(pos, entry);
                position = pos;
            }

            // Propagation, notification and the upward change report run in this order after the
            // entry is in the list.
            UpdateEasyAutomationInChildContainers();

            if (CollectionChanged != null)
                this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, entry));

            this.ChildHasChanged();
            return position;
        }

        public void RemoveAutomationEntry(int index)
        {
            // An out-of-range index removes nothing but still reports a change to the parent
            // chain.
            if (index >= 0 && index < this.AutomationEntries.Count)
            {
                var entry = this.AutomationEntries[index];

                this.AutomationEntries.RemoveAt(index);
                // The entry is taken out of the list before the side lists are updated and before
                // it is disposed, so listeners and DeletePatternEntryIfNeeded already see the list
                // without it.
                if (CollectionChanged != null)
                    this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, entry));

                var matrix = entry as MatrixEntry;
                if (matrix != null)
                {
                    this.DeleteSetMatrixEntry(matrix);
                }
                else
                {
                    var fiducial = entry as SetFiducialEntry;
                    if (fiducial != null)
                    {
                        this.DeleteSetFiducialEntry(fiducial);                        
                    } else
                    {
                        var patternRef = entry as PatternReference;
                        if (patternRef != null)
                        {
                            this.DeletePatternEntryIfNeeded(patternRef);
                        }                        
                    }
                }

                entry.Dispose();
            }
            this.ChildHasChanged();
        }

        public List<MatrixElementEntry> GetSubmatrixElements()
        {
            List<MatrixElementEntry> list = new List<MatrixElementEntry>();
            // Collects matrix elements at every depth, including those inside nested matrices.
            list.AddRange(this.AutomationEntries.OfType<MatrixElementEntry>());
            foreach (AutomationEntryContainer container in this.AutomationEntries.OfType<AutomationEntryContainer>())
            {
                list.AddRange(container.GetSubmatrixElements());
            }
            return list;
        }

        public List<MatrixEntry> GetDirectSubmatrices()
        {
            List<MatrixEntry> list = new List<MatrixEntry>();
            // Recurses only through containers that are not matrices, so matrices nested inside
            // another matrix are not returned.
            list.AddRange(this.AutomationEntries.OfType<MatrixEntry>());
            foreach (AutomationEntryContainer container in this.AutomationEntries.OfType<AutomationEntryContainer>())
            {
                if (container as MatrixEntry == null)
                    list.AddRange(container.GetDirectSubmatrices());
            }
            return list;
        }
        
        /// <summary>
        /// add entry iis added the EasyAutomation defined in CombinedAutomationEntry
        /// this method updates all childs with the same easyAutomation instance
        /// if the EasyAutomation is defined and enabled
        /// </summary>
        private void UpdateEasyAutomationInChildContainers()
        {
            if (EasyAutomation.IsEnabled)
            {
                foreach(var entry in AutomationEntries)
                {
                    AutomationEntryContainer parent = null;
                    var container = entry as AutomationEntryContainer;
                    if (container != null)
                    {
                        parent = container;
                    }
                    else
                    {
                        var patternRef = entry as PatternReference;
                        if (patternRef != null)
                            parent = patternRef.GetContainer();
                    }

                    // Children that already have EasyAutomation enabled keep their own heights;
                    // only direct children and referenced pattern containers are updated here.
                    if (parent != null && !parent.EasyAutomation.IsEnabled)
                    {
                        parent.EasyAutomation.AlignmentHeight = EasyAutomation.AlignmentHeight;
                        parent.EasyAutomation.SafeHeight = EasyAutomation.SafeHeight;
                        parent.EasyAutomation.IsEnabled = true;
                    }
                }
            }
        }

        internal void ConvertLegacyEntries()
        {
            for (var index = 0; index < AutomationEntries.Count; ++index)
            {
                var entry = AutomationEntries[index] as IObsoletedAutomationEntry;
                if (entry != null)
                {
                    // Replaces the entry in place, keeping its position in the list.
                    AutomationEntries[index] = entry.Convert();
                }
            }
        }
        
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        protected virtual int GetAutomationDepth()
        {
            return Parent.GetAutomationDepth();
        }

        protected int GetDepth()
        {
            // Depth counts this level plus the deepest child container; with no child containers
            // DefaultIfEmpty gives 0 and the depth is 1, and one child container without children
            // gives 2.
            return 1 + this.AutomationEntries.OfType<AutomationEntryContainer>().Select(e => e.GetDepth()).DefaultIfEmpty(0).Max();
        }
    }
}
