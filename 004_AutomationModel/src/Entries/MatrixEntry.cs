/*
 * Defines a named grid of cells inside an automation, set by columns, rows and pitches, with an
 * optional second "offset" grid that can be switched in. Matrix element entries with the same name
 * use it. A cell is chosen with SetCurrentActiveCell, and then CalculatePosition and GetOffset add
 * that cell's displacement to the positions they compute. The displacement is the grid offset plus
 * column or row index times the pitch, with the column part multiplied by the tester's column
 * sign. Executing the entry does nothing by itself; MoveToAsync moves to its InitialPosition, and
 * Refresh re-teaches that position from the current tool position. CurrentActiveColumn and
 * CurrentActiveRow are the state shared between cell selection and the offset and postfix
 * calculations.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using WELRORA.SharedClasses;
using WELRORA.MoveApi;
using WELRORA.AutoFocus.Models;
using WELRORA.UtilsManaged;
using System.Threading.Tasks;
using AutomationModel.Helpers;
using AutomationModel.Matrices;
using AutomationModel.Services;

namespace AutomationModel.Entries
{
    /// <summary>
    /// In the matrix class several other methods are present that are not called by the matrix class itself, but by the matrix element class!!
    /// </summary>
    [Serializable]
    public class MatrixEntry : AutomationContainerWithNameAndDescription, IAmContainerReference, IAmContainer, IHaveOffset,  IAutomationMatrixSettings, IAutomationEntryWithPosition, IToolToCameraProvider, IAutomationEntryWithCellSelection, IMatrixEntry
    {
        /// <summary>
        /// Both counts start at 1, so a new matrix is a single cell; their property setters raise
        /// change notification without an equality check.
        /// </summary>
        private int _Columns = 1;
        private int _Rows = 1;
        [XmlIgnore]
        public int NrRows
        {
            // While the offset grid is selected the row count comes from OffsetRows, otherwise
            // from Rows; SetCurrentActiveCell checks bounds against this value, so switching
            // SelectOffsetMatrix changes which cells are valid.
            get { return SelectOffsetMatrix ? OffsetRows : Rows; }
        }

        [XmlIgnore]
        public int NrColumns
        {
            // Column counterpart of NrRows: OffsetCols while the offset grid is selected, Columns
            // otherwise.
            get { return SelectOffsetMatrix ? OffsetCols : Columns; }
        }

        [XmlIgnore]
        public double Offset_X
        {
            // With the offset grid not selected the X offset is zero, so in GetOffset cell column
            // 0 lands exactly on the calculated position.
            get { return SelectOffsetMatrix ? OffsetX : 0; }
        }

        [XmlIgnore]
        public double Offset_Y
        {
            // Same rule as Offset_X: zero unless the offset grid is selected.
            get { return SelectOffsetMatrix ? OffsetY : 0; }
        }

        [XmlIgnore]
        public override string TypeName => Resources.Define_matrix;

        /// <summary>
        /// By choice this property is not serialized. If it could, whenever you reload this automation the matrix might be using offset
        /// based on previuos states from previous runs. 
        /// </summary>
        [XmlIgnore]
        public new bool SelectOffsetMatrix
        {
            get { return _selectOffsetMatrix; }
            set
            {
                if (_selectOffsetMatrix != value)
                {
                    // OffsetMatrix acts as the permission: while it is true the flag can be
                    // switched either way; while it is false a request to set true is silently
                    // ignored, so a matrix without an offset grid cannot start using one.
                    if (OffsetMatrix)
                    {
                        _selectOffsetMatrix = value;
                        OnPropertyChanged("SelectOffsetMatrix");                        
                    }
                    else
                    {                        
                        if (value == false)
                        { // if offset is false only allow to set SelectOffsetMatrix to false
                            _selectOffsetMatrix = value;
                            OnPropertyChanged("SelectOffsetMatrix");
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Starts false, so a matrix uses the plain grid until the offset grid is explicitly
        /// selected.
        /// </summary>
        private bool _selectOffsetMatrix;

        [XmlIgnore]
        public double ColumnSign
        {
            // Looked up from the current tester on every read; it multiplies both the X offset and
            // the column pitch in GetOffset and GetMaxOffset, so the direction of column steps
            // follows the tester's setting.
            get { return TesterServices.GetColumnSignFromTester(GetTester()); }
        }

        [XmlIgnore]
        public double CorrectedColumnPitch
        {
            // Signed pitch used for column stepping; for example, with ColumnPitch 2.5 and a sign
            // of -1, each column moves X by -2.5.
            get { return ColumnSign * ColumnPitch; }
        }
       
        /// <summary>
        /// Taught start of the matrix; when null, CalculatePosition passes the incoming position
        /// through with only the cell offset added, and MoveToAsync makes no move.
        /// </summary>
        public virtual Position InitialPosition
        {
            get
            {
                return _InitialPosition;
            }
            set
            {
                if (_InitialPosition != value)
                {
                    _InitialPosition = value;
                    OnPropertyChanged("InitialPosition");
                }
            }
        }

        private Position _InitialPosition;

        /// <summary>
        /// Tells whether InitialPosition is relative to the preceding position or absolute; it also
        /// decides whether GetStartPosition may return InitialPosition and how Refresh updates it.
        /// </summary>
        public virtual bool IsRelativeMove
        {
            get
            { 
                return _IsRelativeMove;
            }
            set
            {
                if (_IsRelativeMove != value)
                {
                    _IsRelativeMove = value;
                    OnPropertyChanged("IsRelativeMove");
                }
            }
        }

        private bool _IsRelativeMove;

        /// <summary>
        /// Size of the plain grid; GetMaxOffset and ToString use it directly even when the offset
        /// grid is selected.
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

        /// <summary>
        /// Distance between neighbouring columns before the column sign is applied; see
        /// CorrectedColumnPitch.
        /// </summary>
        public double ColumnPitch
        {
            get { return _ColumnPitch; }
            set
            {
                _ColumnPitch = value;
                OnPropertyChanged("ColumnPitch");
            }
        }

        private double _ColumnPitch;

        /// <summary>
        /// Distance between neighbouring rows; unlike the column pitch it is used without a sign.
        /// </summary>
        public double RowPitch
        {
            get { return _RowPitch; }
            set
            {
                _RowPitch = value;
                OnPropertyChanged("RowPitch");
            }
        }

        private double _RowPitch;

        /// <summary>
        /// Enables the second grid described by OffsetX, OffsetY, OffsetRows and OffsetCols. It
        /// gates SelectOffsetMatrix, but turning it off does not clear a SelectOffsetMatrix that is
        /// already true.
        /// </summary>
        public bool OffsetMatrix
        {
            get
            {
                return _offsetMatrix;
            }
            set
            {
                if (_offsetMatrix != value)
                {
                    _offsetMatrix = value;
                    OnPropertyChanged("OffsetMatrix");
                }
            }
        }

        private bool _offsetMatrix;

        /// <summary>
        /// Origin shift of the offset grid; it reaches the cell offset only through Offset_X while
        /// SelectOffsetMatrix is true.
        /// </summary>
        public double OffsetX
        {
            get
            {
                return _offsetX;
            }
            set
            {
                if (_offsetX != value)
                {
                    _offsetX = value;
                    OnPropertyChanged("OffsetX");
                }
            }
        }

        private double _offsetX;

        public double OffsetY
        {
            get
            {
                return _offsetY;
            }
            set
            {
                if (_offsetY != value)
                {
                    _offsetY = value;
                    OnPropertyChanged("OffsetY");
                }
            }
        }

        private double _offsetY;

        /// <summary>
        /// Row count of the offset grid, used in place of Rows through NrRows while that grid is
        /// selected.
        /// </summary>
        public int OffsetRows
        {
            get
            {
                return _offsetRows;
            }
            set
            {
                if (_offsetRows != value)
                {
                    _offsetRows = value;
                    OnPropertyChanged("OffsetRows");
                }
            }
        }

        private int _offsetRows;

        /// <summary>
        /// Column count of the offset grid, used in place of Columns through NrColumns while that
        /// grid is selected.
        /// </summary>
        public int OffsetCols
        {
            get
            {
                return _offsetCols;
            }
            set
            {
                if (_offsetCols != value)
                {
                    _offsetCols = value;
                    OnPropertyChanged("OffsetCols");
                }
            }
        }

        private int _offsetCols;


        /// <summary>
        /// Name (not describing in these cases) is unchanged, but should be accessible in a obvious alternative name
        /// </summary>
        public string OriginalName
        {
            get { return Name; }
        }

        /// <summary>
        /// List of unavailable names
        /// </summary>
        public IEnumerable<string> UnavailableNames
        {
            // Names already used under the parent, minus this matrix's own name so the current
            // name stays valid while editing; ToList takes a snapshot.
            get { return GetParent().GetUnavailableNames().Where(n => n != Name).ToList(); }
        }

        public TypePathSorter MatrixDirection
        {
            get { return _matrixDirection; }
            set
            {
                if (_matrixDirection != value)
                {
                    _matrixDirection = value;
                    OnPropertyChanged("MatrixDirection");
                }
            }
        }

        private TypePathSorter _matrixDirection;

        /// <summary>
        /// Last offset written to the log by GetOffset; it starts as a default Position, so the
        /// first call logs unless its offset equals that default.
        /// </summary>
        private Position _rememberedoffsetpos = new Position();

        /// <summary>
        /// Marks the entry with the DefineMatrix command type.
        /// </summary>
        public MatrixEntry() { CommandType = (byte)ENAutomationCommandTypes.DefineMatrix; }

        #region AutomationEntry functions

        public override PositionWithIsRelative CalculatePosition(PositionWithIsRelative poswithisrelative, FiducialPosition fiducialposition,
                                                                   Position calculatedstartpos)
        {
            // MatrixEntry will not set the homeposition, but all of its MatrixElementEntries will call this method for every element inside the container.
            if (InitialPosition == null)
            {
                // No taught start: the incoming position is kept and the active cell's offset is
                // added as a relative displacement. For example, cell (2,1) with sign 1, no offset
                // grid, ColumnPitch 3 and RowPitch 4 adds (6,4).
                return PositionWithIsRelative.Add(CalculateMoveHelpersForAutomationEntries.ReturnSamePositionForCalculation(poswithisrelative), new PositionWithIsRelative(GetOffset(), true), false);
            }

            // With a taught start, the position is first worked out from InitialPosition (relative
            // or absolute per IsRelativeMove, with the fiducial and calculated start position),
            // then the cell offset is added; the last Add flag differs from the branch above.
            return PositionWithIsRelative.Add(CalculateMoveHelpersForAutomationEntries.CalculateMovementPosition(poswithisrelative,
                                                                                                                  new PositionWithIsRelative(
                                                                                                                      InitialPosition, IsRelativeMove), fiducialposition, calculatedstartpos), new PositionWithIsRelative(GetOffset(), true), true); 
        }

        public override Position GetStartPosition()
        {
            // Only an absolute InitialPosition can serve as the start; a relative one, or none,
            // defers to the base container's start position.
            if (InitialPosition != null && !IsRelativeMove)
                return InitialPosition;
            return base.GetStartPosition();
        }

        ////////////////////////
        /// Executing the automation command
        /////////////////////////
        public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            // Executing the definition itself performs no move or action and completes at once.
            return Task.CompletedTask;
        }

        public override Task MoveToAsync(IndexedAutomationEntry indexedEntry)
        {
            // The indexed entry is set before CalculateMove, which works from it, and is cleared
            // before returning.
            SetIndexedAutomationEntry(indexedEntry);

            var tester = GetTester();
            var rs = GetActiveRunSettings();

            if (InitialPosition != null)
            {
                // The parent is switched to tool stage position before the target is calculated.
                Parent.ToToolStagePosition(false);

                Position absolutecalcpos = CalculateMoveHelpersForIndexedItems.CalculateMove(indexedEntry, false);
                // CalculateMove can return null, in which case no move is made.
                if (absolutecalcpos != null)
                {
                     TesterServices.GotoPosition(
                        tester,
                        rs,
                        Parent.EasyAutomation,
                        this,
                        absolutecalcpos,
                        
                        rs.MaxSpeed, true, false); // In moves to matrix entry, always move high speed!!!
                }
            }
            ClearIndexedAutomationEntry();
            return Task.CompletedTask;
        }

        public static string CreateFilterPostFix(string postfix)
        {
            // Joins a multi-line postfix into one '|'-separated filter, for example "a\nb" becomes
            // "a|b"; null or empty input gives null, not an empty string.
            if (string.IsNullOrEmpty(postfix))
                return null;
            // add filtering character
            return postfix.Replace("\n", "|");
        }

        public List<MatrixElementEntry> GetMatrixElements()
        {
            // Elements are matched by name. The parent's direct entries are searched first, and
            // the automation's entries only if none are found there; null comes back only when the
            // parent has none and there is no automation.
            List<MatrixElementEntry> list = Parent.AutomationEntries.OfType<MatrixElementEntry>().Where(e => e.Name == Name).ToList();
            if (list?.Count > 0)
                return list;

            var atm = GetAutomation();
            if (atm == null) return null;

            return atm.AutomationEntries.OfType<MatrixElementEntry>().Where(e => e.Name == Name).ToList();
        }

        public override string ToString()
        {
            // For example, a 3-by-2 matrix named M with a 2-by-1 offset grid prints "Set matrix
            // entry, name: 'M', X 3, Y 2, Offset matrix, X 2, Y 1".
            string extraInfoForOffsetMatrix = OffsetMatrix ? 
                string.Format(", Offset matrix, X {0}, Y {1}", OffsetCols, OffsetRows) : "";
     
            return string.Format("Set matrix entry, name: '{0}', X {1}, Y {2}{3}", Name, Columns, Rows, extraInfoForOffsetMatrix);
        }

        public AutomationEntryContainer GetContainer()
        {
            return this;
        }

        #endregion

        public bool IsFiducial()
        {
            return false;
        }

        public bool SupportsAdd()
        {
            return true;
        }

        public override int GetNrOfRepeats()
        {
            return 0; // this entry does not repeat the sub-elements in the container
        }

        /// <summary>
        /// Total locations to test over all same-named element entries in the automation, times the
        /// base count; for example, elements with 4 and 6 locations and a base count of 2 give 20.
        /// GetAutomation must return an AutomationEntryContainer, or the cast throws.
        /// </summary>
        public override int GetNrOfExecutions()
        {
            return
                ((AutomationEntryContainer)GetAutomation()).GetEntriesOfType<MatrixElementEntry>().Where(entry => entry.Name == Name).
                    ToList().Sum(e => e.GetTotalNumberOfLocationsToTest())*base.GetNrOfExecutions();
        }

        public override bool SupportEditAction => false;

        public override bool SupportEditRefresh => true;

        public override bool SupportEditMove => true;

        /// <summary>
        /// Called from matrix element entry container
        /// </summary>
        /// <param name="repeatNr">Current repeat</param>
        public virtual string SetCurrentRepeatNr(int repeatNr)
        {
            // The plain matrix adds no repeat-specific text and returns null; the method is
            // virtual so a subclass can supply one.
            return null;
        }

        public override void Refresh(IndexedAutomationEntry indexedEntry)
        {
            // Refresh changes nothing when no tool position is available.
            Position currentToolPosition = GetToolPosition();
            if (currentToolPosition != null)
            {
                if (IsRelativeMove)
                {
                    // refresh the postion by looking at previous indexedentries relative movements. 
                    Position relmove = CalculateMoveHelpersForIndexedItems.RefreshPosition(
                        indexedEntry, currentToolPosition);
                    if (relmove != null)
                    {
                        if (InitialPosition == null)
                            InitialPosition = relmove;
                        else // if InitialPosition is set to absolute position, then the refreshed position is that position. 
                            InitialPosition = Position.Add(InitialPosition, relmove);
                    }

                }
                else
                    // refresh   determined by comparing with preceding indexed entries moves. 
                    InitialPosition = currentToolPosition;
            }
        }

        public void ResetRepeatNr()
        {
            
        }

        public bool ExceptionMayBeSwallowedToContinueWithNextLeadframe(WELRORAApplicationException ex)
        {
            return false;
        }

        public virtual Position GetOffset()
        {
            // Displacement of the active cell: x = sign*Offset_X + column*sign*ColumnPitch, y =
            // Offset_Y + row*RowPitch, with z and p kept at zero. For example, sign 1, no offset
            // grid, ColumnPitch 2, RowPitch 3 and cell (4,1) give (8,3).
            Position res = new Position
                          {
                               x = ColumnSign*Offset_X + CurrentActiveColumn*CorrectedColumnPitch,
                               y = Offset_Y + CurrentActiveRow*RowPitch,
                               z = 0,
                               p = 0
                          };

            // The log line is written only when the offset differs from the last one logged, so
            // repeated calls for the same cell do not flood the log; numbers use the invariant
            // culture, so the decimal separator does not depend on locale.
            if (!_rememberedoffsetpos.Equals(res)) // some performance saving!
            {
                SetLogAutomationMessage(string.Format("Matrix {0}, Offset X,Y {1},{2}; active x,y {3},{4}, x,y pitch {5},{6}",
                    Name, Offset_X.ToString(CultureInfo.InvariantCulture), Offset_Y.ToString(CultureInfo.InvariantCulture),
                    CurrentActiveColumn, CurrentActiveRow,
                    CorrectedColumnPitch.ToString(CultureInfo.InvariantCulture), RowPitch.ToString(CultureInfo.InvariantCulture)));
                _rememberedoffsetpos = res;
            }

            return res;
        }

        public virtual Position GetMaxOffset()
        {
            // Uses Columns and Rows of the plain grid, not NrColumns and NrRows, and points one
            // pitch past the last cell; for example, 3 columns at pitch 2 with sign 1 and no
            // offset give x = 6, while the last cell sits at 4.
            return new Position
                   {x = ColumnSign*Offset_X + Columns*CorrectedColumnPitch, 
                       y = Offset_Y + Rows*RowPitch, z = 0, p = 0};
        }

        public void GetMatrixParameters(out int rows, out int cols, out double offsetx, out double offsety)
        {
            // The counts follow the selected grid, but the offsets returned are the raw OffsetX
            // and OffsetY whether or not the offset grid is selected.
            rows = NrRows;
            cols = NrColumns;
            offsetx = OffsetX;
            offsety = OffsetY;
        }

        /// <summary>
        /// Zero-based indices of the active cell; SetCurrentActiveCell writes them after its bounds
        /// checks, and GetOffset and the postfix methods read them.
        /// </summary>
        internal int CurrentActiveColumn;
        internal int CurrentActiveRow;

        public virtual void SetCurrentActiveCell(int x, int y)
        {
            // When a check fails an exception is thrown and the previous active cell is kept.
            // Messages show one-based values: x = 3 in a 3-column grid is reported as 4 against a
            // maximum of 3. This first check reports both axes when both are out of range; the
            // next two report a single axis.
            if (x >= NrColumns && y >= NrRows)
                throw new RunAutomationException("Please check the automation recipe. When the automation has been triggered from remote, the E142 mapdata returned from the remote computer (containing a detailed list of the units to test) " +
                        "might not match the layout definitions of the automation recipe. " + string.Format(
                            "The current (X,Y) values ({0},{1}) exceed the maximum (X,Y) of ({2},{3}). " +
                            "Please check the Use Matrix entries for the matrix named {4} for incorrect values!",
                            x + 1, y + 1, NrColumns, NrRows, Name), AutomationApplicationErrors.MatrixElementsOutsideBounds);

            if (x >= NrColumns)
                throw new RunAutomationException("Please check the automation recipe. When the automation has been triggered from remote, the E142 mapdata returned from the remote computer (containing a detailed list of the units to test) " +
                        "might not match the layout definitions of the automation recipe. " +
                        string.Format("The current X value {0} exceeds the current number maximum of {1}. " +
                        "Please check the Use Matrix entries for the matrix named {2} for incorrect values!",
                        x + 1, NrColumns, Name ), AutomationApplicationErrors.MatrixElementsOutsideBounds);

            if (y >= NrRows)
                throw new RunAutomationException("Please check the automation recipe. When the automation has been triggered from remote, the E142 mapdata returned from the remote computer (containing a detailed list of the units to test) " +
                        "might not match the layout definitions of the automation recipe. " +
                        string.Format("The current Y value {0} exceeds the current number maximum Y value of {1}. " +
                        "Please check the Use Matrix entries for the matrix named {2} for incorrect values!",
                        y + 1, NrRows, Name), AutomationApplicationErrors.MatrixElementsOutsideBounds);

            CurrentActiveColumn = x;
            CurrentActiveRow = y;
        }

        public override string GetCurrentCellPostfix()
        {
            string s = base.GetCurrentCellPostfix();

            // For example, with the offset grid not selected and cell (2,5), this appends
            // "o:0c:2r:5" to the base postfix.
            string b = !SelectOffsetMatrix ? "0" : "1";
            return String.Format("{0}o:{1}c:{2}r:{3}",s, b, CurrentActiveColumn, CurrentActiveRow);
        }

        public override string GetCurrentCellAndMatrixPostfix()
        {
            string s = base.GetCurrentCellAndMatrixPostfix();
            // Appends "Name|column|row|" after the base text, for example "M|2|5|" for cell (2,5).
            return string.Format("{0}{1}|{2}|{3}|",s, Name, CurrentActiveColumn, CurrentActiveRow);
        }

        public override IList<Point> GetCurrentMatrixElementNested()
        {
            var lop = base.GetCurrentMatrixElementNested();
            // Adds this matrix's active cell at the end of the list returned by the base method.
            lop.Add(new Point(CurrentActiveColumn,CurrentActiveRow));
            return lop;
        }

        public void SetName(string newName)
        {
            if (newName != Name)
            {
                // rename all elements as well
                List<MatrixElementEntry> list = GetAutomation().GetEntriesOfType<MatrixElementEntry>().Where(entry => entry.Name == Name).ToList();

                // The old name is taken out of the known names before the new one is registered,
                // so the entry is never listed under both names.
                RemoveNameFromKnownNames(Name);
                Name = newName;
                AddNameToKnownNames(newName);

                foreach (MatrixElementEntry element in list) element.Name = newName;
            }
        }

        public void GetPosition(out Position position, out bool isrelative)
        {
            position = InitialPosition;
            isrelative = IsRelativeMove;
        }

        public void SetPosition(Position position, bool isrelative)
        {
            // Both values go through their properties, so each raises its own change notification
            // when it differs.
            InitialPosition = position;
            IsRelativeMove = isrelative;
        }

        public void SetIsRelative(bool isrelative)
        {
            IsRelativeMove = isrelative;
        }

        public bool CanCalculatePosition()
        {
            return false;
        }

        public bool IsContainer()
        {
            return true;
        }

        public BasePELVILIAVector GetToolToCameraOffset(Position calcpos)
        {
            var tester = GetTester();

            // Returns null when the tester is already at tool position. Otherwise a fiducial entry
            // computes the offset if one is found and the stage is at its camera position; failing
            // that, the tester computes it from the current stage position and the target.
            if (tester.IsAtToolPosition) // shortcut if already at tool position the toolToCameraOffset is always zero
                return null;

            // if this matrix starts with a fiducial entry, and we are at the fiducial, then ..
            SetFiducialEntry fle = FindFiducialEntry();
            if (fle != null && tester.CurrentStagePosition == fle.FiducialCameraPosition) 
                // this call to a level below the car park level might be too heavy, but I think the 
                // fiducial is better placed within the automation than determining the offset at run time
                // and adjusting the tool height based on it.
                return fle.GetToolToCameraOffset(calcpos);

            return tester.GetSensorSpecificOffsetFromToolToCameraAccurate(tester.CurrentStagePosition, calcpos, true);
        }
    }
}
