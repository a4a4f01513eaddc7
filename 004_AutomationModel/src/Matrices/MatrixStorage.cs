/*
 * Holds a named matrix's pools of row and column indices. Each draw calls Utils.Shuffle on its
 * pool, then removes and returns the pool's first element, so every draw shrinks that pool by one.
 */
using System.Collections.Generic;
using System.Linq;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace AutomationModel.Matrices
{
    [System.Serializable]
    public class MatrixStorage : SimpleINotifyPropertyChangedImplementation
    {
        public string MatrixName { get; set; }
        public List<int> RandomizedRows { get; set; }
        public List<int> RandomizedCols { get; set; }

        public int ShuffleRowStorage()
        {
            Utils.Shuffle(RandomizedRows);
            var row = RandomizedRows.FirstOrDefault();
            // On an empty pool FirstOrDefault gives 0, but RemoveAt then throws
            // ArgumentOutOfRangeException.
            RandomizedRows.RemoveAt(0);
            return row;
        }

        public int ShuffleColStorage()
        {
            Utils.Shuffle(RandomizedCols);
            var col = RandomizedCols.FirstOrDefault();
            RandomizedCols.RemoveAt(0);
            return col;
        }
    }
}
