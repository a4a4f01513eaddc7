/*
 * Presents a mapper's named stacklight states as an editable list of item view models, with
 * commands to add an item, delete one and restore the default mapping. The list is rebuilt from
 * the mapper's dictionary whenever a different mapper is assigned. Edits stay in the list until
 * SemiE10ToStacklightStateMapper.Clone(object) reads them back into a new mapper.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using MvvmFoundation.Wpf;
using StacklightState;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SemiE10SystemStateManager
{
	// This is the presentation state only (view model)
	public class SemiE10ToStacklightStateMapperViewModel : ObservableObject
	{
		private readonly IDialogService dialogService;

		private SemiE10ToStacklightStateMapper _semiE10ToStacklightStateMapper;
		public SemiE10ToStacklightStateMapper SemiE10ToStacklightStateMapper
		{
			get { return _semiE10ToStacklightStateMapper; }
			// The value must be non-null, since its dictionary is read before the change is
			// raised. Assigning the same mapper again does not rebuild the list.
			private set
			{
				if (_semiE10ToStacklightStateMapper == value) return;
				_semiE10ToStacklightStateMapper = value;
				UpdateNamedStacklightStateViewModels(_semiE10ToStacklightStateMapper.NamedStacklightStates);
				RaisePropertyChanged("SemiE10ToStacklightStateMapper");
			}
		}

		public ObservableCollection<NamedStacklightStateViewModel> NamedStacklightStateViewModels { get; } = new ObservableCollection<NamedStacklightStateViewModel>();

		public ICommand StacklightStateItemAddCommand { get; private set; }
		public ICommand StacklightStateItemDeleteCommand { get; private set; }
		public ICommand RestoreDefaultMappingCommand { get; private set; }

		/// <summary>
		/// dialogService is stored before the mapper is assigned, because assigning the mapper
		/// builds the item view models and each of them receives dialogService.
		/// </summary>
		public SemiE10ToStacklightStateMapperViewModel(in SemiE10ToStacklightStateMapper semiE10ToStacklightStateMapper, in IDialogService dialogService)
		{
			this.dialogService = dialogService;
			SemiE10ToStacklightStateMapper = semiE10ToStacklightStateMapper;
			StacklightStateItemAddCommand = new RelayCommand(StacklightStateItemAddCommand_Click);
			// Delete takes the item as its command parameter, while add and restore take none.
			StacklightStateItemDeleteCommand = new CommandHandler(StacklightStateItemDeleteCommand_Click, true);
			RestoreDefaultMappingCommand = new RelayCommand(RestoreDefaultMappingCommand_Click);
		}

		private void UpdateNamedStacklightStateViewModels(IDictionary<string, StacklightState.StacklightState> namedStacklightStates)
		{
			// Clearing first means a null dictionary leaves the list empty rather than showing
			// stale items.
			NamedStacklightStateViewModels.Clear();

			if (namedStacklightStates == null) return;

			foreach (KeyValuePair<string, StacklightState.StacklightState> kvp in namedStacklightStates)
			{
				NamedStacklightStateViewModels.Add(
					new NamedStacklightStateViewModel(
						new NamedStacklightState()
						{
							Name = kvp.Key,
							StacklightState = kvp.Value
						},
						dialogService));
			}
		}

		private void RestoreDefaultMappingCommand_Click()
		{
			Utils45.OperatorLogSend(this, "RestoreDefaultMappingCommand_Click");
			try
			{
				SemiE10ToStacklightStateMapper.InitializeAccordingToSemiE10();
				// The mapper instance is unchanged, so its setter would not rebuild the list. This
				// explicit rebuild replaces any unsaved items with the five defaults.
				UpdateNamedStacklightStateViewModels(_semiE10ToStacklightStateMapper.NamedStacklightStates);
			}
			catch (System.Exception ex)
			{
				Utils.HandleException(ex, false);
			}
		}

		private void StacklightStateItemAddCommand_Click()
		{
			Utils45.OperatorLogSend(this, "StacklightStateItemAddCommand_Click");
			try
			{
				// The new item, named "Undefined" with one unused segment 0, exists only in this
				// list until Clone(object) builds a mapper from the list.
				NamedStacklightStateViewModels.Add(
					new NamedStacklightStateViewModel(
						new NamedStacklightState()
						{
							Name = "Undefined",
							StacklightState = new StacklightState.StacklightState()
							{
								Segments = new List<IStacklightSegment>()
								{
									new StacklightSegment()
									{
										SegmentId = 0,
										SegmentColor = SegmentColors.Unused,
										Blink = false
									}
								}
							}
						},
						dialogService));
			}
			catch (System.Exception ex)
			{
				Utils.HandleException(ex, false);
			}
		}

		private void StacklightStateItemDeleteCommand_Click(object param)
		{
			Utils45.OperatorLogSend(this, "StacklightStateItemDeleteCommand_Click");
			try
			{
				NamedStacklightStateViewModel namedStacklightStateViewModel = param as NamedStacklightStateViewModel;
				// A parameter of another type becomes null through as; Remove then finds nothing
				// and leaves the list unchanged.
				NamedStacklightStateViewModels.Remove(namedStacklightStateViewModel);
			}
			catch (System.Exception ex)
			{
				Utils.HandleException(ex, false);
			}
		}
	}
}
