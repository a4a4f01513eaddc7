/*
 * Holds the rows of a table-map run for a sorted grid, along with counters and flags that the view
 * binds to. StartRun clears the rows and counters and blocks editing, and EndRun allows editing
 * again. UpdateZeroAndDeltaValues counts the active rows that have a zero delta or an absolute
 * delta at or above MaxOffsetThreshold, and it runs again whenever that threshold changes. A list
 * of skipped positions is cleared at the start of a normal run but kept for a verification run.
 * The grid command moves the machine to the selected row's expected position on a background task.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using WELRORA.MoveApi;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.MVVM.Commands;
using WELRORA.TableMapSetupWizard.Models;
using WELRORA.TableMapSetupWizard.Services;
using WELRORA.Wpf.MVVM;
using RelayCommand = WELRORA.NuGet.MVVM.Commands.RelayCommand;

namespace WELRORA.TableMapSetupWizard.ViewModels
{
    public class ViewModelTableMapRun : BindableBase
    {
        private ViewModelTableMapWizard _viewModelTableMapWizard;
        private ITableMapWizardService _tableMapWizardService;
        /// <summary>
        /// The collection view is taken from this instance once, in the constructor, so the grid's
        /// sorted view follows the collection assigned there.
        /// </summary>
        private DispatchedObservableCollection<TableMapSetupRunModel> tableMapSetupRunModelGridItemSource;

        public DispatchedObservableCollection<TableMapSetupRunModel> TableMapSetupRunModelGridItemSource
        {
            get => tableMapSetupRunModelGridItemSource;
            set
            {
                tableMapSetupRunModelGridItemSource = value;
                RaisePropertyChanged(nameof(TableMapSetupRunModelGridItemSource));
            }
        }

        public bool VerificationRun
        {
            get => GetProperty<bool>();
            set => SetProperty<bool>(value);
        }

        /// <summary>
        /// Rows with a higher RunNumber are shown first, whatever order they are added to the
        /// collection in.
        /// </summary>
        public ICollectionView TableMapSetupRunModelCollectionView { get; private set; }

        public TableMapSetupRunModel TableMapSetupRunModelGridSelectedItem
        {
            get => GetProperty<TableMapSetupRunModel>();
            set => SetProperty<TableMapSetupRunModel>(value);
        }

        public TableMapSetupRunModel TableMapSetupRunModelVerifySelectedItem
        {
            get => GetProperty<TableMapSetupRunModel>();
            set => SetProperty<TableMapSetupRunModel>(value);
        }

        public int RunColumnNr
        {
            get => GetProperty<int>();
            set => SetProperty<int>(value);
        }

        public int RunRowNr
        {
            get => GetProperty<int>();
            set => SetProperty<int>(value);
        }

        public bool RunDataCanBeEdited
        {
            get => GetProperty<bool>();
            set => SetProperty<bool>(value);
        }

        public XYTableMapValues XYTableMapResults
        {
            get => GetProperty<XYTableMapValues>();
            set => SetProperty<XYTableMapValues>(value);
        }


        public BasePELVILIAVector OffSetCamera
        {
            get => GetProperty<BasePELVILIAVector>();
            set => SetProperty<BasePELVILIAVector>(value);
        }

        public int NrPositionsToCheck
        {
            get => GetProperty<int>();
            set => SetProperty<int>(value);
        }

        public int CurrentCounter
        {
            get => GetProperty<int>();
            set => SetProperty<int>(value);
        }

        public int NrOfZeroPointZeroValuesResult
        {
            get => GetProperty<int>();
            set => SetProperty<int>(value);
        }

        public int NrOfDeltaValuesResult
        {
            get => GetProperty<int>();
            set => SetProperty<int>(value);
        }

        /// <summary>
        /// This is a threshold value, used to highlight any deltas that could need to be double checked
        /// </summary>
        public int MaxOffsetThreshold
        {
            get => GetProperty<int>();

            // Each new threshold recounts and reflags the existing rows right away, so the totals
            // always match the current threshold.
            set
            {
                SetProperty<int>(value);
                UpdateZeroAndDeltaValues();
            }
        }

        public ICommand TableMapSetupRunModelGridSelectedItemDoubleClickCommand { get; private set; }

        #region TableMap optimisation

        /// <summary>
        /// Only a normal run clears this list; a verification run keeps the positions recorded by
        /// the run before it.
        /// </summary>
        private List<PositionOffset> _skippedPositions = new List<PositionOffset>();

        #endregion TableMap optimisation

        internal ViewModelTableMapRun(ITableMapWizardService tableMapWizardService, ViewModelTableMapWizard viewModelTableMapWizard)
        {
            _tableMapWizardService = tableMapWizardService;
            _viewModelTableMapWizard = viewModelTableMapWizard;
            TableMapSetupRunModelGridItemSource = new DispatchedObservableCollection<TableMapSetupRunModel>();
            TableMapSetupRunModelCollectionView = CollectionViewSource.GetDefaultView(TableMapSetupRunModelGridItemSource);
            // The sort uses the property name as a string, so it must match the RunNumber property
            // on TableMapSetupRunModel exactly.
            TableMapSetupRunModelCollectionView.SortDescriptions.Add(new SortDescription("RunNumber", ListSortDirection.Descending));

            // The collection is created before this point, so the recount triggered by this setter
            // runs over an empty collection and leaves both counts at zero.
            MaxOffsetThreshold = 200;
            XYTableMapResults = new XYTableMapValues();
            TableMapSetupRunModelGridSelectedItemDoubleClickCommand = new RelayCommand(TableMapSetupRunModelGridSelectedItemDoubleClick);
        }

        internal void StartRun()
        {
            // Editing stays blocked until EndRun is called.
            RunDataCanBeEdited = false;
            RunRowNr = 0;
            RunColumnNr = 0;
            CurrentCounter = 0;
            NrOfZeroPointZeroValuesResult = 0;
            NrOfDeltaValuesResult = 0;
            TableMapSetupRunModelGridItemSource.Clear();
            XYTableMapResults = new XYTableMapValues();

            // A verification run keeps the skipped positions so that it can work with the same set
            // as the earlier run.
            if (VerificationRun == false)
            {
                _skippedPositions.Clear();
            }
        }

        /// <summary>
        /// For example, with a threshold of 200, a row with DeltaX 0 and DeltaY 250 adds one to the
        /// zero count and one to the delta count. A row with DeltaX 300 and DeltaY -300 adds one to
        /// the delta count only.
        /// </summary>
        internal void UpdateZeroAndDeltaValues()
        {
            if (TableMapSetupRunModelGridItemSource is not null)
            {
                NrOfZeroPointZeroValuesResult = 0;
                NrOfDeltaValuesResult = 0;

                foreach (TableMapSetupRunModel element in TableMapSetupRunModelGridItemSource)
                {
                    // Disabled rows are not counted, and their earlier flags are not reset either.
                    if (!element.Disabled)
                    {
                        // Flags left over from an earlier threshold are cleared first, because the
                        // steps below only set flags and never clear them.
                        element.ResetOutOfRangeFlags();

                        var deltaX = element.DeltaX;
                        var deltaY = element.DeltaY;

                        // A row counts once even when both of its deltas are zero.
                        if (deltaX == 0 || deltaY == 0)
                        {
                            element.IsDeltaXorYZero = true;
                            NrOfZeroPointZeroValuesResult++;
                        }

                        // The comparison uses the absolute value and includes the threshold
                        // itself, so a delta of -200 is flagged when the threshold is 200.
                        if (System.Math.Abs(deltaX) >= MaxOffsetThreshold)
                        {
                            element.IsDeltaXOutOfRange = true;
                        }

                        if (System.Math.Abs(deltaY) >= MaxOffsetThreshold)
                        {
                            element.IsDeltaYOutOfRange = true;
                        }

                        // A row that is out of range on both axes still counts only once.
                        if (element.IsDeltaXOutOfRange || element.IsDeltaYOutOfRange)
                        {
                            NrOfDeltaValuesResult++;
                        }
                    }
                }
            }
        }

        internal void EndRun()
        {
            RunDataCanBeEdited = true;
        }

        #region Tablemap optimisation

        /// <summary>
        /// Returns the live list, not a copy, so changes a caller makes to it affect the run's
        /// state.
        /// </summary>
        internal List<PositionOffset> GetSkippedPositions()
        {
            return _skippedPositions;
        }

        internal void SetSkippedPositions(List<PositionOffset> skippedPositions)
        {
            if (skippedPositions == null)
            {
                return;
            }

            // Stores a copy, so later changes to the caller's list do not reach this view model. A
            // null argument keeps the current list.
            _skippedPositions = new List<PositionOffset>(skippedPositions);
        }

        internal void AddToSkippedPositions(PositionOffset positionOffset)
        {
            if (_skippedPositions == null)
            {
                return;
            }

            _skippedPositions.Add(positionOffset);
        }

        #endregion Tablemap optimisation

        private void TableMapSetupRunModelGridSelectedItemDoubleClick()
        {
            // The selection is captured before the task starts, so the move goes to this row even
            // if the selection changes while the move is running.
            TableMapSetupRunModel selection = TableMapSetupRunModelGridSelectedItem;
            if (selection is object)
            {
                // Editing stays off while the machine moves. It is turned back on when the move
                // ends, also when the move throws.
                RunDataCanBeEdited = false;
                // The task is not awaited, so the command returns at once and any failure is
                // reported through the catch block below.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await _tableMapWizardService.AsyncGoToPosition(selection.ExpectedPosition, _viewModelTableMapWizard).ConfigureAwait(false);
                    }
                    catch (System.Exception ex)
                    {
                        System.Windows.MessageBox.Show(ex.Message);
                    }
                    finally
                    {
                        RunDataCanBeEdited = true;
                    }
                }).ConfigureAwait(false);
            }
        }

    }
}
