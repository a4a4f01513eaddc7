/*
 * Draws a matrix as a WPF grid of clickable cells and lets the user mark cells as selected,
 * nesting one child canvas per submatrix inside each cell when the matrix has submatrices. Each
 * canvas keeps its own selectable and selected location lists, and a canvas finds its parent
 * through the WPF Parent, which is only set once the child sits in the parent's Children.
 * Initialise must run on a parent before its children, because a child reads which of the parent's
 * cells are selectable. Cells are identified by pipe-separated path strings that chain every
 * ancestor's name and position. StoreLocationsInSubmatrices writes the selection back into the
 * matrix elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using AutomationModel.Entries;
using AutomationModel.Matrices;
using JetBrains.Annotations;
using WELRORA.UtilsManaged;

namespace AutomationModel.Views
{
    public class MatrixSelectionCanvas : Canvas
    {
        private readonly AutomationContainerWithNameAndDescription _containerEntry;
        private readonly int _rows;
        private readonly int _columns;
        private readonly string _name;
        private readonly string _description;
        private readonly ENMatrixType _matrixType;
        /// <summary>
        /// The single highlighted cell, drawn blue; it is set only when a selectedCell string
        /// passed to Initialise exactly matches a cell path.
        /// </summary>
        private MatrixLocation _selectedLocation;
        /// <summary>
        /// Cells that may be clicked; in a canvas holding submatrices these are the positions of
        /// the child canvases. Entries can repeat, for example when a cell matches several
        /// selectable strings.
        /// </summary>
        private readonly List<MatrixLocation> _selectableLocations = new List<MatrixLocation>();
        /// <summary>
        /// For a canvas with submatrices, StoreLocationsInSubmatrices rebuilds this list from the
        /// children that have any selection.
        /// </summary>
        private readonly List<MatrixLocation> _selectedLocations = new List<MatrixLocation>();
        /// <summary>
        /// Set only while this canvas is a direct child of another MatrixSelectionCanvas; null for
        /// the root canvas.
        /// </summary>
        [CanBeNull]
        private MatrixSelectionCanvas _parentSelectionCanvas
        {
            get { return Parent as MatrixSelectionCanvas; }
        }

        /// <summary>
        /// Text for the cell under the mouse; the setter copies it up the parent chain, so the root
        /// always holds the latest hover text from any depth.
        /// </summary>
        private string _currentHoverLocation;
        public string CurrentHoverLocation
        {
            get { return _currentHoverLocation; }
            private set
            {
                _currentHoverLocation = value;
                if (_parentSelectionCanvas != null) 
                    _parentSelectionCanvas.CurrentHoverLocation = value;
            }
        }

        /// <summary>
        /// Raised after selection changes and once during Initialise; carries no data, so handlers
        /// must query the canvas.
        /// </summary>
        public event EventHandler LocationSelected;

        /// <summary>
        /// Builds a canvas for a matrix entry with the default matrix type, so row and column
        /// selectors can be shown.
        /// </summary>
        public MatrixSelectionCanvas(MatrixEntry matrixEntry)
        {
            _containerEntry = matrixEntry;
            _name = matrixEntry.Name;
            // Falls back to the name so the hover text in LocationInParent is never blank.
            _description = string.IsNullOrWhiteSpace(matrixEntry.Description) ? matrixEntry.Name : matrixEntry.Description;
            _rows = matrixEntry.NrRows;
            _columns = matrixEntry.NrColumns;
        }

        /// <summary>
        /// Builds a one-column lead-frame strip with no container entry, so Initialise draws plain
        /// cells and makes every slot selectable.
        /// </summary>
        public MatrixSelectionCanvas(int slots, string name)
        {
            _rows = slots;
            _columns = 1;
            _name = name;
            _description = name;
            _matrixType = ENMatrixType.LeadFrame;
        }

        /// <summary>
        /// _description stays null here; LocationInParent never reads it for the LeadFrame type.
        /// </summary>
        public MatrixSelectionCanvas([NotNull] AutomationContainerWithNameAndDescription leadframeEntry, int slots, string name)
        {
            _containerEntry = leadframeEntry;
            _rows = slots;
            _columns = 1;
            _name = name;
            _matrixType = ENMatrixType.LeadFrame;
        }

        /// <summary>
        /// Populates the canvas and, through recursion, every nested submatrix canvas. The cell
        /// contents are fixed once this runs, and it is meant to run once per canvas because the
        /// selectable list is only ever added to.
        /// </summary>
        public void Initialise([CanBeNull] IEnumerable<string> selectableCells, [CanBeNull] string selectedCell)
        {
            Background = Brushes.Black;
            AddBorder();
            // Without a container, plain cells are drawn. With no explicit selectable list, only
            // submatrices that have an element marked SelectDuringRun, directly or one level down,
            // get canvases. With an explicit list, every direct submatrix gets one.
            var submatrices = _containerEntry == null
                                  ? new List<MatrixEntry>()
                                  : selectableCells == null
                                      ? _containerEntry.GetDirectSubmatrices().Where(
                                          m => m.GetSubmatrixElements().Any(e => e.SelectDuringRun) ||
                                               m.GetMatrixElements().Any(e => e.SelectDuringRun)).ToList()
                                      : _containerEntry.GetDirectSubmatrices();
            // With k submatrices, each cell receives k child canvases tagged with the same
            // location; the SizeChanged handler lays them out side by side.
            if (submatrices.Count > 0)
                foreach (MatrixEntry submatrix in submatrices)
                    for (int x = 0; x < _columns; x++)
                        for (int y = 0; y < _rows; y++)
                            Children.Add(GetMatrixSelectionCanvas(submatrix, x, y));
            else
                AddCells();
            // Layout happens only in the size handler, so nothing is positioned until the canvas
            // is first measured.
            SizeChanged += MatrixSelectionCanvas_SizeChanged;
            UpdateSelectableCells(selectableCells, selectedCell);
            UpdateCellColors();
            OnLocationSelected();
            // Children initialise after this canvas has filled _selectableLocations, because
            // UpdateSelectableCellsBasedOnMatrixElements in a child checks its own tag against
            // that list.
            foreach (MatrixSelectionCanvas child in Children.OfType<MatrixSelectionCanvas>())
                child.Initialise(selectableCells, selectedCell);
        }

        /// <summary>
        /// Returns the full path string of every selectable cell in the tree, with children's cells
        /// first. Only cell rectangles count, so a canvas that holds submatrices contributes
        /// nothing of its own.
        /// </summary>
        [NotNull]
        public ICollection<string> GetAllSelectableLocations()
        {
            List<string> result = new List<string>();
            foreach (MatrixSelectionCanvas child in Children.OfType<MatrixSelectionCanvas>())
                result.AddRange(child.GetAllSelectableLocations());
            // Matches on X and Y explicitly rather than on the location object.
            foreach (Rectangle rect in Children.OfType<Rectangle>().Where(
                r => _selectableLocations.Any(l => (r.Tag as MatrixLocation)?.X == l.X &&
                                                   (r.Tag as MatrixLocation)?.Y == l.Y)))
                result.Add(GetCellAndMatrixPostfix(rect.Tag as MatrixLocation));
            return result;
        }

        /// <summary>
        /// Copies the on-screen selection into the matrix elements, working bottom-up. Children are
        /// processed first, and each adds its own position to the parent's list when it has any
        /// selection. That lets a parent record which submatrix positions are in use.
        /// </summary>
        public void StoreLocationsInSubmatrices(int nestLevel = 0)
        {
            // The clear must come before the recursion, because the children refill this list
            // during it.
            if (Children.OfType<MatrixSelectionCanvas>().Any())
                _selectedLocations.Clear();
            foreach (MatrixSelectionCanvas child in Children.OfType<MatrixSelectionCanvas>())
                child.StoreLocationsInSubmatrices(1 + nestLevel);
            if (_parentSelectionCanvas != null)
                if (_selectedLocations.Count > 0 &&
                    !_parentSelectionCanvas._selectedLocations.Contains(Tag as MatrixLocation))
                {
                    MatrixLocation location = Tag as MatrixLocation;
                    _parentSelectionCanvas._selectedLocations.Add(location);
                }
            // Points the ancestors' active cell at this canvas's position before the elements are
            // updated.
            SetMatrixPosition();
            var matrixEntry = _containerEntry as MatrixEntry;
            if (matrixEntry != null)
            {
                // Uses the same element filter as UpdateSelectableCellsBasedOnMatrixElements, so
                // the selection goes back to the elements that produced the selectable cells.
                var matrixElements =
                    matrixEntry.GetMatrixElements()
                        .Where(
                            e => e.SelectDuringRun ||
                            e.GetMatrix(e.Name).GetSubmatrixElements().Exists(f => f.SelectDuringRun)).ToList();
                // The first matching element receives this canvas's selected list; every other
                // matching element is given an empty list.
                if (matrixElements.Count > 0)
                    matrixElements.First().Locations = _selectedLocations;
                for (int i = 1; i < matrixElements.Count; i++)
                    matrixElements[i].Locations = new List<MatrixLocation>();
            }
        }

        /// <summary>
        /// Collects the path strings of selected cells, children first. A canvas without its own
        /// cell rectangles skips its list, because that list holds submatrix positions rather than
        /// real cells.
        /// </summary>
        [NotNull]
        public List<string> GetSelectedLocationStrings()
        {
            List<string> result = new List<string>();
            foreach (MatrixSelectionCanvas child in Children.OfType<MatrixSelectionCanvas>())
                result.AddRange(child.GetSelectedLocationStrings());
            // Only canvases that draw cell rectangles pass this check.
            if (Children.OfType<Rectangle>().Any(r => r.Tag is MatrixLocation))
                foreach (MatrixLocation location in _selectedLocations)
                    result.Add(GetCellAndMatrixPostfix(location));
            return result;
        }

        /// <summary>
        /// Restores the selection from path strings, recursively. A cell is selected when its path
        /// is a prefix of any given string. For example, "M|0|1|S|2|0|" selects (0,1) in root M and
        /// (2,0) in child S. The trailing pipe keeps "M|1|1|" from matching "M|1|10|".
        /// </summary>
        public void SetSelectedLocationStrings(IEnumerable<string> locations)
        {
            _selectedLocations.Clear();
            // A disabled matrix keeps an empty selection; its children, colours and event are left
            // untouched.
            if (_containerEntry != null && IsDisabled(_containerEntry))
                return;
            foreach (string locationStr in locations)
                for (int x = 0; x < _columns; x++)
                    for (int y = 0; y < _rows; y++)
                    {
                        MatrixLocation location = new MatrixLocation(x, y);
                        if (locationStr.StartsWith(GetCellAndMatrixPostfix(location)) &&
                            !_selectedLocations.Contains(location))
                            _selectedLocations.Add(location);
                    }
            // Every child sees the full string list and keeps only the strings that start with its
            // own path.
            foreach (MatrixSelectionCanvas child in Children.OfType<MatrixSelectionCanvas>())
                child.SetSelectedLocationStrings(locations);
            OnLocationSelected();
            UpdateCellColors();
        }

        /// <summary>
        /// Walks up the tree, telling each ancestor's entry that its active cell is the position of
        /// the child on the path. It does nothing when the parent's entry does not support cell
        /// selection.
        /// </summary>
        private void SetMatrixPosition()
        {
            if (_parentSelectionCanvas != null)
            {
                var matrixEntry = _parentSelectionCanvas._containerEntry as IAutomationEntryWithCellSelection;
                if (matrixEntry != null)
                {
                    MatrixLocation location = this.Tag as MatrixLocation;
                    matrixEntry.SetCurrentActiveCell(location.X, location.Y);
                    _parentSelectionCanvas.SetMatrixPosition();
                }
            }
        }

        /// <summary>
        /// The dashed outline has no Tag, which is how the size handler tells it apart from the
        /// cells.
        /// </summary>
        private void AddBorder()
        {
            Children.Add(new Rectangle()
            {
                Fill = Brushes.Black,
                Stroke = Brushes.White,
                StrokeDashArray = new DoubleCollection(new[] {2d, 1d}),
            });
        }

        /// <summary>
        /// Adds one rectangle per cell, then red triangle selectors. Row selectors carry X = -1 and
        /// column selectors carry Y = -1, and the handlers use those tags to decide what to select.
        /// </summary>
        private void AddCells()
        {
            for (int x = 0; x < _columns; x++)
                for (int y = 0; y < _rows; y++)
                    Children.Add(GetRectangle(x, y));
            if (ShowRowSelector())
                for (int y = 0; y < _rows; y++)
                    Children.Add(GetSelector(-1, y));
            if (ShowColumnSelector())
                for (int x = 0; x < _columns; x++)
                    Children.Add(GetSelector(x, -1));
        }

        /// <summary>
        /// Fills _selectableLocations from one of three sources: an explicit list of path strings,
        /// the matrix elements of a MatrixEntry container, or, failing both, every cell.
        /// </summary>
        private void UpdateSelectableCells([CanBeNull] IEnumerable<string> selectableCells, [CanBeNull] string selectedCell)
        {
            if (selectableCells != null)
            {
                for (int x = 0; x < _columns; x++)
                    for (int y = 0; y < _rows; y++)
                    {
                        MatrixLocation location = new MatrixLocation(x, y);
                        foreach (string cell in selectableCells)
                        {
                            // Prefix matching lets a string for a deeper cell make its enclosing
                            // position selectable.
                            if (cell != null && cell.StartsWith(GetCellAndMatrixPostfix(location)))
                                _selectableLocations.Add(location);
                            // Exact match only; the last matching cell wins.
                            if (selectedCell != null && selectedCell == GetCellAndMatrixPostfix(location))
                                _selectedLocation = location;
                        }
                    }
                return;
            }
            // Lead-frame canvases and containers that are not a MatrixEntry end up in the else
            // branch, so all their cells are selectable.
            var matrixEntry = _containerEntry as MatrixEntry;
            if (matrixEntry != null)
                UpdateSelectableCellsBasedOnMatrixElements(matrixEntry);
            else
                for (int x = 0; x < _columns; x++)
                    for (int y = 0; y < _rows; y++)
                        _selectableLocations.Add(new MatrixLocation(x, y));
        }

        /// <summary>
        /// Recursively gathers every disabled MatrixElementEntry under the container and all nested
        /// container references, without repeats.
        /// </summary>
        [NotNull]
        private static IEnumerable<MatrixElementEntry> GetDisabledMatrixElements(IAmContainerReference container)
        {
            List<AutomationEntry> entries = container.AutomationEntries;
            List<MatrixElementEntry> disabledElements =
                entries.Where(e => e is MatrixElementEntry && e.IsDisabled).Cast<MatrixElementEntry>().ToList();
            foreach (AutomationEntry entry in entries)
            {
                IAmContainerReference child = entry as IAmContainerReference;
                if (child != null)
                    disabledElements.AddRange(GetDisabledMatrixElements(child));
            }
            return disabledElements.Distinct();
        }

        /// <summary>
        /// A container counts as disabled when its own flag is set or when any disabled matrix
        /// element anywhere in its automation has the same name. It returns false before either
        /// check when there is no automation.
        /// </summary>
        private bool IsDisabled([NotNull] AutomationContainerWithNameAndDescription container)
        {
            Automation automation = container.GetAutomation();
            if (automation == null)
                return false;
            bool isDisabledInFlowOperation = GetDisabledMatrixElements(automation).ToList().Exists(
                m => m.Name.Equals(container.Name));
            return container.IsDisabled || isDisabledInFlowOperation;
        }

        /// <summary>
        /// Decides which cells are selectable from each element's Row and Column values, which are
        /// 1-based. -1 picks a shuffled position, and -3 or stored Locations use those locations. A
        /// value of 0 or below on one axis means the whole column or row, and on both axes means
        /// every cell. For example, Row = 2 and Column = 3 gives MatrixLocation(2, 1).
        /// </summary>
        private void UpdateSelectableCellsBasedOnMatrixElements([NotNull] MatrixEntry matrixEntry)
        {
            // A child canvas whose position is not selectable in its parent stays entirely
            // unselectable.
            if (_parentSelectionCanvas != null &&
                !_parentSelectionCanvas._selectableLocations.Contains(Tag as MatrixLocation))
                return;
            if (IsDisabled(matrixEntry))
                return;
            foreach (MatrixElementEntry element in matrixEntry.GetMatrixElements()
                .Where(e => e.SelectDuringRun || e.GetMatrix(e.Name).GetSubmatrixElements().Exists(f => f.SelectDuringRun))
            )
            {
                // Candidate rows and columns run from 1 to the size, and the storage's shuffle
                // methods supply a value for -1.
                MatrixStorage storage = new MatrixStorage()
                {
                    MatrixName = _name,
                    RandomizedCols = new List<int>(Enumerable.Range(1, _columns)),
                    RandomizedRows = new List<int>(Enumerable.Range(1, _rows))
                };

                int row = element.Row;
                int col = element.Column;
                // The count is zero only when the matrix has no rows, in which case row 1 is used.
                if (row == -1)
                {
                    row = storage.RandomizedRows.Count == 0 ? 1 : storage.ShuffleRowStorage();
                }
                if (col == -1)
                {
                    col = storage.RandomizedCols.Count == 0 ? 1 : storage.ShuffleColStorage();
                }
                SetMatrixPosition();
                // Stored locations take precedence over row and column. When row or column is -3
                // and no locations are stored, nothing is added for this element.
                if (row == -3 || col == -3 || element.Locations != null)
                {
                    if (element.Locations != null)
                    {
                        foreach (MatrixLocation location in element.Locations)
                        {
                            // A negative X in a stored location stands for the whole row Y, and a
                            // negative Y for the whole column X.
                            if (location.X >= 0 && location.Y >= 0)
                                _selectableLocations.Add(location);
                            else if (location.X < 0)
                            {
                                for (int x = 0; x < _columns; x++)
                                    _selectableLocations.Add(new MatrixLocation(x, location.Y));
                            }
                            else
                            {
                                for (int y = 0; y < _rows; y++)
                                    _selectableLocations.Add(new MatrixLocation(location.X, y));
                            }
                        }
                    }
                }
                else if (row <= 0 && col <= 0)
                    _selectableLocations.AddRange(Children.OfType<FrameworkElement>().Where(r => r.Tag is MatrixLocation).Select(r => r.Tag as MatrixLocation));
                else if (col > 0 && row <= 0)
                    _selectableLocations.AddRange(GetColumnLocations(col - 1));
                else if (row > 0 && col <= 0)
                    _selectableLocations.AddRange(GetRowLocations(row - 1));
                else if (row > 0 && col > 0)
                    _selectableLocations.Add(new MatrixLocation(col - 1, row - 1));
            }
        }

        /// <summary>
        /// Builds the cell's full path from the root down. For example, cell (2,3) in "Block"
        /// sitting at (1,0) inside root "Tray" gives "Tray|1|0|Block|2|3|". The root adds no
        /// prefix.
        /// </summary>
        [NotNull]
        private string GetCellAndMatrixPostfix([NotNull] MatrixLocation matrixLocation)
        {
            string prefix = _parentSelectionCanvas?.GetCellAndMatrixPostfix(Tag as MatrixLocation) ?? "";
            return $"{prefix}{_name}|{matrixLocation.X}|{matrixLocation.Y}|";
        }

        /// <summary>
        /// Colour priority: the highlighted cell is blue, selected cells are green, selectable
        /// cells have a red outline on dark grey, and everything else is grey.
        /// </summary>
        private void UpdateCellColor(MatrixLocation location, Rectangle rect)
        {
            if (_selectedLocation != null && _selectedLocation.Equals(location))
                rect.Stroke = rect.Fill = Brushes.Blue;
            else if (_selectedLocations.Contains(location))
                rect.Stroke = rect.Fill = Brushes.Green;
            else if (_selectableLocations.Contains(location))
            {
                rect.Stroke = Brushes.Red;
                rect.Fill = new SolidColorBrush(Color.FromRgb(40, 40, 40));
            }
            else
                rect.Stroke = rect.Fill = Brushes.Gray;
        }

        private void UpdateCellColors()
        {
            foreach (Rectangle rect in Children.OfType<Rectangle>().Where(r => r.Tag is MatrixLocation))
            {
                MatrixLocation location = rect.Tag as MatrixLocation;
                UpdateCellColor(location, rect);
            }
        }

        /// <summary>
        /// Recomputes every child's position from the current size, using a 4-pixel border and a
        /// 2-pixel gap between cells.
        /// </summary>
        private void MatrixSelectionCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            const int border = 4;
            const int margin = border / 2;
            // Example: with a width of 200 and 4 columns, borderWidth = 4*2 + 8 = 16 and the cell
            // width is (200 - 16) / 4 = 46.
            int borderWidth = _columns * margin + 2 * border;
            int borderHeight = _rows * margin + 2 * border;
            double width = Math.Max(0, (ActualWidth - borderWidth) / _columns);
            double height = Math.Max(0, (ActualHeight - borderHeight) / _rows);

            // Only the dashed outline has a null Tag.
            foreach (Rectangle matrixBorder in Children.OfType<Rectangle>().Where(r => r.Tag == null))
            {
                matrixBorder.Margin = new Thickness(margin, margin, 0, 0);
                matrixBorder.Width = Math.Max(0, ActualWidth - border);
                matrixBorder.Height = Math.Max(0, ActualHeight - border);
            }
            foreach (Rectangle cell in Children.OfType<Rectangle>().Where(r => r.Tag is MatrixLocation))
            {
                MatrixLocation location = cell.Tag as MatrixLocation;
                // Continuing the example, cell X = 1 gets a left offset of floor(1*(46+2) + 4 + 1)
                // = 53.
                cell.Margin = new Thickness(
                    (Math.Floor((location.X * (width + margin) + border + 1))).ValidateThicknessComponent(),
                    (Math.Floor((location.Y * (height + margin) + border + 1))).ValidateThicknessComponent(),
                    0, 0);
                cell.Width = Math.Floor(width);
                cell.Height = Math.Floor(height);
            }
            //Here we reposition the selectors
            foreach (Polygon selector in Children.OfType<Polygon>())
            {
                // Row selectors sit at the left edge, halfway down their row; column selectors sit
                // at the top, halfway across their column.
                MatrixLocation tag = selector.Tag as MatrixLocation;
                if (tag.X == -1)
                {
                    selector.Margin = new Thickness(0,
                                                    (tag.Y * (height + 2) + height / 2).ValidateThicknessComponent(),
                                                    0, 0);
                }
                else if (tag.Y == -1)
                {
                    selector.Margin = new Thickness(
                        (tag.X * (width + 2) + width / 2).ValidateThicknessComponent(), 0, 0, 0);
                }
            }

            // Counts the canvases at (0,0), which equals the number of submatrices, because every
            // cell holds one canvas per submatrix.
            int nextLevel = Children.OfType<MatrixSelectionCanvas>().Select(c => c.Tag as MatrixLocation).Count(
                l => l.X == 0 && l.Y == 0);
            int colsNextLevel = _columns * nextLevel * border + border;
            int rowsNextLevel = _rows * border + border;
            // Example: with 2 submatrices, 3 columns and a width of 300, colsNextLevel = 28 and
            // nextWidth = 272 / 3 / 2 ≈ 45.33.
            double nextWidth = Math.Max(0, (ActualWidth - colsNextLevel)/_columns/nextLevel);
            double nextHeight = Math.Max(0, (ActualHeight - rowsNextLevel) / _rows);
            // The outer loop walks X over columns and the inner loop walks Y over rows, despite
            // the names.
            for (int indexRow = 0; indexRow < _columns; indexRow++)
            {
                for (int indexCol = 0; indexCol < _rows; indexCol++)
                {
                    var children = Children.OfType<MatrixSelectionCanvas>().Where(c => (c.Tag as MatrixLocation).X == indexRow &&
                                                              (c.Tag as MatrixLocation).Y == indexCol).ToList();
                    for (int index = 0; index < children.Count; index++)
                    {
                        MatrixSelectionCanvas sub = children[index];
                        MatrixLocation location = sub.Tag as MatrixLocation;
                        // Submatrices in one cell are placed side by side by index. In the
                        // example, index 1 at X = 2 gets a left offset of floor(5 * 49.33 + 4) =
                        // 250.
                        sub.Margin = new Thickness(
                            (Math.Floor((location.X * nextLevel + index) * (nextWidth + border) + border)).
                                    ValidateThicknessComponent(),
                            (Math.Floor((location.Y * (nextHeight + border) + border))).ValidateThicknessComponent(),
                            0, 0);
                        sub.Width = Math.Floor(nextWidth);
                        sub.Height = Math.Floor(nextHeight);
                    }
                }
            }
        }

        [NotNull]
        private Polygon GetSelector(int x, int y)
        {
            Polygon selector = new Polygon()
            {
                Fill = Brushes.Red,
                Tag = new MatrixLocation(x, y)
            };
            // X = -1 gives a right-pointing triangle for a row; anything else gives a downward one
            // for a column.
            if (x == -1)
                selector.Points = new PointCollection
                {
                    new Point(0, 0),
                    new Point(5, 5),
                    new Point(0, 10)
                };
            else
                selector.Points = new PointCollection
                {
                    new Point(0, 0),
                    new Point(5, 5),
                    new Point(10, 0)
                };
            selector.MouseUp += Selector_MouseUp;
            return selector;
        }

        /// <summary>
        /// Toggles a whole row or column across the full tree. The request is forwarded to the
        /// root, which matches cells by identifier text. If every matching selectable cell is
        /// already selected, all are deselected; otherwise all are selected.
        /// </summary>
        private void SelectLocations(string locationIdentifier)
        {
            if (_parentSelectionCanvas != null)
            {
                _parentSelectionCanvas.SelectLocations(locationIdentifier);
                return;
            }
            // Because RowInParent and ColumnInParent chain only names and Y or X values, the same
            // row of a same-named submatrix matches in every parent column. The query is lazy and
            // re-runs on each loop, but it only reads selectable lists, so it yields the same
            // cells every time.
            IEnumerable<Rectangle> cells = GetAllCells().Where(c => RowInParent(c) == locationIdentifier ||
                                                                    ColumnInParent(c) == locationIdentifier).Where(
                                                                        c =>
                                                                        (c.Parent as MatrixSelectionCanvas).
                                                                            _selectableLocations.Contains(
                                                                                c.Tag as MatrixLocation));
            bool allAlreadySelected = cells.All(
                c => (c.Parent as MatrixSelectionCanvas)._selectedLocations.Contains(c.Tag as MatrixLocation));
            // Removing before adding keeps each selected list free of duplicates.
            foreach (Rectangle cell in cells)
                (cell.Parent as MatrixSelectionCanvas)._selectedLocations.Remove(cell.Tag as MatrixLocation);
            if (!allAlreadySelected)
                foreach (Rectangle cell in cells)
                    (cell.Parent as MatrixSelectionCanvas)._selectedLocations.Add(cell.Tag as MatrixLocation);

            // Recolours each owning canvas once per matching cell; LocationSelected is not raised
            // on this path.
            foreach (Rectangle cell in cells)
                (cell.Parent as MatrixSelectionCanvas).UpdateCellColors();
        }

        /// <summary>
        /// Toggles a set of cells in this canvas only, ignoring cells that are not selectable. Any
        /// unselected cell in the set selects the missing ones; otherwise the whole set is
        /// deselected.
        /// </summary>
        private void SelectLocations(IEnumerable<MatrixLocation> locations)
        {
            locations = locations.Where(l => _selectableLocations.Contains(l)).ToList();
            if (locations.Any(c => !_selectedLocations.Contains(c)))
                _selectedLocations.AddRange(locations.Where(c => !_selectedLocations.Contains(c)));
            else
                _selectedLocations.RemoveAll(l => locations.Contains(l));
            OnLocationSelected();
            UpdateCellColors();
        }

        /// <summary>
        /// Collects every cell rectangle in this canvas and in all descendants.
        /// </summary>
        [NotNull]
        private List<Rectangle> GetAllCells()
        {
            var cells = new List<Rectangle>();
            cells.AddRange(Children.OfType<Rectangle>().Where(r => r.Tag is MatrixLocation));
            foreach (MatrixSelectionCanvas child in Children.OfType<MatrixSelectionCanvas>())
                cells.AddRange(child.GetAllCells());
            return cells;
        }

        /// <summary>
        /// The Tag's X of -1 marks a row selector, as set in AddCells.
        /// </summary>
        private void Selector_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Polygon ellipse = sender as Polygon;
            if (ellipse != null)
            {
                if ((ellipse.Tag as MatrixLocation).X == -1)
                    SelectLocations(RowInParent(ellipse));
                else
                    SelectLocations(ColumnInParent(ellipse));
            }
        }

        [NotNull]
        private List<MatrixLocation> GetColumnLocations(int x)
        {
            return Enumerable.Range(0, _rows).Select(y => new MatrixLocation(x, y)).ToList();
        }

        [NotNull]
        private List<MatrixLocation> GetRowLocations(int y)
        {
            return Enumerable.Range(0, _columns).Select(x => new MatrixLocation(x, y)).ToList();
        }

        /// <summary>
        /// The Tag records which parent cell the child occupies; path strings, layout and the
        /// parent lookups all depend on it.
        /// </summary>
        [NotNull]
        private MatrixSelectionCanvas GetMatrixSelectionCanvas([NotNull] MatrixEntry entry, int x, int y)
        {
            return new MatrixSelectionCanvas(entry)
            {
                Tag = new MatrixLocation(x, y)
            };
        }

        /// <summary>
        /// Each cell gets hover and click handlers; clicks on cells that are not selectable are
        /// ignored by the handler.
        /// </summary>
        [NotNull]
        private Rectangle GetRectangle(int x, int y)
        {
            Rectangle rect = new Rectangle()
            {
                Tag = new MatrixLocation(x, y)
            };
            rect.MouseEnter += Rect_MouseEnter;
            rect.MouseLeave += Rect_MouseLeave;
            rect.MouseUp += Rect_MouseUp;
            return rect;
        }

        private void Rect_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Rectangle rect = sender as Rectangle;
            if (rect != null)
            {
                MatrixLocation location = rect.Tag as MatrixLocation;
                if (location != null && _selectableLocations.Contains(location))
                {
                    // SelectLocations already raises LocationSelected, so a click raises it twice.
                    SelectLocations(new List<MatrixLocation> { location });
                    OnLocationSelected();
                }
            }
        }

        /// <summary>
        /// Undoes the green hover colour, but only on selectable unselected cells, which are the
        /// cells Rect_MouseEnter paints.
        /// </summary>
        private void Rect_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Rectangle rect = sender as Rectangle;
            if (rect != null)
            {
                MatrixLocation location = rect.Tag as MatrixLocation;
                if (location != null && !_selectedLocations.Contains(location) &&
                    _selectableLocations.Contains(location))
                    UpdateCellColor(location, rect);
            }
        }

        /// <summary>
        /// Sets the hover text for any cell, and paints selectable unselected cells green as a
        /// preview.
        /// </summary>
        private void Rect_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Rectangle rect = sender as Rectangle;
            if (rect != null)
            {
                MatrixLocation location = rect.Tag as MatrixLocation;
                if (location != null)
                {
                    CurrentHoverLocation = LocationInParent(location);
                    if (!_selectedLocations.Contains(rect.Tag as MatrixLocation) &&
                        _selectableLocations.Contains(location))
                        rect.Stroke = rect.Fill = Brushes.Green;
                }
            }
        }

        /// <summary>
        /// A row selector is shown for the default matrix type or for a canvas holding submatrices.
        /// In a child it appears only when the parent shows one and the child sits in the parent's
        /// first column, so one selector drives the whole row through SelectLocations.
        /// </summary>
        private bool ShowRowSelector()
        {
            return (_matrixType == default(ENMatrixType) || Children.OfType<MatrixSelectionCanvas>().Any()) && 
                (_parentSelectionCanvas == null || _parentSelectionCanvas.ShowRowSelector() && (Tag as MatrixLocation).X == 0);
        }

        /// <summary>
        /// Same rule as ShowRowSelector, for columns, restricted to the parent's first row.
        /// </summary>
        private bool ShowColumnSelector()
        {
            return (_matrixType == default(ENMatrixType) || Children.OfType<MatrixSelectionCanvas>().Any()) &&
                (_parentSelectionCanvas == null || _parentSelectionCanvas.ShowColumnSelector() && (Tag as MatrixLocation).Y == 0);
        }

        /// <summary>
        /// Builds the human-readable hover text. Lead frames show a slot number; other matrices
        /// show 1-based column and row, prefixed with the text of each ancestor's containing cell.
        /// </summary>
        private string LocationInParent(MatrixLocation location)
        {
            switch (_matrixType)
            {
                case ENMatrixType.LeadFrame:
                    // Slots count from the bottom. For example, with 5 selectable slots, Y = 0 is
                    // slot 5 and Y = 4 is slot 1.
                    int slot = _selectableLocations.Count - location.Y;
                    return string.Format("Leadframe slot {0}.", slot);
                default:
                    string result = string.Format("{0}: {1}, {2}.", _description, location.X + 1, location.Y + 1);
                    MatrixSelectionCanvas p = this.Parent as MatrixSelectionCanvas;
                    if (p != null)
                    {
                        MatrixLocation childLocation = this.Tag as MatrixLocation;
                        if (childLocation != null)
                            return p.LocationInParent(childLocation) + " " + result;
                    }
                    return result;
            }
        }

        /// <summary>
        /// Produces the row identifier that SelectLocations compares, such as "M: Y = 2. S: Y = 3."
        /// The element must sit in a MatrixSelectionCanvas.
        /// </summary>
        private string RowInParent([NotNull] FrameworkElement element)
        {
            MatrixSelectionCanvas child = element.Parent as MatrixSelectionCanvas;
            string result = string.Format("{0}: Y = {1}.", child._name, (element.Tag as MatrixLocation).Y + 1);
            MatrixSelectionCanvas parent = child.Parent as MatrixSelectionCanvas;
            return parent != null ? parent.RowInParent(child) + " " + result : result;
        }

        /// <summary>
        /// Column counterpart of RowInParent, such as "M: X = 1. S: X = 4."
        /// </summary>
        private string ColumnInParent([NotNull] FrameworkElement element)
        {
            MatrixSelectionCanvas child = element.Parent as MatrixSelectionCanvas;
            string result = string.Format("{0}: X = {1}.", child._name, (element.Tag as MatrixLocation).X + 1);
            MatrixSelectionCanvas parent = child.Parent as MatrixSelectionCanvas;
            return parent != null ? parent.ColumnInParent(child) + " " + result : result;
        }

        private void OnLocationSelected()
        {
            LocationSelected?.Invoke(this, EventArgs.Empty);
        }
    }
}
