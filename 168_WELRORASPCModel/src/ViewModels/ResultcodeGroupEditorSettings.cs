/*
 * Holds the editor state shared by the result code group views: edit mode, image processing
 * availability, the selected group, the selected code and a FocusResultcodes flag. Setters compare
 * with the old value before raising PropertyChanged, and the two selection setters compare by
 * number rather than by reference. Choosing a different group clears the selected code and
 * rebuilds the shared AvailableResultcodesWithPicture list from the data provider.
 * WrapAroundResultcodesFocussing sets FocusResultcodes to false, runs an action, passes any
 * exception to Utils.HandleException and then sets the flag to true again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.ViewModels
{
    public class ResultcodeGroupEditorSettings : SimpleINotifyPropertyChangedImplementation
    {
        private bool _editMode;
        private bool _isImageProcessingAvailable;
        private ResultcodeWithPicture _selectedResultcode;
        private bool _focusResultcode;

        private ISPCResultcodeGroup _selectedSPCResultcodeGroup;

        public bool EditMode
        {
            get { return _editMode; }
            set
            {
                if (_editMode != value)
                {
                    _editMode = value;
                    OnPropertyChanged(nameof(EditMode));

                    // Switching edit mode also cycles FocusResultcodes, but only when the mode
                    // really changes.
                    WrapAroundResultcodesFocussing(() =>
                    {
                        //Do nothing just trigger focus result codes
                    });
                }
            }
        }
        public bool IsImageProcessingAvailable
        {
            get { return _isImageProcessingAvailable; }
            set
            {
                if (_isImageProcessingAvailable != value)
                {
                    _isImageProcessingAvailable = value;
                    OnPropertyChanged(nameof(IsImageProcessingAvailable));
                }
            }
        }

        public ResultcodeWithPicture SelectedResultcode
        {
            get { return _selectedResultcode; }
            set
            {
                // Equality is by CodeNr and GroupNr, not by reference, so a different object with
                // the same numbers is ignored and the old instance stays stored. Null against null
                // counts as equal, while null against a code counts as different.
                if (_selectedResultcode?.SPCResultcode?.CodeNr != value?.SPCResultcode?.CodeNr ||
       _selectedResultcode?.SPCResultcode?.GroupNr != value?.SPCResultcode?.GroupNr)
                {
                    _selectedResultcode = value;
                    OnPropertyChanged(nameof(SelectedResultcode));
                }
            }
        }

        public bool FocusResultcodes
        {
            get { return _focusResultcode; }
            set
            {
                if (_focusResultcode != value)
                {
                    _focusResultcode = value;
                    OnPropertyChanged(nameof(FocusResultcodes));
                }
            }
        }

        public ISPCResultcodeGroup SelectedSPCResultcodeGroup
        {
            get
            {
                return _selectedSPCResultcodeGroup;
            }
            set
            {
                // The whole check-and-load runs inside the wrapper. FocusResultcodes therefore
                // cycles even when the group number is unchanged, and an exception from loading is
                // handled there instead of reaching the caller.
                WrapAroundResultcodesFocussing(() =>
                {
                    if (_selectedSPCResultcodeGroup?.GroupNr != value?.GroupNr)
                    {
                        _selectedSPCResultcodeGroup = value;
                        OnPropertyChanged(nameof(SelectedSPCResultcodeGroup));
                        LoadResultcodesForSelectedGroup();
                    }
                });
            }
        }

        public void SelectResultcodeFromCodeNr(Int64 indexnr)
        {
            // Matches the code's Index, not its CodeNr. When nothing matches, the selection is
            // cleared to null.
            ResultcodeWithPicture rwp = AvailableSPCModelCollections.AvailableResultcodesWithPicture.FirstOrDefault(r => (r.SPCResultcode.Index == indexnr));
            SelectedResultcode = rwp;
        }


        private void LoadResultcodesForSelectedGroup()
        {
            // The list is cleared even when the new group is null, which leaves it empty.
            AvailableSPCModelCollections.AvailableResultcodesWithPicture.Clear();//Remove all images and objects

            if (SelectedSPCResultcodeGroup != null)
            {
                // Cleared before the refill, so no code from the previous group stays selected.
                AvailableSPCModelCollections.ResultcodeGroupEditorSettings.SelectedResultcode = null;

                // A null provider or an empty result leaves the list empty.
                IList<ISPCResultcode> spcresultcodes = SPCModel.GetSPCDataProviderInterface()?.GetSPCResultcodesForGroupNr(SelectedSPCResultcodeGroup.GroupNr);

                if (spcresultcodes != null && spcresultcodes.Count > 0)
                {
                    foreach (ISPCResultcode spcresultcode in spcresultcodes)
                    {
                        AvailableSPCModelCollections.AvailableResultcodesWithPicture.Add(new ResultcodeWithPicture(spcresultcode));
                    }
                }
            }
        }

        public void WrapAroundResultcodesFocussing(Action action)
        {
            FocusResultcodes = false;
            try
            {
                action.Invoke();
            }
            catch (Exception exc)
            {
                // The exception is handled rather than rethrown, so execution continues and the
                // flag below is set back to true.
                Utils.HandleException(exc);
            }
            FocusResultcodes = true;
        }
    }
}
