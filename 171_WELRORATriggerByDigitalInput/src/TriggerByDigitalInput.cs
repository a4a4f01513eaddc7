/*
 * Connects digital input pins to three end-of-test flags and keeps their enable switches in user
 * settings. SetDigitalInputs first unsubscribes from the pins held so far. It then routes each new
 * pin by its Function string, and subscribes to a pin only if that function is enabled. Each pin
 * event copies its value into EndContinousTest, EndTestGracefully or EndTestAbrupt, which log and
 * notify only on a real change. The static constructor upgrades the user settings once and traces
 * them before any instance is used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Xml;
using WELRORA.SigmaInterfaces;
using WELRORA.TriggerByDigitalInput.Properties;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.TriggerByDigitalInput
{
    /// <summary>
    /// Exception raised by this module, always carrying the TriggerByDigitalInput error category.
    /// </summary>
    [Serializable]
    public class TriggerByDigitalInputException : WELRORA.UtilsManaged.WELRORAApplicationException
    {
        private const WELRORA.UtilsManaged.ErrorCategory errorCategory = 
            WELRORA.UtilsManaged.ErrorCategory.TriggerByDigitalInput;
        /// <summary>
        /// The enum member becomes the numeric error code; for example, ConfigurationErrorDigitalIO
        /// is passed as 2.
        /// </summary>
        public TriggerByDigitalInputException(string message, ApplicationErrors error) :
            base(message, errorCategory, (int)error)
        {
        }
    }

    public class TriggerByDigitalInput :
        SimpleINotifyPropertyChangedImplementation,
        IExternalInputTrigger,
        IDigitalInputConsumer,
        IInputConsumer,
        IPeripheral
    {
        #region Static
            
        /// <summary>
        /// Runs once per process, before the first use of the type, so settings are upgraded before
        /// any property reads them. Only a XamlParseException is caught here; any other exception
        /// escapes the type initializer.
        /// </summary>
        static TriggerByDigitalInput()
        {
            try
            {
                UpgradeUserSettings();
            }
            catch (System.Windows.Markup.XamlParseException ex)
            {
                WELRORA.UtilsManaged.Utils.HandleException(ex, false);
            }
        }
        #endregion Static

        #region IPeripheral implementation

        /// <summary>
        /// Also used as the prefix of every LogReceive line.
        /// </summary>
        public string Name { get { return "Digital input triggers"; } }
        public string TypeName { get { return GetType().Name; } }
        public UIElement UserControl
        {
            get
            {
                // Each read builds a new control whose bindings point at this instance.
                return new UserControlTriggerByDigitalInput() { DataContext = this };
            }
        }
        #endregion IPeripheral implementation

        #region IExternalInputTrigger implementation

        public IEnumerable<string> GetAssociatedFunctions()
        {
            // The function names are qualified by the runtime type name, for example
            // "TriggerByDigitalInput.TriggerToEndTestAbrupt". SetDigitalInput, however, matches
            // the unqualified part.
            return new[] { TypeName + "." + "TriggerToEndContinousTest",
                                TypeName + "." + "TriggerToEndTestGracefully",
                                TypeName + "." + "TriggerToEndTestAbrupt" };
        }

        public IList<string> GetNamesOfInputs()
        {
            var namesOfInputs = new List<string>();
            // Only enabled triggers are listed, always in this order: continuous, graceful,
            // abrupt. With everything disabled, the list is empty.
            if (EnableTriggerToEndContinousTest)
                namesOfInputs.Add("TriggerToEndContinousTest");
            if (EnableTriggerToEndTestGracefully)
                namesOfInputs.Add("TriggerToEndTestGracefully");
            if (EnableTriggerToEndTestAbrupt)
                namesOfInputs.Add("TriggerToEndTestAbrupt");

            return namesOfInputs;
        }

        /// <summary>
        /// The pin currently routed to each function, or null if none has been assigned yet.
        /// </summary>
        private IDigitalInput _triggerToEndContinousTest;
        private IDigitalInput _triggerToEndTestGracefully;
        private IDigitalInput _triggerToEndTestAbrupt;

        public IDigitalInput TriggerToEndContinousTest
        {
            get { return _triggerToEndContinousTest; }
            set
            {
                // The comparison is by reference, so assigning the same pin again raises no
                // notification.
                if (_triggerToEndContinousTest != value)
                {
                    _triggerToEndContinousTest = value;
                    OnPropertyChanged("TriggerToEndContinousTest");
                }
            }
        }
        public IDigitalInput TriggerToEndTestGracefully
        {
            get { return _triggerToEndTestGracefully; }
            set
            {
                if (_triggerToEndTestGracefully != value)
                {
                    _triggerToEndTestGracefully = value;
                    OnPropertyChanged("TriggerToEndTestGracefully");
                }
            }
        }
        public IDigitalInput TriggerToEndTestAbrupt
        {
            get { return _triggerToEndTestAbrupt; }
            set
            {
                if (_triggerToEndTestAbrupt != value)
                {
                    _triggerToEndTestAbrupt = value;
                    OnPropertyChanged("TriggerToEndTestAbrupt");
                }
            }
        }
        /// <summary>
        /// Backed by user settings and saved on every actual change, so the switch survives
        /// restarts. It gates SetDigitalInput and GetNamesOfInputs.
        /// </summary>
        public bool EnableTriggerToEndContinousTest
        {
            get
            {
                return Settings.Default.EnableTriggerToEndContinousTest;
            }
            set
            {
                if (Settings.Default.EnableTriggerToEndContinousTest != value)
                {
                    Settings.Default.EnableTriggerToEndContinousTest = value;
                    Settings.Default.Save();
                    OnPropertyChanged("EnableTriggerToEndContinousTest");
                }
            }
        }
        public bool EnableTriggerToEndTestGracefully
        {
            get
            {
                return Settings.Default.EnableTriggerToEndTestGracefully;
            }
            set
            {
                if (Settings.Default.EnableTriggerToEndTestGracefully != value)
                {
                    Settings.Default.EnableTriggerToEndTestGracefully = value;
                    Settings.Default.Save();
                    OnPropertyChanged("EnableTriggerToEndTestGracefully");
                }
            }
        }
        public bool EnableTriggerToEndTestAbrupt
        {
            get
            {
                return Settings.Default.EnableTriggerToEndTestAbrupt;
            }
            set
            {
                if (Settings.Default.EnableTriggerToEndTestAbrupt != value)
                {
                    Settings.Default.EnableTriggerToEndTestAbrupt = value;
                    Settings.Default.Save();
                    OnPropertyChanged("EnableTriggerToEndTestAbrupt");
                }
            }
        }
        /// <summary>
        /// Stored and persisted the same way as the enable switches.
        /// </summary>
        public bool InputValueEndContinousTest
        {
            get
            {
                return Settings.Default.InputValueEndContinousTest;
            }
            set
            {
                if (Settings.Default.InputValueEndContinousTest != value)
                {
                    Settings.Default.InputValueEndContinousTest = value;
                    Settings.Default.Save();
                    OnPropertyChanged("InputValueEndContinousTest");
                }
            }
        }

        /// <summary>
        /// The last value received from each pin. The initial value is false until an event
        /// arrives.
        /// </summary>
        private bool _endContinousTest;
        private bool _endTestGracefully;
        private bool _endTestAbrupt;

        public bool EndContinousTest
        {
            get { return _endContinousTest; }
            set
            {
                if (_endContinousTest != value)
                {
                    _endContinousTest = value;
                    // The name is left-aligned to 24 characters, which yields lines such as
                    // "EndContinousTest        : True".
                    LogReceive(string.Format("{0,-24}: {1}", "EndContinousTest", value));
                    OnPropertyChanged("EndContinousTest");
                }
            }
        }
        public bool EndTestGracefully
        {
            get { return _endTestGracefully; }
            set
            {
                if (_endTestGracefully != value)
                {
                    LogReceive(string.Format("{0,-24}: {1}", "EndTestGracefully", value));
                    _endTestGracefully = value;
                    OnPropertyChanged("EndTestGracefully");
                }
            }
        }
        public bool EndTestAbrupt
        {
            get { return _endTestAbrupt; }
            set
            {
                if (_endTestAbrupt != value)
                {
                    LogReceive(string.Format("{0,-24}: {1}", "EndTestAbrupt", value));
                    _endTestAbrupt = value;
                    OnPropertyChanged("EndTestAbrupt");
                }
            }
        }
        #endregion IExternalInputTrigger implementation

        #region IDigitalInputConsumer implementation
        /// <summary>
        /// This only detaches the handlers. The pin fields keep their references and raise no
        /// property notifications.
        /// </summary>
        public void ClearDigitalInputs()
        {
            if (TriggerToEndTestGracefully != null)
                TriggerToEndTestGracefully.DigitalInputChanged -= TriggerToEndTestGracefully_DigitalInputChanged;
            if (TriggerToEndTestAbrupt != null)
                TriggerToEndTestAbrupt.DigitalInputChanged -= TriggerToEndTestAbrupt_DigitalInputChanged;
            if (TriggerToEndContinousTest != null)
                TriggerToEndContinousTest.DigitalInputChanged -= TriggerToEndContinousTest_DigitalInputChanged;
        }

        private void SetDigitalInput(IDigitalInput pin)
        {
            // A null Function matches no case and therefore reaches the default branch.
            switch (pin.Function)
            {
                case "TriggerToEndContinousTest":
                    // A known function that is disabled is silently skipped, so its pin gets no
                    // handler.
                    if (EnableTriggerToEndContinousTest)
                    {
                        TriggerToEndContinousTest = pin;
                        TriggerToEndContinousTest.DigitalInputChanged += TriggerToEndContinousTest_DigitalInputChanged;
                    }
                    break;
                case "TriggerToEndTestGracefully":
                    if (EnableTriggerToEndTestGracefully)
                    {
                        TriggerToEndTestGracefully = pin;
                        TriggerToEndTestGracefully.DigitalInputChanged += TriggerToEndTestGracefully_DigitalInputChanged;
                    }
                    break;
                case "TriggerToEndTestAbrupt":
                    if (EnableTriggerToEndTestAbrupt)
                    {
                        TriggerToEndTestAbrupt = pin;
                        TriggerToEndTestAbrupt.DigitalInputChanged += TriggerToEndTestAbrupt_DigitalInputChanged;
                    }
                    break;
                default:
                    // Any function name outside the three cases throws, and names are compared
                    // case-sensitively.
                    throw new TriggerByDigitalInputException("Function '" + pin.Function + "' unknown in '" +
                        GetType().Name + "'",
                        ApplicationErrors.ConfigurationErrorDigitalIO);
            }
        }

        public void SetDigitalInputs(IList<IDigitalInput> pins)
        {
            // Detaching first keeps a pin that is routed again from ending up with two handlers.
            // pins must be non-null.
            ClearDigitalInputs();

            // If two pins carry the same function, both stay subscribed, but the property holds
            // only the last one. A throw partway through leaves the earlier pins attached.
            foreach (var pin in pins)
            {
                SetDigitalInput(pin);
            }

        }

        private void TriggerToEndTestGracefully_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
        {
            LogReceive(string.Format("{0}(value: {1})",
                WELRORA.UtilsManaged45.Utils45.GetNameOfCallingFunction("TriggerToEndTestGracefully_DigitalInputChanged"),
                e.Value));
            // The raw event is logged every time. The setter logs a second time only when the
            // value differs from the stored one.
            EndTestGracefully = e.Value;
        }

        private void TriggerToEndTestAbrupt_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
        {
            LogReceive(string.Format("{0}(value: {1})",
                WELRORA.UtilsManaged45.Utils45.GetNameOfCallingFunction("TriggerToEndTestAbrupt_DigitalInputChanged"),
                e.Value));
            EndTestAbrupt = e.Value;
        }

        private void TriggerToEndContinousTest_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
        {
            LogReceive(string.Format("{0}(value: {1})",
                WELRORA.UtilsManaged45.Utils45.GetNameOfCallingFunction("TriggerToEndContinousTest_DigitalInputChanged"),
                e.Value));
            EndContinousTest = e.Value;
        }

        #endregion IDigitalInputConsumer implementation

        #region ISupportsGetOverView Members

        public void Initialize(CancellationToken cancellationToken)
        {

        }

        public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
        {
            IPeripheral peripheral = this;
            // `this` cannot be passed by ref, so the constructor receives a local copy instead.
            return new UserControlPeripheralOverview(ref peripheral, ref userRightsEvaluator);
        }

        #endregion ISupportsGetOverView Members

        #region ISupportsReportConfiguration Members

        public void ReportConfiguration(XmlWriter writer)
        {

        }


        #endregion ISupportsReportConfiguration Members

        #region ISupportsSanityCheck Members
        public void SanityCheck()
        {

        }
        #endregion ISupportsSanityCheck Members

        private static void UpgradeUserSettings()
        {
            // Settings upgrade

            var settings = Settings.Default;

            // UpgradeSettings defaults to true. The upgrade therefore runs when no saved user
            // settings exist yet, copying values from a previous settings version if there is one.
            if (settings.UpgradeSettings)
            {
                settings.Upgrade();
                // Saving the cleared flag keeps the upgrade from being repeated on later starts.
                settings.UpgradeSettings = false;
                settings.Save();
            }

            // The current settings are traced at every start, whether or not an upgrade ran.
            Trace.WriteLine("App.config (" + settings.GetType().FullName + "):");
            Trace.WriteLine(GetAppConfig());

        }

        private static string GetAppConfig()
        {
            Settings settings = Settings.Default;

            var x = new System.Text.StringBuilder();

            // Names are padded to 47 characters. The text holds one line each for the continuous
            // and graceful enable switches and for InputValueEndContinousTest.
            string format = "{0,-47}: {1}";

            x.AppendLine(string.Format(format, "EnableTriggerToEndContinousTest",
                settings.EnableTriggerToEndContinousTest));
            x.AppendLine(string.Format(format, "EnableTriggerToEndTestGracefully",
                settings.EnableTriggerToEndTestGracefully));
            x.AppendLine(string.Format(format, "InputValueEndContinousTest",
                settings.InputValueEndContinousTest));
            return x.ToString();

        }
        #region Log

        private void LogReceive(string msg)
        {
            // This produces lines of the form "<timestamp> < Digital input triggers.EndTestAbrupt
            // : True".
            Trace.WriteLine(Utils.Timestamp + " < " + Name + "." + msg);
        }
        #endregion Log

    }
}
