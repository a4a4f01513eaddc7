using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Mono.Cecil;
using WELRORA.CondorSigma.Properties;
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
            // The test project copies the layout next to the program. Run from bin\<Configuration>\net48, the
            // program looks for it four folders above its working directory.
            string programFolder = AppDomain.CurrentDomain.BaseDirectory;
            bool development = LocalMefUtils.RunningFromDevelopmentEnvironment();
            string workingDirectory = development
                ? Directory.CreateDirectory(Path.Combine(programFolder, "run", "1", "2", "3")).FullName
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

        private const string Contract = "WELRORA.SigmaInterfaces.";

        // MEF reads the plug-ins' types, and Mono loads none of the plug-ins whose types name WPF types (all the device
        // plug-ins do), so the tests below read the parts and the main window's imports from the assemblies' metadata,
        // against the framework's reference assemblies (Mono.Cecil), by MEF's rules: a class exports the contract
        // of each [InheritedExport] interface or base class it has and of its own [Export], unless [PartNotDiscoverable].
        // The optional plug-ins are selected by the program's code (LocalMefUtils' first-start list and its settings, or
        // the stored selection), as MainWindow.InitializeMEF adds them to the catalog next to all the fixed ones.

        /// <summary>
        /// The first start: every single import of the main window meets at most one export, the fixed device plug-ins
        /// serve the buzzer, stack light, inline machine and input trigger, and the optional folders offer the others.
        /// </summary>
        [Fact]
        public void OnTheFirstStartTheCatalogOverTheLaidOutFoldersMeetsEachSingleImportAtMostOnce()
        {
            using (var layout = new PluginLayout())
            {
                var catalog = layout.Catalog(MefOptionalComponentLocation.TakePreviousSelectionIntoAccount(layout.Optional, PluginLayout.LegacySelection()));

                foreach (var import in layout.SingleImports)
                    Assert.True(catalog.Exporters(import).Count <= 1, import + ": " + string.Join(", ", catalog.Exporters(import)));
                Assert.Equal("WELRORA.Buzzer.ControlBuzzer", catalog.Exporter(Contract + nameof(IBuzzer)));
                Assert.Equal("WELRORA.Buzzer.ControlBuzzer", catalog.Exporter(Contract + nameof(IStacklightMef)));
                Assert.Equal("WELRORA.Smema.SmemaImpl", catalog.Exporter(Contract + nameof(ISimpleInlineMachineMef)));
                Assert.Equal("WELRORA.TriggerByDigitalInput.TriggerByDigitalInput", catalog.Exporter(Contract + nameof(IExternalInputTrigger)));
                Assert.Equal("WELRORA.VacuumOnDigitalIO.AirValveImpl", catalog.Exporter(Contract + nameof(IAirValve)));
                Assert.Equal("WELRORA.Tweezer.TweezerContainer", catalog.Exporter(Contract + nameof(ITweezerContainer)));
                Assert.Null(catalog.Exporter(Contract + nameof(IWaferLoader)));
                Assert.Subset(new HashSet<string>(layout.Optional.Select(a => a.Name)), new HashSet<string>
                {
                    "WELRORA.Rorze.WaferLoader", "WELRORA.MinoVel.WaferLoader", "WELRORA.Solrilin.Sigmatek.LeadframeLoader",
                    "WELRORA.Keyence.ScannerIII", "WELRORA.Keyence.Scanner", "WELRORA.Hermes", "WELRORA.SimpleStacklight",
                    "WELRORA.ContactlessCavityCleaner", "WELRORA.WaferCleanerAndPusher"
                });
            }
        }

        /// <summary>The settings of the first start's list select a wafer loader, the leadframe loader and the barcode scanner.</summary>
        [Fact]
        public void TheSettingsOfTheFirstStartSelectTheLoadersAndTheScanner()
        {
            var settings = Settings.Default;
            try
            {
                settings.LookForExtensionsInWaferLoaders = settings.WaferLoaderMinoVel = true;
                settings.LookForExtensionsInLeadframeLoaders = settings.LookForExtensionsInBarcodeScanners = true;
                using (var layout = new PluginLayout())
                {
                    var catalog = layout.Catalog(MefOptionalComponentLocation.TakePreviousSelectionIntoAccount(layout.Optional, PluginLayout.LegacySelection()));

                    Assert.Equal("WELRORA.MinoVel.WaferLoader.WaferLoader", catalog.Exporter(Contract + nameof(IWaferLoader)));
                    Assert.Equal("WELRORA.Solrilin.Sigmatek.LeadframeLoader.SigmaTekBasedLeadframeLoader", catalog.Exporter(Contract + nameof(ILeadframeLoaderMef)));
                    Assert.Equal("WELRORA.Keyence.ScannerIII.ScannerSR700Family", catalog.Exporter(Contract + nameof(IBarcodeScanner)));
                }
            }
            finally
            {
                settings.Reload();
            }
        }

        /// <summary>The selection stored in the configuration (the software settings) brings in the cleaners.</summary>
        [Fact]
        public void TheStoredSelectionSelectsTheCleaners()
        {
            using (var layout = new PluginLayout())
            {
                var stored = new[] { "WELRORA.ContactlessCavityCleaner", "WELRORA.WaferCleanerAndPusher" }
                    .Select(name => new SelectableMefAssemblyNameAndPath { Name = name, IsSelected = true });
                var catalog = layout.Catalog(SelectableMefAssemblyNameAndPath.TakePreviousSelectionIntoAccount(layout.Optional, stored));

                Assert.Equal("WELRORA.ContactlessCavityCleaner.ContactlessJawCleanerImpl", catalog.Exporter(Contract + nameof(IHeatedCleaner)));
                Assert.Equal("WELRORA.WaferCleanerAndPusher.WaferCleaner", catalog.Exporter(Contract + nameof(IWaferTableCleaner)));
            }
        }

        /// <summary>The laid-out folders next to the program, read as metadata.</summary>
        private sealed class PluginLayout : IDisposable
        {
            private readonly string _programFolder = AppDomain.CurrentDomain.BaseDirectory;
            private readonly DefaultAssemblyResolver _resolver = new DefaultAssemblyResolver();
            private readonly List<ModuleDefinition> _modules = new List<ModuleDefinition>();

            public PluginLayout()
            {
                string framework = typeof(MefCatalogTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                    .Single(a => a.Key == "FrameworkReferenceAssemblies").Value;
                foreach (string directory in new[] { _programFolder, framework, Path.Combine(framework, "Facades") }
                    .Concat(Directory.GetDirectories(Path.Combine(_programFolder, "mef_fixed"), "*", SearchOption.AllDirectories))
                    .Concat(Directory.GetDirectories(Path.Combine(_programFolder, "mef_optional"), "*", SearchOption.AllDirectories)))
                    _resolver.AddSearchDirectory(directory);

                // As LocalMefUtils lists them: each WELRORA.* assembly with parts in the fixed folders, and in the optional ones.
                Fixed = Assemblies(Directory.EnumerateDirectories(Folder("mef_fixed")).SelectMany(d => Directory.EnumerateFiles(d, "WELRORA.*.dll")));
                Optional = Assemblies(Directory.EnumerateFiles(Folder("mef_optional"), "WELRORA.*.dll", SearchOption.AllDirectories));
                var program = Read(Path.Combine(_programFolder, "WELRORA.CondorSigma.exe"));
                SingleImports = new[] { "WELRORA.CondorSigma.MainWindow", "WELRORA.CondorSigma.MachineParameters" }
                    .Select(name => program.GetType(name))
                    .SelectMany(type => type.Fields.Select(f => (f.CustomAttributes, Type: f.FieldType))
                        .Concat(type.Properties.Select(p => (p.CustomAttributes, Type: p.PropertyType))))
                    .Where(member => member.CustomAttributes.Any(a => a.AttributeType.FullName == typeof(ImportAttribute).FullName))
                    .Select(member => member.Type.FullName).ToList();
            }

            public List<MefAssemblyNameAndPath> Fixed { get; }
            public List<MefAssemblyNameAndPath> Optional { get; }
            public List<string> SingleImports { get; }

            /// <summary>LocalMefUtils' list for the first start, from the settings.</summary>
            public static List<MefOptionalComponentLocation> LegacySelection() =>
                (List<MefOptionalComponentLocation>)typeof(LocalMefUtils).GetMethod("GetOptionalMefExtensionsLegacy", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);

            /// <summary>
            /// The program, the fixed plug-ins and the selected optional ones, with the components that are always
            /// selected: for each contract, the parts exporting it.
            /// </summary>
            public Parts Catalog(List<SelectableMefAssemblyNameAndPath> optional)
            {
                typeof(LocalMefUtils).GetMethod("SelectComponentsPreviouslyAlwaysEnabled", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { optional });
                var paths = MefAssemblyNameAndPath.GetAllRelativePaths(Fixed).Concat(SelectableMefAssemblyNameAndPath.GetSelectedRelativePaths(optional))
                    .Append("WELRORA.CondorSigma.exe");
                return new Parts(paths.SelectMany(path => PartsIn(Path.Combine(_programFolder, path))));
            }

            private string Folder(string kind) => Path.Combine(_programFolder, kind, "x64", LocalMefUtils.GetConfiguration());

            private List<MefAssemblyNameAndPath> Assemblies(IEnumerable<string> paths) => MefAssemblyNameAndPath.FromRelativePaths(
                paths.Where(path => PartsIn(path).Any()).Select(path => path.Substring(_programFolder.Length).TrimStart(Path.DirectorySeparatorChar)));

            private ModuleDefinition Read(string path)
            {
                var module = ModuleDefinition.ReadModule(path, new ReaderParameters { AssemblyResolver = _resolver });
                _modules.Add(module);
                return module;
            }

            private IEnumerable<(string Contract, string Part)> PartsIn(string path) =>
                from type in Read(path).GetTypes()
                where type.IsClass && !type.IsValueType && !type.IsAbstract && !type.HasGenericParameters
                      && !type.CustomAttributes.Any(a => a.AttributeType.Name == nameof(PartNotDiscoverableAttribute))
                from contract in Supertypes(type).SelectMany(t => Contracts(t, nameof(InheritedExportAttribute)))
                    .Concat(Contracts(type, nameof(ExportAttribute))).Distinct()
                select (contract, type.FullName);

            /// <summary>The type, its base classes and all the interfaces they implement.</summary>
            private static IEnumerable<TypeDefinition> Supertypes(TypeDefinition type)
            {
                for (TypeDefinition t = type; t != null; t = t.BaseType?.Resolve())
                {
                    yield return t;
                    foreach (TypeDefinition i in t.Interfaces.Select(i => i.InterfaceType.Resolve()).SelectMany(Supertypes))
                        yield return i;
                }
            }

            /// <summary>The export attribute's contract type, else the type it stands on (MEF names a contract after its type).</summary>
            private static IEnumerable<string> Contracts(TypeDefinition type, string attribute) =>
                from a in type.CustomAttributes
                where a.AttributeType.Name == attribute
                select ((a.ConstructorArguments.Select(argument => argument.Value).FirstOrDefault() as TypeReference) ?? type).FullName;

            public void Dispose()
            {
                _modules.ForEach(module => module.Dispose());
                _resolver.Dispose();
            }
        }

        private sealed class Parts
        {
            private readonly ILookup<string, string> _exporters;

            public Parts(IEnumerable<(string Contract, string Part)> parts) => _exporters = parts.ToLookup(p => p.Contract, p => p.Part);

            public List<string> Exporters(string contract) => _exporters[contract].ToList();

            public string Exporter(string contract) => _exporters[contract].SingleOrDefault();
        }
    }
}
