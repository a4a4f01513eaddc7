/*
 * Keeps a named pool of location strings. ShuffleStorage calls Utils.Shuffle, then removes and
 * returns the first entry; on an empty pool RemoveAt throws ArgumentOutOfRangeException.
 */
using System.Collections.Generic;
using System.Linq;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace AutomationModel.Matrices
{
    [System.Serializable]
    public class NestedMatrixStorage : SimpleINotifyPropertyChangedImplementation
    {
        public string MatrixName { get; set; }
        public List<string> Locations { get; set; } = new List<string>();

        public string ShuffleStorage()
        {
            Utils.Shuffle(Locations);
            var location = Locations.FirstOrDefault();
            Locations.RemoveAt(0);
            return location;
        }
    }
}
