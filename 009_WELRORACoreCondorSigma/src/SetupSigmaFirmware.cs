/*
 * Task that brings the Sigma firmware up to the version shipped with the application. Initialize
 * compares the two version numbers. Execute either runs the update behind a modal wait dialog,
 * then tells the user to power cycle and closes the application, or only reports that no update is
 * needed.
 */
using System;
using System.Text;

namespace WELRORA.CoreCondorSigma
{
    using System.Windows;
    using WELRORA.UtilsManaged;
    using static WELRORA.UtilsManaged.Utils;
    using WELRORA.UtilsManaged45;

    public class SetupSigmaFirmware : BaseAssemblySetupSigma, WELRORA.BaseClasses.IProductionTask
    {

        public SetupSigmaFirmware(CoreCondorSigma coreCondorSigma) : base(coreCondorSigma)
        {
            ExecuteAutomatically = true;
            Description = "Update Sigma firmware";
        }

        public override void Initialize()
        {
            // Done only when the device version exactly matches the shipped version.
            IsDone = (coreCondorSigma.VersionFirmware == coreCondorSigma.VersionShipped);
        }

        public override void Execute(Window parentWindow)
        {
            Utils45.LogFunctionCall(this, "Execute");
            // Updates only when the device is behind the shipped version; equal or higher versions
            // go to the else branch.
            if (coreCondorSigma.VersionFirmware < coreCondorSigma.VersionShipped)
            {
                WpfControlExtensions.Invoke(() =>
                {
                    try
                    {
                        WindowModalPleaseWait dialog = new WindowModalPleaseWait(parentWindow);
                        // The inner try handles failures of the update, the message or the
                        // shutdown request inside the delegate; the outer try covers creating the
                        // dialog and starting doAction.
                        dialog.doAction(delegate
                        {
                            try
                            {
                                coreCondorSigma.UpdateFirmware(parentWindow);

                                var sb = new StringBuilder();
                                sb.AppendLine("The Sigma firmware update has been completed");
                                sb.AppendLine("Please power cycle the Sigma. ");
                                sb.AppendLine("This application will now shutdown as well.");
                                sb.AppendLine("After restart press execute automatically to continue installing the Sigma.");
                                // The message is owned by the wait dialog and comes before the
                                // shutdown request, so the power cycle instruction is issued
                                // before the application closes.
                                Utils.MessageBoxImpl.MessageBoxShow(dialog, sb.ToString(), MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, false);

                                WpfControlExtensions.ShutDownInUIThread();
                            }
                            catch (Exception exception)
                            {
                                Utils.HandleException(exception);
                            }
                        });
                    }
                    catch (Exception exception)
                    {
                        Utils.HandleException(exception);
                    }
                });
            }
            else
            {
                var sb = new StringBuilder();
                sb.AppendLine("The Sigma is running on the latest firmware");
                Utils.MessageBoxImpl.MessageBoxShow(parentWindow, sb.ToString(), MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, false);
            }

            // Recomputes IsDone from the version numbers CoreCondorSigma now reports.
            Initialize();
        }
    }
}
