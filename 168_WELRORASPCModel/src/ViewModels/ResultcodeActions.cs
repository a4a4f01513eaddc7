/*
 * Lists the actions a result code can trigger, each an action number paired with a localised name,
 * plus the Stop constant for the failing action.
 */
using System.Collections.Generic;

namespace WELRORA.SPCModel.ViewModels
{
    public struct ResultcodeAction
    {
        public byte ActionNr { get; set; }
        public string ActionName { get; set; }

        /// <summary>
        /// The action number of a result code that fails the measurement (2, ENResultCodeActions.Failed).
        /// </summary>
        public const byte Stop = 2;
    }

    public static class ResultcodeActions
    {
        /// <summary>
        /// Each action number is a distinct power of two: 1, 2, 4, 8 and 16. The list is static and
        /// mutable, so a change made by any caller is seen by every user of it.
        /// </summary>
        public static List<ResultcodeAction> AvailableResultcodeActions { get; } = new List<ResultcodeAction>
        {
            new ResultcodeAction { ActionNr = 1, ActionName = Resources.ResultcodeAction_None },
            new ResultcodeAction { ActionNr = 2, ActionName = Resources.ResultcodeAction_Failed },
            new ResultcodeAction { ActionNr = 4, ActionName = Resources.ResultcodeActionDisabled },
            new ResultcodeAction { ActionNr = 8, ActionName = Resources.ResultcodeActionReject },
            new ResultcodeAction { ActionNr = 16, ActionName = Resources.ResultcodeActionRemark }
        };
    }
}
