/*
 * Lists the parent container's matrix entries for selection and preselects the first one when the
 * list has any entries.
 */
using AutomationModel.Entries;
using System.Collections.Generic;
using System.Linq;
using WELRORA.UtilsManaged45;

namespace AutomationModel.ViewModels
{
    public class ViewModelChooseMatrix : SimpleINotifyPropertyChangedImplementation
    {
        private List<MatrixEntry> _matrices;
        private MatrixEntry _SelectedItem;

        public List<MatrixEntry> Matrices
        {
            get { return _matrices; }
            set { _matrices = value; OnPropertyChanged(nameof(Matrices)); }
        }

        public bool OkEnabled
        {
            get { return Matrices != null && Matrices.Count > 0; }
        }

        public MatrixEntry SelectedItem
        {
            get { return _SelectedItem; }
            set { _SelectedItem = value; OnPropertyChanged(nameof(SelectedItem)); }
        }

        public ViewModelChooseMatrix(AutomationEntryContainer parent)
        {
            // The list is the parent's own instance, not a copy, so changes to it show in both
            // places.
            Matrices = parent.MatrixEntries;
            // With a null or empty list the null-conditional comparison is false, so SelectedItem
            // stays null and OkEnabled is false.
            if (Matrices?.Count > 0)
            {
                SelectedItem = Matrices.First();
            }
            
        }
    }
}
