/*
 * Drives a dialog where the user picks lead-frame slots and cells of nested matrices inside them,
 * then writes the picks back to the entries on OK. SetupLeadframeEntry or SetupMatrix builds a
 * tree of MatrixCellModel and CellModel nodes and disables locations outside a fixed row or
 * column. It also publishes slot and cell limits to SingletonForMatrixSelection, which the
 * constructor has already pointed at this instance. Choosing a slot swaps the shown NestedMatrix,
 * and the randomize and reset commands act on that matrix's items. OK walks the tree from its root
 * through selected nodes in SelectionPriority order and adds slot numbers and MatrixLocation
 * values to the entries kept in _matrixElementEntries. It then sets Confirmed and closes the
 * window.
 */
using AutomationModel.Entries;
using AutomationModel.Helpers;
using AutomationModel.Matrices;
using AutomationModel.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.ViewModels
{
    public class ViewModelMatrixSelector : ViewModelBase
    {
        /// <summary>
        /// Cell mode starts on; the four mode flags are only stored and announced in this class.
        /// </summary>
        private bool _cellSelectionModeEnabled = true;
        private bool _confirmed;
        /// <summary>
        /// Upper bound on how many cells one Randomize click selects; defaults to 10.
        /// </summary>
        private int _nrOfCelssForRandomize = 10;
        private string _title;

        private RunStorage runMatrixStorage;

        /// <summary>
        /// Pairs each matrix entry with the element entry that places it, so UpdateLocations can
        /// find by matrix name where a selected cell must be recorded. SetupLeadframeEntry clears
        /// it first, while SetupMatrix and GetMatrixCellModelFromSubMatrices append to it.
        /// </summary>
        private readonly List<(MatrixEntry matrixEntry, MatrixElementEntry matrix)> _matrixElementEntries = new List<(MatrixEntry matrixEntry, MatrixElementEntry matrix)>();
        /// <summary>
        /// Receives the chosen slot numbers in UpdateLocations; only SetupLeadframeEntry sets it.
        /// </summary>
        private SetLeadframeEntry _setLeadFrameEntry;
        private SlotModel _selectedCellForSlots;
        private bool _allSelectionModeEnabled;
        private bool _colSelectionModeEnabled;
        private bool _rowSelectionModeEnabled;
        private MatrixCellModel _nestedMatrix;
        private MatrixCellModel _slots;


        public SlotModel SelectedCellForSlots
        {
            get => _selectedCellForSlots;
            set
            {
                _selectedCellForSlots = value;
                OnPropertyChanged(nameof(SelectedCellForSlots));
                // Only a slot that carries its own matrix replaces the shown nested matrix;
                // picking any other item leaves the previous nested matrix on screen.
                if (_selectedCellForSlots is MatrixCellModel nestedMatrix && nestedMatrix.Matrix != null)
                {
                    NestedMatrix = nestedMatrix;
                }
                // EnableMatrixSelection is derived from the selected slot, so its change has to be
                // raised here as well.
                OnPropertyChanged(nameof(EnableMatrixSelection));
            }
        }

        public bool AllSelectionModeEnabled
        {
            get => _allSelectionModeEnabled;
            set
            {
                if (_allSelectionModeEnabled != value)
                {
                    _allSelectionModeEnabled = value;
                    OnPropertyChanged(nameof(AllSelectionModeEnabled));
                }
            }
        }

        public bool CellSelectionModeEnabled
        {
            get => _cellSelectionModeEnabled;
            set
            {
                if (_cellSelectionModeEnabled != value)
                {
                    _cellSelectionModeEnabled = value;
                    OnPropertyChanged(nameof(CellSelectionModeEnabled));
                }
            }
        }

        public bool ColSelectionModeEnabled
        {
            get => _colSelectionModeEnabled;
            set
            {
                if (_colSelectionModeEnabled != value)
                {
                    _colSelectionModeEnabled = value;
                    OnPropertyChanged(nameof(ColSelectionModeEnabled));
                }
            }
        }

        public bool Confirmed
        {
            get => _confirmed;
            set
            {
                if (_confirmed != value)
                {
                    _confirmed = value;
                    OnPropertyChanged(nameof(Confirmed));
                }
            }
        }

        /// <summary>
        /// With no slot chosen, selection is allowed only in plain matrix mode, where no slot
        /// column exists. Once a slot is chosen, that slot's own selected state decides, so cells
        /// can be picked only inside a selected slot.
        /// </summary>
        public bool EnableMatrixSelection => SelectedCellForSlots == null ? Slots == null : SelectedCellForSlots.IsSelected;

        public bool RowSelectionModeEnabled
        {
            get => _rowSelectionModeEnabled;
            set
            {
                if (_rowSelectionModeEnabled != value)
                {
                    _rowSelectionModeEnabled = value;
                    OnPropertyChanged(nameof(RowSelectionModeEnabled));
                }
            }
        }

        public int NrOfCellsForRandomize
        {
            get => _nrOfCelssForRandomize;
            set
            {
                if (_nrOfCelssForRandomize != value)
                {
                    _nrOfCelssForRandomize = value;
                    OnPropertyChanged(nameof(NrOfCellsForRandomize));
                }
            }
        }

        public MatrixCellModel NestedMatrix
        {
            get => _nestedMatrix;
            set
            {
                _nestedMatrix = value;
                OnPropertyChanged(nameof(NestedMatrix));
            }
        }


        /// <summary>
        /// Width of the slot column: 200 when a slot matrix exists, otherwise 0 to collapse it. The
        /// Slots setter raises its change.
        /// </summary>
        public int SlotGridWidth => Slots != null ? 200 : 0;

        public MatrixCellModel Slots
        {
            get => _slots;
            set
            {
                _slots = value;
                OnPropertyChanged(nameof(Slots));
                OnPropertyChanged(nameof(SlotGridWidth));
            }
        }

        public List<SlotModel> AllCellItems { get; private set; }

        public string Title
        {
            get => _title;
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }

        public System.Windows.Input.ICommand CancelButtonClickedCommand { get; private set; }

        public System.Windows.Input.ICommand OKButtonClickedCommand { get; private set; }

        public System.Windows.Input.ICommand RandomizeButtonClickedCommand { get; private set; }
        public System.Windows.Input.ICommand ResetButtonClickedCommand { get; private set; }

        public ViewModelMatrixSelector()
        {
            InitCommands();
            // Registers this instance with the shared selection singleton, which the setup methods
            // later fill with slot and cell limits.
            SingletonForMatrixSelection.Instance.SetViewModel(this);
        }

        public override void InitCommands()
        {
            // Cancel and OK handlers are factories: they are called here, and the returned
            // Action<object> receives the command parameter and closes it when it is a Window.
            // Randomize and Reset take no parameter and are passed as method groups.
            CancelButtonClickedCommand = new DelegateCommand(CancelButtonClicked(), $"{nameof(ViewModelMatrixSelector)}.{nameof(CancelButtonClicked)}", true);
            OKButtonClickedCommand = new DelegateCommand(OKButtonClicked(), $"{nameof(ViewModelMatrixSelector)}.{nameof(OKButtonClicked)}", true);
            RandomizeButtonClickedCommand = new RelayCommand(RandomizeButtonClicked, $"{nameof(ViewModelMatrixSelector)}.{nameof(RandomizeButtonClicked)}", true);
            ResetButtonClickedCommand = new RelayCommand(ResetButtonClicked, $"{nameof(ViewModelMatrixSelector)}.{nameof(ResetButtonClicked)}", true);
        }

        /// <summary>
        /// Builds a slot column with numberOfLeadframesInMagazine rows and publishes the selection
        /// limits. When either entry is null, only _matrixElementEntries is cleared. Remote slots,
        /// when given, fix which slots are used.
        /// </summary>
        public void SetupLeadframeEntry(SetLeadframeEntry setLeadFrameEntry, UseLeadframeEntry useLeadframeEntry, int numberOfLeadframesInMagazine, List<int> remotelySelectedSlots)
        {
            _matrixElementEntries.Clear();
            if (setLeadFrameEntry != null && useLeadframeEntry != null)
            {
                Title = Resources.ViewWindowMatrixSelectionTitleLeadFrame + " - [" + (setLeadFrameEntry.Description ?? setLeadFrameEntry.Name) + "]";

                var remotelySelectable = remotelySelectedSlots != null && remotelySelectedSlots.Count > 0;
                // Remote slots set the slot quota when present; otherwise the entry's
                // NumberOfSlots does.
                var numberOfSelectableSlots = remotelySelectedSlots != null && remotelySelectedSlots.Count > 0 ? remotelySelectedSlots.Count : useLeadframeEntry.NumberOfSlots;
                // maxUnits is the cell cap: MaxNrOfUnitsToTest applies only when enforcement is
                // on, and int.MaxValue counts as no cap (0). Example: enforced with 25 gives 25;
                // enforced with int.MaxValue gives 0, as does enforcement off.
                var maxUnits = useLeadframeEntry.EnforceMaxNrOfUnitsToTest ? useLeadframeEntry.MaxNrOfUnitsToTest : 0;//Number of cells that we are allowed to select
                maxUnits = maxUnits == int.MaxValue ? 0 : maxUnits;

                _setLeadFrameEntry = setLeadFrameEntry;
                runMatrixStorage = setLeadFrameEntry.GetRunStorage();
                var submatrixElements = setLeadFrameEntry.GetSubmatrixElements();
                // A Row or Column of -2 marks submatrices whose locations are chosen in this
                // dialog; only those get a nested level under each slot.
                var matrixElementsWithSelectDuringRun = submatrixElements?.FindAll(e => e.Row == -2 || e.Column == -2);

                if (matrixElementsWithSelectDuringRun != null && matrixElementsWithSelectDuringRun.Count > 0)
                {
                    // Builds the nested chain from those submatrices and records them for
                    // UpdateLocations.
                    var lastMatrixCell = GetMatrixCellModelFromSubMatrices(matrixElementsWithSelectDuringRun);

                    var slotMatrix = new MatrixCellModel
                    {
                        MatrixName = "Slots",
                    };

                    // Each slot row is filled as a MatrixCellModel, with the nested chain passed
                    // as the last argument.
                    slotMatrix.FillMatrixSlots(numberOfLeadframesInMagazine, typeof(MatrixCellModel), lastMatrixCell);
                    slotMatrix.IsSlotSelector = true;
                    Slots = slotMatrix;

                    // With remote slots, every slot is first cleared and disabled, then the remote
                    // ones are reselected but stay disabled. The user can then neither add nor
                    // drop slots, and Reset leaves them alone.
                    if (remotelySelectedSlots != null && remotelySelectedSlots.Any())
                    {
                        foreach (var slot in Slots.Matrix)
                        {
                            slot.IsSelected = false;
                            slot.IsEnabled = false;
                        }

                        foreach (var selectedSlot in remotelySelectedSlots)
                        {
                            // Slot numbers count rows from the far end: with 10 leadframes, slot 3
                            // is row 7. Numbers with no matching row are ignored; UpdateLocations
                            // applies the inverse mapping.
                            var slot = Slots.Matrix.Find(s => s.Row == numberOfLeadframesInMagazine - selectedSlot);
                            if (slot != null)
                            {
                                slot.IsSelected = true;
                            }
                        }
                    }
                    // Shows the first slot's matrix at start, or null when the slot matrix is
                    // empty.
                    NestedMatrix = slotMatrix.Matrix?.FirstOrDefault() as MatrixCellModel;
                }
                else
                {
                    var slotMatrix = new MatrixCellModel
                    {
                        MatrixName = setLeadFrameEntry.Name
                    };
                    slotMatrix.FillMatrixSlots(numberOfLeadframesInMagazine, typeof(MatrixCellModel), null);
                    slotMatrix.IsSlotSelector = true;
                    Slots = slotMatrix;
                    // No nested cells exist in this case, so the cell cap is dropped and
                    // CheckCellSelectionComplete ends up false.
                    maxUnits = 0;
                }

                AllCellItems = MatrixSelectorHelpers.GetSlotMatrixItems(Slots, null);
                SingletonForMatrixSelection.Instance.NumberOfLeadframesInMagazine = numberOfLeadframesInMagazine;
                // Slot completeness is checked only when the user picks the slots and a positive
                // quota exists; with remote slots the choice is already fixed.
                SingletonForMatrixSelection.Instance.CheckSlotSelectionComplete = !remotelySelectable && numberOfSelectableSlots > 0;
                SingletonForMatrixSelection.Instance.CheckCellSelectionComplete = maxUnits > 0;
                SingletonForMatrixSelection.Instance.NumberOfSelectableSlots = numberOfSelectableSlots;
                SingletonForMatrixSelection.Instance.NumberOfSelectableCells = maxUnits;
            }
        }

        /// <summary>
        /// Builds the cell grid for one matrix element, with a nested chain under each cell when
        /// the matrix has submatrices marked -2. It resets the slot values in the singleton, since
        /// no slot column exists here. A null element or matrix leaves everything unchanged.
        /// </summary>
        public void SetupMatrix(MatrixElementEntry matrixElementEntry)
        {
            if (matrixElementEntry != null)
            {
                var matrixEntry = matrixElementEntry.Matrix;
                if (matrixEntry != null)
                {
                    Title = Resources.ViewWindowMatrixSelectionTitleMatrix + " -[" + (matrixElementEntry.Description ?? matrixElementEntry.Name) + "]";
                    bool invertRow = false;
                    bool invertCol = false;
                    // A negative pitch flips the corresponding axis of the grid.
                    if (matrixEntry.RowPitch < 0d)
                    {
                        invertRow = true;
                    }
                    if (matrixEntry.ColumnPitch < 0d)
                    {
                        invertCol = true;
                    }
                    runMatrixStorage = matrixEntry.GetRunStorage();
                    // Unlike the lead-frame case, disabled submatrices are skipped, and none are
                    // taken when the parent matrix itself is disabled.
                    var matrixElementsWithSelectDuringRun = matrixEntry.GetSubmatrixElements()?.FindAll(e => !e.IsDisabled && !matrixElementEntry.Matrix.IsDisabled && (e.Row == -2 || e.Column == -2));

                    _matrixElementEntries.Add((matrixElementEntry.Matrix, matrixElementEntry));

                    if (matrixElementsWithSelectDuringRun != null && matrixElementsWithSelectDuringRun.Count > 0)
                    {
                        var lastMatrixCell = GetMatrixCellModelFromSubMatrices(matrixElementsWithSelectDuringRun);

                        var cellMatrix = new MatrixCellModel
                        {
                            MatrixName = matrixEntry.Name
                        };
                        cellMatrix.FillMatrixCells(matrixEntry.NrRows, matrixEntry.NrColumns, invertRow, invertCol, typeof(MatrixCellModel), lastMatrixCell);
                        // Restricts the grid to the element's fixed row or column, if it has one.
                        FilterLocations(cellMatrix, matrixElementEntry.Row, matrixElementEntry.Column);
                        NestedMatrix = cellMatrix;
                    }
                    else if (!matrixEntry.IsDisabled)
                    {
                        // Without marked submatrices, a disabled matrix gets no grid; NestedMatrix
                        // keeps whatever it held, and AllCellItems is read from that.
                        var cellMatrix = new MatrixCellModel
                        {
                            MatrixName = matrixEntry.Name
                        };
                        cellMatrix.FillMatrixCells(matrixEntry.NrRows, matrixEntry.NrColumns, invertRow, invertCol, typeof(CellModel), null);
                        FilterLocations(cellMatrix, matrixElementEntry.Row, matrixElementEntry.Column);
                        NestedMatrix = cellMatrix;
                    }

                    AllCellItems = MatrixSelectorHelpers.GetMatrixItems(NestedMatrix, null);
                    SingletonForMatrixSelection.Instance.NumberOfLeadframesInMagazine = 0;
                    SingletonForMatrixSelection.Instance.NumberOfSelectableSlots = 0;
                    SingletonForMatrixSelection.Instance.CheckSlotSelectionComplete = false;
                    SingletonForMatrixSelection.Instance.CheckCellSelectionComplete = false;
                }
            }
        }

        /// <summary>
        /// row and col are 1-based while model rows and columns are 0-based; any negative value,
        /// such as -2, means no restriction. Example: row 3 leaves only model row 2 enabled. The
        /// row filter hits every item, the column filter only CellModel items.
        /// </summary>
        private void FilterLocations(MatrixCellModel matrixCellModel, int row, int col)
        {
            if (row >= 0)
            {
                DisableLocations(matrixCellModel.Matrix.FindAll(m => m.Row != row - 1));
            }
            if (col >= 0)
            {
                DisableLocations(matrixCellModel.Matrix.FindAll(m => m is CellModel cell && cell.Col != col - 1));
            }
        }

        /// <summary>
        /// Disables leaf items only: a MatrixCellModel is not itself disabled but recursed into, so
        /// every cell below it is turned off.
        /// </summary>
        private void DisableLocations(List<SlotModel> locations)
        {
            foreach (var location in locations)
            {
                if (location is MatrixCellModel matrix)
                {
                    DisableLocations(matrix.Matrix);
                }
                else
                {
                    location.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Builds the nested models from the innermost submatrix outwards and returns the
        /// outermost. The last element becomes a plain CellModel grid, and each earlier one a
        /// MatrixCellModel grid filled with the model built so far as last argument. Example: for
        /// [A, B, C], C is a cell grid, B is filled with C, A with B, and A's model is returned.
        /// Each level is filtered by its own fixed row or column.
        /// </summary>
        private MatrixCellModel GetMatrixCellModelFromSubMatrices(List<MatrixElementEntry> matrixElementsWithSelectDuringRun)
        {
            MatrixCellModel lastMatrixCell = null;
            int lastIndex = matrixElementsWithSelectDuringRun.Count - 1;

            foreach (var submatrix in matrixElementsWithSelectDuringRun)
            {
                // Records every submatrix so UpdateLocations can look up its element entry by
                // name.
                _matrixElementEntries.Add((submatrix.Matrix, submatrix));
            }
            for (int i = lastIndex; i >= 0; i--)
            {
                var nestedMatrixElement = matrixElementsWithSelectDuringRun[i];
                // Negative offsets go into the two flag positions that SetupMatrix fills with the
                // row and column inversion.
                bool nesting = nestedMatrixElement.Matrix.OffsetX < 0d;
                bool meander = nestedMatrixElement.Matrix.OffsetY < 0d;

                if (lastMatrixCell == null)
                {
                    lastMatrixCell = new MatrixCellModel
                    {
                        MatrixName = nestedMatrixElement.Name,
                    };
                    if (i == lastIndex)
                        lastMatrixCell.FillMatrixCells(nestedMatrixElement.Matrix.NrRows, nestedMatrixElement.Matrix.NrColumns, nesting,
                            meander, typeof(CellModel), null);
                    else
                        lastMatrixCell.FillMatrixCells(nestedMatrixElement.Matrix.NrRows, nestedMatrixElement.Matrix.NrColumns, nesting,
                            meander, typeof(MatrixCellModel), null);
                }
                else
                {
                    var nestedMatrixModel = new MatrixCellModel
                    {
                        MatrixName = nestedMatrixElement.Name,
                    };
                    if (i == lastIndex)
                        nestedMatrixModel.FillMatrixCells(nestedMatrixElement.Matrix.NrRows, nestedMatrixElement.Matrix.NrColumns,
                            nesting, meander, typeof(CellModel), lastMatrixCell);
                    else
                        nestedMatrixModel.FillMatrixCells(nestedMatrixElement.Matrix.NrRows, nestedMatrixElement.Matrix.NrColumns,
                            nesting, meander, typeof(MatrixCellModel), lastMatrixCell);
                    lastMatrixCell = nestedMatrixModel;
                }
                FilterLocations(lastMatrixCell, nestedMatrixElement.Row, nestedMatrixElement.Column);
            }
            return lastMatrixCell;
        }

        public void SlotSelected(SlotModel slot)
        {
            // Goes through the property setter, which also swaps the shown nested matrix and
            // refreshes EnableMatrixSelection.
            SelectedCellForSlots = slot;
        }

        private (MatrixEntry matrixEntry, MatrixElementEntry matrix) GetMatrixTupleFromName(string matrixName)
        {
            // List.Find returns a default tuple with null members when no name matches, and
            // UpdateLocations then records nothing; with duplicate names the first pair wins.
            return _matrixElementEntries.Find(m => m.matrixEntry.Name == matrixName);
        }

        /// <summary>
        /// Recursively writes out the selection below one node. Only a selected MatrixCellModel is
        /// processed, and its counted children are handled in ascending SelectionPriority.
        /// </summary>
        private void UpdateLocations(SlotModel cell)
        {
            if (!cell.IsSelected) return;
            if (!(cell is MatrixCellModel subMatrix)) return;

            // In the slot column, selected slots count even when disabled, which keeps remotely
            // fixed slots. Inside a matrix, only cells both selected and enabled count, so
            // filtered-out cells are ignored.
            var subCells = subMatrix.Matrix.FindAll(c => subMatrix.IsSlotSelector && c.IsSelected || !subMatrix.IsSlotSelector && c.IsSelected && c.IsEnabled);
            if (subCells == null) return;
            var orderedSubCells = subCells.OrderBy(s => s.SelectionPriority);

            if (subMatrix.IsSlotSelector)
            {
                foreach (var subCell in orderedSubCells)
                {
                    // The row turns back into a slot number (10 leadframes, row 7 gives slot 3).
                    // The slot becomes the current active cell before recursing, so nested
                    // locations are added while it is current.
                    _setLeadFrameEntry.AddSelectedSlot(SingletonForMatrixSelection.Instance.NumberOfLeadframesInMagazine - subCell.Row);
                    _setLeadFrameEntry.SetCurrentActiveCell(0, subCell.Row);
                    UpdateLocations(subCell);
                }
            }
            else
            {
                var selectedItemData = GetMatrixTupleFromName(subMatrix.MatrixName);
                var selectedMatrix = selectedItemData.matrix;
                foreach (var subCell in orderedSubCells)
                {
                    if (selectedMatrix != null)
                    {
                        if (subCell is CellModel cellModel)
                        {
                            // A location is added under the parent's current cell and matrix
                            // postfix; this cell then becomes the matrix's active cell before the
                            // recursion visits any deeper levels.
                            selectedMatrix.AddMatrixLocation(selectedMatrix.GetParent().GetCurrentCellAndMatrixPostfix(), new MatrixLocation(cellModel.Col, cellModel.Row));
                            selectedItemData.matrixEntry.SetCurrentActiveCell(cellModel.Col, cellModel.Row);
                        }
                    }
                    UpdateLocations(subCell);
                }
            }            
        }
        private void MatrixSelectionConfirmed()
        {
            // The walk starts at the slot column when one exists, otherwise at the plain matrix;
            // the root itself must be selected for anything to be written.
            var root = Slots == null ? NestedMatrix : Slots;
            if (root != null)
            {
                UpdateLocations(root);
            }
        }

        private Action<object> CancelButtonClicked()
        {
            return x =>
            {
                // Cancel only closes the window; Confirmed stays false and nothing is written
                // back.
                if (x is Window w)
                {
                    w.Close();
                }
            };
        }

        private Action<object> OKButtonClicked()
        {
            return x =>
            {

                // Locations are written before Confirmed is set, so by the time Confirmed turns
                // true the entries already hold the selection.
                MatrixSelectionConfirmed();
                Confirmed = true;
                if (x is Window w)
                {
                    w.Close();
                }
            };
        }

        /// <summary>
        /// Adds up to NrOfCellsForRandomize random picks among the enabled, unselected items of the
        /// shown matrix and keeps existing selections. Nothing happens when selection is disabled
        /// or the cell cap is already reached, and the cap is rechecked after each pick. Example:
        /// 10 requested with 4 free items selects all 4.
        /// </summary>
        private void RandomizeButtonClicked()
        {
            if (!EnableMatrixSelection) return;
            var items = MatrixSelectorHelpers.GetMatrixItems(NestedMatrix, SelectedCellForSlots);
            if (items == null) { return; }

            if (SingletonForMatrixSelection.Instance.CheckCellSelectionComplete && SingletonForMatrixSelection.Instance.CellSelectionComplete)
            {
                return;
            }

            var selectableItems = items.FindAll(i => i.IsEnabled && !i.IsSelected);
            Utils.Shuffle(selectableItems);
            for (int i = 0; i < NrOfCellsForRandomize && i < selectableItems.Count; i++)
            {
                selectableItems[i].IsSelected = true;
                if (SingletonForMatrixSelection.Instance.CheckCellSelectionComplete && SingletonForMatrixSelection.Instance.CellSelectionComplete)
                {
                    break;
                }
            }
        }

        private void ResetButtonClicked()
        {
            // Clears only enabled items, so disabled selections such as remotely fixed slots or
            // filtered cells survive.
            var items = MatrixSelectorHelpers.GetMatrixItems(NestedMatrix, SelectedCellForSlots);
            if (items == null) return;
            foreach (var item in items)
            {
                if (item.IsEnabled)
                {
                    item.IsSelected = false;
                }
            }
        }
    }
}
