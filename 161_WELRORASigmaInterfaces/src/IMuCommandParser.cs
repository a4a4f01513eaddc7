/*
 * This interface is declared outside any namespace. An implementation decodes MU events from a
 * byte buffer, starting at a given position, and supplies WPF elements for manual control and
 * status display.
 */
using System;
using System.Windows;
using WELRORA.UtilsManaged;

public interface IMuCommandParser
{
    string MuType { get; }

    event EventHandler AppearanceHasChanged;

    int ParseMUEvent(byte minorCommand, byte[] data, int i);
    UIElement GetUserControlManualControl(
        WELRORA.SigmaInterfaces.IUserRightsEvaluator userRightsEvaluator,
        WELRORA.SigmaInterfaces.ISensorController sensorController,
        WELRORA.SigmaInterfaces.IMachineParametersResourceDir machineParametersResourceDir,
        WELRORA.SigmaInterfaces.IMoveZWithTDDetection moveZWithTDDetection);
    UIElement GetUIElementStatus();
}
