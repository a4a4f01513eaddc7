/*
 * Keeps track of cameras reached through several API types and the lights wired to them. It scans
 * for connected devices, opens camera services resolved from the container by API type, and
 * follows uEye USB plug and unplug events. It stores two mappings as JSON under the base
 * directory: camera serial number to machine position, and light id to camera serial number.
 * Initialize must run first, because it creates the shared lists and settings and does the first
 * scan. LoadSettings then replaces the default settings. InitializeLights needs both the loaded
 * mapping and the already opened cameras. The save methods write the management, per-camera, mock
 * and light files.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using WELRORA.CameraManagementService.Models;
using WELRORA.CameraService.GenICam.Peak.ServiceUI;
using WELRORA.CameraService.uEyeIds.ServiceUI;
using WELRORA.Lights.DimmableLight.ServiceUI;
using WELRORA.Lights.DimmableLightDriver.ServiceUI;
using WELRORA.Lights.OnOffLight.ServiceUI;
using WELRORA.Mock.CameraService.ServiceUI;
using WELRORA.NuGet.CameraService.Common;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.GenICam;
using WELRORA.NuGet.Gpio;
using WELRORA.NuGet.I2C;
using WELRORA.NuGet.Lights.Common;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.NuGet.SerializationService.Helper;
using WELRORA.NuGet.SerializationService.ServiceUI;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using peak;
using peak.core;
using uEye;
using uEye.Defines;

#endregion

namespace WELRORA.CameraManagementService.Services
{
    /// <summary>
    /// The single-instance lifetime means every resolver shares the opened-camera list, the removed
    /// list and the settings held by this one object.
    /// </summary>
    [AutomaticallyRegisteredImplementation(Lifetime.SingleInstance)]
    internal class CameraManagementService : ICameraManagementService, ISupportsReportConfiguration
    {
        private const string CameraManagementSettingsFileName = "management.json";
        private const string CamerasSettingsFileName = "settings.json";
        private const string MockCamerasSettingsFileName = "mockSpecificSettings.json";
        /// <summary>
        /// Prefix for ids built by GetLightId, for example "Light" + "SN1" + "Dome" gives
        /// "LightSN1Dome".
        /// </summary>
        private const string LightIdPrefix = "Light";

        /// <summary>
        /// I2C address given to the LED driver when the camera is a peak camera; every other camera
        /// type gets LedDriverDeviceAddress.
        /// </summary>
        private const int LedDriverDeviceAddressPeak = 0x62;
        private const int LedDriverDeviceAddress = 0xc4;

        /// <summary>
        /// Holds management.json directly, plus one subfolder per camera serial number for that
        /// camera's own settings files.
        /// </summary>
        private readonly string _camerasFolderName = Path.Combine(Utils.BaseDir, "Cameras");
        /// <summary>
        /// Holds one &lt;lightId&gt;.json file per light.
        /// </summary>
        private readonly string _lightSettingsFolder = Path.Combine(Utils.BaseDir, "Lights");

        private GenericContainerBuilder _container;

        /// <summary>
        /// Device ids per API type: uEye DeviceID strings and peak device keys. A type has no entry
        /// when its scan failed, or, for uEye in GetConnectedCameras, when no camera was found.
        /// </summary>
        private Dictionary<CameraManagementApiType, string[]> _connectedCameras;
        /// <summary>
        /// Returned by GetBandwidthMax so callers can compare it with GetCurrentlyUsedBandwidth;
        /// nothing in this class enforces it.
        /// </summary>
        private const double BandwidthMax = 600;

        private IMainLoggerInterceptor _logger;
        private ISerializationServiceUi _serializer;

        private List<ICameraServiceUi> _openedCameras;
        /// <summary>
        /// Serial numbers dropped by RemoveCamera; they are hidden from GetUnavailableCameras and
        /// their folders are deleted by SaveIndividualCameraSettings.
        /// </summary>
        private List<string> _removedCameras;
        private List<ILight> _connectedLights;
        /// <summary>
        /// CameraMapping maps serial number to position; LightMapping maps light id to a serial
        /// number (older entries may hold a position, see InitializeLights).
        /// </summary>
        private CameraManagementSettings _settings;

        #region EventHandlers

        /// <summary>
        /// Raised through OnCameraRemoved and OnCameraAdded; callers subscribe only through the
        /// Add/Remove handler methods.
        /// </summary>
        private event EventHandler OnCameraRemovedHandler;
        private event EventHandler OnCameraAddedHandler;

        #endregion

        #region Lifecycle methods

        /// <summary>
        /// Must be called before any other member, since every list and the settings object are
        /// created here; a second call discards all tracked cameras and lights.
        /// </summary>
        public void Initialize(GenericContainerBuilder container, ISerializationServiceUi serializer, IMainLoggerInterceptor logger)
        {
            _container = container;
            _serializer = serializer;
            _logger = logger;

            // JSON is used for every file this class reads or writes through the serializer.
            _serializer.Initialize(SerializationType.Json);

            _openedCameras = new List<ICameraServiceUi>();
            _connectedLights = new List<ILight>();
            _settings = new CameraManagementSettings();
            _connectedCameras = new Dictionary<CameraManagementApiType, string[]>();
            _removedCameras = new List<string>();

            // A peak library failure is logged and handled so the uEye scan at the end of this
            // method still runs.
            try
            {
                // Initialize IDS peak lib
                Library.Initialize();

                var peak_version = Library.Version();
                System.Diagnostics.Trace.WriteLine($"Peak version: {peak_version}");

                DeviceManager deviceManager = DeviceManager.Instance();

                // These peak callbacks only write traces; they do not change _connectedCameras or
                // the opened list.
                deviceManager.DeviceFoundEvent += (sender, foundDevice) =>
                {
                    System.Diagnostics.Trace.WriteLine($"peak log: Found-Device-Callback: Key={foundDevice.Key()}");
                };

                deviceManager.DeviceLostEvent += (sender, deviceKey) =>
                {
                    System.Diagnostics.Trace.WriteLine($"peak log: Lost-Device-Callback: Key={deviceKey}");
                };

                deviceManager.DeviceDisconnectedEvent += (sender, disconnectedDevice) =>
                {
                    System.Diagnostics.Trace.WriteLine($"peak log: Disconnected-Device-Callback: Key={disconnectedDevice.Key()}" +
                                                       $"\r\n  name={disconnectedDevice.DisplayName()}");
                };

                deviceManager.DeviceReconnectedEvent += (sender, reconnectedDevice, reconnectInformation) =>
                {
                    System.Diagnostics.Trace.WriteLine($"peak log: Reconnected-Device-Callback:" +
                                                       $"\r\n  Key={reconnectedDevice.Key()}" +
                                                       $"\r\n  ReconnectSuccessful: {reconnectInformation.IsSuccessful()}" +
                                                       $"\r\n  RemoteDeviceAcquisitionRunning: {reconnectInformation.IsRemoteDeviceAcquisitionRunning()}" +
                                                       $"\r\n  RemoteDeviceConfigurationRestored: {reconnectInformation.IsRemoteDeviceConfigurationRestored()}");
                };

                deviceManager.DeviceListChangedEvent += sender =>
                {
                    System.Diagnostics.Trace.WriteLine($"peak log: Device-List-Changed-Callback");
                };

                // Refreshes the device list so that DeviceManager.Devices() in GetConnectedCameras
                // has devices to return.
                deviceManager.Update();
            }
            catch (Exception e)
            {
                _logger.Logger.Error(e.Message + " Probably IDS Peak is not installed.");
                e.HandleExpectedException();
            }

            // Fills _connectedCameras so OpenUEyeCameras and callers have an initial list.
            GetConnectedCameras();
        }

        public void AddOnCameraRemovedHandler(EventHandler onCameraRemoved)
        {
            OnCameraRemovedHandler += onCameraRemoved;
        }

        public void RemoveOnCameraRemovedHandler(EventHandler onCameraRemoved)
        {
            OnCameraRemovedHandler -= onCameraRemoved;
        }

        public void AddOnCameraAddedHandler(EventHandler onCameraAdded)
        {
            OnCameraAddedHandler += onCameraAdded;
        }

        public void RemovesOnCameraAddedHandler(EventHandler onCameraAdded)
        {
            OnCameraAddedHandler -= onCameraAdded;
        }

        public IEnumerable<ICameraServiceUi> GetOpenedCameras() => _openedCameras;

        /// <summary>
        /// Yields mapped serial numbers that are neither opened nor removed; for example mapping
        /// {A:1, B:2, C:3}, opened A and removed C gives only B. The key list is a snapshot, but
        /// the mapping is read when the result is enumerated.
        /// </summary>
        public IEnumerable<string> GetUnavailableCameras()
        {
            var openedKeys = _openedCameras.Select(c => c.GetSerialNumber()).Concat(_removedCameras).ToList();
            return _settings.CameraMapping.Select(m => m.Key).Where(k => !openedKeys.Contains(k));
        }

        /// <summary>
        /// An already opened camera with the same id is returned as is, so no second service is
        /// created and no added event is raised. If OpenCamera throws, the service is not added to
        /// the list.
        /// </summary>
        public ICameraServiceUi OpenCamera(string cameraId, CameraManagementApiType apiType)
        {
            if (_openedCameras.Any(c => c.GetCameraId() == cameraId))
            {
                return _openedCameras.First(c => c.GetCameraId() == cameraId);
            }
            
            // The API type is the container key, so each type needs its own keyed ICameraServiceUi
            // registration.
            var cameraServiceUi = _container.ResolveKeyed<ICameraServiceUi>(apiType);
            cameraServiceUi.Initialize(_logger);
            cameraServiceUi.OpenCamera(cameraId);
            _openedCameras.Add(cameraServiceUi);
            OnCameraAdded();

            return cameraServiceUi;
        }

        /// <summary>
        /// Matches on the handle id, not the camera id used by OpenCamera; an unknown handle id
        /// closes nothing and raises no event.
        /// </summary>
        public void CloseCamera(string cameraHandleId)
        {
            ICameraServiceUi cameraServiceUiToClose = null;
            foreach (var camera in _openedCameras)
            {
                if (camera.GetCameraHandleId() == cameraHandleId)
                {
                    cameraServiceUiToClose = camera;
                    cameraServiceUiToClose.CloseCamera();
                    break;
                }
            }

            if (cameraServiceUiToClose != null)
            {
                _openedCameras.Remove(cameraServiceUiToClose);
                OnCameraRemoved();
            }
        }

        /// <summary>
        /// Unlike CloseCamera, this raises no removed event.
        /// </summary>
        public void CloseAllCameras()
        {
            foreach (var camera in _openedCameras)
            {
                camera.CloseCamera();
            }

            _openedCameras.Clear();
        }

        /// <summary>
        /// With rescan false, the cached result is returned. The same dictionary instance is
        /// returned either way, so callers see later updates.
        /// </summary>
        public Dictionary<CameraManagementApiType, string[]> GetConnectedCameras(bool rescan = true)
        {
            if (rescan)
            {
                // Clearing first means an API type that no longer finds devices loses its entry.
                _connectedCameras.Clear();
                // Retrieve all connected cameras - IDS uEye cameras
                try
                {
                    // Besides listing cameras, this subscribes the USB plug and unplug handlers.
                    uEye.Info.Camera.GetCameraList(out var cameraList);
                    uEye.Info.Camera.EventDeviceRemovedUSB += OnDeviceRemovedUsb;
                    uEye.Info.Camera.EventNewDeviceUSB += OnDeviceAddedUsb;
                    if (cameraList.Length > 0)
                    {
                        _connectedCameras[CameraManagementApiType.IdsUEye] = cameraList.Select(c => c.DeviceID.ToString()).ToArray();
                    }
                }
                catch (Exception e)
                {
                    _logger.Logger.Error(e.Message + " Probably IDS Software Suite is not installed.");
                    e.HandleExpectedException();
                }
                
                // Retrieve all connected cameras - IDS peak cameras
                try
                {
                    // Peak device keys are split on '|'. Keys whose third field names the uEye
                    // interface are excluded, so uEye cameras already listed above are not added
                    // twice. A key with fewer than three fields throws, and the peak entry is then
                    // left unset for this scan.
                    var deviceKeys = DeviceManager.Instance().Devices().Select(device => device.Key());
                    _connectedCameras[CameraManagementApiType.IdsPeak] = deviceKeys
                        .Where(k => k.Split(new[] { '|' })[2] != "IDS uEye Interface").ToArray();
                }
                catch (Exception e)
                {
                    _logger.Logger.Error(e.Message + " Probably IDS Peak is not installed.");
                    e.HandleExpectedException();
                }
            }

            return _connectedCameras;
        }

        /// <summary>
        /// Acts only when the serial number was mapped. It records the removal, drops its coaxial
        /// and dome lights and closes its open camera. It raises no event and does not save the
        /// settings.
        /// </summary>
        public void RemoveCamera(string serialNumber)
        {
            if (_settings.CameraMapping.Remove(serialNumber))
            {
                _removedCameras.Add(serialNumber);
                RemoveLight(LightType.Coaxial, serialNumber);
                RemoveLight(LightType.Dome, serialNumber);
                
                var cameraUi = _openedCameras.FirstOrDefault(c => c.GetSerialNumber().Equals(serialNumber));
                if (cameraUi != null)
                {
                    cameraUi.CloseCamera();
                    _openedCameras.Remove(cameraUi);
                }
            }
        }

        /// <summary>
        /// Sums the Bandwidth parameter of streaming cameras only; for example two streaming
        /// cameras at 200 and 150 give 350.
        /// </summary>
        public double GetCurrentlyUsedBandwidth() => _openedCameras.Where(c => c.IsStreaming())
            .Sum(c => c.GetParameter(GenICamParameterId.Bandwidth).GetSpecific<double>().Value);

        public double GetBandwidthMax() => BandwidthMax;

        #endregion

        #region Private helper methods

        /// <summary>
        /// Opens each newly appeared uEye id, and each of those opens raises its own added event;
        /// one more added event follows even when nothing was added.
        /// </summary>
        private void OnDeviceAddedUsb(object sender, EventArgs e)
        {
            UpdateConnectedCameras(out _, out var addedCameras);
            if (addedCameras.ContainsKey(CameraManagementApiType.IdsUEye))
            {
                OpenUEyeCameras(addedCameras[CameraManagementApiType.IdsUEye]);
            }
            OnCameraAdded();
        }

        /// <summary>
        /// uEye device ids are compared with handle ids, so an opened camera is closed only when
        /// its handle id equals the vanished device id. A single removed event is raised
        /// afterwards.
        /// </summary>
        private void OnDeviceRemovedUsb(object sender, EventArgs e)
        {
            UpdateConnectedCameras(out var removedCameras, out _);
            if (removedCameras.ContainsKey(CameraManagementApiType.IdsUEye))
            {
                var removedCameraIds = removedCameras[CameraManagementApiType.IdsUEye];
                for (int i = 0; i < removedCameraIds.Length; i++)
                {
                    var cameraId = removedCameraIds[i];
                    var cameraUi = _openedCameras.FirstOrDefault(c => c.GetCameraHandleId().Equals(cameraId));
                    if (cameraUi != null)
                    {
                        cameraUi.CloseCamera();
                        _openedCameras.Remove(cameraUi);
                    }
                }
            }
            OnCameraRemoved();
        }
        
        private void OnCameraRemoved() => OnCameraRemovedHandler?.Invoke(this, EventArgs.Empty);
        private void OnCameraAdded() => OnCameraAddedHandler?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Diffs the uEye list against the previous scan; for example old [1,2] and new [2,3] give
        /// removed [1] and added [3]. On an exception both outputs stay empty because they are
        /// created before the try, so callers' ContainsKey checks fail.
        /// </summary>
        private void UpdateConnectedCameras(out Dictionary<CameraManagementApiType, string[]> removedCameras, out Dictionary<CameraManagementApiType, string[]> addedCameras)
        {
            addedCameras = new Dictionary<CameraManagementApiType, string[]>();
            removedCameras = new Dictionary<CameraManagementApiType, string[]>();
            try
            {
                // The copy keeps the previous uEye array, because the next lines overwrite that
                // entry in the field.
                var oldConnectedCameras = new Dictionary<CameraManagementApiType, string[]>(_connectedCameras);
                var oldUEyeCameras = oldConnectedCameras.TryGetValue(CameraManagementApiType.IdsUEye, out var oldIds)
                    ? oldIds
                    : new string[0];
                uEye.Info.Camera.GetCameraList(out var cameraList);
                _connectedCameras[CameraManagementApiType.IdsUEye] = cameraList.Select(c => c.DeviceID.ToString()).ToArray();
                var removed =
                    oldUEyeCameras.Where(c => !_connectedCameras[CameraManagementApiType.IdsUEye].Contains(c))
                        .ToArray();
                var added =
                    _connectedCameras[CameraManagementApiType.IdsUEye].Where(c => !oldUEyeCameras.Contains(c))
                        .ToArray();

                removedCameras = new Dictionary<CameraManagementApiType, string[]>
                {
                    { CameraManagementApiType.IdsUEye, removed }
                };
                addedCameras = new Dictionary<CameraManagementApiType, string[]>
                {
                    { CameraManagementApiType.IdsUEye, added }
                };
            }
            catch (Exception e)
            {
                _logger.Logger.Error(e.Message + " Probably IDS Software Suite is not installed.");
                e.HandleException();
            }
        }

        /// <summary>
        /// Several serial numbers may share a position; the first opened camera whose serial number
        /// is mapped there is returned, or null if none is opened.
        /// </summary>
        public ICameraServiceUi GetCameraAt(int positionInMachine)
        {
            if (_settings?.CameraMapping == null)
            {
                return null;
            }

            if (!_settings.CameraMapping.ContainsValue(positionInMachine))
            {
                return null;
            }

            var serialNumbers = _settings
                .CameraMapping
                .Where(pair => pair.Value.Equals(positionInMachine))
                .Select(m => m.Key);
            
            return _openedCameras
                .FirstOrDefault(c => serialNumbers.Contains(c.GetSerialNumber()));
        }

        /// <summary>
        /// Returns the live mapping, so changes made by callers change the settings that
        /// SaveSettings writes.
        /// </summary>
        public Dictionary<string, int> GetSavedCameraMapping()
        {
            return _settings?.CameraMapping ?? new Dictionary<string, int>();
        }

        /// <summary>
        /// Returns -1 for an empty serial number, a missing mapping or an unmapped serial number.
        /// </summary>
        public int GetCameraPosition(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                return -1;
            }
            
            if (_settings?.CameraMapping == null)
            {
                return -1;
            }

            if (!_settings.CameraMapping.ContainsKey(serialNumber))
            {
                return -1;
            }

            return _settings.CameraMapping[serialNumber];
        }

        /// <summary>
        /// Adds or overwrites the position and saves management.json at once.
        /// </summary>
        public void SetCameraPosition(string serialNumber, int position)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                return;
            }
            _settings.CameraMapping[serialNumber] = position;
            SaveSettings();
        }

        /// <summary>
        /// The folder is created only when the file does not exist yet; with null settings, nothing
        /// is written.
        /// </summary>
        public void SaveSettings()
        {
            // Save CameraManagementSettings file
            var settingsFile = Path.Combine(_camerasFolderName, CameraManagementSettingsFileName);
            // Create directory and file if it does not exist
            if (!File.Exists(settingsFile))
            {
                var directoryName = Path.GetDirectoryName(settingsFile);
                if(!string.IsNullOrEmpty(directoryName))
                    Directory.CreateDirectory(directoryName);
            }
            if (_settings == null)
            {
                return;
            }
            _serializer.Serialize(settingsFile, _settings);
        }

        /// <summary>
        /// Writes Cameras/&lt;serial&gt;/settings.json for each opened camera, then recursively
        /// deletes the folder of every serial number in the removed list.
        /// </summary>
        public void SaveIndividualCameraSettings()
        {
            // Save the settings file of each opened camera
            foreach (var camera in _openedCameras)
            {
                var cameraSettingsDirectory = Path.Combine(_camerasFolderName, camera.GetSerialNumber());
                var settingsFile = Path.Combine(cameraSettingsDirectory, CamerasSettingsFileName);
                // Create directory and file if it does not exist
                if (!Directory.Exists(cameraSettingsDirectory))
                {
                    Directory.CreateDirectory(cameraSettingsDirectory);
                }

                camera.SaveSettings(settingsFile);

                // Save mock camera specific settings seperately to enable the user to make changes without restarting
                if (camera is IMockCameraServiceUi mockCamera)
                {
                    SaveMockCameraSettings(mockCamera);
                }
            }

            foreach (var cameraIdToRemove in _removedCameras)
            {
                var cameraFolderToDelete = Path.Combine(_camerasFolderName, cameraIdToRemove);
                if (Directory.Exists(cameraFolderToDelete))
                {
                    Directory.Delete(cameraFolderToDelete, true);
                }
            }
        }

        private void SaveMockCameraSettings(IMockCameraServiceUi mockCamera)
        {
            var cameraSettingsDirectory = Path.Combine(_camerasFolderName, mockCamera.GetSerialNumber());
            var settingsFile = Path.Combine(cameraSettingsDirectory, MockCamerasSettingsFileName);
            // Create directory and file if it does not exist
            if (!Directory.Exists(cameraSettingsDirectory))
            {
                Directory.CreateDirectory(cameraSettingsDirectory);
            }

            mockCamera.SaveMockSpecificSettings(settingsFile);
        }

        /// <summary>
        /// Each file name comes from the light's current id, so it matches the names
        /// InitializeLights reads.
        /// </summary>
        public void SaveIndividualLightSettings()
        {
            foreach (var light in _connectedLights)
            {
                var lightFilePath = Path.Combine(_lightSettingsFolder, light.GetId() + ".json");
                light.SaveSettings(lightFilePath);
            }
        }

        /// <summary>
        /// A file that deserializes to null leaves the current settings in place. A missing file is
        /// created from the current settings, which are defaults unless set earlier.
        /// </summary>
        public void LoadSettings()
        {
            // Load CameraManagementSettings file
            var settingsFile = Path.Combine(_camerasFolderName, CameraManagementSettingsFileName);
            if (File.Exists(settingsFile))
            {
                var settings = _serializer.Deserialize<CameraManagementSettings>(settingsFile);
                if (settings == null)
                {
                    return;
                }
                _settings = settings;
            }
            else
            {
                SaveSettings();
            }
        }

        /// <summary>
        /// Call after LoadSettings and after opening cameras: lights are created only for cameras
        /// in _openedCameras. The first pass moves light entries keyed by position to serial
        /// numbers; the second pass builds the lights.
        /// </summary>
        public void InitializeLights()
        {
            // Create Light folder if not existing
            if (!Directory.Exists(_lightSettingsFolder))
            {
                Directory.CreateDirectory(_lightSettingsFolder);
            }

            if (_settings?.LightMapping == null || _settings?.CameraMapping == null)
            {
                return;
            }

            // A snapshot array, because the loop adds and removes LightMapping entries.
            var lightMappings = _settings.LightMapping.ToArray();

            // Rename lightId if camera serial number was switched
            for (var i = 0; i < lightMappings.Length; i++)
            {
                var lightMapping = lightMappings[i];
                // True when the light's mapped value equals some camera position written as text,
                // meaning the entry refers to a position rather than a serial number.
                var lightPositionchanged = !_settings.CameraMapping.All(pair => pair.Value.ToString() != lightMapping.Value);
                if (!lightPositionchanged)
                {
                    continue;
                }

                // Get the available mapping
                var camMapping = _settings.CameraMapping.First(pair => pair.Value.ToString() == lightMapping.Value);
                var cameraSerialNumber = camMapping.Key;
                var camPosition = camMapping.Value.ToString();

                // Update the lightId
                var oldLightId = lightMapping.Key;
                // Example: entry "Light2Dome" -> "2" with camera "SN1" at position 2 becomes
                // "LightSN1Dome" -> "SN1". Replace changes every occurrence of the position text
                // in the id.
                var newLightId = oldLightId.Replace(camPosition, cameraSerialNumber);

                // Update lightSetting file
                var oldLightFile = Path.Combine(_lightSettingsFolder, oldLightId + ".json");
                // Without the old file, the mapping entry is left unchanged.
                if (File.Exists(oldLightFile))
                {
                    var lightSettings = _serializer.Deserialize<LightSettingsModel>(oldLightFile);
                    
                    lightSettings.Id = newLightId;

                    var newLightFile = Path.Combine(_lightSettingsFolder, newLightId + ".json");
                    _serializer.Serialize(newLightFile, lightSettings);
                    File.Delete(oldLightFile);
                    
                    // update light mapping
                    _settings.LightMapping[newLightId] = cameraSerialNumber;
                    _settings.LightMapping.Remove(lightMapping.Key);
                }
            }
            // Saves the migrated mapping before the lights are loaded.
            SaveSettings();
            
            // Load and initialize Lights
            foreach (var lightMapping in _settings.LightMapping)
            {
                // Check if associated camera is connected as well
                var cameraAvailable = _settings.CameraMapping.All(pair => pair.Key != lightMapping.Value);
                if (cameraAvailable)
                {
                    continue;
                }

                var cameraSerialNumber = lightMapping.Value;
                // Lights are created only for cameras that are opened, because the
                // Initialize*Light methods need the camera's I2C or GPIO access.
                var camera = _openedCameras.Any(c => c.GetSerialNumber()?.Equals(cameraSerialNumber) ?? false);
                if (!camera)
                {
                    continue;
                }

                var lightFilePath = Path.Combine(_lightSettingsFolder, lightMapping.Key + ".json");
                if (File.Exists(lightFilePath))
                {
                    var lightSettings = _serializer.Deserialize<LightSettingsModel>(lightFilePath);
                    if (lightSettings == null)
                    {
                        continue;
                    }

                    // HasDimmer picks the I2C dimmable path over the GPIO on/off path.
                    if (lightSettings.HasDimmer)
                    {
                        InitializeDimmableLight(lightMapping.Value, lightSettings);
                    }
                    else
                    {
                        InitializeOnOffLight(lightMapping.Value, lightSettings);
                    }
                }
            }
        }

        /// <summary>
        /// Requires an opened camera with this serial number, since First throws otherwise. When
        /// the camera has no I2C service, no light is created or added.
        /// </summary>
        private void InitializeDimmableLight(string serialNumber, LightSettingsModel lightSettings)
        {
            var camera = _openedCameras.First(c => c.GetSerialNumber() == serialNumber);
            var i2CService = camera?.GetI2CService();
            if (i2CService == null)
            {
                return;
            }

            var ledDriverServiceUi = _container.Resolve<II2CLedDriverServiceUi>();
            var driverAddress = camera is IGenICamPeakCameraServiceUi
                ? LedDriverDeviceAddressPeak
                : LedDriverDeviceAddress;
            // Each dimmable light gets its own driver instance bound to the camera's I2C service.
            ledDriverServiceUi.Initialize(driverAddress, i2CService);

            var dimmableLight = _container.Resolve<II2CDimmableLightServiceUi>();
            dimmableLight.Initialize(lightSettings.Id, lightSettings.LightType, ledDriverServiceUi);
            // Calibration values are set and calibration enabled before any brightness is applied.
            dimmableLight.GetDimmer().SetBrightnessCalibrationFactor(lightSettings.CurrentBrightnessCalibrationFactor);
            dimmableLight.GetDimmer().SetCalibrationTargetLightIntensity(lightSettings.CalibrationTargetLightIntensity);
            dimmableLight.GetDimmer().EnableCalibration();
            // For a light stored as on, the stored brightness is set before TurnOn.
            if (lightSettings.IsOn)
            {
                dimmableLight.GetDimmer().Dim(lightSettings.CurrentDimmerBrightnessFactor);
                dimmableLight.TurnOn();
            }
            else
            {
                dimmableLight.TurnOff();
            }

            _connectedLights.Add(dimmableLight);
        }

        /// <summary>
        /// Requires an opened camera with this serial number. The light is resolved before the GPIO
        /// check, and a camera without a GPIO handler leaves it unused.
        /// </summary>
        private void InitializeOnOffLight(string serialNumber, LightSettingsModel lightSettings)
        {
            var camera = _openedCameras.First(c => c.GetSerialNumber() == serialNumber);
            var onOffLight = _container.Resolve<IOnOffLightServiceUi>();
            var gpioHandler = camera?.GetGpioHandler();
            if (gpioHandler == null)
            {
                return;
            }

            onOffLight.Initialize(lightSettings.Id, lightSettings.LightType, gpioHandler);
            if (lightSettings.IsOn)
            {
                onOffLight.TurnOn();
            }
            else
            {
                onOffLight.TurnOff();
            }

            _connectedLights.Add(onOffLight);
        }

        /// <summary>
        /// Enumeration indexes LightMapping by each connected light's id, so every connected
        /// light's id must be a key there or KeyNotFoundException is thrown.
        /// </summary>
        public IEnumerable<ILight> GetLightsForCamera(string serialNumber)
        {
            if (_settings?.LightMapping == null)
            {
                return Array.Empty<ILight>();
            }

            if (!_settings.LightMapping.ContainsValue(serialNumber))
            {
                return Array.Empty<ILight>();
            }

            return _connectedLights
                .Where(l => _settings.LightMapping[l.GetId()].Equals(serialNumber));
        }

        public IEnumerable<ILight> GetAllLights() => _connectedLights;

        /// <summary>
        /// The id is rebuilt from serial number and type, replacing the model's id. The mapping
        /// entry is written even when no light was created, and the settings are not saved here.
        /// </summary>
        public void AddLight(LightSettingsModel lightSettings, string serialNumber)
        {
            lightSettings.Id = GetLightId(serialNumber, lightSettings.LightType);
            if (lightSettings.HasDimmer)
            {
                InitializeDimmableLight(serialNumber, lightSettings);
            }
            else
            {
                InitializeOnOffLight(serialNumber, lightSettings);
            }

            _settings.LightMapping[lightSettings.Id] = serialNumber;
        }

        /// <summary>
        /// Removes only the first connected light of the given type mapped to this serial number.
        /// Its settings file stays on disk, and the light is not switched off here.
        /// </summary>
        public void RemoveLight(LightType lightType, string serialNumber)
        {
            if (_settings?.LightMapping == null)
            {
                return;
            }

            if (!_settings.LightMapping.ContainsValue(serialNumber))
            {
                return;
            }

            // Get lightIds of associated lights
            var idsAtStagePosition = _settings.LightMapping
                .Where(pair => pair.Value.Equals(serialNumber))
                .Select(pair => pair.Key);

            var lightToRemove = _connectedLights.FirstOrDefault(light =>
                light.GetLightType().Equals(lightType) && idsAtStagePosition.Contains(light.GetId()));

            if (lightToRemove != null)
            {
                _settings.LightMapping.Remove(lightToRemove.GetId());
                _connectedLights.Remove(lightToRemove);
            }
        }

        /// <summary>
        /// Only ids found in the current uEye connection list are opened; without any uEye entry
        /// nothing is opened.
        /// </summary>
        public void OpenUEyeCameras(string[] cameraHandleIds)
        {
            if (!_connectedCameras.ContainsKey(CameraManagementApiType.IdsUEye))
            {
                return;
            }

            foreach (var cameraHandleId in cameraHandleIds)
            {
                if(_connectedCameras[CameraManagementApiType.IdsUEye].Contains(cameraHandleId))
                    OpenCamera(cameraHandleId, CameraManagementApiType.IdsUEye);
            }
        }

        /// <summary>
        /// LightType contributes its enum name, for example ("SN1", Coaxial) gives
        /// "LightSN1Coaxial".
        /// </summary>
        public string GetLightId(string serialNumber, LightType lightType)
        {
            return $"{LightIdPrefix}{serialNumber}{lightType}";
        }

        public string GetLightSettingsFolder()
        {
            return _lightSettingsFolder;
        }
        
        #endregion

        #region Report settings information synergy

        /// <summary>
        /// Writes one Cameras element with a Camera child per opened camera; SoftwareVersion is
        /// written only when DeviceVersion can be read.
        /// </summary>
        public void ReportConfiguration(XmlWriter writer)
        {
            writer.WriteStartElement("Cameras");
            foreach (var camera in _openedCameras)
            {
                writer.WriteStartElement("Camera");
                writer.WriteElementString("Name", camera.GetModelName());
                writer.WriteElementString("SerialNumber", camera.GetSerialNumber());
                if (camera.GetParameterValue(GenICamParameterId.DeviceVersion, out string softwareVersion))
                {
                    writer.WriteElementString("SoftwareVersion", softwareVersion);
                }

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }
        #endregion
    }
}
