using System;
using System.Linq;
using System.Threading.Tasks;
using WELRORA.CameraManagementService.ServiceUI;
using WELRORA.CondorSigma.Bootstrapper;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.NuGet.SerializationService.ServiceUI;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    public sealed partial class MainWindow
    {
        /// <summary>
        /// Boot step after the tester: the camera management service (067) opens the connected IDS
        /// cameras and is handed to the tester; the software modules then open the mock camera (051)
        /// when the MockCamera service is enabled; last the opened cameras get their settings and
        /// the lights are set up.
        /// </summary>
        private void InitializeCameraServices()
        {
            IMainLoggerInterceptor logger = SigmaApplicationResolver.SigmaMainResolver.ResolveService<IMainLoggerInterceptor>();

            _cameraManagementService = new WelroraCameraManagementServiceUi();
            _cameraManagementService.Initialize(new SerializationServiceUi(), logger);
            _cameraManagementService.LoadSettings();

            // Initialize has scanned already; the lists it found are used as they are.
            var connectedCameras = _cameraManagementService.GetConnectedCameras(false);
            if (connectedCameras.TryGetValue(CameraManagementApiType.IdsUEye, out string[] uEyeCameraIds))
            {
                _cameraManagementService.OpenUEyeCameras(uEyeCameraIds);
            }
            if (connectedCameras.TryGetValue(CameraManagementApiType.IdsPeak, out string[] peakCameraIds))
            {
                foreach (string cameraId in peakCameraIds)
                {
                    ExecuteContinueOnException(() => _cameraManagementService.OpenCamera(cameraId, CameraManagementApiType.IdsPeak));
                }
            }

            if (Tester is CoreCondorSigma.CoreCondorSigma sigma)
            {
                sigma.CameraManagementService = _cameraManagementService;
                sigma.VideoRecorder = SigmaApplicationResolver.SigmaMainResolver.ResolveService<WELRORA.CameraService.VideoRecorder.ServiceUI.IVideoRecordingServiceUi>();
            }

            // Opens the mock camera (before its first await) and wires the selected modules into
            // the tester; failures after that await are reported here.
            DeclareAvailableSoftwareModules().ContinueWith(t => Utils.HandleException(t.Exception, false), TaskContinuationOptions.OnlyOnFaulted);

            InitializeIndividualCameras();
            _cameraManagementService.InitializeLights();
        }
    }
}
