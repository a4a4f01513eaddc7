/*
 * Shows open-file dialogs and message boxes for an application, using the Win32 OpenFileDialog and
 * the WPF MessageBox. Initialize should run first, because it sets the caption of every message
 * box and the folder a dialog opens in when the caller names none. Before Initialize, the caption
 * is empty and that folder is null.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace WELRORA.NuGet.DialogService.ServiceUI
{
    public class DialogServiceUi : IDialogServiceUi
    {
        private string _applicationName = string.Empty;
        private string _defaultDirectory;

        public void Initialize(string applicationName, string companyName)
        {
            _applicationName = applicationName ?? string.Empty;
            // With companyName C and applicationName A the folder is CommonDocuments\C\A, and a
            // null name becomes an empty string.
            _defaultDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                companyName ?? string.Empty, _applicationName);
        }

        public string GetFilePathDialog(string title, string fileName, string filter, string defaultExtension,
            bool checkFileExists, string initialDirectory = null)
        {
            var dialog = new OpenFileDialog
            {
                Title = title,
                FileName = fileName ?? string.Empty,
                Filter = filter,
                DefaultExt = defaultExtension,
                CheckFileExists = checkFileExists,
                InitialDirectory = string.IsNullOrEmpty(initialDirectory) ? _defaultDirectory : initialDirectory
            };

            // ShowDialog returns a nullable bool, so a cancel (false) and no result (null) both
            // give null.
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        public string GetFileDialog(string initialDirectory, string filter, string defaultExtension)
        {
            // Opens with no title and no file name, and lets the user pick only an existing file.
            return GetFilePathDialog(null, null, filter, defaultExtension, true, initialDirectory);
        }

        public MessageBoxResult ShowMessageBox(Window owner, string text, MessageBoxButton button, MessageBoxImage icon,
            MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            return owner != null
                ? MessageBox.Show(owner, text, _applicationName, button, icon, defaultResult)
                : MessageBox.Show(text, _applicationName, button, icon, defaultResult);
        }
    }
}
