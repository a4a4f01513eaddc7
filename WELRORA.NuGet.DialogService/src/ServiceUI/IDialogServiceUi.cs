using System.Windows;

namespace WELRORA.NuGet.DialogService.ServiceUI
{
    /// <summary>
    /// File dialogs that hand back the chosen path, and message boxes captioned with the
    /// application name given to Initialize.
    /// </summary>
    public interface IDialogServiceUi
    {
        /// <summary>
        /// The application name captions the message boxes; company and application name give the
        /// folder a file dialog starts in when the caller names none.
        /// </summary>
        void Initialize(string applicationName, string companyName);

        /// <summary>
        /// Open dialog; null when the user cancels. With checkFileExists only an existing file can
        /// be chosen.
        /// </summary>
        string GetFilePathDialog(string title, string fileName, string filter, string defaultExtension,
            bool checkFileExists, string initialDirectory = null);

        /// <summary>
        /// Open dialog in initialDirectory; null when the user cancels.
        /// </summary>
        string GetFileDialog(string initialDirectory, string filter, string defaultExtension);

        /// <summary>
        /// Message box owned by owner; without owner when it is null.
        /// </summary>
        MessageBoxResult ShowMessageBox(Window owner, string text, MessageBoxButton button, MessageBoxImage icon,
            MessageBoxResult defaultResult = MessageBoxResult.None);
    }
}
