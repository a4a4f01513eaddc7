/*
 * Finds the connected tweezers, keeps them in one list shared by every container instance, and
 * offers lookup, start-up and disposal over that list. It also defines the exceptions that tweezer
 * code throws. Discovery reads the attached USB devices, keeps those with revision "TW2", and uses
 * a simulator connection only when none match. Initialize and GetAll both fill the list on first
 * use, but only Initialize starts each tweezer, so it must run first. Once the list is set,
 * neither of them discovers again. Every exception derives from TweezerException, which gives them
 * one error category and an ApplicationErrors code.
 */
using System.Collections.Generic;
using System.Threading;
using WELRORA.CommunicationsManaged;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged45;
using WELRORA.UtilsManaged;
using System.Linq;
using System;

namespace WELRORA.Tweezer
{
    public sealed class TweezerContainer : SimpleINotifyPropertyChangedImplementation, ITweezerContainer
    {
        /// <summary>
        /// Static, so every TweezerContainer reads and replaces the same list. A second container
        /// finds it already filled and skips discovery and initialization.
        /// </summary>
        private static List<Tweezer> _tweezers;
        /// <summary>
        /// Builds a new UserControlTweezerContainer on each read, so two reads give two separate
        /// controls bound to this container.
        /// </summary>
        public System.Windows.UIElement UserControl
        {
            get
            {
                return new UserControlTweezerContainer(this);
            }
        }

        public string Name
        {
            get { return "WELRORA tweezers"; }
        }

        public List<Tweezer> Tweezers
        {
            get
            {
                return _tweezers;
            }
            // Raises PropertyChanged only when the list reference changes; changing the items
            // inside the same list raises nothing.
            private set
            {
                if (_tweezers != value)
                {
                    _tweezers = value;
                    OnPropertyChanged("Tweezers");
                }
            }
        }

        /// <summary>
        /// Discovers tweezers on the first call but does not initialize them. If this runs before
        /// Initialize, Initialize sees a filled list and starts none of them. Each call returns a
        /// new list of ITweezer that holds the same tweezer objects.
        /// </summary>
        public List<ITweezer> GetAll()
        {
            if (Tweezers == null)
            {
                Tweezers = sGetAllTweezers();
            }
            return Tweezers?.Cast<ITweezer>().ToList();
        }

        /// <summary>
        /// Returns null, not an exception, when no discovery has run yet. The first tweezer whose
        /// serial number matches wins. Comparison uses string ==, which is ordinal and
        /// case-sensitive, so "ab12" does not match "AB12".
        /// </summary>
        public ITweezer GetTweezerBySerialNumber(string serialNumber)
        {
            if (Tweezers == null) return null;
            foreach (Tweezer tweezer in Tweezers)
            {
                if (tweezer.SerialNumber == serialNumber)
                {
                    return tweezer;
                }
            }
            // Reached only when discovery ran and nothing matched, including when the list is
            // empty.
            throw new TweezerException("No tweezer with serialnumber '" + serialNumber + "'", ApplicationErrors.TweezerNotFound);
        }

        /// <summary>
        /// Does its work only once per process, because the list is static. The token goes to each
        /// tweezer's own Initialize. If one tweezer throws, the ones after it stay uninitialized,
        /// but the list is already stored, so a later call will not retry them.
        /// </summary>
        public void Initialize(CancellationToken cancellationToken)
        {
            if (Tweezers == null)
            {
                Tweezers = sGetAllTweezers();
                if (Tweezers != null)
                {
                    foreach (Tweezer tweezer in Tweezers)
                    {
                        tweezer.Initialize(cancellationToken);
                    }
                }
            }
        }

        /// <summary>
        /// Without a USB tweezer, the tweezer that 005 simulates on its pipe is taken when the simulator
        /// runs. Returns an empty list, never null, when neither is there. In that case GetAll returns
        /// an empty list and Initialize has nothing to start.
        /// </summary>
        public List<Tweezer> sGetAllTweezers()
        {
            // Copies the USB driver's device list into a new list before filtering it.
            List<WelroraUsbDeviceDescriptor> attachedWelroraUsbDevices = new List<WelroraUsbDeviceDescriptor>(UsbCommunicator.GetAllAttachedWelroraUsbDevices(WELRORA.CommunicationsManaged.MicrochipUsbDeviceDescriptor.DescriptorForWelroraDevices));
            List<Tweezer> newTweezers = new List<Tweezer>();
            try
            {
                foreach (WelroraUsbDeviceDescriptor d in attachedWelroraUsbDevices)
                {
                    // Exact match on "TW2": any other revision, or a different letter case, is
                    // skipped.
                    if (d.RevisionIdentifier == "TW2")
                    {
                        newTweezers.Add(new Tweezer { SerialNumber = d.SerialNumber });
                    }
                }
            }
            catch (DllNotFoundException ex)
            {
                // Turns a missing native library during the loop into an InstallationError and
                // keeps the original as the inner exception.
                throw new TweezerException("Installation error", ApplicationErrors.InstallationError, ex);
            }

            // The simulator is tried only when no USB tweezer matched, so the result holds either
            // USB tweezers or at most one simulated tweezer, never both.
            if (newTweezers.Count == 0)
            {
                TweezerSimulatorConnection simulator = TweezerSimulatorConnection.TryConnect();
                if (simulator != null)
                {
                    newTweezers.Add(new Tweezer(simulator));
                }
            }

            return newTweezers;
        }

        #region region IDisposable Members

        private bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// _disposed is set only on the disposing path, so a second Dispose call does nothing. The
        /// static list is not cleared, so other containers still hold the disposed tweezer objects.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (Tweezers != null)
                    {
                        foreach (Tweezer t in Tweezers)
                        {
                            t.Dispose();
                        }
                    }
                    _disposed = true;
                }
            }
        }

        #endregion
    }
    #region Exceptions

    [Serializable]
    public class TweezerException : WELRORAApplicationException
    {
        /// <summary>
        /// One shared category for every tweezer exception. The specific fault is told apart by the
        /// ApplicationErrors value, which is passed as an int code.
        /// </summary>
        private const ErrorCategory errorCategory = (ErrorCategory)50;

        /// <summary>
        /// Sets neither category nor code. Only the constructors that take an ApplicationErrors
        /// fill them in.
        /// </summary>
        public TweezerException() { }
        public TweezerException(string message, ApplicationErrors error) : base(message, errorCategory, (int)error) { }
        public TweezerException(string message, ApplicationErrors error, Exception inner) : base(message, errorCategory, (int)error, inner) { }

        /// <summary>
        /// Standard .NET serialization constructor, needed so [Serializable] exceptions can be
        /// rebuilt from SerializationInfo.
        /// </summary>
        protected TweezerException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }


    /// <summary>
    /// Fixes its code to TweezerFirmwareVersionException and sets severity to Error after the base
    /// constructor. Its parameterless and serialization constructors set neither. The classes below
    /// follow the same pattern with their own code.
    /// </summary>
    [Serializable]
    public class TweezerFirmwareVersionException : TweezerException
    {
        private const ApplicationErrors defaultError = ApplicationErrors.TweezerFirmwareVersionException;
        private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.Error;

        public TweezerFirmwareVersionException() { }
        public TweezerFirmwareVersionException(string message) : base(message, defaultError) { ErrorSeverity = defaultErrorSeverity; }
        public TweezerFirmwareVersionException(string message, Exception inner) : base(message, defaultError, inner) { ErrorSeverity = defaultErrorSeverity; }

        protected TweezerFirmwareVersionException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }


    /// <summary>
    /// Uses the StatusNotReachedException code. Because it derives from TweezerException, a catch
    /// of TweezerException also catches it.
    /// </summary>
    [Serializable]
    public class StatusNotReachedException : TweezerException
    {
        private const ApplicationErrors defaultError = ApplicationErrors.StatusNotReachedException;
        private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.Error;

        public StatusNotReachedException() { }
        public StatusNotReachedException(string message) : base(message, defaultError) { ErrorSeverity = defaultErrorSeverity; }
        public StatusNotReachedException(string message, Exception inner) : base(message, defaultError, inner) { ErrorSeverity = defaultErrorSeverity; }

        protected StatusNotReachedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }


    /// <summary>
    /// Uses the TweezerForceProtectionException code with severity Error in both message
    /// constructors.
    /// </summary>
    [Serializable]
    public class TweezerForceProtectionException : TweezerException
    {
        private const ApplicationErrors defaultError = ApplicationErrors.TweezerForceProtectionException;
        private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.Error;

        public TweezerForceProtectionException() { }
        public TweezerForceProtectionException(string message) : base(message, defaultError) { ErrorSeverity = defaultErrorSeverity; }
        public TweezerForceProtectionException(string message, Exception inner) : base(message, defaultError, inner) { ErrorSeverity = defaultErrorSeverity; }

        protected TweezerForceProtectionException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }


    /// <summary>
    /// Uses the general EepromException code. The two EEPROM classes below are siblings of it, not
    /// subclasses, so catching EepromException does not catch them.
    /// </summary>
    [Serializable]
    public class EepromException : TweezerException
    {
        private const ApplicationErrors defaultError = ApplicationErrors.EepromException;
        private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.Error;

        public EepromException() { }
        public EepromException(string message) : base(message, defaultError) { ErrorSeverity = defaultErrorSeverity; }
        public EepromException(string message, Exception inner) : base(message, defaultError, inner) { ErrorSeverity = defaultErrorSeverity; }

        protected EepromException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }


    /// <summary>
    /// Uses its own EmptyEepromException code, separate from EepromException.
    /// </summary>
    [Serializable]
    public class EmptyEepromException : TweezerException
    {
        private const ApplicationErrors defaultError = ApplicationErrors.EmptyEepromException;
        private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.Error;

        public EmptyEepromException() { }
        public EmptyEepromException(string message) : base(message, defaultError) { ErrorSeverity = defaultErrorSeverity; }
        public EmptyEepromException(string message, Exception inner) : base(message, defaultError, inner) { ErrorSeverity = defaultErrorSeverity; }

        protected EmptyEepromException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }


    /// <summary>
    /// Uses the EepromVerificationException code, so callers can tell a verification failure apart
    /// from the other EEPROM errors.
    /// </summary>
    [Serializable]
    public class EepromVerificationException : TweezerException
    {
        private const ApplicationErrors defaultError = ApplicationErrors.EepromVerificationException;
        private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.Error;

        public EepromVerificationException() { }
        public EepromVerificationException(string message) : base(message, defaultError) { ErrorSeverity = defaultErrorSeverity; }
        public EepromVerificationException(string message, Exception inner) : base(message, defaultError, inner) { ErrorSeverity = defaultErrorSeverity; }

        protected EepromVerificationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Uses the NoTweezerTipsInstalledException code with severity Error. Like its siblings, the
    /// parameterless constructor leaves the code and severity unset.
    /// </summary>
    [Serializable]
    public class NoTweezerTipsInstalledException : TweezerException
    {
        private const ApplicationErrors defaultError = ApplicationErrors.NoTweezerTipsInstalledException;
        private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.Error;

        public NoTweezerTipsInstalledException() { }
        public NoTweezerTipsInstalledException(string message) : base(message, defaultError) { ErrorSeverity = defaultErrorSeverity; }
        public NoTweezerTipsInstalledException(string message, Exception inner) : base(message, defaultError, inner) { ErrorSeverity = defaultErrorSeverity; }

        protected NoTweezerTipsInstalledException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    #endregion
}
