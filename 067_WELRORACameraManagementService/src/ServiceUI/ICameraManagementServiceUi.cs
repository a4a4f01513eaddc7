/*
 * Declares the camera management operations that the rest of the program uses. They cover
 * discovering cameras per API type, opening and closing them, mapping serial numbers to machine
 * positions, reporting bandwidth, loading and saving settings, managing each camera's lights, and
 * subscribing to camera added and removed events.
 */
using System;
using System.Collections.Generic;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.Lights.Common;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.NuGet.SerializationService.ServiceUI;

namespace WELRORA.CameraManagementService.ServiceUI
{
    /// <summary>
    /// Finds the connected cameras, opens them with the camera service of their API (the mock
    /// camera with Generic), maps them to positions in the machine, keeps their lights and stores
    /// the settings under the cameras folder.
    /// </summary>
    public interface ICameraManagementServiceUi
    {
        void Initialize(ISerializationServiceUi serializer, IMainLoggerInterceptor logger);
        /// <summary>
        /// Returns the connected camera ids grouped by API type; rescan defaults to true.
        /// </summary>
        Dictionary<CameraManagementApiType, string[]> GetConnectedCameras(bool rescan = true);
        /// <summary>
        /// OpenCamera takes a camera id together with its API type, while CloseCamera takes a
        /// camera handle id.
        /// </summary>
        ICameraServiceUi OpenCamera(string cameraId, CameraManagementApiType apiType);
        void CloseCamera(string cameraHandleId);
        void CloseAllCameras();
        void RemoveCamera(string serialNumber);
        IEnumerable<ICameraServiceUi> GetOpenedCameras();
        IEnumerable<string> GetUnavailableCameras();
        void OpenUEyeCameras(string[] cameraIds);
        /// <summary>
        /// Positions are integers keyed by camera serial number.
        /// </summary>
        ICameraServiceUi GetCameraAt(int positionInMachine);
        int GetCameraPosition(string serialNumber);
        void SetCameraPosition(string serialNumber, int position);
        Dictionary<string, int> GetSavedCameraMapping();
        double GetCurrentlyUsedBandwidth();
        double GetBandwidthMax();
        void LoadSettings();
        void SaveSettings();
        void SaveIndividualCameraSettings();
        void SaveIndividualLightSettings();
        void InitializeLights();
        IEnumerable<ILight> GetLightsForCamera(string serialNumber);
        IEnumerable<ILight> GetAllLights();
        void AddLight(LightSettingsModel lightSettings, string serialNumber);
        void RemoveLight(LightType lightType, string serialNumber);
        /// <summary>
        /// A light is identified by the camera serial number together with its LightType.
        /// </summary>
        string GetLightId(string serialNumber, LightType lightType);
        string GetLightSettingsFolder();
        void AddOnCameraRemovedHandler(EventHandler onCameraRemoved);
        void RemoveOnCameraRemovedHandler(EventHandler onCameraRemoved);
        void AddOnCameraAddedHandler(EventHandler onCameraAdded);
        /// <summary>
        /// Pairs with AddOnCameraAddedHandler and takes the same EventHandler type.
        /// </summary>
        void RemovesOnCameraAddedHandler(EventHandler onCameraAdded);
    }
}
