/*
 * Defines an axis: its name, lower-limit and near-work-area state, and homing-state change
 * notifications. It also provides wait-handle setup, WPF elements for manual control, property
 * editing and settings, and a reset of its relative position.
 */
using System;
using System.Windows;
using WELRORA.CoreCondorSigma.Axes;
using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;

namespace WELRORA.CoreCondorSigma
{
    public interface IAxis
    {
        string Name { get; }

        bool LowerLimitActive { get; }

        bool CloseToWorkArea { get; }

        event EventHandler<HomingStateEventArgs> HomingStateChanged;

        void InitializeWaitHandles();

        UIElement GetUiElementManualControl(Motherboard motherBoard);

        UIElement GetUiElementEditProperies(IUserRightsEvaluator userRightsEvaluator);

        UIElement GetUiElementAxisSettings(CoreCondorSigma coreCondorSigma);

        void ResetRelPosition();
    }
}
