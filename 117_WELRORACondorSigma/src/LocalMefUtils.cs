using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using WELRORA.CondorSigma.Properties;
using WELRORA.SharedClasses.Extensions;
using WELRORA.UtilsManaged;

// ReSharper disable LocalizableElement

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Here we temporarily implement previously created MEF extensions logic.
    /// </summary>
    static class LocalMefUtils
    {
        /// <summary>
        /// Directories located in '$(SolutionDir)mef_optional/x64/Debug' folder, the same as local <see cref="MefFixedDirectory"/> Not all of them exist here:
        /// standard (SigmaTek and uEye) ones are added only if this logic added.
        /// </summary>
        const string MefOptionalDirectory = "mef_optional";

        /// <summary>
        /// Basic directories located in '$(SolutionDir)mef_fixed/x64/Debug' folder
        /// </summary>
        const string MefFixedDirectory = "mef_fixed";

        static readonly List<string> _optionalItemsWithHardReference = new List<string>();

        /// <summary>
        /// Returns configuration, 'Debug' or 'Release'
        /// </summary>
        /// <returns></returns>
        internal static string GetConfiguration()
        {
#if DEBUG
            return "Debug";
#else
            return "Release";
#endif
        }

        /// <summary>
        /// Check if we are running CondorSigma in develop mode. Otherwise we consider that we are running in production mode
        /// </summary>
        internal static bool RunningFromDevelopmentEnvironment()
        {
            Assembly assemblyForLocation = Assembly.GetExecutingAssembly();
            bool isRunningInDevelopmentEnvironment =
                assemblyForLocation.Location.Contains(@"bin\Debug") ||
                assemblyForLocation.Location.Contains(@"bin\Release") ||
                assemblyForLocation.Location.Contains(@"bin\x64\Debug") ||
                assemblyForLocation.Location.Contains(@"bin\x64\Release");
            return isRunningInDevelopmentEnvironment;
        }

        static List<MefOptionalComponentLocation> GetOptionalMefExtensionsLegacy()
        {
            return new List<MefOptionalComponentLocation>
            {
                new()
                {
                    IsSelected = Settings.Default.LookForExtensionsInBarcodeScanners,
                    Directory = @"Components\BarcodeScanners",
                    Names = new List<string>
                    {
                        "WELRORA.Keyence.ScannerIII"
                    }
                },
                new()
                {
                    IsSelected = Settings.Default.LookForExtensionsInWaferLoaders && Settings.Default.WaferLoaderRorze,
                    Directory = @"Components\WaferLoaders\Rorze",
                    Names = new List<string>
                    {
                        "WELRORA.Rorze.WaferLoader"
                    }
                },
                new()
                {
                    IsSelected = Settings.Default.LookForExtensionsInLeadframeLoaders,
                    Directory = @"Components\LeadframeLoaders",
                    Names = new List<string>
                    {
                        "WELRORA.Solrilin.Sigmatek.LeadframeLoader"
                    }
                },
                new()
                {
                    IsSelected = Settings.Default.LookForExtensionsInLeadframeIndexerWithSigmatek,
                    Directory = @"Components\WELRORA.LeadframeIndexerWithSigmatek",
                    Names = new List<string>
                    {
                        "WELRORA.LeadframeIndexerWithSigmatek"
                    }
                },
                new()
                {
                    IsSelected = Settings.Default.LookForExtensionsInWaferLoaders && Settings.Default.WaferLoaderMinoVel,
                    Directory = @"Components\WaferLoaders\MinoVel",
                    Names = new List<string>
                    {
                        "WELRORA.MinoVel.WaferLoader"
                    }
                },
                new()
                {
                    IsSelected = Settings.Default.LookForExtensionsInWaferLoaders && Settings.Default.ExtensionSecsGemHost,
                    Directory = @"Components\WaferLoaders\SecsGem",
                    Names = new List<string>
                    {
                        "WELRORA.SecsGemUsingWeitblick"
                    }
                },
                new()
                {
                    IsSelected = Settings.Default.LookForExtensionsLookupRecipeName && Settings.Default.LookForExtensionsInBarcodeToAutomationNameService,
                    Directory = @"Components\BarcodeToAutomationNameService",
                    Names = new List<string>
                    {
                        "WELRORA.SolleRex"
                    }
                },
                new()
                {
                    IsSelected = Settings.Default.LookForExtensionsLookupRecipeName && Settings.Default.LookForExtensionsInGetRecipeNamePTI,
                    Directory = @"Components\GetRecipeNamePTI",
                    Names = new List<string>
                    {
                        "WELRORA.PTI.RequestRecipeName"
                    }
                },
                new()
                {
                    IsSelected = Settings.Default.LookForExtensionsInIOExtensions,
                    Directory = @"Components\IOExtensions",
                    Names = new List<string>
                    {
                        "WELRORA.SigmaTek.IoExtension"
                    }
                },
                new()
                {
                    IsSelected = Settings.Default.LookForExtensionsInRotationTable,
                    Directory = @"Components\RotatingTable",
                    Names = new List<string>
                    {
                        "WELRORA.SigmaTek.RotatingTable"
                    }
                },
                new()
                {
                    IsSelected = Settings.Default.LookForExtensionsInuEye,
                    Directory = @"Components\uEye",
                    Names = new List<string>
                    {
                        "WELRORA.xuEye"
                    }
                },
                new()
                {
                    IsSelected = Settings.Default.LookForExtensionsInvEye,
                    Directory = @"Components\vEye_v1_1",
                    Names = new List<string>
                    {
                        "WELRORA.vEye_v1_1"
                    }
                },
                new()
                {
                    IsSelected = Settings.Default.LookForSPCExportExtensions,
                    Directory = @"Components\SPCExport",
                    Names = new List<string>
                    {
                        "WELRORA.FileExport"
                    }
                },
                new()
                {
                    IsSelected = Settings.Default.LookForExtensionsInCustomerSpecific,
                    Directory = @"Components\CustomerSpecific",
                    Names = new List<string>
                    {
                        "WELRORA.SQLExport"
                    }
                },
                new()
                {
                    IsSelected = Settings.Default.LookForExtensionsInDoTriggerExternalApplication,
                    Directory = @"Components\DoTriggerImplByCallingExternalApplication",
                    Names = new List<string>
                    {
                        "WELRORA.DoTriggerImplByCallingExternalApplication"
                    }
                },
                new()
                {
                    IsSelected = Settings.Default.LookForExtensionsInTriggerVeddacCam,
                    Directory = @"Components\TriggerVeddacCam",
                    Names = new List<string>()
                    {
                        "WELRORA.TriggerVeddacCam"
                    }
                },
                new()
                {
                    IsSelected = true,
                    Directory = @"Components\WELRORA.VacuumOnDigitalIO",
                    Names = new List<string>
                    {
                        "WELRORA.VacuumOnDigitalIO"
                    }
                }
            };
        }

        /// <summary>
        /// Returns MEF components which we do not want/or able to select at the moment when we are creating startup exe
        /// by <see cref="LocalMefUtils.ComposeMefGraphFixed"/> . Mostly bacause of hard references in main assemblies
        /// </summary>
        /// <returns></returns>
        internal static List<MefAssemblyNameAndPath> ComposeMefGraphFixed(
            bool runningFromDevelopmentEnvironment,
            IEnumerable<string> searchStrings, Uri absUri, CancellationToken cancellationToken)
        {
            Utils.ReportProgress("Composing MEF graph, fixed part: Get locations for fixed extensions");
            string pathToFixedMefFolder = RunningFromDevelopmentEnvironment()
                ? Path.GetFullPath(Path.Combine(@"..\..\..\..\", MefFixedDirectory, "x64", GetConfiguration()))
                : Path.GetFullPath(Path.Combine(MefFixedDirectory, "x64", GetConfiguration()));
            Trace.WriteLine($"Looking for fixed MEF modules in '{pathToFixedMefFolder}'");
            List<string> searchDirectories = new List<string>();
            foreach (string directory in Directory.EnumerateDirectories(pathToFixedMefFolder))
            {
                searchDirectories.Add(directory);
            }

            Trace.WriteLine($"MEF fixedLocations:{Environment.NewLine}{Utils.ToString(searchDirectories)}");

            cancellationToken.ThrowIfCancellationRequested();
            ComposablePartCatalog aggregateCatalog = Utils.GetAggregateCatalog(searchDirectories, searchStrings);
            Utils.ReportProgress("Composing MEF graph, fixed part: Get all fixed assemblies");

            cancellationToken.ThrowIfCancellationRequested();
            List<Assembly> assembliesFixed = aggregateCatalog.GetAllAssemblies();

            cancellationToken.ThrowIfCancellationRequested();
            AssemblyName[] referencedAssemblies = Assembly.GetEntryAssembly()?.GetReferencedAssemblies();

            if (referencedAssemblies != null)
            {
                List<AssemblyName> relevantRefAssemblies = referencedAssemblies.Subtract(
                    new[]
                    {
                        // Remove assemblies of referenced libraries - we don't want to have them in MEFs for CondorSigma
                        "WELRORA.SensorAssemblies", "WELRORA.CoreCondorSigma"
                    }
                );
                
                assembliesFixed = assembliesFixed.Subtract(relevantRefAssemblies);
            }
            
            cancellationToken.ThrowIfCancellationRequested();

            Trace.WriteLine($"-- MEF assembliesFixed:{Environment.NewLine}{Utils.ToString(assembliesFixed)}");
            List<string> relativePathsFixed = assembliesFixed.AssembliesToRelativePaths(absUri);
            
            cancellationToken.ThrowIfCancellationRequested();
            Trace.WriteLine($"-- MEF relativePathsFixed:{Environment.NewLine}{Utils.ToString(relativePathsFixed)}");
            List<MefAssemblyNameAndPath> mefAssembliesFixed = MefAssemblyNameAndPath.FromRelativePaths(relativePathsFixed);

            cancellationToken.ThrowIfCancellationRequested();
            Trace.WriteLine($"-- MEF mefAssembliesFixed:{Environment.NewLine}{Utils.ToString(mefAssembliesFixed)}");
            return mefAssembliesFixed;
        }

        /// <summary>
        /// Returns MEF components which we want/or able to select at the moment when we are creating startup exe
        /// by <see cref="LocalMefUtils.ComposeMefGraphFixed"/>
        /// </summary>
        /// <returns></returns>
        internal static List<MefAssemblyNameAndPath> GetAllOptionMefComponents(
            bool runningFromDevelopmentEnvironment,
            IEnumerable<MefAssemblyNameAndPath> mefAssembliesFixed,
            IEnumerable<string> searchStrings, 
            Uri absUri, 
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            string pathToOptionalMefFolder = RunningFromDevelopmentEnvironment()
                ? Path.GetFullPath(Path.Combine(@"..\..\..\..\", MefOptionalDirectory, "x64", GetConfiguration()))
                : Path.GetFullPath(Path.Combine(MefOptionalDirectory, "x64", GetConfiguration()));
            Trace.WriteLine($"Looking for optional MEF modules in '{pathToOptionalMefFolder}'");
            List<string> directoriesOptionalMEFExtensions = new List<string>();
            foreach (string directory in Directory.EnumerateDirectories(pathToOptionalMefFolder))
            {
                directoriesOptionalMEFExtensions.Add(directory);
            }

            cancellationToken.ThrowIfCancellationRequested();
            Utils.ReportProgress("Composing MEF graph, get all optional parts: Get all directories with optional assemblies");
            List<string> pathsToOptionalAssemblies = GetAvailableAssemblyPaths(directoriesOptionalMEFExtensions, searchStrings);
            
            cancellationToken.ThrowIfCancellationRequested();
            Utils.ReportProgress("Composing MEF graph, get all optional parts: Get all optional assemblies");
            
            List<MefAssemblyNameAndPath> mefAssembliesOptional = MefAssemblyNameAndPath.GetSelectableMefAssemblies(pathsToOptionalAssemblies, absUri);

            cancellationToken.ThrowIfCancellationRequested();
            Utils.ReportProgress("Composing MEF graph, get all optional parts: Remove duplicates, fixed assemblies and referenced assemblies");
            
            mefAssembliesOptional = mefAssembliesOptional.Distinct().ToList();
            mefAssembliesOptional = MefAssemblyNameAndPath.Subtract(mefAssembliesOptional, mefAssembliesFixed, false);
            //
            // Here we cannot get referenced assemblies the same way as before. Main difference is the source of assemblies -
            // previously, it was from loaded assemblies (and not here we are getting it, generally, from file system)
            //
            AssemblyName[] referencedAssemblies = Assembly.GetEntryAssembly()?.GetReferencedAssemblies();

            if (referencedAssemblies != null)
            {
                referencedAssemblies = referencedAssemblies.Subtract(_optionalItemsWithHardReference).ToArray();
                mefAssembliesOptional = MefAssemblyNameAndPath.Subtract(mefAssembliesOptional, referencedAssemblies);
            }

            return mefAssembliesOptional;
        }

        static List<SelectableMefAssemblyNameAndPath> ComposeMEFGraphOptional(
            bool runningFromDevelopmentEnvironment,
            IEnumerable<MefAssemblyNameAndPath> mefAssembliesFixed,
            IList<SelectableMefAssemblyNameAndPath> previousMefAssembliesOptional,
            IEnumerable<string> searchStrings, 
            Uri absUri,
            string absPathToCallingApplication, 
            CancellationToken cancellationToken)
        {
            List<MefAssemblyNameAndPath> mefAssembliesOptionalAllAvailable = GetAllOptionMefComponents(
                runningFromDevelopmentEnvironment,
                mefAssembliesFixed,
                searchStrings,
                absUri,
                cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();
            List<MefAssemblyNameAndPath> newlyDiscoveredOptionalAssemblies = MefAssemblyNameAndPath.Subtract(
                mefAssembliesOptionalAllAvailable,
                (IEnumerable<MefAssemblyNameAndPath>)previousMefAssembliesOptional,
                true);
            Trace.WriteLine($"newlyDiscoveredOptionalAssemblies ={Environment.NewLine}{Utils.ToString(newlyDiscoveredOptionalAssemblies)}");
            
            Utils.ReportProgress("Composing MEF graph, optional part: Import previous configuration");
            List<SelectableMefAssemblyNameAndPath> mefAssembliesOptionalAllAvailableWithSelectionState;
            if (Utils.IsNullOrEmpty(previousMefAssembliesOptional))
            {
                Utils.ReportProgress("Composing MEF graph, optional part: Get locations for fixed extensions");
                var legacyMefAssembliesOptional = GetOptionalMefExtensionsLegacy();
                mefAssembliesOptionalAllAvailableWithSelectionState =
                    MefOptionalComponentLocation.TakePreviousSelectionIntoAccount(
                        mefAssembliesOptionalAllAvailable,
                        legacyMefAssembliesOptional);
            }
            else
            {
                mefAssembliesOptionalAllAvailableWithSelectionState =
                    SelectableMefAssemblyNameAndPath.TakePreviousSelectionIntoAccount(
                        mefAssembliesOptionalAllAvailable,
                        previousMefAssembliesOptional);
            }

            Utils.ReportProgress("Composing MEF graph, optional part: Select components previously always enabled");
            SelectComponentsPreviouslyAlwaysEnabled(
                mefAssembliesOptionalAllAvailableWithSelectionState);
            
            Utils.ReportProgress("Composing MEF graph, optional part: Retrieve descriptions from components");
            SelectableMefAssemblyNameAndPath.FillOutDescriptionAndGroupName(
                absPathToCallingApplication,
                mefAssembliesOptionalAllAvailableWithSelectionState);

            return mefAssembliesOptionalAllAvailableWithSelectionState;
        }

        /// <summary>
        /// Select components which we want to be on by default all the time
        /// </summary>
        static void SelectComponentsPreviouslyAlwaysEnabled (IEnumerable<SelectableMefAssemblyNameAndPath> selectableMefAssemblies)
        {
            if(selectableMefAssemblies == null)
            {
                return;
            }

            var previouslyAlwaysEnabledFileNames = new List<string>
            {
                "WELRORA.Tweezer".ToLower(),
                "WELRORA.FindFocusContinueMoving".ToLower()
            };

            foreach (var el in selectableMefAssemblies)
            {
                if (previouslyAlwaysEnabledFileNames.Contains(el.Name.ToLower()))
                {
                    el.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Generates MEF graph based on existing assemblies in directory of starting exe
        /// </summary>
        internal static void ComposeMEFGraph(
            bool runningFromDevelopmentEnvironment,
            out List<MefAssemblyNameAndPath> mefAssembliesFixed,
            ref List<SelectableMefAssemblyNameAndPath> mefAssembliesOptional, 
            CancellationToken cancellationToken)
        {
            Utils.ReportProgress("Composing MEF graph: ");

            List<string> searchStringsWELRORA = new List<string>
            {
                "WELRORA.*.dll", 
                "WELRORA.*.exe"
            };

            string absPathToCallingApplication = Assembly.GetEntryAssembly().Location;
            Uri absUri = new Uri(absPathToCallingApplication);

            cancellationToken.ThrowIfCancellationRequested();
            mefAssembliesFixed = ComposeMefGraphFixed(runningFromDevelopmentEnvironment, searchStringsWELRORA, absUri, cancellationToken);
            mefAssembliesFixed.Sort((p, q) => p.Name.CompareTo(q.Name));
            
            cancellationToken.ThrowIfCancellationRequested();
            mefAssembliesOptional = ComposeMEFGraphOptional(
                runningFromDevelopmentEnvironment,
                mefAssembliesFixed,
                mefAssembliesOptional,
                searchStringsWELRORA, 
                absUri, 
                absPathToCallingApplication, 
                cancellationToken);

            mefAssembliesOptional = mefAssembliesOptional.OrderBy(x=>x.GroupName).ThenBy(x=>x.Description).ToList(); //Сортировка списка расширений в Group Name
            
            Utils.ReportProgress("Composing MEF graph: Ready");
        }

        /// <summary>
        /// Returns <see cref="AggregateCatalog"/> holding the <see cref="AssemblyCatalog"/> of the given assembly,
        /// provided that this assembly contains any parts
        /// </summary>
        internal static AggregateCatalog GetCatalog(string assemblyPath)
        {
            AggregateCatalog aggregateCatalog = new AggregateCatalog();
            if (!File.Exists(assemblyPath))
            {
                Trace.WriteLine($"File '{assemblyPath}' does not exist");
            }

            AssemblyCatalog assemblyCatalog = new AssemblyCatalog(assemblyPath);
            try
            {
                int count = assemblyCatalog.Parts.ToList().Count;
                if (count > 0)
                {
                    aggregateCatalog.Catalogs.Add(assemblyCatalog);
                }
            }
            catch (ReflectionTypeLoadException)
            {
                try
                {
                    aggregateCatalog.Catalogs.Remove(assemblyCatalog);
                    assemblyCatalog.Dispose();
                }
                catch (Exception e)
                {
                    Utils.HandleException(e, false);
                }

                throw;
            }

            return aggregateCatalog;
        }

        static List<string> GetAvailableAssemblyPaths(
            IEnumerable<string> directoriesOptionalMEFExtensions,
            IEnumerable<string> searchPatterns
        )
        {
            List<string> assemblyFileNames = new List<string>();

            foreach (string item in directoriesOptionalMEFExtensions)
            {
                if (!Directory.Exists(item))
                {
                    Trace.WriteLine($"Directory '{item}' does not exist");
                    continue;
                }

                foreach (var searchPattern in searchPatterns)
                {
                    IEnumerable<string> assemblyPaths =
                        Directory.EnumerateFiles(
                            item,
                            searchPattern,
                            SearchOption.AllDirectories);
                    if (assemblyPaths != null)
                    {
                        foreach (string assemblyPath in assemblyPaths)
                        {
                            assemblyFileNames.Add(assemblyPath);
                        }
                    }
                }
            }

            return assemblyFileNames;
        }

        static List<string> Subtract(IEnumerable<string> things, IEnumerable<string> partialStringsOfThingsToSubtract)
        {
            if (partialStringsOfThingsToSubtract == null)
            {
                Trace.WriteLine("  Nothing to subtract");
                return things.ToList();
            }

            List<string> result = new List<string>();
            foreach (string thing in things)
            {
                foreach (string partialStringOfThingToSubtract in partialStringsOfThingsToSubtract)
                {
                    if (!thing.Contains(partialStringOfThingToSubtract))
                    {
                        result.Add(thing);
                    }
                }
            }

            return result;
        }
    }
}
