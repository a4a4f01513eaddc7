/*
 * Keeps a cached list of configured data exporters and sends SPC measurement data to them in four
 * modes: clipboard, per sample, per measurement and automation. LoadAvailableExports must run
 * first, because it fills the cached list and the four mode flags that every Perform method checks
 * before doing any work. Each Perform method asks the data provider for a data-structure
 * dictionary, fills it for a sample and measurement number pair, and passes the dictionaries to
 * each enabled exporter of the matching mode. Sample and measurement exports also pass picture
 * paths, and they mark the sample or the measurement results as exported only when the export
 * counts as successful.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SPCModel.Services
{
    public static class ExportServices
    {
        /// <summary>
        /// Stays null until LoadAvailableExports succeeds; if loading throws, the previous list and
        /// flags are kept unchanged.
        /// </summary>
        static List<WELRORA.SigmaInterfaces.ISPCDataExport> _availableExports;
        /// <summary>
        /// These four flags are recomputed together from the list; each is true only when at least
        /// one enabled exporter of its kind exists.
        /// </summary>
        static bool _hasClipboardExports;
        static bool _hasSampleExports;
        static bool _hasMeasurementExports;
        static bool _hasAutomationExports;
        private const int amountOfPicturePathsExported = 2;

        public static bool HasClipBoardExports()
        {
            return _hasClipboardExports;
        }

        public static bool HasMeasurementExports()
        {
            return _hasMeasurementExports;
        }

        public static bool HasSampleExports()
        {
            return _hasSampleExports;
        }

        public static bool HasAutomationExports()
        {
            return _hasAutomationExports;
        }

        /// <summary>
        /// Returns an empty list when settings or the data provider are missing. Otherwise the
        /// export settings are loaded against a structure definition filled from the last sample
        /// and measurement in the database, and the exporters from the settings that are marked
        /// AlwaysEnabled are merged in.
        /// </summary>
        public static List<ISPCDataExport> GetAllAvailabeExports()
        {
            List<ISPCDataExport> availableExports = new List<ISPCDataExport>();
            var settings = SPCModel.GetSPCDataProviderSettings();
            var dataprovider = SPCModel.GetSPCDataProviderInterface();
            if (settings != null && dataprovider != null)
            {
                var dataStructure = dataprovider.ExportDataStructureDefinition();
                var lastSampleNrInDB = dataprovider.GetLastSampleNrInDatabase();
                var lastMeasurementNrInDB = dataprovider.GetLastMeasurementNr(lastSampleNrInDB);
                // The final false matches the clipboard path; only the sample and automation paths
                // pass true, and only for the last row.
                dataprovider.FillDataStructureDefinition(dataStructure, lastSampleNrInDB, lastMeasurementNrInDB, false);
                var dirs = SPCModel.GetApplicationDirectories();
                var loadedCSVExporters = settings?.AvailableExportTypes;
                var loadedExportSettings = SPCDataExportList.LoadExportSettings(dirs.BaseDir, loadedCSVExporters, dataStructure);

                if (loadedExportSettings != null) availableExports.AddRange(loadedExportSettings.ToList());
                // An AlwaysEnabled exporter is added only if the list does not already contain an
                // equal instance, so one that the loaded settings already returned is not listed
                // twice.
                foreach (var item in loadedCSVExporters)//add all items that have the property AlwaysEnabled set to true
                {
                    if (item.AlwaysEnabled)
                    {
                        if (!availableExports.Contains(item))
                        {
                            availableExports.Add(item);
                        }
                    }
                }
            }

            return availableExports;
        }


        /// <summary>
        /// Call this before any Perform method; the Perform methods otherwise see false flags or a
        /// null list and return without exporting. Exceptions go to Utils.HandleException instead
        /// of the caller.
        /// </summary>
        public static void LoadAvailableExports()
        {
            try
            {
                _availableExports = GetAllAvailabeExports();

                if (_availableExports != null)
                {
                    // Clipboard counts only Sample-mode exporters with ToClipBoard set; the other
                    // three flags exclude clipboard exporters, so a Measurement or Automation
                    // exporter with ToClipBoard set enables nothing.
                    _hasClipboardExports = _availableExports.Exists(a =>
                        a.ExportMode == WELRORA.SigmaInterfaces.ENExportModes.Sample &&
                        a.EnableExport &&
                        a.ToClipBoard);
                    _hasSampleExports = _availableExports.Exists(a =>
                        a.ExportMode == WELRORA.SigmaInterfaces.ENExportModes.Sample &&
                        a.EnableExport &&
                        !a.ToClipBoard);
                    _hasMeasurementExports = _availableExports.Exists(a =>
                        a.ExportMode == WELRORA.SigmaInterfaces.ENExportModes.Measurement &&
                        a.EnableExport &&
                        !a.ToClipBoard);
                    _hasAutomationExports = _availableExports.Exists(a =>
                        a.ExportMode == WELRORA.SigmaInterfaces.ENExportModes.Automation &&
                        a.EnableExport &&
                        !a.ToClipBoard);
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e);
            }
        }

        /// <summary>
        /// Copies one sample's measurements through the enabled clipboard exporters. A false flag
        /// only shows a warning and returns, but an empty filtered list shows a warning and also
        /// throws SpcModelException with NoClipboardExportsDefined.
        /// </summary>
        public static void PerformClipboardCopy(List<ISPCMeasurement> measurementsInSample)
        {
            if (_hasClipboardExports == false)
            {
                Utils.MessageBoxImpl.MessageBoxShow(
                    "No clipboard exports available. Make sure to define a clipboard export in the SPC exports screen.",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning,
                    MessageBoxResult.OK);

                return;
            }

            var sd = SPCModel.GetSPCDataProviderInterface();

            var clipboardExports = _availableExports.FindAll(a => a.ExportMode == ENExportModes.Sample &&
                                                                  a.EnableExport == true &&
                                                                  a.ToClipBoard == true);

            if (Utils.IsNullOrEmpty(clipboardExports))
            {
                Utils.MessageBoxImpl.MessageBoxShow(
                    "No clipboard exports available. Make sure to define a clipboard export.",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning,
                    MessageBoxResult.OK);
                throw new SpcModelException("No clipboard exports defined or enabled", SpcModelErrors.NoClipboardExportsDefined);
            }

            if (measurementsInSample != null)
            {
                // Ordering by MeasurementNr makes the exporters receive the rows in measurement
                // order, whatever order the caller used.
                var sorted = measurementsInSample.OrderBy(m => m.MeasurementNr);

                if (measurementsInSample.Count() > 0)
                {
                    List<Dictionary<string, object>> dataStructures = new List<Dictionary<string, object>>();

                    foreach (ISPCMeasurement spcmeasurement in sorted)
                    {
                        // Every measurement gets its own new dictionary, because the list keeps
                        // all of them until the exporters run.
                        var dataStructureForExport = sd.ExportDataStructureDefinition();
                        sd.FillDataStructureDefinition(dataStructureForExport, spcmeasurement.SampleNr, spcmeasurement.MeasurementNr, false);
                        dataStructures.Add(dataStructureForExport);
                    }

                    // The dictionaries are filled on the calling thread; only the RunExport calls
                    // go through TaskServices.RunTask, and its result is not awaited or checked
                    // here.
                    WELRORA.Wpf.MVVM.TaskServices.RunTask("ExportServices.PerformClipboardCopy", () =>
                        {
                            foreach (var item in clipboardExports)
                            {
                                item.RunExport(dataStructures);
                            }
                        });

                    // The sample number is read from the first item of the unsorted input list.
                    Utils.ReportProgress(string.Format("Clipboard export of sample {0} was succesful", measurementsInSample?.FirstOrDefault()?.SampleNr));
                }
            }
        }

        /// <summary>
        /// Returns silently when no automation exporter is enabled. The provider returns pairs that
        /// are used as sample number (Item1) and measurement number (Item2) in the order given,
        /// without sorting.
        /// </summary>
        internal static async Task PerformAutomationExportAsync(int automationNr, int runNr, string filter, bool filterWithExactMatch, bool filterDesignation)
        {
            if (_hasAutomationExports == false)
            {
                return;
            }

            var automationExports = _availableExports.FindAll(a => a.ExportMode == ENExportModes.Automation &&
                                                                  a.EnableExport == true &&
                                                                  a.ToClipBoard == false);
            if (automationExports == null || automationExports.Count == 0) return;

            var sd = SPCModel.GetSPCDataProviderInterface();

            var measurementNrs = sd.GetMeasurementsForAutomation(automationNr, runNr, filter, filterWithExactMatch, filterDesignation);

            List<Dictionary<string, object>> dataStructures = new List<Dictionary<string, object>>();
            int maxCount = measurementNrs.Count;
            int count = 1;
            foreach( var item in measurementNrs )
            {
                var dataStructureForExport = sd.ExportDataStructureDefinition();
                // Only the final pair is filled with the last flag set: for three pairs the flags
                // are false, false, true.
                sd.FillDataStructureDefinition(dataStructureForExport, item.Item1, item.Item2, count == maxCount);
                dataStructures.Add(dataStructureForExport);
                count++;
            }

            // The task description names the automation, run and filter so that the run can be
            // identified in task reporting.
            await WELRORA.Wpf.MVVM.TaskServices.RunTask($"{nameof(ExportServices)}.{nameof(PerformAutomationExportAsync)} for automation number {automationNr}, run number {runNr} and filter '{filter}'", () =>
            {
                foreach (var item in automationExports)
                {
                    item.RunExport(dataStructures);
                }
            });
        }

        /// <summary>
        /// When checkifalreadyexported is true, a sample whose Export flag is already set is
        /// skipped with a progress message; pass false to export it again.
        /// </summary>
        internal static void PerformSampleExport(ISPCSample sample, IList<ISPCMeasurement> measurementsInSample, bool checkifalreadyexported = true)
        {
            if (_hasSampleExports == false)
            {
                return;
            }

            var sd = SPCModel.GetSPCDataProviderInterface();

            if (sample == null || measurementsInSample == null) return;
            if (_availableExports == null || _availableExports.Count == 0) return;

            var sampleExports = _availableExports.FindAll(a => a.ExportMode == ENExportModes.Sample &&
                                                                 a.EnableExport == true && 
                                                                 a.ToClipBoard == false);

            if (sampleExports == null || sampleExports.Count == 0) return;

            if (checkifalreadyexported && sample.Export == true)
            {
                Utils.ReportProgress(String.Format("Sample {0} already exported. Open the sample, right click and trigger, then close the sample to export the data again", sample.SampleNr));
                return;
            }

            // The list is cast to IEnumerable so that the LINQ Count and OrderBy are used; an
            // empty list exports nothing and leaves sample.Export unchanged.
            if ((measurementsInSample as IEnumerable<ISPCMeasurement>).Count() > 0)
            {
                var sorted = (measurementsInSample as IEnumerable<ISPCMeasurement>).OrderBy(m => m.MeasurementNr);
                Utils.Time(() =>
                {
                    PerformSampleExport(sample, sd, sampleExports, sorted);
                });
            }
        }


        /// <summary>
        /// Fills one dictionary per measurement and flags the last one, then runs every exporter
        /// even after one fails. sample.Export becomes true only if all of them return true.
        /// </summary>
        static void PerformSampleExport(ISPCSample sample, ISPCDataProviderInterface spcDataProviderInterface, IEnumerable<ISPCDataExport> sampleExports, IOrderedEnumerable<ISPCMeasurement> sorted)
        {
            List<Dictionary<string, object>> dataStructures = new List<Dictionary<string, object>>();
            var directories = SPCModel.GetApplicationDirectories();

            // sorted is a lazy OrderBy, so Count, the foreach and the Select below each sort it
            // again.
            int maxCount = sorted.Count();
            int count = 1;
            foreach (ISPCMeasurement spcmeasurement in sorted)
            {
                Dictionary<string, object> dataStructureForExport = spcDataProviderInterface.ExportDataStructureDefinition();
                spcDataProviderInterface.FillDataStructureDefinition(dataStructureForExport, spcmeasurement.SampleNr, spcmeasurement.MeasurementNr, count == maxCount);
                dataStructures.Add(dataStructureForExport);
                count++;
            }

            bool exportOK = true;

            // One path per distinct picture pattern: measurements with patterns a, a, b produce
            // two paths, PictureDir combined with a and PictureDir combined with b.
            var picturePathArray = sorted.Select(m => System.IO.Path.Combine(directories.PictureDir, m.MeasurementPicturePattern)).Distinct().ToList<string>();

            var picturePathForSamplePicture = CondorSigma.BaseMeasurement.SuggestPictureFileNameForSamplePicture(directories.PictureDir, sample.SampleNr);

                foreach (var item in sampleExports)
                {
                    if (!item.RunExport(dataStructures, picturePathForSamplePicture, picturePathArray))
                    {
                        exportOK = false;
                    }
                }

                if (exportOK)
                {
                    sample.Export = true;
                }
        }

        /// <summary>
        /// Exports each measurement separately, ordered by sample number and then by measurement
        /// number. A single dictionary is reused and refilled before every exporter call, so an
        /// exporter must not keep it past RunExport.
        /// </summary>
        public static void PerformMeasurementExport(List<ISPCMeasurement> spcMeasurements)
        {
            if (spcMeasurements == null) return;

            if (_hasMeasurementExports == false)
            {
                return;
            }

            var spcDataProviderInterface = SPCModel.GetSPCDataProviderInterface();
            var directories = SPCModel.GetApplicationDirectories();
            if (spcMeasurements?.Count < 1) return;
            if (_availableExports == null || _availableExports.Count == 0) return;

            var measurementExports = _availableExports.FindAll(a => a.ExportMode == ENExportModes.Measurement &&
                                                                    a.EnableExport == true && 
                                                                    a.ToClipBoard == false);
            if (measurementExports?.Count < 1) return;
            bool exportOK = true;

            Dictionary<string, object> dataStructureForExport = spcDataProviderInterface.ExportDataStructureDefinition();
            var sorted = (spcMeasurements as IEnumerable<ISPCMeasurement>).OrderBy(m => m.SampleNr).ThenBy(m => m.MeasurementNr).ToList();

            HashSet<string> usedPictureFileNames = new HashSet<string>();

                foreach (var spcmeasurement in sorted)
                {
                    exportOK = true;
                    foreach (var item in measurementExports)
                    {
                        spcDataProviderInterface.FillDataStructureDefinition(dataStructureForExport, spcmeasurement.SampleNr, spcmeasurement.MeasurementNr);
                        try
                        {
                            // The name is the sample picture name derived from SampleNr, and it is
                            // recorded after every successful RunExport. For that reason only the
                            // first successful call for each sample receives it, and every later
                            // exporter or measurement of that sample gets null. For example, with
                            // two exporters and measurements 5/1 and 5/2, only the first exporter
                            // for 5/1 receives the name.
                            var measurementPictureFileName = CondorSigma.BaseMeasurement.SuggestPictureFileNameForSamplePicture(directories.PictureDir, spcmeasurement.SampleNr);
                            measurementPictureFileName = usedPictureFileNames.Contains(measurementPictureFileName) ? null : measurementPictureFileName;
                            if (!item.RunExport(new List<Dictionary<string, object>>() { dataStructureForExport }, measurementPictureFileName, new List<string>() { Path.Combine(directories.PictureDir, spcmeasurement.MeasurementPicturePattern) }))
                            {
                                exportOK = false;
                                // The break skips the remaining exporters for this measurement.
                                // exportOK is reset for each measurement, so a failure only stops
                                // this measurement's results being flagged.
                                break;
                            }

                            usedPictureFileNames.Add(measurementPictureFileName);
                        }
                        catch (Exception e)
                        {
                            // An exception marks the measurement as failed but, unlike a false
                            // return, does not break out of the loop: the remaining exporters
                            // still run.
                            exportOK = false;
                            Utils.HandleException(e);
                        }
                    }

                    // On success, the Export flag of every result is set inside an action handed
                    // to TaskServices.PerformInvokeDispatcherAction.
                    if (exportOK)
                    {
                        var resultwithresultlines = spcmeasurement.SPCMeasurementResults;
                        if (resultwithresultlines != null)
                        {
                            foreach (var result in resultwithresultlines)
                            {
                                TaskServices.PerformInvokeDispatcherAction(() =>
                                {
                                    result.Export = exportOK;
                                }, nameof(PerformMeasurementExport));
                            }
                        }
                    }
                }

                // Save runs once after all the measurements, whether or not any of them failed.
                spcDataProviderInterface.Save();
        }
    }//ExportServices
}
