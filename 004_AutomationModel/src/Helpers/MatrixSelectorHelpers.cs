using AutomationModel.Models;
using System.Collections.Generic;
using System.Linq;

namespace AutomationModel.Helpers
{
    public static class MatrixSelectorHelpers
    {
        /// <summary>
        /// This function returns the deepest matrix cell items based on the current matrix selected.
        /// This is required for determining the items to process when item is part of a matrix cell.
        /// </summary>
        /// <param name="matrix"></param>
        /// <param name="selectedSlot"></param>
        /// <returns></returns>
        private static List<SlotModel> GetDeepestMatrixItems(MatrixCellModel matrix, SlotModel selectedSlot)
        {
            if (matrix == null || matrix.Matrix == null)
            {
                return null;
            }

            // No parent implies root level, so return the items at the root level
            if (matrix.Parent == null)
            {
                return matrix.Matrix;
            }

            {
                // Descends while the first slot is a matrix, so the shape of the first slot is
                // taken to stand for the whole level.
                var firstmatrixslot = matrix.Matrix?.FirstOrDefault();

                if (firstmatrixslot is MatrixCellModel)
                {
                    // If the first slot is also a matrix, descend deeper
                    return GetDeepestMatrixItems((MatrixCellModel)firstmatrixslot, selectedSlot);
                }
            }

            // This block occurs when the matrix is a slot selector
            if (matrix.Parent.IsSlotSelector)
            {
                // Picks the parent's cell in the same row as the selected slot, giving a
                // single-item list, or null when no row matches.
                var singleCellSet = matrix.Parent.Matrix?.FirstOrDefault(s => s.Row == selectedSlot.Row);

                if (singleCellSet == null)
                {
                    return null;
                }

                return new List<SlotModel>() { singleCellSet };

            }
            else
            {
                return matrix.Parent.Matrix;
            }
        }

        /// <summary>
        /// Adds all slots within a set.
        /// </summary>
        /// <param name="matrix"></param>
        /// <param name="selectedCells"></param>
        private static void GetMatrixCellItems(MatrixCellModel matrix, List<SlotModel> selectedCells)
        {
            // For each item, check if it's a matrix, and if it is add its items instead.
            foreach (SlotModel slot in matrix.Matrix)
            {
                if (slot is MatrixCellModel)
                {
                    GetMatrixCellItems((MatrixCellModel)slot, selectedCells);
                }
                else
                {
                    selectedCells.Add(slot);
                }
            }
        }

        /// <summary>
        /// Gets the items for a matrix. This will return the rows of a capsule or the items of a set. These rows or items are what's selectable
        /// in the UI.
        /// </summary>
        /// <param name="matrix"></param>
        /// <param name="selectedSlot"></param>
        /// <returns></returns>
        public static List<SlotModel> GetMatrixItems(MatrixCellModel matrix, SlotModel selectedSlot)
        {
            List<SlotModel> selectedcells = new List<SlotModel>();

            // Iterate through the first level slots i.e. rows
            foreach (SlotModel slot in matrix.Matrix)
            {
                if (selectedSlot != null && selectedSlot.Row == slot.Row)
                {
                    if (slot is MatrixCellModel)
                    {
                        GetMatrixCellItems((MatrixCellModel)slot, selectedcells);
                    }
                    else
                    {
                        selectedcells.Add(slot);
                        return selectedcells;
                    }
                }
                else if (slot is MatrixCellModel)
                {
                    GetMatrixCellItems((MatrixCellModel)slot, selectedcells);
                }
                else
                {
                    selectedcells.Add(slot);
                }
            }

            return selectedcells;
        }

        /// <summary>
        /// Gets the slots for a matrix. This is different than GetMatrixItems because it gets the deep slots within a sub set. Where GetMatrixItems will get
        /// the slot to the highest deepness for a selected slot.
        /// </summary>
        /// <param name="matrix"></param>
        /// <param name="selectedSlot"></param>
        /// <returns></returns>
        public static List<SlotModel> GetSlotMatrixItems(MatrixCellModel matrix, SlotModel selectedSlot)
        {
            List<SlotModel> selectedcells = new List<SlotModel>();

            // Same walk as GetMatrixItems, but unselected slots are skipped, and the selected-row
            // shortcut applies only when selectedSlot is itself selected.
            foreach (SlotModel slot in matrix.Matrix)
            {
                if (selectedSlot != null && selectedSlot.Row == slot.Row && selectedSlot.IsSelected)
                {
                    if (slot is MatrixCellModel)
                    {
                        GetMatrixCellItems((MatrixCellModel)slot, selectedcells);
                    }
                    else
                    {
                        selectedcells.Add(slot);
                        return selectedcells;
                    }
                }
                else if (slot.IsSelected)
                {
                    if (slot is MatrixCellModel)
                    {
                        GetMatrixCellItems((MatrixCellModel)slot, selectedcells);
                    }
                    else
                    {
                        selectedcells.Add(slot);
                    }
                }
            }

            return selectedcells;
        }
    }
}
