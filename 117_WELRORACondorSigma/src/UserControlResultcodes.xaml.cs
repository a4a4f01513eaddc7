/*
 * Shows the result codes of one result-code group as a list of per-code controls. The operator
 * picks a code there, and the choice is written into the shared machine parameters. In edit mode
 * the operator can also add, delete and reorder codes by drag and drop. The full collection,
 * either passed in or loaded from the tester repository, feeds a DataGridCollectionViewSource that
 * keeps only this group's codes and sorts them by Key. LoadResultcodes walks that view to rebuild
 * the list items by hand and restore the current selection. Drag state is shared between the
 * mouse-down, mouse-move and drop handlers through _startPoint and draggingcode.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

using MvvmFoundation.Wpf;

using Xceed.Wpf.DataGrid;

using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.ResultCodesCore;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlResultcodes.xaml
    /// </summary>
    public partial class UserControlResultcodes : UserControl
    {
        /// <summary>
        /// Builds only the XAML-defined controls; the parameterized constructor chains here first
        /// so named elements such as listResultCodes and stackButtons exist before it uses them.
        /// </summary>
        public UserControlResultcodes()
        {
            InitializeComponent();
        }

        /// <summary>
        /// View over _resultcodes; LoadResultcodes gives it its group filter and Key sort, and list
        /// items are built by enumerating its View.
        /// </summary>
        readonly Xceed.Wpf.DataGrid.DataGridCollectionViewSource _dvs_resultcodes = new Xceed.Wpf.DataGrid.DataGridCollectionViewSource();
        /// <summary>
        /// May hold codes of other groups as well; the view filter narrows it to _rcgr, so adds and
        /// removes here must stay in step with listResultCodes.Items.
        /// </summary>
        readonly ObservableCollection<RCOD_Resultcodes> _resultcodes;
        readonly RCGR_ResultcodeGroups _rcgr;
        readonly bool _newmeas;
        /// <summary>
        /// Controls the edit buttons, whether the list accepts drops, and the edit flag passed to
        /// each child control.
        /// </summary>
        readonly bool _edit_mode = true;
        /// <summary>
        /// Controls whether list items can take focus and whether LoadResultcodes restores the
        /// selection.
        /// </summary>
        readonly bool _select_mode = true;
        readonly ICanAutoGrade _autoGradeControl;
        /// <summary>
        /// Position within listResultCodes.Items of the code equal to machineParameters.ResultCode,
        /// or -1 when none matches.
        /// </summary>
        int selection = -1;
        private System.Windows.Point _startPoint;
        /// <summary>
        /// Armed on left mouse-down and cleared in the finally block of ListResultCodes_Drop;
        /// MouseMove starts a drag only while it is true.
        /// </summary>
        private bool draggingcode = false;
        readonly MachineParameters machineParameters;
        readonly ITesterRepository repository;

        /// <summary>
        /// Constructor for dynamic loading of resultcodes
        /// </summary>
        public UserControlResultcodes(
            RCGR_ResultcodeGroups rcgr, 
            ObservableCollection<RCOD_Resultcodes> resultcodes, 
            ICanAutoGrade autogradeControl, bool edit_mode, 
            bool select_mode, 
            bool newmeas)
            : this()
        {
            // The context singleton supplies the shared machine parameters and the tester
            // repository used by every selection and edit method below.
            var context = Sigma.Core.MVVM.Context.Context.GetInstance();
            machineParameters = (MachineParameters)context.MachineParameters;
            repository = context.TesterRepository;

            _autoGradeControl = autogradeControl;
            _edit_mode = edit_mode;
            _select_mode = select_mode;
            _newmeas = newmeas;

            _rcgr = rcgr;
            _resultcodes = resultcodes;

            // A null or empty collection falls back to all result codes from the repository; the
            // group filter then keeps only this group's entries.
            if (_resultcodes == null || _resultcodes.Count == 0)
            {
                _resultcodes = new ObservableCollection<RCOD_Resultcodes>(repository.GetAllResultcodes());
            }

            _dvs_resultcodes.Source = _resultcodes;

            // XAML bindings resolve against the group itself, not against a result code.
            this.DataContext = _rcgr;

            if (!edit_mode)
            {
                stackButtons.Visibility = Visibility.Collapsed;
            }

            // Items are built on Loaded rather than here, and are rebuilt each time the control is
            // loaded again, because LoadResultcodes clears the list first.
            Loaded += (s, e) =>
            {
                try
                {
                    listResultCodes.AllowDrop = _edit_mode;
                    LoadResultcodes();
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            };
            // Detaching here is balanced by LoadResultcodes reattaching the filter on the next
            // Loaded.
            Unloaded += (s, e) =>
            {
                _dvs_resultcodes.Filter -= Dvs_resultcodes_Filter;
            };
        }

        /// <summary>
        /// Accepts an item only when it is an RCOD_Resultcodes whose group number equals this
        /// control's group; anything else, including null, is hidden.
        /// </summary>
        private void Dvs_resultcodes_Filter(object sender, FilterEventArgs e)
        {
            var resultcode = e.Item as RCOD_Resultcodes;
            if (resultcode != null && resultcode.RCOD_ResultcodeGroupNr == _rcgr.RCGR_ResultcodeGroupNr)
            {
                e.Accepted = true;
            }
            else
            {
                e.Accepted = false;
            }
        }

        void LoadResultcodes()
        {
            // Removing before adding keeps exactly one subscription, even though this runs on
            // every Loaded and after every drop.
            _dvs_resultcodes.Filter -= Dvs_resultcodes_Filter;
            _dvs_resultcodes.Filter += Dvs_resultcodes_Filter;
            _dvs_resultcodes.SortDescriptions.Clear();
            // Ascending sort on Key fixes the order in which list items are built, and so the
            // indices used by all selection methods.
            _dvs_resultcodes.SortDescriptions.Add(new System.ComponentModel.SortDescription(){Direction = System.ComponentModel.ListSortDirection.Ascending, PropertyName = "Key"});

            if (_newmeas && machineParameters.ResultcodeNotPreselected)
            {
                machineParameters.ResultCode = null;
            }

            selection = -1;
            // Items are cleared and refilled by hand rather than bound through ItemsSource, so
            // every list change below must also touch Items.
            listResultCodes.Items.Clear();
            int count = 0;
            var view = _dvs_resultcodes.View;
            if (view != null)
            {
                foreach (var resultcode in view)
                {
                    // The match is recorded as the count of items added so far; for example, if
                    // the matching code is the third entry in the view, selection becomes 2.
                    if (machineParameters.ResultCode != null && machineParameters.ResultCode.GroupNr == _rcgr.RCGR_ResultcodeGroupNr && resultcode.Equals(machineParameters.ResultCode))
                    {
                        selection = count;
                    }

                    RCOD_Resultcodes rcodSel = (RCOD_Resultcodes)resultcode;
                    if (rcodSel != null)
                    {
                        // DataContext keeps the RCOD_Resultcodes so that saving the selection,
                        // deleting and dropping can read the code back from the ListBoxItem.
                        var item = new ListBoxItem
                        {
                            Content = new UserControlResultcode(rcodSel, _autoGradeControl, _edit_mode),
                            DataContext = rcodSel,
                            Focusable = _select_mode
                        };
                        listResultCodes.Items.Add(item);
                        count++;
                    }
                }
            }

            if (_select_mode)
            {
                // A non-negative index raises SelectionChanged, which pushes the code back into
                // machineParameters; -1 leaves the list with nothing selected.
                listResultCodes.SelectedIndex = selection;

                if (listResultCodes.SelectedItem != null)
                {
                    listResultCodes.ScrollIntoView(listResultCodes.SelectedItem);
                }
            }
        }

        /// <summary>
        /// Asks the repository for the position of a key number within this group and uses that
        /// value directly as the list index; a result of -1 shows a message naming the key and the
        /// group description instead.
        /// </summary>
        public void SelectResultcodeKey(byte keynr) 
        {
            Utils45.LogFunctionCall(this, "SelectResultcodeKey");
            try
            {
                Trace.WriteLine("Grading selected. Show key nr: "+keynr.ToString());
                if (_rcgr != null)
                {
                    var newIndex = repository.GetIndexforGroupNrandKeyNr(_rcgr.RCGR_ResultcodeGroupNr, keynr);

                    if (newIndex == -1)
                    {
                        Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), String.Format(WELRORA.CondorSigma.Resources.F2_Grading_with_number_is_not_available_in_the_group, keynr, _rcgr.RCGR_ResultcodeGroupDescription), false);
                    }
                    else
                    {
                        listResultCodes.SelectedIndex = newIndex;

                        if (listResultCodes.SelectedItem != null)
                        {
                            listResultCodes.ScrollIntoView(listResultCodes.SelectedItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Advances the selection by one and wraps to the start; for example, with 5 items and
        /// index 4 selected, 4 + 1 &lt; 5 fails, so index 0 is selected, and with nothing selected
        /// (-1) it also goes to 0.
        /// </summary>
        public void SelectNextResultcode()
        {
            Utils45.LogFunctionCall(this, "SelectNextResultcode");
            try
            {
                if (listResultCodes.Items != null)
                {
                    int itemCount = listResultCodes.Items.Count;
                    if (listResultCodes.SelectedIndex + 1 < itemCount)
                    {
                        listResultCodes.SelectedIndex += 1;
                    }
                    else
                    {
                        listResultCodes.SelectedIndex = 0;
                    }

                    if (listResultCodes.SelectedItem != null)
                    {
                        listResultCodes.ScrollIntoView(listResultCodes.SelectedItem);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Writes the selected item's code into machineParameters.ResultCode. The given percentage
        /// is kept only when the code's RCOD_ResultcodePercentage flag is set; otherwise the
        /// percentage is stored as null. With no selection, the machine parameters are left
        /// unchanged.
        /// </summary>
        public void SaveSelectionToMachineResultcode(byte? percentage)
        {
            try
            {
                ListBoxItem listItem = listResultCodes.SelectedItem as ListBoxItem;
                if (listItem != null)
                {
                    RCOD_Resultcodes resultcode = listItem.DataContext as RCOD_Resultcodes;
                    if (resultcode != null)
                    {
                        Trace.WriteLine(string.Format("Selected result code = '{0}'", resultcode));
                        machineParameters.ResultCode = resultcode;
                        if(!resultcode.RCOD_ResultcodePercentage)
                        {
                            machineParameters.ResultcodePercentage = null;
                        }
                        else
                        {
                            machineParameters.ResultcodePercentage = percentage;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Works the other way from SaveSelectionToMachineResultcode: it counts positions through
        /// the filtered view and selects the one equal to the machine's result code. A group
        /// mismatch or no match leaves the current selection as it is.
        /// </summary>
        public void MachineResultcodeToSelection()
        {
            try
            {
                if (machineParameters.ResultCode != null)
                {
                    int i = 0;
                    foreach (var resultcode in _dvs_resultcodes.View)
                    {
                        if (machineParameters.ResultCode.GroupNr == _rcgr.RCGR_ResultcodeGroupNr && resultcode.Equals(machineParameters.ResultCode))
                        {
                            listResultCodes.SelectedIndex = i;
                        }
                        i++;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// The repository creates a new code in this group; it is appended to both the collection
        /// and the list without re-sorting, and takes its Key position at the next LoadResultcodes.
        /// </summary>
        private void Insert_Resultcode(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "Insert_Resultcode");
            try
            {
                var resultcode = repository.InsertResultcode(_rcgr.RCGR_ResultcodeGroupNr);
                if (resultcode != null)
                {
                    _resultcodes.Add(resultcode);

                    var item = new ListBoxItem
                    {
                        Content = new UserControlResultcode(resultcode, _autoGradeControl, _edit_mode),
                        DataContext = resultcode,
                        Focusable = _select_mode
                    };
                    listResultCodes.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// After a Yes, the code is removed from the repository, its image, the backing collection
        /// and the list, in that order; a No answer, defaulted in the dialog, leaves everything
        /// unchanged.
        /// </summary>
        private void Delete_Resultcode(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "Delete_Resultcode");
            try
            {
                if (listResultCodes.SelectedIndex >= 0)
                {
                    RCOD_Resultcodes resultcode = ((ListBoxItem)listResultCodes.SelectedItem).DataContext as RCOD_Resultcodes;
                    if (resultcode != null)
                    {
                        if (MessageBoxResult.Yes != Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), String.Format(WELRORA.CondorSigma.Resources.F1_The_resultcode_will_be_deleted_are_you_sure_etc, resultcode.RCOD_ResultcodeDescription),
                            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, false))
                        {
                            return;
                        }

                        repository.DeleteResultcode(resultcode);
                        ResultCode.DeleteResultcodeImage(resultcode.RCOD_ResultcodeGroupNr, resultcode.RCOD_ResultcodeNr);
                        _resultcodes.Remove(resultcode);
                        listResultCodes.Items.Remove(listResultCodes.SelectedItem);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Every selection change, including ones set in code by LoadResultcodes or the Select
        /// methods, is pushed to the machine parameters; the percentage comes from the auto-grade
        /// control, or is null when there is none.
        /// </summary>
        private void ListResultCodes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ListResultCodes_SelectionChanged");
            try
            {
                SaveSelectionToMachineResultcode(_autoGradeControl != null ? _autoGradeControl.Percentage : null);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Shows no-drop for data without the "drag_item" payload that MouseMove places, or when
        /// the event comes from the list itself rather than a child element.
        /// </summary>
        private void ListResultCodes_DragEnter(object sender, DragEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ListResultCodes_DragEnter");
            try
            {
                if (!e.Data.GetDataPresent("drag_item") || sender == e.Source)
                    e.Effects = DragDropEffects.None;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Swaps the result-code numbers of the dragged code and the code under the drop point,
        /// exchanges their images, saves, and rebuilds the list. Nothing changes unless both the
        /// payload and a target item with a code are found.
        /// </summary>
        private void ListResultCodes_Drop(object sender, DragEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ListResultCodes_Drop");
            try
            {
                ListBoxItem dropResultCodesItem = null;
                RCOD_Resultcodes dropResultCodes = null;

                Point pt = e.GetPosition(listResultCodes);
                dropResultCodesItem = Wpf.ControlLibrary.WpfUtils.GetObjectAtPoint<ListBoxItem>(listResultCodes, pt) as ListBoxItem;
                if (dropResultCodesItem != null)
                {
                    dropResultCodes = dropResultCodesItem.DataContext as RCOD_Resultcodes;
                }
                
                if (e.Data.GetDataPresent("drag_item"))
                {
                    var oldResultCodeItem = e.Data.GetData("drag_item") as ListBoxItem;
                    if (oldResultCodeItem != null && dropResultCodesItem != null && dropResultCodes != null)
                    {
                        ListBoxItem dragResultCodesItem = oldResultCodeItem as ListBoxItem;
                        if (dragResultCodesItem != null)
                        {
                            RCOD_Resultcodes dragResultCodes = dragResultCodesItem.DataContext as RCOD_Resultcodes;
                            if (dragResultCodes != null)
                            {
                                byte oldNr = dragResultCodes.RCOD_ResultcodeNr;
                                byte newNr = dropResultCodes.RCOD_ResultcodeNr;

                                // Example: dragging code number 3 onto code number 7 leaves the
                                // dragged code with 7 and the target with 3.
                                dragResultCodes.RCOD_ResultcodeNr = newNr;
                                dropResultCodes.RCOD_ResultcodeNr = oldNr;

                                // Runs after the swap, so the images are exchanged under the new
                                // numbers of each code.
                                ResultCode.ExchangeResultcodeImages(dragResultCodes.RCOD_ResultcodeGroupNr, dragResultCodes.RCOD_ResultcodeNr, dropResultCodes.RCOD_ResultcodeGroupNr, dropResultCodes.RCOD_ResultcodeNr);

                                // Persists both number changes in one save.
                                repository.SavePendingChanges();

                                //Update GUI
                                dropResultCodesItem.DataContext = dragResultCodes;
                                dragResultCodesItem.DataContext = dropResultCodes;
                                listResultCodes.SelectedItem = dropResultCodesItem;

                                // Rebuilds every item from the view and restores the selection
                                // from the machine parameters, replacing the items whose
                                // DataContext was just swapped.
                                LoadResultcodes();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
            finally
            {
                // Disarms dragging whether the drop succeeded, found no target or threw.
                draggingcode = false;
            }
        }

        private void ListResultCodes_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ListResultCodes_PreviewMouseLeftButtonDown");
            try
            {
                // The position is taken relative to the window (null), matching the reference used
                // in MouseMove.
                _startPoint = e.GetPosition(null);
                draggingcode = true;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void ListResultCodes_MouseMove(object sender, MouseEventArgs e)
        {
            if (draggingcode)
            {
                // Get the current mouse position
                Point mousePos = e.GetPosition(null);
                // Only the size of each component matters below, so the direction of the vector
                // does not matter.
                Vector diff = _startPoint - mousePos;

                // A drag starts once X or Y exceeds the system drag distance.
                if (e.LeftButton == MouseButtonState.Pressed &&
                    ((Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance) ||
                    (Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)))
                {
                    // Get the dragged listbox
                    ListBox listbox = sender as ListBox;
                    // The drag carries the currently selected item, not necessarily the item under
                    // the pointer.
                    if (listbox.SelectedIndex >= 0)
                    {
                        object draggeditem = listResultCodes.Items[listbox.SelectedIndex];
                        if (draggeditem != null)
                        {
                            // The "drag_item" format name must match the one checked in DragEnter
                            // and Drop; DoDragDrop returns only after the drop or a cancel.
                            DataObject dragData = new DataObject("drag_item", draggeditem);
                            DragDrop.DoDragDrop(listbox, dragData, DragDropEffects.Move);
                        }
                    }
                }
            }
        }
    }

}
