/*
 * Checks once whether the running executable is flagged large-address-aware and exposes the result
 * as a change-notifying property for binding. When the flag is missing, it reports an application
 * error.
 */
using System.IO;
using System.Reflection;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    public class SystemChecks : SimpleINotifyPropertyChangedImplementation
    {
        private bool _isLargeAddressAware;
        public bool IsLargeAddressAware
        {
            get { return _isLargeAddressAware; }
            set
            {
                if (_isLargeAddressAware != value)
                {
                    _isLargeAddressAware = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The result is stored first so bound views update, and only then is the error reported.
        /// Each call that gets a negative result reports the error again.
        /// </summary>
        public void PerformSystemChecks()
        {
            IsLargeAddressAware = CheckLargeAddressAware();
            if(!IsLargeAddressAware)
            {
                Utils.ReportError(new CondorSigmaException("The application cannot handle large bitmap images or image recognition (Halcon) (is not 'LargeAddressAware')", 
                                        ApplicationErrors.NotLargeAddressAware));
            }
        }

        public static bool CheckLargeAddressAware()
        {
            // CodeBase is a URI for the executing assembly, and only its file-name part is passed
            // on, without the directory.
            return EditBinUtils.IsLargeAddressAware(Path.GetFileName(Assembly.GetExecutingAssembly().CodeBase));
        }
    }
}
