using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.Tests;
using Xunit;

namespace WELRORA.CondorSigma.Tests
{
    public class MefCatalogTests
    {
        /// <summary>
        /// The catalog MainWindow.InitializeMEF builds: the program itself and the fixed plug-ins LocalMefUtils finds
        /// in the folders the build lays out; it must satisfy the imports of MainWindow and MachineParameters.
        /// MainWindow is a WPF window and the plug-ins hold WPF types, which Mono cannot load.
        /// </summary>
        [WindowsOnlyFact]
        public void TheCatalogOverTheLaidOutPluginFoldersSatisfiesTheProgramsImports()
        {
            // The test project copies the layout next to the program. Run from bin\<Configuration>, the
            // program looks for it five folders above its working directory.
            string programFolder = AppDomain.CurrentDomain.BaseDirectory;
            bool development = LocalMefUtils.RunningFromDevelopmentEnvironment();
            string workingDirectory = development
                ? Directory.CreateDirectory(Path.Combine(programFolder, "run", "1", "2", "3", "4")).FullName
                : programFolder;
            string previous = Environment.CurrentDirectory;
            try
            {
                Directory.SetCurrentDirectory(workingDirectory);
                var fixedAssemblies = LocalMefUtils.ComposeMefGraphFixed(development, new[] { "WELRORA.*.dll", "WELRORA.*.exe" },
                    new Uri(Path.Combine(programFolder, "WELRORA.CondorSigma.exe")), CancellationToken.None);
                // The lists hold paths relative to the program, which runs in its own folder.
                Directory.SetCurrentDirectory(programFolder);
                var catalog = new AggregateCatalog { Catalogs = { new AssemblyCatalog(typeof(MainWindow).Assembly) } };
                catalog.Catalogs.AddAssemblies(MefAssemblyNameAndPath.GetAllRelativePaths(fixedAssemblies));
                var container = new CompositionContainer(catalog);

                var imports = new[] { typeof(MainWindow), typeof(MachineParameters) }
                    .SelectMany(type => AttributedModelServices.CreatePartDefinition(type, null).ImportDefinitions).ToList();
                foreach (var import in imports)
                    container.GetExports(import); // throws where a single import finds more than one export
                int Found(Type contract) => container.GetExports(
                    imports.First(i => i.ContractName == AttributedModelServices.GetContractName(contract))).Count();

                Assert.True(Found(typeof(IMethod)) >= 10);
                Assert.Equal(2, Found(typeof(IWaferMapFormat)));
                Assert.Equal(1, Found(typeof(IGraphEngine)));
                Assert.Equal(1, Found(typeof(IReportGenerator)));
                Assert.Equal(1, Found(typeof(IDynamicCalibrationEvaluator)));
            }
            finally
            {
                Directory.SetCurrentDirectory(previous);
            }
        }
    }
}
