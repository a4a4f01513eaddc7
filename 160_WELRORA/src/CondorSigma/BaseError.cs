using System;
using System.Globalization;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// An error as listed in the application's message list.
    /// </summary>
    public interface IError
    {
        DateTimeOffset TimeStamp { get; set; }
        string ErrorString { get; set; }
        ErrorSeverity ErrorSeverity { get; set; }
        string CombinedErrorNumber { get; set; }
    }

    /// <summary>
    /// One line of the message list. Equal errors (same number and text) are shown once, with
    /// Number counting how often they occurred.
    /// </summary>
    public class BaseError : SimpleINotifyPropertyChangedImplementation, IError
    {
        private DateTimeOffset _timeStamp;
        private int _number = 1;

        public DateTimeOffset TimeStamp
        {
            get { return _timeStamp; }
            set
            {
                if (_timeStamp != value)
                {
                    _timeStamp = value;
                    OnPropertyChanged();
                }
            }
        }

        public Exception Ex { get; set; }
        public ErrorSeverity ErrorSeverity { get; set; }
        public string CombinedErrorNumber { get; set; }
        public string ErrorString { get; set; }

        /// <summary>
        /// How many times this error occurred; 1 when it is first listed.
        /// </summary>
        public int Number
        {
            get { return _number; }
            private set
            {
                if (_number != value)
                {
                    _number = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// When other is the same error (same number and text), counts it on this line, takes
        /// over its time stamp and returns true; otherwise returns false.
        /// </summary>
        public bool IncrementNumberIfEqual(BaseError other)
        {
            if (other == null)
                return false;
            if (CombinedErrorNumber != other.CombinedErrorNumber || ErrorString != other.ErrorString)
                return false;

            Number++;
            TimeStamp = other.TimeStamp;
            return true;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3}",
                TimeStamp, CombinedErrorNumber, ErrorString, Number > 1 ? string.Format(CultureInfo.InvariantCulture, " ({0}x)", Number) : string.Empty);
        }
    }
}
