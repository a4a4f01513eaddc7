/*
 * Wraps a matrix entry for a rename dialog, exposing its current name and the names already taken
 * in its parent. The entry's own name is removed from the unavailable list, so keeping the name
 * unchanged stays allowed. SetName passes the chosen name straight to the entry.
 */
using AutomationModel.Entries;
using System.Collections.Generic;
using System.Linq;
using WELRORA.UtilsManaged45;

namespace AutomationModel.ViewModels
{
    public class ViewModelEditDefineMatrixCommand : SimpleINotifyPropertyChangedImplementation
    {
        public ViewModelEditDefineMatrixCommand(MatrixEntry matrixEntry)
        {
            MatrixEntry = matrixEntry;
        }
        public MatrixEntry MatrixEntry { get; private set; }

        public string OriginalName
        {
            get
            {
                return MatrixEntry.Name;
            }
        }
        public IEnumerable<string> UnavailableNames
        {
            get
            {
                // Rebuilt on every read from the parent's current names.
                return MatrixEntry.GetParent().GetUnavailableNames().Where(n => n != MatrixEntry.Name).ToList();
            }
        }

        public void SetName(string newName)
        {
            MatrixEntry.SetName(newName);
        }
    }
}
