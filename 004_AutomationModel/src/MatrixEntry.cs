/*
 * Defines a rectangular grid of cells over which this container's entries are repeated, plus an
 * optional second "offset" grid that has its own row and column counts and its own X/Y shift.
 * SelectOffsetMatrix picks the active grid. NrRows, NrColumns, Offset_X and Offset_Y follow that
 * choice and feed both the preview in GetVisualisation and the run-time shift in GetOffset. At run
 * time a caller asks GetNrOfRepeats for the cell count and then calls SetCurrentRepeatNr per
 * repeat. That call finds the cell through the sibling MatrixElementEntry items with the same Name
 * and stores it as the active cell. GetStartPosition then adds that cell's offset, so the active
 * cell must be set before GetStartPosition or GetOffset is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;
using AutomationModel.Services;
using AutomationModel.ViewModels;
using AutomationModel.ViewModels.CommonRepeater;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;

namespace AutomationModel
{
    [Serializable]
    public class MatrixEntry : AutomationContainerWithNameAndDescription, IAmContainerReference, IAmContainer, IHaveOffset
    {
        /// <summary>
        /// Zero-based index into the list built by PrepareLocations. SetCurrentRepeatNr sets it to
        /// repeatNr - 1 and ResetRepeatNr sets it back to 0.
        /// </summary>
        private int _location;

        /// <summary>
        /// Row and column counts of the active grid: OffsetRows/OffsetCols when the offset grid is
        /// selected, otherwise Rows/Columns.
        /// </summary>
        [XmlIgnore]
        public int NrRows => SelectOffsetMatrix ? OffsetRows : Rows;
        [XmlIgnore]
        public int NrColumns => SelectOffsetMatrix ? OffsetCols : Columns;

        /// <summary>
        /// The main grid has zero shift, so its first cell sits on the start position. Only the
        /// selected offset grid is shifted by OffsetX/OffsetY.
        /// </summary>
        [XmlIgnore]
        public double Offset_X => SelectOffsetMatrix ? OffsetX : 0.0;

        [XmlIgnore]
        public double Offset_Y => SelectOffsetMatrix ? OffsetY : 0.0;

        [XmlIgnore]
        public override string TypeName => Resources.Define_matrix;

        private bool _selectOffsetMatrix;
        [XmlIgnore]
        public bool SelectOffsetMatrix
        {
            get { return _selectOffsetMatrix; }

            set
            {
                // Turning the flag on is stored only while OffsetMatrix is true; turning it off is
                // always stored. For example, with OffsetMatrix false, setting true changes
                // nothing and raises no notification. Clearing OffsetMatrix later does not change
                // this flag.
                if (_selectOffsetMatrix != value)
                {
                    if (OffsetMatrix)
                    {
                        _selectOffsetMatrix = value;
                        OnPropertyChanged("SelectOffsetMatrix");
                    }
                    else if (!value)
                    {
                        _selectOffsetMatrix = value;
                        OnPropertyChanged("SelectOffsetMatrix");
                    }
                }
            }

        }

        /// <summary>
        /// Columns step in negative X. With ColumnPitch 2.5 this gives -2.5, so column 2 lies 5.0
        /// below the start in X.
        /// </summary>
        public double CorrectedColumnPitch
        {
            get { return ColumnPitch * -1.0; }
        }

        /// <summary>
        /// Columns, Rows and both pitches raise PropertyChanged on every set, even when the value
        /// is unchanged. The offset properties below notify only on a real change.
        /// </summary>
        public virtual int Columns
        {
            get { return _Columns; }
            set
            {
                _Columns = value;
                OnPropertyChanged("Columns");
            }
        }
        public virtual int Rows
        {
            get { return _Rows; }
            set
            {
                _Rows = value;
                OnPropertyChanged("Rows");
            }
        }
        public double ColumnPitch
        {
            get { return _ColumnPitch; }
            set
            {
                _ColumnPitch = value;
                OnPropertyChanged("ColumnPitch");
            }
        }
        public double RowPitch
        {
            get { return _RowPitch; }
            set
            {
                _RowPitch = value;
                OnPropertyChanged("RowPitch");
            }
        }
        
        private int _Columns;
        private int _Rows;
        private double _ColumnPitch;
        private double _RowPitch;

        private bool _offsetMatrix;
        private double _offsetX;
        private double _offsetY;
        private int _offsetRows;
        private int _offsetCols;

        public bool OffsetMatrix
        {
            get { return _offsetMatrix; }
            set
            {
                if (_offsetMatrix != value)
                {
                    _offsetMatrix = value;
                    OnPropertyChanged("OffsetMatrix");
                }
            }
        }

        public double OffsetX
        {
            get { return _offsetX; }
            set
            {
                if (_offsetX != value)
                {
                    _offsetX = value;
                    OnPropertyChanged("OffsetX");
                }
            }
        }

        public double OffsetY
        {
            get { return _offsetY; }
            set
            {
                if (_offsetY != value)
                {
                    _offsetY = value;
                    OnPropertyChanged("OffsetY");
                }
            }
        }

        public int OffsetRows
        {
            get { return _offsetRows; }
            set
            {
                if (_offsetRows != value)
                {
                    _offsetRows = value;
                    OnPropertyChanged("OffsetRows");
                }
            }
        }

        public int OffsetCols
        {
            get { return _offsetCols; }
            set
            {
                if (_offsetCols != value)
                {
                    _offsetCols = value;
                    OnPropertyChanged("OffsetCols");
                }
            }
        }

        #region Properties for generation a matrix or array of images that is the current active one

        /// <summary>
        /// Zero-based cell last accepted by SetCurrentActiveCell. GetOffset, GetCurrentCellPostfix
        /// and the SetCurrentRepeatNr message all read it.
        /// </summary>
        internal int CurrentActiveColumn;
        internal int CurrentActiveRow;
        #endregion
        public MatrixEntry()
        {
            CommandType = (int)Tools.AutomationParameterSetCameraProgram.DefineMatrixFunc;
        }

        public override Position GetStartPosition()
        {
            // The start of this container is the inherited start plus the offset of the current
            // active cell, so the result changes with each repeat.
            return AddPosition(base.GetStartPosition(), GetOffset());
        }

        internal override List<FrameworkElement> GetVisualisation(ref Position position, Position parentPosition)
        {
            // Copy of the incoming start. position is passed by ref and rewritten for every cell,
            // so each cell must be computed from this fixed origin.
            Position startPosition = new Position(position);
            List<FrameworkElement> frameworkElements = new List<FrameworkElement>();
            // The preview loops over NrColumns and NrRows, the same counts that
            // SetCurrentActiveCell checks each cell against.
            for (var col = 0; col < NrColumns; col++)
            {
                for (var row = 0; row < NrRows; row++)
                {
                    
                    // Example: start (10, 20), main grid, ColumnPitch 5, RowPitch 4. Column 2, row
                    // 1 gives x = 10 - 0 + 2 * -5 = 0 and y = 20 + 0 + 1 * 4 = 24.
                    position.x = startPosition.x - Offset_X + col * CorrectedColumnPitch;
                    position.y = startPosition.y + Offset_Y + row * RowPitch;
                    // Makes this cell active while the inherited drawing runs for it. The moved
                    // position is passed both by ref and as the parent position.
                    SetCurrentActiveCell(col, row);
                    frameworkElements.AddRange(base.GetVisualisation(ref position, position));
                }
            }
            // Restores cell (0,0) so the preview does not leave the last drawn cell active. With
            // zero rows or zero columns this call throws RunAutomationException.
            SetCurrentActiveCell(0, 0);
            return frameworkElements;
        }

        /// <summary>
        /// No action of its own. Cell selection happens per repeat in SetCurrentRepeatNr.
        /// </summary>
        public override void Execute(bool safeZHeight = true)
        {
        }

        internal List<ViewModelSelectMatrixCells.Location> PrepareLocations(CancellationToken token, bool onlyMatrices = false)
        {
            var locations = new List<ViewModelSelectMatrixCells.Location>();
            // Cells come from sibling MatrixElementEntry items in Parent whose Name equals this
            // matrix's Name, in sibling order. Cancellation is checked before and after each
            // element, so a cancelled run returns the locations gathered so far.
            var matrixElements = Parent.AutomationEntries.OfType<MatrixElementEntry>().Where(e => e.Name == Name);
            int nrMatrixElements = matrixElements.Count();
            if (matrixElements != null && nrMatrixElements > 0)
            {
                foreach (var matrixElement in matrixElements)
                {
                    if (token.IsCancellationRequested)
                        break;
                    // With onlyMatrices the elements are still called with the flag set, but their
                    // results are discarded, so the returned list stays empty.
                    if (onlyMatrices)
                        matrixElement.GetLocationsToTest(this, true);
                    else
                        locations.AddRange(matrixElement.GetLocationsToTest(this));
                    if (token.IsCancellationRequested)
                        break;
                }
            }
            return locations;
        }
        
        public override void ExecuteImageProcessing(bool safeZheight, bool onlyMatrices, bool includetestimageprocessing = true)
        {
            // PrepareLocations runs here only for what the element calls do; its list is not used.
            // A cancellation during it stops the run before the inherited image processing.
            RunSettings runSettings = GetActiveRunSettings();
            PrepareLocations(runSettings.Cancellation, onlyMatrices);
            if (runSettings.Cancellation.IsCancellationRequested)
                return;
            base.ExecuteImageProcessing(safeZheight, onlyMatrices, includetestimageprocessing);
        }

        #region Overrides of AutomationEntry

        /// <summary>
        /// Gets the user controll that is used to select and change the values of this entry.
        /// </summary>
        /// <returns></returns>
        public override UIElement GetEditControl()
        {
            return new UserControlEditDefineMatrixCommand(this);
        }

        #endregion
        #region Overrides of object
        public override string ToString()
        {
            // Reports Columns and Rows as X and Y. The offset part appears whenever OffsetMatrix
            // is enabled, whether or not the offset grid is selected.
            string offsetMatrix = OffsetMatrix ? string.Format(", Offset matrix, X {0}, Y {1}", OffsetCols, OffsetRows) : "";
            return string.Format("Set matrix entry, name: {0}, X {1}, Y {2}{3}", Name, Columns, Rows, offsetMatrix);
        }
        #endregion

        public AutomationEntryContainer GetContainer()
        {
            return this;
        }

        public bool IsFiducial()
        {
            return false;
        }

        public void PrepareContainer(Position pos)
        {
            // Without a given position, the container starts at the parent's current tool
            // position.
            if (pos == null)
            {
                SetStartPosition(Parent.GetToolPosition());
            }  
            else
            {
                SetStartPosition(pos);
            }

        }

        public override int GetNrOfRepeats()
        {
            RunSettings runSettings = GetActiveRunSettings();
            // One repeat per location across all matching matrix elements. The list is rebuilt on
            // each call, and a cancelled build gives a smaller count.
            return PrepareLocations(runSettings.Cancellation).Count;
        }

        public virtual string SetCurrentRepeatNr(int repeatNr)
        {
            // repeatNr is one-based: repeat 3 reads locations[2]. The method returns null on
            // cancellation, when the index is past the list, or when the location is null.
            _location = repeatNr - 1;
            // get the next matrix element cell position and 
            RunSettings runSettings = GetActiveRunSettings();
            var useTester = GetTester();
            var locations = PrepareLocations(runSettings.Cancellation);
            if (runSettings.Cancellation.IsCancellationRequested)
                return null;
            if (locations != null && locations.Count > _location)
            {
                ViewModelSelectMatrixCells.Location location = locations[_location];
                if (location != null)
                {
                    // The tester goes to safe Z height before the new cell becomes active.
                    // Location X is the column and Y is the row; the message shows both one-based.
                    TesterServices.GotoSafeZHeight(useTester, runSettings);
                    SetCurrentActiveCell(location.X, location.Y);
                    return string.Format("Matrix: ({0}), Current cell x: {1}, y: {2}", Name,
                        CurrentActiveColumn + 1, CurrentActiveRow + 1);
                }
            }
            return null;
        }

        public void ResetRepeatNr()
        {
            _location = 0;
        }

        public virtual Position GetOffset()
        {
            // Logs the values used, then returns the cell shift. Example: offset grid with OffsetX
            // 1 and OffsetY 2, column 1, row 2, ColumnPitch 5, RowPitch 3 gives x = -1 + 1 * -5 =
            // -6 and y = 2 + 2 * 3 = 8, with z and p 0.
            SetLogAutomationMessage(string.Format("Matrix {0}, Offset X,Y {1},{2}; active x,y {3},{4}, x,y pitch {5},{6}",
                                                  Name, Offset_X, Offset_Y, CurrentActiveColumn, CurrentActiveRow, CorrectedColumnPitch, RowPitch));
            return new Position()
                       {
                           x = -1.0 * Offset_X + CurrentActiveColumn * CorrectedColumnPitch,
                           y = Offset_Y + CurrentActiveRow * RowPitch,
                           z =0,
                           p =0 
                       };
        }

        internal virtual void SetCurrentActiveCell(int x, int y)
        {
            // Bounds are checked against the active grid, so a cell valid in one grid can throw in
            // the other. Messages are one-based. For a 3x2 grid, x = 3 with y = 1 reports "X value
            // 4 exceeds ... 3".
            if (x >= NrColumns && y >= NrRows)
                throw new RunAutomationException(string.Format("The current (X,Y) values ({0},{1}) exceed the maximum (X,Y) of ({2},{3}). Please check the Use Matrix entries for the matrix named {4} for incorrect values!", x + 1, y + 1, NrColumns, NrRows, Name), AutomationApplicationErrors.MatrixElementsOutsideBounds);
            if (x >= NrColumns)
                throw new RunAutomationException(string.Format("The current X value {0} exceeds the current number maximum of {1}. Please check the Use Matrix entries for the matrix named {2} for incorrect values!", x + 1, NrColumns, Name), AutomationApplicationErrors.MatrixElementsOutsideBounds);
            if (y >= NrRows)
                throw new RunAutomationException(string.Format("The current Y value {0} exceeds the current number maximum Y value of {1}. Please check the Use Matrix entries for the matrix named {2} for incorrect values!", y + 1, NrRows, Name), AutomationApplicationErrors.MatrixElementsOutsideBounds);
            CurrentActiveColumn = x;
            CurrentActiveRow = y;
        }

        public override string GetCurrentCellPostfix()
        {
            // Appends the selected grid (1 for offset, 0 for main) and the zero-based cell. For
            // example, main grid, column 2, row 1 appends "o:0c:2r:1".
            string postFix = base.GetCurrentCellPostfix();
            string offsetPostFix = SelectOffsetMatrix ? "1" : "0";
            return string.Format("{0}o:{1}c:{2}r:{3}", postFix, offsetPostFix, CurrentActiveColumn, CurrentActiveRow);
        }
    }
}
