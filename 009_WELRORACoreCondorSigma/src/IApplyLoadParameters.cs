/*
 * Defines load and unload against a linear move API, plus a WPF element for editing the load
 * parameters.
 */
using System.Windows;
using WELRORA.MoveApi;
using WELRORA.TesterInterface;

namespace WELRORA.CoreCondorSigma
{
    public interface IApplyLoadParameters
    {
        void ExecuteLoad(ILinearMoveApi tester);
        void ExecuteUnLoad(ILinearMoveApi tester);

        UIElement GetUIElementApplyLoadParameters();

    }
}
