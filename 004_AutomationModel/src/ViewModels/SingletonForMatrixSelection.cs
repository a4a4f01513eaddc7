/*
 * Keeps one shared selection state for a matrix selector view model: slot and cell selection
 * counts, their expected totals, and whether every selectable slot or cell is chosen. A caller
 * first hands the selector to SetViewModel, which also zeroes both counts. SelectCell then handles
 * a clicked item in one of three ways: as a slot, by spreading its selection over a row, column or
 * whole matrix, or by only tracing it. It then recounts selections from the selector. The slot
 * command passes a clicked slot straight to the selector without recounting.
 */
using System;
using System.Linq;
using System.Windows.Input;
using AutomationModel.Helpers;
using AutomationModel.Models;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.ViewModels
{
    /// <inheritdoc />
    public sealed class SingletonForMatrixSelection : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// Set by SetViewModel. SelectCell dereferences it after its branches, so calling
        /// SelectCell before SetViewModel throws a NullReferenceException.
        /// </summary>
        private ViewModelMatrixSelector _matrixSelector;
        private SlotModel _selectedCellForSlots;
        private int _countSelectedSlots;
        private int _numberOfSelectableSlots;
        private int _numberOfSelectableCells;
        private int _numberOfLeadframesInMagazine;
        private int _countSelectedCells;
        private bool _checkSlotSelectionComplete;
        private bool _checkCellSelectionComplete;

        /// <summary>
        /// Raises a notification on every set, even when the same slot is assigned again.
        /// </summary>
        public SlotModel SelectedCellForSlots
        {
            get { return _selectedCellForSlots; }
            set
            {
                _selectedCellForSlots = value;
                OnPropertyChanged();
            }
        }

        public int CountSelectedSlots
        {
            get => _countSelectedSlots;
            set
            {
                if (_countSelectedSlots != value)
                {
                    _countSelectedSlots = value;
                    OnPropertyChanged();
                    // SlotSelectionComplete is computed, so it must be announced whenever either
                    // of its inputs changes, and NumberOfSelectableSlots does the same.
                    OnPropertyChanged(nameof(SlotSelectionComplete));
                }
            }
        }

        public int NumberOfSelectableSlots
        {
            get => _numberOfSelectableSlots;
            set
            {
                if (_numberOfSelectableSlots != value)
                {
                    _numberOfSelectableSlots = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(SlotSelectionComplete));
                }
            }
        }

        public int NumberOfSelectableCells
        {
            get => _numberOfSelectableCells;
            set
            {
                if (_numberOfSelectableCells != value)
                {
                    _numberOfSelectableCells = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(CellSelectionComplete));
                }
            }
        }

        public int NumberOfLeadframesInMagazine
        {
            get => _numberOfLeadframesInMagazine;
            set
            {
                if (_numberOfLeadframesInMagazine != value)
                {
                    _numberOfLeadframesInMagazine = value;
                    // No derived property reads this value, so only its own notification is
                    // raised.
                    OnPropertyChanged();
                }
            }
        }

        public int CountSelectedCells
        {
            get => _countSelectedCells;
            set
            {
                if (_countSelectedCells != value)
                {
                    _countSelectedCells = value;
                    OnPropertyChanged();
                    // CellSelectionComplete depends on this count, so its notification is raised
                    // here. NumberOfSelectableCells raises it as well.
                    OnPropertyChanged(nameof(CellSelectionComplete));
                }
            }
        }

        /// <summary>
        /// Plain stored flag; of the two Check flags, SelectCell reads only
        /// CheckCellSelectionComplete.
        /// </summary>
        public bool CheckSlotSelectionComplete
        {
            get => _checkSlotSelectionComplete;
            set
            {
                if (_checkSlotSelectionComplete != value)
                {
                    _checkSlotSelectionComplete = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool CheckCellSelectionComplete
        {
            get => _checkCellSelectionComplete;
            set
            {
                if (_checkCellSelectionComplete != value)
                {
                    _checkCellSelectionComplete = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Requires an exact match: 4 selected of 4 selectable gives true, 3 of 4 gives false, and
        /// 0 of 0 also gives true.
        /// </summary>
        public bool SlotSelectionComplete => CountSelectedSlots == NumberOfSelectableSlots;

        public bool CellSelectionComplete => CountSelectedCells == NumberOfSelectableCells;

        public SingletonForMatrixSelection()
        {
            SelectSlotButtonClickedCommand = new DelegateCommand(SelectSlotButtonClicked(),
                "SingletonForMatrixSelection.SelectSlotButtonClicked", true);
        }

        /// <summary>
        /// Shared instance, created once through the property initializer.
        /// </summary>
        public static SingletonForMatrixSelection Instance { get; } = new SingletonForMatrixSelection();

        public void SetViewModel(ViewModelMatrixSelector matrixSelector)
        {
            _matrixSelector = matrixSelector;

            // Counts from a previous selector are cleared so that the completion properties are
            // recomputed for the new one; the expected totals are kept.
            CountSelectedCells = 0;
            CountSelectedSlots = 0;
        }

        public void SelectCell(SlotModel cell)
        {
            // Yields null when there is no selector, no slot matrix or an empty slot list, which
            // skips the slot branch.
            var matrixName = _matrixSelector?.Slots?.Matrix?.FirstOrDefault()?.MatrixName;

            if (matrixName != null && cell != null && cell.MatrixName == matrixName)
            {
                SelectedCellForSlots = cell;

                _matrixSelector.SlotSelected(cell);

                if (_matrixSelector.Slots != null)
                {
                    // This count includes disabled slots; the recount at the end of the method
                    // replaces it with the enabled and selected slots only.
                    var slotSelectedCount = _matrixSelector.Slots.Matrix?.Count(s => s.IsSelected);

                    if (slotSelectedCount != null)
                    {
                        CountSelectedSlots = (int)slotSelectedCount;
                    }
                }
            }
            else if (cell is CellModel cellModel && _matrixSelector != null && !_matrixSelector.CellSelectionModeEnabled)
            {
                // Reached for a CellModel outside the slot matrix while per-cell mode is off. The
                // clicked cell's new IsSelected is copied to matching enabled items, with row mode
                // checked before column mode and column mode before all mode.
                var matrix = cellModel.Parent;
                if (matrix != null)
                {
                    if (_matrixSelector.RowSelectionModeEnabled)
                    {
                        // Row matching compares every item's Row, while the column filter below
                        // also requires each item to be a CellModel.
                        var items = matrix.Matrix.FindAll(c => c.Row == cell.Row);
                        if (items != null)
                        {
                            foreach (var item in items)
                            {
                                // Disabled items keep their current state in every mode.
                                if (item.IsEnabled)
                                {
                                    item.IsSelected = cell.IsSelected;
                                }
                            }
                        }
                    }
                    else if (_matrixSelector.ColSelectionModeEnabled)
                    {
                        var items = matrix.Matrix.FindAll(c => c is CellModel s && s.Col == cellModel.Col);
                        if (items != null)
                        {
                            foreach (var item in items)
                            {
                                if (item.IsEnabled)
                                {
                                    item.IsSelected = cell.IsSelected;
                                }
                            }
                        }
                    }
                    else if (_matrixSelector.AllSelectionModeEnabled)
                    {
                        if (matrix.Matrix.Count > 0)
                        {
                            foreach (var item in matrix.Matrix)
                            {
                                if (item.IsEnabled)
                                {
                                    item.IsSelected = cell.IsSelected;
                                }
                            }
                        }
                    }
                }
            }
            else if (cell != null)
            {
                // Any other item only goes to the trace output, and only while
                // CheckCellSelectionComplete is false; no selection changes.
                var slot = cell;
                if (!CheckCellSelectionComplete)
                {
                    System.Diagnostics.Trace.WriteLine(slot);
                }
            }

            // Counts are rebuilt after every branch, so they reflect any selections changed above.
            if (_matrixSelector.Slots != null)
            {
                var count = _matrixSelector.Slots.Matrix.Count(s => s.IsEnabled && s.IsSelected);
                CountSelectedSlots = count;

                var items = MatrixSelectorHelpers.GetSlotMatrixItems(_matrixSelector.Slots, null);
                var countSelected = items?.Count(c => c.IsSelected && c.IsEnabled);
                // A null result from the helper leaves the previous CountSelectedCells in place.
                if (countSelected != null)
                {
                    CountSelectedCells = (int)countSelected;
                }
            }
            else
            {
                // Without a slot matrix, cells are counted from NestedMatrix and
                // CountSelectedSlots is left as it was.
                var items = MatrixSelectorHelpers.GetMatrixItems(_matrixSelector.NestedMatrix, null);
                var countSelected = items?.Count(c => c.IsSelected && c.IsEnabled);
                if (countSelected != null)
                {
                    CountSelectedCells = (int)countSelected;
                }
            }
        }

        #region Commands

        public ICommand SelectSlotButtonClickedCommand { get; private set; }

        /// <summary>
        /// Parameters that are not a SlotModel are ignored, and unlike SelectCell this path does
        /// not update any counts.
        /// </summary>
        private Action<object> SelectSlotButtonClicked()
        {
            return x =>
            {
                if (x is SlotModel slot)
                {
                    SelectedCellForSlots = slot;
                    _matrixSelector.SlotSelected(slot);
                }
            };
        }

        #endregion
    }
}
