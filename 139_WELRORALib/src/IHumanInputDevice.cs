/*
 * Describes an input device that raises one event for each of two buttons, reports four stick
 * values through GetValues and can vibrate. XML serialization skips its Description.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using WELRORA.Interfaces;
namespace WELRORA.Lib
{
    [ComVisible(false)]
    public interface IHumanInputDevice
    {
        event EventHandler<ButtonPressedEventArgs> Button0Pressed;

        event EventHandler<ButtonPressedEventArgs> Button1Pressed;


        [XmlIgnore]
        string Description { get; }

        void GetValues(out double j0right, out double j0up, out double j1right, out double j1up);

        void Vibrate();
    }
}
