using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using WELRORA.Keyence.TouchdownPositionSensor.ServiceUI;
using WELRORA.SigmaInterfaces;
using Xunit;

namespace WELRORA.MaterialHandling.Tests
{
    /// <summary>
    /// The main window finds device plug-ins through the [InheritedExport] contracts of
    /// SigmaInterfaces, in a catalog of the configured plug-in assemblies. Under Mono MEF cannot
    /// inspect plug-ins whose members name WPF types (the Keyence readers 134/135, SolleRex 122),
    /// so only the touchdown sensor is composed here.
    /// </summary>
    public class PluginDiscoveryTests
    {
        /// <summary>The main window's import of the contract.</summary>
        private sealed class MainWindowImports
        {
            [Import(AllowDefault = true)]
            public IExternalTouchdownProvider ExternalTouchdownProvider;
        }

        [Fact]
        public void TheTouchdownSensorIsFoundAsExternalTouchdownProvider()
        {
            var imports = new MainWindowImports();
            using (var container = new CompositionContainer(new AssemblyCatalog(typeof(TouchdownPositionSensorServiceUI).Assembly)))
            {
                container.SatisfyImportsOnce(imports);
            }

            Assert.IsType<TouchdownPositionSensorServiceUI>(imports.ExternalTouchdownProvider);
        }
    }
}
