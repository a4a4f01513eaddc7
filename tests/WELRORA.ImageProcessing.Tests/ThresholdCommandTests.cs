using System.Linq;
using WELRORA.ImageProcessing.Bootstrap;
using WELRORA.ImageProcessing.Helpers;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.ViewModels;
using Xunit;

namespace WELRORA.ImageProcessing.Tests
{
    public class ThresholdCommandTests
    {
        // The editor adds a step as the service's clone of the menu's template and copies a step the
        // same way; the "Use color channels" check box sets UseColorChannel. The colour path of the
        // threshold service reads one threshold per channel, Thresholds[0..2].
        [Fact]
        public void AColourThresholdStepHasOneThresholdPerChannelAndGreyOne()
        {
            var container = new ImageProcessingContainer().Bootstrap();
            container.Build();
            var service = CommandServiceResolverHelper.ResolveCommandServices(container)[nameof(ThresholdImageProcessingCommand)];
            var template = new ViewModelCommandsMenu().RegionBasedCommands.Select(m => m.Command).OfType<ThresholdImageProcessingCommand>().Single();
            var step = (ThresholdImageProcessingCommand)service.Clone(template);

            step.UseColorChannel = true;
            Assert.Equal(3, step.Thresholds.Count);
            step.Thresholds[2].Threshold2 = 200;

            var copy = (ThresholdImageProcessingCommand)service.Clone(step);
            Assert.Equal(new[] { 0, 0, 200 }, copy.Thresholds.Select(t => t.Threshold2));

            step.UseColorChannel = false;
            Assert.Single(step.Thresholds);
        }

        // Copying a step in the editor and then editing the copy's channel thresholds must not
        // change the step it was copied from.
        [Fact]
        public void EditingACopiedColourStepLeavesTheOriginalAlone()
        {
            var container = new ImageProcessingContainer().Bootstrap();
            container.Build();
            var service = CommandServiceResolverHelper.ResolveCommandServices(container)[nameof(ThresholdImageProcessingCommand)];
            var step = new ThresholdImageProcessingCommand { UseColorChannel = true };
            step.Thresholds[1].Threshold2 = 90;
            step.Thresholds[2].Threshold2 = 200;

            var copy = (ThresholdImageProcessingCommand)service.Clone(step);
            copy.Thresholds[1].Threshold2 = 10;
            copy.Thresholds[2].Threshold1 = 30;

            Assert.Equal(new[] { 0, 90, 200 }, step.Thresholds.Select(t => t.Threshold2));
            Assert.Equal(0, step.Thresholds[2].Threshold1);
        }
    }
}
