/*
 * Backs the IO setup window, which lists the digital and analog connection rules held by
 * CoreCondorSigma and lets the user add, edit, remove or clear them. At construction the two rule
 * collections are taken from the core for binding, and then the commands are built. Every add and
 * edit goes through OpenConnectionRuleEditor, which opens ViewModelInputOutputRule modally on one
 * rule and reports whether the user confirmed. A new rule joins its list only on confirmation,
 * while an edited rule is changed in place by the editor. Removal and clearing go through the
 * core's own collections and methods.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using WELRORA.SigmaInterfaces;
using WELRORA.Wpf.MVVM;

namespace WELRORA.CoreCondorSigma.Viewmodels
{
    public class ViewModelInputOutputSetup : ViewModelBase
    {
        #region Private Fields

        CoreCondorSigma _coreCondorSigma;
        /// <summary>
        /// Taken from CoreCondorSigma.IOConnectionRules. Digital input rules and digital output
        /// rules share this one list.
        /// </summary>
        ObservableCollection<IOConnectionRule> _ioConnectionRulesDigital;
        ObservableCollection<IOConnectionRule> _ioConnectionRulesAnalog;
        IOConnectionRule _selectedConnectionRule;
        IOConnectionRule _selectedAnalogConnectionRule;

        #endregion Private Fields

        #region Properties

        public ObservableCollection<IOConnectionRule> IOConnectionRulesDigital
        {
            get => _ioConnectionRulesDigital;
            set
            {
                if (_ioConnectionRulesDigital != value)
                {
                    _ioConnectionRulesDigital = value;
                    OnPropertyChanged(nameof(IOConnectionRulesDigital));
                }
            }
        }


        public ObservableCollection<IOConnectionRule> IOConnectionRulesAnalog
        {
            get => _ioConnectionRulesAnalog;
            set
            {
                if (_ioConnectionRulesAnalog != value)
                {
                    _ioConnectionRulesAnalog = value;
                    OnPropertyChanged(nameof(IOConnectionRulesAnalog));
                }
            }
        }

        public IOConnectionRule SelectedDigitalConnectionRule
        {
            get => _selectedConnectionRule;
            set
            {
                if (_selectedConnectionRule != value)
                {
                    _selectedConnectionRule = value;
                    OnPropertyChanged(nameof(SelectedDigitalConnectionRule));
                }
            }
        }

        public IOConnectionRule SelectedAnalogConnectionRule
        {
            get => _selectedAnalogConnectionRule;
            set
            {
                if (_selectedAnalogConnectionRule != value)
                {
                    _selectedAnalogConnectionRule = value;
                    OnPropertyChanged(nameof(SelectedAnalogConnectionRule));
                }
            }
        }


        public System.Windows.Input.ICommand AddDigitalInputRuleCommand { get; private set; }
        public System.Windows.Input.ICommand AddDigitalOutputRuleCommand { get; private set; }
        public System.Windows.Input.ICommand AddAnalogOutputRuleCommand { get; private set; }
        public System.Windows.Input.ICommand ClearAllConnectionRulesCommand { get; private set; }
        public System.Windows.Input.ICommand CloseViewCommand { get; private set; }
        #endregion Properties
        public System.Windows.Input.ICommand EditAnalogRuleCommand { get; private set; }

        public System.Windows.Input.ICommand EditDigitalRuleCommand { get; private set; }

        public System.Windows.Input.ICommand RemoveSelectedAnalogConnectionRuleCommand { get; private set; }

        public System.Windows.Input.ICommand RemoveSelectedDigitalConnectionRuleCommand { get; private set; }

        #region Constructors

        public ViewModelInputOutputSetup(CoreCondorSigma coreCondorSigma)
        {
            _coreCondorSigma = coreCondorSigma;
            InitializeIOProperties();
            InitCommands();
        }

        #endregion Constructors

        public override void InitCommands()
        {
            string className = "ViewModelInputOutputSetup";
            AddAnalogOutputRuleCommand = new DelegateCommand(AddAnalogOutputRule(), className + ".AddAnalogOutputRule");
            AddDigitalInputRuleCommand = new DelegateCommand(AddDigitalInputRule(), className + ".AddDigitalInputRule");
            AddDigitalOutputRuleCommand = new DelegateCommand(AddDigitalOutputRule(), className + ".AddDigitalOutputRule");
            // The clear and remove commands use RelayCommand with parameterless methods. The other
            // commands use DelegateCommand actions that receive the command parameter and pass it
            // on as the dialog owner or as the view to close.
            ClearAllConnectionRulesCommand = new RelayCommand(ClearAllConnectionRules, className + ".ClearAllConnectionRules");
            CloseViewCommand = new DelegateCommand(CloseView(), className + ".CloseView");
            EditAnalogRuleCommand = new DelegateCommand(EditAnalogRule(), className + ".EditAnalogRule");
            EditDigitalRuleCommand = new DelegateCommand(EditDigitalRule(), className + ".EditDigitalRule");
            RemoveSelectedAnalogConnectionRuleCommand = new RelayCommand(RemoveSelectedAnalogConnectionRule, className + ".RemoveSelectedAnalogConnectionRule");
            RemoveSelectedDigitalConnectionRuleCommand = new RelayCommand(RemoveSelectedDigitalConnectionRule, className + ".RemoveSelectedDigitalConnectionRule");

        }

        #region Action
        private Action<object> AddAnalogOutputRule()
        {
            return (x =>
            {
                var rule = new IOConnectionRule();
                // The flags open the editor for an output (isInput false) that is analog
                // (isDigital false). The rule joins the analog list only if the user confirmed, so
                // a cancelled dialog adds nothing.
                var isConfirmed = OpenConnectionRuleEditor(rule, x, false, false);
                if (isConfirmed)
                {
                    IOConnectionRulesAnalog.Add(rule);
                }
            });
        }

        private Action<object> AddDigitalInputRule()
        {
            return (x =>
            {
                var rule = new IOConnectionRule();
                // Both flags true open the editor for a digital input; on cancel the new rule is
                // discarded.
                var isConfirmed = OpenConnectionRuleEditor(rule, x, true, true);
                if (isConfirmed)
                {
                    IOConnectionRulesDigital.Add(rule);
                }
            });
        }

        private Action<object> AddDigitalOutputRule()
        {
            return (x =>
            {
                var rule = new IOConnectionRule();
                var isConfirmed = OpenConnectionRuleEditor(rule, x, false, true);
                if (isConfirmed)
                {
                    IOConnectionRulesDigital.Add(rule);
                }
            });
        }

        private void ClearAllConnectionRules()
        {
            // Clearing is left to the core; nothing here resets the selected rules.
            _coreCondorSigma.ClearConnections();
        }

        private Action<object> CloseView()
        {
            return (x) =>
            {
                ViewHelper.CloseView(x);
            };
        }

        private Action<object> EditDigitalRule()
        {
            return (x =>
            {
                if (SelectedDigitalConnectionRule != null)
                {
                    // The editor opens with isInput false, but when it loads the pins it can
                    // switch to input mode if the rule's stored PinDescription is found among the
                    // provider's inputs. The result is ignored because Confirm writes straight
                    // into the selected rule, and a cancel leaves the rule unchanged.
                    OpenConnectionRuleEditor(this.SelectedDigitalConnectionRule, x, false, true);
                }
            });
        }

        private Action<object> EditAnalogRule()
        {
            return (x =>
            {
                if (SelectedAnalogConnectionRule != null)
                {
                    // Analog rules are edited with both flags false, the same flags used when they
                    // were added.
                    OpenConnectionRuleEditor(this.SelectedAnalogConnectionRule, x, false, false);
                }
            });
        }


        private void RemoveSelectedAnalogConnectionRule()
        {
            if (SelectedAnalogConnectionRule == null)
            {
                return;
            }
            // Removal works on the core's analog collection property instead of going through
            // IOConnectionRulesAnalog.
            this._coreCondorSigma.IOConnectionRulesAnalog.Remove(SelectedAnalogConnectionRule);
        }

        private void RemoveSelectedDigitalConnectionRule()
        {
            if (SelectedDigitalConnectionRule == null)
            {
                return;
            }
            this._coreCondorSigma.IOConnectionRules.Remove(SelectedDigitalConnectionRule);
        }
        #endregion Action
        #region Methods

        private void InitializeIOProperties()
        {
            // The view model keeps whatever collection objects the core's properties return at
            // this point, and later adds go to these references.
            this.IOConnectionRulesDigital = _coreCondorSigma.IOConnectionRules;
            this.IOConnectionRulesAnalog = _coreCondorSigma.IOConnectionRulesAnalog;
        }

        private bool OpenConnectionRuleEditor(IOConnectionRule connectionRule, object owner, bool isInput, bool isDigital)
        {
            // Each call creates a new editor view model and a new window, so no selection carries
            // over between dialogs.
            var vm = new ViewModelInputOutputRule(_coreCondorSigma, connectionRule, isInput, isDigital);
            ViewHelper.OpenModalView(vm, new Views.ViewWindowInputOutputRule(), owner);
            // Read after OpenModalView returns. It stays false unless the editor's Confirm passed
            // its checks, including when the window is closed without using either command.
            return vm.IsConfirmed;
        }
        #endregion Methods
    }
}
