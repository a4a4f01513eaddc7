/*
 * Extends the slot model with a column index, so a cell has both a row and a column inside its
 * parent matrix. Set assigns row, column and parent directly. Clone copies only the tested and
 * enabled flags plus that position and parent, leaving name, selection, priority and size at their
 * defaults.
 */
using AutomationModel.Converters;
using AutomationModel.ViewModels;
using System;
using System.Globalization;
using System.Text;

namespace AutomationModel.Models
{
    public class CellModel : SlotModel
    {
        private int _col;
        public int Col
        {
            get { return _col; }
            set
            {
                if (_col != value)
                {
                    _col = value;
                    OnPropertyChanged(nameof(Col));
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
            var clone = new CellModel()
            {
                IsTested = this.IsTested,
                IsEnabled = IsEnabled
            };
            clone.Set(Row, Col, Parent);
            return clone;
        }

        public override string ToString()
        {
            AddOneToDisplayedIntegerValueConverter converter = new AddOneToDisplayedIntegerValueConverter();
            // Column is shown as X and row as Y, each passed through the display converter with
            // the invariant culture.
            return $"X={converter.Convert(Col, typeof(int), null, CultureInfo.InvariantCulture)?.ToString()},Y={converter.Convert(Row, typeof(int), null, CultureInfo.InvariantCulture)?.ToString()}, priority: {SelectionPriority}";
        }
    }
}
