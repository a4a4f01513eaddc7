/*
 * Exposes camera management to UI callers by forwarding each call to a camera management service
 * that is obtained from a dependency container. Initialize builds that container, resolves the
 * service and hands it the container, serializer and logger. It has to run before any other
 * member, because the shared _cameraManagementService field stays null until then. Every other
 * method is a one-line pass-through with no checks, caching or translation, so argument rules,
 * exceptions and events come straight from the resolved service.
 */
using System;
using System.Collections.Generic;
using WELRORA.CameraManagementService.Bootstrapper;
using WELRORA.CameraManagementService.Models;
using WELRORA.CameraManagementService.Services;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.Lights.Common;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.NuGet.SerializationService.ServiceUI;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CameraManagementService.ServiceUI
{
    public class WelroraCameraManagementServiceUi : ICameraManagementServiceUi, ISupportsReportConfiguration
    {
        #region Public Functions and Methods
        /// <summary>
        /// Call this once before anything else. The builder is built before Resolve is called on
        /// it, and the same builder is then passed to the resolved service along with the
        /// serializer and logger.
        /// </summary>
        public void Initialize(ISerializationServiceUi serializer, IMainLoggerInterceptor logger)
        {
            var containerBuilder = new CameraManagementServiceContainer().Bootstrap();
            containerBuilder.Build();
            _cameraManagementService = containerBuilder.Resolve<ICameraManagementService>();
            _cameraManagementService.Initialize(containerBuilder, serializer, logger);
        }

        /// <summary>
        /// When rescan is left at its default of true, that flag is passed on unchanged. The result
        /// maps each API type to an array of camera id strings.
        /// </summary>
        public Dictionary<CameraManagementApiType, string[]> GetConnectedCameras(bool rescan = true)
        {
            return _cameraManagementService.GetConnectedCameras(rescan);

        }

        public void RemoveCamera(string serialNumber)
        {
            _cameraManagementService.RemoveCamera(serialNumber);
        }

        /// <summary>
        /// Opening needs both a camera id and an API type, because ids are grouped per API type in
        /// GetConnectedCameras.
        /// </summary>
        public ICameraServiceUi OpenCamera(string cameraId, CameraManagementApiType apiType)
        {
            return _cameraManagementService.OpenCamera(cameraId, apiType);
        }

        public IEnumerable<string> GetUnavailableCameras()
        {
            return _cameraManagementService.GetUnavailableCameras();
        }

        /// <summary>
        /// Closing is keyed by a handle id string rather than the camera id and API type pair that
        /// OpenCamera takes.
        /// </summary>
        public void CloseCamera(string cameraHandleId)
        {
            _cameraManagementService.CloseCamera(cameraHandleId);

        }

        public IEnumerable<ICameraServiceUi> GetOpenedCameras()
        {
            return _cameraManagementService.GetOpenedCameras();
        }

        public void CloseAllCameras()
        {
            _cameraManagementService.CloseAllCameras();
        }

        /// <summary>
        /// Looks a camera up by its machine position. GetCameraPosition, SetCameraPosition and
        /// GetSavedCameraMapping also relate serial numbers to int positions.
        /// </summary>
        public ICameraServiceUi GetCameraAt(int positionInMachine)
        {
            return _cameraManagementService.GetCameraAt(positionInMachine);
        }

        /// <summary>
        /// Both bandwidth figures are returned as doubles exactly as the service reports them, with
        /// no conversion here.
        /// </summary>
        public double GetCurrentlyUsedBandwidth()
        {
            return _cameraManagementService.GetCurrentlyUsedBandwidth();
        }

        public double GetBandwidthMax()
        {
            return _cameraManagementService.GetBandwidthMax();
        }

        /// <summary>
        /// This class holds no settings of its own, so loading and saving happen entirely inside
        /// the service.
        /// </summary>
        public void LoadSettings()
        {
            _cameraManagementService.LoadSettings();
        }

        public void SaveSettings()
        {
            _cameraManagementService.SaveSettings();
        }

        /// <summary>
        /// Camera and light settings are saved through separate calls, apart from SaveSettings.
        /// </summary>
        public void SaveIndividualCameraSettings()
        {
            _cameraManagementService.SaveIndividualCameraSettings();
        }

        public void SaveIndividualLightSettings()
        {
            _cameraManagementService.SaveIndividualLightSettings();
        }

        public void InitializeLights()
        {
            _cameraManagementService.InitializeLights();
        }

        /// <summary>
        /// Lights are keyed by camera serial number, the same key used by AddLight, RemoveLight and
        /// GetLightId.
        /// </summary>
        public IEnumerable<ILight> GetLightsForCamera(string serialNumber)
        {
            return _cameraManagementService.GetLightsForCamera(serialNumber);
        }

        public IEnumerable<ILight> GetAllLights()
        {
            return _cameraManagementService.GetAllLights();
        }

        public int GetCameraPosition(string serialNumber)
        {
            return _cameraManagementService.GetCameraPosition(serialNumber);
        }


        public void SetCameraPosition(string serialNumber, int position)
        {
            _cameraManagementService.SetCameraPosition(serialNumber, position);
        }

        public Dictionary<string, int> GetSavedCameraMapping()
        {
            return _cameraManagementService.GetSavedCameraMapping();
        }

        public void AddLight(LightSettingsModel lightSettings, string serialNumber)
        {
            _cameraManagementService.AddLight(lightSettings, serialNumber);
        }

        public void RemoveLight(LightType lightType, string serialNumber)
        {
            _cameraManagementService.RemoveLight(lightType, serialNumber);
        }

        /// <summary>
        /// The handler is registered on the service itself, not on this class.
        /// </summary>
        public void AddOnCameraRemovedHandler(EventHandler onCameraRemoved)
        {
            _cameraManagementService.AddOnCameraRemovedHandler(onCameraRemoved);
        }

        public void RemoveOnCameraRemovedHandler(EventHandler onCameraRemoved)
        {
            _cameraManagementService.RemoveOnCameraRemovedHandler(onCameraRemoved);
        }

        public void AddOnCameraAddedHandler(EventHandler onCameraAdded)
        {
            _cameraManagementService.AddOnCameraAddedHandler(onCameraAdded);
        }

        /// <summary>
        /// The method name is kept exactly as the service declares it.
        /// </summary>
        public void RemovesOnCameraAddedHandler(EventHandler onCameraAdded)
        {
            _cameraManagementService.RemovesOnCameraAddedHandler(onCameraAdded);
        }

        public void OpenUEyeCameras(string[] cameraIds)
        {
            _cameraManagementService.OpenUEyeCameras(cameraIds);
        }

        public string GetLightId(string serialNumber, LightType lightType)
        {
            return _cameraManagementService.GetLightId(serialNumber, lightType);
        }

        public string GetLightSettingsFolder()
        {
            return _cameraManagementService.GetLightSettingsFolder();
        }

        /// <summary>
        /// Satisfies ISupportsReportConfiguration. The writer is handed over unchanged, and this
        /// method writes no elements of its own.
        /// </summary>
        public void ReportConfiguration(System.Xml.XmlWriter writer)
        {
            _cameraManagementService.ReportConfiguration(writer);
        }
        #endregion

        #region Private Fields
        /// <summary>
        /// Set only by Initialize. Every other public method dereferences it without a null check,
        /// so calling them before Initialize throws NullReferenceException.
        /// </summary>
        private ICameraManagementService _cameraManagementService;
        #endregion
    }

}
