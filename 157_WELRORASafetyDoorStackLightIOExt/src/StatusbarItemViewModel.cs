/*
 * Exposes the system master's option flags and reset commands to a status bar item. It keeps its
 * own reference to the master, taken from OptionalExtensions when the view model is constructed.
 */
using System.Windows.Input;
using MvvmFoundation.Wpf;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SafetyDoor_StackLight_IOExtension
{
    public class StatusbarItemViewModel
    {
        private readonly SystemMasterSimple systemMaster;

        /// <summary>
        /// Both option flags read false when no system master is available.
        /// </summary>
        public bool OptionSafetyPresent => systemMaster != null && systemMaster.OptionSafetyPresent;

        public bool LeadframeHandlingModulesPresent => systemMaster != null && systemMaster.OptionLeadframeHandlingModulesPresent;

        public ICommand ResetAllCommand { get; private set; }

        public ICommand ResetAlarmsCommand { get; private set; }

        public StatusbarItemViewModel(in OptionalExtensions optionalExtensions)
        {
            // SystemMaster is read only once, so a master that is later replaced on
            // OptionalExtensions is not seen by this view model.
            this.systemMaster = optionalExtensions.SystemMaster;

            ResetAllCommand = new RelayCommand(
                ResetAllCommand_Click,
                ()=> true);

            ResetAlarmsCommand = new RelayCommand(
                ResetAlarmsCommand_Click,
                () => true);
        }


        #region Events
        private void ResetAllCommand_Click()
        {
            Utils45.OperatorLogSend(this, nameof(ResetAllCommand_Click));
            try
            {
                // With a null system master this call throws, and the exception is handled by
                // Utils.HandleException like any other failure.
                systemMaster.ResetAllCommand();
            }
            catch (System.Exception e)
            {
                Utils.HandleException(e);
            }
        }

        private void ResetAlarmsCommand_Click()
        {
            Utils45.OperatorLogSend(this, nameof(ResetAlarmsCommand_Click));
            try
            {
                systemMaster.ResetAlarmsCommand();
            }
            catch (System.Exception e)
            {
                Utils.HandleException(e);
            }
        }
        #endregion
    }
}
