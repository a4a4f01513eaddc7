using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Byte-wide access to an I/O port (the parallel port drivers).
    /// </summary>
    public interface IBasicPortIO
    {
        void WritePortByte(UInt64 portAddr, Byte data);
        Byte ReadPortByte(UInt64 portAddr);
    }

    /// <summary>
    /// A channel that sends a command to a device.
    /// </summary>
    public interface IDataSender
    {
        void WriteFile(byte[] bytes);
    }

    /// <summary>
    /// Data that can be shown in a window and printed with the company's header.
    /// </summary>
    public interface IEncapsulatesDataToBePrinted
    {
        UIElement GetUIElementToPrint(bool print);
        string Title { get; }
        string FileName { get; }
        string CompanyString { get; }
        string CompanyLogoLocation { get; }
    }

    /// <summary>
    /// A graph that shows itself in a window of its own.
    /// </summary>
    public interface IShowGraph
    {
        void Show(Window parentWindow);
        void Show(Window parentWindow, double maxWidth);
        byte[] GetSerializedWindowPlacement();
        event CancelEventHandler Closing;
    }

    /// <summary>
    /// Raises an event when a dialog that waits for it is to close.
    /// </summary>
    public interface ICloseEventProvider
    {
        event EventHandler CloseEventOccurred;
    }

    /// <summary>
    /// An object that reads itself from an XML file, see <see cref="XmlUtils"/>.
    /// </summary>
    public interface IXmlSerialize
    {
        object XmlRead(string file);
    }

    public class NetworkStatusChangedArgs : EventArgs
    {
    }

    public delegate void UICultureChangedEventHander(object sender, UICultureChangedEventArgs e);
}
