/*
 * Backs the stacklight editing control with commands bound to a StacklightState. The add and
 * delete commands only call OperatorLogSend, and every command can always execute. When the
 * control unloads, the state's segment list is reduced to one segment rebuilt from the first.
 */
using MvvmFoundation.Wpf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Input;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace StacklightState
{
	public class StacklightStateViewModel : ObservableObject
	{
		private readonly IDialogService dialogService;

		public StacklightState StacklightState { get; private set; }

		public ICommand AddNewSegmentCommand { get; private set; }
		public ICommand DeleteSegmentCommand { get; private set; }
		public ICommand UserControlUnloadedCommand { get; private set; }

		public StacklightStateViewModel(StacklightState stacklightState)
			: this(stacklightState, null)
		{ }

		public StacklightStateViewModel(StacklightState stacklightState, IDialogService dialogService)
		{
			this.dialogService = dialogService;
			StacklightState = stacklightState;
			AddNewSegmentCommand = new RelayCommand(
									AddNewSegmentCommand_Click,
									() => { return true; });
			DeleteSegmentCommand = new RelayCommand(
									DeleteSegmentCommand_Click,
									() => { return true; });
			UserControlUnloadedCommand = new RelayCommand(
									UserControlUnloadedCommand_Click,
									() => { return true; });
		}

		private void AddNewSegmentCommand_Click()
		{
			this.OperatorLogSend();
		}

		private void DeleteSegmentCommand_Click()
		{
			this.OperatorLogSend();
		}

		/// <summary>
		/// Maps a color to a segment id: Blue 4, Red 3, White 2, Green and Yellow both 1, any other
		/// color 0.
		/// </summary>
		private static int Color2SegmentId(SegmentColors color)
		{
			return color switch
			{
				SegmentColors.Blue => 4,
				SegmentColors.Red => 3,
				SegmentColors.White => 2,
				SegmentColors.Green => 1,
				SegmentColors.Yellow => 1,
				_ => 0,
			};
		}

		private void UserControlUnloadedCommand_Click()
		{
			this.OperatorLogSend();
			try
			{
				var segments = StacklightState.Segments;
				if (segments.IsNullOrEmpty())
				{
					Trace.WriteLine("No segments");
				}
				else
				{
					// Only the first segment's color and blink survive; for a blinking Red first
					// segment the list becomes a single segment with id 3, Red, blinking, and the
					// new list raises the Segments change event.
					var segment = segments[0];
					var blink = segment.Blink;
					var color = segment.SegmentColor;
					StacklightState.Segments = new List<IStacklightSegment>{new StacklightSegment
						{
						SegmentColor = color,
						SegmentId = Color2SegmentId(color),
						Blink = blink
						}
					};
				}
			}
			catch (Exception ex)
			{
				// Errors are passed to HandleException instead of escaping the unload handler.
				ex.HandleException(false);
			}
		}
	}
}
