/*
 * Drives a contactless jaw cleaner through two digital outputs, Air and Heat. Pins arrive through
 * SetDigitalOutputs, which sorts each one by its Function string into the Air or Heat property.
 * After that, the manual control (via ApplyHeater and ApplyAir) or ExecuteOutputFunction writes
 * boolean values to those pins, so pins must be assigned before any write. An unknown function
 * name or an unassigned pin is raised as a ContactLessJawCleanerException carrying the
 * ConfigurationErrorDigitalIO code. The manual control and the overview control are built fresh on
 * each request, and initialization, sanity checking and configuration reporting do nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Threading;
using System.Windows;

namespace WELRORA.ContactlessCavityCleaner
{
    /// <summary>
    /// A single instance holds both pins and serves as the IO consumer, the peripheral and the
    /// backing object for its own user controls.
    /// </summary>
    public class ContactlessJawCleanerImpl : SimpleINotifyPropertyChangedImplementation, IHeatedCleaner, IDigitalOutputConsumer, IDigitalIOPortConsumer, IIOPortConsumer, IOutputConsumer, IPeripheral, ISupportsSanityCheck, ISupportsReportConfiguration, ISupportsGetOverView, ILaunchableAssemblyBase
    {
        #region IHeatedCleaner interface
        public string Name
        {
            get
            {
                return "Contactless jaw cleaner";
            }
        }
        public string TypeName
        {
            get
            {
                // Uses the runtime type, so a subclass changes this value and the prefixes built
                // from it.
                return this.GetType ().Name;
            }
        }
        public UIElement UIElementManualControl
        {
            get
            {
                // Each read creates a new control bound to this instance; callers get no shared
                // control.
                return new UserControlContactlessCavityCleaner(this);
            }
        }
        private IDigitalOutput _air;
        public IDigitalOutput Air
        {
            get
            {
                return _air;
            }
            set
            {
                // PropertyChanged is raised only when a different pin reference is assigned, not
                // when the same one is set again.
                if ( _air != value )
                {
                    _air = (IDigitalOutput)value;
                    OnPropertyChanged("Air");
                }
            }
        }
        private IDigitalOutput _heat;
        public IDigitalOutput Heat
        {
            get
            {
                return _heat;
            }
            set
            {
                if ( _heat != value )
                {
                    _heat = (IDigitalOutput)value;
                    OnPropertyChanged("Heat");
                }
            }
        }
        public bool IsApplied
        {
            get
            {
                // Both Heat and Air must be assigned, because each pin is read through its IOPin
                // view; true means at least one of the two outputs is on.
                return ((IOPin)Heat).Value || ((IOPin)Air).Value;
            }
        }
        public IEnumerable<string> GetAssociatedFunctions()
        {
            // For this class the result is "ContactlessJawCleanerImpl.Air" and
            // "ContactlessJawCleanerImpl.Heat".
            return new List<string> { TypeName + ".Air", TypeName + ".Heat" };
        }
        #endregion
        #region IDigitalOutputConsumer interface
        private void SetDigitalOutput(IDigitalOutput pin)
        {
            // The pin's configured Function must be exactly "Air" or "Heat" (case-sensitive),
            // matching the names from GetNamesOfOutputs.
            switch ( ((IOPin)pin).Function )
            {
                case "Air":
                    Air = pin;
                    break;
                case "Heat":
                    Heat = pin;
                    break;
                default:
                    // Any other function name is treated as a configuration error rather than
                    // being ignored.
                    throw new ContactLessJawCleanerException("Function '" + ((IOPin)pin).Function + "' unknown in '" + this.GetType().Name + "'", ApplicationErrorsContactLessJawCleaner.ConfigurationErrorDigitalIO);
            }
        }
        public void SetDigitalOutputs(IList<IDigitalOutput> pins)
        {
            // Pins are applied in list order: when two pins share a function the later one wins,
            // and an unknown function stops the loop with earlier pins already assigned.
            foreach ( IDigitalOutput o in pins )
            {
                SetDigitalOutput(o);
            }
        }
        #endregion

        #region IOutputConsumer interface

        public IList<string> GetNamesOfOutputs()
        {
            return new List<string> { "Air", "Heat" };
        }

        public void ExecuteOutputFunction(string function, bool value)
        {
            // Writes straight to the assigned pin without logging; ApplyHeater and ApplyAir add
            // logging and a check for an unassigned pin.
            switch ( function )
            {
                case "Air":
                    Air.Write(value);
                    break;
                case "Heat":
                    Heat.Write(value);
                    break;
                default:
                    throw new ContactLessJawCleanerException("Function '" + function + "' unknown in '" + this.GetType().Name + "'", ApplicationErrorsContactLessJawCleaner.ConfigurationErrorDigitalIO);
            }
        }

        #endregion

        #region ContactlessJawCleanerImpl methods

        private static void LogSend(string msg)
        {
            // Each trace line carries a timestamp and the class name before the message, for
            // example "ContactlessJawCleanerImpl.ApplyHeater(enable: True)".
            Trace.WriteLine(WELRORA.UtilsManaged.Utils.Timestamp + " > ContactlessJawCleanerImpl." + msg);
        }

        #endregion


        #region Heater and air control



        public void ApplyHeater(bool enable)
        {
            ContactlessJawCleanerImpl.LogSend(string.Format("{0}(enable: {1})", Utils45.GetNameOfCallingFunction("ApplyHeater"), (object)enable));
            // A missing Heat pin usually means the IO configuration did not supply a pin with
            // function "Heat", so it is reported as a configuration error before any write.
            if (this.Heat == (IDigitalOutput)null)
                throw new ContactLessJawCleanerException("The IO for the contactless cavity cleaner has not been assigned properly (do you need to configure an IO extension?)", ApplicationErrorsContactLessJawCleaner.ConfigurationErrorDigitalIO);
            this.Heat.Write(enable);
        }

        public void ApplyAir(bool enable)
        {
            ContactlessJawCleanerImpl.LogSend(string.Format("{0}(enable: {1})", Utils45.GetNameOfCallingFunction("ApplyAir"), (object)enable));
            // Same check as for the heater, applied to the Air pin.
            if (this.Air == (IDigitalOutput)null)
                throw new ContactLessJawCleanerException("The IO for the contactless cavity cleaner has not been assigned properly (do you need to configure an IO extension?)", ApplicationErrorsContactLessJawCleaner.ConfigurationErrorDigitalIO);
            this.Air.Write(enable);
        }
        #endregion
        #region IPeripheral interface
        public System.Windows.UIElement UserControl
        {
            get
            {
                return new UserControlContactlessCavityCleaner(this);
            }
        }
        public void Initialize(CancellationToken cancellationToken)
        {
            // Nothing to initialize
        }
        #endregion
        #region ISupportsSanityCheck interface
        public void SanityCheck()
        {
            // Nothing to check for sanity
        }
        #endregion
        #region ISupportsReportConfiguration interface
        public void ReportConfiguration(XmlWriter writer)
        {
            // Do nothing.
        }
        #endregion

        #region ISupportsGetOverView Members

        public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
        {
            IPeripheral frame = (IPeripheral)this;
            // The overview control takes ref parameters, and this cannot be passed by ref, so it
            // is first copied into a local typed as IPeripheral.
            return (UIElement)new UserControlPeripheralOverview(ref frame, ref userRightsEvaluator);
        }

        #endregion

    }


    /// <summary>
    /// Exception raised by the contactless jaw cleaner
    /// </summary>
    [Serializable]
    public class ContactLessJawCleanerException : WELRORAApplicationException
    {
        private const ErrorCategory errorCategory = ErrorCategory.ContactlessJawCleaner;

        /// <summary>
        /// The enum value becomes the integer error code under the ContactlessJawCleaner category.
        /// </summary>
        public ContactLessJawCleanerException(string message, ApplicationErrorsContactLessJawCleaner error)
            : base(message,  ErrorCategory.ContactlessJawCleaner, (int)error)
        {
            // Errors from this device are flagged to be shown to the operator in a message box.
            this.ShowInMessageBox = true;
        }
    }
}
