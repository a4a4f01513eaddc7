/*
 * Defines the focus service that CameraFocusServiceContainer registers as a single instance for
 * CameraFocusService. Settings are keyed by camera serial number, except the fiducial model and
 * the overrule flag, which are held once. The algorithm settings can be replaced whole or one
 * property at a time. The focus search runs asynchronously against a camera and a Z axis mover and
 * reports its outcome as a bool.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.AutoFocus.Models;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.SerializationService.ServiceUI;
using WELRORA.SigmaInterfaces;

namespace WELRORA.AutoFocusService.Services
{
    /// <summary>
    /// The focus service behind CameraFocusServiceUi: per-camera focus and algorithm settings,
    /// the fiducial focus settings, and the focus search itself.
    /// </summary>
    public interface ICameraFocusService
    {
        /// <summary>
        /// The serializer comes from the same container, where SerializationServiceUi is also a
        /// single instance, so the focus service shares it with every other resolve from that
        /// container.
        /// </summary>
        void Initialize(ISerializationServiceUi serializer);
        void AddOnFiducialFocusFindingModelChanged(EventHandler handler);
        void RemoveOnFiducialFocusFindingModelChanged(EventHandler handler);
        void AddOnFiducialOverruleSettingChanged(EventHandler handler);
        void RemoveOnFiducialOverruleSettingChanged(EventHandler handler);
        void AddOnFocusStatusChanged(EventHandler<FocusStatusChangedEventArgs> handler);
        void RemoveOnFocusStatusChanged(EventHandler<FocusStatusChangedEventArgs> handler);
        void LoadFocusSettings(string filePathFocusSettings, string filePathAlgorithmSettings);
        void SaveFocusSettings(string filePathFocusSettings, string filePathAlgorithmSettings);
        FocusAlgorithmSettings GetFocusAlgorithmSettings(string cameraSerialNumber);
        void SetFocusAlgorithmSettings(string serialNumber, FocusAlgorithmSettings settings);
        void SetNumberEntriesForTrendCalculation(string serialNumber, int numberEntriesForTrendCalculation);
        void SetDownwardTrendThreshold(string serialNumber, double downwardTrendThreshold);
        FocusFindingModel GetFocusSettings(string cameraSerialNumber);
        void SetFocusSettings(string cameraSerialNumber, FocusFindingModel focusSettings);
        FocusArea GetFocusArea(string cameraSerialNumber);
        void SetFocusArea(string cameraSerialNumber, FocusArea focusArea);
        ImageFormatType GetImageFormat(string cameraSerialNumber);
        void SetImageFormat(string cameraSerialNumber, ImageFormatType imageFormat);
        /// <summary>
        /// Returns double?, so callers must handle a missing value; the setter takes a non-nullable
        /// double.
        /// </summary>
        double? GetDistanceBetweenConsecutiveFrames(string cameraSerialNumber);
        void SetDistanceBetweenConsecutiveFrames(string cameraSerialNumber, double distanceBetweenConsecutiveFrames);
        double? GetMaximumSearchDistance(string cameraSerialNumber);
        void SetMaximumSearchDistance(string cameraSerialNumber, double maximumSearchDistance);
        FocusFindingModel GetFiducialFocusSettings();
        void SetFiducialFocusSettings(FocusFindingModel focusFindingModel, bool invokeChangedEvent = true);
        void SetFiducialOverruleSetting(bool overruleFocusSettings);
        bool GetFiducialOverruleSetting();
        /// <summary>
        /// The model is passed with each call rather than looked up by the camera's serial number;
        /// cancellation comes through the token.
        /// </summary>
        Task<bool> FindFocusAsync(ICameraServiceUi camera, IMoveZ moveZ, FocusFindingModel focusFindingModel, CancellationToken cancelationToken);
        /// <summary>
        /// Removal is keyed by serial number, the same key that the per-camera getters and setters
        /// use.
        /// </summary>
        void RemoveCamera(string serialNumber);
    }
}
