/*
 * Goes through AutomationHelper's file export and import, and through the database conversion
 * step, with no database at all. Two tests write an automation to a temporary file and read it
 * back, once plain and once as CDATA. The third checks that converting without a converter raises
 * AutomationConversionException and leaves the automation's bytes unset.
 */
using System.Collections.Generic;
using System.IO;
using WELRORA.CondorSigma.Database;
using WELRORA.SPCDatabase;
using Xunit;

namespace WELRORA.DatabaseFunctionality.Tests
{
    /// <summary>
    /// The repository itself (CollectedDatabaseFunctions) needs SQL Server, and its interfaces carry
    /// WPF types that Mono can't load; these tests go through the parts beneath it.
    /// </summary>
    public class AutomationExchangeTests
    {
        [Fact]
        public void AnExportedAutomationImportsAgain()
        {
            // A random name in the temp directory with the script extension keeps runs apart; the
            // finally block removes the file whether or not the asserts pass.
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + AutomationHelper.extensionAutomationScript);
            var helper = new AutomationHelper
            {
                AutomationScript = new MACR_Automations { MACR_AutomationName = "Shear row 1", MACR_Automation = new byte[] { 60, 65, 47, 62 }, MACR_SaveZHeight = 2.5 },
                SampleDefinitions = new List<MACR_SampleDefinitions> { new MACR_SampleDefinitions { MACR_DefinitionNr = 3, MACR_DefinitionDescription = "Ball shear" } },
            };
            try
            {
                // The last argument is the one set to true in the CDATA test below.
                helper.Export(file, "test", null, false);

                AutomationHelper imported = AutomationHelper.Import(file);

                Assert.Equal("Shear row 1", imported.AutomationScript.MACR_AutomationName);
                Assert.Equal(new byte[] { 60, 65, 47, 62 }, imported.AutomationScript.MACR_Automation);
                Assert.Equal(2.5, imported.AutomationScript.MACR_SaveZHeight);
                // Assert.Single checks that exactly one sample definition came back and returns it
                // for the description check.
                Assert.Equal("Ball shear", Assert.Single(imported.SampleDefinitions).MACR_DefinitionDescription);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AnAutomationExportedInCDataImportsWithItsName()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + AutomationHelper.extensionAutomationScript);
            // This automation carries no sample definitions and sets both speed arrays to empty
            // ones; only its name and script bytes are compared after import.
            var helper = new AutomationHelper
            {
                AutomationScript = new MACR_Automations { MACR_AutomationName = "Shear row 1", MACR_Automation = new byte[] { 60, 65, 47, 62 }, MACR_MaxSpeed = new byte[0], MACR_LowSpeed = new byte[0] },
            };
            try
            {
                helper.Export(file, "test", null, true);

                AutomationHelper imported = AutomationHelper.Import(file);

                Assert.Equal("Shear row 1", imported.AutomationScript.MACR_AutomationName);
                Assert.Equal(new byte[] { 60, 65, 47, 62 }, imported.AutomationScript.MACR_Automation);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AnOldAutomationIsLeftAsItWasWhenNoConverterIsLoaded()
        {
            var automation = new MACR_Automations { MACR_AutomationName = "old" };

            // Null for both remaining arguments means no converter is available to the call.
            var exception = Assert.Throws<AutomationConversionException>(() => ConvertAutomationFromDatabase.ConvertAutomation(automation, null, null));

            Assert.Single(exception.errors);
            // The failed conversion writes nothing into the automation: its script bytes are still
            // null after the throw.
            Assert.Null(automation.MACR_Automation);
        }
    }
}
