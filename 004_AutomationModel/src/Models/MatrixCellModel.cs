/*
 * Models a matrix cell that itself holds a grid of child slots, kept in Matrix in fill order.
 * FillMatrixCells creates the children from a template or a cell type and parents them to this
 * instance. MatrixWidth and MatrixHeight are split evenly among the children by Cols and Rows.
 * Clone copies the grid deeply, re-parenting each child copy to the new matrix.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AutomationModel.Models
{
    public class MatrixCellModel : CellModel
    {
        public List<SlotModel> Matrix { get; } = new List<SlotModel>();

        private double _matrixWidth;
        public double MatrixWidth
        {
            get { return _matrixWidth; }
            set
            {
                if (_matrixWidth != value)
                {
                    _matrixWidth = value;
                    OnPropertyChanged(nameof(MatrixWidth));
                }
                // Runs even when the value is unchanged, so reassigning the same width applies it
                // to children added since. E.g. width 300 over 3 columns gives each child 100.
                SetWidth();
            }
        }

        private double _matrixHeight;
        public double MatrixHeight
        {
            get { return _matrixHeight; }
            set
            {
                if (_matrixHeight != value)
                {
                    _matrixHeight = value;
                    OnPropertyChanged(nameof(MatrixHeight));
                }
                SetHeight();
            }
        }

        private int _rows;
        public int Rows
        {
            get { return _rows; }
            set
            {
                if (_rows != value)
                {
                    _rows = value;
                    OnPropertyChanged(nameof(Rows));
                }
            }
        }

        private int _cols;
        public int Cols
        {
            get { return _cols; }
            set
            {
                if (_cols != value)
                {
                    _cols = value;
                    OnPropertyChanged(nameof(Cols));
                }
            }
        }

        private bool _isSlotSelector;

        public bool IsSlotSelector
        {
            get
            {
                return _isSlotSelector;
            }
            set
            {
                if (_isSlotSelector != value)
                {
                    _isSlotSelector = value;
                    OnPropertyChanged(nameof(IsSlotSelector));
                }
            }
        }

        private void SetWidth()
        {
            // Skipped when there are no children or no columns, which avoids dividing by zero;
            // otherwise every child gets the same width.
            if (Matrix != null && Matrix.Count > 0
                && Cols > 0)
            {
                foreach (var m in Matrix)
                {
                    m.Width = MatrixWidth / Cols;
                }
            }
        }

        private void SetHeight()
        {
            if (Matrix != null && Matrix.Count > 0
                && Rows > 0)
            {
                foreach (var m in Matrix)
                {
                    m.Height = MatrixHeight / Rows;
                }
            }
        }

        public void FillMatrixSlots(int rows, Type celltype, MatrixCellModel matrix)
        {
            // A single column whose rows are filled in ascending order.
            FillMatrixCells(rows, 1, false, false, celltype, matrix);
        }

        /// <summary>
        /// Fills the matrix with cells of the given type
        /// </summary>
        /// <param name="oppositeRows">if true the cell placement will start from the last row</param>
        /// <param name="oppositeCols">if true the cell placement will start from the last column</param>
        public void FillMatrixCells(int rows, int cols, bool oppositeRows, bool oppositeCols, Type celltype, MatrixCellModel matrix)
        {
            // The type is required even when a template matrix is passed, because this check comes
            // first.
            if (celltype == null) throw new ArgumentException("Cell type cannot be null!");

            // Matrix is not cleared, so a second call appends to the existing children.
            Rows = rows; Cols = cols;

            int rowmult = (oppositeRows ? -1 : 1);
            int colmult = (oppositeCols ? -1 : 1);

            if (matrix != null)
            {
                // Reversing changes only the order in which children are added to Matrix, and each
                // child still gets its true row and column. E.g. 2 rows reversed adds row 1 before
                // row 0.
                for (int i = (!oppositeRows ? 0 : rows - 1);
                    (!oppositeRows ? i < rows : i >= 0);
                    i += rowmult)
                {
                    for (int j = (!oppositeCols ? 0 : cols - 1);
                        (!oppositeCols ? j < cols : j >= 0);
                        j += colmult)
                    {
                        // The template itself becomes the cell at (0,0) and every other cell is a
                        // clone of it. Unlike the type branch, MatrixName is not copied here.
                        SlotModel tmp = (i == 0 && j == 0 ? matrix : matrix.Clone());
                        tmp.Set(i, j, this);
                        Matrix.Add(tmp);
                    }
                }
            }
            else
            {
                // Activator needs a public parameterless constructor. A type that is not a
                // SlotModel yields null here and ends in the ArgumentException below.
                SlotModel prototype = Activator.CreateInstance(celltype) as SlotModel;

                if (prototype != null)
                {
                    for (int i = (!oppositeRows ? 0 : rows - 1);
                    (!oppositeRows ? i < rows : i >= 0);
                    i += rowmult)
                    {
                        for (int j = (!oppositeCols ? 0 : cols - 1);
                            (!oppositeCols ? j < cols : j >= 0);
                            j += colmult)
                        {
                           // The prototype only serves as a source for clones and is never added
                           // itself.
                           SlotModel tmp = prototype.Clone();

                            tmp.Set(i, j, this);
                            tmp.MatrixName = MatrixName;

                            Matrix.Add(tmp);
                        }
                    }
                }
                else
                {
                    throw new ArgumentException(string.Format("Cell type '{0}' not supported. Celltype can only be {1}, {2} or {3}",
                        celltype.Name, typeof(SlotModel), typeof(CellModel), typeof(MatrixCellModel)));
                }
            }
            
        }

        public override void Set(int row, int col, MatrixCellModel parent)
        {
            Row = row;
            Col = col;
            Parent = parent;
        }

        public override SlotModel Clone()
        {
            // Width, height, selection and priority are not copied.
            var clone = new MatrixCellModel()
            {
                MatrixName = this.MatrixName,
                Rows = this.Rows,
                Cols = this.Cols,
                IsEnabled = IsEnabled,
                IsTested = this.IsTested
            };
            clone.Set(Row, Col, Parent);
            // Set(clone) changes only the parent, so each child copy keeps its own row and column.
            foreach (var m in Matrix)
            {
                var slotClone = m.Clone();
                slotClone.Set(clone);
                clone.Matrix.Add(slotClone);
            }
            return clone;
        }
    }
}
