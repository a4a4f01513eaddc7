/*
 * Shows live frames from a uEyeCamera and turns button and checkbox clicks into calls on that
 * camera. The constructor that takes a camera makes it the DataContext. It also hooks Loaded and
 * Unloaded, so the frame handler is subscribed only while the control is loaded. Each arriving
 * bitmap is cloned and handed to QueueInvoke to update imCameraImage. New frames are dropped while
 * the previous update is still pending. Every click handler calls OperatorLogSend first and passes
 * any exception to Utils.HandleException.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

using Microsoft.Win32;

using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SigmaInterfaces;

namespace WELRORA.xuEye
{
	/// <summary>
	/// Interaction logic for UserControluEye.xaml
	/// </summary>
	public partial class UserControluEye : UserControl, INotifyPropertyChanged
	{
		private uEyeCamera uEyeCamera;
		/// <summary>
		/// Last frame update returned by QueueInvoke; it stays null until the first frame arrives
		/// and is used to skip frames while an update is outstanding.
		/// </summary>
		private DispatcherOperation dispatcherOperation;

		public UserControluEye()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Stores the camera used by every handler below and hooks the load events.
		/// </summary>
		public UserControluEye(uEyeCamera uEyCamera)
			: this()
		{
			uEyeCamera = uEyCamera;

			this.DataContext = uEyCamera;

			Loaded += new RoutedEventHandler(UserControluEye_Loaded);
			Unloaded += new RoutedEventHandler(UserControluEye_Unloaded);
		}

		void UserControluEye_Loaded(object sender, RoutedEventArgs e)
		{
			uEyeCamera.NewBitmapArrived += new EventHandler<NewBitmapEventArgs>(UEyeCamera_NewBitmapArrived);
		}

		void UserControluEye_Unloaded(object sender, RoutedEventArgs e)
		{
			// Removal works with a fresh delegate instance because delegates compare equal by
			// target and method.
			uEyeCamera.NewBitmapArrived -= new EventHandler<NewBitmapEventArgs>(UEyeCamera_NewBitmapArrived);
		}

		void UEyeCamera_NewBitmapArrived(object sender, NewBitmapEventArgs e)
		{
			// Any status other than Completed, such as Pending or Executing, means the image is
			// still being updated, so this frame is discarded instead of queuing a backlog.
			if (dispatcherOperation != null && dispatcherOperation.Status != DispatcherOperationStatus.Completed)
			{
				if (uEyeCamera.tsIdsCommunication.TraceVerbose)
				{
					Trace.WriteLine("dispatcherOperation busy");
				}

				return;
			}

			try
			{
				// The queued lambda owns the clone and disposes it in its finally block, so the
				// update never reads e.Bitmap after this handler returns.
				System.Drawing.Bitmap clonedBitmap = (System.Drawing.Bitmap)e.Bitmap.Clone();

				dispatcherOperation = this.QueueInvoke(() =>
				{
					if (clonedBitmap != null)
						try
						{
							imCameraImage.Source = ImageUtils.ConvertBitmapToBitmapSource(clonedBitmap);
						}
						catch (Exception ex)
						{
							Utils.HandleException(ex);
						}
						finally
						{
							clonedBitmap.Dispose();
						}
				});
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged([CallerMemberName] string name = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		private void btnStartStreaming_Click(object sender, RoutedEventArgs e)
		{
			this.OperatorLogSend();
			try
			{
				uEyeCamera.StartStreaming();
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}
		}

		private void btnStopStreaming_Click(object sender, RoutedEventArgs e)
		{
			this.OperatorLogSend();
			try
			{
				uEyeCamera.StopStreaming();
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}
		}

		private void btnSaveParametersToFile_Click(object sender, RoutedEventArgs e)
		{
			this.OperatorLogSend();
			try
			{
				// For example, SerialNumber 4102 suggests the file name IDS_4102.ini.
				string fileName = string.Format("IDS_{0}.ini", uEyeCamera.SerialNumber);

				Microsoft.Win32.SaveFileDialog sfd = new SaveFileDialog();
				sfd.FileName = fileName;

				// ShowDialog returns bool?, so comparing with true treats both false and null as a
				// cancel.
				if (sfd.ShowDialog() == true)
				{
					uEyeCamera.SaveParametersToFile(sfd.FileName);
				}
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private void btnLoadParametersFromFile_Click(object sender, RoutedEventArgs e)
		{
			this.OperatorLogSend();
			try
			{
				Microsoft.Win32.OpenFileDialog ofd = new OpenFileDialog();
				ofd.Filter = "IDS camera configuration file (*.ini)|*.ini|All files (*.*)|*.*";

				if (ofd.ShowDialog() == true)
				{
					uEyeCamera.LoadParametersFromFile(ofd.FileName);
				}
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private async void btnSaveParametersToEeprom_Click(object sender, RoutedEventArgs e)
		{
			this.OperatorLogSend();
		
			try
			{
				// The flash write runs on a thread-pool task so the UI stays responsive. An
				// exception inside the lambda is rethrown at the await and caught below on the
				// calling context.
				await Task.Run(() =>
				{
					Utils45.LogStartBackgroundTask();
					uEyeCamera.SaveCameraParametersToFlash();
				});
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private async void btnLoadParametersFromEeprom_Click(object sender, RoutedEventArgs e)
		{
			this.OperatorLogSend();
			
			try
			{
				// Same pattern as the save to flash: the camera call runs off the UI thread, and
				// its failures surface at the await.
				await Task.Run(() =>
				{
					Utils45.LogStartBackgroundTask();
					uEyeCamera.LoadParametersFromIdsSectionOfEeprom();
				});
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private void cbAutoFramerate_Click(object sender, RoutedEventArgs e)
		{
			this.OperatorLogSend();
			try
			{
				CheckBox checkBox = sender as CheckBox;
				// An indeterminate (null) IsChecked counts as false, so the camera only ever
				// receives a definite on or off.
				uEyeCamera.SetAutoFramerate(checkBox.IsChecked == true);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private void cbAutoExposure_Click(object sender, RoutedEventArgs e)
		{
			this.OperatorLogSend();
			try
			{
				CheckBox checkBox = sender as CheckBox;
				uEyeCamera.SetAutoExposure(checkBox.IsChecked == true);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private void cbAutoGain_Click(object sender, RoutedEventArgs e)
		{
			this.OperatorLogSend();
			try
			{
				CheckBox checkBox = sender as CheckBox;
				uEyeCamera.SetAutoGain(checkBox.IsChecked == true);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private void cbAutoWhiteBalance_Click(object sender, RoutedEventArgs e)
		{
			this.OperatorLogSend();
			try
			{
				CheckBox checkBox = sender as CheckBox;
				uEyeCamera.SetAutoWhiteBalance(checkBox.IsChecked == true);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private void btnExit_Click(object sender, RoutedEventArgs e)
		{
			this.OperatorLogSend();
			try
			{
				// The camera is exited before the host window closes; if Exit throws, the window
				// stays open and the exception is handled.
				uEyeCamera.Camera.Exit();
				Window.GetWindow(this).Close();
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private void btnSettings_Click(object sender, RoutedEventArgs e)
		{
			this.OperatorLogSend();
			try
			{
				UserControlCameraParameters ucCameraParameters = new UserControlCameraParameters(uEyeCamera, null);

				Window wnd = Utils.GetSimpleWindowClose("Camera parameters", ucCameraParameters, Window.GetWindow(this), true);
				// Modal, so this handler does not return until the parameters window is closed.
				wnd.ShowDialog();
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}
		}
	}
}
