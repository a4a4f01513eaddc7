using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.ReflectionModel;
using System.IO;
using System.Linq;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.Tests;
using Xunit;

namespace WELRORA.AssemblyLauncher.Tests
{
    public class LauncherDiscoveryTests
    {
        /// <summary>
        /// The launcher is started with a plug-in folder as argument: MainWindow catalogs the folder's
        /// WELRORA.*.dll (Utils.AddAssemblies) and fills its [ImportMany] lists from that catalog.
        /// MainWindow is a WPF window and the plug-ins hold WPF types, which Mono cannot load.
        /// </summary>
        [WindowsOnlyFact]
        public void FindsTheLaunchableSimulatorInAPluginFolder()
        {
            // A folder of its own in the test's output: the catalog keeps the copied plug-in open.
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LaunchablePlugins");
            Directory.CreateDirectory(folder);
            const string plugin = "WELRORA.SimulatorWaferloaderRorze.dll";
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, plugin), Path.Combine(folder, plugin), true);
            var catalog = new AggregateCatalog();
            catalog.Catalogs.AddAssemblies(new[] { folder });
            var container = new CompositionContainer(catalog);

            var import = AttributedModelServices.CreatePartDefinition(typeof(MainWindow), null).ImportDefinitions
                .Single(i => i.ContractName == AttributedModelServices.GetContractName(typeof(ILaunchableSimulator)));

            Assert.Single(container.GetExports(import));
            var found = catalog.GetExports(import).Select(e => ReflectionModelServices.GetPartType(e.Item1).Value.FullName);
            Assert.Equal(new[] { "SimulatorWaferloaderRorze.WaferLoaderRorzeSimulator" }, found);
        }
    }
}
