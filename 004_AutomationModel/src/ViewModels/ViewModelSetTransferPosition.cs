/*
 * Backs a dialog that confirms a transfer position for a number of items. The constructor loads
 * the position from application settings. Whenever the property setter sees a different value, it
 * writes the four components back and saves the settings. Both commands expect the dialog window
 * as their parameter: confirm sets a true dialog result and closes it, and cancel only closes it.
 */
using AutomationModel.Properties;
using System;
using System.Windows;
using System.Windows.Input;
using WELRORA.MoveApi;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.ViewModels
{
    public class ViewModelSetTransferPosition
    {
        private Position _transferPosition;
        public Position TransferPosition
        {
            get { return this._transferPosition; }
            private set
            {
                // Save persists the settings, so each accepted change is stored at once rather
                // than when the dialog closes.
                if (this._transferPosition != value)
                {
                    this._transferPosition = value;
                    Settings.Default.transferPos_x = value.x;
                    Settings.Default.transferPos_y = value.y;
                    Settings.Default.transferPos_z = value.z;
                    Settings.Default.transferPos_p = value.p;
                    Settings.Default.Save();
                }
            }
        }
        public int NrItems { get; private set; }

        public string Message 
        {
            get 
            {
                // NrItems fills the placeholder of the localized transfer message.
                return String.Format(Resources.ViewModelSetTransferPosition_TransferMessage, this.NrItems);
            }
        }

        public bool IncludeRelativePositions { get; set; }

        public ICommand ConfirmTransferPositionCommand { get; private set; }

        public ICommand CancelTransferPositionCommand { get; private set; }


        public ViewModelSetTransferPosition(int nritems) 
        {
            this.NrItems = nritems;

            Position transfer = new Position();
            transfer.x = Settings.Default.transferPos_x;
            transfer.y = Settings.Default.transferPos_y;
            transfer.z = Settings.Default.transferPos_z;
            transfer.p = Settings.Default.transferPos_p;
            // This goes through the setter, so its change check decides whether the loaded values
            // are written back and saved.
            this.TransferPosition = transfer;

            this.ConfirmTransferPositionCommand = new DelegateCommand(this.ConfirmTransferPosition(), "ViewModelSetTransferPosition.ConfirmTransferPosition", true);
            this.CancelTransferPositionCommand = new DelegateCommand(this.CancelTransferPosition(), "ViewModelSetTransferPosition.CancelTransferPosition", true);
        }

        /// <summary>
        /// Returns the delegate rather than running it, and the constructor wraps that delegate in
        /// a DelegateCommand; a parameter that is not a Window is ignored.
        /// </summary>
        private Action<object> ConfirmTransferPosition() 
        {
            return 
                delegate(object x) 
                {
                    Window win = x as Window;
                    if (win != null)
                    {
                        win.DialogResult = true;
                        win.Close();
                    }
                };
        }

        private Action<object> CancelTransferPosition() 
        {
            return 
                delegate(object x) 
                {
                    // DialogResult is left unset, so a window shown with ShowDialog reports false.
                    Window win = x as Window;
                    if (win != null)
                    {
                        win.Close();
                    }
                };
        }
    }
}
