/*
 * Checks that the automation data service keeps one name per automation number, with a repeated
 * number replacing the name it had.
 */
using WELRORA.AutomationDataService.ServiceUI;
using Xunit;

namespace WELRORA.DatabaseFunctionality.Tests
{
    public class AutomationDataServiceTests
    {
        [Fact]
        public void TheServiceKeepsTheNamesTheEditorOffersForAutomationReferences()
        {
            // As the program resolves it; without a repository no automations are loaded.
            var service = new AutomationDataServiceUI();
            service.Initialize(null, null, null);

            service.AddOrUpdateKnownAutomationName(7, "Pull");
            service.AddOrUpdateKnownAutomationName(7, "Pull 2");
            service.AddOrUpdateKnownAutomationName(8, "Shear");

            Assert.Equal("Pull 2", service.GetKnownAutomationNames()[7]);
            // Numbers 7 and 8 give two entries: the second call for 7 overwrote the first instead
            // of adding one.
            Assert.Equal(2, service.GetKnownAutomationNames().Count);
        }
    }
}
