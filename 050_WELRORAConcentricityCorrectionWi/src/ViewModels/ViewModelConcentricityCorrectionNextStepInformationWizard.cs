/*
 * Backs a dialog whose save command disables the screen and then asks the imprint wizard either to
 * make a new imprint or to take a camera picture, depending on IsMoveCameraPosition. Afterwards it
 * fills in imprint positions when the wizard has none yet. Cancel only closes the window passed as
 * the parameter.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using WELRORA.NuGet.MVVM.Commands;
using DelegateCommand = WELRORA.Wpf.MVVM.DelegateCommand;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;
using WELRORA.SharedClasses;

namespace WELRORA.ConcentricityCorrectionWizard.ViewModels
{
	public class ViewModelConcentricityCorrectionNextStepInformationWizard:SimpleINotifyPropertyChangedImplementation
	{
		#region Public Properties

		public ViewModelConcentricityCorrectionWithImprintWizard _imprintWizard { get; set; }

		private bool _isScreenEnabled = true;
		public bool IsScreenEnabled
		{
			get
			{
				return _isScreenEnabled;
			}
			set
			{
				if (_isScreenEnabled != value)
				{
					_isScreenEnabled = value;
					OnPropertyChanged("IsScreenEnabled");
				}
			}
		}
		#endregion Public Properties

		#region Command

		public ICommand CancelCommand { get; private set; }

		public ICommand SaveSettingsCommand { get; private set; }

		#endregion Command

		public ViewModelConcentricityCorrectionNextStepInformationWizard(ViewModelConcentricityCorrectionWithImprintWizard imprintWizard)
		{
			this._imprintWizard = imprintWizard;

			this.InitCommands();
		}

		#region Command

		private void InitCommands()
		{
			string parentname = "ViewModelConcentricityCorrectionWithImprintAdvancedWizard";
			this.CancelCommand = new DelegateCommand(Cancel(), parentname + ".Cancel", true);
			// Wraps the async method so that the binding can run it as a command.
			this.SaveSettingsCommand = new AsyncTaskRelayCommand(SaveSettingsAsync);
		}

		private Action<object> Cancel()
		{
			return new Action<object>(x =>
			{
				if (x is Window wnd)
				{
					wnd.Close();
				}
			});
		}

		/// <summary>
		/// Either makes a new imprint with the tool or takes a picture with the camera.
		/// </summary>
		private async Task SaveSettingsAsync()
		{
			// Nothing in this class sets the screen back to enabled.
			this.IsScreenEnabled = false;

			// Any state other than Visible, including Hidden, takes the imprint branch.
			if (_imprintWizard.IsMoveCameraPosition != Visibility.Visible)
			{
				this._imprintWizard.MakeNewImprint();
			}
			else
			{
				// ConfigureAwait(false) lets the remaining lines continue off the UI thread.
				await this._imprintWizard.TakePictureAsync(null).ConfigureAwait(false);
			}
			
			// Positions are filled only when the wizard has none, and only after the imprint or
			// picture.
			if (_imprintWizard.ConcentricityPositions == null)
			{
				_imprintWizard.SetImprintPositions();
			}
		}

		#endregion Command

	}
}
