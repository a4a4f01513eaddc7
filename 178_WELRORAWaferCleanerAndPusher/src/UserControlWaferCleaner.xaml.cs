/*
 * Manual-control panel for a WaferCleaner. Each button logs the operator action, then runs the
 * cleaner move on a thread-pool task, so the blocking wait for the position sensors does not hold
 * the UI thread. Any exception from the move is rethrown at the await and passed to
 * HandleException. The cleaner is also the DataContext, so bindings read its properties directly.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.WaferCleanerAndPusher;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.WaferCleanerAndPusher
{
	/// <summary>
	/// Interaction logic for UserControlWaferCleaner.xaml
	/// </summary>
	public partial class UserControlWaferCleaner : UserControlNotifyPropertyChanged
	{
		private WaferCleaner waferTableCleaner;

		private IUserRightsEvaluator _userRightsEvaluator;
		public IUserRightsEvaluator UserRightsEvaluator
		{
			get { return _userRightsEvaluator; }
			private set
			{
				if (_userRightsEvaluator != value)
				{
					_userRightsEvaluator = value;
					OnPropertyChanged();
				}
			}
		}

		public UserControlWaferCleaner()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The chained parameterless constructor builds the XAML first, so the fields and
		/// DataContext are set on an existing visual tree.
		/// </summary>
		public UserControlWaferCleaner(WaferCleaner waferCleaner) : this()
		{
			this.waferTableCleaner = waferCleaner;
			this.UserRightsEvaluator = UserRightsEvaluatorSimple.Create_UserRightsEvaluatorWELRORAUser();

			this.DataContext = waferCleaner;
		}

		private async void btnCleanerMoveDown_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				await Task.Run(() =>
				{
					Utils45.LogStartBackgroundTask();
					waferTableCleaner.MoveCleanerDown(true);
				});
			}
			catch (Exception exception)
			{
				exception.HandleException();
			}
		}

		private async void btnCleanerMoveUp_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				await Task.Run(() =>
				{
					Utils45.LogStartBackgroundTask();
					// Passing false selects the up direction, and MoveCleanerDown then waits for
					// the up sensor.
					waferTableCleaner.MoveCleanerDown(false);
				});
			}
			catch (Exception exception)
			{
				exception.HandleException();
			}
		}
	}
}
