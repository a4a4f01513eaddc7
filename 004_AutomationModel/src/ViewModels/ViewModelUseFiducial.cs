/*
 * Holds a list of fiducial entries for the user to choose from and tracks the chosen one,
 * selecting the first entry as soon as either constructor supplies the list.
 */
using AutomationModel.Entries;
using System.Collections.Generic;
using System.Linq;
using WELRORA.UtilsManaged45;

namespace AutomationModel.ViewModels
{
    public class ViewModelUseFiducial : SimpleINotifyPropertyChangedImplementation
    {

        private List<SetFiducialEntry> _Fiducials;
        public List<SetFiducialEntry> Fiducials
        {
            get { return _Fiducials; }
            set
            {
                _Fiducials = value;
                OnPropertyChanged("Fiducials");
            }
        }
        /// <summary>
        /// Computed on every read: true only when the list is non-null and has at least one entry.
        /// </summary>
        public bool OkEnabled
        {
            get { return (Fiducials != null && Fiducials.Count > 0); }
        }

        /// <summary>
        /// Currently selected item
        /// </summary>
        private SetFiducialEntry _SelectedItem;
        public SetFiducialEntry SelectedItem
        {
            get { return _SelectedItem; }
            set
            {
                _SelectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }




        public ViewModelUseFiducial(List<SetFiducialEntry> setfiducialentries)
        {
            Fiducials = setfiducialentries;
            PreSelectFirst();
        }
        public ViewModelUseFiducial(AutomationEntryContainer parent)
        {
            Fiducials = parent.FiducialEntries;
            PreSelectFirst();
        }

        private void PreSelectFirst()
        {
            // The null-conditional makes a null list compare as false, so a null or empty list
            // leaves SelectedItem null.
            if (Fiducials?.Count > 0)
            {
                SelectedItem = Fiducials.First();
            }
        }

    }
}
