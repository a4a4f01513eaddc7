/*
 * Edits the minimum operator level needed to clear each listed error. The constructor reads the
 * stored overrides, keyed as operation and code numbers joined by a dot. It turns each key into
 * its full error name and keeps the (name, level) pairs in ErrorClearingOverrides, sorted by name.
 * Add and Delete change only that collection. Save converts the names back to keys and writes them
 * through MainWindow.SaveErrorOverrides.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma.ViewModels
{
    public class ViewModelErrorClearingPermissions : SimpleINotifyPropertyChangedImplementation
    {
        private readonly List<string> _errorNames;

        private Tuple<string, EnOperatorLevel> _selectedItem;

        public ObservableCollection<Tuple<string, EnOperatorLevel>> ErrorClearingOverrides { get; set; } =
            new ObservableCollection<Tuple<string, EnOperatorLevel>>();

        public ViewModelErrorClearingPermissions()
        {
            _errorNames = ApplicationErrorByCategory.GetListWithAllPossibleErrorCodes();
            var errorOverrides = MainWindow.GetErrorOverrides();
            if (errorOverrides != null)
            {
                foreach (var errorOverride in errorOverrides)
                {
                    // A key that does not parse, or that matches no known error name, throws. That
                    // key is reported and skipped, so the remaining overrides still load.
                    try
                    {
                        ErrorClearingOverrides.Add(Tuple.Create(ErrorOverrideKeyToFullErrorName(errorOverride.Key),
                            errorOverride.Value.MinimumOperatorLevelToClear));
                    }
                    catch (Exception ex)
                    {
                        ex.HandleException(false);
                    }
                }
            }

            SortErrorClearingOverrides();
        }

        public void Add(string error, EnOperatorLevel operatorLevel)
        {
            // Names are compared exactly, so adding a name that is already listed replaces its
            // level instead of listing it twice. The new pair is appended, and the sort restores
            // order.
            var existing =
                ErrorClearingOverrides.FirstOrDefault(e => e.Item1 == error);
            if (existing != null)
            {
                ErrorClearingOverrides.Remove(existing);
            }

            ErrorClearingOverrides.Add(Tuple.Create(error, operatorLevel));

            SortErrorClearingOverrides();
        }

        public void Delete()
        {
            if (SelectedItem != null && ErrorClearingOverrides.Contains(SelectedItem))
            {
                ErrorClearingOverrides.Remove(SelectedItem);
            }
        }

        public void Save()
        {
            // Overrides are reloaded so that, for errors still listed, the existing ErrorOverrides
            // object is reused with only its level replaced. Only keys built from the current list
            // are saved, so deleted entries are not written.
            var newOverrides = MainWindow.GetErrorOverrides() ?? new Dictionary<string, ErrorOverrides>();
            var cleanedUpOverrides = new Dictionary<string, ErrorOverrides>();
            foreach (var errorOverride in ErrorClearingOverrides)
            {
                var key = FullErrorNameToErrorOverrideKey(errorOverride.Item1);
                if (newOverrides.ContainsKey(key))
                {
                    cleanedUpOverrides[key] = newOverrides[key];
                    cleanedUpOverrides[key].MinimumOperatorLevelToClear = errorOverride.Item2;
                }
                else
                {
                    cleanedUpOverrides[key] = new ErrorOverrides {MinimumOperatorLevelToClear = errorOverride.Item2};
                }
            }

            MainWindow.SaveErrorOverrides(cleanedUpOverrides);
        }

        public Tuple<string, EnOperatorLevel> SelectedItem
        {
            get { return _selectedItem; }

            set
            {
                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        private string ErrorOverrideKeyToFullErrorName(string key)
        {
            var operationKey = int.Parse(key.Split('.')[0]);
            var codeKey = int.Parse(key.Split('.')[1]);
            // For example, key "12.5" gives 12 and 5, each right-aligned to three characters, so
            // the prefix is " 12.  5: ". First throws if no name starts with it.
            var prefix = $"{operationKey,3}.{codeKey,3}: ";
            return _errorNames.First(e => e.StartsWith(prefix));
        }

        private string FullErrorNameToErrorOverrideKey(string name)
        {
            // This reverses the key-to-name step: characters 0 to 2 hold the operation and 4 to 6
            // the code, so " 12.  5: ..." yields "12.5".
            var operationKey = int.Parse(name.Substring(0, 3).Trim());
            var codeKey = int.Parse(name.Substring(4, 3).Trim());
            return $"{operationKey:D}.{codeKey:D}";
        }

        private void SortErrorClearingOverrides()
        {
            // The collection is cleared and refilled rather than replaced, so a view bound to this
            // instance keeps its binding.
            var toBeAdded = ErrorClearingOverrides.ToList();
            ErrorClearingOverrides.Clear();
            foreach (var errorOverride in toBeAdded.OrderBy(e => e.Item1))
            {
                ErrorClearingOverrides.Add(errorOverride);
            }
        }
    }
}
