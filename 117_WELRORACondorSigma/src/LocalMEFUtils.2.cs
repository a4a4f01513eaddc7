/*
 * Finds the application's MEF component assemblies and splits them into a fixed set, which is
 * always loaded, and an optional set that the user can select. ComposeMEFGraph is the entry point.
 * It first builds the fixed list from a set of directories that depends on whether the program
 * runs from a build output folder, then scans the Components tree for optional assemblies.
 * Anything already fixed or already referenced by the entry executable is removed from the
 * optional list. The remaining optional entries get their selection from the previous
 * configuration, or from legacy settings flags, and then their descriptions, before both lists are
 * sorted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using WELRORA.Mock.Camera;
using WELRORA.SharedClasses.Extensions;
using WELRORA.UtilsManaged;

// ReSharper disable once CheckNamespace
namespace WELRORA.CondorSigma
{
	/// <summary>
	/// Stateless except for optionalItemsWithHardReference, which GetAllOptionMEFComponents reads
	/// on every call.
	/// </summary>
	internal static class LocalMEFUtils
	{
		/// <summary>
		/// Detection is a case-sensitive substring test on the executing assembly's path. For
		/// example, a path containing "\bin\Release\" yields true, while a path containing
		/// "\bin\debug\" or an installed program folder yields false.
		/// </summary>
		internal static bool RunningFromDevelopmentEnvironment()
		{
			var a = Assembly.GetExecutingAssembly();
			return
				a.Location.Contains(@"bin\Debug")
				|| a.Location.Contains(@"bin\Release");
		}

		/// <summary>
		/// Used only when no previous optional selection exists. It maps each component directory
		/// and assembly name to an initial IsSelected state. Several entries combine two flags; for
		/// example, the Rorze loader needs both LookForExtensionsInWaferLoaders and
		/// WaferLoaderRorze. The last entry is selected regardless of settings.
		/// </summary>
		private static List<MEFOptionalComponentLocation> GetOptionalMEFExtensionsLegacy()
		{
			// Holds 18 entries. The MinoVel name carries a "Libraries\" prefix and the SPC export
			// entry lists four assembly names, so matching these entries is left to
			// MEFOptionalComponentLocation.
			return new List<MEFOptionalComponentLocation>
			{
				new MEFOptionalComponentLocation{IsSelected = Properties.Settings.Default.LookForExtensionsInBarcodeScanners, Directory = @"Components\BarcodeScanners", Names = new List<string>{"WELRORA.Keyence.ScannerIII"}},
				new MEFOptionalComponentLocation{IsSelected = (Properties.Settings.Default.LookForExtensionsInWaferLoaders && Properties.Settings.Default.WaferLoaderRorze), Directory = @"Components\WaferLoaders\Rorze", Names = new List<string>{"WELRORA.Rorze.WaferLoader"}},
				new MEFOptionalComponentLocation{IsSelected = Properties.Settings.Default.LookForExtensionsInLeadframeLoaders, Directory = @"Components\LeadframeLoaders", Names = new List<string>{"WELRORA.Solrilin.Sigmatek.LeadframeLoader"}},
				new MEFOptionalComponentLocation{IsSelected = Properties.Settings.Default.LookForExtensionsInLeadframeIndexerWithSigmatek, Directory = @"Components\WELRORA.LeadframeIndexerWithSigmatek", Names = new List<string>{"WELRORA.LeadframeIndexerWithSigmatek"}},
				new MEFOptionalComponentLocation{IsSelected = (Properties.Settings.Default.LookForExtensionsInWaferLoaders && Properties.Settings.Default.WaferLoaderMinoVel), Directory = @"Components\WaferLoaders\MinoVel", Names = new List<string>{ @"Libraries\" + "WELRORA.MinoVel.WaferLoader" }},
				new MEFOptionalComponentLocation{IsSelected = (Properties.Settings.Default.LookForExtensionsInWaferLoaders && Properties.Settings.Default.ExtensionSecsGemHost), Directory = @"Components\WaferLoaders\SecsGem", Names = new List<string>{ "WELRORA.SecsGemUsingWeitblick" }},
				new MEFOptionalComponentLocation{IsSelected = (Properties.Settings.Default.LookForExtensionsLookupRecipeName && Properties.Settings.Default.LookForExtensionsInBarcodeToAutomationNameService), Directory = @"Components\BarcodeToAutomationNameService", Names = new List<string>{"WELRORA.SolleRex"}},
				new MEFOptionalComponentLocation{IsSelected = (Properties.Settings.Default.LookForExtensionsLookupRecipeName && Properties.Settings.Default.LookForExtensionsInGetRecipeNamePTI), Directory = @"Components\GetRecipeNamePTI", Names = new List<string>{"WELRORA.PTI.RequestRecipeName"}},
				new MEFOptionalComponentLocation{IsSelected = Properties.Settings.Default.LookForExtensionsInIOExtensions, Directory = @"Components\IOExtensions", Names = new List<string>{"WELRORA.SigmaTek.IoExtension"}},
				new MEFOptionalComponentLocation{IsSelected = Properties.Settings.Default.LookForExtensionsInRotationTable, Directory = @"Components\RotatingTable", Names = new List<string>{"WELRORA.SigmaTek.RotatingTable"}},
				new MEFOptionalComponentLocation{IsSelected = Properties.Settings.Default.LookForExtensionsInuEye, Directory = @"Components\uEye", Names = new List<string>{"WELRORA.xuEye"}},
				new MEFOptionalComponentLocation{IsSelected = Properties.Settings.Default.LookForExtensionsInvEye, Directory = @"Components\vEye_v1_1", Names = new List<string>{"WELRORA.vEye"}},
				new MEFOptionalComponentLocation{IsSelected = Properties.Settings.Default.EnablePatternRecognitionWithHalcon, Directory = @"Components\PatternRecognitionImplementations", Names = new List<string>{"WELRORA.Halcon.PatternRecognition"}},
				new MEFOptionalComponentLocation{IsSelected = Properties.Settings.Default.LookForSPCExportExtensions, Directory = @"Components\SPCExport", Names = new List<string>{"WELRORA.ClipboardExport","WELRORA.FileExport","WELRORA.RenroMex","WELRORA.SerialPortExport"}},
				new MEFOptionalComponentLocation{IsSelected = Properties.Settings.Default.LookForExtensionsInCustomerSpecific, Directory = @"Components\CustomerSpecific", Names = new List<string>{"WELRORA.SQLExport"}},
				new MEFOptionalComponentLocation{IsSelected = Properties.Settings.Default.LookForExtensionsInDoTriggerExternalApplication, Directory = @"Components\DoTriggerImplByCallingExternalApplication", Names = new List<string>{"WELRORA.DoTriggerImplByCallingExternalApplication"}},
				new MEFOptionalComponentLocation{IsSelected = Properties.Settings.Default.LookForExtensionsInTriggerVeddacCam, Directory = @"Components\TriggerVeddacCam", Names = new List<string>{"WELRORA.TriggerVeddacCam"}},
				new MEFOptionalComponentLocation { IsSelected = true, Directory = @"Components\WELRORA.VacuumOnDigitalIO", Names = new List<string> {"WELRORA.VacuumOnDigitalIO"} }
			};
		}

		/// <summary>
		/// Returns relative directories to search for fixed extensions. A development run yields 22
		/// source-tree locations plus the 4 shared ones (26 in total); a deployed run yields 8 plus
		/// 4 (12 in total).
		/// </summary>
		private static List<string> GetLocationsForFixedExtensions(bool developerMachine)
		{
			var res = new List<string>();

			// The two branches differ because the source tree keeps each project in its own
			// folder, while a deployment groups them under Components and the program directory
			// ".".
			if (developerMachine)
			{
				res.AddRange(new List<string>
				{
					"Libraries WELRORA\\CoreCondorSigma",
					@"MeasurementUnits\MU",
					@"Bridges\WELRORA.SYVELIA",
					@"Methods\MethodForceGaugeCalibration",
					@"Methods\MethodJigShearCalibration",
					@"Methods\MethodJustRecord",
					@"Methods\MethodPeel",
					@"Methods\MethodPull",
					@"Methods\MethodProbe",
					@"Methods\MethodLoopHeight",
					@"Methods\MethodScriptable",
					@"Methods\MethodShear",
					@"Methods\MethodShearWithScratch",
					@"Methods\MethodWeightCalibration",
					@"Methods\MethodAOI",
					"Libraries WELRORA\\MeasurementAOI",
					@"Libraries\WELRORA.WaferMapImportKlarf",
					@"Libraries\WELRORA.WaferMapImportInf",
					"Libraries WELRORA\\WELRORA.ViewGraphsImplDynamicDataDisplay",
					"Libraries WELRORA\\WELRORA.ReportGeneratorUsingStimulsoft",
					@"Libraries WELRORA\AutomationModel",
					@"Components\Algorithms\WELRORA.FindFocusContinueMoving",
				});
			}
			else
			{
				res.AddRange(new List<string>
				{
					".",
					@"Components\Methods",
					@"Components\MeasurementUnits",
					@"Components\Syvelia",
					@"Components\WaferMapFormatImplementations",
					@"Components\AllViewGraphsImplementations",
					@"Components\ReportGeneratorImplementations",
					@"Components\WELRORA.FindFocusContinueMoving",
				});
			}

			// These four locations are searched in both layouts, so they are appended after the
			// branch.
			res.AddRange(new List<string>
			{
				@"Components\GraphEngines\WELRORA.GraphEngineSyncfusion",
				@"Components\WELRORA.Tweezer",
				@"Components\WELRORA.WorkholderStripsAutomaticallyAdjustable",
				@"Components\Evaluator\WELRORA.CSEvaluator"
			});

			return res;
		}

		/// <summary>
		/// Yields the single relative directory "Components" for either value of the flag;
		/// GetAvailableAssemblyPaths searches it recursively.
		/// </summary>
		private static List<string> GetDirectoriesOptionalMEFExtensions(bool runningFromDevelopmentEnvironment)
		{
			return new List<string>
			{
				"Components",
			};
		}

		/// <summary>
		/// Entries here are kept out of the set of entry-assembly references that
		/// GetAllOptionMEFComponents subtracts, so a matching assembly can stay optional.
		/// </summary>
		internal static List<string> optionalItemsWithHardReference = new List<string>
		{
			"WELRORA.Mock.Camera"
		};

		/// <summary>
		/// Produces the fixed component list in four steps: catalog the fixed locations, list their
		/// assemblies, drop most assemblies that the entry executable references directly, then
		/// convert them to relative paths and MEFAssemblyNameAndPath entries. A cancellation check
		/// runs between steps, so a cancelled token raises OperationCanceledException before the
		/// next stage starts.
		/// </summary>
		internal static List<MEFAssemblyNameAndPath> ComposeMEFGraphFixed(
			bool runningFromDevelopmentEnvironment,
			IEnumerable<string> searchStrings,
			Uri absUri,
			CancellationToken cancellationToken)
		{
			Utils.ReportProgress("Composing MEF graph, fixed part: Get locations for fixed extensions");

			// Locations of fixed MEF extensions
			var locationsForFixedExtensions = GetLocationsForFixedExtensions(runningFromDevelopmentEnvironment);

			Trace.WriteLine(
				"MEF fixedLocations:" + Environment.NewLine
				+ Utils.ToString(locationsForFixedExtensions)
				);

			cancellationToken.ThrowIfCancellationRequested();

			// searchStrings restricts the catalog to file names matching the WELRORA and
			// AutomationModel patterns chosen in ComposeMEFGraph.
			var aggregateCatalog = Utils.GetAggregateCatalog(
				locationsForFixedExtensions,
				searchStrings
				);

			Utils.ReportProgress("Composing MEF graph, fixed part: Get all fixed assemblies");

			cancellationToken.ThrowIfCancellationRequested();

			// Fixed assemblies, containing MEF components
			var assembliesContainingComponentsFixed = aggregateCatalog.GetAllAssemblies();

			cancellationToken.ThrowIfCancellationRequested();

			// Remove the referenced libraries from the list of WELRORA.* libraries
			var execAsm = Assembly.GetEntryAssembly();
			// With no entry assembly, as in some hosting setups, this filtering is skipped and
			// every catalogued assembly stays in the fixed list.
			if (execAsm != null)
			{
				// The names subtracted from the referenced assemblies stay in the fixed list.
				// Matching is by substring, so every reference whose name contains
				// "WELRORA.SensorAssemblies" is kept as a fixed component.
				var refs = execAsm.GetReferencedAssemblies().Substract(
					new []
					{
						"WELRORA.SensorAssemblies"
					}
				);

				// Assemblies already referenced by the executable are taken out here, apart from
				// those kept by the exclusion above.
				assembliesContainingComponentsFixed = assembliesContainingComponentsFixed.Substract(refs);
			}

			cancellationToken.ThrowIfCancellationRequested();

			Trace.WriteLine(
				@"-- MEF assembliesContainingComponentsFixed:" + Environment.NewLine
				+ Utils.ToString(assembliesContainingComponentsFixed)
				);

			// Fixed assemblies, with relative paths
			var relativePathsFixed = assembliesContainingComponentsFixed.AssembliesToRelativePaths(absUri);

			cancellationToken.ThrowIfCancellationRequested();

			Trace.WriteLine(
				@"-- MEF relativePathsFixed:" + Environment.NewLine
				+ Utils.ToString(relativePathsFixed)
				);

			// Fixed assemblies, converted from relative paths
			var mefAssembliesFixed = MEFAssemblyNameAndPath.FromRelativePaths(relativePathsFixed);

			cancellationToken.ThrowIfCancellationRequested();

			Trace.WriteLine(
				@"-- MEF mefAssembliesFixed:" + Environment.NewLine
				+ Utils.ToString(mefAssembliesFixed)
				);
			// These relative entries become the subtraction set for the optional list in
			// GetAllOptionMEFComponents.
			return mefAssembliesFixed;
		}

		/// <summary>
		/// Lists every optional component candidate, without any selection state. The result
		/// depends on the fixed list, so ComposeMEFGraphFixed must run first. Duplicates are
		/// removed using MEFAssemblyNameAndPath equality, and the fixed entries are subtracted
		/// before the entry-assembly references.
		/// </summary>
		internal static List<MEFAssemblyNameAndPath> GetAllOptionMEFComponents(
			bool runningFromDevelopmentEnvironment,
			IEnumerable<MEFAssemblyNameAndPath> mefAssembliesFixed,
			IEnumerable<string> searchStrings,
			Uri absUri,
			CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			// Optional components
			var directoriesOptionalMEFExtensions = GetDirectoriesOptionalMEFExtensions(runningFromDevelopmentEnvironment);

			cancellationToken.ThrowIfCancellationRequested();

			Utils.ReportProgress(
				"Composing MEF graph, get all optional parts: Get all directories with optional assemblies"
				);

			// The paths are found relative to the current working directory, because the directory
			// names are relative.
			var availableAssemblyPaths = GetAvailableAssemblyPaths(directoriesOptionalMEFExtensions, searchStrings);

			cancellationToken.ThrowIfCancellationRequested();

			Utils.ReportProgress(
				"Composing MEF graph, get all optional parts: Get all optional assemblies"
				);

			// List of all optional assemblies
			var allMefAssembliesOptional = MEFAssemblyNameAndPath.GetSelectableMEFAssemblies(availableAssemblyPaths, absUri);

			cancellationToken.ThrowIfCancellationRequested();

			Utils.ReportProgress(
				"Composing MEF graph, get all optional parts: Remove duplicates, fixed assemblies and referenced assemblies"
				);

			// Remove duplicates
			allMefAssembliesOptional = allMefAssembliesOptional.Distinct().ToList();

			// Substract the fixed assemblies from the list of optional assemblies
			allMefAssembliesOptional = MEFAssemblyNameAndPath.Substract(allMefAssembliesOptional, mefAssembliesFixed, false);

			// Substract the referenced libraries from the list of WELRORA.* optional libraries
			var execAsmRef = Assembly.GetEntryAssembly()?.GetReferencedAssemblies();
			// Same null guard as in the fixed part: without an entry assembly, no references are
			// subtracted.
			if (execAsmRef != null)
			{
				// References matching optionalItemsWithHardReference are removed from the
				// subtraction set. "WELRORA.Mock.Camera" therefore stays selectable even though
				// the executable references it.
				var refs = execAsmRef
					                .Substract(optionalItemsWithHardReference);

				// The subtraction set holds the executable's references minus
				// optionalItemsWithHardReference.
				allMefAssembliesOptional = MEFAssemblyNameAndPath.Substract(
					allMefAssembliesOptional, refs);
			}

			// The list still holds newly found assemblies; selection state is applied later by
			// ComposeMEFGraphOptional.
			return allMefAssembliesOptional;
		}

		/// <summary>
		/// Builds the selectable optional list. The order of steps matters: the previous or legacy
		/// selection is applied first, then the forced selections, then descriptions and group
		/// names, which ComposeMEFGraph sorts on afterwards.
		/// </summary>
		private static List<SelectableMEFAssemblyNameAndPath> ComposeMEFGraphOptional(
			bool runningFromDevelopmentEnvironment,
			IEnumerable<MEFAssemblyNameAndPath> mefAssembliesFixed,
			IList<SelectableMEFAssemblyNameAndPath> previousMefAssembliesOptional,
			IEnumerable<string> searchStrings,
			Uri absUri,
			string absPathToCallingApplication,
			CancellationToken cancellationToken)
		{
			var allMefAssembliesOptional = GetAllOptionMEFComponents(
				runningFromDevelopmentEnvironment,
				mefAssembliesFixed,
				searchStrings,
				absUri,
				cancellationToken);

			cancellationToken.ThrowIfCancellationRequested();

			// The newly discovered set is only written to the trace; the returned list is built
			// from allMefAssembliesOptional.
			var newlyDiscoveredOptionalAssemblies
			  = MEFAssemblyNameAndPath.Substract(allMefAssembliesOptional, previousMefAssembliesOptional, true);

			Trace.WriteLine(
				@"newlyDiscoveredOptionalAssemblies ="
				+ Environment.NewLine
				+ Utils.ToString(newlyDiscoveredOptionalAssemblies)
				);

			Utils.ReportProgress(
				"Composing MEF graph, optional part: Import previous configuration"
				);

			// Put the previous selection into account
			List<SelectableMEFAssemblyNameAndPath> mefAssembliesOptional;
			// A null or empty previous list counts as a first run, so the legacy settings flags
			// decide the initial selection.
			if (!previousMefAssembliesOptional.IsNullOrEmpty())
			{
				mefAssembliesOptional = SelectableMEFAssemblyNameAndPath.TakePreviousSelectionIntoAccount(
						allMefAssembliesOptional, previousMefAssembliesOptional);
			}
			else
			{
				Utils.ReportProgress(
					"Composing MEF graph, optional part: Get locations for fixed extensions"
					);

				// On a first run, the legacy table from the application settings supplies the
				// selection.
				var optionalMEFExtensionsLegacy = GetOptionalMEFExtensionsLegacy();
				mefAssembliesOptional = MEFOptionalComponentLocation
					                        .TakePreviousSelectionIntoAccount(
						                        allMefAssembliesOptional,
						                        optionalMEFExtensionsLegacy);
			}

			// This step runs after the previous selection is applied, so the forced components end
			// up selected even if a saved configuration had them off.
			Utils.ReportProgress(
				"Composing MEF graph, optional part: Select components previously always enabled"
				);

			// Select components previously always enabled
			SelectComponentsPreviouslyAlwaysEnabled(mefAssembliesOptional);

			Utils.ReportProgress(
				"Composing MEF graph, optional part: Retrieve descriptions from components"
				);

			// Fill out the descriptions
			SelectableMEFAssemblyNameAndPath.FillOutDescriptionAndGroupName(absPathToCallingApplication, mefAssembliesOptional);

			// This is the list that ComposeMEFGraph sorts and hands back through its ref
			// parameter.
			return mefAssembliesOptional;
		}

		/// <summary>
		/// Sets IsSelected on matching entries and never clears it. A null sequence is ignored.
		/// Names are compared in lower case, so "welrora.tweezer" matches "WELRORA.Tweezer"; an
		/// entry whose Name is null would throw at the ToLower call.
		/// </summary>
		private static void SelectComponentsPreviouslyAlwaysEnabled(IEnumerable<SelectableMEFAssemblyNameAndPath> selectableMefAssemblies)
		{
			if (selectableMefAssemblies == null)
			{
				return;
			}

			var lowercaseNamesOfPreviouslyAlwaysEnabledComponents = new List<string>
			{
				"WELRORA.Tweezer".ToLower(),
				"WELRORA.FindFocusContinueMoving".ToLower()
			};

			foreach (var selectableMefAssembly in selectableMefAssemblies)
			{
				if (lowercaseNamesOfPreviouslyAlwaysEnabledComponents.Contains(selectableMefAssembly.Name.ToLower()))
				{
					selectableMefAssembly.IsSelected = true;
				}
			}
		}

		/// <summary>
		/// Composes the MEF graph as follows:
		/// - fixed extensions are looked for in a set of locations that depends on whether CondorSigma runs from the development environment
		/// - optional extensions are first composed, then the previous selection or the legacy options are applied, finally the descriptions are retrieved from the components.
		/// </summary>
		internal static void ComposeMEFGraph(
			bool runningFromDevelopmentEnvironment,
			out List<MEFAssemblyNameAndPath> mefAssembliesFixed,
			ref List<SelectableMEFAssemblyNameAndPath> mefAssembliesOptional,
			CancellationToken cancellationToken)
		{
			// mefAssembliesOptional comes in as the previously saved selection, which may be null
			// or empty, and is replaced with the newly composed list.
			Utils.ReportProgress("Composing MEF graph: ");

			// search strings, this is the filter for the assemblies being interesting for us
			var searchStrings = new List<string> { "WELRORA.*.dll", "WELRORA.*.exe", "AutomationModel.dll" };

			// The entry executable's location anchors both the relative-path conversion, through
			// absUri, and the description lookup, through absPathFileExecutable.
			var absPathFileExecutable = Assembly.GetEntryAssembly().Location;
			var absUri = new Uri(absPathFileExecutable);

			cancellationToken.ThrowIfCancellationRequested();

			mefAssembliesFixed = ComposeMEFGraphFixed(
				runningFromDevelopmentEnvironment,
				searchStrings,
				absUri,
				cancellationToken);

			// Fixed entries are ordered by Name using the default culture-sensitive string
			// comparison.
			mefAssembliesFixed.Sort((p, q) => p.Name.CompareTo(q.Name));

			cancellationToken.ThrowIfCancellationRequested();

			mefAssembliesOptional = ComposeMEFGraphOptional(
				runningFromDevelopmentEnvironment,
				mefAssembliesFixed,
				mefAssembliesOptional,
				searchStrings,
				absUri,
				absPathFileExecutable,
				cancellationToken);

			// Optional entries are ordered by GroupName, then by Description, which
			// FillOutDescriptionAndGroupName filled in during ComposeMEFGraphOptional.
			mefAssembliesOptional = mefAssembliesOptional
				.OrderBy(x=>x.GroupName)
				.ThenBy(x=>x.Description)
				.ToList();

			Utils.ReportProgress(
				"Composing MEF graph: Ready"
				);
		}

		/// <summary>
		/// Returns an aggregate catalog holding the assembly's catalog only when the assembly
		/// exposes at least one part. An assembly with no parts gives an empty aggregate catalog.
		/// </summary>
		internal static AggregateCatalog GetCatalog(string assemblyPath)
		{
			var aggregateCatalog = new AggregateCatalog();

			// A missing file is only traced; control still goes on to construct the catalog.
			if (!File.Exists(assemblyPath))
			{
				Trace.WriteLine("File '" + assemblyPath + "' does not exist");
			}

			var assemblyCatalog = new AssemblyCatalog(assemblyPath);

			// Enumerating Parts loads the assembly's types, so type-load failures surface here as
			// ReflectionTypeLoadException.
			try
			{
				// Check for errors composing the parts and add to catalog if no error
				if (assemblyCatalog.Parts.ToList().Count > 0)
				{
					aggregateCatalog.Catalogs.Add(assemblyCatalog);
				}
			}
			catch (ReflectionTypeLoadException)
			{
				// Cleanup errors are passed to Utils.HandleException with false instead of being
				// thrown, so the rethrow below still carries the original type-load exception.
				try
				{
					// Remove and dispose the assemblyCatalog before rethrowing
					aggregateCatalog.Catalogs.Remove(assemblyCatalog);
					assemblyCatalog.Dispose();
				}
				catch (Exception exception)
				{
					Utils.HandleException(exception, false);
				}

				// The caller receives the original ReflectionTypeLoadException with its stack
				// trace intact.
				throw;
			}

			return aggregateCatalog;
		}

		/// <summary>
		/// Collects full file paths for every pattern in every directory, searching all
		/// subdirectories. A file found in two directories appears once per directory; the caller
		/// removes duplicates later with Distinct.
		/// </summary>
		private static List<string> GetAvailableAssemblyPaths(
			IEnumerable<string> directoriesOptionalMEFExtensions,
			IEnumerable<string> searchPatterns)
		{
			var availableAssemblyPaths = new List<string>();

			foreach (var dir in directoriesOptionalMEFExtensions)
			{
				// A missing directory is traced and skipped, so an installation without a
				// Components folder simply yields no optional paths.
				if (!Directory.Exists(dir))
				{
					Trace.WriteLine("Directory '" + dir + "' does not exist");
					continue;
				}

				foreach (var searchPattern in searchPatterns)
				{
					// The enumeration is lazy, so file-system errors show up while the loop below
					// iterates.
					var files = Directory.EnumerateFiles(
						dir,
						searchPattern,
						SearchOption.AllDirectories);

					if (files != null)
					{
						foreach (var file in files)
						{
							availableAssemblyPaths.Add(file);
						}
					}
				}
			}

			return availableAssemblyPaths;
		}


		/// <summary>
		/// This keeps each item of things that contains none of the given strings, compared as
		/// case-sensitive substrings. With a null subtraction list every item is kept. Example:
		/// subtracting {"Mock"} from {"WELRORA.Mock.Camera", "WELRORA.Tweezer"} leaves only
		/// "WELRORA.Tweezer".
		/// </summary>
		private static List<string> Substract(IEnumerable<string> things, IEnumerable<string> partialStringsOfThingsToSubstract)
		{
			// When things itself is null, ToList throws ArgumentNullException; only a null
			// subtraction list is handled here.
			if (partialStringsOfThingsToSubstract == null)
			{
				Trace.WriteLine("  Nothing to substract");
				return things.ToList();
			}

			var res = new List<string>();

			foreach (var aThing in things)
			{
				// Each item is tested against every subtraction string, so the cost grows with the
				// product of the two list sizes.
				if (!partialStringsOfThingsToSubstract.Any(aStringToSubstract => aThing.Contains(aStringToSubstract)))
				{
					res.Add(aThing);
				}
			}

			return res;
		}
	}
}
