/*
 * Serves as the WPF implementation of IDialogService, covering three kinds of dialog: modal
 * content windows built by Utils, save and open file dialogs that move whole files as byte arrays,
 * and yes/no or informational message boxes. The overloads that take a resource dictionary and a
 * view model look up the matching view element, bind it, and then pass it to the UIElement
 * overloads. The file-dialog overloads each feed into one fully parameterized method. Content
 * windows use the window given to the constructor as their owner, while message boxes use the
 * application's main window.
 */
using System.IO;
using System.Windows;
using Microsoft.Win32;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

// ReSharper disable once CheckNamespace
namespace DialogServiceProvider
{
    public class DialogServiceProviderImpl : IDialogService
    {
        /// <summary>
        /// Passed to Utils as the owner of every content window; the message boxes do not use it.
        /// </summary>
        private readonly Window parentWindow;

        public DialogServiceProviderImpl(Window parentWindow)
        {
            this.parentWindow = parentWindow;
        }

        public void GetSimpleWindowClose(string title, ResourceDictionary resourceDictionary, object viewModel)
        {
            var frameworkElement = Utils.GetUIElementAssociatedWithViewModel(resourceDictionary, viewModel) as FrameworkElement;
            // Makes the view model the binding source before the element is placed in a window.
            frameworkElement!.DataContext = viewModel;

            GetSimpleWindowClose(title, frameworkElement);

        }

        public void GetSimpleWindowClose(string title, UIElement uiElement)
        {
            // Blocks until the window closes, and the dialog result is discarded.
            Utils.GetSimpleWindowClose(title, uiElement, parentWindow, true).ShowDialog();
        }

        public bool? GetSimpleWindowOkCancel(string title, ResourceDictionary resourceDictionary, object viewModel)
        {
            var frameworkElement = Utils.GetUIElementAssociatedWithViewModel(resourceDictionary, viewModel) as FrameworkElement;
            frameworkElement!.DataContext = viewModel;

            return GetSimpleWindowOkCancel(title, frameworkElement);

        }

        public bool? GetSimpleWindowOkCancel(string title, UIElement uiElement)
        {
            // Returns ShowDialog's nullable result unchanged, so callers must handle true, false
            // and null.
            return Utils.GetSimpleWindowOkCancel(title, uiElement, parentWindow).ShowDialog();
        }

        public void SaveFileDialog(byte[] bytes)
        {
            SaveFileDialog(bytes, null, null, null, null);
        }

        public void SaveFileDialog(byte[] bytes, string fileOrPath)
        {
            // For "C:\out\report.csv" this gives extension ".csv", file name "report.csv",
            // directory "C:\out" and filter ".csv files (*.csv)|*.csv|All files (*.*)|*.*".
            var extension = Path.GetExtension(fileOrPath);
            SaveFileDialog(bytes, Path.GetFileName(fileOrPath), Path.GetDirectoryName(fileOrPath), extension,
                extension + @" files (*" + extension + @")|*" + extension + @"|All files (*.*)|*.*");
        }

        public void SaveFileDialog(byte[] bytes, string fileOrPath, string initialDirectory, string defaultExtension, string filter)
        {
            var saveFileDialog = new SaveFileDialog
            {
                InitialDirectory = initialDirectory,
                FileName = fileOrPath,
                DefaultExt = defaultExtension,
                Filter = filter
            };

            // Comparing the nullable result to true treats false and null alike, so nothing is
            // written on cancel.
            if (saveFileDialog.ShowDialog() == true)
            {
                var fileName = saveFileDialog.FileName;

                System.Diagnostics.Trace.WriteLine($@"Writing '{fileName}'");
                // Creates the chosen file or overwrites it with the full byte array.
                File.WriteAllBytes(fileName, bytes);
                System.Diagnostics.Trace.WriteLine($@"'{fileName}' written");
            }
        }

        public byte[] OpenFileDialog()
        {
            return OpenFileDialog(null);
        }

        public byte[] OpenFileDialog(string initialDirectory)
        {
            var openFileDialog = new OpenFileDialog
            {
                InitialDirectory = initialDirectory
            };

            // The whole file is read into memory; a cancelled dialog falls through to return null.
            if (openFileDialog.ShowDialog() == true)
            {
                var fileName = openFileDialog.FileName;
                System.Diagnostics.Trace.WriteLine($@"Reading '{fileName}'");
                return File.ReadAllBytes(fileName);
            }

            return null;
        }

        public bool ShowYesNoMessageBox(string title, string message)
        {
            // The default button is No, and any result other than Yes maps to false.
            var messageBoxResult = MessageBox.Show(Application.Current.MainWindow, message, title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (messageBoxResult == MessageBoxResult.Yes)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        public void ShowConfirmationMessageBox(string title, string message)
        {
            // Shows an informational notice only, and the result is ignored.
            MessageBox.Show(Application.Current.MainWindow, message, title, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
        }
    }
}
