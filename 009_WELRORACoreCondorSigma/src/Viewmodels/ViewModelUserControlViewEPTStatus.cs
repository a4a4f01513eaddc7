/*
 * Wraps an IKnownModuleEPTStatus so that a user control can bind to it through IEPTStatus;
 * reassigning that property raises no change notification.
 */
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma.Viewmodels
{
    class ViewModelUserControlViewEPTStatus : SimpleINotifyPropertyChangedImplementation
    {
        #region Properties

        public IKnownModuleEPTStatus IEPTStatus { get; set; }

        #endregion Properties

        #region Constructors

        public ViewModelUserControlViewEPTStatus(IKnownModuleEPTStatus ePTStatus)
        {
            this.IEPTStatus = ePTStatus;
        }

        #endregion Constructors
    }
}
