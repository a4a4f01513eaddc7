/*
 * WPF editor for one IO connection rule, which the constructor binds as DataContext alongside the
 * available digital IO providers. The constructor finds the provider whose TypeName matches the
 * rule and checks that provider's inputs to decide whether the rule names an input. When the
 * provider selection changes, the offered pin list is refilled with that provider's inputs or
 * outputs, depending on that flag. Once the control is loaded, the rule's associated function is
 * appended to the hosting window's title.
 */
namespace WELRORA.SigmaInterfaces
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Runtime.CompilerServices;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;

    /// <summary>
    /// Interaction logic for UserControlIOConnectionRule.xaml
    /// </summary>
    public partial class UserControlIOConnectionRule : UserControl, INotifyPropertyChanged
    {
        private IOConnectionRule _ioConnectionRule;
        private IEnumerable<IDigitalIOProvider> _providers;
        private List<IOPin> _pinDescriptions;
        private bool _isInput;
        /// <summary>
        /// GetIsInput fills these from the provider that matched the rule. They stay null when no
        /// provider matches.
        /// </summary>
        private List<IDigitalInput> allInputs;
        private List<IDigitalOutput> allOutputs;

        public IOConnectionRule IOConnectionRule
        {
            get { return _ioConnectionRule; }
            set
            {
                if (_ioConnectionRule != value)
                {
                    _ioConnectionRule = value;
                    OnPropertyChanged();
                }
            }
        }

        public IEnumerable<IDigitalIOProvider> Providers
        {
            get { return this._providers; }
            set
            {
                if (this._providers != value)
                {
                    this._providers = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public List<IOPin> PinDescriptions
        {
            get { return this._pinDescriptions; }
            set
            {
                if (this._pinDescriptions != value)
                {
                    this._pinDescriptions = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public bool IsInput
        {
            get { return this._isInput; }
            set
            {
                if (this._isInput == value) return;
                this._isInput = value;
                this.OnPropertyChanged();
            }
        }

        public UserControlIOConnectionRule()
        {
            InitializeComponent();
        }
        public UserControlIOConnectionRule(IOConnectionRule ioConnectionRule, IEnumerable<IDigitalIOProvider> providers) : this()
        {
            this.IOConnectionRule = ioConnectionRule;
            this.DataContext = ioConnectionRule;
            this.Providers = providers;
            // Only the first provider whose TypeName equals the rule's Provider is inspected. With
            // no match, IsInput keeps its default of false, so the pin list shows outputs.
            foreach (var provider in providers)
            {
                if (ioConnectionRule.Provider == provider.TypeName)
                {
                    this.IsInput = GetIsInput(provider, ioConnectionRule);
                    break;
                }
            }

            // The title is set on Loaded because Window.GetWindow finds the host only once the
            // control sits in a window. A null window throws, and the exception goes to
            // Utils.HandleException.
            this.Loaded += (s, e) =>
            {
                try
                {
                    Window w = Window.GetWindow(this);
                    // For example, a title "IO rule" with associated function "Door lock" becomes
                    // "IO rule - Door lock".
                    w.Title = string.Format("{0} - {1}", w.Title, ioConnectionRule.AssociatedFunction);
                }
                catch (Exception exc)
                {
                    Utils.HandleException(exc);
                }
            };
        }

        /// <summary>
        /// Returns true as soon as an input's Description equals the rule's PinDescription, using
        /// case-sensitive ordinal equality. A description found only among the outputs, or nowhere,
        /// gives false.
        /// </summary>
        private bool GetIsInput(IDigitalIOProvider provider, IOConnectionRule ioConnectionRule)
        {
            this.allInputs = provider.GetAllInputs();
            this.allOutputs = provider.GetAllOutputs();

            foreach (var input in allInputs)
            {
                if (input.Description == ioConnectionRule.PinDescription)
                {
                    return true;
                }
            }
            return false;
        }

        private void cbProvider_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The change is logged to the operator log first, so it is recorded even if the update
            // then fails.
            WELRORA.UtilsManaged45.Utils45.OperatorLogSend(this, "cbProvider_SelectionChanged");

            try
            {
                // A sender that is not a ComboBox, or a selection that is not an
                // IDigitalIOProvider, leaves the pin list unchanged.
                ComboBox comboBox = sender as ComboBox;
                if (comboBox != null)
                {
                    IDigitalIOProvider selectedProvider = comboBox.SelectedItem as IDigitalIOProvider;
                    if (selectedProvider != null)
                    {
                        if (this.IsInput)
                        {
                            // ConvertAll builds a new list, so PinDescriptions always receives a
                            // new reference and its setter raises PropertyChanged.
                            this.PinDescriptions = selectedProvider.GetAllInputs().ConvertAll<IOPin>(x => x);
                        }
                        else
                        {
                            this.PinDescriptions = selectedProvider.GetAllOutputs().ConvertAll<IOPin>(x => x);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WELRORA.UtilsManaged.Utils.HandleException(ex);
            }

        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
