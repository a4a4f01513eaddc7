/*
 * Wraps a DirectShow capture player in a WPF control that restores the last used camera and its
 * per-device image quality choice from settings, saves still frames and records video to a file. A
 * still picture is a handshake: a button click or TakePicture stores a target path and sets a flag
 * under a lock, and the next video sample callback takes that request once, flips the frame and
 * saves it. Recording is driven by setting or clearing the player's OutputFileName, and the
 * Start/Stop buttons swap visibility to match. Status and error text reach listeners through
 * ProgressChanged, where an empty string clears any earlier message.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;
using DirectShowLib;
using WPFMediaKit.DirectShow.Controls;
using WPFMediaKit.DirectShow.MediaPlayers;
using WELRORA.UtilsManaged;
using Path = System.IO.Path;

namespace WELRORA.sydatro {
	/// <summary>
	/// Interaction logic for UserControlCamera.xaml
	/// </summary>
	public partial class UserControlCamera {
		internal class LockClass { }
		/// <summary>
		/// Guards pictureRequested and bitmapFilename, which the click handler and TakePicture
		/// write and player_NewVideoSample reads from the player's sample callback.
		/// </summary>
		private readonly object syncObject = new LockClass();

		private bool pictureRequested = false;
		private string bitmapFilename;
		/// <summary>
		/// Not locked; only StartRecording and StopRecording flip it, and ShowRecordingState reads
		/// it to choose which button is shown.
		/// </summary>
		private bool recording = false;

		public event ProgressChangedEventHandler ProgressChanged;
		public string DataDirectory { get; set; }


		public UserControlCamera() {
			InitializeComponent();

			// Falls back to the first listed device when no stored name matches a present camera.
			var zDevice = GetLastCameraUsed();
			if (zDevice != null) {
				combo_videoCapDevices.SelectedItem = zDevice;
			} else
				combo_videoCapDevices.SelectedIndex = 0;

			player.NewVideoSample += player_NewVideoSample;
			player.NewImageQualityParametersCollection += player_NewImageQualityParametersCollection;
			player.MediaFailed += player_MediaFailed;
		}


		void player_MediaFailed(object sender, MediaFailedEventArgs e) {
			ReportProgressChange(e.Message);
		}


		private void player_NewImageQualityParametersCollection(object sender, ImageQualityParametersCollectionChangedEventArgs e) {
			// The combo boxes are touched only inside this delegate, which goes through
			// InvokeIfNeeded so the update runs on the control's thread.
			Action zStatement_UpdateUi = delegate {
				//
				// Initialize effect combo box
				//
				try {
					combo_capabilities.ItemsSource = e.ImageQualityParametersCollection;

					DsDevice zSelectedDevice = (combo_videoCapDevices.SelectedItem as DsDevice);
					var zSettings = sydatro.Properties.Settings.Default;
					var zLookupTable = zSettings.LookupTableLastImageQualityParams;
					// The table is keyed by device name, so each camera reopens with the
					// parameters last chosen for it; an unknown camera gets the first entry.
					if (zLookupTable != null && zLookupTable.ContainsKey(zSelectedDevice.Name)) {
						//show the image quality params stored the last time this device was used
						ImageQualityParams zLastStoredImageQualityParams = zLookupTable[zSelectedDevice.Name];
						combo_capabilities.SelectedItem = zLastStoredImageQualityParams;
					} else {
						// select the first item
						combo_capabilities.SelectedIndex = 0;
					}
				} catch (Exception ex) {
					handleError(ex);
				}
			};
			this.InvokeIfNeeded(zStatement_UpdateUi);
		}


		private void player_NewVideoSample(object sender, VideoSampleArgs e) {
			string bitmapFilename;
			// Reading the path and clearing the flag in one locked step means one request saves
			// exactly one frame; later samples return here until a new request arrives.
			lock (syncObject) {
				if (!pictureRequested)
					return;
				bitmapFilename = this.bitmapFilename;
				pictureRequested = false;
			}

			// File work runs outside the lock, so a slow save does not block a new request from
			// being queued.
			try {
				// make sure the directory exists
				var zPath = Path.GetDirectoryName(bitmapFilename);
				Directory.CreateDirectory(zPath);
				// save the image

				bool IS_TOP_DOWN = true;
				if (IS_TOP_DOWN) {
					var bmp = e.VideoFrame;
					// Rotate180FlipX is the same as a vertical flip, so the rows of the frame are
					// reversed in place before saving.
					bmp.RotateFlip(RotateFlipType.Rotate180FlipX);
					bmp.Save(bitmapFilename, WELRORA.UtilsManaged.Utils.Extension2ImageFormat(bitmapFilename));
				} else
					e.VideoFrame.Save(bitmapFilename, WELRORA.UtilsManaged.Utils.Extension2ImageFormat(bitmapFilename));
			} catch (Exception ex) {
				handleError(ex);
			}
		}


		private void btn_GrabImage_Click(object sender, RoutedEventArgs e) {
			Trace.WriteLine(Utils.Timestamp + " btn_GrabImage_Click");
			lock (syncObject) {
				// A new request made before a frame arrives replaces the pending path, so only the
				// latest request is saved.
				bitmapFilename = SuggestMediaFilename(DataDirectory, ".png");
				pictureRequested = true;
			}
		}


		private void btn_StartRecording_Click(object sender, RoutedEventArgs e) {
			Trace.WriteLine(Utils.Timestamp + " btn_StartRecording_Click");
			ClearError();
			try {
				// Each recording gets a timestamped .asf name in DataDirectory.
				var zFilename = SuggestMediaFilename(DataDirectory, ".asf");
				StartRecording(zFilename);
			} catch (Exception ex) {
				handleError(ex);
			}
		}


		private void btn_StopRecording_Click(object sender, RoutedEventArgs e) {
			Trace.WriteLine(Utils.Timestamp + " btn_StopRecording_Click");
			ClearError();
			try {
				StopRecording();
			} catch (Exception ex) {
				handleError(ex);
			}
		}


		private void combo_videoCapDevices_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			DsDevice zSelectedDevice = (combo_videoCapDevices.SelectedItem as DsDevice);
			if (zSelectedDevice != null) {
				var zSettings = sydatro.Properties.Settings.Default;
				// Stored so that GetLastCameraUsed can select this camera again when the control
				// is next created.
				zSettings.LastCameraDeviceSelected = zSelectedDevice.Name;
			}
		}


		private void combo_capabilities_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			Trace.WriteLine("combo_capabilities_SelectionChanged");
			ClearError();
			try {
				DsDevice zSelectedDevice = (combo_videoCapDevices.SelectedItem as DsDevice);
				if (zSelectedDevice != null) {
					ImageQualityParams zSelectedEffect = combo_capabilities.SelectedItem
						as ImageQualityParams;
					if (zSelectedEffect != null) {
						//store the selected effect
						var zSettings = sydatro.Properties.Settings.Default;
						// The table is created on first use; a later selection for the same device
						// overwrites the earlier one.
						if (zSettings.LookupTableLastImageQualityParams == null)
							zSettings.LookupTableLastImageQualityParams = new LookupTableLastImageQualityParams();
						zSettings.LookupTableLastImageQualityParams[zSelectedDevice.Name]
							= zSelectedEffect;
					}
				}
			} catch (Exception ex) {
				handleError(ex);
			}

		}

		#region public functions

		/// <summary>
		/// Only queues the request: the file is written by the next video sample, so it may not
		/// exist yet when this returns.
		/// </summary>
		public void TakePicture(string locationPath) {
			var ar = WPFMediaKit.DirectShow.Controls.MultimediaUtil.VideoInputDevices;

			// Throws when no video input device is enumerated, instead of queuing a request that
			// no sample would serve.
			if (ar == null || ar.Length < 1)
				throw new ApplicationException("No camera found");

			lock (syncObject) {
				bitmapFilename = locationPath;
				pictureRequested = true;
			}
		}

		#endregion public functions


		#region Private methods

		private static string SuggestMediaFilename(string dir, string extension) {
			var zPrefix = "WELRORA";
			// The result has the form "WELRORA_yyyy-MM-dd_HH-mm-ss" plus the extension.
			var zFilename = Path.Combine(dir, zPrefix + string.Format(
				CultureInfo.InvariantCulture, "_{0}{1}",
				DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"),
				extension
				));
			// Seconds are the finest unit, so two requests in the same second get the same path
			// and the later save overwrites the earlier file.
			return zFilename;
		}


		/// <summary>
		/// Returns null when there are no devices, no stored name, or no device with that name; the
		/// first name match wins.
		/// </summary>
		private DsDevice GetLastCameraUsed() {
			DsDevice zLastUsedDevice = null;
			var ar = WPFMediaKit.DirectShow.Controls.MultimediaUtil.VideoInputDevices;
			if (ar != null) {
				var settings = sydatro.Properties.Settings.Default;
				if (!string.IsNullOrEmpty(settings.LastCameraDeviceSelected)) {
					foreach (var d in ar) {
						if (d.Name == settings.LastCameraDeviceSelected) {
							zLastUsedDevice = d; break;
						}
					}
				}
			}
			return zLastUsedDevice;
		}


		private void ShowRecordingState() {
			Action zUpdateUi = delegate {
				try {
					btn_StartRecording.Visibility = recording ? Visibility.Hidden : Visibility.Visible;
					btn_StopRecording.Visibility = recording ? Visibility.Visible : Visibility.Hidden;
				} catch (Exception ex) {
					handleError(ex);
				}
			};
			this.InvokeIfNeeded(zUpdateUi);
		}


		public void StartRecording(string fileName) {
			Trace.WriteLine(string.Format("StartRecording('{0}')", fileName));
			// Calling this while already recording does nothing, so a second file is never started
			// over the first.
			if (!recording) {
				recording = !recording;
				// The folder comes from the given path, so a caller may record anywhere and not
				// only in DataDirectory.
				var zFolder = Path.GetDirectoryName(fileName);

				// make sure folder exists
				Directory.CreateDirectory(zFolder);

				ShowRecordingState();

				try {
					player.OutputFileName = fileName;
				} catch (Exception ex) {
					handleError(ex);
				}
			}
		}


		public void StopRecording() {
			Trace.WriteLine("StopRecording");

			if (recording) {
				recording = !recording;

				ShowRecordingState();

				try {
					// The player is stopped before OutputFileName is cleared, which ends the
					// output to the current file.
					player.Stop();
					player.OutputFileName = null;
				} catch (Exception ex) {
					handleError(ex);
				}
			}
		}


		void ClearError() {
			// An empty message tells listeners to clear any status shown from an earlier error.
			ReportProgressChange("");
		}


		/// <summary>
		/// The full exception goes to the trace and is flushed at once, while listeners get only
		/// its message.
		/// </summary>
		void handleError(Exception ex) {
			Trace.WriteLine(Utils.DescribeException(ex));
			Trace.Flush();
			ReportProgressChange(ex.Message);
		}


		protected void ReportProgressChange(string text) {
			// the ProgressChangedEventArgs have two parameters
			// - the percentage complete, and
			// - a "tag" object you can use to store other info
			// here, we just store the text
			int percentageComplete = 0;
			// The handler is copied first so a listener that unsubscribes between the null check
			// and the call cannot cause a null call.
			var handler = this.ProgressChanged;
			if (handler != null)
				handler(this,
					new ProgressChangedEventArgs(percentageComplete, text));
		}

		#endregion Private methods
	}
}
