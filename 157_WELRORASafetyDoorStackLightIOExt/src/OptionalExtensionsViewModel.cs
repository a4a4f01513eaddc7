/*
 * Backs the optional extensions view. Each command logs the operator action, then either switches
 * one digital output of the shared OptionalExtensions' system master on or off, or asks
 * OptionalExtensions to save the configuration. Pins arrive as command parameters and are turned
 * into a single output bit. Any exception from these actions goes to Utils.HandleException, so the
 * UI handler does not throw.
 */
using System.Windows.Input;
using MvvmFoundation.Wpf;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SigmaInterfaces;


namespace WELRORA.SafetyDoor_StackLight_IOExtension
{
    public class OptionalExtensionsViewModel
    {
        public OptionalExtensions OptionalExtensions { get; private set; }

        public ICommand SetOutputCommand { get; private set; }

        public ICommand ResetOutputCommand { get; private set; }

        public ICommand SaveConfigurationCommand { get; private set; }



        public OptionalExtensionsViewModel(in OptionalExtensions optionalExtensions)
        {
            this.OptionalExtensions = optionalExtensions;

            // The generic RelayCommand passes the bound command parameter through as the pin, so
            // the view must supply a DigitalOutputProviderPin as the parameter.
            SetOutputCommand = new RelayCommand<DigitalOutputProviderPin>(SetOutputCommand_Click);
            ResetOutputCommand = new RelayCommand<DigitalOutputProviderPin>(ResetOutputCommand_Click);
            SaveConfigurationCommand = new RelayCommand(SaveConfiguration_Click);
        }
        #region Events
        private void SetOutputCommand_Click(DigitalOutputProviderPin pin)
        {
            Utils45.OperatorLogSend(this, nameof(SetOutputCommand_Click));
            try
            {
                SetOutput(pin, true);
            }
            catch (System.Exception e)
            {
                Utils.HandleException(e);
            }
        }
        private void ResetOutputCommand_Click(DigitalOutputProviderPin pin)
        {
            Utils45.OperatorLogSend(this, nameof(ResetOutputCommand_Click));
            try
            {
                SetOutput(pin, false);
            }
            catch (System.Exception e)
            {
                Utils.HandleException(e);
            }
        }
        private void SaveConfiguration_Click()
        {
            Utils45.OperatorLogSend(this, nameof(SaveConfiguration_Click));
            try
            {
                OptionalExtensions.RequestSaveConfiguration();
            }
            catch (System.Exception e)
            {
                Utils.HandleException(e);
            }
        }
        #endregion
        #region private methods
        void SetOutput(DigitalOutputProviderPin pin, bool value)
        {
            // Subtraction binds tighter than the shift, so the 1-based pin index selects bit
            // Index-1: index 1 gives 0x1 and index 3 gives 0x4. That single-bit mask is cast to
            // tSystemOutputs and then set or cleared.
            this.OptionalExtensions.SystemMaster.SetOutput((tSystemOutputs)(1u << pin.Index - 1), value);

        }

        #endregion
    }
}
