using System.Collections.Generic;
using System.Linq;
using Moq;
using WELRORA.SharedClasses;
using WELRORA.SPCModel.ViewModels;
using Xunit;

/// <summary>
/// The run statistics of the latest automation run, with the SPC data provider handed to the SPC
/// model as the program hands it (SPCModel.Set).
/// </summary>
public class RunStatisticsTests
{
    private static ISPCMeasurement Measurement(int automationNr, int runNr)
    {
        var measurement = new Mock<ISPCMeasurement>();
        measurement.SetupGet(m => m.AutomationNr).Returns(automationNr);
        measurement.SetupGet(m => m.AutomationRunNr).Returns(runNr);
        return measurement.Object;
    }

    [Fact]
    public void LatestRunIsCountedWhenTheNewestAutomationHasALowerRunNumber()
    {
        var provider = new Mock<ISPCDataProviderInterface>();
        WELRORA.SPCModel.SPCModel.Set(null, null, null, null, provider.Object, null, null, null);
        var method = new Mock<ISPCMethods>();
        method.SetupGet(m => m.MethodNr).Returns(5);
        method.SetupGet(m => m.ResultcodeGroupNr).Returns(1);
        var sample = new Mock<ISPCSample>();
        sample.SetupGet(s => s.SampleNr).Returns(7);
        provider.Setup(p => p.GetLatestSPCSampleforMethod(5)).Returns(sample.Object);
        // Automation 1 ran three times; automation 2, the newest, has run once so far.
        provider.Setup(p => p.GetSPCMeasurementsForSampleNr(7, null)).Returns(new List<ISPCMeasurement>
        {
            Measurement(1, 3), Measurement(2, 1), Measurement(2, 1)
        });
        var viewModel = new ViewModelRunStatistics();

        viewModel.Initialise(new List<ISPCMethods> { method.Object });

        var grading = Assert.Single(viewModel.RunStatisticsPerResultType);
        Assert.Equal("Grading", grading.Name);
        Assert.Equal(2, grading.MeasurementsTotal);
    }
}
