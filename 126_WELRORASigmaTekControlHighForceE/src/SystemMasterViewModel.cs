/*
 * Gives the system master view two always-enabled commands that inject an unsafe or safe condition
 * directly into SystemMaster.HandleEventUnsafe, bypassing the PLC state word. Each command logs
 * the operator action first and reports exceptions through Utils.HandleException instead of
 * rethrowing them.
 */
using MvvmFoundation.Wpf;
using System;
using System.Windows.Input;
using WELRORA.SigmaTek.Base;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    public class SystemMasterViewModel : ObservableObject
    {
        readonly SigmaTekBase sigmaTek;

        public SystemMaster SystemMaster { get; private set; }

        public ICommand SimulateUnsafeCommand { get; private set; }
        public ICommand SimulateSafeCommand { get; private set; }

        #region ctor
        public SystemMasterViewModel(in SigmaTekBase sigmaTek, in SystemMaster systemMaster)
        {
            this.sigmaTek = sigmaTek;
            this.SystemMaster = systemMaster;
            SimulateUnsafeCommand = new RelayCommand(SimulateUnsafeCommand_Click, () => true);
            SimulateSafeCommand = new RelayCommand(SimulateSafeCommand_Click, () => true);
        }
        #endregion
        void SimulateUnsafeCommand_Click()
        {
            Utils45.OperatorLogSend(this, nameof(SimulateUnsafeCommand_Click));
            try
            {
                // Still subject to SystemMaster's own checks: while the SigmaTek link is offline
                // the simulated event is ignored, and without a handler it is only traced.
                SystemMaster.HandleEventUnsafe(true);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }
        void SimulateSafeCommand_Click()
        {
            Utils45.OperatorLogSend(this, nameof(SimulateSafeCommand_Click));
            try
            {
                // Passing false reports the system as safe again.
                SystemMaster.HandleEventUnsafe(false);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }
    }
}
