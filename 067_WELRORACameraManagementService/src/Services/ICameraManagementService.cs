/*
 * Declares the internal camera management service behind ICameraManagementServiceUi. It has the
 * same members, except that Initialize also receives the container and OpenUEyeCameras names its
 * argument cameraHandleIds. It also extends ISupportsReportConfiguration, so an implementation
 * must provide that interface's members as well.
 */
using System;
using System.Collections.Generic;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.Lights.Common;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.NuGet.SerializationService.ServiceUI;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CameraManagementService.Services
{
    internal interface ICameraManagementService : ISupportsReportConfiguration
    {
        /// <summary>
        /// The container resolves the camera services by their API type and the lights.
        /// </summary>
        void Initialize(GenericContainerBuilder container, ISerializationServiceUi serializer, IMainLoggerInterceptor logger);
        /// <summary>
        /// rescan defaults to true when the caller omits it.
        /// </summary>
        Dictionary<CameraManagementApiType, string[]> GetConnectedCameras(bool rescan = true);
        /// <summary>
        /// Opening uses a camera id plus an API type, while closing is done by handle id instead.
        /// </summary>
        ICameraServiceUi OpenCamera(string cameraId, CameraManagementApiType apiType);
        void CloseCamera(string cameraHandleId);
        void CloseAllCameras();
        void RemoveCamera(string serialNumber);
        IEnumerable<ICameraServiceUi> GetOpenedCameras();
        IEnumerable<string> GetUnavailableCameras();
        void OpenUEyeCameras(string[] cameraHandleIds);
        ICameraServiceUi GetCameraAt(int positionInMachine);
        int GetCameraPosition(string serialNumber);
        void SetCameraPosition(string serialNumber, int position);
        Dictionary<string, int> GetSavedCameraMapping();
        double GetCurrentlyUsedBandwidth();
        double GetBandwidthMax();
        void LoadSettings();
        void SaveSettings();
        /// <summary>
        /// Besides SaveSettings, the camera settings and the light settings each have their own
        /// save member.
        /// </summary>
        void SaveIndividualCameraSettings();
        void SaveIndividualLightSettings();
        void InitializeLights();
        IEnumerable<ILight> GetLightsForCamera(string serialNumber);
        IEnumerable<ILight> GetAllLights();
        /// <summary>
        /// Lights are added per camera serial number and removed by LightType together with the
        /// serial number.
        /// </summary>
        void AddLight(LightSettingsModel lightSettings, string serialNumber);
        void RemoveLight(LightType lightType, string serialNumber);
        string GetLightId(string serialNumber, LightType lightType);
        string GetLightSettingsFolder();
        void AddOnCameraRemovedHandler(EventHandler onCameraRemoved);
        void RemoveOnCameraRemovedHandler(EventHandler onCameraRemoved);
        void AddOnCameraAddedHandler(EventHandler onCameraAdded);
        void RemovesOnCameraAddedHandler(EventHandler onCameraAdded);
    }
}
