/*
 * Tests of recipe selection in RecipeExecutionServiceUI against mocked automation data and a
 * mocked remote host. Each test selects a recipe and then observes it indirectly:
 * ExchangeRemoteOnline is expected to pass the selected recipe's method to the host through
 * ReportMethodParameters, and ExportSelectedRecipe is expected to fail when nothing is selected.
 * The data mock answers only the exact lookup arguments set up in each test. xUnit creates a new
 * instance of the class for each test, so every test gets fresh mocks and a newly initialised
 * engine.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Moq;
using WELRORA.AutomationDataService.ServiceUI;
using WELRORA.RecipeExecutionEngine.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using Xunit;

namespace WELRORA.RecipeExecutionEngine.Tests
{
    // One class: the engine keeps its selection in one shared instance, so these run in sequence.
    public class RecipeSelectionTests
    {
        private readonly Mock<IAutomationDataServiceUI> _data = new Mock<IAutomationDataServiceUI>();
        private readonly Mock<IRemoteHost> _host = new Mock<IRemoteHost>();
        private readonly RecipeExecutionServiceUI _engine = new RecipeExecutionServiceUI();

        public RecipeSelectionTests()
        {
            // Only the data service, the model services mock and the host are supplied; the test
            // paths use the data and the host.
            _engine.Initialize(_data.Object, null, new Mock<IAutomationModelServices>().Object,
                _host.Object, null, null, false);
        }

        [Fact]
        public async Task ScannedBarcodeSelectsFirstRecipeWithThatBarcode()
        {
            // Two recipes share the barcode. Recipe 7 comes first and is the one expected to be
            // chosen; recipe 8 has no methods set up.
            var recipe = new MACR_Automations { MACR_AutomationNr = 7, MACR_AutomationName = "R7" };
            var method = new Mock<IMethodExport>().Object;
            _data.Setup(d => d.GetAllAutomationsWithBarcode("LOT42-A", null))
                 .Returns(new List<MACR_Automations> { recipe, new MACR_Automations { MACR_AutomationNr = 8 } });
            _data.Setup(d => d.GetAllMethodsForAutomation(recipe)).Returns(new List<IMethodExport> { method });

            // The selection criterium must match the set-up argument exactly, here "LOT42-A" with
            // a null second argument.
            await _engine.SelectRecipeForExecution(SelectAutomationRecipyBy.Barcode, "LOT42-A");
            // The selected recipe's key parameters go to the remote host.
            await _engine.ExchangeRemoteOnline(null);

            // Times.Once requires exactly one report, and it must be the method belonging to
            // recipe 7.
            _host.Verify(h => h.ReportMethodParameters(method), Times.Once);
        }

        [Fact]
        public async Task EachCallersSelectionNameSelectsTheRecipeTheDataHoldsUnderThatName()
        {
            var qfn = new MACR_Automations { MACR_AutomationNr = 1, MACR_AutomationName = "QFN-7" };
            var bga = new MACR_Automations { MACR_AutomationNr = 2, MACR_AutomationName = "BGA-2" };
            var qfnMethod = new Mock<IMethodExport>().Object;
            var bgaMethod = new Mock<IMethodExport>().Object;
            _data.Setup(d => d.GetAllAutomationsWithAutomationName("QFN-7")).Returns(new List<MACR_Automations> { qfn });
            _data.Setup(d => d.GetAllAutomationsWithAutomationName("BGA-2")).Returns(new List<MACR_Automations> { bga });
            _data.Setup(d => d.GetAllAutomationsWithBarcode("LOT-BGA", null)).Returns(new List<MACR_Automations> { bga });
            _data.Setup(d => d.GetAllMethodsForAutomation(qfn)).Returns(new List<IMethodExport> { qfnMethod });
            _data.Setup(d => d.GetAllMethodsForAutomation(bga)).Returns(new List<IMethodExport> { bgaMethod });

            // Rorze loader and SECS/GEM (Name), MinoVel loader (OnName, Automatic with a barcode),
            // SECS/GEM process job (Filnename), tester core (TestHandlerRecipeName).
            var cases = new[]
            {
                (SelectAutomationRecipyBy.RecipeName, "BGA-2"), (SelectAutomationRecipyBy.Name, "BGA-2"),
                (SelectAutomationRecipyBy.OnName, "BGA-2"), (SelectAutomationRecipyBy.Filnename, "BGA-2"),
                (SelectAutomationRecipyBy.TestHandlerRecipeName, "BGA-2"), (SelectAutomationRecipyBy.Automatic, "LOT-BGA"),
            };
            // Each case names a selection kind and its criterium. Automatic is looked up by
            // barcode ("LOT-BGA"); every other kind is looked up by name ("BGA-2").
            foreach (var (by, criterium) in cases)
            {
                // Each case starts with QFN-7 selected. Clearing the host's invocations afterwards
                // means the checks below count only calls made for this case.
                await _engine.SelectRecipeForExecution(SelectAutomationRecipyBy.RecipeName, "QFN-7");
                _host.Invocations.Clear();

                // Selecting BGA-2 must replace QFN-7, so exactly one BGA report and none for QFN
                // are expected.
                await _engine.SelectRecipeForExecution(by, criterium);
                await _engine.ExchangeRemoteOnline(null);

                // by.ToString() is the failure message, so a failing assertion names the selection
                // kind that failed.
                _host.Verify(h => h.ReportMethodParameters(bgaMethod), Times.Once, by.ToString());
                _host.Verify(h => h.ReportMethodParameters(qfnMethod), Times.Never, by.ToString());
            }
        }

        [Fact]
        public async Task NameWithoutRecipeIsRefusedAndClearsTheSelection()
        {
            // The name lookup returns an empty list, meaning no recipe carries that name.
            _data.Setup(d => d.GetAllAutomationsWithAutomationName("Nope")).Returns(new List<MACR_Automations>());

            var ex = await Assert.ThrowsAsync<CannotFindAutomationRecipeException>(
                () => _engine.SelectRecipeForExecution(SelectAutomationRecipyBy.RecipeName, "Nope"));
            // The refusal carries the error number NoRecipeWithCriteriumFound.
            Assert.Equal((int)SigmaInterfaceApplicationErrors.NoRecipeWithCriteriumFound, ex.ErrorNumber);

            // Export fails after the refusal, so a refused name leaves no recipe selected.
            await Assert.ThrowsAsync<WELRORA.CondorSigma.RemotelyExecutableRecipeException>(() => _engine.ExportSelectedRecipe());
        }
    }
}
