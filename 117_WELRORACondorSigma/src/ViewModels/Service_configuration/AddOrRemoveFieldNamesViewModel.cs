/*
 * Holds the editing state for a dialog that edits a list of field names, plus a selection list
 * that is stored but not read here. The constructor wraps each incoming string in its own
 * FieldNameViewModel, so edits to Fields never touch the source sequence. Both commands close the
 * window passed as their parameter. Only the confirm command sets Confirmed first. The caller
 * reads Confirmed after the dialog returns and copies Fields back itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.SharedClasses;
using WELRORA.Wpf.MVVM;

namespace WELRORA.CondorSigma.ViewModels.Service_configuration
{
    public class AddOrRemoveFieldNamesViewModel : BindableBase
    {
        private bool _confirmed;
        public bool Confirmed
        {
            get { return _confirmed; }
            set { SetProperty(ref _confirmed, value); }
        }
        public ObservableCollection<FieldNameViewModel> Fields { get; } = new ObservableCollection<FieldNameViewModel>();
        public IList<ISPCFields> FieldNameSelection { get; set; }

        public ICommand ConfirmChangesCommand { get; private set; }
        public ICommand CancelChangesCommand { get; private set; }

        public AddOrRemoveFieldNamesViewModel(IEnumerable<string> fieldNames, IList<ISPCFields> fieldNameSelection)
        {
            var name = nameof(AddOrRemoveFieldNamesViewModel);

            FieldNameSelection = fieldNameSelection;

            // Both commands are built before Fields is filled. They only act on a later parameter,
            // so the order does not matter for their behaviour.
            CancelChangesCommand = new DelegateCommand(CancelChanges(), $"{name}.{nameof(CancelChanges)}", true);
            ConfirmChangesCommand = new DelegateCommand(ConfirmChanges(), $"{name}.{nameof(ConfirmChanges)}", true);

            // The sequence is enumerated once, and a null sequence throws here. Duplicate names
            // are kept as separate entries.
            foreach (var fieldName in fieldNames)
            {
                Fields.Add(new FieldNameViewModel { FieldName = fieldName });
            }
        }

        private Action<object> CancelChanges()
        {
            return x =>
            {
                if (x is Window window)
                {
                    window.Close();
                }
            };
        }
        private Action<object> ConfirmChanges()
        {
            return x =>
            {
                // Confirmed is set before the window closes, so a caller that checks it after the
                // dialog returns sees true. A cancel or a plain close leaves it false.
                Confirmed = true;
                if (x is Window window)
                {
                    window.Close();
                }
            };
        }
    }
}
