/*
 * Wraps a measure command and, when it is constructed, fills an unset Source or Target with the
 * GUID of the first or last registered remember-region command.
 */
using System.Linq;

namespace WELRORA.Halcon.VersionIndependent.ViewModels
{
	public class ViewModelMeasureDistancesOrAnglesBetweenRegions
	{
		public MeasureDistancesOrAnglesBetweenRegions Command { get; private set; }

		public ViewModelMeasureDistancesOrAnglesBetweenRegions(MeasureDistancesOrAnglesBetweenRegions command)
		{
			Command = command;

			// When no such commands exist, both values stay null; when there is exactly one,
			// Source and Target get the same GUID.
			if (!command.Source.HasValue)
				command.Source = ImageProcessingProgram.RememberRegionCommands.FirstOrDefault()?.GuID;

			if (!command.Target.HasValue)
				command.Target = ImageProcessingProgram.RememberRegionCommands.LastOrDefault()?.GuID;
		}
	}
}
