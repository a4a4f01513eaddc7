/*
 * Collects the messages returned to a wafer loader as string constants, each one a complete
 * sentence for the operator. Most of them are paired through WaferloaderCorrectiveActionAttribute
 * with either Cancel or RetryCancel. Because attributes are observed only by reflection, the
 * message and its action stay side by side on the same field. Some messages begin with a
 * two-letter prefix such as "AM:", "BA:" or "WS:".
 */
namespace WELRORA.SigmaInterfaces
{
    using System.Linq;

    public class WaferLoaderErrorCodes
    {
        /// <summary>
        /// These are const, so their text is compiled into every assembly that uses them, and
        /// changing a message means rebuilding those assemblies.
        /// </summary>
        [WaferloaderCorrectiveAction(EnumWaferloaderCorrectiveAction.RetryCancel)]
        public const string errorCodeMachineBusy =
                      "The Sigma is still busy and cannot accept this command from the loader now. Please wait and retry";
        [WaferloaderCorrectiveAction(EnumWaferloaderCorrectiveAction.RetryCancel)]
        public const string errorCodeNotListening =
                      "The Sigma currently ignores commands from the loader: press 'Go online remote' button and retry";
        /// <summary>
        /// This field has no corrective action attribute, so a reflection lookup of its action
        /// finds none.
        /// </summary>
        public const string errorCodeNotListeningOnlineLocalPending =
                      "The Sigma currently ignores commands from the loader (online local pending)";
        [WaferloaderCorrectiveAction(EnumWaferloaderCorrectiveAction.RetryCancel)]
        public const string errorCodeWaferOnWorkholder =
                      "The Sigma detects something on the work holder. Please remove and retry";
        [WaferloaderCorrectiveAction(EnumWaferloaderCorrectiveAction.RetryCancel)]
        public const string errorCodeNoWaferOnWorkholder =
                      "The Sigma does not detect anything on the work holder. Please check and retry";
        [WaferloaderCorrectiveAction(EnumWaferloaderCorrectiveAction.RetryCancel)]
        public const string errorCodeVacuumOn =
                      "The Sigma's work holder vacuum is on (report to WELRORA?)";
        [WaferloaderCorrectiveAction(EnumWaferloaderCorrectiveAction.RetryCancel)]
        public const string errorCodePinsDown =
                      "The Sigma's pins for wafer landing are down (report to WELRORA?)";
        [WaferloaderCorrectiveAction(EnumWaferloaderCorrectiveAction.RetryCancel)]
        public const string errorCodePinsNotUp =
                      "The Sigma's pins for wafer landing are not up (report to WELRORA?)";
        [WaferloaderCorrectiveAction(EnumWaferloaderCorrectiveAction.RetryCancel)]
        public const string errorCodeStageNotAtLoadUnloadPosition =
                      "The Sigma's stage is not at load/unload position for robot loader. Move stage and retry";
        [WaferloaderCorrectiveAction(EnumWaferloaderCorrectiveAction.RetryCancel)]
        public const string errorCodeHandleNotSafeForUnloader =
                      "The Sigma's handle for manually operation of the work holder is in unsafe position. Move the handle towards you and retry";
        /// <summary>
        /// This is the only entry marked Cancel alone. Its message asks for a settings change and a
        /// software restart.
        /// </summary>
        [WaferloaderCorrectiveAction(EnumWaferloaderCorrectiveAction.Cancel)]
        public const string errorCodeSigmaShouldBeListening = "AM: Please check the 'add support for Minovel VL300BT wafer loaders' option on the Sigma (general software settings) and restart it the Sigma software";
        /// <summary>
        /// The attribute still applies to the field below it, despite the blank line between them.
        /// </summary>
        [WaferloaderCorrectiveAction(EnumWaferloaderCorrectiveAction.RetryCancel)]

        public const string errorCodeBarcodMatchingProblem = "BA: The Sigma cannot match the (parsed) barcode to an automation or it matches more than one automation. So change the barcode in the Sigma automation (or in the loader job description) and retry";
        [WaferloaderCorrectiveAction(EnumWaferloaderCorrectiveAction.RetryCancel)]

        public const string errorCodeCannotMoveStages = "The Sigma cannot move the stages. Please correct the error and press retry";
        [WaferloaderCorrectiveAction(EnumWaferloaderCorrectiveAction.RetryCancel)]

        public const string errorCodeWaferInSystem = "WS: There is possibly still something on the workholder. Remove it or reset this state by right mouse click on the 'unload' button and retry";
        [WaferloaderCorrectiveAction(EnumWaferloaderCorrectiveAction.RetryCancel)]

        public const string errorCodeTesterCannotStartSinceItIsOnlineLocal = "The Sigma should be online remote";
        /// <summary>
        /// The X and Y variants differ only in the stage they name, so the stage whose load
        /// position sensor is inactive can be reported.
        /// </summary>
        [WaferloaderCorrectiveAction(EnumWaferloaderCorrectiveAction.RetryCancel)]
        public const string errorCodeLoadUnloadPositionInCorrectX =
                   "Load position sensor not active for X stage. Load position incorrect.";
        [WaferloaderCorrectiveAction(EnumWaferloaderCorrectiveAction.RetryCancel)]
        public const string errorCodeLoadUnloadPositionInCorrectY =
             "Load position sensor not active for Y stage. Load position incorrect.";
    }
}
