/*
 * Outcomes of locating a fiducial: still waiting, confirmed, confirmed with verification, or
 * cancelled.
 */
using AutomationModel.Entries;

namespace AutomationModel
{
    public enum ENFiducialLocatorResult
    {
        Wait = 0,
        Confirm = 1,
        ConfirmVerify = 2,
        Cancel = 3
    }
}
