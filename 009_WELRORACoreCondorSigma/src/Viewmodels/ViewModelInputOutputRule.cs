/*
 * Edits one IOConnectionRule in a modal dialog. It lists the digital IO providers and associated
 * functions from CoreCondorSigma, preselects whatever the rule already names, and lets the user
 * pick a provider, a pin and a function. The constructor stores the rule and the direction flags,
 * builds the commands, then runs Initialize to fill the provider and function choices. The pin
 * lists are filled by SetPinsForSelectedProvider, which runs only when SelectProvider changes
 * value. Confirm writes the three choices into the same rule object and sets IsConfirmed, while
 * Cancel leaves the rule untouched, so the opener reads IsConfirmed after the view closes.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using WELRORA.SigmaInterfaces;
using WELRORA.Wpf.MVVM;

namespace WELRORA.CoreCondorSigma.Viewmodels
{
    public class ViewModelInputOutputRule : ViewModelBase
    {
        #region Private Fields

        CoreCondorSigma _coreCondorSigma;
        /// <summary>
        /// The rule being edited. It is read to preselect values and written only by Confirm, so a
        /// cancelled dialog leaves it as it was.
        /// </summary>
        IOConnectionRule _connectionRule;
        IList<IDigitalInput> _digitalInputs;
        IList<IDigitalOutput> _digitalOutputs;
        IIOProvider _selectedIOProvider;
        IDigitalInput _selectedInput;
        IDigitalOutput _selectedOutput;
        string _selectedAssociatedFunction;
        IDictionary<string,string> _associatedFunctionsDictionary;
        IList<IIOProvider> _iOProviders;
        private bool _isDigital;
        private bool _isInput;
        /// <summary>
        /// Starts true, so the first change through the setter is to false, and that change
        /// triggers SetPinsForSelectedProvider.
        /// </summary>
        private bool _selectProvider = true;
        private bool _selectPin;
        bool _selectFunction;
        bool _isConfirmed;

        #endregion Private Fields

        #region Properties

        public IList<IDigitalInput> DigitalInputs
        {
            get => _digitalInputs;
            set
            {
                _digitalInputs = value;
                OnPropertyChanged(nameof(DigitalInputs));
            }
        }

        public IList<IDigitalOutput> DigitalOutputs
        {
            get => _digitalOutputs;
            set
            {
                _digitalOutputs = value;
                OnPropertyChanged(nameof(DigitalOutputs));
            }
        }
        /// <summary>
        /// Changing the provider does not reload DigitalInputs or DigitalOutputs by itself; the pin
        /// lists follow only the SelectProvider setter.
        /// </summary>
        public IIOProvider SelectedIOProvider
        {
            get => _selectedIOProvider;
            set
            {
                if (_selectedIOProvider != value)
                {
                    _selectedIOProvider = value;
                    OnPropertyChanged(nameof(SelectedIOProvider));
                }
            }
        }
        public IDigitalInput SelectedInput
        {
            get => _selectedInput;
            set
            {
                if (_selectedInput != value)
                {
                    _selectedInput = value;
                    OnPropertyChanged(nameof(SelectedInput));
                }
            }
        }
        public IDigitalOutput SelectedOutput
        {
            get => _selectedOutput;
            set
            {
                if (_selectedOutput != value)
                {
                    _selectedOutput = value;
                    OnPropertyChanged(nameof(SelectedOutput));
                }
            }
        }
        /// <summary>
        /// Holds a key of AssociatedFunctionsDictionary, and that key is what Confirm stores in the
        /// rule's AssociatedFunction.
        /// </summary>
        public string SelectedAssociatedFunction
        {
            get => _selectedAssociatedFunction;
            set
            {
                if (_selectedAssociatedFunction != value)
                {
                    _selectedAssociatedFunction = value;
                    OnPropertyChanged(nameof(SelectedAssociatedFunction));
                }
            }
        }
        public IDictionary<string, string> AssociatedFunctionsDictionary
        {
            get => _associatedFunctionsDictionary;
            set
            {
                if (_associatedFunctionsDictionary != value)
                {
                    _associatedFunctionsDictionary = value;
                    OnPropertyChanged(nameof(AssociatedFunctionsDictionary));
                }
            }
        }
        /// <summary>
        /// The collection of the available IO Provider
        /// </summary>
        public IList<IIOProvider> IOProviders
        {
            get => _iOProviders;
            set
            {
                if (_iOProviders != value)
                {
                    _iOProviders = value;
                    OnPropertyChanged(nameof(IOProviders));
                }
            }
        }

        public bool IsDigital
        {
            get => _isDigital;
            set
            {
                if (_isDigital != value)
                {
                    _isDigital = value;
                    OnPropertyChanged(nameof(IsDigital));
                }
            }
        }

        /// <summary>
        /// Chooses which pin Confirm checks and reads: SelectedInput when true, SelectedOutput when
        /// false. SetPinsForSelectedProvider may overwrite it from the rule's stored pin.
        /// </summary>
        public bool IsInput
        {
            get => _isInput;
            set
            {
                if (_isInput != value)
                {
                    _isInput = value;
                    OnPropertyChanged(nameof(IsInput));
                }
            }

        }

        /// <summary>
        /// Any change of value, including a change to false, also reloads the pin lists for
        /// SelectedIOProvider.
        /// </summary>
        public bool SelectProvider
        {
            get => _selectProvider;
            set
            {
                if (_selectProvider != value)
                {
                    _selectProvider = value;
                    OnPropertyChanged(nameof(SelectProvider));
                    this.SetPinsForSelectedProvider();
                }
            }

        }

        public bool SelectPin
        {
            get => _selectPin;
            set
            {
                if (_selectPin != value)
                {
                    _selectPin = value;
                    OnPropertyChanged(nameof(SelectPin));
                }
            }

        }

        public bool SelectFunction
        {
            get => _selectFunction;
            set
            {
                if (_selectFunction != value)
                {
                    _selectFunction = value;
                    OnPropertyChanged(nameof(SelectFunction));
                }
            }

        }
        public bool IsConfirmed
        {
            get => _isConfirmed;
            set
            {
                if (_isConfirmed != value)
                {
                    _isConfirmed = value;
                    OnPropertyChanged(nameof(IsConfirmed));
                }
            }
        }

        public System.Windows.Input.ICommand ConfirmedCommand { get; private set; }
        public System.Windows.Input.ICommand CancelCommand { get; private set; }
        #endregion Properties

        #region Constructors

        /// <summary>
        /// connectionRule must not be null, because SetPinsForSelectedProvider and Confirm read and
        /// write its members without a null check.
        /// </summary>
        public ViewModelInputOutputRule(CoreCondorSigma coreCondorSigma, IOConnectionRule connectionRule, bool isInput, bool isDigital)
        {
            _coreCondorSigma = coreCondorSigma;
            _connectionRule = connectionRule;
            IsInput = isInput;
            IsDigital = isDigital;
            InitCommands();
            Initialize();
        }

        #endregion Constructors


        public override void InitCommands()
        {
            // Each command wraps the action returned by the matching method and is labelled with
            // the class name plus the action name.
            string className = "ViewModelInputOutputRule";
            ConfirmedCommand = new DelegateCommand(Confirm(), className + ".Confirm");
            CancelCommand = new DelegateCommand(Cancel(), className + ".Cancel");

        }

        #region Action
        private Action<object> Confirm()
        {
            return (x) =>
            {
                // The guard requires a provider, a function and a pin on the side IsInput selects.
                // For example, with IsInput false and SelectedOutput null, the click does nothing
                // and the dialog stays open.
                if (SelectedIOProvider == null || SelectedAssociatedFunction == null || (IsInput ? SelectedInput == null : SelectedOutput == null))
                {
                    return;
                }
                // IsConfirmed is set before the rule is written; the opener reads it only after
                // the view closes below.
                IsConfirmed = true;
                // The provider is stored by its TypeName, which is the same key Initialize matches
                // on when the rule is opened again.
                _connectionRule.Provider = SelectedIOProvider.TypeName;
                // The pin is stored by its Description. SetPinsForSelectedProvider later uses that
                // Description both to reselect the pin and to decide IsInput.
                if (IsInput)
                {
                    _connectionRule.PinDescription = SelectedInput.Description;
                }
                else
                {
                    _connectionRule.PinDescription = SelectedOutput.Description;
                }
                _connectionRule.AssociatedFunction = SelectedAssociatedFunction;
                ViewHelper.CloseView(x);
            };
        }

        private Action<object> Cancel()
        {
            return (x) =>
            {
                // The rule is not touched here, so cancelling keeps any values it had before.
                this.IsConfirmed = false;
                ViewHelper.CloseView(x);
            };
        }


        #endregion Action
        #region Methods
        private void Initialize()
        {
            // When the core returns null or an empty sequence, IOProviders keeps its previous
            // value, which is null on a new instance. The ?. calls below then leave
            // SelectedIOProvider null, and Confirm refuses to proceed.
            var providers = _coreCondorSigma.GetAllDigitalIOProviders();
            if (providers != null && providers.Any())
            {
                this.IOProviders = new List<IIOProvider>(providers);
            }
            // Preselects the provider whose TypeName equals the rule's Provider. A new rule or an
            // unknown name falls through to the first provider.
            this.SelectedIOProvider = IOProviders?.FirstOrDefault(p => p.TypeName == _connectionRule?.Provider);
            if (this.SelectedIOProvider == null)
            {
                this.SelectedIOProvider = IOProviders?.FirstOrDefault();
            }
            this.AssociatedFunctionsDictionary = _coreCondorSigma.GetAllAssociatedFunctions();
            // When nothing matches, FirstOrDefault over the dictionary yields a default
            // KeyValuePair whose string Key is null, and the next check detects that. For example,
            // a rule naming a function absent from the dictionary starts with the first key
            // instead. An empty dictionary leaves the selection null.
            this.SelectedAssociatedFunction = AssociatedFunctionsDictionary.FirstOrDefault(k => k.Key == _connectionRule?.AssociatedFunction).Key;
            if (this.SelectedAssociatedFunction == null)
            {
                this.SelectedAssociatedFunction = AssociatedFunctionsDictionary.FirstOrDefault().Key;
            }
        }

        /// <summary>
        /// Does nothing unless the selected provider also implements IDigitalIOProvider. Inputs are
        /// fetched in every case because they are needed to classify the rule's stored pin.
        /// </summary>
        private void SetPinsForSelectedProvider()
        {
            var iiPin = this.SelectedIOProvider as IDigitalIOProvider;
            if (iiPin != null)
            {
                this.DigitalInputs = iiPin.GetAllInputs();
                if (!string.IsNullOrEmpty(_connectionRule.PinDescription))
                {
                    // A non-empty stored pin decides the direction and overrides the constructor's
                    // value: IsInput becomes true if any input has that Description, otherwise
                    // false. For example, a stored pin found only among outputs switches the
                    // dialog to output mode. An empty description keeps the constructor's value.
                    IsInput = DigitalInputs.Any(i => i.Description == _connectionRule.PinDescription);
                }
                if (IsInput)
                {
                    // Reselects the stored pin by Description, otherwise falls back to the first
                    // input. An empty input list leaves SelectedInput null.
                    this.SelectedInput = DigitalInputs?.FirstOrDefault(d => d.Description == _connectionRule?.PinDescription);
                    if (this.SelectedInput == null)
                    {
                        this.SelectedInput = DigitalInputs?.FirstOrDefault();
                    }
                }
                else
                {
                    // Outputs are fetched only on this branch, so DigitalOutputs keeps its
                    // previous value while the dialog is in input mode.
                    this.DigitalOutputs = iiPin.GetAllOutputs();
                    this.SelectedOutput = DigitalOutputs?.FirstOrDefault(d => d.Description == _connectionRule?.PinDescription);
                    if (this.SelectedOutput == null)
                    {
                        this.SelectedOutput = DigitalOutputs?.FirstOrDefault();
                    }
                }
            }
        }
        #endregion Methods
    }
}
