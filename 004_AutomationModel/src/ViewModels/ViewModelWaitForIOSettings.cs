/*
 * Edits the digital-input wait settings of one WaitEntry: the I/O provider, the input index, the
 * expected input value and a timeout. The constructor copies the entry's values in, then fills the
 * provider list and the inputs of the chosen provider from the entry's tester. Changing
 * ProviderName reloads those inputs and moves Index to the first input if it no longer fits.
 * Confirm copies the values back to the entry and closes the window, while Cancel only closes it.
 */
using AutomationModel.Entries;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using WELRORA.SharedClasses;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.ViewModels
{
    public class ViewModelWaitForIOSettings : ViewModelBase
    {
        /// <summary>
        /// One row per digital input of the current provider. Index is the input's position in the
        /// tester's list, counting from 0.
        /// </summary>
        public class InputSelectionHelper
        {
            public int Index { get; set; }
            public string Description { get; set; } 
            public string DescriptionOfAssociatedFunction { get; set; } 

        }
        public ObservableCollection<InputSelectionHelper> InputSelectionHelpers { get; } = new ObservableCollection<InputSelectionHelper>();

        private readonly WaitEntry _waitEntry;
        private int _index;
        private string _providerName;
        /// <summary>
        /// Default kept only until WaitEntrySettingsToViewModel copies the entry's timeout in.
        /// </summary>
        private double _timeoutForInput = 1000000;
        private bool _inputValue;
        private List<string> _digitalIOProviders;

        public int Index
        {
            get => _index;
            set
            {
                if (_index != value)
                {
                    _index = value;
                    OnPropertyChanged(nameof(Index));
                }
            }
        }        
        public string ProviderName
        {
            get => _providerName;
            set
            {
                if (_providerName != value)
                {
                    _providerName = value;
                    OnPropertyChanged(nameof(ProviderName));
                    // Runs only when the name actually changes, with isPropertyChanged true, so
                    // the inputs are fetched again for the new provider even when the list already
                    // holds rows.
                    UpdateAssociatedFunctions(this._waitEntry, true);
                }
            }
        }
        public double TimeoutForInput
        {
            get => _timeoutForInput;
            set
            {
                if (_timeoutForInput != value)
                {
                    _timeoutForInput = value;
                    OnPropertyChanged(nameof(TimeoutForInput));
                }
            }
        }       
        public bool InputValue
        {
            get => _inputValue;
            set
            {
                if (_inputValue != value)
                {
                    _inputValue = value;
                    OnPropertyChanged(nameof(InputValue));
                }
            }
        }
        public List<string> DigitalIOProviders
        {
            get => _digitalIOProviders;
            set
            {
                if (_digitalIOProviders != value)
                {
                    _digitalIOProviders = value;
                    OnPropertyChanged(nameof(DigitalIOProviders));
                }
            }
        }


        public ICommand ViewModelWaitForIOSettingsLoadCommand { get; private set; }
        public ICommand ViewModelWaitForIOSettingsConfirmCommand { get; private set; }
        public ICommand ViewModelWaitForIOSettingsCancelCommand { get; private set; }

        public ViewModelWaitForIOSettings(WaitEntry waitentry)
        {
            _waitEntry = waitentry;
            InitCommands();
            WaitEntrySettingsToViewModel();
            // Also reached earlier through the ProviderName setter while the entry's values are
            // copied. This call with false reloads inputs only if none were loaded then.
            UpdateAssociatedFunctions(this._waitEntry, isPropertyChanged:false);
        }

        public override void InitCommands()
        {
            string vmName = nameof(ViewModelWaitForIOSettings);
            ViewModelWaitForIOSettingsLoadCommand = new RelayCommand(ViewModelWaitForIOSettingsLoad, $"{vmName}.{nameof(ViewModelWaitForIOSettingsLoad)}");
            ViewModelWaitForIOSettingsConfirmCommand = new DelegateCommand(ViewModelWaitForIOSettingsConfirm(), $"{vmName}.{nameof(ViewModelWaitForIOSettingsConfirm)}");
            ViewModelWaitForIOSettingsCancelCommand = new DelegateCommand(ViewModelWaitForIOSettingsCancel(), $"{vmName}.{nameof(ViewModelWaitForIOSettingsCancel)}");
        }

        private void WaitEntrySettingsToViewModel()
        {
            if (this._waitEntry != null)
            {
                // Index is set before ProviderName because assigning ProviderName triggers
                // UpdateAssociatedFunctions, which checks Index against the new input list. That
                // way the entry's index is the one that is kept or replaced.
                Index = this._waitEntry.Index;
                ProviderName = this._waitEntry.ProviderName;
                TimeoutForInput = _waitEntry.TimeoutForInput;
                InputValue = _waitEntry.InputValue;
            }
        }
        private void ViewModelToWaitEntrySettings()
        {
            if (this._waitEntry != null)
            {
                _waitEntry.Index = this.Index;
                _waitEntry.ProviderName = this.ProviderName;
                _waitEntry.TimeoutForInput = this.TimeoutForInput;
                _waitEntry.InputValue = this.InputValue;
            }
        }

        /// <summary>
        /// Fetches the provider names once, while the list is null or empty. When ProviderName is
        /// still empty it takes the first provider, and that assignment re-enters this method
        /// through the setter. Inputs are reloaded when none are loaded yet or when the provider
        /// changed, and an empty provider name clears them.
        /// </summary>
        private void UpdateAssociatedFunctions(WaitEntry waitentry, bool isPropertyChanged)
        {
            ITester tester = waitentry.GetTester();  
            if (DigitalIOProviders == null || DigitalIOProviders.Count == 0)
            {
                this.DigitalIOProviders = tester.GetAllDigitalIOProviders();
                if (string.IsNullOrEmpty(this.ProviderName))
                {
                    this.ProviderName = this.DigitalIOProviders?.FirstOrDefault();
                }
            }
            if (!string.IsNullOrEmpty(this.ProviderName))
            {
                if (InputSelectionHelpers.Count == 0 || isPropertyChanged)
                { 
                    var digitalInputs = tester.GetDigitalInputs(this.ProviderName);
                    // A null result keeps the previous rows and Index untouched.
                    if (digitalInputs != null)
                    {
                        InputSelectionHelpers.Clear();
                        for (int i = 0; i < digitalInputs.Count; i++)
                        {
                            var value = new InputSelectionHelper()
                            {
                                Index = i,
                                Description = digitalInputs[i].Description,
                                DescriptionOfAssociatedFunction = digitalInputs[i].DescriptionOfAssociatedFunction
                            };
                            InputSelectionHelpers.Add(value);
                        }
                        // Rows have indices 0 to Count-1, so this resets an out-of-range Index to
                        // 0. For example, a stored Index of 5 with three inputs becomes 0, while
                        // an Index of 2 is kept.
                        if (InputSelectionHelpers.Count > 0 && ! InputSelectionHelpers.Any(i=>i.Index == Index))
                        { // The index previously pointed at an input from another source

                            Index = InputSelectionHelpers.FirstOrDefault().Index;
                        }
                    }
                }
            }
            else
            {
                InputSelectionHelpers.Clear();
            }
        }

        private void ViewModelWaitForIOSettingsLoad()
        {
        }

        private Action<object> ViewModelWaitForIOSettingsConfirm()
        {
            return new Action<object>((x) =>
            {
                // Values are written back before the window check, so a non-Window parameter still
                // saves them but leaves the window open.
                ViewModelToWaitEntrySettings();

                if (x is Window window)
                {
                    window.Close();
                }
            });
        }

        private Action<object> ViewModelWaitForIOSettingsCancel()
        {
            return new Action<object>((x) =>
            {
                // Closes without writing anything, so the entry keeps its original values.
                if (x is Window window)
                {
                    window.Close();
                }
            });
        }
    }
}
