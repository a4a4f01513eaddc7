/*
 * Exposes one shared command that opens the key-index edit dialog for a result code. The
 * ResultcodeWithPicture passed in becomes the dialog's DataContext. When the dialog call returns,
 * the code's shortcut strings are re-announced so that bindings show any changed key.
 */
using System;
using WELRORA.Wpf.MVVM;
using WELRORA.SPCModel.Views;
using System.Windows.Input;

namespace WELRORA.SPCModel.ViewModels
{
    public sealed class ResultcodeEditCommands
    {

        public ICommand EditResultcodeKeyCommand { get; private set;  }

        public static ResultcodeEditCommands Instance { get; } = new ResultcodeEditCommands();

        public ResultcodeEditCommands()
        {
            EditResultcodeKeyCommand = new DelegateCommand(EditResultcodeKey(), "ResultcodeEditCommands.EditResultcodeKey");
        }

        private Action<object> EditResultcodeKey()
        {
            return (x) =>
            {
                // Any other parameter type is ignored.
                ResultcodeWithPicture strwp = x as ResultcodeWithPicture;
                if (strwp != null)
                {
                    var editresultcodekeyindexdialog = new ViewEditResultcodeKeyIndex();
                    editresultcodekeyindexdialog.DataContext = strwp;
                    UtilsParentWindowTracking.WrapAroundShowDialogWindow(editresultcodekeyindexdialog);
                    strwp.UpdateKeyboardShortcuts();
                }
            };
        }
    }
}
