/*
 * Edits the leadframe settings of one UseLeadframeEntry in a dialog. The constructor copies the
 * entry's five values into notifying properties. The confirm command writes them back and closes
 * the window, while the cancel command closes it without touching the entry. Until confirm runs,
 * all edits live only in this view model.
 */
using AutomationModel.Entries;
using System;
using System.Windows;
using System.Windows.Input;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.ViewModels
{
    public class ViewModelUseLeadframeEntrySettings : ViewModelBase
    {
        private UseLeadframeEntry _useleadframeentry;
        /// <summary>
        /// Defaults kept when the entry is null: slot 1, one slot, no magazine bookkeeping, and no
        /// enforced limit with the maximum set to int.MaxValue.
        /// </summary>
        private int _slotNr = 1;
        private bool _useMagazineBasedBookkeeping = false;
        private int _maxNrOfUnitsToTest = int.MaxValue;
        private bool _enforceMaxNrOfUnitsToTest = false;
        private int _numberOfSlot = 1;

        /// <summary>
        /// Like the other setters, this raises the change only when the value differs, so loading
        /// an identical value notifies nothing.
        /// </summary>
        public int SlotNr
        {
            get => _slotNr;
            set
            {
                if (_slotNr != value)
                {
                    _slotNr = value;
                    OnPropertyChanged("SlotNr");
                }
            }
        }

        public bool UseMagazineBasedBookkeeping
        {
            get => _useMagazineBasedBookkeeping;
            set
            {
                if (_useMagazineBasedBookkeeping != value)
                {
                    _useMagazineBasedBookkeeping = value;
                    OnPropertyChanged("UseMagazineBasedBookkeeping");
                }
            }
        }

        public int MaxNrOfUnitsToTest
        {
            get => _maxNrOfUnitsToTest;
            set
            {
                if (_maxNrOfUnitsToTest != value)
                {
                    _maxNrOfUnitsToTest = value;
                    OnPropertyChanged("MaxNrOfUnitsToTest");
                }
            }
        }

        public bool EnforceMaxNrOfUnitsToTest
        {
            get => _enforceMaxNrOfUnitsToTest;
            set
            {
                if (_enforceMaxNrOfUnitsToTest != value)
                {
                    _enforceMaxNrOfUnitsToTest = value;
                    OnPropertyChanged("EnforceMaxNrOfUnitsToTest");
                }
            }
        }

        public int NumberOfSlots
        {
            get => _numberOfSlot;
            set
            {
                if (_numberOfSlot != value)
                {
                    _numberOfSlot = value;
                    OnPropertyChanged("NumberOfSlots");
                }
            }
        }

        public ICommand ConfirmUseLeadframeSettingsCommand { get; private set; }
        public ICommand CancelUseLeadframeSettingsCommand { get; private set; }

        public ViewModelUseLeadframeEntrySettings(UseLeadframeEntry useleadframeentry)
        {
            // Commands are built before the properties are filled. A null entry is allowed: both
            // copy methods skip it, leaving the field defaults in place.
            _useleadframeentry = useleadframeentry;            
            InitCommands();
            SetViewModelProperties();
        }

        public override void InitCommands()
        {
            // ConfirmUseLeadframeSettings() and CancelUseLeadframeSettings() run once here, and
            // each command holds the Action they return.
            ConfirmUseLeadframeSettingsCommand = new DelegateCommand(ConfirmUseLeadframeSettings(), $"{nameof(ViewModelUseLeadframeEntrySettings)}.{nameof(ConfirmUseLeadframeSettings)}");            
            CancelUseLeadframeSettingsCommand = new DelegateCommand(CancelUseLeadframeSettings(), $"{nameof(ViewModelUseLeadframeEntrySettings)}.{nameof(CancelUseLeadframeSettings)}");
        }

        private void SetViewModelProperties()
        {
            if (_useleadframeentry != null)
            {
                // Values are taken as they are; nothing here checks SlotNr against NumberOfSlots.
                UseMagazineBasedBookkeeping = _useleadframeentry.UseMagazineBasedBookkeeping;
                EnforceMaxNrOfUnitsToTest = _useleadframeentry.EnforceMaxNrOfUnitsToTest;
                MaxNrOfUnitsToTest = _useleadframeentry.MaxNrOfUnitsToTest;                
                NumberOfSlots = _useleadframeentry.NumberOfSlots;
                SlotNr = _useleadframeentry.SlotNr;
            }
        }

        /// <summary>
        /// Writes the dialog values, including SlotNr, back to the entry.
        /// </summary>
        private void SaveViewModelProperties()
        {
            if (_useleadframeentry != null)
            {
                _useleadframeentry.UseMagazineBasedBookkeeping = UseMagazineBasedBookkeeping;
                _useleadframeentry.EnforceMaxNrOfUnitsToTest = EnforceMaxNrOfUnitsToTest;
                _useleadframeentry.MaxNrOfUnitsToTest = MaxNrOfUnitsToTest;                
                _useleadframeentry.NumberOfSlots = NumberOfSlots;
                _useleadframeentry.SlotNr = SlotNr;
            }
        }

        private Action<object> ConfirmUseLeadframeSettings()
        {
            return new Action<object>((x) =>
            {
                // Saving comes first and does not depend on the parameter, so a non-Window
                // parameter still writes the values back but leaves the window open.
                SaveViewModelProperties();

                if (x is Window window)
                {
                    window.Close();
                }
            });
        }

        private Action<object> CancelUseLeadframeSettings()
        {
            return new Action<object>((x) =>
            {
                // Nothing is written, so edits made in the dialog are discarded. The window closes
                // only when the command parameter is a Window.
                if (x is Window window)
                {
                    window.Close();
                }
            });
        }      
    }
}
