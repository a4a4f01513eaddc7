using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace WELRORA.CondorDevices
{
    /// <summary>
    /// class for storing the attributes of an analog joystick axis
    /// </summary>
    public sealed class JoystickValue : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This is the centre reading for a new axis. A distance of 127 from centre maps to 1.0
        /// below.
        /// </summary>
        public const int idealMidPoint = 127;

        /// <summary>
        /// Formula which is applied on the joystick values
        /// </summary>
        public string ProfileFunction { get; set; }

        /// <summary>
        /// The ADC value of the middle position of the joystick hand
        /// </summary>
        public byte MidPoint { get; set; }

        /// <summary>
        /// Values which are read in by the joystick are examined. The first value which is bigger than 
        /// the defined value sets the result to the maximum speed (+100%) respectivly -maximum (-100%).
        /// </summary>
        [XmlIgnore]
        public byte MaxSpeedThreshold { get; set; }

        /// <summary>
        /// JoystickValue
        /// </summary>
        public JoystickValue()
        {
            ProfileFunction = "(x/20)^3";
            MidPoint = idealMidPoint;
            // This property is XmlIgnore, so a deserialized axis keeps the 90 set here.
            MaxSpeedThreshold = 90;
        }


        /// <summary>
        /// Returns a value between 0 and +-1 based on the PressValue what was transfered from CondorControllerBoardJoystick
        /// </summary>
        /// <param name="value">the value read from the joystick potentiometer</param>
        /// <returns>-1..+1
        /// </returns>
        public double PressValue2PressValueNormalised(int value)
        {
            // Distance from centre. For value == MidPoint it is 0, and the result is 0. Below
            // MidPoint the sign is restored afterwards.
            int x = Math.Abs(value - MidPoint);
            int setValue = eval(x);

            // With the defaults (MidPoint 127, cubic, threshold 90): 187 gives x 60, 3^3 = 27,
            // 27/127 ≈ 0.21. 216 gives x 89, rounded to 88, 88/127 ≈ 0.69. 217 gives x 90, 91 >
            // 90, so 1.0. The output jumps from about 0.69 straight to full.
            if (value < MidPoint)
            {
                // Results stay within -1..+1 only while MaxSpeedThreshold is below 127.
                if (setValue > MaxSpeedThreshold)
                {
                    return -1.0;
                }
                return -setValue / 127.0;
            }
            else
            {
                if (setValue > MaxSpeedThreshold)
                {
                    return 1.0;
                }
                return setValue / 127.0;
            }
        }

        /// <summary>
        /// function profile for the joystick values
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        private int eval(int x)
        {
            // This is an exact, case-sensitive match. Any other text gives a linear response, and
            // a null ProfileFunction throws.
            if (ProfileFunction.Equals("(x/20)^3"))
            {
                return (int)Math.Round(Math.Pow(x / 20.0, 3));
            }
            else if (ProfileFunction.Equals("(x/8)^2"))
            {
                return (int)Math.Round(Math.Pow(x / 8.0, 2));
            }
            else if (ProfileFunction.Equals("(x/10)^2"))
            {
                return (int)Math.Round(Math.Pow(x / 10.0, 2));
            }
            else if (ProfileFunction.Equals("(x/13)^2"))
            {
                return (int)Math.Round(Math.Pow(x / 13.0, 2));
            }
            else
            {
                return x;
            }
        }

        /// <summary>
        /// Event for changed properties
        /// </summary>
        /// <param name="name">called Propertyname</param>
        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
