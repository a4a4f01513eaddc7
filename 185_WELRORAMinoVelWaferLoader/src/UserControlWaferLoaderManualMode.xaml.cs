/*
 * WPF user control that lets an operator type a raw command and send it to a WaferLoader. Sending
 * works only through the parameterized constructor: it stores the loader, makes the loader the
 * control's DataContext and fills the IP address combo box. ManualCommand and UserRightsEvaluator
 * raise PropertyChanged so that bindings follow them. The click handler logs the operator action
 * and then runs Send on a long-running background task, so the UI thread stays free while the send
 * runs.
 */
using System;
using System.Runtime.CompilerServices;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged45;
using WELRORA.UtilsManaged;
using System.ComponentModel;
using WELRORA.SigmaInterfaces;

namespace WELRORA.MinoVel.WaferLoader
{
	public partial class UserControlWaferLoaderManualMode : UserControl, INotifyPropertyChanged
	{
		readonly private WaferLoader waferLoader;
		/// <summary>
		/// Starts as "UNLOAD" so the command box is prefilled, and the setter notifies only when
		/// the text actually changes.
		/// </summary>
		private string _manualCommand = "UNLOAD";
		private IUserRightsEvaluator _userRightsEvaluator;
		public string ManualCommand
		{
			get => _manualCommand;
			set
			{
				if (_manualCommand != value)
				{
					_manualCommand = value;
					OnPropertyChanged();
				}
			}
		}

		public IUserRightsEvaluator UserRightsEvaluator
		{
			get => _userRightsEvaluator;
			private set
			{
				// Compares by reference, so a different instance that is equal by value still
				// raises the notification.
				if (!ReferenceEquals(_userRightsEvaluator, value))
				{
					_userRightsEvaluator = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Leaves waferLoader null, so a control built this way has no loader for Send.
		/// </summary>
		public UserControlWaferLoaderManualMode()
		{
			InitializeComponent();

		}

		public UserControlWaferLoaderManualMode(WaferLoader waferLoader, IUserRightsEvaluator userRightsEvaluator) : this()
		{
			this.waferLoader = waferLoader;
			this.UserRightsEvaluator = userRightsEvaluator;
			this.DataContext = waferLoader;
			// InterNetwork limits the list to IPv4 addresses.
			cbPossibleIPAddresses.ItemsSource = Utils.GetPossibleIPAddresses(AddressFamily.InterNetwork);

		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged([CallerMemberName] string name = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

        private async void btnSendManualCommand_Click(object sender, RoutedEventArgs e)
        {
			Utils45.OperatorLogSend(this, "btnSendManualCommand_Click");
			try
			{
				// ConfigureAwait(false) means the code after the await does not return to the UI
				// thread.
				await Task.Factory.StartNew(() =>
				{
					Utils45.LogStartBackgroundTask(null, "btnSendManualCommand_Click");
					// ManualCommand is read on the background thread, so the text sent is whatever
					// the property holds when the task runs.
					waferLoader.Send(ManualCommand);

				}, default, TaskCreationOptions.LongRunning, TaskScheduler.Default).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				// This async void handler is awaited by nothing, so a failure from Send has to be
				// caught here.
				Utils.HandleException(ex, false);

			}
		}
    }
}
