/*
 * A tool with a connection flag, a property-editing window tied to an IToolHolder slot by index,
 * and writing of itself as XML to a directory.
 */
using System.Windows;
using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    [ComVisible(false)]
    public interface ITool
    {
        bool ItemIsConnected
        {
            get;
            set;
        }

        Window GetWindowEditToolProperties(IToolHolder deviceInfoSaver, int index, Window ownerWindow, MachineParameters machineParameters);
        bool XmlWrite(string directory);
    }
}
