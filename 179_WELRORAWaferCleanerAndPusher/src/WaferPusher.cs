using System;
using System.Windows;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.WaferCleanerAndPusher.Properties;

namespace WELRORA.WaferCleanerAndPusher
{
    public class WaferPusher : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// Only the 12-inch assembly has required pins, and the 8-inch pins may be absent.
        /// </summary>
        readonly SinglePusher pusher12Inch = new SinglePusher("12 inch");

        public UIElement UIElementManualControl { get { return new UserControlWaferPusher(this, null); } }
        public SinglePusher Pusher12Inch { get { return pusher12Inch; } }

        public void MovePusher12InchDown(bool down)
        {
            var functionName = Utils45.GetNameOfCallingFunction();
            var msg = String.Format("{0}(down: {1})", functionName, down);
            Utils45.LogSend(this, msg);

            pusher12Inch.CheckBothSensors();
            MovePusherDown(down, pusher12Inch,
                () => Pin_MovePusher12InchDownAndCleanerUp.FunctionPin.Write(down),
                () => { if (Pin_MovePusher8InchDownAndCleanerUp != null) Pin_MovePusher8InchDownAndCleanerUp.FunctionPin.Write(false); });
        }

        public bool Pusher12InchDown { get { return pusher12Inch.PusherDown; } }

        // Developers are expected to update function connection rules to refer either to WaferPusherUp 
        // or to WaferPusherDown with names of corresponding IO pins coming from the new EEPROM.
        // The reverse is also possible! So, don't trust names too much!
        [FunctionConnectionRule(required: true)]
        public IDigitalInput WaferPusher12InchUp { get { return pusher12Inch.PusherDown ? Pin_WaferPusher12InchDown : Pin_WaferPusher12InchUp; } }
        [FunctionConnectionRule(requestedEEPROMPinName: "WaferPusherUp", required: true)]
        public IDigitalInput Pin_WaferPusher12InchUp { get; set; }
        [FunctionConnectionRule(requestedEEPROMPinName: "WaferPusherDown", required: true)]
        public IDigitalInput Pin_WaferPusher12InchDown { get; set; }
        [FunctionConnectionRule(requestedEEPROMPinName: "MoveWaferPusherDown", required: true)]
        public IDigitalOutput Pin_MovePusher12InchDownAndCleanerUp { get; set; }

        readonly SinglePusher pusher08Inch = new SinglePusher("08 inch");
        public SinglePusher Pusher08Inch { get { return pusher08Inch; } }

        public void MovePusher08InchDown(bool down)
        {
            var functionName = Utils45.GetNameOfCallingFunction();
            var msg = String.Format("{0}(down: {1})", functionName, down);
            Utils45.LogSend(this, msg);

            pusher08Inch.CheckBothSensors();
            MovePusherDown(down, pusher08Inch,
                () => Pin_MovePusher8InchDownAndCleanerUp.FunctionPin.Write(down),
                () => Pin_MovePusher12InchDownAndCleanerUp.FunctionPin.Write(false));
        }

        private void MovePusherDown(bool down, SinglePusher pusherAssembly, Action moveDown, Action clearOtherFunctionPin)
        {
            // Signal Attribute Control Panel software that it is recommend to issue command move wafer scanning position
            // I.e. temporarily set limit to 20 mm left of wafer
            RequestForWaferHolderScanningPosition = Utils.AttributesControlPanelCoDriveCommand.SCANNING_POSITION;

            // The wait limit is 60 s in auto mode and 10 s otherwise.
            var maxWaitTime = Utils.AttributesControlPanelCoAutoMode == true ? 60.0 : 10.0;
            
            // The target pin is written before the other pin is cleared, so there is a brief
            // moment when both outputs can be set.
            moveDown();
            clearOtherFunctionPin();
            pusherAssembly.WaitArrival(down, maxWaitTime);

            // Cancel previous request to move wafer holder into scanning position
            // I.e. restore full wafer drives travel limits if available
            RequestForWaferHolderScanningPosition = Utils.AttributesControlPanelCoDriveCommand.NONE;
        }

        /// <summary>
        /// Sends a signal to Attribute Control Panel software.
        /// Up to the users of this API to convert logical driver enum value to true-false values.
        /// </summary>
        protected Utils.AttributesControlPanelCoDriveCommand RequestForWaferHolderScanningPosition
        {
            get { return requestForWaferHolderScanningPosition; }
            set
            {
                // Only real changes are logged and notified.
                if (requestForWaferHolderScanningPosition != value)
                {
                    var msg = String.Format("New value request = \"{0}\", old value = \"{1}\"", value, requestForWaferHolderScanningPosition);
                    Utils.LogSend(this, msg);

                    requestForWaferHolderScanningPosition = value;
                    OnPropertyChanged("RequestForWaferHolderScanningPosition");
                }
            }
        }
        private Utils.AttributesControlPanelCoDriveCommand requestForWaferHolderScanningPosition = Utils.AttributesControlPanelCoDriveCommand.NONE;

        public bool Pusher08InchDown { get { return pusher08Inch.PusherDown; } }

        // Developers are expected to update function connection rules to refer either to WaferPusherUp 
        // or to WaferPusherDown with names of corresponding IO pins coming from the new EEPROM.
        // The reverse is also possible! So, don't trust names too much!
        [FunctionConnectionRule(required: true)]
        public IDigitalInput WaferPusher08InchUp { get { return pusher08Inch.PusherDown ? Pin_WaferPusher08InchDown : Pin_WaferPusher08InchUp; } }
        [FunctionConnectionRule(requestedEEPROMPinName: "WaferPusherUp", required: false)] // not every EEPROM has this pin, SigmaTON E100_v09p2, N4H v50p0
        public IDigitalInput Pin_WaferPusher08InchUp { get; set; }
        [FunctionConnectionRule(requestedEEPROMPinName: "WaferPusherDown", required: false)] // not every EEPROM has this pin, SigmaTON E100_v09p2, N4H v50p0
        public IDigitalInput Pin_WaferPusher08InchDown { get; set; }
        [FunctionConnectionRule(requestedEEPROMPinName: "MoveWaferPusherDown", required: false)] // not every EEPROM has this pin, SigmaTON E100_v09p2, N4H v50p0
        public IDigitalOutput Pin_MovePusher8InchDownAndCleanerUp { get; set; }
    }
}
