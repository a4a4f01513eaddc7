/*
 * Runs two screen view models without a UI: a table map screen whose protected update a subclass
 * exposes, and a real-time graph fed a single sample.
 */
using System;
using WELRORA.ApplicationService.Models;
using WELRORA.CondorSigma.ViewModels;
using WELRORA.CondorSigma.ViewModels.Service_configuration;
using Xunit;

namespace WELRORA.CondorSigma.Tests
{
    /// <summary>
    /// View models of the program's screens that hold no WPF types in what they run.
    /// </summary>
    public class ScreenViewModelsTests
    {
        [Fact]
        public void TableMapScreenAppliesNothingWithoutATester()
        {
            var viewModel = new AppliedTableMapConfiguration();
            viewModel.LocationXyTableMapData = "map.xml";

            // Record.Exception returns null only when Apply completes without throwing.
            Assert.Null(Record.Exception(() => viewModel.Apply()));
        }

        [Fact]
        public void RealTimeGraphShowsASampleAtItsMaximumOnceTheBufferIsFull()
        {
            var graph = new ViewModelRealTimeGraph(5, -10, 10, null);

            graph.AddRealTimeMeasurement(10);

            // The five expected points hold the limits 10 and -10 at the front and the sample 10
            // at the end.
            Assert.Equal(new double[] { 10, -10, 0, 0, 10 }, graph.GraphData);
        }

        /// <summary>
        /// Passes null as the base's third argument and exposes the protected
        /// UpdateTesterWithTableMapSettings as Apply.
        /// </summary>
        private class AppliedTableMapConfiguration : TableMapConfigurationViewModel
        {
            public AppliedTableMapConfiguration()
                : base("maps", new TableMapServiceSettings(), null)
            {
            }

            public void Apply() => UpdateTesterWithTableMapSettings();
        }
    }
}
