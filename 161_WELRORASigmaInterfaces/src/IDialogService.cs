/*
 * Dialog helpers. They save byte arrays to a file and open a file as a byte array. They host a
 * view model or element in a simple window with Close or OK/Cancel, and show yes/no or
 * confirmation messages.
 */
using System.Windows;

namespace WELRORA.SigmaInterfaces
{
    public interface IDialogService
    {
        void SaveFileDialog(byte[] bytes);
        void SaveFileDialog(byte[] bytes, string fileOrPath);
        /// <summary>
        /// Fullest save overload, which sets file, folder, extension and filter; the shorter
        /// overloads take fewer of these.
        /// </summary>
        void SaveFileDialog(byte[] bytes, string fileOrPath, string initialDirectory, string defaultExtension, string filter);
        byte[] OpenFileDialog();
        byte[] OpenFileDialog(string initialDirectory);
        void GetSimpleWindowClose(string title, ResourceDictionary resourceDictionary, object viewModel);
        void GetSimpleWindowClose(string title, UIElement uiElement);
        /// <summary>
        /// Returns bool? like WPF ShowDialog, so callers must handle null as well as true and
        /// false.
        /// </summary>
        bool? GetSimpleWindowOkCancel(string title, ResourceDictionary resourceDictionary, object viewModel);
        bool? GetSimpleWindowOkCancel(string title, UIElement uiElement);
        bool ShowYesNoMessageBox(string title, string message);

        void ShowConfirmationMessageBox(string title, string message);
    }
}
