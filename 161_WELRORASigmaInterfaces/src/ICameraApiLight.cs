/*
 * Interface for a camera that is initialized, reports name and serial number, writes sanity checks
 * as XML, supplies WPF controls and captures bitmap pictures.
 */
using System.Drawing;
using System.Windows;
using System.Xml;

namespace WELRORA.SigmaInterfaces
{
    public interface ICameraApiLight
    {
        string Name { get; }

        string SerialNumber { get; }

        void Initialize(); 
        
        UIElement GetOverView();

        void SanityCheck(XmlWriter writer);

        Window GetWindowManualControl();

        UIElement GetUIElementManualControl();

        UIElement GetUIElementFiducialRecognitionParameters();

        Bitmap TakePicture();
    }
}
