/*
 * Models one selectable slot in a magazine grid, tracking its position, enabled and tested flags,
 * size and selection state with change notifications. Selecting or deselecting a slot informs
 * SingletonForMatrixSelection and recomputes the parent matrix cell's selection. It then assigns a
 * selection priority that orders the slots picked within the same parent. Plain slots have only a
 * row; column positions come from derived cell types.
 */
using AutomationModel.Converters;
using AutomationModel.ViewModels;
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using WELRORA.UtilsManaged45;

namespace AutomationModel.Models
{
    /// <summary>
    /// The model for the Slot in the magazine representation
    /// </summary>
    public class SlotModel : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// The matrix cell model where this model is a part of
        /// </summary>
        public MatrixCellModel Parent { get; internal set; }
        
        private string _matrixName;
        public string MatrixName
        {
            get { return _matrixName; }
            set
            {
                if (_matrixName != value)
                {
                    _matrixName = value;
                    OnPropertyChanged(nameof(MatrixName));
                }
            }
        }

        private int _row;
        public int Row
        {
            get { return _row; }
            set
            {
                if (_row != value)
                {
                    _row = value;
                    OnPropertyChanged(nameof(Row));
                }
            }
        }

        private bool _isTested = false;
        public bool IsTested
        {
            get { return _isTested; }
            set
            {
                if (_isTested != value)
                {
                    _isTested = value;
                    OnPropertyChanged(nameof(IsTested));
                }
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                    // Runs on every change in either direction, before the parent and the priority
                    // are updated.
                    SingletonForMatrixSelection.Instance.SelectCell(this);

                    // Because Parent is itself a SlotModel, setting its IsSelected can cascade the
                    // same logic up through each enclosing matrix.
                    UpdateParentAfterSettingSelection();

                    if (_isSelected)
                    {
                        UpdateSelectionPriotityWhenSelected();
                    }
                    else
                    {
                        UpdateSelectionPriotityWhenNotSelected();
                    }
                }
            }
        }

        private int _selectionPriority;
        public int SelectionPriority
        {
            get { return _selectionPriority; }
            set
            {
                if (_selectionPriority != value)
                {
                    _selectionPriority = value;
                    OnPropertyChanged(nameof(SelectionPriority));
                }
            }
        }

        private bool _isEnabled = true;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    OnPropertyChanged(nameof(IsEnabled));
                }
            }
        }

        /// <summary>
        /// The parent MatrixCellModel writes Width and Height when its own size is set.
        /// </summary>
        private double _width;
        public double Width
        {
            get { return _width; }
            set
            {
                if (_width != value)
                {
                    _width = value;
                    OnPropertyChanged(nameof(Width));
                }
            }
        }

        private double _height;
        public double Height
        {
            get { return _height; }
            set
            {
                if (_height != value)
                {
                    _height = value;
                    OnPropertyChanged(nameof(Height));
                }
            }
        }

        /// <summary>
        /// The base slot ignores col; CellModel and MatrixCellModel override this method to keep
        /// it.
        /// </summary>
        public virtual void Set(int row, int col, MatrixCellModel parent)
        {
            Row = row;
            Set(parent);
        }

        public void Set(MatrixCellModel parent)
        {
            Parent = parent;
        }

        public virtual SlotModel Clone()
        {
            var clone = new SlotModel()
            {
                IsTested = this.IsTested,
                IsEnabled = IsEnabled,
                
            };
            // Copies only the tested and enabled flags, the row and the parent; name, selection,
            // priority and size start at their defaults.
            clone.Set(Row, 0, Parent);
            return clone;
        }

        public override string ToString()
        {
            var converter = new SlotNumberConverter();
            // Row is formatted together with NumberOfLeadframesInMagazine by SlotNumberConverter.
            return $"{MatrixName} {converter.Convert(new object[] { Row, SingletonForMatrixSelection.Instance.NumberOfLeadframesInMagazine }, typeof(int), null, CultureInfo.InvariantCulture)}";
        }

        #region Private helper methods

        private void UpdateSelectionPriotityWhenSelected()
        {
            if (Parent != null)
            {
                // The priority becomes one above the highest among all of the parent's children,
                // including this slot, whose priority is 0 while deselected. E.g. siblings at 0, 2
                // and 1 give 3. Without a parent the priority stays unchanged.
                SelectionPriority = Parent.Matrix.Select(m => m.SelectionPriority).Max() + 1;
            }
        }

        private void UpdateSelectionPriotityWhenNotSelected()
        {
            SelectionPriority = 0;
        }

        /// <summary>
        /// Very important method when the 'IsSelected' is changing.
        /// The Parent must really be notified of it, because the matrix is the one who determines
        /// when it is itself Actually filled with the necessary amount of cells. (see the 'IsLeadframeCellPlaceHolder' style)
        /// </summary>
        private void UpdateParentAfterSettingSelection()
        {
            if (Parent != null)
            {
                // A parent counts as selected only while at least one enabled child is selected; a
                // selected but disabled child does not keep it selected.
                Parent.IsSelected = Parent.Matrix.Exists(c => c.IsEnabled && c.IsSelected);
            }
        }

        #endregion
    }
}
