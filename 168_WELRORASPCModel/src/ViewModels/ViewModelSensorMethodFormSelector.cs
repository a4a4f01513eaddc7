using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// Selection of sensor, method and form on the test screen. The sensors are the valid sensor
    /// assemblies of the measurement unit; the methods those the data provider gives for the
    /// selected sensor (in GR&amp;R mode the sensor's calibration method); every sensor remembers
    /// its method and form. The choice is passed on to the screen's filter (sensor serial number,
    /// method and form number), with the "all samples" and repeat settings stored for the
    /// method and form.
    /// </summary>
    public class ViewModelSensorMethodFormSelector : SimpleINotifyPropertyChangedImplementation
    {
        private readonly ViewModelBaseTestScreenFilterBuilder _parent;
        private readonly ISPCDataProviderInterface _dataProvider;
        private readonly ISPCDataProviderSettings _settings;
        private SensorAssemblyWrapper _selectedSensor;
        private ISPCMethods _selectedMethod;
        private ISPCForms _selectedForm;
        private IMethod _currentMethodSetting;

        public ObservableCollection<SensorAssemblyWrapper> AvailableSensors { get; } = new ObservableCollection<SensorAssemblyWrapper>();
        public ObservableCollection<ISPCMethods> AvailableMethodsFiltered { get; } = new ObservableCollection<ISPCMethods>();
        public ObservableCollection<ISPCForms> AvailableForms { get; } = new ObservableCollection<ISPCForms>();

        public ViewModelSensorMethodFormSelector(ViewModelBaseTestScreenFilterBuilder parent)
        {
            _parent = parent;
            _dataProvider = SPCModel.GetSPCDataProviderInterface();
            _settings = SPCModel.GetSPCDataProviderSettings();
            LoadSensorMethodFormSelector();
        }

        public SensorAssemblyWrapper SelectedSensor
        {
            get { return _selectedSensor; }
            set
            {
                if (_selectedSensor != value)
                {
                    _selectedSensor = value;
                    OnPropertyChanged(nameof(SelectedSensor));
                    _parent.SensorSerialNr = value?.SensorSerialNr;
                    LoadMethods();
                }
            }
        }

        public ISPCMethods SelectedMethod
        {
            get { return _selectedMethod; }
            set
            {
                if (_selectedMethod?.MethodNr != value?.MethodNr || _selectedMethod == null)
                {
                    _selectedMethod = value;
                    OnPropertyChanged(nameof(SelectedMethod));
                    CurrentMethodSetting = value != null ? _dataProvider?.GetMethodSettingFromMethodNr(value.MethodNr) : null;
                    if (SelectedSensor != null && value != null)
                    {
                        SelectedSensor.MethodNr = value.MethodNr;
                    }
                    LoadAllSamplesAndNrRepeats();
                    _parent.MethodNr = value?.MethodNr;
                }
            }
        }

        public ISPCForms SelectedForm
        {
            get { return _selectedForm; }
            set
            {
                if (_selectedForm != value)
                {
                    _selectedForm = value;
                    OnPropertyChanged(nameof(SelectedForm));
                    if (SelectedSensor != null)
                    {
                        SelectedSensor.FormNr = value?.FormNr ?? 0;
                    }
                    LoadAllSamplesAndNrRepeats();
                    _parent.FormNr = value?.FormNr ?? 0;
                }
            }
        }

        /// <summary>
        /// The settings of the selected method, as read from the database.
        /// </summary>
        public IMethod CurrentMethodSetting
        {
            get { return _currentMethodSetting; }
            set
            {
                _currentMethodSetting = value;
                OnPropertyChanged(nameof(CurrentMethodSetting));
            }
        }

        /// <summary>
        /// Reads the sensors of the measurement unit; the active one is selected.
        /// </summary>
        public void LoadSensorMethodFormSelector()
        {
            ITester tester = SPCModel.GetTester();
            ISensorAssembly[] assemblies = tester?.MeasurementUnit?.SensorAssemblies;
            AvailableSensors.Clear();
            if (assemblies != null)
            {
                for (int i = 0; i < assemblies.Length; i++)
                {
                    if (assemblies[i] != null && assemblies[i].IsValid())
                    {
                        AvailableSensors.Add(new SensorAssemblyWrapper(i, assemblies[i]));
                    }
                }
            }
            ISensorAssembly active = tester?.CurrentlyActiveSensorAssembly;
            _selectedSensor = null;
            SelectedSensor = AvailableSensors.FirstOrDefault(s => s.GetSensorAssembly() == active) ?? AvailableSensors.FirstOrDefault();
            if (SelectedSensor == null)
            {
                LoadMethods();
            }
            LoadForms();
        }

        /// <summary>
        /// The methods for the selected sensor; the sensor's remembered method is selected, or the
        /// first.
        /// </summary>
        private void LoadMethods()
        {
            AvailableMethodsFiltered.Clear();
            if (_dataProvider == null)
            {
                return;
            }
            string testerSerialNr = SPCModel.GetTester()?.SerialNumber;
            IList<ISPCMethods> methods;
            ISensorAssembly sensor = SelectedSensor?.GetSensorAssembly();
            if (sensor != null && !(_settings?.DisableFilterMethodsOnSensor ?? false))
            {
                methods = _dataProvider.GetAllSPCMethodsForSensor(sensor, _parent.AutomationMode, testerSerialNr);
            }
            else
            {
                methods = _dataProvider.GetAllSPCMethods(_parent.AutomationMode, testerSerialNr, _settings?.FilterOnTester ?? false, !(_settings?.FilterOnUserGroup ?? false));
            }
            foreach (ISPCMethods method in methods ?? new List<ISPCMethods>())
            {
                AvailableMethodsFiltered.Add(method);
            }
            int? remembered = SelectedSensor?.MethodNr;
            SelectedMethod = AvailableMethodsFiltered.FirstOrDefault(m => m.MethodNr == remembered) ?? AvailableMethodsFiltered.FirstOrDefault();
        }

        private void LoadForms()
        {
            AvailableForms.Clear();
            foreach (ISPCForms form in _dataProvider?.GetAllSPCForms(SPCModel.GetTester()?.SerialNumber, _settings?.FilterOnTester ?? false, true) ?? new List<ISPCForms>())
            {
                AvailableForms.Add(form);
            }
            int remembered = SelectedSensor?.FormNr ?? 0;
            SelectedForm = AvailableForms.FirstOrDefault(f => f.FormNr == remembered) ?? AvailableForms.FirstOrDefault();
        }

        private void LoadAllSamplesAndNrRepeats()
        {
            if (_dataProvider == null || SelectedMethod == null)
            {
                return;
            }
            _dataProvider.GetSPCMethodFormSettings(SelectedMethod.MethodNr, SelectedForm?.FormNr ?? 0, out bool allSamples, out int nrRepeats);
            _parent.AllSamples = allSamples;
            _parent.NrOfRepeats = Math.Max(1, nrRepeats);
        }

        /// <summary>
        /// Reads the methods again. True when the selected method or its settings changed, so the
        /// measurements have to be loaded again.
        /// </summary>
        public bool Reload()
        {
            int? methodNr = SelectedMethod?.MethodNr;
            IMethod before = CurrentMethodSetting;
            LoadMethods();
            if (SelectedMethod?.MethodNr == methodNr && methodNr != null)
            {
                CurrentMethodSetting = _dataProvider?.GetMethodSettingFromMethodNr(methodNr.Value);
            }
            return SelectedMethod?.MethodNr != methodNr || before?.ToString() != CurrentMethodSetting?.ToString();
        }

        /// <summary>
        /// The measurement unit (or its sensors) changed.
        /// </summary>
        public void MeasurementUnitChanged()
        {
            LoadSensorMethodFormSelector();
        }

        /// <summary>
        /// Stores the method and form chosen for the selected sensor.
        /// </summary>
        public void StoreSensorSelection()
        {
            SelectedSensor?.StoreSensorMethodFormSelection(false);
        }

        /// <summary>
        /// Stores the "all samples" and repeat settings of the screen for the method and form.
        /// </summary>
        public void StoreAllSamplesAndNrRepeats()
        {
            SelectedSensor?.StoreSensorAllSamplesAndNrRepeats(_parent.AllSamples, _parent.NrOfRepeats);
        }

        /// <summary>
        /// Clean, initial and unload steps belong to the method: the selected method must suit the
        /// selected sensor, otherwise the first method that does is selected.
        /// </summary>
        public void VerifyCleanInitialAndUnloadForSelectedSensor()
        {
            if (SelectedSensor != null && SelectedMethod != null && !(_settings?.DisableFilterMethodsOnSensor ?? false) && !SelectedSensor.VerifyMethodForSensor(SelectedMethod))
            {
                SelectedMethod = AvailableMethodsFiltered.FirstOrDefault(m => SelectedSensor.VerifyMethodForSensor(m));
            }
        }

        /// <summary>
        /// Adds the methods of the automation's sample definitions that are not in the list yet.
        /// </summary>
        public void LoadMethodsAndFormsAutomation(int automationNr)
        {
            if (_dataProvider == null)
            {
                return;
            }
            foreach (ISPCSampleDefinition definition in _dataProvider.GetSPCSampleDefinitionsForAutomation(automationNr) ?? new List<ISPCSampleDefinition>())
            {
                if (definition.MethodNr.HasValue && AvailableMethodsFiltered.All(m => m.MethodNr != definition.MethodNr.Value))
                {
                    ISPCMethods method = _dataProvider.GetSPCMethodByNumber(definition.MethodNr.Value);
                    if (method != null)
                    {
                        AvailableMethodsFiltered.Add(method);
                    }
                }
                if (definition.FormNr.HasValue && AvailableForms.All(f => f.FormNr != definition.FormNr.Value))
                {
                    ISPCForms form = _dataProvider.TryGetSPCFormNr(definition.FormNr.Value);
                    if (form != null)
                    {
                        AvailableForms.Add(form);
                    }
                }
            }
        }
    }
}
