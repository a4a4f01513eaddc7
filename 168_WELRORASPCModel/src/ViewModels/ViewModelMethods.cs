using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Xml.Serialization;
using Microsoft.Win32;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SPCModel.Services;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// The methods overview (ViewMethods): the methods in the database, and adding, copying,
    /// deleting and editing them, importing and exporting them as method files, the testers and user
    /// groups a method is for, and the switch that shows the methods of every user group.
    /// </summary>
    public class ViewModelMethods : SimpleINotifyPropertyChangedImplementation
    {
        private readonly ISPCDataProviderInterface _dataProvider;
        private const string MethodFilesFilter = @"Condor Sigma methods (*.method)|*.method|All files (*.*)|*.*";
        private ViewModelSPCMethod _selectedMethod;
        private bool _disableUsergroupsFilter;

        public ObservableCollection<ViewModelSPCMethod> AvailableMethods { get; } = new ObservableCollection<ViewModelSPCMethod>();

        public ViewModelSPCMethod SelectedMethod
        {
            get { return _selectedMethod; }
            set
            {
                if (_selectedMethod != value)
                {
                    _selectedMethod = value;
                    OnPropertyChanged(nameof(SelectedMethod));
                }
            }
        }

        /// <summary>
        /// Shows the methods of all user groups. Switching it on needs the
        /// DisableUsergroupsFilterSelection right; without it the check box stays off.
        /// </summary>
        public bool DisableUsergroupsFilter
        {
            get { return _disableUsergroupsFilter; }
            set
            {
                if (_disableUsergroupsFilter != value && (!value || MethodScreenAuthorisations.Instance.CheckIfAutorized(MethodScreenAuthorisations.Instance.DisableUsergroupsFilterSelection)))
                {
                    _disableUsergroupsFilter = value;
                    LoadMethods();
                }
                OnPropertyChanged(nameof(DisableUsergroupsFilter));
            }
        }

        public ICommand NewMethodCommand { get; }
        public ICommand CopyMethodCommand { get; }
        public ICommand DeleteMethodCommand { get; }
        public ICommand MethodSettingsCommand { get; }
        public ICommand ImportMethodsCommand { get; }
        public ICommand ExportMethodsCommand { get; }
        public ICommand MethodTestersCommand { get; }
        public ICommand MethodUserGroupsCommand { get; }

        public ViewModelMethods()
        {
            _dataProvider = SPCModel.GetSPCDataProviderInterface();
            string name = nameof(ViewModelMethods);
            NewMethodCommand = new RelayCommand(NewMethod, $"{name}.{nameof(NewMethod)}");
            CopyMethodCommand = new RelayCommand(CopyMethod, $"{name}.{nameof(CopyMethod)}");
            DeleteMethodCommand = new RelayCommand(DeleteMethod, $"{name}.{nameof(DeleteMethod)}");
            MethodSettingsCommand = new RelayCommand(() => { if (SelectedMethod != null) MethodSettingsProviderService.MethodSettings(SelectedMethod); }, $"{name}.MethodSettings");
            ImportMethodsCommand = new RelayCommand(ImportMethods, $"{name}.{nameof(ImportMethods)}");
            ExportMethodsCommand = new DelegateCommand(ExportMethods, $"{name}.{nameof(ExportMethods)}");
            MethodTestersCommand = new RelayCommand(MethodTesters, $"{name}.{nameof(MethodTesters)}");
            MethodUserGroupsCommand = new RelayCommand(MethodUserGroups, $"{name}.{nameof(MethodUserGroups)}");
            LoadMethods();
        }

        public void LoadMethods()
        {
            AvailableMethods.Clear();
            var settings = SPCModel.GetSPCDataProviderSettings();
            var methods = _dataProvider?.GetAllSPCMethods(false, SPCModel.GetTester()?.SerialNumber, settings?.FilterOnTester ?? false, DisableUsergroupsFilter || !(settings?.FilterOnUserGroup ?? false));
            if (methods == null)
            {
                return;
            }
            foreach (ISPCMethods method in methods)
            {
                AvailableMethods.Add(new ViewModelSPCMethod(method));
            }
        }

        /// <summary>
        /// A method of the type the user chooses, with that type's defaults.
        /// </summary>
        private void NewMethod()
        {
            IMethod methodType = MethodTypeProviderService.MethodTypeSelector();
            ISPCMethods method = methodType != null ? _dataProvider?.InsertMethod(methodType) : null;
            if (method != null)
            {
                var viewModel = new ViewModelSPCMethod(method);
                AvailableMethods.Add(viewModel);
                SelectedMethod = viewModel;
            }
        }

        private void CopyMethod()
        {
            ISPCMethods method = SelectedMethod != null ? _dataProvider?.CopyMethod(SelectedMethod.GetSPCMethod(), false) : null;
            if (method != null)
            {
                var viewModel = new ViewModelSPCMethod(method);
                AvailableMethods.Add(viewModel);
                SelectedMethod = viewModel;
            }
        }

        private void DeleteMethod()
        {
            if (SelectedMethod == null || _dataProvider == null)
            {
                return;
            }
            _dataProvider.DeleteSPCMethod(SelectedMethod.GetSPCMethod());
            AvailableMethods.Remove(SelectedMethod);
            SelectedMethod = null;
        }

        private void ImportMethods()
        {
            var dialog = new OpenFileDialog { Title = Resources.ViewModelMethods_Import_Methods_Title, Filter = MethodFilesFilter, Multiselect = true };
            if (dialog.ShowDialog() == true)
            {
                ImportMethods(dialog.FileNames);
            }
        }

        /// <summary>
        /// Method files (as ExportMethods writes them) are stored as new methods, and the list is
        /// read again so that they show.
        /// </summary>
        internal void ImportMethods(string[] filenames)
        {
            if (_dataProvider?.ImportMethods(filenames) != null)
            {
                LoadMethods();
            }
        }

        /// <summary>
        /// The parameter is the grid's selection (SelectedItems).
        /// </summary>
        private void ExportMethods(object selection)
        {
            List<ViewModelSPCMethod> methods = (selection as IList)?.OfType<ViewModelSPCMethod>().ToList();
            if (methods == null || methods.Count == 0)
            {
                return;
            }
            var dialog = new System.Windows.Forms.FolderBrowserDialog { Description = Resources.ViewModelMethods_Export_Methods_Title };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ExportMethods(methods, dialog.SelectedPath);
            }
        }

        /// <summary>
        /// Writes each method's settings to "name.method" in the directory, as the database stores
        /// them (XML with the type of the method), which is the form ImportMethods reads.
        /// </summary>
        private void ExportMethods(IEnumerable<ViewModelSPCMethod> methods, string directory)
        {
            foreach (ViewModelSPCMethod method in methods)
            {
                if (_dataProvider?.GetMethodSettingFromMethodNr(method.MethodNr) is IXmlSerializable methodsetting)
                {
                    string filename = string.Join("_", method.MethodName.Split(Path.GetInvalidFileNameChars())) + ".method";
                    XmlUtils.XmlWriteWithTypeInfoFile(Path.Combine(directory, filename), "Method", methodsetting);
                }
            }
        }

        /// <summary>
        /// The testers the selected method is offered on; the list is read again, since the tester
        /// filter may now hide it.
        /// </summary>
        private void MethodTesters()
        {
            if (SelectedMethod == null)
            {
                return;
            }
            SelectFiltersForSPC.ShowTesterSelection(SelectedMethod.GetSPCMethod());
            LoadMethods();
        }

        /// <summary>
        /// The user groups the selected method is offered to.
        /// </summary>
        private void MethodUserGroups()
        {
            if (SelectedMethod == null)
            {
                return;
            }
            SelectFiltersForSPC.ShowUserGroupSelection(SelectedMethod.GetSPCMethod());
            LoadMethods();
        }
    }
}
