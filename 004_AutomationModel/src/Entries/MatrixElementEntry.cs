/*
 * Lets an automation run visit chosen cells of a matrix, found by this entry's Name, and repeat
 * the matrix's entries once per cell. Row and Column hold either a 1-based index or a mode code: 0
 * means all, -1 random, -2 select during run, -3 random in parent and -4 set remotely. The chosen
 * cells are kept per key taken from the parent's current cell, so an element inside a nested
 * matrix holds a separate list for each enclosing cell. GetNrOfRepeats and SetCurrentRepeatNr both
 * build that list through GetLocationsToTest and then step through it. SetRemoteControlledLocation
 * fills a separate remote list, which takes priority over local selection.
 */
using AutomationModel.Helpers;
using AutomationModel.Matrices;
using AutomationModel.Services;
using AutomationModel.ViewModels;
using AutomationModel.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.Entries
{
    /// <summary>
    /// Also acts as a repeating container: it reports a repeat count and a current repeat, but it
    /// holds no child entries of its own.
    /// </summary>
    [Serializable]
    public class MatrixElementEntry : AutomationEntry, IAmContainerReference, IHaveOffset, IShouldPrepareLocations
    {
        /// <summary>
        /// Remote cells keyed by the "name|x|y|" segments of the ancestors that came before this
        /// element's own segment in SetRemoteControlledLocation. The RemoteLocations getter looks
        /// them up with the parent's current postfix.
        /// </summary>
        private readonly Dictionary<string, List<MatrixLocation>> RemoteLocationsPerParentCell = new Dictionary<string, List<MatrixLocation>>();

        /// <summary>
        /// Locally chosen cells keyed by the parent's current postfix. Filled through the Locations
        /// setter and AddMatrixLocation, and emptied by ResetLocations.
        /// </summary>
        private readonly Dictionary<string, List<MatrixLocation>> LocationsPerParentCell = new Dictionary<string, List<MatrixLocation>>();

        /// <summary>
        /// Zero-based index into the location list for the current repeat. SetCurrentRepeatNr
        /// stores repeatNr - 1 here.
        /// </summary>
        private int _location;

        /// <summary>
        /// Defaults to 1, the first column in 1-based terms. Zero and negative values are the mode
        /// codes checked by ExecuteAll, Random and the other flags.
        /// </summary>
        private int _column = 1;

        private int _row = 1;

        /// <summary>
        /// Cached lazily by SetMatrix. It stays null while no matrix matches Name, so each later
        /// access tries to resolve it again.
        /// </summary>
        private MatrixEntry _matrix;

        /// <summary>
        /// Only set from outside. ShowMaxNrOfUnits depends on it.
        /// </summary>
        private bool _isDeepestNestedMatrix;

        private string _name;

        private bool _offsetMatrix;

        private bool _sequential;

        #region Public properties and events
        [XmlIgnore]
        public override string TypeName => Resources.Matrix_element;

        [XmlIgnore]
        public List<MatrixLocation> RemoteLocations
        {
            // Returns null only when no remote location was ever stored. If other keys exist but
            // not the current one, it returns a new empty list. Callers use null to mean "not
            // remote-controlled" and empty to mean "remote, but nothing for this cell".
            get
            {
                var postfix = GetParent().GetCurrentCellAndMatrixPostfix();
                // Example: the only key is "A|1|1|" and the current postfix is "A|2|1|", so the
                // result is an empty list that is not stored in the dictionary.
                return RemoteLocationsPerParentCell.ContainsKey(postfix)
                    ? RemoteLocationsPerParentCell[postfix]
                    : (RemoteLocationsPerParentCell.Keys.Count > 0 ? new List<MatrixLocation>() : null);
            }
        }

        [XmlIgnore]
        public List<MatrixLocation> Locations
        {
            // Uses the same null/empty rule as RemoteLocations. The empty list is not stored, so
            // adding to it has no lasting effect; assign through the setter instead.
            get
            {
                var postfix = GetParent().GetCurrentCellAndMatrixPostfix();
                return LocationsPerParentCell.ContainsKey(postfix)
                    ? LocationsPerParentCell[postfix]
                    : (LocationsPerParentCell.Keys.Count > 0 ? new List<MatrixLocation>() : null);
            }
            set
            {
                // Stores the value under the current parent key only, so lists kept for other
                // parent cells are left as they are.
                var postfix = GetParent().GetCurrentCellAndMatrixPostfix();
                LocationsPerParentCell[postfix] = value;
                // Raised on every assignment, including null and unchanged values.
                // SortMatrixLocations and GetLocationsToTest rely on this to announce new
                // selections.
                LocationsChanged?.Invoke(this, value);
            }
        }

        [XmlIgnore]
        public MatrixEntry Matrix
        {
            get
            {
                // Resolves on first access. If the name matches nothing, the getter returns null
                // and tries again next time.
                if (_matrix == null)
                {
                    SetMatrix();
                }

                return _matrix;
            }
        }

        /// <summary>
        /// Gets the description from the referenced matrix entry.
        /// Can also return <see langword="null"/>, but the return value has no use.
        /// </summary>
        [XmlIgnore]
        public string Description
        {
            get
            {
                if (_matrix == null)
                {
                    SetMatrix();
                }

                return _matrix?.Description;
            }
        }

        /// <summary>
        /// Gets the offset matrix from the referenced matrix entry.
        /// Returns <see langword="false"/> if no matrix is referenced.
        /// </summary>
        [XmlIgnore]
        public bool OffsetMatrixEnabled
        {
            get
            {
                if (_matrix == null)
                {
                    SetMatrix();

                    if (_matrix == null)
                    {
                        return false;
                    }
                }

                return _matrix.OffsetMatrix;
            }
        }

        /// <summary>
        /// Returns a value if all locations of the matrix's should be executed.
        /// </summary>
        [XmlIgnore]
        public bool ExecuteAll => Row == 0 && Column == 0;

        /// <summary>
        /// Returns a value if a random row/column of the matrix's should be executed.
        /// </summary>
        [XmlIgnore]
        public bool Random => Row == -1 || Column == -1;

        /// <summary>
        /// Returns a value if the row/column of the matrix should be selected during the run.
        /// </summary>
        [XmlIgnore]
        public bool SelectDuringRun => Row == -2 || Column == -2;

        /// <summary>
        /// Returns a value if the row/column of the matrix should be randomized within the parent matrix.
        /// </summary>
        [XmlIgnore]
        public bool RandomInParent => Row == -3 || Column == -3;

        /// <summary>
        /// Returns a value if the rows/columns of the matrix should be defined remotely.
        /// </summary>
        [XmlIgnore]
        public bool SetRemotely => Row == -4 || Column == -4;

        /// <summary>
        /// Null when no matrix matches Name.
        /// </summary>
        [XmlIgnore]
        public List<AutomationEntry> AutomationEntries => Matrix?.AutomationEntries;

        /// <summary>
        /// Columns and rows offer the same list, built fresh on every read.
        /// </summary>
        [XmlIgnore]
        public Dictionary<int, string> ColumnElementsItemsSource => GetRowColumnSelectors();

        [XmlIgnore]
        public Dictionary<int, string> RowElementsItemsSource => GetRowColumnSelectors();

        [XmlIgnore]
        public int MaxNrOfUnitsToTest
        {
            // Reads and writes go to the UseLeadframeEntry found by GetUseLeadframeEntry. Reads
            // return 0 when there is none.
            get => GetUseLeadframeEntry()?.MaxNrOfUnitsToTest ?? 0;
            set
            {
                // When there is no UseLeadframeEntry, the value is dropped, but the change
                // notification is still raised.
                var useLeadframeEntry = GetUseLeadframeEntry();
                if (useLeadframeEntry != null)
                {
                    useLeadframeEntry.MaxNrOfUnitsToTest = value;
                }

                OnPropertyChanged(nameof(MaxNrOfUnitsToTest));
            }
        }

        /// <summary>
        /// Shown only for a remote-controlled element that is the deepest nested matrix and that
        /// has a UseLeadframeEntry.
        /// </summary>
        [XmlIgnore]
        public bool ShowMaxNrOfUnits => GetUseLeadframeEntry() != null && SetRemotely && IsDeepestNestedMatrix;

        [XmlIgnore]
        public bool IsDeepestNestedMatrix
        {
            get => _isDeepestNestedMatrix;
            set
            {
                // Also notifies ShowMaxNrOfUnits, because that value is computed from this flag.
                if (_isDeepestNestedMatrix != value)
                {
                    _isDeepestNestedMatrix = value;
                    OnPropertyChanged(nameof(IsDeepestNestedMatrix));
                    OnPropertyChanged(nameof(ShowMaxNrOfUnits));
                }
            }
        }
        #endregion

        #region Constructor
        public MatrixElementEntry()
        {
            // Tags the entry with the matrix element command type.
            CommandType = (byte)ENAutomationCommandTypes.MatrixElement;
        }
        #endregion

        #region Public properties and events
        /// <summary>
        /// Raised with the list that was just stored, either a local selection or the remote list
        /// after a new cell was added.
        /// </summary>
        public event EventHandler<List<MatrixLocation>> LocationsChanged;

        /// <summary>
        /// Relays the referenced matrix's CollectionChanged events. The handler is attached in
        /// SetMatrix, and the sender is the matrix.
        /// </summary>
        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;
        #endregion

        #region Getter and setter methods
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public int Column
        {
            get => _column;
            // Steps in order: store the value, notify, align the other axis for remote mode,
            // notify ShowMaxNrOfUnits, then drop cached locations because the selection changed.
            set
            {
                if (_column != value)
                {
                    _column = value;
                    OnPropertyChanged(nameof(Column));
                    // Example: setting Column to -4 while Row is 3 also sets Row to -4. Setting
                    // Column to 2 while both are -4 also sets Row to 2.
                    SyncRowColumnsPropertiesWhenRemoteIsSelected(value);

                    OnPropertyChanged(nameof(ShowMaxNrOfUnits));
                    ResetLocations();
                }
            }
        }

        public virtual int Row
        {
            get => _row;
            // Follows the same order as Column, but ShowMaxNrOfUnits is notified before the remote
            // sync.
            set
            {
                if (_row != value)
                {
                    _row = value;
                    OnPropertyChanged(nameof(Row));
                    OnPropertyChanged(nameof(ShowMaxNrOfUnits));
                    SyncRowColumnsPropertiesWhenRemoteIsSelected(value);
                    ResetLocations();
                }
            }
        }

        public bool OffsetMatrix
        {
            get => _offsetMatrix;

            set
            {
                if (_offsetMatrix != value)
                {
                    _offsetMatrix = value;
                    OnPropertyChanged(nameof(OffsetMatrix));
                }
            }
        }

        public bool Sequential
        {
            get => _sequential;

            set
            {
                if (_sequential != value)
                {
                    _sequential = value;
                    OnPropertyChanged(nameof(Sequential));
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Falls back to returning the given position unchanged when no matrix matches Name.
        /// </summary>
        public override PositionWithIsRelative CalculatePosition(PositionWithIsRelative poswithisrelative, FiducialPosition fiducialposition, Position calculatedstartpos)
        {
            return Matrix != null
                ? Matrix.CalculatePosition(poswithisrelative, fiducialposition, calculatedstartpos)
                : CalculateMoveHelpersForAutomationEntries.ReturnSamePositionForCalculation(poswithisrelative);
        }

        /// <summary>
        /// Runs the matrix only when Sequential is set. It looks the matrix up by Name each time
        /// and always passes error as false. In every other case, nothing runs.
        /// </summary>
        public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            if (Sequential)
            {
                var matrix = GetMatrix(Name);
                if (matrix != null)
                {
                    return matrix.ExecuteAsync(indexedentry, useSafeZHeight, false);
                }
            }

            return Task.CompletedTask;
        }

        public override string ToString()
        {
            // The converter turns the mode codes into their display text and passes 1-based
            // indexes through.
            var colConverter = new MatrixElementNrToString();
            var x = colConverter.Convert(Column, typeof(string), null, CultureInfo.InvariantCulture);

            var rowConverter = new MatrixElementNrToString();
            var y = rowConverter.Convert(Row, typeof(string), null, CultureInfo.InvariantCulture);

            return $"Matrix element entry, Name: {Name}, X: {x}, Y: {y}";
        }

        public override int CountEntries()
        {
            // Null Locations means no selection has been made yet, so only this entry itself is
            // counted.
            if (Locations == null)
            {
                return 1;
            }

            // Example: 3 locations and a matrix counting 4 entries give 1 + 12 = 13. If no matrix
            // matches Name, the product is null and the lifted addition makes the result 0.
            int? nrOfEntriesPerMatrix = Locations.Count * GetMatrix(Name)?.CountEntries();

            return 1 + nrOfEntriesPerMatrix ?? 0;
        }

        public override int GetNrOfExecutions() => 0;

        /// <summary>
        /// Sums over every parent-cell key, not only the current one. It reads the remote store
        /// when SetRemotely is set.
        /// </summary>
        public int GetTotalNumberOfLocationsToTest()
        {
            if (SetRemotely)
            {
                return RemoteLocationsPerParentCell.Sum(kvp => kvp.Value?.Count ?? 0);
            }

            return LocationsPerParentCell.Sum(kvp => kvp.Value?.Count ?? 0);
        }

        public override FiducialPosition GetFiducialPosition(string name)
        {
            if (name == null || Matrix == null)
            {
                return null;
            }

            return Matrix.GetFiducialPosition(name);
        }

        public AutomationEntryContainer GetContainer() => null;

        public bool SupportsAdd() => false;

        public bool IsFiducial() => false;

        public int GetNrOfRepeats()
        {
            // Only enabled AskMatrixLocationsEntry instances count.
            var askMatrixLocationsEntries = GetAutomation().GetEntriesOfType<AskMatrixLocationsEntry>().Where(e => !e.IsDisabled).ToList();
            if (SelectDuringRun && askMatrixLocationsEntries.Count > 0)
            {
                // With select-during-run and an enabled ask entry, the current selection is
                // counted as it stands, and no location calculation is done.
                return Locations?.Count ?? 0;
            }

            // Passes false so that counting never opens the selection dialog.
            return GetLocationsToTest(false)?.Count ?? 0;
        }

        public bool EndRepeatingExecution() => false;

        /// <summary>
        /// repeatNr is 1-based. Locations are worked out again on each call, but for the random and
        /// select modes GetLocationsToTest reuses the stored list, so picks stay stable across
        /// repeats.
        /// </summary>
        public virtual string SetCurrentRepeatNr(int repeatNr)
        {
            _location = repeatNr - 1;
            var runsettings = GetActiveRunSettings();
            var tester = GetTester();
            var locations = GetLocationsToTest(false);

            if (locations != null && locations.Count > _location)
            {
                var location = locations[_location];
                if (location != null)
                {
                    // Goes to the safe Z height first, and only then changes the active cell.
                    TesterServices.GotoSafeZHeight(tester, runsettings, Matrix.EasyAutomation);

                    // Every SetSampleDefinitionEntry inside the matrix is then pointed at the same
                    // cell.
                    Matrix.SetCurrentActiveCell(location.X, location.Y);

                    var sampleDefinitionEntries = Matrix?.AutomationEntries?.OfType<SetSampleDefinitionEntry>();
                    if (sampleDefinitionEntries != null)
                    {
                        foreach (var setSampleDefinitionEntry in sampleDefinitionEntries)
                        {
                            var sampleDefinition = setSampleDefinitionEntry.GetSampleDefinitionForSampleDefinitionEntry();
                            sampleDefinition.SetLocation(location.X, location.Y);
                        }
                    }

                    // Converts the 0-based active cell back to 1-based numbers for display.
                    return $"Matrix: ({Name}), Current cell x: {Matrix.CurrentActiveColumn + 1}, y: {Matrix.CurrentActiveRow + 1}";
                }
            }

            // Null when repeatNr is beyond the list, when the list is null or when the entry at
            // that index is null.
            return null;
        }

        public void ResetRepeatNr()
        {
            // Sets the index back to 0 directly; SetCurrentRepeatNr normally overwrites it anyway.
            _location = 0;
        }

        public Position GetStartPosition() => Matrix?.GetStartPosition();

        /// <summary>
        /// Always returns -1 and never adds anything, matching SupportsAdd returning false.
        /// </summary>
        public int AddAutomationEntry(AutomationEntry entry, AutomationEntry nextTo = null, bool after = false) => -1;

        public void PrepareImageProcessing()
        {
            // Nothing to be done here.
        }

        /// <summary>
        /// Hands image processing to the indexed entry's parent container together with this call's
        /// flags.
        /// </summary>
        public async Task ExecuteImageProcessingAsync(
            IndexedAutomationEntry indexedentry,
            bool useSafeZHeight,
            bool preparelocations = false,
            bool includetestimageprocessing = true) =>
            await indexedentry.Parent.ExecuteImageProcessingAsync(false, useSafeZHeight, true, preparelocations, includetestimageprocessing).ConfigureAwait(false);

        public void LoadContainerLists()
        {
        }

        public bool ExceptionMayBeSwallowedToContinueWithNextLeadframe(WELRORAApplicationException exception) => false;

        /// <summary>
        /// Prepares all the location coordinates (X and Y) that need to be tested by the matrix.
        /// The matrix's remote location have higher priority over the locations calulated based on the Row and Column.
        /// </summary>
        /// <param name="onlyMatrices">If this value is <see langword="true"/>, only matrices are prepared.
        /// This so, image processing can be performed later on.</param>
        /// <returns>A list containing all unit coordinates that need to be tested.</returns>
        public List<MatrixLocation> PrepareLocations(bool onlyMatrices)
        {
            // Logs the call through Utils45.LogFunctionCall.
            Utils45.LogFunctionCall(this, nameof(PrepareLocations));

            // The "Use remote Matrix" entry did already define locations.
            if (RemoteLocations != null || this.SetRemotely)
            {
                // Remote mode with nothing received returns an empty list rather than falling back
                // to local selection.
                return RemoteLocations ?? new List<MatrixLocation>();
            }

            // The "Use remote Matrix" entry did not define locations.
            var preparedLocations = new List<MatrixLocation>();
            // Passes true, so the select-during-run dialog may open here.
            var locations = GetLocationsToTest(true);
            if (locations != null && locations.Count > 0)
            {
                if (onlyMatrices)
                {
                    // Each cell becomes the active cell in turn. The sample definitions are then
                    // assigned for all of them.
                    foreach (var location in locations)
                    {
                        Matrix.SetCurrentActiveCell(location.X, location.Y);
                    }

                    SetSampleDefinitionsInMatrix(locations);
                }

                // Resets the active cell to the first cell afterwards, on both paths.
                Matrix.SetCurrentActiveCell(0, 0);
                preparedLocations.AddRange(locations);
            }

            return preparedLocations;
        }

        /// <summary>
        /// For each location passed to this method, the sample definitions are matched with the respective location.
        /// </summary>
        /// <param name="locations">The locations that are needed to look for the respective sample definitions.</param>
        private void SetSampleDefinitionsInMatrix(IList<MatrixLocation> locations)
        {
            // Loops over every location and, for each one, every SetSampleDefinitionEntry of the
            // matrix. Later locations overwrite what earlier ones set on the same definition.
            if (locations == null || locations.Count == 0)
            {
                return;
            }

            var matrix = Matrix;
            if (matrix == null)
            {
                return;
            }

            var setSampleDefinitionEntries = matrix?.AutomationEntries?.OfType<SetSampleDefinitionEntry>();
            if (setSampleDefinitionEntries == null)
            {
                return;
            }

            foreach (var location in locations)
            {
                foreach (var setSampleDefinitionEntry in setSampleDefinitionEntries)
                {
                    var sampleDefinition = setSampleDefinitionEntry.GetSampleDefinitionForSampleDefinitionEntry();
                    // Writes 1-based coordinates into the information text before the definition
                    // is bound to the 0-based cell.
                    sampleDefinition.SampleDefinitionInformation =
                        $"Matrix: [{matrix.Name}], X: {location.X + 1}, Y: {location.Y + 1}";

                    // Uses form number 0 when the definition has none, and resets that form's
                    // prefilled values to an empty map.
                    int formNr = sampleDefinition.FormNr ?? 0;
                    AutomationServices.SetPrefilledFormValues(formNr, new Dictionary<int, int>());

                    setSampleDefinitionEntry.SetSampleDefinition(location.X, location.Y);
                }
            }
        }

        /// <summary>
        /// Clears only local selections; remote locations survive. The active cell is reset only if
        /// something was cleared.
        /// </summary>
        public void ResetLocations()
        {
            if (LocationsPerParentCell.Count > 0)
            {
                LocationsPerParentCell.Clear();
                if (Matrix != null)
                {
                    Matrix.SetCurrentActiveCell(0, 0);
                }
            }
        }

        /// <summary>
        /// Verifies that the saved rows and cols in the arguments are not out of range.
        /// If matrix dimensions are changed in the editor then the randomized rows and cols should match.
        /// </summary>
        internal void VerifyMatrixStorage(MatrixStorage matrixStorage)
        {
            // Example: 4 stored rows [0, 3, 5] on a 4-row matrix become [0, 3]. The storage
            // argument may be null, but Matrix must resolve.
            matrixStorage?.RandomizedRows?.RemoveAll(r => r >= Matrix.NrRows || r < 0);
            matrixStorage?.RandomizedCols?.RemoveAll(c => c >= Matrix.NrColumns || c < 0);
        }

        internal void SyncRowStorage(MatrixStorage matrixStorage)
        {
            // When the pool is empty, refills it with every index. Example: 3 rows give [0, 1, 2].
            var rowStorage = matrixStorage.RandomizedRows;
            if (rowStorage.Count == 0)
            {
                for (var i = 0; i < Matrix.NrRows; i++)
                {
                    rowStorage.Add(i);
                }
            }
        }

        internal void SyncColStorage(MatrixStorage matrixStorage)
        {
            // Same refill for columns, using NrColumns.
            var colStorage = matrixStorage.RandomizedCols;
            if (colStorage.Count == 0)
            {
                for (var i = 0; i < Matrix.NrColumns; i++)
                {
                    colStorage.Add(i);
                }
            }
        }

        /// <summary>
        /// If the row or column is set to remote (-4), then we need
        /// to also set the other property to remote (-4)
        /// </summary>
        /// <param name="setValue">The value that was just set to <see cref="Row"/> or <see cref="Column"/>.</param>
        private void SyncRowColumnsPropertiesWhenRemoteIsSelected(int setValue)
        {
            // Writes the backing fields directly so the property setters do not run again. Then it
            // clears locations.
            if (setValue == -4)
            {
                if (_row != -4)
                {
                    _row = -4;
                    OnPropertyChanged(nameof(Row));
                }

                if (_column != -4)
                {
                    _column = -4;
                    OnPropertyChanged(nameof(Column));
                }
            }
            else
            {
                if (_row == -4)
                {
                    _row = setValue;
                    OnPropertyChanged(nameof(Row));
                }

                if (_column == -4)
                {
                    _column = setValue;
                    OnPropertyChanged(nameof(Column));
                }
            }

            ResetLocations();
        }

        /// <summary>
        /// Returns the cells to visit for the current parent cell and stores them in Locations.
        /// Remote cells come first. Stored picks from earlier calls are next. Otherwise the cells
        /// are worked out from the Row and Column modes.
        /// </summary>
        internal IList<MatrixLocation> GetLocationsToTest(bool allowMatrixSelection)
        {
            // The matrix locations are set remotely.
            if (RemoteLocations != null)
            {
                // The remote list object itself is stored as the local selection for the current
                // key.
                Locations = RemoteLocations;
                return Locations;
            }

            // In theory this won't ever happen, but to be safe; if the locations were not set remotely, then this element is done.
            if (SetRemotely)
            {
                return null;
            }

            // Passes this element's offset choice to the matrix before any cells are chosen.
            Matrix.SelectOffsetMatrix = OffsetMatrix;
            // Reuse applies only to the mode codes (negative Row or Column). The stored cells must
            // all have valid coordinates, so earlier random or manual picks are kept for this
            // parent cell.
            if ((Row < 0 || Column < 0) && Locations != null && Locations.Count > 0)
            {
                if (Locations.All(l => l.X >= 0 && l.Y >= 0))
                {
                    SortMatrixLocations(Locations);
                    return Locations;
                }
            }

            // Picks are drawn from a per-matrix pool in the run storage. Without run storage, a
            // temporary pool is used that lasts only for this call.
            var storageForMatrix = GetRunStorage()?.GetStorageForMatrix(Name);
            if (storageForMatrix == null)
            {
                storageForMatrix = new MatrixStorage
                {
                    MatrixName = Name,
                    RandomizedCols = new List<int>(),
                    RandomizedRows = new List<int>()
                };

                var runStorage = GetRunStorage();
                if (runStorage != null)
                {
                    if (runStorage.MatrixStorage == null)
                    {
                        runStorage.MatrixStorage = new List<MatrixStorage>();
                    }

                    runStorage?.MatrixStorage.Add(storageForMatrix);
                }
            }
            else
            {
                // An existing pool is pruned of indexes that no longer fit the matrix, for example
                // after it was resized.
                VerifyMatrixStorage(storageForMatrix);
            }

            SyncColStorage(storageForMatrix);
            SyncRowStorage(storageForMatrix);

            var matrixElementsToTestPerMatrixLocation = new List<MatrixLocation>();

            // Row 0 and Column 0 select every cell. The loop order does not matter, because the
            // result is sorted below.
            if (ExecuteAll)
            {
                for (var col = 0; col < Matrix.NrColumns; col++)
                {
                    for (var row = 0; row < Matrix.NrRows; row++)
                    {
                        matrixElementsToTestPerMatrixLocation.Add(new MatrixLocation(col, row));
                    }
                }
            }
            else
            {
                var matrixEntries = Matrix.GetSubmatrixElements();
                // Only nested random-in-parent elements whose direct parent element (second last
                // in their ancestor chain) is this element are checked. If any of them has no
                // locations yet, randomizing starts.
                if (matrixEntries
                    .Where(e => e.RandomInParent && e.GetAncestorElements()[e.GetAncestorElements().Count - 2] == this)
                    .Any(e => e.Locations == null))
                {
                    // Starts with the last random-in-parent element, then keeps taking the last
                    // one that has nothing stored under any key, until none are left.
                    var nestedMatrixEntry = matrixEntries.LastOrDefault(e => e.RandomInParent);
                    while (nestedMatrixEntry != null)
                    {
                        nestedMatrixEntry.RandomizeInParent();

                        nestedMatrixEntry = matrixEntries.LastOrDefault(e => e.RandomInParent && e.LocationsPerParentCell.Count == 0);
                    }

                    // Returns whatever this element's Locations holds after the nested
                    // randomization.
                    SortMatrixLocations(Locations);
                    return Locations;
                }

                var newRow = Row;
                var newCol = Column;

                // A random-in-parent element that is not select-during-run adds no cell here.
                if ((!RandomInParent) || SelectDuringRun)
                {
                    if (Row == -1 && Column == -1)
                    {
                        // Both random: one cell whose indexes come straight from the pools,
                        // already 0-based, so no +1 is applied.
                        matrixElementsToTestPerMatrixLocation.Add(
                            new MatrixLocation(storageForMatrix.ShuffleColStorage(), storageForMatrix.ShuffleRowStorage()));
                    }
                    else
                    {
                        if (Row == -1)
                        {
                            // The +1 makes the random row fit the 1-based handling below. Example:
                            // drawn index 2 becomes row 3 and ends up as y = 2.
                            newRow = storageForMatrix.ShuffleRowStorage() + 1;
                        }
                        else if (Column == -1)
                        {
                            newCol = storageForMatrix.ShuffleColStorage() + 1;
                        }

                        if (newCol == 0)
                        {
                            // Column 0 with a fixed or random row selects that whole row. Example:
                            // Row 2, Column 0 on 3 columns gives (0,1), (1,1), (2,1).
                            for (var col = 0; col < Matrix.NrColumns; col++)
                            {
                                matrixElementsToTestPerMatrixLocation.Add(new MatrixLocation(col, newRow - 1));
                            }
                        }
                        else if (newRow == 0)
                        {
                            // Row 0 selects the whole column at newCol - 1.
                            for (var row = 0; row < Matrix.NrRows; row++)
                            {
                                matrixElementsToTestPerMatrixLocation.Add(new MatrixLocation(newCol - 1, row));
                            }
                        }
                        else if (newRow != -2 && newCol != -2)
                        {
                            // Two positive indexes give one cell. Example: Row 3, Column 2 gives
                            // (1, 2). A -2 on either axis adds nothing.
                            matrixElementsToTestPerMatrixLocation.Add(new MatrixLocation(newCol - 1, newRow - 1));
                        }

                        // When the dialog is shown, cells computed above are discarded and
                        // Locations as it stands after the dialog is returned. Without permission
                        // to show it, the computed list is used.
                        if (SelectDuringRun && allowMatrixSelection)
                        {
                            // Shows the selection window modally on the UI thread. Exceptions are
                            // passed to Utils.HandleException instead of leaving this method.
                            WpfControlExtensions.Invoke(() =>
                            {
                                try
                                {
                                    var viewmodel = new ViewModelMatrixSelector();
                                    viewmodel.SetupMatrix(this);

                                    var view = new ViewWindowMatrixSelection { DataContext = viewmodel };
                                    UtilsParentWindowTracking.WrapAroundShowDialogWindow(view);
                                }
                                catch (Exception e)
                                {
                                    Utils.HandleException(e, false);
                                }
                            });

                            SortMatrixLocations(Locations);
                            return Locations;
                        }
                    }
                }
            }

            // The chosen locations are sorted in the configured order of the matrix (matrix.MatrixDirection).
            SortMatrixLocations(matrixElementsToTestPerMatrixLocation);
            // SortMatrixLocations stored the sorted list through the Locations setter, so the
            // return reads it back.
            return Locations;
        }

        private void SortMatrixLocations(List<MatrixLocation> locations)
        {
            // Orders cells by the matrix's MatrixDirection. The result goes through the setter, so
            // LocationsChanged fires, and a null result stores null.
            var matrixPathCalculator = new MatrixPathCalculator(Matrix);
            var sortedLocations = matrixPathCalculator.SortLocations(locations, Matrix.MatrixDirection);
            Locations = sortedLocations?.ToList();
        }

        public void RandomizeInParent()
        {
            var randomizer = new NestedMatrixRandomizer(this);
            randomizer.Randomize();
        }

        /// <summary>
        /// Builds the chain from the topmost random ancestor down to this element. Example: A (Row
        /// -1) holds B (-3), which holds C (-3); for C this gives [A, B, C].
        /// </summary>
        public List<MatrixElementEntry> GetAncestorElements()
        {
            var matrixEntries = new List<MatrixElementEntry>();
            var parentMatrixEntries = GetParentMatrixElements();

            // Gather all ancestors that have Row/Column = -3, until an ancestor is found that has or Row/Columns > -1
            while (matrixEntries.Count == 0 || matrixEntries[0].RandomInParent)
            {
                // More than one element using the enclosing matrix is rejected. With none,
                // indexing the empty list throws ArgumentOutOfRangeException.
                if (parentMatrixEntries.Count > 1)
                {
                    throw new RunAutomationException("Use Matrix entries with 'Random in parent' may only have one parent Use Matrix entry.",
                        AutomationApplicationErrors.NoValidMatrixRowOrColumn);
                }

                matrixEntries.Insert(0, parentMatrixEntries[0]);
                parentMatrixEntries = parentMatrixEntries[0].GetParentMatrixElements();
            }

            // The top of the chain must be plain random on at least one axis.
            if (matrixEntries[0].Row != -1 && matrixEntries[0].Column != -1)
            {
                throw new RunAutomationException("Use Matrix entries with 'Random in parent' should have a parent with 'Random' or 'Random in parent'.",
                    AutomationApplicationErrors.NoValidMatrixRowOrColumn);
            }

            if (matrixEntries.Any(a => a.SelectDuringRun))
            {
                throw new RunAutomationException("Use Matrix entries with 'Random in parent' may not have 'Select during run' in the parent.",
                    AutomationApplicationErrors.NoValidMatrixRowOrColumn);
            }

            matrixEntries.Add(this);

            return matrixEntries;
        }

        /// <summary>
        /// Finds the nearest enclosing MatrixEntry. It then returns the elements with the same name
        /// that GetEntriesOfType reports from that matrix's parent. The result is empty when there
        /// is no enclosing matrix.
        /// </summary>
        private List<MatrixElementEntry> GetParentMatrixElements()
        {
            AutomationEntryContainer parent = Parent;
            while (!(parent is null) && !(parent is MatrixEntry))
            {
                parent = parent.GetParent();
            }

            var elements = new List<MatrixElementEntry>();
            if (parent is MatrixEntry parentMatrix)
            {
                elements.AddRange(parentMatrix.GetParent().GetEntriesOfType<MatrixElementEntry>().Where(e => e.Name == parentMatrix.Name));
            }

            return elements;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Handlers are attached each time a matrix is resolved. This happens only while _matrix
        /// was null, so normally once.
        /// </summary>
        private void SetMatrix()
        {
            _matrix = GetMatrix(Name);
            if (_matrix != null)
            {
                _matrix.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(MatrixEntry.Description))
                    {
                        OnPropertyChanged(nameof(Description));
                    }

                    if (e.PropertyName == nameof(MatrixEntry.OffsetMatrix))
                    {
                        // When the matrix turns its offset option off, this element's choice is
                        // turned off too, so it cannot keep an option that is no longer available.
                        if (!_matrix.OffsetMatrix && OffsetMatrix)
                        {
                            OffsetMatrix = false;
                        }

                        OnPropertyChanged(nameof(OffsetMatrixEnabled));
                    }
                };

                _matrix.CollectionChanged += (s, e) =>
                {
                    CollectionChanged?.Invoke(s, e);
                };
            }
        }

        public Position GetOffset()
        {
            // A null Matrix casts to null, so a zero-initialised Position is returned.
            return ((IHaveOffset)Matrix)?.GetOffset() ?? new Position();
        }

        public Position GetMaxOffset()
        {
            return ((IHaveOffset)Matrix)?.GetMaxOffset() ?? new Position();
        }

        public override void ResetRemoteControlledLocations()
        {
            // Clears remote data for every parent cell, and leaves local selections alone.
            RemoteLocationsPerParentCell.Clear();
        }

        public override void SetRemoteControlledLocation(string location)
        {
            var parentCellsAndMatrix = string.Empty;

            // The input is name|x|y triples joined by '|'. Triples for other names build up the
            // parent key, and triples for this Name add a cell. Example: "Outer|1|2|Inner|3|4"
            // handled by Inner stores (3,4) under "Outer|1|2|".
            var alternatingNameAndLocationSegments = location.Split('|');
            // The bound leaves out trailing segments that do not form a whole triple.
            for (var segmentIndex = 0; segmentIndex < alternatingNameAndLocationSegments.Length - 2; segmentIndex += 3)
            {
                // A triple whose x or y is not an integer is skipped completely and does not
                // become part of the key.
                if (int.TryParse(alternatingNameAndLocationSegments[segmentIndex + 1], out int x) && int.TryParse(alternatingNameAndLocationSegments[segmentIndex + 2], out int y))
                {
                    if (alternatingNameAndLocationSegments[segmentIndex] == Name)
                    {
                        if (!RemoteLocationsPerParentCell.ContainsKey(parentCellsAndMatrix))
                        {
                            RemoteLocationsPerParentCell[parentCellsAndMatrix] = new List<MatrixLocation>();
                        }

                        var matrixLocation = new MatrixLocation(x, y);
                        // Duplicate cells are ignored. The event fires only when a new cell is
                        // added.
                        if (!RemoteLocationsPerParentCell[parentCellsAndMatrix].Any(ml => ml.Equals(matrixLocation)))
                        {
                            RemoteLocationsPerParentCell[parentCellsAndMatrix].Add(matrixLocation);
                            LocationsChanged?.Invoke(this, RemoteLocationsPerParentCell[parentCellsAndMatrix]);
                        }
                    }
                    else
                    {
                        parentCellsAndMatrix += $"{alternatingNameAndLocationSegments[segmentIndex]}|{alternatingNameAndLocationSegments[segmentIndex + 1]}|{alternatingNameAndLocationSegments[segmentIndex + 2]}|";
                    }
                }
            }
        }

        internal void AddMatrixLocation(string parent, MatrixLocation location)
        {
            // A null parent key maps to the empty key. Cells are appended without a duplicate
            // check and without raising LocationsChanged.
            parent = parent ?? string.Empty;

            if (LocationsPerParentCell.TryGetValue(parent, out var locations))
            {
                locations.Add(location);
            }
            else
            {
                LocationsPerParentCell.Add(parent, new List<MatrixLocation> { location });
            }
        }

        private Dictionary<int, string> GetRowColumnSelectors()
        {
            var converter = new MatrixElementNrToString();

            // Mode codes come first, then explicit indexes from 1 to 100. Larger row or column
            // numbers are not offered.
            var locations = new Dictionary<int, string>
            {
                { -4, converter.Convert(-4, typeof(string), null, CultureInfo.InvariantCulture).ToString() },
                { -2, converter.Convert(-2, typeof(string), null, CultureInfo.InvariantCulture).ToString() },
                { -3, converter.Convert(-3, typeof(string), null, CultureInfo.InvariantCulture).ToString() },
                { -1, converter.Convert(-1, typeof(string), null, CultureInfo.InvariantCulture).ToString() },
                { 0, converter.Convert(0, typeof(string), null, CultureInfo.InvariantCulture).ToString() }
            };

            for (var i = 1; i <= 100; i++)
            {
                locations.Add(i, $"{i}");
            }

            return locations;
        }

        private UseLeadframeEntry GetUseLeadframeEntry()
        {
            // Walks up to the nearest SetLeadframeEntry. It returns the first UseLeadframeEntry
            // among that entry's siblings, or null when there is no such ancestor.
            for (AutomationEntryContainer parent = GetParent(); parent is object; parent = parent.GetParent())
            {
                if (parent is SetLeadframeEntry setLeadframeEntry)
                {
                    return setLeadframeEntry.GetParent()?.AutomationEntries?.OfType<UseLeadframeEntry>().FirstOrDefault();
                }
            }

            return null;
        }

        /// <summary>
        /// True exactly when Row or Column is in remote mode (-4).
        /// </summary>
        public override bool RemoteHostDefinesMatrixElementsToTest() => SetRemotely;
        #endregion
    }
}
