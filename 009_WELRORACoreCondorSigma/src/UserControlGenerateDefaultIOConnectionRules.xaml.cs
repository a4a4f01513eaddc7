/*
 * Lets an operator generate or clear default I/O connection rules for the port consumer set as the
 * DataContext. When the DataContext changes, the control stores it and notes whether it is a
 * digital or an analog consumer. On Loaded it asks the CoreCondorSigma dependency property for the
 * supported providers and preselects the provider that matches that kind. The two button handlers
 * then either pass the consumer and the chosen provider to CoreCondorSigma or ask it to clear that
 * consumer's connections. IoProviders and SelectedIoProvider raise PropertyChanged so the XAML can
 * bind to them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.ComponentModel;
using WELRORA.UtilsManaged45;
using WELRORA.UtilsManaged;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlGenerateDefaultIOConnectionRules.xaml
    /// </summary>
    public partial class UserControlGenerateDefaultIOConnectionRules : UserControl, INotifyPropertyChanged
    {
        public CoreCondorSigma CoreCondorSigma
        {
            get { return (CoreCondorSigma)GetValue(CoreCondorSigmaProperty); }
            set { SetValue(CoreCondorSigmaProperty, value); }
        }
        /// <summary>
        /// Registered without metadata, so it defaults to null and has no change callback; it must
        /// be set before Loaded, or the Loaded handler's calls throw and go to
        /// Utils.HandleException.
        /// </summary>
        public static readonly DependencyProperty CoreCondorSigmaProperty = DependencyProperty.Register("CoreCondorSigma", typeof(CoreCondorSigma), typeof(UserControlGenerateDefaultIOConnectionRules));

        IIOPortConsumer ioConsumer;
        /// <summary>
        /// Set only in the DataContext handler. At most one of the two flags is true, and both are
        /// false when the DataContext is neither kind, so both buttons then do nothing.
        /// </summary>
        private bool digitalIoConnectionRules;
        private bool analogIoConnectionRules;

        public UserControlGenerateDefaultIOConnectionRules()
        {
            InitializeComponent();
            this.DataContextChanged += UserControlGenerateDefaultIOConnectionRules_DataContextChanged;
            this.Loaded += UserControlGenerateDefaultIOConnectionRules_Loaded;
        }

        private List<IIOProvider> _ioProviders;
        private IIOProvider _selectedIoProvider;

        public List<IIOProvider> IoProviders
        {
            get => _ioProviders;
            private set
            {
                // Reference comparison, so assigning the same list instance again raises no
                // notification.
                if (_ioProviders != value)
                {
                    _ioProviders = value;
                    OnPropertyChanged();
                }
            }
        }

        public IIOProvider SelectedIoProvider
        {
            get => _selectedIoProvider;
            set
            {
                if (_selectedIoProvider != value)
                {
                    _selectedIoProvider = value;
                    OnPropertyChanged();
                }
            }
        }

        private void UserControlGenerateDefaultIOConnectionRules_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Uses the ioConsumer captured by the DataContext handler. A DataContext change
                // after loading updates the flags but not this list until Loaded fires again.
                IoProviders = this.CoreCondorSigma.GetSupportedIOProviders(ioConsumer);

                // When neither flag is set, the previous selection is kept.
                if (digitalIoConnectionRules)
                    SelectedIoProvider = this.CoreCondorSigma.GetDigitalIOProvider(ioConsumer);
                else if (analogIoConnectionRules)
                    SelectedIoProvider = this.CoreCondorSigma.GetAnalogIOProvider(ioConsumer);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void UserControlGenerateDefaultIOConnectionRules_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                ioConsumer = this.DataContext as IIOPortConsumer;

                digitalIoConnectionRules = this.DataContext is IDigitalIOPortConsumer;
                // Digital takes precedence, so a DataContext that implements both interfaces is
                // treated as digital only.
                analogIoConnectionRules = !digitalIoConnectionRules && this.DataContext is IAnalogIOPortConsumer;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the caller's name, so the setters raise "IoProviders" or
        /// "SelectedIoProvider" without passing strings.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private void btnGenerateIOConfigurationRules_Click(object sender, RoutedEventArgs e)
        {
            // Logged before the try block, so the click is recorded even if the assignment throws.
            Utils45.OperatorLogSend(this, "btnGenerateIOConfigurationRules_Click");

            try
            {
                if (digitalIoConnectionRules)
                {
                    IDigitalIOPortConsumer DigitalioConsumer = this.DataContext as IDigitalIOPortConsumer;
                    if (DigitalioConsumer != null)
                        this.CoreCondorSigma.AssignIOPorts(DigitalioConsumer, SelectedIoProvider);
                }
                else if (analogIoConnectionRules)
                {
                    IAnalogIOPortConsumer AnalogioConsumer = this.DataContext as IAnalogIOPortConsumer;
                    if (AnalogioConsumer != null)
                        this.CoreCondorSigma.AssignIOPorts(AnalogioConsumer, SelectedIoProvider);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnClearIOConfigurationRules_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnClearIOConfigurationRules_Click");

            try
            {
                // Uses the same digital-first choice as generation; clearing takes only the
                // consumer, not SelectedIoProvider.
                if (digitalIoConnectionRules)
                {
                    IDigitalIOPortConsumer DigitalioConsumer = this.DataContext as IDigitalIOPortConsumer;
                    if (DigitalioConsumer != null)
                       this.CoreCondorSigma.ClearConnectionsOfDigitalIOConsumer(DigitalioConsumer);
                }
                else if (analogIoConnectionRules)
                {
                    IAnalogIOPortConsumer AnalogioConsumer = this.DataContext as IAnalogIOPortConsumer;
                    if (AnalogioConsumer != null)
                        this.CoreCondorSigma.ClearConnectionsOfAnalogIOConsumer(AnalogioConsumer);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
    }
}
