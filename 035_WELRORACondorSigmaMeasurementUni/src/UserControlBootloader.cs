using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    /// <summary>
    /// Manual control of the measurement unit while it runs its boot loader: the boot loader
    /// version and flash CRCs, the firmware image to program, and a button that erases, programs,
    /// verifies and starts it (engineers and up).
    /// </summary>
    public class UserControlBootloader : UserControl
    {
        private readonly MUBootloader bootloader;
        private readonly IMachineParametersResourceDir machineParametersResourceDir;

        public UserControlBootloader(MUBootloader bootloader, IUserRightsEvaluator userRightsEvaluator, IMachineParametersResourceDir machineParametersResourceDir)
        {
            this.bootloader = bootloader;
            this.machineParametersResourceDir = machineParametersResourceDir;
            // Every binding below resolves against the boot loader, including
            // LastLocationMuFirmwareImage from BaseMUWithTypeInfo.
            DataContext = bootloader;

            var panel = new StackPanel { Margin = new Thickness(4) };
            panel.Children.Add(BoundText("Boot loader version: {0}", nameof(MUBootloader.Version)));
            panel.Children.Add(BoundText("CRC in flash: 0x{0:X4}", nameof(MUBootloader.CRCFromImageStoredInFlash)));
            panel.Children.Add(BoundText("CRC of file: 0x{0:X4}", nameof(MUBootloader.CRCCalculatedFromFile)));
            panel.Children.Add(BoundText("Erased: {0}", nameof(MUBootloader.Erased)));
            panel.Children.Add(BoundText("Firmware image: {0}", nameof(BaseMUWithTypeInfo.LastLocationMuFirmwareImage)));

            var buttons = new StackPanel { Orientation = Orientation.Horizontal };
            var browse = new Button { Content = "Browse ...", Margin = new Thickness(2), MinWidth = 70 };
            browse.Click += btnBrowse_Click;
            // Without a rights evaluator, or for non-engineers, programming stays disabled.
            var program = new Button
            {
                Content = "Erase, program, verify and run",
                Margin = new Thickness(2),
                IsEnabled = userRightsEvaluator != null && userRightsEvaluator.IsEngineer
            };
            program.Click += btnProgram_Click;
            buttons.Children.Add(browse);
            buttons.Children.Add(program);
            panel.Children.Add(buttons);
            Content = panel;
        }

        private static TextBlock BoundText(string format, string path)
        {
            var textBlock = new TextBlock { Margin = new Thickness(2) };
            // The format's {0} takes the bound value, so a CRC of 4660 shows as 0x1234.
            textBlock.SetBinding(TextBlock.TextProperty, new Binding(path) { Mode = BindingMode.OneWay, StringFormat = format });
            return textBlock;
        }

        /// <summary>
        /// Lets the user choose the Intel hex image for the unit; it starts in the folder of the
        /// previous image, or else in initialDirectory. Returns false when nothing was chosen.
        /// </summary>
        internal static bool BrowseFirmwareImage(BaseMUWithTypeInfo unit, string initialDirectory)
        {
            string previous = unit.LastLocationMuFirmwareImage;
            // Opens in the previous image's folder with its name preselected; falls back to
            // initialDirectory when there is none or that folder no longer exists.
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Firmware (*.hex)|*.hex",
                InitialDirectory = !string.IsNullOrEmpty(previous) && Directory.Exists(Path.GetDirectoryName(previous))
                    ? Path.GetDirectoryName(previous)
                    : initialDirectory,
                FileName = string.IsNullOrEmpty(previous) ? string.Empty : Path.GetFileName(previous),
            };
            // ShowDialog returns null or false on cancel; the stored location then stays
            // unchanged.
            if (dialog.ShowDialog() != true)
            {
                return false;
            }
            unit.LastLocationMuFirmwareImage = dialog.FileName;
            return true;
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ResourceDir may be null here; the result is ignored since the bound text shows
                // the new path.
                BrowseFirmwareImage(bootloader, machineParametersResourceDir?.ResourceDir);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private async void btnProgram_Click(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            // Disabled while programming so a second click cannot start a parallel pass; finally
            // re-enables it even after a failure.
            button.IsEnabled = false;
            try
            {
                // The path is read on the UI thread before the work moves off it.
                string fileName = bootloader.LastLocationMuFirmwareImage;
                // Runs on the thread pool so the window stays responsive; failures rethrown at the
                // await reach the catch instead of escaping this async void handler.
                await Task.Run(() => bootloader.EraseProgrammVerifyRun(fileName));
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
            finally
            {
                button.IsEnabled = true;
            }
        }
    }
}
