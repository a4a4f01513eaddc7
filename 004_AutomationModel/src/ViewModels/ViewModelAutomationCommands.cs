/*
 * Singleton view model that exposes WPF commands acting on the automation editor's current
 * selection: reordering entries, disabling or enabling them, shifting positions by a user-entered
 * offset, changing the end-point parent of wire-detect test entries, and opening the
 * tool-to-camera offsets window. It keeps the editor, its owner window and an indexed automation
 * in fields that other code fills through SetEditor, SetEditorWindow and SetIndexedAutomation.
 * Each command reads the editor's SelectedItem or SelectedItems at the moment it runs. Dialog
 * helpers marshal message boxes onto the dispatcher through TaskServices.
 */
using AutomationModel.Entries;
using AutomationModel.Helpers;
using AutomationModel.Views;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using WELRORA.NuGet.MVVM.Commands;
using RelayCommand = WELRORA.NuGet.MVVM.Commands.RelayCommand;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

using Utils = WELRORA.UtilsManaged.Utils;
using CalculationHelpers = AutomationModel.Helpers.CalculationHelpersForIndexedAutomation;
using System.Threading;
using System.Diagnostics;
using System.Windows.Input;
using WELRORA.MoveApi;

namespace AutomationModel.ViewModels
{
	/************************************************************************************/
	/// <summary>
	/// Automation commands.
	/// </summary>
	public sealed class ViewModelAutomationCommands : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// Editor whose selection every command reads; set by SetEditor and reset to null by
        /// ClearEditor, while the window and indexed automation fields stay untouched.
        /// </summary>
        private ViewModelAutomationEditor _editor;
        /// <summary>
        /// Owner window for the pattern dialog and the transfer-position dialog, and returned by
        /// GetEditorWindow; assigned only through SetEditorWindow.
        /// </summary>
        private Window _parent;
        /// <summary>
        /// Indexed automation returned by GetIndexedAutomation; SetEditor copies it from the editor
        /// only while this field is still null, and SetIndexedAutomation replaces it
        /// unconditionally.
        /// </summary>
        private IndexedAutomation _indexedautomation;

		#region public data
		/// <summary>
		/// Shared instance; SetAndGetEditorSelection reads the indexed automation through it rather
		/// than through the current object.
		/// </summary>
		public static ViewModelAutomationCommands Instance { get; } = new ViewModelAutomationCommands();
        private bool _disable;
        /// <summary>
        /// Assigning a different value applies it at once to the current selection through
        /// DisableOrEnableSelectedAutomationEntries, before the change notification; assigning the
        /// same value touches nothing. The flag is not updated when the selection or the entries
        /// change later.
        /// </summary>
        public bool Disable
        {
            get { return _disable; }
            set {
                if(_disable != value)
                {
                    _disable = value;
                    DisableOrEnableSelectedAutomationEntries(_disable);
                    OnPropertyChanged(nameof(Disable));
                }
            }
        }

		public ICommand ChangeEndPositionParentCommand { get; private set; }

        public ICommand MoveUpCommand { get; private set; }

        public ICommand MoveDownCommand { get; private set; }

		public ICommand TransferAutomationPositionCommand { get; private set; }

        public ICommand DisableSelectedAutomationEntriesCommand { get; private set; }

        public ICommand EnableSelectedAutomationEntriesCommand { get; private set; }

        public ICommand DisableSelectedAutomationEntriesWhenRunFromOtherAutomationsCommand { get; private set; }

        public ICommand EnableSelectedAutomationEntriesWhenRunFromOtherAutomationsCommand { get; private set; }

        public ICommand UpdateToolToCameraOffsetsCommand { get; private set; }

        private bool _isWELRORAUser;

        /// <summary>
        /// Raises a change notification only when the value actually differs.
        /// </summary>
        public bool IsWELRORAUser
        {
            get
            {
                return _isWELRORAUser;
            }
            set
            {
                if(_isWELRORAUser != value)
                {
                    _isWELRORAUser = value;
                    OnPropertyChanged(nameof(IsWELRORAUser));
                }
            }
        }

		/// <summary>
		/// Binds each command to a private method; synchronous ones use RelayCommand with a
		/// "Class.Method" name string, while ChangeEndPositionParentCommand uses
		/// AsyncTaskRelayCommand because its handler awaits per-entry preparation.
		/// </summary>
		public ViewModelAutomationCommands()
            : base()
		{
			ChangeEndPositionParentCommand = new AsyncTaskRelayCommand(ChangeEndPositionParentAsync);
            MoveUpCommand = new RelayCommand(MoveUp, $"{nameof(ViewModelAutomationCommands)}.{nameof(MoveUp)}");
            MoveDownCommand = new RelayCommand(MoveDown, $"{nameof(ViewModelAutomationCommands)}.{nameof(MoveDown)}");
			TransferAutomationPositionCommand = new RelayCommand(TransferAutomationPosition, $"{nameof(ViewModelAutomationCommands)}.{nameof(TransferAutomationPosition)}");
            DisableSelectedAutomationEntriesCommand = new RelayCommand(DisableSelectedAutomationEntries, $"{nameof(ViewModelAutomationCommands)}.{nameof(DisableSelectedAutomationEntries)}");
            EnableSelectedAutomationEntriesCommand = new RelayCommand(EnableSelectedAutomationEntries, $"{nameof(ViewModelAutomationCommands)}.{nameof(EnableSelectedAutomationEntries)}");
            UpdateToolToCameraOffsetsCommand = new RelayCommand(UpdateToolToCameraOffsets, $"{nameof(ViewModelAutomationCommands)}.{nameof(UpdateToolToCameraOffsets)}");
            DisableSelectedAutomationEntriesWhenRunFromOtherAutomationsCommand = new RelayCommand(DisableSelectedAutomationEntriesWhenRunFromOtherAutomations, $"{nameof(ViewModelAutomationCommands)}.{nameof(DisableSelectedAutomationEntriesWhenRunFromOtherAutomations)}");
            EnableSelectedAutomationEntriesWhenRunFromOtherAutomationsCommand = new RelayCommand(EnableSelectedAutomationEntriesWhenRunFromOtherAutomations, $"{nameof(ViewModelAutomationCommands)}.{nameof(EnableSelectedAutomationEntriesWhenRunFromOtherAutomations)}");
            UpdateToolToCameraOffsetsCommand = new RelayCommand(UpdateToolToCameraOffsets, $"{nameof(ViewModelAutomationCommands)}.{nameof(UpdateToolToCameraOffsets)}");
        }

		/// <summary>
		/// Traces the automation name null-safely, then stores the editor; an indexed automation
		/// already present is kept, so the editor's own one is taken only on first use or after
		/// none was set.
		/// </summary>
		public void SetEditor(ViewModelAutomationEditor editor)
        {
            Trace.WriteLine($"{nameof(ViewModelAutomationCommands)}.{nameof(SetEditor)}, loading automation editor with automation : '{editor?.Automation?.AutomationName}'");
            this._editor = editor;
            if(_indexedautomation == null)
            {
                _indexedautomation = _editor?.IndexedAutomation;
            }
        }

		/// <summary>
		/// Runs on the dispatcher so it can be called from worker threads; shows an OK box owned by
		/// the editor window, then traces timestamp, thread name, title and message.
		/// </summary>
		public void HandleAutomationEditorErrorMessage(string message, string title)
        {
            TaskServices.PerformInvokeDispatcherAction(() =>
			{
				Utils.MessageBoxImpl.MessageBoxShow(GetEditorWindow(), message, title, MessageBoxButton.OK);
				Trace.WriteLine($"{Utils.Timestamp}  {Thread.CurrentThread.Name} {title}, {message}");
			});
		}

		/// <summary>
		/// Does nothing when either argument is null. On Yes (the default is No) it removes every
		/// pattern entry whose name equals the entry's name, not only the same object, and then
		/// forgets that name in the container's known names.
		/// </summary>
		public void RemovePatternsDialog(PatternReference entry, AutomationEntryContainer container)
        {
            if(entry != null && container != null)
            {
                TaskServices.PerformInvokeDispatcherAction(() => 
				{
					MessageBoxResult userresult = Utils.MessageBoxImpl.MessageBoxShow(_parent,
						string.Format(Resources.Delete_Unused_Pattern_Dialog, entry.Name),
						string.Format(Resources.Delete_Unused_Pattern_Dialog_Title, entry.Name),
						MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
					if(userresult == MessageBoxResult.Yes)
					{
						container.PatternEntries.RemoveAll(p => p.Name == entry.Name);
						container.RemoveNameFromKnownNames(entry.Name);
					}
				});
			}
		}

		/// <summary>
		/// Finds the first indexed entry for the given entry in the shared instance's indexed
		/// automation; it selects and returns it only when an editor is present, so a found entry
		/// with no editor still yields null.
		/// </summary>
		public IndexedAutomationEntry SetAndGetEditorSelection(AutomationEntry automationentry)
        {
			IndexedAutomationEntry indexedEntry = IndexedAutomationHelpers.GetFirstIndexedAutomationEntryFromEntry(automationentry, Instance.GetIndexedAutomation());
            if(indexedEntry != null && _editor != null)
            {
                _editor.SelectedItem = indexedEntry;
				return indexedEntry;
            }
            return null;
		}

		public void SetEditorSelection(AutomationEntry automationentry)
        {
			SetAndGetEditorSelection(automationentry);
		}

		/// <summary>
		/// Works on the editor's IndexedAutomation, not on the stored field; the container
		/// recalculation runs first so the per-entry calculation for the given entry starts from
		/// fresh container data.
		/// </summary>
		public void UpdateIndexedAutomation(AutomationEntry entry)
        {
            CalculationHelpers.CalculateIndexedEntryContainerAfterLoad(_editor?.IndexedAutomation);
            CalculationHelpers.CalculateIndexedEntriesForAutomationEntry(_editor?.IndexedAutomation, entry);
        }

        public void SetEditorWindow(Window parent)
        {
            _parent = parent;
        }


        public IndexedAutomation GetIndexedAutomation()
        {
            return _indexedautomation;
        }

        public void SetIndexedAutomation(IndexedAutomation indexedautomation)
        {
            _indexedautomation = indexedautomation;
        }

        public Window GetEditorWindow()
        {
            return _parent;
        }

		/// <summary>
		/// Only the editor is dropped; the window and indexed automation remain for the next
		/// SetEditor.
		/// </summary>
		public void ClearEditor()
        {
            Trace.WriteLine($"{nameof(ViewModelAutomationCommands)}.{nameof(ClearEditor)}, clear the automation editor");
            _editor = null;
		}
        #endregion

        /// <summary>
        /// Applies a second-bond fiducial choice made on the first selected wire-detect
        /// TestAtPositionEntry to every selected wire-detect TestAtPositionEntry. An empty
        /// selection does nothing; a selection without such entries shows a failure message.
        /// </summary>
        private async Task ChangeEndPositionParentAsync()
        {
            if(_editor.SelectedItems != null && _editor.SelectedItems.Count > 0)
            {
                // The query is lazy, so Count, FirstOrDefault and the later foreach each re-run
                // the filter against the current selection and WireDetectMode values.
                IEnumerable<IndexedAutomationEntry> selectedTestAtPositionEntryItems = _editor.SelectedItems.Where(c => c.Item is TestAtPositionEntry automationItem && automationItem.WireDetectMode);
                if(selectedTestAtPositionEntryItems != null && selectedTestAtPositionEntryItems.Count() > 0)
                {
                    IndexedAutomationEntry testAtPositionEntryIndexedEntry = selectedTestAtPositionEntryItems.FirstOrDefault();
                    TestAtPositionEntry firstTestAtPositionEntryItem = testAtPositionEntryIndexedEntry?.Item as TestAtPositionEntry;
                    // The user makes the choice once, on the first matching entry; a false result
                    // leaves all entries unchanged.
                    bool userSelection = firstTestAtPositionEntryItem.SelectSecondBondFiducial(testAtPositionEntryIndexedEntry);
                    if(userSelection)
                    {
                        // A null parent name after the choice also leaves all entries unchanged.
                        string endPointParentName = firstTestAtPositionEntryItem.EndPointParentName;
                        if(endPointParentName != null)
                        {
                            foreach(IndexedAutomationEntry selectedTestAtPositionEntryItem in selectedTestAtPositionEntryItems)
                            {
                                AutomationEntry automationEntry = selectedTestAtPositionEntryItem.Item;
                                if(automationEntry is TestAtPositionEntry testAtPositionEntry)
                                {
                                    // Avoid unnecessary calculation for use case that user does not change the end fiducial.
                                    if(! await selectedTestAtPositionEntryItem.PrepareAddorRefreshAsync(testAtPositionEntry).ConfigureAwait(false))
                                    {
                                        // The first entry whose preparation returns false ends the
                                        // loop: entries before it keep their new end point,
                                        // entries after it are not updated. Because of
                                        // ConfigureAwait(false), the rest of the loop may run on a
                                        // thread-pool thread.
                                        break;
                                    }

                                    // The new parent name is set first, then the end position is
                                    // refreshed with no current position, then start and end are
                                    // recalculated for the entry and afterwards for its parent
                                    // container so the parent sees the child's new end.
                                    testAtPositionEntry.EndPointParentName = endPointParentName;
                                    testAtPositionEntry.RefreshEndPosition(curpos: null, selectedTestAtPositionEntryItem);
                                    CalculationHelpers.CalculateStartAndEndPositionForContainerItem(selectedTestAtPositionEntryItem);
                                    CalculationHelpers.CalculateStartAndEndPositionForContainerItem(selectedTestAtPositionEntryItem.Parent);
                                }
                            }
                        }
                    }
                }
                else
                {
                    Utils.MessageBoxImpl.MessageBoxFail(UtilsParentWindowTracking.GetCurrentParent(), Resources.Error_No_Test_At_Position_Commands_Selected);
                }
            }
        }

		/// <summary>
		/// Opens the offsets window for the selected image-processing entries, or returns when
		/// there is no editor or nothing qualifies.
		/// </summary>
		private void UpdateToolToCameraOffsets()
        {
            if(_editor == null)
            {
                return;
            }

            bool isSingleImageProcessingEntry = _editor.SelectedItem?.Item is TestImageProcessingEntry;
            // True for any non-empty multi-selection, even one without image-processing entries;
            // such a selection is filtered to nothing below and the method returns.
            bool isMultipleImageProcessingEntries = _editor.SelectedItems?.Any() == true;
            if(!(isSingleImageProcessingEntry || isMultipleImageProcessingEntries))
            {
                return;
            }

            List<IndexedAutomationEntry> imageProcessingEntries = new List<IndexedAutomationEntry>();
            if(isMultipleImageProcessingEntries)
            {
                imageProcessingEntries = _editor.SelectedItems.Where(e => e.Item is TestImageProcessingEntry).ToList();
            }
            else
            {
                // Reached only when SelectedItems is null or empty and SelectedItem is an
                // image-processing entry, giving a one-element list.
                imageProcessingEntries.Add(_editor.SelectedItem);
            }

            if(!imageProcessingEntries.Any())
            {
                return;
            }
            ViewWindowUpdateToolCameraOffsets editorWindow = new ViewWindowUpdateToolCameraOffsets();
            editorWindow.DataContext = new ViewModelUpdateToolCameraOffsets(editorWindow, imageProcessingEntries);
            // Shown modeless, so this method returns while the window stays open with its own view
            // model over the list.
            editorWindow.Show();
        }

		#region PrivateMethods

		private void MoveUp()
        {
            Move(IndexedAutomationEntryMoveDirection.Up);
        }

		private void MoveDown()
        {
            Move(IndexedAutomationEntryMoveDirection.Down);
        }

		/// <summary>
		/// A null item is never movable; Up and Down defer to the entry's own enable flags, and any
		/// other direction counts as valid.
		/// </summary>
		private bool ValidateMove(IndexedAutomationEntry item, IndexedAutomationEntryMoveDirection direction)
        {
            if(item == null)
            {
                return false;
            }
            bool isValid;
            switch(direction)
            {
                case IndexedAutomationEntryMoveDirection.Up:
                    isValid = item.IsMoveUpEnabled;
                    break;
                case IndexedAutomationEntryMoveDirection.Down:
                    isValid = item.IsMoveDownEnabled;
                    break;
                default:
                    isValid = true;
                    break;
            }
            return isValid;
        }

		/// <summary>
		/// Swaps the selected entry with its neighbour inside the same parent. Example: an item
		/// whose last index component is 2 moving Up gets newIndex 1; it is removed at 2 and
		/// inserted at 1, receives index 1, and the former neighbour receives index 2. Only the
		/// last index component changes.
		/// </summary>
		private void Move(IndexedAutomationEntryMoveDirection direction)
        {
            if(!ValidateMove(_editor.SelectedItem, direction))
            {
                return;
            }
            IndexedAutomationEntry item = _editor.SelectedItem;
            // The last index component is the entry's position within its parent, and it is used
            // both for the indexed ContainerItems and for the parent's AutomationEntries.
            int oldIndex = item.GetIndex().Last();
            int newIndex = oldIndex + (direction == IndexedAutomationEntryMoveDirection.Up ? -1 : 1);

            // The neighbour is captured before any reordering, because afterwards newIndex holds
            // the moved item itself.
            IndexedAutomationEntry newNeighbor = _editor.SelectedItem.Parent.ContainerItems[newIndex];

            AutomationEntryContainer parent = item.Item.GetParent();
            AutomationEntry entry = item.Item;
            // The model list and the indexed ContainerItems are reordered with the same indices so
            // that they stay aligned position by position.
            parent.AutomationEntries.RemoveAt(oldIndex);
            parent.AutomationEntries.Insert(newIndex, entry);

            item.Parent.ContainerItems.Remove(item);
            item.Parent.ContainerItems.Insert(newIndex, item);
            item.UpdateIndex(newIndex);
            newNeighbor.UpdateIndex(oldIndex);
            // The moved item is selected again after reinsertion, and the parent is then told that
            // a child changed.
            _editor.SelectedItem = item;

			parent.ChildHasChanged();
        }

		private void DisableSelectedAutomationEntries()
		{
			DisableOrEnableSelectedAutomationEntries(true);
		}

		private void EnableSelectedAutomationEntries()
		{
			DisableOrEnableSelectedAutomationEntries(false);
		}

		/// <summary>
		/// With more than one selected item, every selected item is updated; otherwise only
		/// SelectedItem is updated. A null editor or selection makes itemcount null, and null &gt;
		/// 1 is false, so it falls to the single branch. Example: 3 selected items with disable
		/// true are all disabled and the report says "3 selected automation entries have been
		/// disabled".
		/// </summary>
		private void DisableOrEnableSelectedAutomationEntries(bool disable)
		{
			int? itemcount = _editor?.SelectedItems?.Count;
			if (itemcount > 1)
			{
				foreach (IndexedAutomationEntry item in _editor.SelectedItems)
				{
					item.IsDisabled = disable;
				}
				Utils.ReportProgress(disable
                    ? $"{itemcount} selected automation entries have been disabled"
                    : $"{itemcount} selected automation entries have been enabled");
            }
            else if(_editor?.SelectedItem != null)
			{
				_editor.SelectedItem.IsDisabled = disable;
				Utils.ReportProgress(disable 
					? $"1 selected automation entry has been disabled"
					: $"1 selected automation entry have been enabled");
            }
		}

		private void DisableSelectedAutomationEntriesWhenRunFromOtherAutomations()
		{
			DisableOrEnableSelectedAutomationEntriesWhenRunFromOtherAutomations(true);
		}

		private void EnableSelectedAutomationEntriesWhenRunFromOtherAutomations()
		{
			DisableOrEnableSelectedAutomationEntriesWhenRunFromOtherAutomations(false);
		}

		/// <summary>
		/// Same selection rule as DisableOrEnableSelectedAutomationEntries, but it sets the flag
		/// that applies when the entry runs from another automation, leaving IsDisabled unchanged.
		/// </summary>
		private void DisableOrEnableSelectedAutomationEntriesWhenRunFromOtherAutomations(bool disable)
		{
			int? itemcount = _editor?.SelectedItems?.Count;
			if (itemcount > 1)
			{
				foreach (IndexedAutomationEntry item in _editor.SelectedItems)
				{
					item.IsDisabledWhenRunFromOtherAutomation = disable;
				}
				Utils.ReportProgress(disable 
                    ? $"{itemcount} selected automation entries have been disabled when run from other automations" 
                    : $"{itemcount} selected automation entries have been enabled when run from other automations");
            }
            else if(_editor?.SelectedItem != null)
			{
				_editor.SelectedItem.IsDisabledWhenRunFromOtherAutomation = disable;
				Utils.ReportProgress(disable 
					? $"1 selected automation entry has been disabled when run from other automations"
					: $"1 selected automation entry have been enabled when run from other automations");
			}
		}

		/// <summary>
		/// Adds a user-entered offset to the positions of the selected entries after a modal
		/// dialog. A multi-selection is filtered to entries with a position; a lone SelectedItem is
		/// added unfiltered and skipped later by the type check.
		/// </summary>
		private void TransferAutomationPosition()
        {
			if(_editor?.Automation is null)
            {
                return;
            }

            // determine what to transfer
            IList<IndexedAutomationEntry> selectedItems = null;
			if (_editor?.SelectedItems?.Count > 0)
			{
				selectedItems = _editor.SelectedItems.Where(item => item.Item is IAutomationEntryWithPosition).ToList();
			}
			else if (_editor?.SelectedItem != null)
			{
				selectedItems = new List<IndexedAutomationEntry>();
				selectedItems.Add(_editor.SelectedItem);
			}

			int? selectedItemsCount = selectedItems?.Count;
			if (selectedItemsCount > 0)
			{
				// interact with user
				ViewModelSetTransferPosition viewModelSetTransferPosition = new ViewModelSetTransferPosition(selectedItemsCount.Value);
				ViewWindowSetTransferPosition viewWindow = new ViewWindowSetTransferPosition
                {
                    DataContext = viewModelSetTransferPosition,
                    Owner = _parent
                };
				// ShowDialog returns true only when the user accepts; a cancelled or closed dialog
				// leaves positions and settings unchanged.
				if(viewWindow.ShowDialog() == true)
                {
                    // Capture user input
                    Position transferPos = viewModelSetTransferPosition.TransferPosition;
                    // The offset components are persisted to user settings before any entry
                    // changes, so they are saved even if applying them fails partway.
                    Properties.Settings.Default.transferPos_x = transferPos.x;
                    Properties.Settings.Default.transferPos_y = transferPos.y;
                    Properties.Settings.Default.transferPos_z = transferPos.z;
                    Properties.Settings.Default.transferPos_p = transferPos.p;
                    Properties.Settings.Default.Save();

                    // apply transfer to selected items
                    foreach (IndexedAutomationEntry selectedItem in selectedItems)
                    {
                        if(selectedItem.Item is IAutomationEntryWithPosition selectedItemWithPosition)
                        {
                            // The relative flag read here is written back unchanged with the moved
                            // position, so only the coordinates change.
                            selectedItemWithPosition.GetPosition(out Position currPos, out bool isRelative);
                            if(!isRelative)
                            {
                                // absolute positions are always moved
		                        Position movedPosition = Position.Add(currPos, transferPos);
		                        Trace.WriteLine($"For [{selectedItem.Index}] current position is [{currPos}], relative offset is [{transferPos}], calculated position is [{movedPosition}]");

		                        selectedItemWithPosition.SetPosition(movedPosition, isRelative);
                            }
                            else if(viewModelSetTransferPosition.IncludeRelativePositions)
                            {
                                // relative positions are only moved when they are included
		                        Position movedPosition = Position.Add(currPos, transferPos);
		                        Trace.WriteLine($"For [{selectedItem.Index}] current position is [{currPos}], relative offset is [{transferPos}], calculated position is [{movedPosition}]");

		                        selectedItemWithPosition.SetPosition(movedPosition, isRelative);
                            }
                            // else, relative position while relative positions are excluded, so do nothing
						}
                    }
	                // The reported count is the selection size taken before the loop, which
	                // includes entries skipped because they are relative and relative positions
	                // were excluded.
	                Utils.ReportProgress($"{selectedItemsCount} selected items have been transfered with relative position [{transferPos}], {(viewModelSetTransferPosition.IncludeRelativePositions ? "relative positions are included" : "relative positions are excluded")}");
                }
			}
		}
        #endregion
    }
}
