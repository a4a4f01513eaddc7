using System.Collections.ObjectModel;
using System.Windows.Input;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SPCModel.Services;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// The methods overview (ViewMethods): the methods in the database, and adding, copying,
    /// deleting and editing them.
    /// </summary>
    public class ViewModelMethods : SimpleINotifyPropertyChangedImplementation
    {
        private readonly ISPCDataProviderInterface _dataProvider;
        private ViewModelSPCMethod _selectedMethod;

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

        public ICommand NewMethodCommand { get; }
        public ICommand CopyMethodCommand { get; }
        public ICommand DeleteMethodCommand { get; }
        public ICommand MethodSettingsCommand { get; }

        public ViewModelMethods()
        {
            _dataProvider = SPCModel.GetSPCDataProviderInterface();
            string name = nameof(ViewModelMethods);
            NewMethodCommand = new RelayCommand(NewMethod, $"{name}.{nameof(NewMethod)}");
            CopyMethodCommand = new RelayCommand(CopyMethod, $"{name}.{nameof(CopyMethod)}");
            DeleteMethodCommand = new RelayCommand(DeleteMethod, $"{name}.{nameof(DeleteMethod)}");
            MethodSettingsCommand = new RelayCommand(() => { if (SelectedMethod != null) MethodSettingsProviderService.MethodSettings(SelectedMethod); }, $"{name}.MethodSettings");
            LoadMethods();
        }

        public void LoadMethods()
        {
            AvailableMethods.Clear();
            var settings = SPCModel.GetSPCDataProviderSettings();
            var methods = _dataProvider?.GetAllSPCMethods(false, SPCModel.GetTester()?.SerialNumber, settings?.FilterOnTester ?? false, !(settings?.FilterOnUserGroup ?? false));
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
    }
}
