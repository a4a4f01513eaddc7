/*
 * Acts as the leadframe-loader service UI for a mock loader. It sets up a container of its own,
 * keeps a LeadframeLoaderModel and forwards almost every call to one of two resolved services.
 * Initialize must run before anything else, because every forwarding member and every Model-backed
 * property dereferences fields that start out null. Initialize resolves the loader service, the
 * parameter service and a JSON serializer, then loads the model from a settings file or builds a
 * new one. It then registers OnDataUpdated so that changes raised by the parameter service are
 * copied back into Model. Transport and transfer operations go to the loader service; the
 * parameter catalog, config files and keyed byte storage go to the parameter service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WELRORA.Mock.LeadframeLoader.Bootstrapper;
using WELRORA.Mock.LeadframeLoader.Interfaces;
using WELRORA.Mock.LeadframeLoader.Services;
using WELRORA.LeadframeDatastructures;
using WELRORA.LeadframeLoadingAlgorithmService.ServiceUI;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.NuGet.SerializationService.Helper;
using WELRORA.NuGet.SerializationService.ServiceUI;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.ApplicationService.Models;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.SecsGemUsingFabLink.ServiceUI;
using WELRORA.SharedClasses;
using System.Threading;

namespace WELRORA.Mock.LeadframeLoader.ServiceUI
{
    public class MockLeadframeLoaderServiceUi : BindableBase, IMockLeadframeLoaderServiceUi
    {
        public string Name => "Mock leadframe loader";

        public ServiceIds ServiceId => ServiceIds.LeadframeLoaderId;

        public LeadframeLoaderModel Model { get; private set; }
        /// <summary>
        /// IsOnline and Connected store through BindableBase.SetProperty, which raises a property
        /// change only when the value actually differs.
        /// </summary>
        public bool IsOnline
        {
            get => _isOnline;
            set => SetProperty(ref _isOnline, value);
        }
        public bool Connected
        {
            get => _isConnected;
            set => SetProperty(ref _isConnected, value);
        }

        /// <summary>
        /// This capability flag is a constant and does not depend on the loader state or on Model.
        /// </summary>
        public bool IsAdjustable => true;

        /// <summary>
        /// Reads the loaded state from the loading algorithm passed to Initialize, not from the
        /// mock loader service.
        /// </summary>
        public bool LeadframeLoaded => _loadingAlgorithm.LeadframeLoaded;

        /// <summary>
        /// This property and the setup properties below read through Model on each access, so they
        /// show whatever OnDataUpdated last copied in.
        /// </summary>
        public string NameOfLastLeadframeParameters => Model.NameOfLastLeadframeParameters;

        /// <summary>
        /// A constant true, so callers never wait here for the mock loader to become ready.
        /// </summary>
        public bool ReadyForLoading => true;

        public bool SupportsMagazineInfeedDischarge => true;

        public ILeadframeParameters LeadframeParametersMachineIsSetupFor => Model.LeadframeParametersMachineIsSetupFor;

        public IMagazineParameters MagazineParametersMachineIsSetupFor => Model.MagazineParametersMachineIsSetupFor;

        public IParametersForHandlingLeadframes LeadframeParametersForHandling => Model.LeadframeParametersForHandling;

        /// <summary>
        /// Always reports running, whatever the loader service is doing.
        /// </summary>
        public bool SystemRunning { get => true; }

        private IMockLeadframeLoaderService _leadframeLoader;
        private IMockLeadframeLoaderParameterService _parameterService;
        private ILeadframeLoadingAlgorithmServiceUi _loadingAlgorithm;
        private ISerializationServiceUi _serializer;
        /// <summary>
        /// Set once at construction, which places the settings file at
        /// BaseDir/MockLeadframeLoaderServiceUi/settings.json.
        /// </summary>
        readonly string _directoryOnPlc = Path.Combine(Utils.BaseDir, "MockLeadframeLoaderServiceUi");
        const string SettingsFileName = "settings.json";
        private bool _isOnline;
        private bool _isConnected;

        /// <summary>
        /// Must be called before any other member. Each call builds a new container and so replaces
        /// all three service instances.
        /// </summary>
        public void Initialize(IMainLoggerInterceptor logger, ILeadframeLoadingAlgorithmServiceUi leadframeLoadingAlgorithm, ILoadport loadport, ITester bondTester, ISecsGemUsingFablinkServiceUI secsGemUsingFablink)
        {
            var container = new MockLeadframeLoaderContainer().Bootstrap();
            container.Build();

            _loadingAlgorithm = leadframeLoadingAlgorithm;
            _leadframeLoader = container.Resolve<IMockLeadframeLoaderService>();
            _parameterService = container.Resolve<IMockLeadframeLoaderParameterService>();
            _serializer = container.Resolve<ISerializationServiceUi>();
            // The serializer has to be switched to JSON before LoadSettings, which deserializes
            // through it.
            _serializer.Initialize(SerializationType.Json);

            // Comes back null when no settings file exists, and that choice picks the branch
            // below.
            var model = LoadSettings();

            // Only a freshly created model gets InitLeadframeDataStructures; a deserialized model
            // is passed to the parameter service unchanged.
            if (model == null)
            {
                Model = new LeadframeLoaderModel();
                _parameterService.Initialize(Model, logger, _serializer);
                _parameterService.InitLeadframeDataStructures();
            }
            else
            {
                Model = model;
                _parameterService.Initialize(Model, logger, _serializer);
            }

            // If the file or a fresh model leaves the handling parameters unset, this falls back
            // to ParametersForHandlingLeadframes, so both properties then hold the same value.
            if (Model.LeadframeParametersForHandling == null)
            {
                Model.LeadframeParametersForHandling = Model.ParametersForHandlingLeadframes;
            }

            // The handler is registered before the loader service is initialized, so a data change
            // raised during that call is already copied into Model.
            _parameterService.AddOnDataChangedHandler(OnDataUpdated);
            _leadframeLoader.Initialize(leadframeLoadingAlgorithm, logger, loadport, secsGemUsingFablink, _parameterService, bondTester);
            // These flags are set only once every earlier step has finished. If any step throws,
            // both flags stay false.
            Connected = true;
            IsOnline = true;
        }

        /// <summary>
        /// Returns null rather than throwing when the file is missing, and Initialize treats that
        /// null as the cue to start a new model.
        /// </summary>
        private LeadframeLoaderModel LoadSettings()
        {
            string file = Path.Combine(_directoryOnPlc, SettingsFileName);

            if (!File.Exists(file))
            {
                return null;
            }

            return _serializer.Deserialize<LeadframeLoaderModel>(file);
        }

        /// <summary>
        /// Pulls the parameter service's current model and copies six properties into the existing
        /// Model object, which keeps its identity. LeadframeParametersForHandling is not among the
        /// copied properties, so it keeps the value set in Initialize.
        /// </summary>
        private void OnDataUpdated(object sender, EventArgs e)
        {
            LeadframeLoaderModel modelFromParameterService = _parameterService.GetModel();

            Model.ParametersForHandlingLeadframes = modelFromParameterService.ParametersForHandlingLeadframes;
            Model.LeadframeParametersMachineIsSetupFor = modelFromParameterService.LeadframeParametersMachineIsSetupFor;
            Model.MagazineParametersMachineIsSetupFor = modelFromParameterService.MagazineParametersMachineIsSetupFor;
            Model.NameOfLastLeadframeParameters = modelFromParameterService.NameOfLastLeadframeParameters;
            Model.Leadframes = modelFromParameterService.Leadframes;
            Model.Magazines = modelFromParameterService.Magazines;
        }

        /// <summary>
        /// Loader operations from here down pass their arguments and cancellation token unchanged
        /// to the mock loader service, and any exception it throws reaches the caller.
        /// </summary>
        public void LoadCarrier(CancellationToken cancellationToken)
        {
            _leadframeLoader.LoadCarrier(cancellationToken);
        }

        /// <summary>
        /// Whatever string the loader service returns for the slot is handed back unchanged.
        /// </summary>
        public string LoadSubstrate(int slotNr, bool stripIdRequired, CancellationToken cancellationToken)
        {
            return _leadframeLoader.LoadSubstrate(slotNr, stripIdRequired, cancellationToken);
        }

        public void UnloadCarrier(CancellationToken cancellationToken)
        {
            _leadframeLoader.UnloadCarrier(cancellationToken);
        }

        public bool UnloadSubstrate(CancellationToken cancellationToken)
        {
            return _leadframeLoader.UnloadSubstrate(cancellationToken);
        }

        public IMagazineParameters LookupMagazineParameters(string name)
        {
            return _parameterService.LookupMagazineParameters(name);
        }

        /// <summary>
        /// The out flag is filled by the loader service and passed straight through to the caller.
        /// </summary>
        public void CheckMagazineParameters(ILeadframeParameters leadframeParameters, IMagazineParameters magazineParameters, out bool leadframeLoaderNeedsToBeAdjusted)
        {
            _leadframeLoader.CheckMagazineParameters(leadframeParameters, magazineParameters, out leadframeLoaderNeedsToBeAdjusted);
        }

        public void CheckStateForLoadingOrUnloading(CancellationToken cancellationToken)
        {
              _leadframeLoader.CheckStateForLoadingOrUnloading(cancellationToken);
        }

        public void DischargeMagazine(CancellationToken cancellationToken)
        {
            _leadframeLoader.DischargeMagazine(cancellationToken);
        }

        public void InfeedMagazine(CancellationToken cancellationToken)
        {
            _leadframeLoader.InfeedMagazine(cancellationToken);
        }

        public void PrepareTransferLeadframeFromTesterToLoader(ILeadframeParameters leadframeParameters, CancellationToken cancellationToken)
        {
            _leadframeLoader.PrepareTransferLeadframeFromTesterToLoader(leadframeParameters, cancellationToken);
        }

        public void ReadSlotsWithSlotSensor(CancellationToken cancellationToken)
        {
            _leadframeLoader.ReadSlotsWithSlotSensor(cancellationToken);
        }

        /// <summary>
        /// As with CheckMagazineParameters, the service alone decides the adjustment flag.
        /// </summary>
        public void SetRecipeParameters(ILeadframeParameters leadframeParameters, IMagazineParameters magazineParameters, out bool leadframeLoaderWillBeAdjusted, CancellationToken cancellationToken)
        {
            _leadframeLoader.SetRecipeParameters(leadframeParameters, magazineParameters, out leadframeLoaderWillBeAdjusted, cancellationToken);
        }

        public void TransferLeadframeFromTesterToLoader(CancellationToken cancellationToken)
        {
            _leadframeLoader.TransferLeadframeFromTesterToLoader(cancellationToken);
        }

        public void TransferLeadframeFromLoaderToTester(ILeadframeParameters leadframeParameters, IMagazineParameters magazineParameters, int slotNr, CancellationToken cancellationToken)
        {
            _leadframeLoader.TransferLeadframeFromLoaderToTester(leadframeParameters, magazineParameters, slotNr, cancellationToken);
        }

        /// <summary>
        /// Parameter catalog calls go to the parameter service. Any data-changed event it raises is
        /// handled by OnDataUpdated, which updates Model.
        /// </summary>
        public void AddLeadframeParameter(ILeadframeParameters leadframeParameters)
        {
            _parameterService. AddLeadframeParameter(leadframeParameters);
        }

         public void AddMagazineParameter(IMagazineParameters magazineParameters)
        {
            _parameterService. AddMagazineParameter(magazineParameters);
        }

        public void SetLeadframeParameters(ILeadframeParameters leadframeParameters)
        {
            _parameterService.SetLeadframeParameters(leadframeParameters);
        }

        public void ChangeMagazine(CancellationToken cancellationToken)
        {
            _leadframeLoader.ChangeMagazine(cancellationToken);
        }

        public void CheckSelectedLeadframe(string nameLeadFrame, bool overwriteCurrentlySelectedLeadframe)
        {
            _leadframeLoader.CheckSelectedLeadframe(nameLeadFrame, overwriteCurrentlySelectedLeadframe);
        }

        /// <summary>
        /// The old and new parameter objects are forwarded as a pair, and the parameter service
        /// decides how to replace one with the other.
        /// </summary>
        public void EditLeadframeParameter(ILeadframeParameters removedLeadframeParameters, ILeadframeParameters editedLeadframeParameters)
        {
            _parameterService.EditLeadframeParameter(removedLeadframeParameters, editedLeadframeParameters);
        }

        public void EditMagazineParameter(IMagazineParameters removedMagazineParameters, IMagazineParameters editedMagazineParameters)
        {
            _parameterService.EditMagazineParameter(removedMagazineParameters, editedMagazineParameters);
        }

        /// <summary>
        /// Handling-parameter edits reach Model.ParametersForHandlingLeadframes only through
        /// OnDataUpdated, never LeadframeParametersForHandling.
        /// </summary>
        public void EditParametersForHandlingLeadframes(IParametersForHandlingLeadframes parametersForHandlingLeadframes)
        {
            _parameterService.EditParametersForHandlingLeadframes(parametersForHandlingLeadframes);
        }

        public IEnumerable<string> GetConfigFilesLeadFrameLoader()
        {
            return _parameterService.GetConfigFilesLeadFrameLoader();
        }

        public List<string> GetNamesOfLeadframes()
        {
            return _parameterService.GetNamesOfLeadframes();
        }

        public ILeadframeParameters GetLastLeadframeParameters()
        {
            return _parameterService.GetLastLeadframeParameters();
        }

        /// <summary>
        /// Can be called again after Initialize, even on a model that was loaded from file.
        /// </summary>
        public void InitLeadframeDataStructures()
        {
            _parameterService.InitLeadframeDataStructures();
        }

        public ILeadframeParameters LookupLeadframeParameters(string name)
        {
            return _parameterService.LookupLeadframeParameters(name);
        }

        public IEnumerable<ILeadframeParameters> GetLeadframeParameters()
        {
            return _parameterService.GetLeadframeParameters();
        }

        public IEnumerable<IMagazineParameters> GetMagazineParameters()
        {
            return _parameterService.GetMagazineParameters();
        }

        /// <summary>
        /// Both counts come from the parameter service, not from Model.
        /// </summary>
        public int GetNumberOfElementsInARow()
        {
            return _parameterService.GetNumberOfElementsInARow();
        }

        public int GetNumberOfLeadframesInMagazine()
        {
            return _parameterService.GetNumberOfLeadframesInMagazine();
        }

        public void RemoveLeadframeParameter(ILeadframeParameters leadframeParameters)
        {
            _parameterService.RemoveLeadframeParameter(leadframeParameters);
        }

        public void RemoveMagazineParameter(IMagazineParameters magazineParameters)
        {
            _parameterService.RemoveMagazineParameter(magazineParameters);
        }

        /// <summary>
        /// Keyed byte storage is handled entirely by the parameter service, and this class adds no
        /// checks on the key or the contents.
        /// </summary>
        public void WriteAllBytes(string key, byte[] bytes)
        {
            _parameterService.WriteAllBytes(key, bytes);
        }

        public byte[] ReadAllBytes(string key)
        {
            return _parameterService.ReadAllBytes(key);
        }
    }
}
