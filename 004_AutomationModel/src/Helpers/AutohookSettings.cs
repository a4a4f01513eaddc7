/*
 * Runs an async action with auto-hook Z height forced on and clockwise rotation set from the
 * caller, then puts both flags back to the values they had before.
 */
using System;
using System.Threading.Tasks;
using WELRORA.CondorSigma;

namespace AutomationModel.Helpers;

public static class AutohookSettings
{
    public static async Task WrapAroundOverruleAsync(Func<Task> action, AutoHookParameters autoHookParameters, bool clockwise)
    {
        bool rememberEnableAutoHookZHeight = autoHookParameters.EnableAutoHookZHeight;
        bool rememberEnableRotateClockwise = autoHookParameters.EnableRotateClockwise;
        autoHookParameters.EnableAutoHookZHeight = true;
        autoHookParameters.EnableRotateClockwise = clockwise;
        try
        {
            await action().ConfigureAwait(false);
        }
        finally
        {
            // Restoring in finally means the caller's settings come back even when the action
            // throws.
            autoHookParameters.EnableAutoHookZHeight = rememberEnableAutoHookZHeight;
            autoHookParameters.EnableRotateClockwise = rememberEnableRotateClockwise;
        }            
    }
}
