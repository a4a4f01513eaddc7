/*
 * Models a provider's digital I/O pins as bindable objects. IOProviderPin carries a pin's index
 * and descriptive names, and DigitalInputOrOutputProviderPin adds the provider reference and a
 * last known Value. Input pins subscribe to the provider's AnyDigitalInputChanged event, keep only
 * changes whose index matches their own and forward them through their own DigitalInputChanged
 * event. Output pins write through the provider and record what was written. Static helpers find a
 * pin by its Description in a list the caller supplies.
 */
using System;
using System.Collections.Generic;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Carries only the new level for a single pin, unlike DigitalInputChangedEventArgs, which also
    /// says which pin changed.
    /// </summary>
    public class DigitalInputChangedEventArgs1 : EventArgs
    {
        public readonly bool Value;

        public DigitalInputChangedEventArgs1(bool value)
        {
            Value = value;
        }
    }

    public class DigitalInputChangedEventArgs : EventArgs
    {
        public readonly int Index;
        public readonly bool Value;

        public DigitalInputChangedEventArgs(int index, bool value)
        {
            Index = index;
            Value = value;
        }
    }

    public class IOProviderPin : SimpleINotifyPropertyChangedImplementation
    {
        #region Public properties

        /// <summary>
        /// The pin number passed to the provider's read and write calls and matched against the
        /// Index of provider events.
        /// </summary>
        public int Index { get; set; }

        private string _description;

        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        private string _alias;

        public string Alias
        {
            get { return _alias; }
            set
            {
                if (_alias != value)
                {
                    _alias = value;
                    OnPropertyChanged("Alias");
                }
            }
        }

        private string _consumer;

        public string Consumer
        {
            get { return _consumer; }
            set
            {
                if (_consumer != value)
                {
                    _consumer = value;
                    OnPropertyChanged("Consumer");
                    // DescriptionOfAssociatedFunction depends on this value, so bindings on it are
                    // told to refresh as well.
                    OnPropertyChanged("DescriptionOfAssociatedFunction");
                }
            }
        }

        private string _function;

        public string Function
        {
            get { return _function; }
            set
            {
                if (_function != value)
                {
                    _function = value;
                    OnPropertyChanged("Function");
                    OnPropertyChanged("DescriptionOfAssociatedFunction");
                }
            }
        }

        /// <summary>
        /// Joins the two names with a dot, so Consumer "Gripper" and Function "Open" give
        /// "Gripper.Open". A null part is treated as empty, giving ".Open".
        /// </summary>
        public string DescriptionOfAssociatedFunction { get { return Consumer + "." + Function; } }

        #endregion

        #region Object functions

        #region Stringifications

        public override string ToString()
        {
            return string.Format("{0}: {1}, {2}: {3}, {4}: {5}, {6}: {7}", "Index", Index, "Alias", Alias, "Description", Description, "DescriptionOfAssociatedFunction", DescriptionOfAssociatedFunction);
        }

        #endregion

        #endregion
    }

    public class DigitalInputOrOutputProviderPin : IOProviderPin
    {
        #region Object variables

        /// <summary>
        /// Set once by the constructor and used by derived pins for reads, writes and event
        /// subscription.
        /// </summary>
        protected IDigitalIOProvider digitalIOProvider;

        #endregion

        #region Public properties

        private bool _value;

        public bool Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        #endregion

        #region Object functions

        #region Constructors

        /// <summary>
        /// Protected, so only the derived input and output pin types can be created.
        /// </summary>
        protected DigitalInputOrOutputProviderPin(IDigitalIOProvider digitalIOProvider, int index)
        {
            this.digitalIOProvider = digitalIOProvider;
            Index = index;
        }

        #endregion

        #region Stringifications

        public override string ToString()
        {
            return base.ToString() + ", " + "Value" + ": " + Value;
        }

        #endregion

        #endregion
    }

    public class DigitalInputProviderPin : DigitalInputOrOutputProviderPin, IDigitalInput, IOPin
    {
        #region Object functions

        #region Constructors

        public DigitalInputProviderPin(IDigitalIOProvider digitalIOProvider, int index) : base(digitalIOProvider, index)
        {
            // Through this subscription the provider keeps a reference to the pin for as long as
            // it holds the handler.
            digitalIOProvider.AnyDigitalInputChanged += DigitalIOProvider_AnyDigitalInputChanged;
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// The provider raises one event for all inputs, and each pin ignores indices other than
        /// its own. Value raises PropertyChanged only on a real change, but DigitalInputChanged is
        /// raised for every matching event, even when the level is unchanged.
        /// </summary>
        void DigitalIOProvider_AnyDigitalInputChanged(object sender, DigitalInputChangedEventArgs e)
        {
            if (Index == e.Index)
            {
                Value = e.Value;
                OnDigitalInputChanged(e.Value);
            }
        }

        #endregion

        #endregion

        #region Public functions

        #region IDigitalInput Members

        public event EventHandler<DigitalInputChangedEventArgs1> DigitalInputChanged;

        /// <summary>
        /// Queries the provider directly and leaves the cached Value untouched.
        /// </summary>
        public bool Read()
        {
            return digitalIOProvider.ReadDigitalInput(Index);
        }

        #endregion

        #endregion

        #region Private functions

        private void OnDigitalInputChanged(bool value)
        {
            try
            {
                // Reading the event into a local means the null check and the call use the same
                // delegate. An exception from a subscriber goes to Utils.HandleException rather
                // than back into the provider that raised AnyDigitalInputChanged.
                EventHandler<DigitalInputChangedEventArgs1> handler = DigitalInputChanged;
                handler?.Invoke(this, new DigitalInputChangedEventArgs1(value));
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
        }

        #endregion

        #region Static functions

        /// <summary>
        /// A null list is treated as a setup error and raises a catastrophic IOProviderException.
        /// Otherwise the first pin whose Description equals pinDescription exactly (case-sensitive)
        /// is returned. No match raises InputPortNotFoundException naming providerName, and both
        /// exceptions are flagged for a message box.
        /// </summary>
        public static IDigitalInput GetInputPortByPinDescription(string providerName, in IEnumerable<DigitalInputProviderPin> digitalInputs, string pinDescription)
        {
            if (digitalInputs == null)
            {
                throw new IOProviderException("digitalInputs = null; call InitializeDigitalIO first")
                          {
                              ShowInMessageBox = true,
                              ErrorSeverity = ErrorSeverity.Catastrophic
                          };
            }
            foreach (DigitalInputProviderPin digitalInput in digitalInputs)
            {
                if (digitalInput.Description == pinDescription)
                {
                    return digitalInput;
                }
            }
            throw new InputPortNotFoundException(providerName + " does not have an input port '" + pinDescription + "'")
                      {
                          ShowInMessageBox = true,
                          ErrorSeverity = ErrorSeverity.Catastrophic
                      };
        }

        #endregion
    }

    public class DigitalOutputProviderPin : DigitalInputOrOutputProviderPin, IDigitalOutput, IOPin
    {
        #region Public properties

        /// <summary>
        /// Write-only from outside: callers set it and only Write reads it.
        /// </summary>
        public bool Inverted { private get; set; }

        #endregion

        #region Object functions

        #region Constructors

        public DigitalOutputProviderPin(IDigitalIOProvider digitalIOProvider, int index) : base(digitalIOProvider, index)
        {
        }

        #endregion

        #endregion

        #region Public functions

        #region IDigitalOutput Members

        public void Write(bool value)
        {
            // The pin level is the logical value XOR Inverted, so Write(true) on an inverted pin
            // sends false to the provider while Value stores the logical true. Value is updated
            // only after the provider call returns, so a write that throws leaves it unchanged.
            digitalIOProvider.WriteDigitalOutput(Index, value ^ Inverted);
            Value = value;
        }

        #endregion

        #endregion

        #region Static functions

        /// <summary>
        /// Works like GetInputPortByPinDescription for outputs: a null list raises
        /// IOProviderException, the first exact Description match is returned, and a miss raises
        /// OutputPortNotFoundException.
        /// </summary>
        public static IDigitalOutput GetOutputPortByPinDescription(string providerName, in IEnumerable<DigitalOutputProviderPin> digitalOutputs, string pinDescription)
        {
            if (digitalOutputs == null)
            {
                throw new IOProviderException("digitalOutputs = null; call InitializeDigitalIO first")
                          {
                              ShowInMessageBox = true,
                              ErrorSeverity = ErrorSeverity.Catastrophic
                          };
            }
            foreach (DigitalOutputProviderPin digitalOutput in digitalOutputs)
            {
                if (digitalOutput.Description == pinDescription)
                {
                    return digitalOutput;
                }
            }
            throw new OutputPortNotFoundException(providerName + " does not have an output port '" + pinDescription + "'")
                      {
                          ShowInMessageBox = true,
                          ErrorSeverity = ErrorSeverity.Catastrophic
                      };
        }

        #endregion
    }
}
