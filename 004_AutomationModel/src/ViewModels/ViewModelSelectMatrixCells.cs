/*
 * Backs a window for choosing locations on a matrix or on lead-frame slots, drawn on a
 * MatrixSelectionCanvas and kept in RunStorage. Each constructor builds the canvas and its row and
 * column labels and subscribes to its selection and mouse events. Where storage exists, it also
 * fetches a manual and a random pool and restores saved manual picks onto the canvas. AllowOK
 * compares the selected count with NumberOfSlots, and Randomise fills the canvas from the random
 * pool. After closing, the caller saves manual picks or, when ClosedWithOk is set, reads or stores
 * the selection.
 */
using AutomationModel.Entries;
using AutomationModel.Matrices;
using AutomationModel.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using WELRORA.UtilsManaged45;

namespace AutomationModel.ViewModels
{
    public class ViewModelSelectMatrixCells : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// Locations picked by the last Randomise call; SaveSelectionInStorage leaves these out of
        /// the manual storage.
        /// </summary>
        private readonly List<string> _randomLocations = new List<string>();
        /// <summary>
        /// Both pools stay null when the matrix constructor gets a selectableCells list; the
        /// null-guarded methods then do nothing, and Randomise needs the random pool to exist.
        /// </summary>
        private NestedMatrixStorage _nestedMatrixStorageManual;
        private NestedMatrixStorage _nestedMatrixStorageRandom;

        private string _windowTitle;
        private bool _showSetNrOfLeadframeSlots;
        private MatrixSelectionCanvas _matrixSelectionCanvas;
        private string _currentHoverLocation;
        private bool _allowRandomise;
        private int _numberOfElements;
        private bool _allowOK;

        public string WindowTitle
        {
            get => _windowTitle;
            set
            {
                _windowTitle = value;
                OnPropertyChanged(nameof(WindowTitle));
            }
        }

        public bool ShowSetNrOfLeadframeSlots
        {
            get => _showSetNrOfLeadframeSlots;
            set
            {
                _showSetNrOfLeadframeSlots = value;
                OnPropertyChanged(nameof(ShowSetNrOfLeadframeSlots));
            }
        }

        public MatrixSelectionCanvas MatrixSelectionCanvas
        {
            get => _matrixSelectionCanvas;
            set
            {
                _matrixSelectionCanvas = value;
                OnPropertyChanged(nameof(MatrixSelectionCanvas));
            }
        }

        public IEnumerable<string> RowNumbers { get; private set; }
        public IEnumerable<string> ColumnNumbers { get; private set; }

        // used to show the "current" row and col in the UI via binding!
        public string CurrentHoverLocation
        {
            get => _currentHoverLocation;
            set
            {
                _currentHoverLocation = value;
                OnPropertyChanged(nameof(CurrentHoverLocation));
            }
        }

        public bool AllowRandomise
        {
            get => _allowRandomise;
            set
            {
                _allowRandomise = value;
                OnPropertyChanged(nameof(AllowRandomise));
            }
        }

        public int NumberOfSlots
        {
            get => _numberOfElements;
            set
            {
                _numberOfElements = value;
                // Setting the required count recomputes AllowOK at once; this reads the canvas, so
                // it is set after construction.
                UpdateAllowOK();
            }
        }

        public bool AllowOK
        {
            get => _allowOK;
            set
            {
                _allowOK = value;
                OnPropertyChanged(nameof(AllowOK));
            }
        }

        public bool ClosedWithOk { get; set; }

        /// <summary>
        /// Picks numberToSelect locations from the random pool, clamped between 0 and the number of
        /// selectable ones, and replaces the canvas selection with them. Whenever the pool is found
        /// empty, it is refilled with all selectable locations except those already picked in this
        /// call. Example: asking for 20 with 8 selectable picks 8.
        /// </summary>
        public void Randomise(int numberToSelect)
        {
            var selectableLocations = MatrixSelectionCanvas.GetAllSelectableLocations();
            _randomLocations.Clear();
            numberToSelect = Math.Max(0, Math.Min(numberToSelect, selectableLocations.Count));
            for (int i = 0; i < numberToSelect; i++)
            {
                if (_nestedMatrixStorageRandom.Locations.Count == 0)
                {
                    _nestedMatrixStorageRandom.Locations.AddRange(selectableLocations);
                    _nestedMatrixStorageRandom.Locations.RemoveAll(l => _randomLocations.Contains(l));
                }
                _randomLocations.Add(_nestedMatrixStorageRandom.ShuffleStorage());
            }
            MatrixSelectionCanvas.SetSelectedLocationStrings(_randomLocations);
        }

        public ViewModelSelectMatrixCells(MatrixEntry matrixEntry, IEnumerable<string> selectableCells = null, string selectedCell = null)
        {
            var location = string.IsNullOrWhiteSpace(matrixEntry.Description) ? matrixEntry.Name : matrixEntry.Description;
            WindowTitle = $"Select Matrix cells for {location}";
            // Storage is used only when no selectableCells list is given.
            if (selectableCells == null)
            {
                InitialiseMatrixStorage(matrixEntry.GetRunStorage(), matrixEntry.Name);
            }
            var colPitch = matrixEntry.ColumnPitch < 0d ? -1 : 1;
            var rowPitch = matrixEntry.RowPitch < 0d ? -1 : 1;
            // A negative pitch mirrors the canvas on that axis through a scale of -1; the labels
            // below run from 1 to the matrix size.
            MatrixSelectionCanvas = new MatrixSelectionCanvas(matrixEntry) { LayoutTransform = new ScaleTransform(colPitch, rowPitch) };
            MatrixSelectionCanvas.LocationSelected += MatrixSelectionCanvas_LocationSelected;
            RowNumbers = Enumerable.Range(1, matrixEntry.Rows).Select(r => $"{r}");
            ColumnNumbers = Enumerable.Range(1, matrixEntry.Columns).Select(c => $"{c}");
            InitialiseCanvas(selectableCells, selectedCell);
        }

        public ViewModelSelectMatrixCells(RunStorage runStorage, int slots)
            : this(runStorage)
        {
            MatrixSelectionCanvas = new MatrixSelectionCanvas(slots, Resources.Leadframe);
            MatrixSelectionCanvas.LocationSelected += MatrixSelectionCanvas_LocationSelected;
            // Slot labels count down from the top: with 3 slots the rows read 3, 2, 1, in a single
            // column.
            RowNumbers = Enumerable.Range(0, slots).Select(r => $"{slots - r}");
            ColumnNumbers = new List<string> { "1" };
            InitialiseCanvas();
        }

        public ViewModelSelectMatrixCells(AutomationContainerWithNameAndDescription leadframeEntry, int slots)
            : this(leadframeEntry.GetRunStorage())
        {
            // Same as the slot constructor, except the canvas is built from the lead-frame entry.
            MatrixSelectionCanvas = new MatrixSelectionCanvas(leadframeEntry, slots, Resources.Leadframe);
            MatrixSelectionCanvas.LocationSelected += MatrixSelectionCanvas_LocationSelected;
            RowNumbers = Enumerable.Range(0, slots).Select(r => $"{slots - r}");
            ColumnNumbers = new List<string> { "1" };
            InitialiseCanvas();
        }

        private ViewModelSelectMatrixCells(RunStorage runStorage)
        {
            // Shared start for both slot constructors: the title and the storage pools are named
            // after the lead-frame resource.
            WindowTitle = "Select lead frame slots";
            InitialiseMatrixStorage(runStorage, Resources.Leadframe);
        }

        private void MatrixSelectionCanvas_LocationSelected(object sender, EventArgs e)
        {
            UpdateAllowOK();
        }

        private void UpdateAllowOK()
        {
            // A count of zero or less accepts any selection; otherwise the count must match
            // exactly. Example: NumberOfSlots 4 with 3 selected keeps OK disabled.
            AllowOK = NumberOfSlots <= 0 || MatrixSelectionCanvas.GetSelectedLocationStrings().Count == NumberOfSlots;
        }

        public void SaveSelectionInStorage()
        {
            // Adds selected locations that neither came from the last Randomise nor are stored
            // yet; nothing is removed, so earlier manual picks stay.
            if (_nestedMatrixStorageManual != null)
            {
                // we should add only the locations that are not part of the detected locations (_randomLocations)
                // we should add the locations that are new (not part already of the nested matrix storage)
                var selectableLocations =
                    MatrixSelectionCanvas
                    .GetSelectedLocationStrings()
                    .Where(l => !_randomLocations.Contains(l))
                    .ToList();
                foreach (var location in selectableLocations)
                {
                    if (!_nestedMatrixStorageManual.Locations.Contains(location))
                    {
                        _nestedMatrixStorageManual.Locations.Add(location);
                    }
                }
            }
        }

        public void ResetSelectionInStorage()
        {
            // Clears both the stored manual picks and the canvas selection; does nothing without
            // storage.
            if (_nestedMatrixStorageManual != null)
            {
                _nestedMatrixStorageManual.Locations.Clear();
                MatrixSelectionCanvas.SetSelectedLocationStrings(new List<string>());
            }
        }

        public void StoreLocationsInSubmatrices()
        {
            // Locations reach the submatrices only after the window closed with OK.
            if (ClosedWithOk)
            {
                MatrixSelectionCanvas.StoreLocationsInSubmatrices(0);
            }
        }

        public List<string> GetSelectedLocationStrings()
        {
            var result = new List<string>();
            // Without OK an empty list is returned rather than the canvas selection.
            if (ClosedWithOk)
            {
                result.AddRange(MatrixSelectionCanvas.GetSelectedLocationStrings());
            }
            return result;
        }

        private void MatrixSelectionCanvas_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            CurrentHoverLocation = MatrixSelectionCanvas.CurrentHoverLocation;
        }

        private void InitialiseCanvas(IEnumerable<string> selectableCells = null, string selectedCell = null)
        {
            MatrixSelectionCanvas.Initialise(selectableCells, selectedCell);
            if (_nestedMatrixStorageManual != null)
            {
                // Restores previously saved manual picks onto the canvas once it is initialised.
                MatrixSelectionCanvas.SetSelectedLocationStrings(_nestedMatrixStorageManual.Locations);
            }
            MatrixSelectionCanvas.MouseMove += MatrixSelectionCanvas_MouseMove;
        }

        private void InitialiseMatrixStorage(RunStorage runStorage, string name)
        {
            // The two pools are kept apart in the run storage by the Manual and Random suffixes on
            // the name.
            _nestedMatrixStorageManual = runStorage.GetStorageForNestedMatrices($"{name}|Manual");
            _nestedMatrixStorageRandom = runStorage.GetStorageForNestedMatrices($"{name}|Random");
        }
    }
}
