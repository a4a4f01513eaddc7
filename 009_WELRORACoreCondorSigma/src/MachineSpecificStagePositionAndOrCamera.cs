/*
 * Bindable base type carrying one stage position; assigning StagePosition raises no change
 * notification of its own.
 */
using WELRORA.UtilsManaged45;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigma {
  public class MachineSpecificStagePositionAndOrCamera : SimpleINotifyPropertyChangedImplementation {
    #region Properties
    public StagePosition StagePosition { get; set; }
    #endregion Properties
  }
}
