/*
 * Lets a view bind to image-processing settings and pick a folder for HalconPath through a Windows
 * Forms folder dialog.
 */
using System.Windows.Forms;
using System.Windows.Input;
using WELRORA.ApplicationService.Models;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.MVVM.Commands;

namespace WELRORA.CondorSigma.ViewModels.Service_configuration
{
    public class ImageProcessingConfigurationViewModel : BindableBase
    {
        public ImageProcessingServiceSettings Settings { get; set; }

        public ICommand HalconPathCommand { get; set; }

        public ImageProcessingConfigurationViewModel(ImageProcessingServiceSettings settings)
        {
            Settings = settings;
            // HalconPathCommand is created here. It stays null until InitCommands runs, and
            // InitCommands is public, so calling it again replaces the command.
            InitCommands();
        }

        public void InitCommands()
        {
            HalconPathCommand = new RelayCommand(HalconPathSelection);
        }

        private void HalconPathSelection()
        {
            // The dialog opens at the current HalconPath and may create new folders. The using
            // block disposes the dialog on every path.
            using (FolderBrowserDialog dialog = new FolderBrowserDialog { ShowNewFolderButton = true, SelectedPath = Settings.HalconPath })
            {
                // Only OK writes the chosen folder back, so Cancel leaves HalconPath unchanged.
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    Settings.HalconPath = dialog.SelectedPath;
                }
            }
        }
    }
}
