/*
 * Wraps each non-null camera that the VFU camera manager reports as a CameraApiImplWithvEye and
 * exposes the wrapped cameras as ICameraApi instances. The static constructor initializes the
 * manager before any instance is built, and the instance constructor then builds the camera list
 * from the manager's array. Initialize and Dispose pass on to each camera in list order, and
 * Dispose shuts the manager down after the cameras.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using VFU;
using WELRORA.CommonVisiosens;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.vEye_v1_1
{
    /// <summary>
    /// Container that contains a list of cameras from VFU implementation
    /// </summary>
    public class VFUCameraContainer : SimpleINotifyPropertyChangedImplementation, ICameraContainer
    {
        private List<CameraApiImplWithvEye> _cameras;

        /// <summary>
        /// A new control bound to this container is created on every read, so two reads give two
        /// separate controls.
        /// </summary>
        public UIElement UserControl => new UserControlCameraContainer(this);

        public string Name => "Visiosens camera container";

        public List<CameraApiImplWithvEye> Cameras
        {
            get => _cameras;
            // PropertyChanged is raised only when the reference changes; assigning the same list
            // again raises nothing.
            private set
            {
                if (_cameras != value)
                {
                    _cameras = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Runs before the first instance is created, so the manager's camera array is ready when
        /// the constructor reads it.
        /// </summary>
        static VFUCameraContainer()
        {
            VfuCameraManager.Init();
        }

        public VFUCameraContainer()
        {
            if (Cameras != null)
            {
                throw new VEyeCameraException("This ctor should only be called once", ApplicationErrors.CalledTooManyTimes);
            }
            Cameras = sGetAllCameras();
        }
        
        /// <summary>
        /// Returns null, not an empty list, when the manager reports no array or an empty one;
        /// otherwise the list can still be empty if every entry was null or failed to construct.
        /// </summary>
        private static List<CameraApiImplWithvEye> sGetAllCameras()
        {
            var vfuCams = VfuCameraManager.VFUCameraObjects;
            if (vfuCams == null)
            {
                return null;
            }
            var cameras = new List<CameraApiImplWithvEye>();

            if (vfuCams.Length == 0)
            {
                Utils.ReportProgress("No VFU cameras");
                return null;
            }
            foreach (var vfuCam in vfuCams)
            {
                // A null entry is reported and skipped rather than ending the loop, so the
                // remaining cameras still get wrapped.
                if (vfuCam == null)
                {
                    Trace.WriteLine("The VFU Camera Manager returns nulled cameras, no power on hub at initialization time?");
                    Utils.ReportError(new VEyeCameraException("The camera is not available. This camera will only partially be initialized when the PC boots while the USB hub is not powered. Please try to re-insert the USB cable from hub to PC and restart this application", ApplicationErrors.NothingFoundAtTargetLocation));
                }
                else
                {
                    try
                    {
                        var camera = new CameraApiImplWithvEye(vfuCam);
                        cameras.Add(camera);
                    }
                    catch (VEyeCameraException exception)
                    {
                        // The failing camera is left out of the list; other exception types are
                        // not caught here and propagate out of the constructor.
                        Utils.HandleException(exception);
                    }
                }
            }
            return cameras;
        }

        /// <summary>
        /// Each call builds a new list, so changing the result does not change Cameras.
        /// </summary>
        public List<ICameraApi> GetAllCameras()
        {
            var cameras = Cameras;
            if (cameras == null)
            {
                return null;
            }
            return cameras.Cast<ICameraApi>().ToList();
        }

        public void Initialize(CancellationToken cancellationToken)
        {
            if (Cameras != null)
            {
                foreach (var cameraApi in Cameras)
                {
                    cameraApi.Initialize(cancellationToken);
                }
            }
        }

        #region Implementation of IDisposable
        private bool _disposed;

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            if (disposing)
            {
                // The manager is disposed only when a camera list exists, and only after every
                // camera in it; _disposed is set only on the disposing path.
                if (Cameras != null)
                {
                    foreach (var cameraApi in Cameras)
                    {
                        cameraApi.Dispose();
                    }

                    VfuCameraManager.Dispose();
                }
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion Implementation of IDisposable
    }
}
