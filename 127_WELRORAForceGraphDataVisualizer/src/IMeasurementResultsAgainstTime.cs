/*
 * Defines a contract for components that turn force samples into WPF elements plotted against
 * time, position or distance. InheritedExport makes every implementing class a MEF export, so the
 * helper's catalog can find one by this interface.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using WELRORA.CondorSigma;
using WELRORA.MoveApi;

namespace WELRORA.ForceGraphDataVisualizer
{
	[InheritedExport(typeof(IMeasurementResultsAgainstTime))]
	public interface IMeasurementResultsAgainstTime
	{
		UIElement GetUIElementMeasurementResultAgainstTime(GraphsToShowAgainstTime graphToShow, IList<ForceGraphData> measurementSamples);

		UIElement GetUIElementMeasurementResultPositionTime(IEnumerable<ForceGraphData> measurementSamples, LinearAxis Axis);

		UIElement GetUIElementMeasurementResultForceTime(IEnumerable<ForceGraphData> MeasurementSamples, LinearAxis Axis);

		UIElement GetUIElementMeasurementResultForceDistance(IEnumerable<ForceGraphData> MeasurementSamples, LinearAxis Axis);
	}
}
