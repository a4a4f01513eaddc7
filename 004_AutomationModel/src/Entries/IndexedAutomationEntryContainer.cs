using AutomationModel.Helpers;
using AutomationModel.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.CondorSigma;
using WELRORA.MoveApi;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SecsGemUsingFabLink;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.Entries
{
	/// <summary>
	/// Provides property indexed entry item.
	/// Container class for <see cref="IndexedAutomationEntry"/> objects.
	/// </summary>
	public class IndexedAutomationEntryContainer : IndexedAutomationEntry, IEnumerable, INotifyCollectionChanged
	{
		/// <summary>
		/// Suppresses forwarding of collection changed events while the container is rebuilt
		/// </summary>
		private bool blockCollectionChangedEvent;

		/// <summary>
		/// The source container followed by the constructor and its handler, unsubscribed at Dispose
		/// </summary>
		private IAmContainerReference _followedItem;
		private NotifyCollectionChangedEventHandler _followedItemChanged;

		/// <summary>
		/// Container items of IndexedAutomationEntry for automation leadframe item 
		/// This also includes information about
		///		execute image processing for this container
		///		Which image shoud be preformed at the first field 
		/// </summary>
		private DispatchedObservableCollection<IndexedAutomationEntry> _containerItems = new DispatchedObservableCollection<IndexedAutomationEntry>();

		/// <summary>
		/// Container items of IndexedAutomationEntry for tree structure
		/// </summary>
		private DispatchedObservableCollection<IndexedAutomationEntry> _treeViewContainerItems = new DispatchedObservableCollection<IndexedAutomationEntry>();

		/// <summary>
		/// TreeVieuwContainerItem, for properties and testing we will use <see cref="_containerItems"/> otherwhise <see cref="_treeViewContainerItems"/> 
		/// winst is that the <see cref="ContainerItems"/> has a less complicated list and easier to update when something changes
		/// </summary>
		public DispatchedObservableCollection<IndexedAutomationEntry> TreeViewContainerItems
		{
			get
			{
				// Only matrix element entries use the separate tree collection. For every other
				// item the tree view and ContainerItems are the same collection instance.
				if (Item is MatrixElementEntry)
					return _treeViewContainerItems;
				else
					return ContainerItems;
			}
		}

		/// <summary>
		/// Container items of IndexedAutomationEntry for automation leadframe item 
		/// This also includes information about
		///		execute image processing for this container
		///		Which image shoud be preformed at the first field 
		/// </summary>
		public DispatchedObservableCollection<IndexedAutomationEntry> ContainerItems
		{
			get { return _containerItems; }
			set
			{
				// Null and the collection already held are ignored, so no property change is
				// raised for them.
				if (value != null && !_containerItems.Equals(value))
				{
					// The forwarding handler from the constructor stays on the collection that was
					// present at construction. A collection assigned here is not hooked to
					// CollectionChanged.
					_containerItems = value;
					OnPropertyChanged(nameof(ContainerItems));
				}
			}
		}

		/// <summary>
		/// Occurs when add, move or remove of an child entrie in this container
		/// This event is used to update the containeritems with the correct idex and start and stop position values
		/// </summary>
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		/// <summary>
		/// Property indexed entry item.
		/// </summary>
		public IndexedAutomationEntryContainer()
		{
			// Changes to ContainerItems are re-raised as this container's own CollectionChanged,
			// with this as sender, unless an incremental rebuild has blocked them.
			ContainerItems.CollectionChanged += (s, e) =>
			{
				if (!blockCollectionChangedEvent)
					CollectionChanged?.Invoke(this, e);
			};
		}

		/// <summary>
		/// initialize container
		/// </summary>
		/// <param name="index"></param>
		/// <param name="level"></param>
		/// <param name="item"></param>
		public IndexedAutomationEntryContainer(int index, int level, IAmContainerReference item) : this()
		{
			Item = item as AutomationEntry;

			// Only the source container's changes are followed here, and matrix element entries
			// are excluded. The root IndexedAutomation always rebuilds completely, and every other
			// container patches itself on the dispatcher.
			if (Item is IAmContainerReference && !(item is MatrixElementEntry))
			{
				_followedItemChanged = (s, e) =>
				{
					if (this is IndexedAutomation)
						RebuildIndexedAutomation();
					else
					{
						// The rebuild and the forwarded event run through the dispatcher action,
						// so the dispatched collections are changed from there.
						TaskServices.PerformInvokeDispatcherAction(() =>
						{
							try
							{
								// Add and Remove are patched in place. Any other action (Move,
								// Replace, Reset) falls through to a full rebuild, which runs
								// without the flag, so its own inserts and removals are forwarded
								// before e is raised as well.
								if (e.Action == NotifyCollectionChangedAction.Add)
								{
									// The flag keeps each Insert or RemoveAt made by the rebuild
									// from being forwarded one by one. The finally clears it even
									// when the rebuild throws, and the source event e is then
									// raised once for the whole change.
									blockCollectionChangedEvent = true;

									RebuildAfterAdd(e.NewItems);
								}
								else if (e.Action == NotifyCollectionChangedAction.Remove)
								{
									blockCollectionChangedEvent = true;

									RebuildAfterRemove(e.OldItems);
								}
								else
									RebuildIndexedAutomation();
							}
							finally
							{
								blockCollectionChangedEvent = false;
							}

							CollectionChanged?.Invoke(this, e);
						}, null, false);
					}
				};
				item.CollectionChanged += _followedItemChanged;
				_followedItem = item;
			}

			SequentialAdd(index, level);
		}

		/// <summary>
		/// Rebuild the indexed automation collection after a removal for finding location of added entries
		/// </summary>
		/// <param name="newitems"></param>
		private void RebuildAfterAdd(System.Collections.IList newitems)
		{
			var sw = new Stopwatch();
			sw.Start();

			if (Item is IAmContainerReference container)
			{
				// find index
				var index = GetIndex();

				IndexedAutomationEntry.SetCurrent(index);

				int indexLevel = index.Count;

				var list = container.GetContainer()?.AutomationEntries;

				// Captured before any insert, so it refers to the last position as it was before
				// this batch of additions.
				var maxIndex = ContainerItems.Count - 1;

				// loop through all new items and add it's index in the collection, the indexed scheme 
				foreach (var il in newitems)
				{
					var item = il as AutomationEntry;
					if (item != null)
					{
						if (item is IAmContainerReference child)
						{
							// Positions come from the source list, so ContainerItems must mirror
							// the order of AutomationEntries. The insert position can be at most
							// ContainerItems.Count.
							var currentIndex = list.IndexOf(item);

							// add the container in a new indexed value on x location
							var inditem = new IndexedAutomationEntryContainer(currentIndex, indexLevel, child)
							{
								Parent = this
							};
							// The constructor only subscribes and adds this entry, so the children
							// of the new container are created by this rebuild.
							inditem.RebuildIndexedAutomation();  // rebuild this level, this because all children are added in its constructor...

							// insert it before other indexed item with new index
							ContainerItems.Insert(currentIndex, inditem);

							// only needed when not added at end of list (this is in normal use)
							if (currentIndex <= maxIndex)
								Renumber(currentIndex);

							// set start and stop of indexed item
							CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(inditem);

							// set start and stop of parent
							CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(this);
						}
						else
						{
							var currentIndex = list.IndexOf(item);

							// add the container in a new indexed value on x location
							var indexedItem = new IndexedAutomationEntry(currentIndex, indexLevel, item)
							{
								Parent = this
							};

							// insert it before other indexed item with new index
							ContainerItems.Insert(currentIndex, indexedItem);

							// only needed when not added at end of list (this is in normal use)
							if (currentIndex <= maxIndex)
								Renumber(currentIndex);

							// set start and stop of parent
							CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(this);
						}
					}
				}
			}

			sw.Stop();
		}

		/// <summary>
		/// Rebuild the indexed automation collection after a removal of an entry without rebuilding the container
		/// </summary>
		/// <param name="oldItems"></param>
		private void RebuildAfterRemove(System.Collections.IList oldItems)
		{
			var sw = new Stopwatch();
			sw.Start();

			if (Item is IAmContainerReference container)
			{
				// find index
				var index = GetIndex();

				IndexedAutomationEntry.SetCurrent(index);

				int indexLevel = index.Count;

				var list = container.GetContainer()?.AutomationEntries;

				var maxIndex = ContainerItems.Count - 1;

				foreach (var i in oldItems)
				{
					// loop all old items
					if (i is AutomationEntry entry)
					{
						// find matchin indexedentry
						using (var indediteminlist = ContainerItems.FirstOrDefault(c => c.Item == entry))
						{
							// The using block disposes the matched indexed entry when the block is
							// left, so the entry taken out of ContainerItems below is released
							// here. When no match is found the body is skipped and nothing is
							// disposed.
							if (indediteminlist != null)
							{
								// find index in current indexed list
								var indexeditaminlist = ContainerItems.IndexOf(indediteminlist);
								if (indexeditaminlist > -1)
								{
									// remove containers
									if (entry is IAmContainerReference)
									{
										// maxIndex was taken before the loop. Removing the last
										// entry skips renumbering, because no entry follows it.
										ContainerItems.RemoveAt(indexeditaminlist);

										if (indexeditaminlist < maxIndex)
											Renumber(indexeditaminlist);

										CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(this);
									}
									else
									{
										ContainerItems.RemoveAt(indexeditaminlist);

										if (indexeditaminlist < maxIndex)  // only needed when not added at end of list (this is in normal use)
											Renumber(indexeditaminlist);

										CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(this);
									}
								}
							}
						}
					}
				}
			}

			sw.Stop();
		}

		/// <summary>
		/// change the indices after adding an element
		/// </summary>
		/// <param name="fromIndex"></param>
		public void Renumber(int fromIndex)
		{
			// The children of container entries take this container's depth as their level.
			var indexLevel = GetIndex().Count;

			for (int i = fromIndex; i < ContainerItems.Count; i++)
			{
				var indexedAutomationItem = ContainerItems[i];
				// Example: 4 entries, a new one inserted at 1. Renumber(1) sets the positions of
				// entries 1 to 4 to 1, 2, 3 and 4. Containers among them also push their new
				// position down to all their descendants.
				indexedAutomationItem.UpdateIndex(i);

				if (indexedAutomationItem is IndexedAutomationEntryContainer container)
					container.RenumberContainerIndex(i, indexLevel);
			}
		}

		/// <summary>
		/// Skip all others and only renumber the ContainerIndex in this branch, starting point = index
		/// </summary>
		/// <param name="containerIndex"></param>
		/// <param name="indexLevel"></param>
		private void RenumberContainerIndex(int containerIndex, int indexLevel)
		{
			// A negative level is clamped to 0.
			indexLevel = indexLevel < 0 ? 0 : indexLevel;

			// recalculate the containerindex of ((top)parent)childs 
			// no need to rebuild aaa complete collection only every childitems
			for (int i = 0; i < ContainerItems.Count; i++)
			{
				var indexedAutomationItem = ContainerItems[i];

				// update container index
				indexedAutomationItem.UpdateContainerIndex(containerIndex, indexLevel);

				if (indexedAutomationItem is IndexedAutomationEntryContainer container)
					container.RenumberContainerIndex(containerIndex, indexLevel);

				// no need to update Name, because same Name since ref is not changed
				// And no need to update Index, because same value as before
			}
		}

		/// <summary>
		/// rebuild the object indexing a new scheme with x.0 notation
		/// </summary>
		public void RebuildIndexedAutomation()
		{
			if (!(Item is IAmContainerReference))
				return;

			var sw = new Stopwatch();
			sw.Start();

			try
			{

				// find automation list container
				var container = IndexedAutomationHelpers.GetValidContainer(this)?.Item as IAmContainerReference;
				List<AutomationEntry> list = container?.AutomationEntries;

				var index = GetIndex();

				IndexedAutomationEntry.SetCurrent(index);

				// current have x.0 where x will be integer, which show same automation list level, after each . a new int is added
				int indexLevel = index.Count;
				// The root level and entries without a valid container get level 0. Below that,
				// the level equals the number of parts in this container's own index.
				if (container == null || container is Automation)
					indexLevel = 0;

				// The lifted comparison is false when either collection is null. A missing source
				// list therefore goes to the removal branch, where the list null check leaves
				// ContainerItems untouched.
				bool itemsTheSame = ContainerItems?.Count <= list?.Count;

				if (itemsTheSame)
				{
					// loop all items
					for (int i = 0; i < list.Count; i++)
					{
						// the item is found no change to automatie list
						if (ContainerItems.Any(c => c.Item == list[i]))
						{
							if (ContainerItems[i] is IndexedAutomationEntryContainer container1)
								container1.RebuildIndexedAutomation();
						}
						else
						{
							// find last directly index value

							int indexOfEntry = 0;
							if (ContainerItems.Count != 0)
							{
								// Only the last comma-separated part of the last entry's Index is
								// its position at this level, e.g. "2,3" gives 3 and "5" gives 5.
								// An empty ContainerItems keeps 0.
								if (ContainerItems.LastOrDefault().Index.Contains(','))
								{
									var split = ContainerItems.LastOrDefault().Index.Split(',');
									indexOfEntry = Convert.ToInt32(split[split.Length - 1]);
								}
								else
									indexOfEntry = Convert.ToInt32(ContainerItems.LastOrDefault().Index);
							}

							// Append when the missing entry lies past the last indexed position,
							// or when nothing is indexed yet. Otherwise the missing entry sits in
							// the middle, and everything from i onward is dropped and rebuilt.
							// Example: source A,B,X,C with indexed A,B,C: at i = 2 X is missing
							// and the last index is 2, so C is removed and the recursive call
							// appends X and C.
							if (i > indexOfEntry || (indexOfEntry == 0 && ContainerItems.Count == 0))
							{
								if (list[i] is IAmContainerReference child)
								{
									// add the container in a new indexed value on x location
									var indexedItem = new IndexedAutomationEntryContainer(i, indexLevel, child)    // colum must be incremeneted for prebuild indexedautomataioncontainer
									{
										Parent = this
									};
									indexedItem.RebuildIndexedAutomation();  // rebuild this level, this because all children are added in its constructor...
									ContainerItems.Add(indexedItem);    // add as container item
								}
								else
								{
									var entry = new IndexedAutomationEntry(i, indexLevel, list[i])    // colum must be incremeneted for prebuild indexedautomataioncontainer
									{
										Parent = this
									};

									ContainerItems.Add(entry);  // add as container item
								}

								// Valid only because the entry was just appended while
								// ContainerItems held exactly i items, so its position equals i.
								var entryItem = ContainerItems[i];

								// set start and stop of indexed item
								CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(entryItem);

								// set start and stop of parent
								CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(entryItem.Parent);
							}
							else
							{
								// Every entry from i to the end is disposed and removed, not only
								// the one at i, so the recursive rebuild recreates the tail in
								// source order.
								while (i < ContainerItems.Count)
								{
									var entryitem = ContainerItems[i];
									entryitem?.Dispose();
									ContainerItems.RemoveAt(i);
								}

								// loop again
								RebuildIndexedAutomation();

								// set start and stop of parent
								CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(this);
							}
						}
					}
				}
				else
				{

					for (int i = 0; i < ContainerItems.Count; i++)
					{
						var item = ContainerItems[i];

						// item NOT in list, remove
						if (list != null && !list.Contains(item.Item))
						{
							// A stale last entry is simply removed. A stale entry in the middle
							// causes the whole tail to be dropped and rebuilt, so the remaining
							// entries get positions that match the source list again.
							if (i == ContainerItems.Count - 1)
							{
								ContainerItems[i]?.Dispose();
								ContainerItems.RemoveAt(i);

								// set start and stop of parent
								CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(this);

								continue;
							}

							do
							{
								ContainerItems[i]?.Dispose();
								ContainerItems.RemoveAt(i);
							}
							while (i < ContainerItems.Count);


							// loop again
							RebuildIndexedAutomation();

							// set start and stop of parent
							CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(this);
						}
					}
				}

			}
			catch (Exception e)
			{
				// Exceptions are logged and swallowed, so the tree can be left partly rebuilt. No
				// exception reaches the collection-changed handler that called this.
				Utils.HandleException(e, false);
			}

			sw.Stop();
		}

		/// <summary>
		/// Make overview in nr of leadframes, so progress report can compute progress
		///		take into account when execute leadframe, this is top object (Condor always two lanes...)
		///		repeat leadframe, automation repeat setting, take into account
		/// </summary>
		/// <returns></returns>
		public int DetermineMaximumProgressIndex(int counter)
		{
			foreach (IndexedAutomationEntry item in ContainerItems)
			{
				if (item is IndexedAutomationEntryContainer container)
				{
					if (container.Item is IAmContainerReference subcontainer)
					{
						// A child that refers to a container adds its entries times its repeats.
						// Example: 3 entries repeated 2 times add 6. The total is passed down, and
						// each recursion adds its own children on top.
						counter += subcontainer.AutomationEntries.Count * subcontainer.GetNrOfRepeats();
						counter = container.DetermineMaximumProgressIndex(counter);
					}
					else
					{
						// For a child container whose item is no container reference, this
						// container's own entry count is added instead.
						counter += ContainerItems.Count;
						counter = container.DetermineMaximumProgressIndex(counter);
					}
				}
			}

			return counter;
		}

		#region perform all image processing ...

		/// <summary>
		/// Start image detect for every fiducial image processing element. 
		/// This includes execute execute pattern and execute alignment.
		/// If required, this execution occurs when a new container is executed.
		/// </summary>
		private async Task ExecuteImageDetectFiducialEntriesAsync()
		{
			//execute immediate image detectimage processing from film or lead frame for getting the positions
			var container = IndexedAutomationHelpers.GetValidContainer(this);
			// The valid container can differ from this one, and its entries are the ones searched.
			if (container != null)
			{
				// get list of indxedAutomationEntrys
				var entryList = container.ContainerItems;

				if (container.Item != null && entryList != null && entryList.Count > 0)
				{
					// find all marked containeritems with an setfiducial entry
					//		Should be executed start after moved to a new pos...
					// get it, get store it as array to prevent changes (in collection) which renders an error
					var indSetFiducialEntryList = entryList
						.Where(i => i.Item is SetFiducialEntry setFiducialEntry
							 && setFiducialEntry.ExecuteAtStart
							 && !setFiducialEntry.IsDisabled)
						.ToArray();

					if (indSetFiducialEntryList.Any())
					{
						// run at start condition is true for one or more setfidutial entries

						var rs = Item.GetActiveRunSettings();

						// If the projectlist is not run from start, but somewhere in between, then the image processingwindw is not cleared
						// Can lead to status not refreshing, so for safety we always cleanup the window 1st.
						rs.CleanupImageProcessWindow();

						// loop all found setfidutial entries
						foreach (var ind in indSetFiducialEntryList)
						{
							// Pause and cancel are checked both before and after each fiducial, so
							// a cancel stops before the next one starts.
							PauseIfRequested();
							if (rs.CancelAutomation()) break;

							// get entry
							AutomationEntry ae = ind.Item;

							if (ae is SetFiducialEntry fiducialEntry)
							{
								// show status
								Item.SetRunAutomationMessage("Executing fiducial: '" + fiducialEntry.Name + "' at start.");

								await fiducialEntry.SafeExecuteFiducialAsync(ind, true).ConfigureAwait(false);

								Item.SetRunAutomationMessage("Performed executing fiducial: '" + fiducialEntry.Name + "' at start.");
							}

							PauseIfRequested();
							if (rs.CancelAutomation()) break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Start image detect for every test image processing element.
		/// If required, this execution occurs when a new container is executed.
		/// The execution of the EnableManualCorrection in the test image processing is done by the function
		/// IndexedAutomationEntryContainer.PerformManualCorrectionsAsync
		/// </summary>
		/// <returns></returns>
		private async Task ExecuteTestImageDetectEntriesAsync()
		{
			// get actual valid container
			var indexedContainer = IndexedAutomationHelpers.GetValidContainer(this);
			if (indexedContainer == null) return;

			// get automation entry item for automation runsettings and other stuff
			var entry = indexedContainer.Item;
			if (!(entry is AutomationEntryContainer container)) return;

			if (indexedContainer.ContainerItems == null || indexedContainer.ContainerItems.Count == 0) return;

			// get a list of test image processing entries (projectlist items with test image processing) that are not disabled in this container
			var testImageProcessingEntries = indexedContainer.ContainerItems.Where(i => i.Item is TestImageProcessingEntry ip && !ip.IsDisabled);
			if (testImageProcessingEntries == null || testImageProcessingEntries.Count() == 0) return;

			RunSettings rs = container.GetActiveRunSettings();
			if (rs == null) return;

			// If the projectlist is not run from start, but somewhere in between, then the image processingwindw is not cleared
			// Can lead to status not refreshing, so for safety we always cleanup the window 1st.
			rs.CleanupFiducialMonitorWindow();

			// Load test image processing
			container.LoadTestImageProcessing();

			// show status
			container.SetRunAutomationMessage($"Executing test image processing at start of container [{container}].");

			rs.ShowImageProcessingMonitor(null);

			// Get postfix based on current cell
			string postfix = container.GetCurrentCellPostfix();

			// Only positions whose key contains the postfix of the current cell are processed.
			// Each one runs with the indexed entry that refers to the same test image processing
			// entry.
			foreach (var keypair in container.TestImageProcessingPositions)
			{
				// Chech if the postfix is in the key
				if (keypair.Key.Contains(postfix))
				{
					// allow pause
					PauseIfRequested();
					if (rs.CancelAutomation()) break;

					// find the indexed automation entry (of kind test image processing) to execute the image detection
					var ind = testImageProcessingEntries.FirstOrDefault(i => i.Item is TestImageProcessingEntry tip && tip == keypair.Value.TestWithImageProcessing);

					// find a corresponding image processing item in the container test image processingpostions (where the id of the image processing points to and where the id of the test image processing points to)
					var itp = keypair.Value;

					// A position without a matching enabled indexed entry is skipped, but pause
					// and cancel are still checked.
					if (ind != null && itp != null)
					{
						// show status
						container.SetRunAutomationMessage(
							$"Image processing started for: {itp.Designation}, perform test: {itp.PerformTest}");

						// Executing image detect, with store position for summary
						await keypair.Value.TestWithImageProcessing?.ExecImageDetect(ind, keypair.Value);

						// show status
						container.SetRunAutomationMessage(
							$"Image processing ended for: {itp.Designation}, perform test: {itp.PerformTest}");
					}

					// allow pause
					PauseIfRequested();
					if (rs.CancelAutomation()) break;
				}
			}

			// show status
			container.SetRunAutomationMessage($"Performed executing test image processing at start of container [{container}].");
		}

		/// <summary>
		/// If requested (by checkbox) will show manual correction image processing pop-up windows for all items which failed it's image processing test at start of projectlist container
		/// If not requested then event does nothing. 
		/// </summary>
		/// <returns></returns>
		private async Task PerformManualCorrectionsAsync()
		{
			// get actual valid container
			var indexedContainer = IndexedAutomationHelpers.GetValidContainer(this);
			if (indexedContainer == null) return;

			// get automation entry item for automation runsettings and other stuff
			var entry = indexedContainer.Item;
			if (!(entry is AutomationEntryContainer container)) return;

			if (indexedContainer.ContainerItems == null || indexedContainer.ContainerItems.Count == 0) return;

			// get container test image processing positions
			var containerTestImageProcessingPositions = container.TestImageProcessingPositions;
			if (containerTestImageProcessingPositions == null || containerTestImageProcessingPositions.Count == 0) return;

			// get container runsettings to check execution and get tester
			RunSettings rs = container.GetActiveRunSettings();
			if (rs == null) return;
			ITester tester = container.GetTester();
			if (tester == null) return;

			// make list of all items where the image processing test failed and that support manual correction and that are performed at location
			var manualCorrections = containerTestImageProcessingPositions.Where(k =>
				k.Value.TestWithImageProcessing.EnableManualCorrection && !k.Value.PerformTest && !k.Value.TestWithImageProcessing.IsDisabled).ToList();
			if (manualCorrections == null || manualCorrections.Count == 0) return;

			// show status
			container.SetRunAutomationMessage($"Executing manual correction for failed image processing positions of container [{container}].");

			// If the projectlist is not run from start, but somewhere in between, then the image processingwindw is not cleared
			// Can lead to status not refreshing, so for safety we always cleanup the window 1st.
			rs.CleanupImageProcessWindow();

			// Make image processing manual correction window ready for use
			rs.ShowImageProcessingManualCorrection(tester, GetIndexedAutomation());

			foreach (var keypair in manualCorrections )
			{
				// allow pause
				PauseIfRequested();
				if (rs.CancelAutomation()) break;

				// get indexed automation entry for test image processing
				var ind = indexedContainer.ContainerItems.FirstOrDefault(i => i.Item is TestImageProcessingEntry ip && ip == keypair.Value.TestWithImageProcessing);

				if (ind != null)
				{
					// show status
					container.SetRunAutomationMessage($"Manual correction started for: {keypair.Value.Designation}, perform test: {keypair.Value.PerformTest}");

					// execute manual correction
					await keypair.Value.TestWithImageProcessing.ManualCorrectionAsync(ind, keypair.Value).ConfigureAwait(false);

					// show status
					container.SetRunAutomationMessage($"Manual correction ended for: {keypair.Value.Designation}, perform test: {keypair.Value.PerformTest}");
				}

				// allow pause
				PauseIfRequested();
				if (rs.CancelAutomation()) break;
			}

			// Cleanup the form
			rs.CleanupManualCorrection();

			// show status
			container.SetRunAutomationMessage($"Performed manual correction for failed image processing positions of container [{container}].");
		}

		#endregion

		/// <summary>
		/// Returns the IndexedAutomation by going to the root of the tree structure.
		/// Every level object has a parent, except of the first level.
		/// </summary>
		/// <returns></returns>
		private IndexedAutomation GetIndexedAutomation()
		{
			// Only the root has no parent. At the root the tree comes from the Automation item,
			// and the result is null when the root item is no Automation or the output is no
			// IndexedAutomation.
			if (Parent == null)
			{
				IndexedAutomationEntryContainer output = null;
				(Item as Automation)?.AutomationTreeStructureToIndexedAutomationTreeStructure(out output);
				return output as IndexedAutomation;
			}
			else
				return Parent.GetIndexedAutomation();
		}

		/// <summary>
		/// Execute container items marked as PictureRun in automation tree.
		/// </summary>
		public async Task ExecutePictureRunBeforeTestAsync()
		{
			// Get the container item
			var item = Item;
			if (item == null) return;

			// Get the settings and tester
			var rs = item.GetActiveRunSettings();
			var tester = item.GetTester();
			// Missing run settings count as skip test mode, so nothing is photographed without
			// settings and a tester.
			if ((rs?.SkipTestMode ?? true) || tester == null) return;

			var containerItems = ContainerItems;
			if (containerItems == null || containerItems.Count <= 0) return;

			// Get positions for the throughput
			List<Tuple<Position, string>> pairs = GetPositionsForPictureRunBeforeTest(new List<Tuple<Position, string>>());
			if (pairs == null || pairs.Count <= 0) return;

			// Get camera and exposure from the runsettings and configure the camera
			var camera = tester.CameraFromStagePosition(rs.CameraPosition);
			if (camera == null) return;

			// Exposure is applied only when set. The focus area is set before the picture run
			// starts.
			if (rs.CameraExposure != null)
				camera.ApplyCameraExposure(rs.CameraExposure, "");
			tester.CameraFocusService.SetFocusArea(camera.GetSerialNumber(), rs.CameraFocusFindingModel.FocusArea);

			// Run the picture run
			await rs.BaseControl.PictureRunAsync(pairs, rs.CameraPosition, rs.SafeZHeight).ConfigureAwait(false);
		}

		/// <summary>
		/// This function recursivly will get all positions where we need to take a picturerunBeforeTest.
		/// In each test with pictureRunBeforeTest enabled, we will check the corresponding samplecontainer with method if required to perform the pictureRunBeforeTest.
		/// This allow measurements to be non-linear, thus can be skipped for automation, turning off the measurement.
		/// The measurement method Definition: CondorMeasureBumpMethod, CondorMeasureWireMethod, IMethodParameters
		/// In the picturerun the pictures are saved as temporary images in the setting folder with extension aaa.tmp<index>-<offset>, so no need in pictureRun mode to save it, as these images are than deleted or overwritten on next picturerun...
		/// But in the automationexception, images failed test, are always save as final image aaa (with goal as final only failed images)
		/// To control in automation if an image is a test image or failed test image, we set RejectedToSeparateFolder property
		/// </summary>
		/// <param name="positionsWithNames"></param>
		/// <returns></returns>
		protected internal List<Tuple<Position, string>> GetPositionsForPictureRunBeforeTest(List<Tuple<Position, string>> positionsWithNames)
		{
			// find run settings
			RunSettings runSettings = GetActiveRunSettings();

			// get active container
			IndexedAutomationEntryContainer container = IndexedAutomationHelpers.GetValidContainer(this);

			if (container != null)
			{
				// leadframe item is container
				var containerItem = Item as IAmContainerReference;

				// container is not null and has childs
				if (containerItem != null && container.ContainerItems != null && container.ContainerItems.Count > 0)
				{
					// reset repeat counter
					containerItem.ResetRepeatNr();

					// how many times have we to repeat the stuff inside the container
					var nrRepeats = containerItem.GetNrOfRepeats();

					if (nrRepeats > 0)
					{
						for (var containerItemIndex = 1; containerItemIndex <= nrRepeats; containerItemIndex++)
						{
							// update current repeat, repeats start at 1
							containerItem.SetCurrentRepeatNr(containerItemIndex);

							// get all containers
							var indexedEntryContainers = container.ContainerItems.OfType<IndexedAutomationEntryContainer>().ToList();

							// get all test entries 
							var typeEntries = container.ContainerItems.Where(c => c.Item is TestEntry).ToList();

							// if count equals 0, then leafframe, for podandcolumn property column and row is used, project list can contain no containers...
							if (indexedEntryContainers != null && indexedEntryContainers.Count > 0)
							{
								// Sub-containers are collected before the test entries of this
								// level, per repeat. The positions list therefore holds
								// sub-container positions first.
								foreach (var indexedEntryContainer in indexedEntryContainers)
									positionsWithNames = indexedEntryContainer.GetPositionsForPictureRunBeforeTest(positionsWithNames);
							}

							if (typeEntries != null && typeEntries.Count() > 0)
							{
								// loop the type entries for getting info
								foreach (var ind in typeEntries)
								{
									// get testPosition item
									if (!(ind.Item is TestEntry testPosItem)) continue;
									if (!testPosItem.IsDisabled)
									{
										// get master metrology definition item
										SampleDefinition masMetrologyItem = testPosItem.GetSampleDefinition();

										// advance the sequence number of the current sample
										masMetrologyItem?.IncrementLastSequenceNumberForSampleNr(masMetrologyItem.GetCurrentSampleNr());

										if (masMetrologyItem != null)
										{
											// we need a temporarily filename in the runsettings folder..., the same as leadframe_image_processing uses as temporary file, if this function is used for that...
											//	no savenames are available compated to when executing testimageprocessing is used, as no savename is supplied... which is ok we only use a temporary file to
											if (masMetrologyItem.PerformPictureRunWhenClosed && masMetrologyItem.PictureRunSettings != null)
											{
												if (masMetrologyItem.PictureRunSettings.PictureBeforeTest)
												{
													// if we are using positionalsamplecsintainers, then defintion can contain different methods, especially for an testatposition in combination with an sample at locationitem...
													if (testPosItem is TestAtPositionEntry test && masMetrologyItem.Method is IMethodParametersForOneMeasurement masterMetrologyDefinitionMethod)
													{
														// its an TestAtPositionEntry with an sample at location item

														// skipp position when not needed
														//	MethodParametersForThisMeasurement is set in VM - method when the item is selected in the project list
														//		As we dont know which method is active...
														if (!masterMetrologyDefinitionMethod.ShouldTestBePerformedFromMethodParametersForOneMeasurement(
															test.MethodParametersForThisMeasurement))
														{
															// The entry is skipped when its measurement method
															// says the test is not needed. Its sequence number
															// has already been advanced.
															continue;
														}
													}

													// supply a savename for picturerun as item is performed before execution of image detect
													//		used to calculate and store locationitem position
													string savename = Path.Combine(runSettings.PicturePath, BaseMeasurement.SuggestTemporaryMeasurementPictureFilename(masMetrologyItem.GetCurrentSampleNr(), masMetrologyItem.CurrentSequenceNrForSampleNr(masMetrologyItem.GetCurrentSampleNr()), runSettings.MeasurementPictureExtension));

													// calculate move to actual startposition
													Position basePosition = CalculateMoveHelpersForIndexedItems.CalculateMove(ind);		// if a shift in camera position is inheritad from ancrestor we need to be on rune startlocation (like setside lead item), so parent locations

													// no pos skipp test
													if (basePosition == null) continue;

													// apply offset from global measurement settings item
													Position pictureRunPosition = Position.AddOffset(basePosition, masMetrologyItem.PictureRunSettings.Offset);

													// Position is the calculated move plus the
													// picture-run offset of the sample definition.
													// Entries without a calculated move get no position.
													positionsWithNames.Add(new Tuple<Position, string>(pictureRunPosition, savename));
												}
											}
										}
									}
								}

							}
						}
					}
				}
			}

			// The passed list is filled in place and returned, so recursion accumulates into a
			// single list.
			return positionsWithNames;
		}

		/// <summary>
		/// execute image processing for a whole container and all containers inside with nr of repeats
		///		include subcontainers option...
		/// </summary>
		/// <param name="runFromMatrix"></param>
		/// <param name="useSafeZHeight"></param>
		/// <param name="includeSubContainers"></param>
		/// <param name="prepareLocations"></param>
		/// <param name="includeTestImageProcessing"></param>
		public virtual async Task ExecuteImageProcessingAsync(bool runFromMatrix, bool useSafeZHeight, bool includeSubContainers, bool prepareLocations = false, bool includeTestImageProcessing = true)
		{
			// get setting form parent
			var item = Item;
			if (item != null)
			{
				//  If set the automationmodule is disabled an not to be used 
				if (item.IsDisabled)
				{
					// A disabled container reports itself and skips preparation and all children.
					item.SetRunAutomationMessage("'" + Utils45.GetNameOfCallingFunction(nameof(ExecuteImageProcessingAsync)) + "' Disabled");

					return;
				}

				// get active rundsettings
				RunSettings rs = item.GetActiveRunSettings();
				if (rs == null)
					return;
				
				// move to position, set side camera, image detect to find position
				if (await PrepareAsync(false).ConfigureAwait(false))
				{

					// check if this entry is a container
					IAmContainerReference container = Item as IAmContainerReference;

                    // Automation.ResetMatrixLocations(); is called in function RebuildIndexedAutomationOnceWithDelayAfterPropertyChangeOrLoadProjectList
                    if (prepareLocations)
                    {
						// exclude ?? PositionListManager, as no matrix, and container not abstract...
						var tmp = Item as AutomationEntryContainer;
						tmp?.PrepareLocations();
                    }

					// reset repeats
					container?.ResetRepeatNr();

					// get nr of repeats based on cell or repeat type, by default 1
					var nrRepeats = container.GetNrOfRepeats();

					// From a matrix only one pass is done, and matrix element entries return here
					// because each cell calls this again for its own measurements.
					if (runFromMatrix)
						nrRepeats = 1;

					// skipp container within a matrixcell when run from matrix
					//		Each measurement of a automodule inside a cell, will triger this function again, so skip it... , as it will be called inside SbScribeupdatecells using a auomationentrieswithpostionshift, for each cell
					if (runFromMatrix && container is MatrixElementEntry)
						return;

					// ensure we have a value available greater then 0
					if (nrRepeats > 0)
					{
						item.SetRunAutomationMessage($"{Index}, Execute image processing for container {container}, repeats/cells: {nrRepeats}");

						// loop all repeats
						for (int i = 1; i <= nrRepeats; i++)
						{
							// A null message means no per-repeat status is shown, but processing
							// still runs.
							var message = container.SetCurrentRepeatNr(i);
							if (message != null)
								item.SetRunAutomationMessage(Index + ", Execute image processing for " + message);

							if (rs.CancelAutomation())
								break;

							// for all found setside entries, execute in every projectlist container (which hold it's own runSettings which is execute before any image detect for the container, if enables)
							// is includeSubContainers, then not call, Will be handled when executing subconataienrs, in other container.ExecuteImageProcessing() is called with includeSubContainers option in loop .. before image detect...
							await ExecuteImageDetectFiducialEntriesAsync().ConfigureAwait(false);

							if (rs.CancelAutomation())
								break;

							// for all found testimage processing entries, execute in every projectlist container (which hold it's own runSettings which is execute before any image detect for the container, if enables)
							// is includeSubContainers, then not call, Will be handled when executing subconataienrs, in other container.ExecuteImageProcessing() is called with includeSubContainers option in loop .. before image detect...
							if (includeTestImageProcessing)
								await ExecuteTestImageDetectEntriesAsync().ConfigureAwait(false);

							if (rs.CancelAutomation())
								break;

							if (message != null)
								item.SetRunAutomationMessage(Index + ", Performed execute image processing for " + message);

							if (includeSubContainers)
							{
								item.SetRunAutomationMessage($"{Index},{container}, Execute including sub containers during image detection");

								// we have to perform setFiducial execution in each container...
								var indexedEntryContainers = ContainerItems.OfType<IndexedAutomationEntryContainer>().ToList();
								foreach (var indexedTypeItemContainer in indexedEntryContainers)
								{
									PauseIfRequested();
									if (rs.CancelAutomation())
										break;

									// Sub-containers are always called with runFromMatrix false,
									// and they use their own repeats.
									await indexedTypeItemContainer.ExecuteImageProcessingAsync(false, useSafeZHeight, includeSubContainers, prepareLocations, includeTestImageProcessing).ConfigureAwait(false);

									PauseIfRequested();
									if (rs.CancelAutomation())
										break;
								}

								item.SetRunAutomationMessage($"{Index},{container}, Performed execute including sub containers during image detection");
							}

						}

						item.SetRunAutomationMessage($"{Index}, Performed execute image processing for container {container}, repeats/cells: {nrRepeats}");

						// Positions of the whole tree are recalculated once after all repeats,
						// from the automation held by the command view model.
						CalculationHelpersForIndexedAutomation.CalculateIndexedEntryContainerAfterLoad(ViewModelAutomationCommands.Instance.GetIndexedAutomation());

						// test image processing...

						// executing test image processing should be excluded from the projectlist entry by the projectlist editor (this is the code item for this)
						// Executing test image processing entries per cell by calling AfterPrepareAsync() from the projectlist.ExceuteImageProcessingAsync(...) functions 
						// Dont call here PerformManualCorrection when done executing, leave that to callee, as we wont need that, PerformManualCorrection must be perform for every leadframe run
						// where the call to ExecuteImageProcessingAsync called after each cell and one for at start projectlis

						if (includeTestImageProcessing)
						{
							// If cancel after execute test image processing entries
							if (rs.CancelAutomation())
								return;

							// do manual correction of test image processing entries when failed
							await PerformManualCorrectionsAsync().ConfigureAwait(false);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Recursively resets the location info for each <see cref="MatrixEntry"/>.
		/// </summary>
		public void ResetMatrixLocations()
		{
			// All Matrix containersItem are AutomationEntryContainers, thus they are not abstract
			if (Item is AutomationEntryContainer containerItem)
				containerItem.ResetMatrixLocations();

			// if the indexed container has subcontainers, then loop them
			if (ContainerItems != null && ContainerItems.Count > 0)
			{	// get all containers
				// A ToList snapshot is taken of the child containers, and the reset goes down to
				// every depth.
				foreach (var child in ContainerItems.OfType<IndexedAutomationEntryContainer>().ToList())
					child.ResetMatrixLocations();
			}
		}

		/// <summary>
		/// Loop trough all items and check in indexedcontainer
		/// All matrix entries are absract containers, so Item can not be base abstrct container, and so contain item matrixEntry
		/// </summary>
		/// <param name="currententries"></param>
		/// <returns></returns>
		public void GetMatrixEntries(Dictionary<string, IAutomationMatrixSettings> currententries, out Dictionary<string, IAutomationMatrixSettings> allentries)
		{
			// The same dictionary is filled in place, so allentries and currententries are the
			// same object.
			allentries = currententries;

			// if the indexed container has subcontainers, then loop them
			if (ContainerItems != null && ContainerItems.Count > 0)
			{
				foreach (var ind in ContainerItems)
				{
					// add matrix entry to the dictionary
					var matrixEntry = ind.Item as MatrixEntry;
					// A name that is not yet present is added, and its children are not searched.
					// An entry whose name is already present falls into the else branch and is
					// searched like any other container.
					if (matrixEntry != null && !allentries.ContainsKey(matrixEntry.Name))
					{
						allentries.Add(matrixEntry.Name, matrixEntry);
					}
					else
					{
						// no need to check childs of an matrixentry, all taken care by matrixentry function...
						if (ind is IndexedAutomationEntryContainer indexedEntryContainer)
							indexedEntryContainer.GetMatrixEntries(allentries, out allentries);
					}
				}
			}

			// all are checked and gathered
		}

		/// <summary>
		/// Determine often to occur sequence of the items as following
		/// --- ExecuteCombinedFiduicalsEntry
		/// ------ SetFiducialentry
		/// Will check if checkbox at start is Unchecked and if located inside container with substraction checkbox checked
		/// If error, then variable device must contain Value: "PatternGeneration requires ExecuteCombinedFiduicalEntry and SetFiducialEntry with CheckBox 'At start'"
		/// </summary>
		/// <returns></returns>
		internal void CheckForExecuteCombinedAndFiducialsOrTestImageProcessing(bool checkContainers, bool executeCombinedFound, bool executeCombinedErrorFound, out bool executeCombinedError)
		{
			// if no error found, keep searching
			executeCombinedError = executeCombinedErrorFound;
			if (executeCombinedError)
				return;

			// loop projetct entries
			foreach (IndexedAutomationEntry indArea in ContainerItems)
			{
				// if it's a container item
				IndexedAutomationEntryContainer indexedEntryContainer;
				if (checkContainers)
				{
					if (indArea is IndexedAutomationEntryContainer)
					{
						indexedEntryContainer = indArea as IndexedAutomationEntryContainer;

						// recursively search sub containers
						indexedEntryContainer.CheckForExecuteCombinedAndFiducialsOrTestImageProcessing(checkContainers, executeCombinedFound, executeCombinedError, out executeCombinedError);
						continue;
					}
				}

				// if it's a execute combined fiducials entry then start/continue search
				var execCombinedEntry = indArea.Item as ExecuteCombinedFiducialsEntry;
				if (execCombinedEntry != null)
				{
					executeCombinedFound = true;
					// Whether sub-containers are searched follows the IncludeSubContainers setting
					// of the latest execute-combined entry for the rest of this level. A
					// sub-container that is not searched is checked as a plain entry.
					checkContainers = execCombinedEntry.IncludeSubContainers;
					continue;
				}

				var fiducialEntry = indArea.Item as SetFiducialEntry;
				if (fiducialEntry != null)
				{
					// if execute at start not checked without finding execute fiducial entry throw error
					if (fiducialEntry.ExecuteAtStart)
						executeCombinedError = !executeCombinedFound;

					continue;
				}

				if (indArea.Item is TestImageProcessingEntry)
				{
					// if execute at start not checked without finding execute fiducial entry throw error
					executeCombinedError = !executeCombinedFound;

					continue;
				}
			}
		}

		public override int CountEntries()
		{
			// A container counts only its descendants, so an empty container counts 0.
			return ContainerItems.Sum(e => e.CountEntries());
		}

		public override System.Collections.Generic.List<IndexedAutomationEntry> GetSubEntries()
		{
			var result = new System.Collections.Generic.List<IndexedAutomationEntry>();

			foreach (var entry in ContainerItems)
			{
				result.Add(entry);
				// Depth-first pre-order: each entry comes directly before all of its descendants.
				result.AddRange(entry.GetSubEntries());
			}

			return result;
		}

		public override bool ShouldExecute()
		{
			// Root, matrix and pattern containers always run, so that the start entry inside them
			// can be reached.
			if (Item is Automation || Item is MatrixEntry || Item is PatternEntry || Item is PatternReference)
				return true;

			var autoStartIndex = GetAutomationStartIndex();
			// The start index is compared part by part as numbers. Containers whose index parts
			// lead its parts are its ancestors and run. Example: with start "2,1", "2" runs
			// because it is an ancestor, "3" and "10" run because they compare greater, and "1"
			// does not run.
			if (IsAtOrAfterStartIndex(Index, autoStartIndex))
				return true;

			return false;
		}

		/// <summary>
		/// True when index is an ancestor of, equal to, or after startIndex, comparing parts numerically
		/// </summary>
		private static bool IsAtOrAfterStartIndex(string index, string startIndex)
		{
			var indexParts = index.Split(',');
			var startParts = startIndex.Split(',');
			for (int i = 0; i < indexParts.Length && i < startParts.Length; i++)
			{
				int compare;
				if (int.TryParse(indexParts[i], out int a) && int.TryParse(startParts[i], out int b))
					compare = a.CompareTo(b);
				else
					compare = string.Compare(indexParts[i], startParts[i]);

				if (compare != 0)
					return compare > 0;
			}

			return true;
		}

		public override async Task ExecuteAsync(bool runFromOtherAutomation = false, bool useSafeZHeight = false)
		{
			if (!ShouldExecute())
				return;

			var container = Item;
			if (container != null)
			{
				// get setting form parent
				RunSettings rs = container.GetActiveRunSettings();
				if (rs == null || rs.CancelAutomation())
					return;

				// check if this entry is a container
				var item = Item;
				if (item is IAmContainerReference entry && container != null)
				{
					// reset repeats
					entry.ResetRepeatNr();

					// how many times have we to repeat the stuff inside the container
					var nrRepeats = entry.GetNrOfRepeats();

					container.SetRunAutomationMessage(Index + ", Execute container '" + entry + "', repeats: " + nrRepeats);

					for (int i = 1; i <= nrRepeats; i++)
					{
						// means inside i decremented with 1 and that loop is automatically stoppen, typically for global settings pattern...
						// Condition supplied to Repeat
						if (entry.EndRepeatingExecution())
							break;

						var message = entry.SetCurrentRepeatNr(i);
						if (message != null)
							container.SetRunAutomationMessage(Index + ", Execute '" + message + "'");

						// execute container itself
						await container.SafeExecuteAsync(this, runFromOtherAutomation, true).ConfigureAwait(false);

						// execute all entries INSIDE the container
						try
						{
							// get actual valid container
							var indexedContainer = IndexedAutomationHelpers.GetValidContainer(this);
							if (indexedContainer != null)
							{
								// get automation entry item for automation runsettings and other stuff
								var cont = indexedContainer.Item;
								var typeEntry = cont as AutomationEntryContainer;

								if (indexedContainer.Item is PatternReference patternRef)
								{
									// For a pattern reference, the referenced pattern decides
									// whether the children are processed.
									typeEntry = patternRef.Pattern;
								}

								if (typeEntry.ProcessContainer())
								{
									if (indexedContainer.ContainerItems != null && indexedContainer.ContainerItems.Count > 0)
									{
										foreach (var indItem in indexedContainer.ContainerItems)
										{
											// Cancel is checked before and after each child, and
											// pause is checked around each child.
											if (rs.CancelAutomation()) break;

											PauseIfRequested();
											if (indItem != null)
											{
												if (rs.CancelAutomation()) break;

												// execute item
												await indItem.ExecuteAsync(runFromOtherAutomation, useSafeZHeight).ConfigureAwait(false);

												PauseIfRequested();
												if (rs.CancelAutomation()) break;
											}
											else
												Trace.WriteLine("  inditem == null");
										}
									}
								}
							}
						}
						catch (WELRORAApplicationException ex)
						{
							// give item the chance to  do if something needs to do when catching exception (AE_RUN_END_AUTOMATION_CHANGE_STATUS_TO_OUT_OF_NEST and the like)
							// if the item swallows the exception, then the below if check is false, so continue the loop otherwhise throw the exception...
							if (entry != null && entry.ExceptionMayBeSwallowedToContinueWithNextLeadframe(ex) == false)
								throw;
							else
								Trace.WriteLine($"{Item.GetType()}: Continue with next container item (for example next leadframe) after '{ex.Message}'");
						}

						if (message != null)
							container.SetRunAutomationMessage(Index + ", Performed '" + message + "'");
					}

					container.SetRunAutomationMessage(Index + ", Performed execute container '" + entry.ToString() + "', repeats: " + nrRepeats);
				}
			}
		}

		/// <summary>
		/// Show index and progress
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Only the index is shown, which the status messages use when they embed this
			// container.
			return Index;
		}

		#region IEnumerable implementation

		public IEnumerator GetEnumerator()
		{
			return ContainerItems.GetEnumerator();
		}

		#endregion

		#region IDisposable

		private bool _disposed;

		protected override void Dispose(bool disposing)
		{
			// Repeated calls do nothing. Children are disposed but stay in ContainerItems, and the
			// base class is disposed last.
			if (_disposed)
				return;

			if (disposing)
			{
				if (_followedItem != null)
					_followedItem.CollectionChanged -= _followedItemChanged;

				Parent = null;
				foreach (var indexedEntry in ContainerItems)
					indexedEntry.Dispose();

				Item = null;
			}

			_disposed = true;
			base.Dispose(disposing);
		}

		#endregion
	}
}
