/*
 * Provides one shared command for editing a mapping setting's field names in a dialog. The command
 * takes the setting as its parameter. It opens AddOrRemoveFieldsWindowView over a fresh
 * AddOrRemoveFieldNamesViewModel, and on confirmation it replaces the setting's field names with
 * the edited list. FieldNames is the selection list handed to each dialog, so it should be set
 * before the command runs.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using WELRORA.ApplicationService.Models;
using WELRORA.CondorSigma.Views.Service_configuration;
using WELRORA.SharedClasses;
using WELRORA.Wpf.MVVM;

namespace WELRORA.CondorSigma.ViewModels.Service_configuration
{
    public sealed class ServiceConfigurationCommandSingleton
    {
        public ICommand AddOrRemoveFieldNameCommand { get; private set; }
        public IList<ISPCFields> FieldNames { get; set; }

        public ServiceConfigurationCommandSingleton()
        {
            AddOrRemoveFieldNameCommand = new DelegateCommand(AddOrRemoveFieldName(), "ServiceConfigurationCommandSingleton.AddOrRemoveFieldName", true);
        }

        private System.Action<object> AddOrRemoveFieldName()
        {
            return x =>
            {
                // Any other parameter type, including null, makes the command do nothing.
                if (x is MapVariableNameToFieldNamesSettings setting)
                {
                    // A null list is replaced first. That gives the dialog something to enumerate
                    // and gives confirmed results a collection to land in.
                    if (setting.FieldNames == null)
                    {
                        setting.FieldNames = new ObservableCollection<string>();
                    }
                    var vm = new AddOrRemoveFieldNamesViewModel(setting.FieldNames, FieldNames);
                    UtilsParentWindowTracking.WrapAroundShowDialogWindow(new AddOrRemoveFieldsWindowView() { DataContext = vm });
                    // Confirmed is read after the dialog call returns. A cancelled or closed
                    // dialog leaves the setting untouched.
                    if (vm.Confirmed)
                    {
                        // The existing collection is cleared and refilled in dialog order, not
                        // replaced, so anything holding that same collection sees the new
                        // contents.
                        setting.FieldNames.Clear();
                        foreach (var fieldName in vm.Fields)
                        {
                            setting.FieldNames.Add(fieldName.FieldName);
                        }
                    }
                }
            };
        }
        /// <summary>
        /// Created once, when the type is first used.
        /// </summary>
        public static ServiceConfigurationCommandSingleton Instance { get; } = new ServiceConfigurationCommandSingleton();
    }
}
