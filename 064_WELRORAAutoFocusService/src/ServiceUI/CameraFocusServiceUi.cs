/*
 * Wraps a camera focus service behind a UI-facing interface: the service is built from a
 * dependency container, and every call and event subscription is then forwarded to it unchanged.
 * Initialize must run first. It builds the container, sets up a serialization service for binary
 * serialization, resolves the focus service and hands it that serialization service. Until then
 * the field is null, so any other member throws a NullReferenceException. Most settings are keyed
 * by camera serial number, while the fiducial settings and overrule flag take no key. Focus search
 * runs asynchronously with a camera, a Z mover, a model and a cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.AutoFocus.Models;
using WELRORA.AutoFocusService.Services;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.NuGet.SerializationService.Helper;
using WELRORA.NuGet.SerializationService.ServiceUI;
using WELRORA.SigmaInterfaces;
using WELRORA.AutoFocusService.Bootstrapper;

namespace WELRORA.AutoFocusService.ServiceUI
{
    public class CameraFocusServiceUi : ICameraFocusServiceUi
    {
        /// <summary>
        /// The only state this class holds; it is assigned solely in Initialize and is read by
        /// every other member.
        /// </summary>
        private ICameraFocusService _cameraFocusService;

        public void Initialize()
        {
            var containerBuilder = new CameraFocusServiceContainer().Bootstrap();
            // Build runs before either Resolve below, so both resolutions see the completed
            // registrations.
            containerBuilder.Build();

            var serializationService = containerBuilder.Resolve<ISerializationServiceUi>();
            // Initialized here, before being handed to the focus service, so the focus service
            // receives it already set to binary serialization rather than configuring it itself.
            serializationService.Initialize(SerializationType.BinarySerialization);

            _cameraFocusService = containerBuilder.Resolve<ICameraFocusService>();
            // The focus service's own Initialize is called with the prepared serialization service
            // before this wrapper exposes it to any other call.
            _cameraFocusService.Initialize(serializationService);
        }

        #region Focus findings

        /// <summary>
        /// Each Add and Remove pair passes the handler straight through. Unsubscribing therefore
        /// depends on the inner service matching the same delegate that was added.
        /// </summary>
        public void AddOnFiducialFocusFindingModelChanged(EventHandler handler)
        {
            _cameraFocusService.AddOnFiducialFocusFindingModelChanged(handler);
        }

        public void RemoveOnFiducialFocusFindingModelChanged(EventHandler handler)
        {
            _cameraFocusService.RemoveOnFiducialFocusFindingModelChanged(handler);
        }

        public void AddOnFiducialOverruleSettingChanged(EventHandler handler)
        {
            _cameraFocusService.AddOnFiducialOverruleSettingChanged(handler);
        }

        public void RemoveOnFiducialOverruleSettingChanged(EventHandler handler)
        {
            _cameraFocusService.RemoveOnFiducialOverruleSettingChanged(handler);
        }

        public void AddOnFocusStatusChanged(EventHandler<FocusStatusChangedEventArgs> handler)
        {
            _cameraFocusService.AddOnFocusStatusChanged(handler);
        }

        public void RemoveOnFocusStatusChanged(EventHandler<FocusStatusChangedEventArgs> handler)
        {
            _cameraFocusService.RemoveOnFocusStatusChanged(handler);
        }

        /// <summary>
        /// Both file paths go through in one call, one for the focus finding settings and one for
        /// the algorithm settings.
        /// </summary>
        public void LoadFocusSettings(string filePathFocusSettings, string filePathAlgorithmSettings)
        {
            _cameraFocusService.LoadFocusSettings(filePathFocusSettings, filePathAlgorithmSettings);
        }

        public void SaveFocusSettings(string filePathFocusSettings, string filePathAlgorithmSettings)
        {
            _cameraFocusService.SaveFocusSettings(filePathFocusSettings, filePathAlgorithmSettings);
        }

        /// <summary>
        /// Per-camera values are looked up by serial number. What happens for an unknown serial
        /// number is decided by the inner service.
        /// </summary>
        public FocusAlgorithmSettings GetFocusAlgorithmSettings(string cameraSerialNumber)
        {
            return _cameraFocusService.GetFocusAlgorithmSettings(cameraSerialNumber);
        }

        public void SetFocusAlgorithmSettings(string serialNumber, FocusAlgorithmSettings settings)
        {
            _cameraFocusService.SetFocusAlgorithmSettings(serialNumber, settings);
        }

        public void SetNumberEntriesForTrendCalculation(string serialNumber, int numberEntriesForTrendCalculation)
        {
            _cameraFocusService.SetNumberEntriesForTrendCalculation(serialNumber, numberEntriesForTrendCalculation);
        }

        public void SetDownwardTrendThreshold(string serialNumber, double downwardTrendThreshold)
        {
            _cameraFocusService.SetDownwardTrendThreshold(serialNumber, downwardTrendThreshold);
        }

        public FocusFindingModel GetFocusSettings(string cameraSerialNumber)
        {
            return _cameraFocusService.GetFocusSettings(cameraSerialNumber);
        }

        public void SetFocusSettings(string cameraSerialNumber, FocusFindingModel focusSettings)
        {
            _cameraFocusService.SetFocusSettings(cameraSerialNumber, focusSettings);
        }

        public FocusArea GetFocusArea(string cameraSerialNumber)
        {
            return _cameraFocusService.GetFocusArea(cameraSerialNumber);
        }

        public void SetFocusArea(string cameraSerialNumber, FocusArea focusArea)
        {
            _cameraFocusService.SetFocusArea(cameraSerialNumber, focusArea);
        }

        public ImageFormatType GetImageFormat(string cameraSerialNumber)
        {
            return _cameraFocusService.GetImageFormat(cameraSerialNumber);
        }

        public void SetImageFormat(string cameraSerialNumber, ImageFormatType imageFormat)
        {
            _cameraFocusService.SetImageFormat(cameraSerialNumber, imageFormat);
        }

        /// <summary>
        /// The nullable result is passed through as is. The matching setter takes a plain double,
        /// so this wrapper gives no way to set the value back to null.
        /// </summary>
        public double? GetDistanceBetweenConsecutiveFrames(string cameraSerialNumber)
        {
            return _cameraFocusService.GetDistanceBetweenConsecutiveFrames(cameraSerialNumber);
        }

        public void SetDistanceBetweenConsecutiveFrames(string cameraSerialNumber, double distanceBetweenConsecutiveFrames)
        {
            _cameraFocusService.SetDistanceBetweenConsecutiveFrames(cameraSerialNumber, distanceBetweenConsecutiveFrames);
        }

        public double? GetMaximumSearchDistance(string cameraSerialNumber)
        {
            return _cameraFocusService.GetMaximumSearchDistance(cameraSerialNumber);
        }

        public void SetMaximumSearchDistance(string cameraSerialNumber, double maximumSearchDistance)
        {
            _cameraFocusService.SetMaximumSearchDistance(cameraSerialNumber, maximumSearchDistance);

        }

        /// <summary>
        /// Unlike the per-camera members above, the fiducial settings and overrule flag take no
        /// serial number and are shared across cameras.
        /// </summary>
        public FocusFindingModel GetFiducialFocusSettings()
        {
            return _cameraFocusService.GetFiducialFocusSettings();
        }

        /// <summary>
        /// The optional flag defaults to true and is forwarded unchanged with the model.
        /// </summary>
        public void SetFiducialFocusSettings(FocusFindingModel focusFindingModel, bool invokeChangedEvent = true)
        {
            _cameraFocusService.SetFiducialFocusSettings(focusFindingModel, invokeChangedEvent);
        }

        public void SetFiducialOverruleSetting(bool overruleFocusSettings)
        {
            _cameraFocusService.SetFiducialOverruleSetting(overruleFocusSettings);
        }

        public bool GetFiducialOverruleSetting()
        {
            return _cameraFocusService.GetFiducialOverruleSetting();
        }

        /// <summary>
        /// The inner task is returned without await. Its result, faults and cancellation reach the
        /// caller exactly as the inner service produces them, and the token is only passed along.
        /// </summary>
        public Task<bool> FindFocusAsync(ICameraServiceUi camera, IMoveZ moveZ, FocusFindingModel focusFindingModel, CancellationToken cancelationToken)
        {
            return _cameraFocusService.FindFocusAsync(camera, moveZ, focusFindingModel, cancelationToken);
        }

        #endregion Focus findings

        /// <summary>
        /// Forwards the serial number so the inner service can drop that camera's entries. It is
        /// the only member outside the focus findings region.
        /// </summary>
        public void RemoveCamera(string serialNumber)
        {
            _cameraFocusService.RemoveCamera(serialNumber);
        }
    }
}
