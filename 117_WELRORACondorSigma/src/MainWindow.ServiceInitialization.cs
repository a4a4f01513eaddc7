/*
 * Runs the main window's startup wiring. It builds the IoC container and resolver, then loads or
 * creates the service configuration. It opens the database repository and SPC model, prepares each
 * opened camera, applies authorization to every configured service and starts the ones that are
 * enabled and running. Camera preparation first rebuilds missing per-camera settings files from
 * the camera's regular or extended persistent memory, then loads those files and briefly cycles
 * each camera through live overlay mode. The methods share state through fields such as
 * SigmaApplicationResolver, ApplicationConfigModel, _repository, MachineParameters, Tester and
 * _cameraManagementService. InitializeIoCContainer must therefore run before any method that
 * resolves a service or reads ApplicationConfigModel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Autofac;
using Autofac.Features.OwnedInstances;
using WELRORA.ApplicationService.Models;
using WELRORA.Autograding.Models;
using WELRORA.Autograding.ServiceUI;
using WELRORA.AutoFocus.Models;
using WELRORA.AutomationDataService.ServiceUI;
using WELRORA.AutomationRunOrEditService.ServiceUI;
using WELRORA.AutoClamper;
using WELRORA.CameraManagementService.Models;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.CameraService.uEyeIds.Models;
using WELRORA.CameraService.uEyeIds.ServiceUI;
using WELRORA.CondorSigma.Helper;
using WELRORA.CondorSigma.Bootstrapper;
using WELRORA.CondorSigma.Services;
using WELRORA.DatabaseFunctionality;
using WELRORA.Mock.CameraService.ServiceUI;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.GenICam;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.Lights.Common;
using WELRORA.NuGet.MainExceptionHandler.ExceptionHandler;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.NuGet.NLogBase.Base;
using WELRORA.NuGet.SerializationService.Helper;
using WELRORA.NuGet.SerializationService.ServiceUI;
using WELRORA.QueryModel.Models;
using WELRORA.QueryModel.ServiceUI;
using WELRORA.SecsGemUsingFabLink.ServiceUI;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCModel;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.AuthorizationService.ServiceUI;
using TraceLevel = System.Diagnostics.TraceLevel;

namespace WELRORA.CondorSigma
{
    public sealed partial class MainWindow : Window, IUserRightsEvaluator, IMefCompositionRoot, IUserControlWithAuthorisations,
    ICalibrationPropertiesProvider, IKnownModuleEPTStatus, IWindowWithRemoteControlIndication
    {
        /// <summary>
        /// The same MachineParameters object fills several parameters of SPCModel.Set, and the
        /// window registers itself as the rights evaluator. The SPC query model service is created
        /// only when both MachineParameters and _repository exist, so GetRepository has to run
        /// first for it to be built.
        /// </summary>
        private void InitializeSpc()
        {
            WELRORA.SPCModel.SPCModel.Set(Tester, MachineParameters, MachineParameters, MachineParameters, _repository, MachineParameters, new GradingWindowServices(), new SPCWarningWindowServices());
            WELRORA.SPCModel.SPCModel.SetUserRightsEvaluator(this);

            if (MachineParameters != null && _repository != null)
            {
                // The query service receives the repository's query connection string, so it
                // shares the same database as the tester repository.
                ISpcQueryModelServiceUI spcQueryModelServiceUI = SigmaApplicationResolver.SigmaMainResolver.ResolveService<ISpcQueryModelServiceUI>();
                SpcQueryModelService =
                    spcQueryModelServiceUI.InitializeSpcQueryModelService(MachineParameters, MachineParameters, _repository.GetQueryCommandConnectionString());
            }
        }

        private void InitializeIoCContainer()
        {
            // The list is replaced on every call, so any modules already declared are dropped.
            AvailableSoftwareModuleList = new System.Collections.ObjectModel.ObservableCollection<ViewModelModuleBase>();
            // The main window lists these modules; DeclareAvailableSoftwareModules may add the last of them after an await off the UI thread.
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(AvailableSoftwareModuleList, AvailableSoftwareModuleList);

            // Bootstrap only registers types; Build must run before the builder can resolve
            // anything.
            GenericContainerBuilder containerBuilder = new SigmaApplicationContainer().Bootstrap();
            containerBuilder.Build();

            SigmaApplicationResolver = containerBuilder.Resolve<ISigmaApplicationResolver>();
            // The resolver is handed the built container, and every later ResolveService call in
            // this class goes through it.
            SigmaApplicationResolver.LoadSigmaApplicationResolver(containerBuilder);

            // The configuration module is resolved on demand when it was not loaded with the
            // container; the ?. calls below still allow it to stay null.
            if (SigmaApplicationResolver.SigmaMainResolver.ApplicationConfigurationServiceUI == null)
            {
                SigmaApplicationResolver.SigmaMainResolver.ResolveApplicationConfigurationModule();
            }

            // The configuration is only built once; a later call keeps the existing model and
            // neither reads nor saves the file.
            if (ApplicationConfigModel == null)
            {
                ApplicationConfigModel = new ApplicationServiceConfigurationModel();
                // Distinct matters when two enum names share a value: both yield the same ToString
                // key, and Add would otherwise throw on the duplicate.
                foreach (var serviceId in Enum.GetValues(typeof(ServiceIds)).Cast<ServiceIds>().Distinct())
                {
                    ApplicationConfigModel.ApplicationServices.Add(serviceId.ToString(), ServiceConfigurations[serviceId]);
                }

                // The defaults are passed in for the reader to start from. If the configuration UI
                // is null, the ?. yields null, and the check below rebuilds the defaults.
                ApplicationConfigModel = SigmaApplicationResolver.SigmaMainResolver.ApplicationConfigurationServiceUI?.ReadConfigurationFile(ApplicationConfigModel,
                    _configurationDirectoryName, ConfigurationFolderName, ConfigurationFileName);

                if (ApplicationConfigModel == null)
                {
                    ApplicationConfigModel = new ApplicationServiceConfigurationModel();
                    foreach (var serviceId in Enum.GetValues(typeof(ServiceIds)).Cast<ServiceIds>().Distinct())
                    {
                        ApplicationConfigModel.ApplicationServices.Add(serviceId.ToString(), ServiceConfigurations[serviceId]);
                    }
                }

                // Add missing services to the configuration file
                foreach (var serviceId in Enum.GetValues(typeof(ServiceIds)).Cast<ServiceIds>())
                {
                    // This covers services added to ServiceIds after the file was written. For
                    // example, a file listing A and B with an enum of A, B and C gains C with its
                    // default configuration.
                    if (!ApplicationConfigModel.ApplicationServices.ContainsKey(serviceId.ToString()))
                    {
                        ApplicationConfigModel.ApplicationServices.Add(serviceId.ToString(), ServiceConfigurations[serviceId]);
                    }
                }

                // The merged model is written back so the file lists every known service. Nothing
                // is saved when the configuration UI is null.
                SigmaApplicationResolver.SigmaMainResolver.ApplicationConfigurationServiceUI?.SaveConfigurationFile(ApplicationConfigModel,
                    _configurationDirectoryName, ConfigurationFolderName, ConfigurationFileName);
            }
        }

        private void GetRepository()
        {
            // MachineParameters again fills several parameters. The repository is stored both in
            // the field and on the shared Context, so code using either one sees the same
            // instance.
            _repository = CollectedDatabaseFunctions.GetInstance(_objectFactory, MachineParameters, MachineParameters, MachineParameters, new AutogradingServiceUI());
            Context.GetInstance().TesterRepository = _repository;
        }

        private void InitializeIndividualCameras()
        {
            // Without a tester there are no focus service or axes to work with, so cameras are
            // left untouched.
            if (Tester == null)
            {
                return;
            }

            IMainLoggerInterceptor logger = SigmaApplicationResolver.SigmaMainResolver.ResolveService<IMainLoggerInterceptor>();

            // The snapshot is taken once so that the restore, load and mode-cycling passes all see
            // the same cameras.
            List<ICameraServiceUi> cameras = _cameraManagementService.GetOpenedCameras().ToList();
            foreach (ICameraServiceUi camera in cameras)
            {
                // Restoring runs before any loading, so the settings files it creates are the ones
                // read by the passes below.
                CheckToRestoreFromPersistentMemory(camera, logger);
            }

            if (cameras.Any())
            {
                // The shared extension settings file may just have been created or extended by
                // RestoreCameraViewSettings.
                CameraExtensions.LoadCameraExtensionSettings(Path.Combine(_camerasFolderName, CameraExtensionSettingsFileName));
            }

            string focusSettingsFile = Path.Combine(_autoFocusFolderName, "settings.json");
            string algorithmSettingsFile = Path.Combine(_autoFocusFolderName, FocusAlgorithmSettingsFile);
            // A failure to load focus settings is logged and startup continues; the same
            // settings.json may have been written by RestoreCameraFocusSettings.
            ExecuteContinueOnException(() =>
            {
                Tester.CameraFocusService.LoadFocusSettings(focusSettingsFile, algorithmSettingsFile);
            });

            foreach (ICameraServiceUi camera in cameras)
            {
                string serialNumber = camera.GetSerialNumber();
                // Cameras without a serial number have no settings folder;
                // CheckToRestoreFromPersistentMemory has already logged an error for them.
                if (string.IsNullOrEmpty(serialNumber))
                {
                    continue;
                }

                string cameraSettingsFile = Path.Combine(_camerasFolderName, camera.GetSerialNumber(), "settings.json");
                if (File.Exists(cameraSettingsFile))
                {
                    // This blocks until the file is applied. A camera whose restore returned early
                    // without writing settings.json keeps its current settings.
                    camera.LoadSettingsAsync(cameraSettingsFile).GetAwaiter().GetResult();
                }

                if (camera is IMockCameraServiceUi mockCamera)
                {
                    // Mock cameras are tied to the first two linear axes, so the tester needs at
                    // least two.
                    mockCamera.SetAxisLinear(Tester.AxesLinear[0], Tester.AxesLinear[1]);
                    string mockCameraSettingsFile = Path.Combine(_camerasFolderName, serialNumber, MockCamerasSettingsFileName);
                    mockCamera.LoadMockSpecificSettings(mockCameraSettingsFile);
                }
            }

            // Task.Run keeps the awaits below off the caller's synchronization context, so the
            // blocking Wait does not wait on continuations queued to that context. Each camera
            // holds live overlay for at least 200 ms; three cameras take at least 600 ms.
            Task.Run(async () =>
            {
                foreach (ICameraServiceUi camera in cameras)
                {
                    try
                    {
                        await camera.PushCameraModeAsync(this, CameraMode.LiveOverlay, camera.GetDefaultImageFormat());
                        await Task.Delay(200);
                    }
                    catch (Exception ex)
                    {
                        // Errors are handled per camera, so one failing camera does not stop the
                        // others from being cycled.
                        Utils.HandleException(ex, false);
                    }
                    finally
                    {
                        try
                        {
                            // The pop runs even when the push threw, so the camera's mode stack
                            // gets a pop for every attempt.
                            await camera.PopCameraModeAsync(this);
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex, false);
                        }
                    }
                }
            }).Wait();
        }

        /// <summary>
        /// Runs a startup step whose failure makes the application unusable. The error is logged
        /// and the trace flushed before any message box or close, so the log is written even if
        /// closing fails. The exception is swallowed and control returns to the caller after Close
        /// is requested.
        /// </summary>
        private void ExecuteCloseAppOnException(Action action, bool showMessage = false, string message = "")
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
                Trace.Flush();
                if (showMessage)
                {
                    Utils.MessageBoxImpl.MessageBoxShow(null, message, MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // emergency: even if user changed his mind and wants to cancel the closing of application, 
                // we shall not cancel in this case, since the exception needs to be resolved
                _skipConfirmClose = true;
                Close();
            }
        }

        /// <summary>
        /// Same handling as ExecuteCloseAppOnException, but the window stays open and the caller
        /// carries on with the next step.
        /// </summary>
        private void ExecuteContinueOnException(Action action, bool showMessage = false, string message = "")
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
                Trace.Flush();
                if (showMessage)
                {
                    Utils.MessageBoxImpl.MessageBoxShow(null, message, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Rebuilds missing settings files for one camera from data stored on the camera itself. It
        /// does nothing when the camera's settings.json already exists. Extended memory counts as
        /// empty when it is null, all 0x00 or all 0xFF. IUEyeCameraServiceUi cameras with empty
        /// extended memory use the regular persistent memory model and write files. Every other
        /// case goes to the extended path, which applies values directly to the camera.
        /// </summary>
        private void CheckToRestoreFromPersistentMemory(ICameraServiceUi camera, IMainLoggerInterceptor logger)
        {
            string serialNumber = camera.GetSerialNumber();
            if (string.IsNullOrEmpty(serialNumber))
            {
                logger.Logger.Error("Camera does not report serial number error. Camera cannot be used correctly in the software!");
                return;
            }

            string cameraFolder = Path.Combine(_camerasFolderName, serialNumber);
            string cameraSettingsFilePath = Path.Combine(cameraFolder, "settings.json");
            if (File.Exists(cameraSettingsFilePath))
            {
                // if settings file exists on disk, we can recreate files normally
                return;
            }

            if (!Directory.Exists(cameraFolder))
            {
                // CreateDirectory also creates _camerasFolderName when missing. The later writers
                // of the shared view settings file in that folder rely on this.
                Directory.CreateDirectory(cameraFolder);
            }

            SerializationServiceUi serializer = new SerializationServiceUi();
            serializer.Initialize(SerializationType.Json);
            byte[] extendedBytes = camera.ReadDataFromPersistentMemory(FileSelection.PersistentMemoryExtended);
            // Each All call scans the whole array, so a buffer mixing 0x00 and 0xFF bytes is not
            // counted as empty.
            bool isExtendedMemoryEmpty = extendedBytes == null || extendedBytes.All(b => b == 0x00) || extendedBytes.All(b => b == 0xFF);

            if (camera is IUEyeCameraServiceUi uEyeCamera && isExtendedMemoryEmpty)
            {
                // this will return null for the first instantiation, since active persistent memory is at regular position. 
                PersistentMemoryModel persistentMemory = uEyeCamera.GetSettingsFromPersistentMemory();
                logger.Logger.Information($"Camera {serialNumber} CheckToRestoreFromPersistentMemory(): read regular persistent memory.");
                if (persistentMemory == null)
                {
                    // skip if persistent memory is empty. any other reads will create recursion
                    return;
                }

                // This is the settings.json that InitializeIndividualCameras loads in its second
                // pass.
                serializer.Serialize(cameraSettingsFilePath, persistentMemory.CameraSettings);
                logger.Logger.Information($"Camera {serialNumber} CheckToRestoreFromPersistentMemory(): created settings file '{cameraSettingsFilePath}'.");

                // View and focus settings are always restored on this path, while lights are
                // restored only if they were saved.
                RestoreCameraViewSettings(serialNumber, persistentMemory, serializer, logger);
                RestoreCameraFocusSettings(serialNumber, persistentMemory, serializer, logger);

                // only restore light settings, if lights were saved into settings
                if (persistentMemory.DomeLight != null || persistentMemory.CoaxialLight != null)
                {
                    RestoreLightSettings(serialNumber, persistentMemory, serializer, logger);
                }
            }
            else
            {
                // This branch is also taken by non-IUEyeCameraServiceUi cameras whose extended
                // memory is empty. The called method returns only when the bytes are null.
                RestoreSettingsFromExtendedPersistentMemory(camera, logger, extendedBytes);
            }
        }

        /// <summary>
        /// Parses the extended memory and applies it straight to the camera and the focus service,
        /// without writing any settings file. It then replaces the camera's lights with those
        /// recorded in memory.
        /// </summary>
        private void RestoreSettingsFromExtendedPersistentMemory(ICameraServiceUi camera, IMainLoggerInterceptor logger, byte[] extendedBytes)
        {
            if (extendedBytes == null)
            {
                return;
            }

            string serialNumber = camera.GetSerialNumber();
            logger.Logger.Information($"Camera {serialNumber} CheckToRestoreFromPersistentMemory(): read extended persistent memory.");

            CameraMemory memory = null;
            try
            {
                // A parse error is logged and leaves memory null, so nothing is applied.
                memory = CameraMemory.FromBytes(extendedBytes);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }

            if (memory == null)
            {
                // should not really happen
                return;
            }

            camera.SetAllowShowToolOverlay(memory.AllowShowToolOverlay);
            camera.SetFixedFieldOfView(memory.FixedFieldOfView);
            camera.SetAllowFullResolution(memory.AllowFullResolution);
            camera.SetShowToolOverlay(memory.ShowToolOverlay);
            camera.SetAllowRelativeMoves(memory.AllowRelativeMoves);
            camera.SetBlueGain(memory.BlueGain);
            camera.SetFitImage(memory.FitImage);
            camera.SetFlipXCoordinate(memory.FlipXCoordinate);
            camera.SetShouldFlipImageHorizontally(memory.ShouldFlipImageHorizontally);
            camera.SetShouldFlipImageVertically(memory.ShouldFlipImageVertically);
            camera.SetShouldAutoFocusWhenTakingPictures(memory.ShouldAutoFocusWhenTakingPictures);
            camera.SetDefaultImageFormat(memory.DefaultImageFormat);
            camera.SetMaxFieldOfViewWidth(memory.MaxFieldOfViewWidth);
            camera.SetMaxFieldOfViewHeight(memory.MaxFieldOfViewHeight);
            camera.SetMasterGain(memory.MasterGain);
            camera.SetRedGain(memory.RedGain);
            camera.SetGreenGain(memory.GreenGain);

            // The stored count is cast to int for the focus service; both trend values are kept
            // per serial number.
            Tester.CameraFocusService.SetNumberEntriesForTrendCalculation(serialNumber, (int)memory.NumberEntriesForTrendCalculation);
            Tester.CameraFocusService.SetDownwardTrendThreshold(serialNumber, memory.DownwardTrendThreshold);

            // clean up existing light, since new save should be independent of light rotation
            List<ILight> existingLights = _cameraManagementService.GetLightsForCamera(serialNumber).ToList();
            // Removing first means a memory that holds only a coaxial light leaves just that
            // light, with no dome light from before.
            foreach (ILight existingLight in existingLights)
            {
                _cameraManagementService.RemoveLight(existingLight.GetLightType(), serialNumber);
            }


            // The dome and coaxial lights share the single HasDimmer flag from memory, while their
            // other values are stored separately.
            if (memory.HasDomeLight)
            {
                LightSettingsModel light = new LightSettingsModel
                {
                    Id = _cameraManagementService.GetLightId(serialNumber, LightType.Dome),
                    LightType = LightType.Dome,
                    HasDimmer = memory.HasDimmer,
                    IsOn = memory.IsOnDome,
                    CurrentDimmerBrightnessFactor = memory.CurrentDimmerBrightnessFactorDome,
                    CalibrationTargetLightIntensity = memory.CalibrationTargetLightIntensityDome,
                    CurrentBrightnessCalibrationFactor = memory.CurrentBrightnessCalibrationFactorDome
                };
                // this will create a live link, so we do not need to save the model (or use the parameters) afterwards.
                _cameraManagementService.AddLight(light, serialNumber);
                logger.Logger.Information($"Camera {serialNumber} CheckToRestoreFromPersistentMemory(): restored settings for the dome light.");
            }
            if (memory.HasCoaxialLight)
            {
                LightSettingsModel light = new LightSettingsModel
                {
                    Id = _cameraManagementService.GetLightId(serialNumber, LightType.Coaxial),
                    LightType = LightType.Coaxial,
                    HasDimmer = memory.HasDimmer,
                    IsOn = memory.IsOnCoaxial,
                    CurrentDimmerBrightnessFactor = memory.CurrentDimmerBrightnessFactorCoaxial,
                    CalibrationTargetLightIntensity = memory.CalibrationTargetLightIntensityCoaxial,
                    CurrentBrightnessCalibrationFactor = memory.CurrentBrightnessCalibrationFactorCoaxial
                };

                // Light ids come from the camera management service for the pair of serial number
                // and light type, so they match the ids used by RestoreLight.
                _cameraManagementService.AddLight(light, serialNumber);
                logger.Logger.Information($"Camera {serialNumber} CheckToRestoreFromPersistentMemory(): restored settings for the coaxial light.");
            }
        }

        /// <summary>
        /// The view settings file is one dictionary keyed by serial number and shared by all
        /// cameras. AllowRelativeMoves is always set to true. AllowFullResolution is true only when
        /// the stored default image format is FullResolution.
        /// </summary>
        private void RestoreCameraViewSettings(string serialNumber, PersistentMemoryModel persistentMemory, ISerializationServiceUi serializer, IMainLoggerInterceptor logger)
        {
            string viewSettingsFilePath = Path.Combine(_camerasFolderName, CameraExtensionSettingsFileName);

            CameraViewSettings cameraViewSettings = new CameraViewSettings
            {
                FitImage = persistentMemory.FitImage,
                ShouldAutoFocusWhenTakingPictures = persistentMemory.ShouldAutoFocusWhenTakingPictures,
                AllowShowToolOverlay = persistentMemory.AllowShowToolOverlay,
                ShowToolOverlay = persistentMemory.ShowToolOverlay,
                FlipXCoordinate = persistentMemory.FlipXCoordinate,
                AllowRelativeMoves = true,
                AllowFullResolution = persistentMemory.CameraSettings.DefaultImageFormat == ImageFormatType.FullResolution
            };
            // A first camera creates the file with just its own entry.
            if (!File.Exists(viewSettingsFilePath))
            {
                Dictionary<string, CameraViewSettings> defaultViewSettings = new Dictionary<string, CameraViewSettings>
                {
                    { serialNumber, cameraViewSettings }
                };
                serializer.Serialize(viewSettingsFilePath, defaultViewSettings);
                logger.Logger.Information($"Camera {serialNumber} RestoreCameraViewSettings(): created view settings file '{viewSettingsFilePath}'.");
            }
            else
            {
                // Other cameras' entries are kept and only this serial number is overwritten. For
                // example, a file holding A and B becomes A, B and C when C is restored, and
                // restoring B replaces only B.
                Dictionary<string, CameraViewSettings> existingViewSettings =
                    serializer.Deserialize<Dictionary<string, CameraViewSettings>>(viewSettingsFilePath);

                existingViewSettings[serialNumber] = cameraViewSettings;
                serializer.Serialize(viewSettingsFilePath, existingViewSettings);
                logger.Logger.Information($"Camera {serialNumber} RestoreCameraViewSettings(): updated view settings file '{viewSettingsFilePath}'.");
            }
        }

        /// <summary>
        /// Uses the same keyed-merge pattern as the view settings, for the focus file that
        /// InitializeIndividualCameras loads right after the restore pass.
        /// </summary>
        private void RestoreCameraFocusSettings(string serialNumber, PersistentMemoryModel persistentMemory, ISerializationServiceUi serializer, IMainLoggerInterceptor logger)
        {
            string focusSettingsFilePath = Path.Combine(_autoFocusFolderName, "settings.json");
            // The autofocus folder is created here, because no earlier step of this path creates
            // it.
            if (!Directory.Exists(_autoFocusFolderName))
            {
                Directory.CreateDirectory(_autoFocusFolderName);
            }

            if (!File.Exists(focusSettingsFilePath))
            {
                Dictionary<string, FocusFindingModel> defaultFocusSettings = new Dictionary<string, FocusFindingModel>
                {
                    { serialNumber, persistentMemory.FocusSettings }
                };
                serializer.Serialize(focusSettingsFilePath, defaultFocusSettings);
                logger.Logger.Information($"Camera {serialNumber} RestoreCameraFocusSettings(): created focus settings file '{focusSettingsFilePath}'.");
            }
            else
            {
                Dictionary<string, FocusFindingModel> existingFocusSettings =
                    serializer.Deserialize<Dictionary<string, FocusFindingModel>>(focusSettingsFilePath);

                existingFocusSettings[serialNumber] = persistentMemory.FocusSettings;
                serializer.Serialize(focusSettingsFilePath, existingFocusSettings);
                logger.Logger.Information($"Camera {serialNumber} RestoreCameraFocusSettings(): updated focus settings file '{focusSettingsFilePath}'.");
            }
        }

        /// <summary>
        /// Writes each saved light's file, then records in the camera management settings which
        /// camera owns each light id. Finally it reloads the service so the new mapping takes
        /// effect.
        /// </summary>
        private void RestoreLightSettings(string serialNumber, PersistentMemoryModel persistentMemory, ISerializationServiceUi serializer, IMainLoggerInterceptor logger)
        {
            string lightSettingsFolder = _cameraManagementService.GetLightSettingsFolder();
            if (!Directory.Exists(lightSettingsFolder))
            {
                Directory.CreateDirectory(lightSettingsFolder);
            }

            // The flags are kept so that the mapping below covers only the lights that were
            // written.
            bool hasDome = persistentMemory.DomeLight != null;
            bool hasCoax = persistentMemory.CoaxialLight != null;

            if (hasDome)
            {
                RestoreLight(serializer, logger, persistentMemory.DomeLight, serialNumber);
            }

            if (hasCoax)
            {
                RestoreLight(serializer, logger, persistentMemory.CoaxialLight, serialNumber);
            }

            string cameraManagementSettingsPath = Path.Combine(_camerasFolderName, CameraManagementSettingsFileName);
            CameraManagementSettings cameraManagementSettings =
                serializer.Deserialize<CameraManagementSettings>(cameraManagementSettingsPath);
            // A settings file without a mapping gets an empty dictionary before keys are set.
            cameraManagementSettings.LightMapping ??= new Dictionary<string, string>();

            if (hasDome)
            {
                // The mapping goes from light id to camera serial number; an existing entry for
                // the same id is overwritten.
                cameraManagementSettings.LightMapping[_cameraManagementService.GetLightId(serialNumber, LightType.Dome)] = serialNumber;
            }

            if (hasCoax)
            {
                cameraManagementSettings.LightMapping[_cameraManagementService.GetLightId(serialNumber, LightType.Coaxial)] = serialNumber;
            }

            serializer.Serialize(cameraManagementSettingsPath, cameraManagementSettings);

            // The reload picks up the light files and mapping saved just above.
            _cameraManagementService.LoadSettings();
        }

        /// <summary>
        /// Saves one light's settings under a file named after its computed light id. An existing
        /// file is never overwritten, so settings already on disk win over those from persistent
        /// memory. Id is also set on the passed model.
        /// </summary>
        private void RestoreLight(ISerializationServiceUi serializer, IMainLoggerInterceptor logger, LightSettingsModel settings, string serialNumber)
        {
            if (settings == null)
            {
                return;
            }

            string lightId = _cameraManagementService.GetLightId(serialNumber, settings.LightType);
            string lightSettingsPath = Path.Combine(_cameraManagementService.GetLightSettingsFolder(), $"{lightId}.json");
            settings.Id = lightId;
            if (!File.Exists(lightSettingsPath))
            {
                serializer.Serialize(lightSettingsPath, settings);
                logger.Logger.Information($"Camera {serialNumber} {nameof(RestoreLight)}(): saved light settings for the {settings.LightType} light to '{lightSettingsPath}'.");
            }
        }

        /// <summary>
        /// Initializes authorization for the machine's serial number and sets the flags of each
        /// configured service, then starts services. Any exception from authorization or from
        /// starting services is logged and swallowed, and the remaining steps are skipped.
        /// </summary>
        private void InitializeAuthorization(string serialNumber)
        {
            try
            {
                IAuthorizationServiceUi authorizationService = SigmaApplicationResolver.SigmaMainResolver.ResolveService<IAuthorizationServiceUi>();

                authorizationService.Initialize(_authorizationConfigurationFile, _authorizationSignatureFile, serialNumber);
                List<string> authorizedServiceIds = authorizationService.GetAuthorizedServiceIds();

                foreach (ApplicationServiceBaseModel config in ApplicationConfigModel.ApplicationServices.Values)
                {
                    try
                    {
                        // Enum.Parse throws for an id that is not a ServiceIds name. Such a
                        // service, like one the lookup fails for, falls into the catch and must be
                        // authorized.
                        ServiceIds serviceId = (ServiceIds)Enum.Parse(typeof(ServiceIds), config.ServiceId);
                        config.RequiresAuthorization = ServiceConfigurations[serviceId].RequiresAuthorization;
                        config.IsInternalService = ServiceConfigurations[serviceId].IsInternalService;
                    }
                    catch (Exception)
                    {
                        // this is required, since the IService Configuration was originally not imported from the backup
                        config.RequiresAuthorization = true;
                    }

                    // IsRunning is never set to true here; it keeps the value from the file. For
                    // example, an authorized service with IsRunning false stays stopped.
                    if (config.RequiresAuthorization)
                    {
                        config.IsEnabled = authorizedServiceIds.Contains(config.ServiceId);
                        config.IsVisible = true;

                        // An unauthorized internal service is hidden, while an unauthorized
                        // external one stays visible but disabled. Both are marked as not running.
                        if (!config.IsEnabled)
                        {
                            config.IsVisible = !config.IsInternalService;
                            config.IsRunning = false;
                        }
                    }
                    else
                    {
                        config.IsVisible = true;
                        config.IsEnabled = true;
                    }
                }
                // Starting runs only after every flag is set, because startup reads IsEnabled and
                // IsRunning.
                ResolveAndInitializeServices();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Resolves the core services and then starts every enabled and running module. Each core
        /// field is filled only while null, so a repeat call keeps the existing instances. The
        /// order matters: autograding is resolved before the automation model services are built,
        /// and those are built before the run-or-edit service that takes them.
        /// </summary>
        private void ResolveAndInitializeServices()
        {
            IMainLoggerInterceptor logger = null;
            try
            {
                logger = SigmaApplicationResolver.SigmaMainResolver.ResolveService<IMainLoggerInterceptor>();
                IMainExceptionHandlerInterceptor exceptionHandler = SigmaApplicationResolver.SigmaMainResolver.ResolveService<IMainExceptionHandlerInterceptor>();

                // Initialize database-dependent services now that MachineParameters are available
                if (_autogradingServiceUi == null)
                {
                    // Autograding is only resolved when its configuration entry exists and is both
                    // enabled and running; otherwise the field stays null and is passed on as
                    // null.
                    if (ApplicationConfigModel.ApplicationServices.TryGetValue(ServiceIds.AutogradingServiceId.ToString(), out ApplicationServiceBaseModel autogradingConfig)
                        && autogradingConfig.IsEnabled && autogradingConfig.IsRunning)
                    {
                        _autogradingServiceUi = SigmaApplicationResolver.SigmaMainResolver.ResolveService<IAutogradingServiceUI>();

                        // This reaches automation model services from an earlier call; on a first
                        // call they are created below and receive autograding through the
                        // constructor.
                        if (_automationModelServices != null)
                        {
                            _automationModelServices.SetAutogradingService(_autogradingServiceUi);
                        }

                        WELRORA.SPCModel.SPCModel.SetAutoGradingService(_autogradingServiceUi);
                    }
                }

                if (_substrateMapServiceUi == null)
                {
                    _substrateMapServiceUi = SigmaApplicationResolver.SigmaMainResolver.ResolveService<WELRORA.SubstrateMapService.ServiceUI.ISubstrateMapServiceUI>();
                }

                if (_automationModelServices == null)
                {
                    _automationModelServices = new AutomationModelServicesForDatabase(MachineParameters, _repository, _autogradingServiceUi, Tester, _substrateMapServiceUi);
                }

                if (_automationDataService == null)
                {
                    _automationDataService = SigmaApplicationResolver.SigmaMainResolver.ResolveService<IAutomationDataServiceUI>();
                    // This uses _machineParameters, while the other calls in this class use
                    // MachineParameters.
                    _automationDataService.Initialize(_repository, _machineParameters, Tester);
                }

                if (_automationRunOrEditService == null)
                {
                    _automationRunOrEditService = SigmaApplicationResolver.SigmaMainResolver.ResolveService<IAutomationRunOrEditServiceUI>();
                    _automationRunOrEditService.Initialize(_automationModelServices);
                }

                // Invoke runs the async lambda on the UI thread until its first awaited call that
                // does not finish at once, then returns that Task, which is discarded. Exceptions
                // after that point are not caught by the surrounding catch, and the summary in
                // finally may print before this loop ends.
                _ = Application.Current.Dispatcher.Invoke(async () =>
                {
                    List<ServiceIds> serviceIdString = Enum.GetValues(typeof(ServiceIds))
                                                           .Cast<ServiceIds>()
                                                           .ToList();
                    HashSet<ServiceIds> unknownServices = new HashSet<ServiceIds>();
                    foreach (string serviceString in ApplicationConfigModel.ApplicationServices.Keys)
                    {
                        // Unparsable keys are logged and skipped. TryParse is case-sensitive by
                        // default, so "autogradingserviceid" is skipped unless it matches a member
                        // name exactly.
                        if (!Enum.TryParse(serviceString, out ServiceIds serviceId))
                        {
                            string warn = $"[{nameof(MainWindow)}, {nameof(ResolveAndInitializeServices)}()] Service could not be parsed, service is missing from workspace. Service ID parsed: {serviceString}.";
                            logger.Logger.Warning(warn);
                            Trace.WriteLine(warn);
                            continue;
                        }

                        // TryParse also accepts numeric strings. For example, a key "42" parses to
                        // (ServiceIds)42, and if no member has that value it is listed as unknown
                        // instead of being started.
                        if (!serviceIdString.Contains(serviceId))
                        {
                            unknownServices.Add(serviceId);
                            continue;
                        }

                        // A defined numeric key such as "3" parses to a member whose ToString is
                        // its name, not "3", so this lookup by name can miss.
                        if (!ApplicationConfigModel.ApplicationServices.TryGetValue(serviceId.ToString(), out ApplicationServiceBaseModel config))
                        {
                            string warn = $"[{nameof(MainWindow)}, {nameof(ResolveAndInitializeServices)}()] Service does not exist in node of service '{serviceId.ToString()}'.\r\nAvailable Services: {string.Join(", ", ApplicationConfigModel.ApplicationServices.Keys.ToArray())}";
                            logger.Logger.Warning(warn);
                            Trace.WriteLine(warn);
                            continue;
                        }

                        bool shouldStart = config.IsEnabled && config.IsRunning;
                        string serviceStatus = shouldStart ? "Enabled" : "-";
                        if (shouldStart)
                        {
                            // The resolved UI is stored on the configuration entry, and
                            // LoadSharedClassesAsync is awaited before the next service is
                            // handled, so services start one at a time in key order.
                            config.ServiceUiRef = SigmaApplicationResolver.SigmaMainResolver.ResolveService(serviceId);
                            try
                            {
                                await config.ServiceUiRef.LoadSharedClassesAsync(this);
                            }
                            catch (Exception ex)
                            {
                                // A failing service is logged and the loop continues; its
                                // ServiceUiRef stays set.
                                Utils.HandleException(ex, false);
                            }
                        }
                        // The name is padded to 50 characters so that the status column lines up
                        // with the table headers.
                        Trace.WriteLine($"  {serviceId,-50} | {serviceStatus}");
                    }

                    if (unknownServices.Count > 0)
                    {
                        Trace.WriteLine($"Unknown Software Modules defined in {ConfigurationFileName}:");
                        Trace.WriteLine("  Service Name                                       | Status");
                        Trace.WriteLine("  ---------------------------------------------------+--------");
                        foreach (ServiceIds service in unknownServices)
                        {
                            Trace.WriteLine($"  {service,-50} | -"); 
                        }
                    }

                    // The module list is rebuilt with the modules started above, and the recipe
                    // engine gets the automation services created above.
                    _ = DeclareAvailableSoftwareModules().ContinueWith(t => Utils.HandleException(t.Exception, false), TaskContinuationOptions.OnlyOnFaulted);
                });
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
            finally
            {
                // The summary prints even after an exception. Its status uses IsRunning alone, so
                // it can differ from the per-service lines written inside the dispatcher call.
                Trace.WriteLine("Software modules:");
                Trace.WriteLine("  Service Name                                       | Status");
                Trace.WriteLine("  ---------------------------------------------------+--------");
                foreach (KeyValuePair<string, ApplicationServiceBaseModel> serviceElement in ApplicationConfigModel.ApplicationServices)
                {
                    string serviceStatus = serviceElement.Value.IsRunning ? "Enabled" : "-";
                    Trace.WriteLine($"  {serviceElement.Key,-50} | {serviceStatus}");
                }
            }
        }

        /// <summary>
        /// Null view models are ignored. The list was registered for cross-thread collection
        /// synchronization in InitializeIoCContainer.
        /// </summary>
        private void AddManualControlViewModel(ViewModelModuleBase viewModel)
        {
            if (viewModel == null)
            {
                return;
            }
            AvailableSoftwareModuleList.Add(viewModel);
        }
    }
}
