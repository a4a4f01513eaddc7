/*
 * Tracks the IDS cameras attached to the machine and exposes them as ICameraApi objects. The
 * camera list lives in a static field, so every container instance sees and changes the same list.
 * GetAllCameras or Initialize fills it on first use, and the device-added and device-removed
 * events hooked in the constructor keep it current. Each event enumerates all cameras again and
 * compares the fresh list with the stored one by serial number, adding new cameras and removing
 * and disposing vanished ones. The static constructor checks the driver API version once, before
 * any instance is used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using uEye.Types;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.xuEye
{
	
	public class IDSCameraContainer : SimpleINotifyPropertyChangedImplementation, ICameraContainer, ILaunchableAssembly, ILaunchableAssemblyBase, IXYZTECComponent, IDisposable
	{
		
		public UIElement UserControl
		{
			get
			{
				return new UserControlCameraContainer(this);
			}
		}

		
		public string Name
		{
			get
			{
				return "IDS camera container";
			}
		}

		
		/// <summary>
		/// Backed by a static field, so the change notification is raised only on the instance
		/// whose setter replaced the list.
		/// </summary>
		public List<uEyeCamera> Cameras
		{
			get
			{
				return IDSCameraContainer._cameras;
			}
			private set
			{
				if (!object.ReferenceEquals(IDSCameraContainer._cameras, value))
				{
					IDSCameraContainer._cameras = value;
					base.OnPropertyChanged("Cameras");
				}
			}
		}
		/// <summary>
		/// Stored by the static constructor; the setter raises no notification.
		/// </summary>
		public static Version ApiVersion
		{
			get
			{
				return IDSCameraContainer._apiVersion;
			}
			private set
			{
				if (!(IDSCameraContainer._apiVersion == value))
				{
					IDSCameraContainer._apiVersion = value;
				}
			}
		}

		
		static IDSCameraContainer()
		{
			try
			{
				Version apiVersion;
				uEye.Info.System.GetApiVersion(out apiVersion);
				IDSCameraContainer.LogReceive(string.Format("uEye.Info.System.GetApiVersion({0})", apiVersion));
				IDSCameraContainer.ApiVersion = apiVersion;
				// Compares major, then minor, e.g. 4.91 passes while 4.82 is reported as needing
				// an update; startup continues in either case.
				if (apiVersion < IDSCameraContainer.minimalVersionDriver)
				{
					Utils.ReportError(new uEyeCameraException(string.Format("Please update the driver for the IDS camera to version {0}", IDSCameraContainer.minimalVersionDriver), ApplicationErrors.UpdateDriver));
				}
				Version version_driver;
				uEye.Info.System.GetNetVersion(out version_driver);
				IDSCameraContainer.LogReceive(string.Format("uEye.Info.System.GetNetVersion({0})", version_driver));
			}
			catch (Exception ex)
			{
				// A failure before the assignment above leaves ApiVersion null.
				Utils.HandleException(ex, false);
			}
		}

		
		public IDSCameraContainer()
		{
			// Hooks the driver's device events so that the shared list follows cameras being
			// plugged in and out.
			uEye.Info.Camera.EventNewDevice += new EventHandler(this.OnNewDeviceEvent);
			uEye.Info.Camera.EventDeviceRemoved += new EventHandler(this.OnDeviceRemovedEvent);
		}

		
		private void OnNewDeviceEvent(object sender, EventArgs e)
		{
			Utils45.LogStartBackgroundTask(this, null, "OnNewDeviceEvent");
			try
			{
				if (this.Cameras == null)
				{
					this.Cameras = new List<uEyeCamera>();
				}
				// Example: stored {A, B} and fresh {A, B, C} by serial number adds only C; the
				// fresh objects built for A and B are not kept.
				foreach (uEyeCamera ueyeCamera in IDSCameraContainer.GetAddedCameras(this.Cameras, IDSCameraContainer.sGetAllCameras()))
				{
					Trace.WriteLine("  IDS camera with s/n '" + ueyeCamera.SerialNumber + "' has been added");
					this.Cameras.Add(ueyeCamera);
				}
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex, false);
			}
		}

		
		private void OnDeviceRemovedEvent(object sender, EventArgs e)
		{
			Utils45.LogStartBackgroundTask(this, null, "OnDeviceRemovedEvent");
			try
			{
				// Example: stored {A, B} and fresh {B} removes and disposes A. When the
				// enumeration returns null because no camera is left, every stored camera counts
				// as removed.
				foreach (uEyeCamera ueyeCamera in IDSCameraContainer.GetRemovedCameras(IDSCameraContainer._cameras, IDSCameraContainer.sGetAllCameras()))
				{
					Trace.WriteLine("  IDS camera with s/n '" + ueyeCamera.SerialNumber + "' has been removed");
					this.Cameras.Remove(ueyeCamera);
					ueyeCamera.Dispose();
				}
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex, false);
			}
		}

		
		/// <summary>
		/// Linear search by serial number; a null sequence contains nothing.
		/// </summary>
		private static bool Contains(IEnumerable<uEyeCamera> cameras, string serialNumber)
		{
			if (cameras == null)
			{
				return false;
			}
			using (IEnumerator<uEyeCamera> enumerator = cameras.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					if (enumerator.Current.SerialNumber == serialNumber)
					{
						return true;
					}
				}
			}
			return false;
		}

		
		private static List<uEyeCamera> GetRemovedCameras(IEnumerable<uEyeCamera> camerasBeforeRemove, IEnumerable<uEyeCamera> camerasAfterRemove)
		{
			List<uEyeCamera> removedCameras = new List<uEyeCamera>();
			foreach (uEyeCamera ueyeCamera in camerasBeforeRemove)
			{
				if (!IDSCameraContainer.Contains(camerasAfterRemove, ueyeCamera.SerialNumber))
				{
					removedCameras.Add(ueyeCamera);
				}
			}
			return removedCameras;
		}

		
		private static List<uEyeCamera> GetAddedCameras(IEnumerable<uEyeCamera> camerasBeforeAdd, IEnumerable<uEyeCamera> camerasAfterAdd)
		{
			// With no earlier list, every camera in the new enumeration counts as added.
			if (camerasBeforeAdd == null)
			{
				return new List<uEyeCamera>(camerasAfterAdd);
			}
			List<uEyeCamera> addedCameras = new List<uEyeCamera>();
			foreach (uEyeCamera ueyeCamera in camerasAfterAdd)
			{
				if (!IDSCameraContainer.Contains(camerasBeforeAdd, ueyeCamera.SerialNumber))
				{
					addedCameras.Add(ueyeCamera);
				}
			}
			return addedCameras;
		}

		
		public List<ICameraApi> GetAllCameras()
		{
			// Enumerates on first use; the list stays null when no camera is found, so a later
			// call enumerates again.
			if (this.Cameras == null)
			{
				this.Cameras = IDSCameraContainer.sGetAllCameras();
			}
			List<uEyeCamera> cameras = this.Cameras;
			if (cameras == null)
			{
				return null;
			}
			// Returns a new list, so callers that add or remove entries do not change the stored
			// list.
			return Enumerable.ToList<ICameraApi>(Enumerable.Cast<ICameraApi>(cameras));
		}

		
		public void Initialize(CancellationToken cancellationToken)
		{
			if (this.Cameras == null)
			{
				this.Cameras = IDSCameraContainer.sGetAllCameras();
			}
		}

		
		/// <summary>
		/// Builds a fresh uEyeCamera for each entry the driver reports, carrying its device ID and
		/// serial number, and logs the camera and device details. Returns null rather than an empty
		/// list when the driver reports no list or an empty one. numDevices is only logged; the
		/// length of the list decides the count.
		/// </summary>
		private static List<uEyeCamera> sGetAllCameras()
		{
			int numDevices;
			uEye.Info.Camera.GetNumberOfDevices(out numDevices);
			IDSCameraContainer.LogReceive(string.Format("uEye.Info.Camera.GetNumberOfDevices({0})", numDevices));
			CameraInformation[] cameraList;
			uEye.Info.Camera.GetCameraList(out cameraList);
			if (cameraList != null)
			{
				IDSCameraContainer.LogReceive(string.Format("uEye.Info.Camera.GetCameraList({0})", cameraList.Length));
				if (cameraList.Length == 0)
				{
					return null;
				}
			}
			else
			{
				IDSCameraContainer.LogReceive("uEye.Info.Camera.GetCameraList(null)");
				return null;
			}
			List<uEyeCamera> cameras = new List<uEyeCamera>();
			for (int i = 0; i < cameraList.Length; i++)
			{
				CameraInformation cameraInformation = cameraList[i];
				Trace.WriteLine(IDSCameraContainer.CameraInformation2a(cameraInformation));
				DeviceInformation deviceInformation;
				uEye.Info.Camera.GetDeviceInfo((int)cameraInformation.DeviceID, out deviceInformation);
				IDSCameraContainer.LogReceive(string.Format("uEye.Info.Camera.GetDeviceInfo({0}: {1}, out {2}: {3})", new object[]
				{
					"DeviceID",
					cameraInformation.DeviceID,
					"deviceInformation",
					IDSCameraContainer.DeviceInformation2a(deviceInformation)
				}));
				cameras.Add(new uEyeCamera(cameraInformation.DeviceID)
				{
					SerialNumber = cameraInformation.SerialNumber
				});
			}
			if (!Utils.IsNullOrEmpty<uEyeCamera>(cameras))
			{
				// Publishes the number of cameras found on the static uEyeCamera.nrOfCameras.
				uEyeCamera.nrOfCameras = cameras.Count;
			}
			return cameras;
		}

		
		private static string CameraInformation2a(CameraInformation cameraInformation)
		{
			StringBuilder stringBuilder = new StringBuilder();
			// Puts each field on its own line with its name left-aligned in 16 columns; the last
			// line has no trailing newline.
			stringBuilder.AppendLine(string.Format("  {0,-16}: {1}", "CameraID", cameraInformation.CameraID));
			stringBuilder.AppendLine(string.Format("  {0,-16}: {1}", "DeviceID", cameraInformation.DeviceID));
			stringBuilder.AppendLine(string.Format("  {0,-16}: {1}", "InUse", cameraInformation.InUse));
			stringBuilder.AppendLine(string.Format("  {0,-16}: '{1}'", "Model", cameraInformation.Model));
			stringBuilder.AppendLine(string.Format("  {0,-16}: '{1}'", "SensorID", cameraInformation.SensorID));
			stringBuilder.AppendLine(string.Format("  {0,-16}: '{1}'", "SerialNumber", cameraInformation.SerialNumber));
			stringBuilder.Append(string.Format("  {0,-16}: {1}", "Status", cameraInformation.Status));
			return stringBuilder.ToString();
		}

		
		private static string DeviceInformation2a(DeviceInformation deviceInformation)
		{
			StringBuilder stringBuilder = new StringBuilder();
			DeviceInfoHeartbeat deviceInfoHeartbeat = deviceInformation.DeviceInfoHeartbeat;
			// Writes link speed and temperature from the heartbeat block straight to the trace.
			Trace.WriteLine(string.Format("  {0,-16}: {1} [MB/s]", "LinkSpeed", deviceInfoHeartbeat.LinkSpeed_Mb));
			Trace.WriteLine(string.Format("  {0,-16}: {1}", "Temperature", deviceInfoHeartbeat.Temperature));
			return stringBuilder.ToString();
		}

		
		private static void LogReceive(string msg)
		{
			Trace.WriteLine(Utils.Timestamp + " < " + IDSCameraContainer.prefix + msg);
		}

		
		protected virtual void Dispose(bool disposing)
		{
			if (this._disposed)
			{
				return;
			}
			// Because the camera list is static, disposing one container disposes the cameras that
			// every other container sees too. _disposed is set only when disposing is true.
			if (disposing)
			{
				if (this.Cameras != null)
				{
					foreach (IDisposable disposable in this.Cameras)
					{
						if (disposable != null)
						{
							disposable.Dispose();
						}
					}
				}
				this._disposed = true;
			}
		}

		
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		
		private static readonly string prefix = "Ids.";
		
		/// <summary>
		/// Minimum driver API version, major 4 and minor 90.
		/// </summary>
		private static readonly Version minimalVersionDriver = new Version(4, 90);
		
		/// <summary>
		/// Shared by all instances; null until the first enumeration or device event, and null
		/// again when an enumeration finds no camera.
		/// </summary>
		private static List<uEyeCamera> _cameras;
		
		private static Version _apiVersion;
		
		private bool _disposed;
	}
}
