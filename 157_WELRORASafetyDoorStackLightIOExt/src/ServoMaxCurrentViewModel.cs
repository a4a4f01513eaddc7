/*
 * Lets the operator enter a maximum servo current in mA and send it to ServoMaxCurrent, with any
 * exception handed to Utils.HandleException.
 */
using System;
using System.Windows.Input;
using MvvmFoundation.Wpf;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SigmaTek.Base;


namespace WELRORA.SafetyDoor_StackLight_IOExtension
{
    public class ServoMaxCurrentViewModel
    {
        #region public
        public ServoMaxCurrent ServoMaxCurrent { get; private set; }

        public double MaxCurrentIn_mA { get; set; }

        public string CurrentUnit => "[mA]";

        public ICommand SetMaxCurrentCommand { get; private set; }

        #endregion

        #region constructors
        public ServoMaxCurrentViewModel(in ServoMaxCurrent servoMaxCurrent)
        {
            this.ServoMaxCurrent = servoMaxCurrent;
            // Takes a one-time copy of the controller's current value as the starting input.
            // MaxCurrent must already exist when this view model is built, and later changes on
            // the controller are not copied into this property.
            this.MaxCurrentIn_mA = servoMaxCurrent.MaxCurrent.Value;
            SetMaxCurrentCommand = new RelayCommand(
                SetMaxCurrentCommand_Click,
                () => true);
        }
        #endregion
        #region events
        private void SetMaxCurrentCommand_Click()
        {
            Utils45.OperatorLogSend(this, nameof(SetMaxCurrentCommand_Click));
            try
            {
                ServoMaxCurrent.SetMaxCurrent(MaxCurrentIn_mA);
            }
            catch (Exception e)
            {
                Utils.HandleException(e);
            }
        }
        #endregion
    }
}
