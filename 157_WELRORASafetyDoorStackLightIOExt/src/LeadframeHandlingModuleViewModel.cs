/*
 * Operator-facing view model that turns each command into one call on the OptionalExtensions
 * object given at construction. Each handler first logs the operator action through
 * Utils45.OperatorLogSend and passes any caught exception to Utils.HandleException. Homing and
 * width setting run on the thread pool, and a fresh cancellation source is kept in the shared
 * field for the whole run. Stop calls OptionalExtensions.Stop and then cancels that source. Clamp,
 * vacuum and save calls run synchronously on the invoking thread.
 */
using System;

using MvvmFoundation.Wpf;
using WELRORA.UtilsManaged;
using System.Windows.Input;
using WELRORA.UtilsManaged45;
using System.Threading;
using System.Diagnostics;
using System.Threading.Tasks;


namespace WELRORA.SafetyDoor_StackLight_IOExtension
{
	public class LeadframeHandlingModuleViewModel
	{
		/// <summary>
		/// Non-null exactly while a background move runs; every command's CanExecute except Stop keys off it,
		/// so Stop stays enabled during a move and cancels it.
		/// </summary>
		CancellationTokenSource cancellationTokenSource = null;


		public OptionalExtensions OptionalExtensions { get; private set; }

		/// <summary>
		/// Read inside the background lambda of SetWidth_Click, so the value in effect when the
		/// task runs is used, not one captured at click time.
		/// </summary>
		public double NewLeadframeWidth { get; set; }


		public ICommand StartHomingCommand { get; private set; }
		public ICommand SetWidthCommand { get; private set; }
		public ICommand StopCommand { get; private set; }

		public ICommand ClampGrippersCommand { get; private set; }
		public ICommand UnclampGrippersCommand { get; private set; }

		public ICommand ClampMaskCommand { get; private set; }
		public ICommand UnclampMaskCommand { get; private set; }

		public ICommand ClampLeadframeWithVacuumCommand { get; private set; }

		public ICommand UnclampLeadframeWithVacuumCommand { get; private set; }

		public ICommand SaveConfigurationCommand { get; private set; }

		public LeadframeHandlingModuleViewModel(in OptionalExtensions optionalExtensions)
		{
			OptionalExtensions = optionalExtensions;

			// All commands except Stop share one predicate, so no second action can start while homing or
			// width setting is in progress.
			StartHomingCommand    = new RelayCommand(StartHoming_Click,    () => cancellationTokenSource == null);
			SetWidthCommand       = new RelayCommand(SetWidth_Click,       () => cancellationTokenSource == null);
			// Always executable so that a running move can be interrupted; when idle, only
			// OptionalExtensions.Stop runs, because the cancel is null-conditional.
			StopCommand           = new RelayCommand(Stop_Click,           () => true);
			ClampGrippersCommand  = new RelayCommand(ClampGrippers_Click,  () => cancellationTokenSource == null);
			UnclampGrippersCommand= new RelayCommand(UnclampGrippers_Click,() => cancellationTokenSource == null);
			ClampMaskCommand      = new RelayCommand(ClampMask_Click,      () => cancellationTokenSource == null);
			UnclampMaskCommand    = new RelayCommand(UnclampMask_Click,    () => cancellationTokenSource == null);
			ClampLeadframeWithVacuumCommand = new RelayCommand(ClampLeadframeWithVacuum_Click, () => cancellationTokenSource == null);
			UnclampLeadframeWithVacuumCommand = new RelayCommand(UnclampLeadframeWithVacuum_Click, () => cancellationTokenSource == null);
			SaveConfigurationCommand  = new RelayCommand(SaveConfiguration_Click,() => cancellationTokenSource == null);
			}

		async void StartHoming_Click()
		{
			Utils45.OperatorLogSend(this, nameof(StartHoming_Click));
			try
			{
				// Set before Task.Run so that the shared predicate already returns false for the
				// other commands while the move runs.
				cancellationTokenSource = new CancellationTokenSource();
				CancellationToken cancellationToken = cancellationTokenSource.Token;

				// The token goes to both Task.Run and Home: if it is cancelled before the task
				// starts, the await throws TaskCanceledException and the catch reports it; if it
				// is cancelled later, stopping depends on Home observing the token.
				await Task.Run(() =>
				{
					Utils45.LogStartBackgroundTask(functionName: nameof(StartHoming_Click));

					OptionalExtensions.Home(cancellationToken);

				}, cancellationToken)
				.ConfigureAwait(continueOnCapturedContext: false); // fehlender Scope-context ist erwünscht

				// Because of ConfigureAwait(false), this line and the finally block run on a
				// thread-pool thread, not the UI thread.
				Trace.WriteLine($"{nameof(OptionalExtensions.MustBeHomed)} = {OptionalExtensions.MustBeHomed}");
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}
			finally
			{
				// Cleared after success, failure or cancellation, which re-enables the other
				// commands; Stop can run between these two lines, hence its
				// ObjectDisposedException guard.
				cancellationTokenSource.Dispose();
				cancellationTokenSource = null;
			}
		}

		async void SetWidth_Click()
		{
			Utils45.OperatorLogSend(this, nameof(SetWidth_Click));
			try
			{
				cancellationTokenSource = new CancellationTokenSource();
				CancellationToken cancellationToken = cancellationTokenSource.Token;

				await Task.Run(() =>
				{
					Utils45.LogStartBackgroundTask(functionName: nameof(SetWidth_Click));

					// Passes a fixed length of 0 together with the entered width; token handling
					// and cleanup match homing.
					OptionalExtensions.AdjustToStripSize(length: 0, NewLeadframeWidth, cancellationToken);

				}, cancellationToken)
				.ConfigureAwait(continueOnCapturedContext: false); // fehlender Scope-context ist erwünscht
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}
			finally
			{
				cancellationTokenSource.Dispose();
				cancellationTokenSource = null;
			}
		}

		void Stop_Click()
		{
			Utils45.OperatorLogSend(this, nameof(Stop_Click));
			try
			{
				// Stop is requested from OptionalExtensions before the token is cancelled, and
				// also when no move is running.
				OptionalExtensions.Stop();
				try { cancellationTokenSource?.Cancel(); }
				catch (ObjectDisposedException) { } // the move has already finished
			}
			catch (Exception e)
			{
				Utils.HandleException(e);
			}
		}

		void ClampGrippers_Click()
		{
			Utils45.OperatorLogSend(this, nameof(ClampGrippers_Click));
			try
			{
				// ClampGrippers takes the target state; the unclamp handler passes false to the
				// same method.
				OptionalExtensions.ClampGrippers(true);
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}
		}

		void UnclampGrippers_Click()
		{
			Utils45.OperatorLogSend(this, nameof(UnclampGrippers_Click));
			try
			{
				OptionalExtensions.ClampGrippers(false);
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}
		}


		void ClampMask_Click()
		{
			Utils45.OperatorLogSend(this, nameof(ClampMask_Click));
			try
			{
				// Unlike unclamping, clamping the mask has no vacuum check.
				OptionalExtensions.ClampMaskUnconditionaly(true);
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}
		}

		void UnclampMask_Click()
		{
			Utils45.OperatorLogSend(this, nameof(UnclampMask_Click));
			try
			{
				// Returns silently; the operator log entry above is the only trace of the click.
				if (OptionalExtensions.IsVacuumOn) // Maskenhaltern kann nicht während eingeschaltetem Vakuum geöffnet werden
					return;

				OptionalExtensions.ClampMaskUnconditionaly(false);
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}
		}

		void ClampLeadframeWithVacuum_Click()
		{
			Utils45.OperatorLogSend(this, nameof(ClampLeadframeWithVacuum_Click));
			try
			{
				// true and false select clamping or releasing through the same call;
				// UnclampMask_Click reads IsVacuumOn before opening the mask.
				OptionalExtensions.ClampLeadframeWithVacuum(true);
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}

		}

		void UnclampLeadframeWithVacuum_Click()
		{
			Utils45.OperatorLogSend(this, nameof(UnclampLeadframeWithVacuum_Click));
			try
			{
				OptionalExtensions.ClampLeadframeWithVacuum(false);
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}
		}

		void SaveConfiguration_Click()
		{
			Utils45.OperatorLogSend(this, nameof(SaveConfiguration_Click));
			try
			{
				 // Runs synchronously on the invoking thread, and any exception from the request
				 // goes to Utils.HandleException.
				 OptionalExtensions.RequestSaveConfiguration();
			}
			catch (Exception e)
			{
				Utils.HandleException(e);
			}
		}
	}
}
