/*
 * Mirrors a tree of automation containers as an indexed, observable tree, and runs preparation,
 * image processing, validation and execution over it. The constructor wraps one container
 * reference and subscribes to its CollectionChanged. Whenever that collection changes, Rebuild
 * recreates the child list from the referenced container's AutomationEntries, and nested
 * containers become nested instances that rebuild themselves in turn. Position preparation walks
 * upwards: each level scans earlier siblings in the parent's ContainerItems, then hands the
 * accumulated position to the parent's PrepareContainer. Execute and ExecuteImageProcessing walk
 * downwards, running the container item once per repeat and then each child in list order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using WELRORA.CondorSigma;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Specialized;
using System.Linq.Expressions;
using WELRORA.UtilsManaged;

namespace AutomationModel
{
    public class IndexedAutomationEntryContainer : IndexedAutomationEntry, IEnumerable, INotifyCollectionChanged
    {
        /// <summary>
        /// Children in the same order as the referenced container's AutomationEntries; Rebuild
        /// clears and refills it, and the default constructor forwards its change events.
        /// </summary>
        AsyncObservableCollection<IndexedAutomationEntry> _containerItems =
            new AsyncObservableCollection<IndexedAutomationEntry>();

        /// <summary>
        /// Removes the rebuild subscription on the referenced container, when one was made.
        /// </summary>
        Action _detachFromItem;

        /// <summary>
        /// Any change in the referenced container's collection triggers a full Rebuild of this
        /// level rather than an incremental update.
        /// </summary>
        private void OnReferencedItemChanged(object sender, EventArgs e)
        {
            Rebuild();
        }

        /// <summary>
        /// Unsubscribes this level and, recursively, every nested container from their referenced
        /// containers. The field is cleared, so a second call does nothing at this level.
        /// </summary>
        private void DetachFromItem()
        {
            _detachFromItem?.Invoke();
            _detachFromItem = null;
            foreach (var child in ContainerItems.OfType<IndexedAutomationEntryContainer>())
                child.DetachFromItem();
        }

        public AsyncObservableCollection<IndexedAutomationEntry> ContainerItems
        {
            get
            {
                return _containerItems;
            }
            set
            {
                // Null and an equal collection are ignored. Replacing the collection raises
                // PropertyChanged, but the forwarding handler added in the default constructor
                // stays on the collection that existed at construction.
                if (value != null && !_containerItems.Equals(value))
                {
                    _containerItems = value;
                    OnPropertyChanged("ContainerItems");
                }
            }
        }

        public IndexedAutomationEntryContainer()
            : base()
        {
            // Re-raises every change of ContainerItems as this object's CollectionChanged with
            // this object as sender; together with GetEnumerator this lets the container itself be
            // observed as a collection.
            this.ContainerItems.CollectionChanged += (s, e) =>
                this.CollectionChanged?.Invoke(this, e);
        }
        /// <summary>
        /// Constructor with index and a single automation entry.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        public IndexedAutomationEntryContainer(int index, int level, IAmContainerReference item)
            : this()
        {
            // If item is not an AutomationEntry, Item becomes null, no subscription is made and
            // SkipExecute stays false.
            Item = item as AutomationEntry;

            // Only a container reference is watched; the detach delegate captures the same item,
            // so DetachFromItem removes exactly this handler.
            if (Item is IAmContainerReference)
            {
                item.CollectionChanged += OnReferencedItemChanged;
                _detachFromItem = () => { item.CollectionChanged -= OnReferencedItemChanged; };
            }

            this.SkipExecute = this.Item is MatrixEntry;

            // SequentialAdd receives the position among siblings and the nesting level chosen by
            // the caller, as Rebuild does with its counter and level.
            SequentialAdd(index, level);
        }

        /// <summary>
        /// This function makes sure to rebuild the containers based on the underlaying container structure of nested AutomationEntryContainers
        /// </summary>
        public void Rebuild()
        {
            // Entries that are not container references have no children to rebuild.
            var container = Item as IAmContainerReference;
            if (container == null)
                return;

            // All list changes happen inside the delegate handed to WpfControlExtensions.Invoke.
            // Any exception goes to Utils.HandleException, leaving the list filled only as far as
            // it got.
            WpfControlExtensions.Invoke(new Action(() =>
            {
                try
                {
                    // Old children are detached before Clear, so discarded instances no longer
                    // react to changes in their referenced containers.
                    foreach (var child in this.ContainerItems.OfType<IndexedAutomationEntryContainer>())
                        child.DetachFromItem();
                    this.ContainerItems.Clear();

                    // This instance's index path is handed to SetCurrent before any child is
                    // constructed, and its length becomes the children's level.
                    var index = this.GetIndex();
                    IndexedAutomationEntry.SetCurrent(index);
                    var level = index.Count;
                    var maincontainer = container.GetContainer();
                    // When the referenced container has no owning container, or is owned by the
                    // Automation itself, children get level 0 instead of the path length.
                    if (maincontainer == null || maincontainer is Automation)
                    {
                        // we are the top-level container
                        level = 0;
                    }
                    // counter gives each child its 0-based position in AutomationEntries, counted
                    // over containers and plain entries alike; e.g. entries A, container B, C get
                    // 0, 1, 2.
                    var counter = 0;
                    foreach (var automationEntry in container.AutomationEntries)
                    {
                        if (automationEntry is IAmContainerReference)
                        {
                            var containerRef = automationEntry as IAmContainerReference;
                            var entry = new IndexedAutomationEntryContainer(counter, level, containerRef);
                            entry.Parent = this;
                            // Parent is set before the recursive Rebuild, so the whole subtree is
                            // built before the child is added to this list.
                            entry.Rebuild();

                            ContainerItems.Add(entry);
                        }
                        else
                        {
                            var entry = new IndexedAutomationEntry(counter, level, automationEntry);
                            entry.Parent = this;

                            this.ContainerItems.Add(entry);
                        }
                        counter++;
                    }
                }
                catch(Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }));
        }

        /// <summary>
        /// Static, so one flag is shared by every instance. Prepare resets it, and the top-level
        /// branch of PrepareContainer sets it when an absolute position is reached.
        /// </summary>
        static bool _absolutepositionfound;

        public override void Prepare(bool checkTouchdown)
        {
            // determine if we have an absolute position where we can start of from
            _absolutepositionfound = false;

            GetActiveRunSettings(); // when begin reaches prepare, then the settings are determined

            // The walk starts from an empty Position with no Z height. A null result means a
            // sibling that sets Z height reported none, at this level or at an ancestor level.
            var preppos = PrepareContainer(new Position(), null, checkTouchdown);

            // With checkTouchdown, a missing surface detection is fatal; without it, a null
            // position just skips the container's own PrepareContainer.
            if (checkTouchdown && preppos == null)
            {
                throw new RunAutomationException("Detect surface not performed error.",
                                                 AutomationApplicationErrors.SurfaceNotdetected);
            }

            // Only container-reference items receive the computed start position.
            var containerref = this.Item as IAmContainerReference;
            if (containerref != null)
            {
                if (preppos != null)
                {
                    containerref.PrepareContainer(preppos);
                }
            }

        }

        /// <summary>
        /// Determines a start position based on where they enry of preparation takes place.
        /// </summary>
        /// <returns></returns>
        public Position PrepareContainer(Position preppos, double? zheight, bool checkTouchdown)
        {
            // absolutepos starts from the incoming position and accumulates contributions as the
            // walk goes up.
            var absolutepos = new Position(preppos);
            var indices = GetIndex();

            // Only the last element of the index path, this entry's position among its siblings,
            // drives the sibling scan.
            var index = indices[indices.Count - 1];

            GetActiveRunSettings();

            // More than one index means a nested container. Its result also gets the parent's
            // offset and is passed on through the parent's PrepareContainer, so positions
            // accumulate up to the top level.
            if (indices.Count > 1)
            {
                // not the top level container
                if (index > 1)
                {
                    // An index above 1 is reduced by one before scanning, so index 3 starts the
                    // scan at sibling 2, while 0 and 1 are scanned from themselves.
                    index--;
                }

                // A fiducial user takes its reference from the fiducial of the same Name in the
                // parent container; at this nested level only a relative fiducial position is
                // added.
                if (Item is UseFiducialEntry)
                {
                    // determine the absolute position
                    var usefiducial = Item as UseFiducialEntry;
                    if (usefiducial != null)
                    {
                        var fpcontainer = Parent.Item as IAmContainerReference;
                        if (fpcontainer != null)
                        {
                            var setfiducial = fpcontainer.GetFiducial(usefiducial.Name);
                            if (setfiducial != null)
                            {
                                Position fidpos;
                                bool isrelative;

                                setfiducial.GetPosition(out fidpos, out isrelative);

                                if (isrelative)
                                {
                                    // translate to absolute
                                    absolutepos = AutomationEntry.AddPosition(absolutepos, fidpos);
                                }
                            }
                        }
                    }
                }
                else
                {

                    // Walks earlier siblings backwards. The first relative, non-container position
                    // is added and ends the scan, and any Z-height entry passed on the way
                    // replaces zheight.
                    for (int i = index; i >= 0; i--)
                    {
                        var o = Parent.ContainerItems[i];
                        if (o.Item is IAutomationEntryThatSetsZHeight)
                        {
                            (o.Item as IAutomationEntryThatSetsZHeight).GetDetectSurfaceZHeight(out zheight);
                            // A Z-height entry without a detected surface aborts the whole
                            // preparation with null, which Prepare turns into an error when
                            // touchdown is checked.
                            if (zheight == null)
                            {
                                return null;
                            }
                        }

                        if (o.Item is IAutomationEntryWithPosition)
                        {
                            Position position;
                            bool isrelative;
                            var pos = o.Item as IAutomationEntryWithPosition;
                            pos.GetPosition(out position, out isrelative);

                            if (isrelative && !pos.IsContainer())
                            {
                                // translate to absolute
                                absolutepos = AutomationEntry.AddPosition(absolutepos, position);
                                break;
                            }
                        }

                    }
                }
                // Errors from the offset lookup or the parent walk go to Utils.HandleException,
                // and the position accumulated so far is kept.
                try
                {
                    IHaveOffset haveoffset;
                    // A parent item that provides an offset shifts the position before the parent
                    // level continues, and the offset is logged on the parent item.
                    if ((haveoffset = Parent.Item as IHaveOffset) != null)
                    {
                        var offset = haveoffset.GetOffset();
                        Parent.Item.SetLogAutomationMessage(string.Format("Offset: {0}", offset));
                        absolutepos = AutomationEntry.AddPosition(absolutepos, offset);
                    }
                    absolutepos = Parent.PrepareContainer(absolutepos, zheight, checkTouchdown);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
            else if (index > 0)
            {
                // Top level with a non-zero index; a top-level entry at index 0 goes straight to
                // the Z adjustment. Here a fiducial counts only when its position is absolute, and
                // it then sets _absolutepositionfound.
                if (Item is UseFiducialEntry)
                {
                    // determine the absolute position
                    var usefiducial = Item as UseFiducialEntry;
                    var fpcontainer = Parent.Item as IAmContainerReference;
                    if (fpcontainer != null)
                    {
                        var setfiducial = fpcontainer.GetFiducial(usefiducial.Name);
                        if (setfiducial != null)
                        {
                            Position fidpos;
                            bool isrelative;

                            setfiducial.GetPosition(out fidpos, out isrelative);
                            if (!isrelative)
                            {
                                // translate to absolute
                                absolutepos = AutomationEntry.AddPosition(absolutepos, fidpos);

                                _absolutepositionfound = true;
                            }
                        }
                    }
                }
                else
                {
                    // Unlike the nested scan, both relative and absolute positions are added:
                    // relative ones accumulate, and the first absolute one ends the scan. E.g.
                    // with index 3, siblings 3, 2, 1 and 0 are visited in that order until an
                    // absolute position is met.
                    for (int i = index; i >= 0; i--)
                    {

                        var o = Parent.ContainerItems[i];
                        if (o.Item is IAutomationEntryThatSetsZHeight)
                        {
                            (o.Item as IAutomationEntryThatSetsZHeight).GetDetectSurfaceZHeight(out zheight);
                            if (zheight == null)
                            {
                                return null;
                            }
                        }

                        if (o.Item is IAutomationEntryWithPosition)
                        {
                            // The entry at index itself is skipped when it is a container
                            // reference, so a container does not add its own position; earlier
                            // container siblings still count.
                            if (i != index || !(o.Item is IAmContainerReference))
                            {
                                Position position;
                                bool isrelative;
                                var pos = o.Item as IAutomationEntryWithPosition;
                                pos.GetPosition(out position, out isrelative);

                                // Entries that report no position are passed over without ending
                                // the scan.
                                if (position != null)
                                {
                                    if (!isrelative)
                                    {
                                        // translate to absolute
                                        absolutepos = AutomationEntry.AddPosition(absolutepos, position);
                                        _absolutepositionfound = true;
                                        break;
                                    }
                                    absolutepos = AutomationEntry.AddPosition(absolutepos, position);
                                }
                            }
                        }
                    }
                }
            }

            // A Z height found here, or passed in from a lower level, overrides the z of the
            // result.
            if (zheight != null)
            {
                absolutepos.z = zheight.Value;
            }

            return absolutepos;
        }

        public int DetermineMaximumProgressIndex(int counter)
        {
            // For each nested container whose item is a container reference, adds its entry count
            // times its repeat count, then recurses into it; e.g. 4 entries repeated 3 times add
            // 12. Plain entries at this level add nothing themselves.
            foreach (var t in ContainerItems)
            {
                var container = t as IndexedAutomationEntryContainer;
                if (container != null)
                {
                    var repeatcontainer = container.Item as IAmContainerReference;
                    if (repeatcontainer != null)
                    {
                        counter += repeatcontainer.AutomationEntries.Count * repeatcontainer.GetNrOfRepeats();
                        counter = container.DetermineMaximumProgressIndex(counter);
                    }
                    else
                    {

                        // A nested container without a container-reference item adds this level's
                        // child count instead.
                        counter += ContainerItems.Count;
                        counter = container.DetermineMaximumProgressIndex(counter);
                    }
                }

            }

            return counter;
        }

        /// <summary>
        /// Function to run image detection.
        /// </summary>
        /// <param name="safeZheight"></param>
        public virtual void ExecuteImageProcessing(bool safeZheight, bool onlyMatrices, bool includeSubContainers, bool includetestimageprocessing = true)
        {
            var tmp = this.Item;
            var settings = tmp.GetActiveRunSettings();

            if (settings == null || tmp == null)
            {
            }
            else
            {

                // test if the zheight needs to be ajusted
                Prepare(false);

                // used to simplify code...
                var iar = this.Item as IAmContainerReference;

                iar.ResetRepeatNr();

                // With onlyMatrices the loop runs once, no repeat number is selected and no
                // messages are written; otherwise it runs once per repeat or cell.
                var repeats = 1;
                if (!onlyMatrices)
                {
                    repeats = iar.GetNrOfRepeats();
                    tmp.SetRunAutomationMessage(string.Format("{0}, Execute image processing for container {1}, repeats/cells: {2}", Index, iar.ToString(), repeats));
                }
                for (var repeatnr = 1; repeatnr <= repeats; repeatnr++)
                {
                    string x = null;
                    if (!onlyMatrices)
                    {
                        x = iar.SetCurrentRepeatNr(repeatnr);
                        if (x != null)
                        {
                            tmp.SetRunAutomationMessage(string.Format("{0}, Execute image processing for {1}", Index, x));
                        }
                    }

                    // make sure the container executes its own entries
                    iar.ExecuteImageProcessing(safeZheight, onlyMatrices, includetestimageprocessing);
                    if (x != null && !onlyMatrices)
                    {
                        tmp.SetRunAutomationMessage(string.Format("{0}, Performed execute image processing for {1}", Index, x));
                    }

                    // Sub-containers are visited when only matrices are processed or when they are
                    // explicitly included; cancellation is checked before and after each one.
                    if (onlyMatrices || includeSubContainers)
                    {
                        if (!onlyMatrices)
                        {
                            tmp.SetRunAutomationMessage(string.Format("{0},{1}, Execute including sub containers during image detection", Index, iar.ToString()));
                        }
                        foreach (var t in ContainerItems.OfType<IndexedAutomationEntryContainer>())
                        {
                            if (settings.Cancellation.IsCancellationRequested)
                                break;
                            t.ExecuteImageProcessing(safeZheight, onlyMatrices, includeSubContainers, includetestimageprocessing);
                            if (settings.Cancellation.IsCancellationRequested)
                                break;
                        }
                        if (!onlyMatrices)
                        {
                            tmp.SetRunAutomationMessage(string.Format("{0},{1}, Performed execute including sub containers during image detection", Index, iar.ToString()));
                        }
                    }
                }
                if (!onlyMatrices)
                {
                    tmp.SetRunAutomationMessage(string.Format("{0}, Performed execute image processing for container {1}, repeats/cells: {2}", Index, iar.ToString(), repeats));
                }
            }
        }

        /// <summary>
        /// Resets the matrix locations of all matrix entries in this tree, for thouse matrixentries with add scijpped index counter functionality.
        /// </summary>
        public void ResetMatrixLocations()
        {
            // Resets the item when it is an AutomationEntryContainer, then recurses into every
            // nested container, so the whole subtree is covered.
            var matrix = this.Item as AutomationEntryContainer;
            if (matrix != null)
            {
                matrix.ResetMatrixLocations();
            }

            if (ContainerItems != null && ContainerItems.Count > 0)
            {
                foreach (var x in ContainerItems.OfType<IndexedAutomationEntryContainer>())
                {
                    x.ResetMatrixLocations();
                }
            }
        }

        public void CheckContainer(bool combinedfiducialrequired, bool combinedfiducialfound, bool combinedfiducialerror, out bool currentfiducialrequired, out bool currentfiducialfound, out bool currentfiducialerror)
        {
            // The three flags are threaded through the tree in sibling order, depth first. Each
            // nested container starts with the flags left by earlier siblings and hands back its
            // updated flags.
            currentfiducialrequired = combinedfiducialrequired;
            currentfiducialfound = combinedfiducialfound;
            currentfiducialerror = combinedfiducialerror;

            // An error already set stops all further checks, so the first error found is the one
            // reported.
            if (currentfiducialerror)
            {
                return; // leave function
            }

            foreach (var indexedAutomationEntryContainer in this.ContainerItems)
            {
                if (indexedAutomationEntryContainer is IndexedAutomationEntryContainer)
                {
                    (indexedAutomationEntryContainer as IndexedAutomationEntryContainer).CheckContainer(currentfiducialrequired, currentfiducialfound, currentfiducialerror, 
                        out currentfiducialrequired, out currentfiducialfound, out currentfiducialerror);

                    if (currentfiducialerror)
                    {
                        return;
                    }
                    continue;
                }
                // A combined-fiducial execute is valid only before any fiducial has required one,
                // and found then takes its IncludeSubContainers value. E.g. a combined execute
                // with IncludeSubContainers true followed by a fiducial executed at start passes,
                // while the reverse order fails at the fiducial because found is still false.
                if (indexedAutomationEntryContainer.Item is ExecuteCombinedFiducialsEntry)
                {
                    var includesubs = (indexedAutomationEntryContainer.Item as ExecuteCombinedFiducialsEntry).IncludeSubContainers;

                    if (currentfiducialrequired == false)
                    {
                        currentfiducialfound = includesubs;
                    }
                    else
                    {
                        currentfiducialerror = true; // combined fiducial execute found before a fiducial was required, this is an error
                        return;
                    }
                }
                if (indexedAutomationEntryContainer.Item is SetFiducialEntry)
                {
                    if ((indexedAutomationEntryContainer.Item as SetFiducialEntry).ExecuteAtStart)
                    {
                        // this fiducial needs a combined fiducial execute to be included in this sequence
                        currentfiducialrequired = true;
                        if (!currentfiducialfound)
                        {
                            currentfiducialerror = true;
                            return; // leave loop set error
                        }

                    }
                }
                // Test image processing needs found to be true at this point in the sequence.
                if (indexedAutomationEntryContainer.Item is TestImageProcessingEntry)
                {
                    if (currentfiducialfound == false)
                    {
                        currentfiducialerror = true;
                        return; // leave loop set error
                    }
                }
            }
        }

        public override void Execute(bool safeZHeight = false)
        {
            var tmp = this.Item;
            var settings = tmp.GetActiveRunSettings();
            var tester = tmp.GetTester();

            // Without run settings nothing runs, not even Prepare.
            if (settings == null)
            {
                return;
            }

            // test if the zheight needs to be ajusted
            Prepare(false);

            // used to simplify code...
            var iar = this.Item as IAmContainerReference;

            // Only container-reference items are repeated; for any other item Execute ends after
            // Prepare.
            if (iar != null && tmp != null)
            {
                iar.ResetRepeatNr();

                var repeats = iar.GetNrOfRepeats();
                tmp.SetRunAutomationMessage(string.Format("{0}, Execute container {1}, repeats {2}", Index, iar.ToString(), repeats));
                for (var repeatnr = 1; repeatnr <= repeats; repeatnr++)
                {
                    // Each repeat first selects its repeat number, whose description is logged
                    // when present, then runs the container's own item before its children.
                    var x = iar.SetCurrentRepeatNr(repeatnr);
                    if (x != null)
                    {
                        tmp.SetRunAutomationMessage(string.Format("{0}, Execute {1}", Index, x));
                    }
                    
                    Item.SafeExecute(safeZHeight);

                    // execute the reset of the container content
                    foreach (var o in ContainerItems)
                    {
                        // A stopped automation or a cancellation leaves only this repeat's child
                        // loop; the repeat loop itself continues with the next repeat number.
                        if (!tester.RunningAutomation)
                        {
                            break;
                        }

                        // The progress index advances once per child before the cancellation
                        // check, so it also counts a child that is then skipped.
                        IndexedAutomation.IncrementProgressIndex();

                        var container = (o as IndexedAutomationEntryContainer);
                        if (container == null)
                        {
                            if (settings.Cancellation.IsCancellationRequested)
                                break;
                            o.Execute(safeZHeight);
                            if (settings.Cancellation.IsCancellationRequested)
                                break;
                        }
                        else
                        {
                            if (settings.Cancellation.IsCancellationRequested)
                                break;
                            // The child container's Execute runs its own entry once per repeat,
                            // then its entries.
                            container.Execute(safeZHeight);
                            if (settings.Cancellation.IsCancellationRequested)
                                break;
                        }
                    }

                    if (x != null)
                    {
                        tmp.SetRunAutomationMessage(string.Format("{0}, Performed {1}", Index, x));
                    }
                }
                tmp.SetRunAutomationMessage(string.Format("{0}, Performed execute container {1}, repeats {2}", Index, iar.ToString(), repeats));
            }
        }

        /// <summary>
        /// Set true by the constructor when the item is a MatrixEntry.
        /// </summary>
        public bool SkipExecute { get; set; }


        public override string ToString()
        {
            // Returns the Index string, the same text used as prefix in the run messages.
            return Index;
        }

        #region IEnumerable
        /// <summary>
        /// Wrapper for ContainerItems
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator()
        {
            // Enumerates ContainerItems directly, so enumeration and CollectionChanged describe
            // the same list.
            return (ContainerItems as IEnumerable).GetEnumerator();
        }
        #endregion

        #region INotifyCollectionChanged
        /// <summary>
        /// Occurs when an item is added, removed, changed, moved, or the entire list is refreshed.
        /// </summary>

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        #endregion
    }
}
