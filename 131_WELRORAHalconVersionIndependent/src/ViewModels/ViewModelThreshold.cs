/*
 * View model that keeps a threshold command's color space and threshold count in step with the UI.
 * The command stores the color space by name, and the matching entry is looked up in the available
 * list. The threshold list is cut to one entry while color channels are off and held at three
 * while they are on, and this is reapplied each time UseColorChannel changes. The two Checked
 * methods set which threshold the command listens on and in which mode.
 */
using System.Collections.Generic;

using WELRORA.UtilsManaged45;

namespace WELRORA.Halcon.VersionIndependent.ViewModels
{
	public class ViewModelThreshold : SimpleINotifyPropertyChangedImplementation
	{
		public ThresholdImageProcessingCommand ThresholdCommand { get; set; }

		public List<ColorSpace> ColorSpaces => AvailableColorSpaces.ColorSpaces;

		private ColorSpace _currentColorSpace = AvailableColorSpaces.RGBspace;

		public ColorSpace CurrentColorSpace
		{
			// The getter resyncs the cached space from the name stored on the command. An unknown
			// name keeps the previous space, and a switch raises a change for the channel list.
			get
			{
				if (ThresholdCommand != null)
				{
					if (ThresholdCommand.ColorSpace != _currentColorSpace.Name)
					{
						var cs = ColorSpaces?.Find(a => a.Name == ThresholdCommand.ColorSpace);
						if (cs != null)
						{
							_currentColorSpace = cs;
							OnPropertyChanged(nameof(CurrentColorChannels));
						}
					}
				}

				return _currentColorSpace;
			}
			set
			{
				// Assigning a space with the same name does nothing, and without a command the
				// value is dropped.
				if (_currentColorSpace.Name != value.Name)
				{
					if (ThresholdCommand != null)
					{
						_currentColorSpace = value;
						ThresholdCommand.ColorSpace = value.Name;

						OnPropertyChanged(nameof(CurrentColorSpace));
						OnPropertyChanged(nameof(CurrentColorChannels));
					}
				}
			}
		}

		/// <summary>
		/// Reads the cached field, so it shows the space last resolved by the getter or the setter.
		/// </summary>
		public List<Channel> CurrentColorChannels => _currentColorSpace.ChannelsOnly;

		public ViewModelThreshold(ThresholdImageProcessingCommand thresholdCommand)
		{
			ThresholdCommand = thresholdCommand;
			AdjustThresholdsToColorChannelSettings();

			thresholdCommand.PropertyChanged +=
				(s, e) =>
				{
					// Only UseColorChannel changes resize the threshold list; all other property
					// changes are ignored.
					if (e.PropertyName == nameof(ThresholdCommand.UseColorChannel))
					{
						AdjustThresholdsToColorChannelSettings();
					}
				};
		}

		void AdjustThresholdsToColorChannelSettings()
		{
			if (ThresholdCommand == null) return;
			// Example: four thresholds with channels off shrink to one, and one threshold with
			// channels on grows to three through AddThreshold. An empty list with channels off
			// stays empty.
			if (!ThresholdCommand.UseColorChannel)

				while (ThresholdCommand.Thresholds.Count > 1)
					ThresholdCommand.Thresholds.RemoveAt(ThresholdCommand.Thresholds.Count - 1);
			else
			{
				while (ThresholdCommand.Thresholds.Count < 3)
					ThresholdCommand.AddThreshold();

				while (ThresholdCommand.Thresholds.Count > 3)
					ThresholdCommand.Thresholds.RemoveAt(ThresholdCommand.Thresholds.Count - 1);
			}
		}

		public void Threshold1Checked(Threshold threshold)
		{
			// A null threshold or a missing command leaves the listening state unchanged.
			if (threshold == null || ThresholdCommand == null) return;
			ThresholdCommand.ListenMode = ENListeningModes.Threshold1;
			ThresholdCommand.ListeningThreshold = threshold;
		}

		public void Threshold2Checked(Threshold threshold)
		{
			if (threshold == null || ThresholdCommand == null) return;
			ThresholdCommand.ListenMode = ENListeningModes.Threshold2;
			ThresholdCommand.ListeningThreshold = threshold;
		}
	}
}
