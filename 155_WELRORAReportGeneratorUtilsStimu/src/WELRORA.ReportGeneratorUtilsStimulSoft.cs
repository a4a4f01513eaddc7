/*
 * Builds a Stimulsoft report of measurement results and their statistics, which can then be
 * previewed, edited or exported. Each public constructor picks a set of measurement rows:
 * pre-queried rows, a where clause, one sample, one sensor, a list of measurements or a single
 * measurement. It turns the statistic objects into flat print records, loads a report template and
 * registers the lists with the report under fixed data-source names. Rows are converted by
 * GetPrintMeasurementData, which keeps per-instance caches of the last result type, method
 * history, tester and sensor, so consecutive rows of the same kind reuse converters and skip
 * repository lookups. Converters and unit texts per result type come from GetUnitSettings. All
 * filling runs with the thread culture set to invariant and restored afterwards, and the owner
 * disposes the instance to release the report.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using Stimulsoft.Report;
using WELRORA.CondorSigma;
using WELRORA.MeasurementResultStats;
using WELRORA.ResultCodesCore;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Calibration;
using WELRORA.SigmaInterfaces;
using WELRORA.Statistics;
using WELRORA.StatisticsSpcAware;
using GeneralStatisticsWithCategory = WELRORA.StatisticsSpcAware.GeneralStatisticsWithCategory;
using WELRORA.UtilsManaged;
using UtilsSQLServer;


namespace WELRORA.ReportGeneratorUtilsStimulsoft
{
    /// <summary>
    /// One instance produces one report. The row caches and running counters are instance fields
    /// that no fill method resets, so every fill on an instance continues from the state the
    /// previous rows left behind.
    /// </summary>
    public class PrintMeasurementsReport : IDisposable
    {
        #region Private members 

        /// <summary>
        /// Culture passed to every converter call and to string.Format. The invariant default is
        /// replaced by the culture given to the constructor. The thread culture is forced to
        /// invariant separately while the report is filled.
        /// </summary>
        private readonly CultureInfo userculture = CultureInfo.InvariantCulture;

        /// <summary>
        /// Created with the instance, filled by the template load and the RegData calls, and
        /// disposed in Dispose. Every public method works on this one report object.
        /// </summary>
        private StiReport report = new Stimulsoft.Report.StiReport();

        /// <summary>
        /// Supplies ReportDir for loading the template and PictureDir for the per-measurement
        /// picture search, and is handed on to the export helper.
        /// </summary>
        private readonly IApplicationDirectories applicationDirectories;

        /// <summary>
        /// Gives the configured template names for the measurement report and the GRR report. The
        /// default file names below are passed alongside them.
        /// </summary>
        private readonly IReportNameProvider reportNameProvider;

        /// <summary>
        /// Source of measurement rows, sample form items, method, tester and sensor histories,
        /// calibration measurements and result codes. Several fill methods do nothing when it is
        /// null.
        /// </summary>
        private readonly ISPCDataProviderInterface repository;

        /// <summary>
        /// Default template file name handed to the loader together with the configured measurement
        /// report name.
        /// </summary>
        private const string defaultMeasurementReportName = "ReportMeasurements.mrt";

        /// <summary>
        /// Default template file name handed to the loader together with the configured GRR report
        /// name.
        /// </summary>
        private const string defaultGRRReportName = "ReportGRRMeasurements.mrt";

        /// <summary>
        /// Set only by FillGRRStatistics and registered as the GRRStatistics data source by the two
        /// sensor-based constructors.
        /// </summary>
        private PrintGRRStatistics grrstatistics;

        /// <summary>
        /// Print rows built by whichever FillMeasurementData overload the constructor calls.
        /// FillGRRStatistics reads their Difference values afterwards.
        /// </summary>
        private List<PrintMeasurementData> measurements;

        /// <summary>
        /// One record per sample of each result type, carrying the SPC control limits for averages
        /// and standard deviations, registered as SampleStatistics.
        /// </summary>
        private List<PrintStatisticalData> printstatsamplist;

        /// <summary>
        /// Statistics-over-statistics rows across samples. This list and the two similar lists
        /// below are rebuilt together by FillStatisticsOverStatistics.
        /// </summary>
        private List<PrintStatisticsOverStatistics> printstatoverstatsamplist;

        /// <summary>
        /// Name of the SPC field used for grouping, resolved by FillGroupStatistics. The
        /// pre-queried-row fill uses it to copy each sample's matching form item into GroupItem, so
        /// group statistics must be filled before that fill runs.
        /// </summary>
        private string groupname;

        /// <summary>
        /// Per-group records, numbered from 1 within each result type.
        /// </summary>
        private List<PrintStatisticalData> printstatgrouplist;

        private List<PrintStatisticsOverStatistics> printstatoverstatgrouplist;

        /// <summary>
        /// Per result-code (grading) records built from each result type's rcod_stats.
        /// </summary>
        private List<PrintStatisticalData> printstatgradinglist;

        private List<PrintStatisticsOverStatistics> printstatoverstatgradinglist;

        /// <summary>
        /// One record per result type over all results. Some constructors register it both as a
        /// data source and as the AllStatistics business object.
        /// </summary>
        private List<PrintStatisticalData> printallstatlist;

        /// <summary>
        /// Form field items of every sample seen so far. A sample's items are fetched and appended
        /// once, and the same list object is registered under two data-source names.
        /// </summary>
        private List<ISPCFieldItemsForSample> sampleformitems;

        /// <summary>
        /// Result number of the previous row. A byte result number can never equal -1, so the first
        /// row always loads converters and the unit.
        /// </summary>
        private int prevresultnr = -1;

        /// <summary>
        /// Unit text for the cached result type, assigned together with the three cached converters
        /// below.
        /// </summary>
        private string unit = "";

        /// <summary>
        /// Tester history number compared before reloading the tester. It starts at 0.
        /// </summary>
        private int prevtesterhistorynr = 0;

        /// <summary>
        /// Sensor history number of the cached assembly. Together with assembly, it decides whether
        /// sensor details are reloaded for a row.
        /// </summary>
        private int prevsensorhistorynr = 0;

        /// <summary>
        /// Display name of the cached result type, copied to every row until the result number
        /// changes.
        /// </summary>
        private string prevresulttype = null;

        /// <summary>
        /// Tester name carried forward, so a row whose tester was not loaded for that row shows the
        /// name from an earlier row.
        /// </summary>
        private string prevtestername = null;

        /// <summary>
        /// Sensor type carried to rows that share the cached sensor history. It becomes null when
        /// the cached assembly holds a different sensor than the row names.
        /// </summary>
        private string prevsensortype = null;

        /// <summary>
        /// Sensor name carried the same way as the sensor type, and cleared under the same
        /// condition.
        /// </summary>
        private string prevsensorname = null;

        /// <summary>
        /// Last calibration time of the cached sensor. It keeps the default value until a sensor
        /// with calibration data is found.
        /// </summary>
        private DateTimeOffset prevcalldatetime = new DateTimeOffset();

        /// <summary>
        /// Numeric force converter used for the GRR figures and for comparer and difference values,
        /// whatever the row's result type.
        /// </summary>
        private UtilsManaged.CalculateForceToUserPreference calcforceformatter = new UtilsManaged.CalculateForceToUserPreference();

        /// <summary>
        /// Plain force formatter, used here only for the sensor force range text of the GRR
        /// statistics.
        /// </summary>
        private UtilsManaged.FormatterForceToUserPreference formforceformatter = new UtilsManaged.FormatterForceToUserPreference();

        /// <summary>
        /// Higher-precision force formatter for GRR figures, comparer values, differences and the
        /// result text of rows that have a comparer.
        /// </summary>
        private UtilsManaged.AccurateFormatterForceToUserPreference accuformforceformatter = new UtilsManaged.AccurateFormatterForceToUserPreference();

        /// <summary>
        /// Tester cached from the last tester history lookup. A null value forces a reload on the
        /// next row.
        /// </summary>
        private ITester tester;

        /// <summary>
        /// Sensor assembly cached from the last sensor history lookup.
        /// </summary>
        private ISensorAssembly assembly;

        /// <summary>
        /// Converters for the cached result type. calcconverter gives a numeric value in the user's
        /// unit and is null for ADC results. formconverter and accuconverter produce text.
        /// </summary>
        private IValueConverter calcconverter;

        private IValueConverter formconverter;

        private IValueConverter accuconverter;

        /// <summary>
        /// Formats measured test time using the time preset's own culture rather than userculture.
        /// </summary>
        private FormatterTimeToUserPreference formtimeformatter = new UtilsManaged.FormatterTimeToUserPreference();

        /// <summary>
        /// Result type of the cached result number. Every row's fail-limit check uses it.
        /// </summary>
        private TestResultType testtype;

        /// <summary>
        /// Method setting loaded by method number whenever the method history changes. It supplies
        /// spec and fail limits for later rows and keeps its value for rows without a method
        /// history.
        /// </summary>
        private IMethod currentmethodsetting;

        /// <summary>
        /// 0 means that no method history has been loaded yet.
        /// </summary>
        private int prevMethodHistoryNr = 0;

        /// <summary>
        /// Settings text for the current method history. It is null when the history or its setting
        /// could not be loaded.
        /// </summary>
        private string methodsetting = null;

        /// <summary>
        /// Running counters. seqcnt counts rows within a run of equal sample numbers and rescnt
        /// counts rows within a run of equal measurement numbers. prevsampnr and prevseqnr hold the
        /// values they compare against.
        /// </summary>
        private int prevsampnr = 0;

        private int prevseqnr = 0;

        private int seqcnt = 0;

        private int rescnt = 0;

        /// <summary>
        /// Shared by all public constructors to store the dependencies. Nothing is filled here, and
        /// the culture argument replaces the invariant default of userculture.
        /// </summary>
        private PrintMeasurementsReport(ISPCDataProviderInterface repository, IApplicationDirectories applicationDirectories, IReportNameProvider reportNameProvider, CultureInfo userCulture)
        {
            this.repository = repository;
            this.applicationDirectories = applicationDirectories;
            this.reportNameProvider = reportNameProvider;
            this.userculture = userCulture;
        }

        #endregion


        #region Public constructors
        /// <summary>
        /// Builds the measurement report from rows that were already queried. Group statistics are
        /// filled before the measurement rows because the row fill reads groupname to set each
        /// row's GroupItem. Any exception is passed to Utils.HandleException and the constructor
        /// still returns, so the report can be left partly filled.
        /// </summary>
        public PrintMeasurementsReport(
            Window parent, 
            ISPCDataProviderInterface repository, 
            IApplicationDirectories applicationDirectories,
            IReportNameProvider reportNameProvider,
            CultureInfo userCulture,
            DataRowView[] queryResults,
            IMethod method,
            MeasurementResultStats.MeasurementResultStatistics measstats,
            MeasurementResultStats.SPCParametersForStatistics spcstatisticsparameters)
            : this(repository, applicationDirectories, reportNameProvider, userCulture)
        {
            // The thread culture is switched to invariant for all filling and the template load,
            // and the finally block restores it even when a step throws.
            var backup_culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            try
            {
                // Each statistics fill replaces its list with a new one before reading measstats.
                // A null measstats therefore leaves empty lists rather than null ones.
                this.FillAllStatistics(measstats);
                this.FillSampleStatistics(measstats, spcstatisticsparameters);
                this.FillGradingStatistics(measstats);
                this.FillGroupStatistics(measstats);
                this.FillStatisticsOverStatistics(measstats, spcstatisticsparameters);
                this.FillMeasurementData(queryResults);
                this.LoadMeasurementsReport(parent, applicationDirectories.ReportDir);

                // Each list is registered under a data-source name that the loaded template binds
                // to, so renaming one here detaches it from the template.
                this.report.RegData("CompleteMeasData", this.measurements);
                this.report.RegData("SampleFormItems", this.sampleformitems);
                // Both names refer to one list object, so the two data sources always hold
                // identical items.
                this.report.RegData("SampleFormItemsCopy", this.sampleformitems);
                this.report.RegData("SampleStatistics", this.printstatsamplist);
                this.report.RegData("GroupStatistics", this.printstatgrouplist);
                this.report.RegData("GradingStatistics", this.printstatgradinglist);
                this.report.RegData("AllMeasStatistics", this.printallstatlist);
                this.report.RegData("StatsOverStatsSamples", this.printstatoverstatsamplist);
                this.report.RegData("StatsOverStatsGroups", this.printstatoverstatgrouplist);
                this.report.RegData("StatsOverStatsGradings", this.printstatoverstatgradinglist);
            }
            catch (Exception e)
            {
                // Reached when any fill step or the template load throws. The steps after the
                // failing one, including the remaining registrations, do not run.
                Utils.HandleException(e, false);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = backup_culture;
            }
        }

        /// <summary>
        /// Builds the GRR report for one sample, leaving out ADC average results. FillGRRStatistics
        /// computes its figures from the rows' Difference values, so it has to run after the
        /// measurement fill.
        /// </summary>
        public PrintMeasurementsReport(
            Window parent,
            ISPCDataProviderInterface repository,
            IApplicationDirectories applicationDirectories,
            IReportNameProvider reportNameProvider,
            CultureInfo userCulture,
            ISensorAssembly sensorassembly,
            int samplenr,
            MeasurementResultStats.MeasurementResultStatistics measstats)
            : this(repository, applicationDirectories, reportNameProvider, userCulture)
        {
            var backup_culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            try
            {
                this.FillAllStatistics(measstats);
                // No SPC parameters are passed, so the sample records carry no control limits.
                this.FillSampleStatistics(measstats, null);
                this.FillMeasurementData(samplenr, sensorassembly);
                // Reads this.measurements, so it depends on the row fill just above.
                this.FillGRRStatistics(sensorassembly);
                this.LoadGRRReport(parent, applicationDirectories.ReportDir);

                this.report.RegData("GRRStatistics", this.grrstatistics);
                this.report.RegData("CompleteMeasData", this.measurements);
                this.report.RegData("SampleStatistics", this.printstatsamplist);
                this.report.RegData("GroupStatistics", this.printstatgrouplist);
                this.report.RegData("AllMeasStatistics", this.printallstatlist);
            }
            catch (Exception e)
            {
                Utils.HandleException(e, false);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = backup_culture;
            }
        }

        /// <summary>
        /// Builds the GRR report from every force gauge force result recorded for the assembly's
        /// sensor serial number. Group statistics are filled here, overall statistics are not.
        /// </summary>
        public PrintMeasurementsReport(
            Window parent,
            ISPCDataProviderInterface repository,
            IApplicationDirectories applicationDirectories,
            IReportNameProvider reportNameProvider,
            CultureInfo userCulture,
            ISensorAssembly sensorassembly,
            MeasurementResultStats.MeasurementResultStatistics measstats)
            : this(repository, applicationDirectories, reportNameProvider, userCulture)
        {
            var backup_culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            try
            {
                // Without SPC parameters, sample records get no control limits.
                this.FillSampleStatistics(measstats, null);
                this.FillGroupStatistics(measstats);
                this.FillMeasurementData(sensorassembly);
                this.FillGRRStatistics(sensorassembly);
                this.LoadGRRReport(parent, applicationDirectories.ReportDir);

                this.report.RegData("GRRStatistics", this.grrstatistics);
                this.report.RegData("CompleteMeasData", this.measurements);
                this.report.RegData("SampleStatistics", this.printstatsamplist);
                this.report.RegData("GroupStatistics", this.printstatgrouplist);

            }
            catch (Exception e)
            {
                Utils.HandleException(e, false);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = backup_culture;
            }
        }

        /// <summary>
        /// Builds the measurement report from rows selected by a where clause, with an optional cap
        /// on the number of records. All statistics are filled before the rows are queried, and the
        /// statistics over statistics use the given SPC parameters.
        /// </summary>
        public PrintMeasurementsReport(
            Window parent,
            ISPCDataProviderInterface repository,
            IApplicationDirectories applicationDirectories,
            IReportNameProvider reportNameProvider,
            CultureInfo userCulture,
            IMethod method,
            string whereClause,
            int? limitNrRecords,
            MeasurementResultStats.MeasurementResultStatistics measstats,
            MeasurementResultStats.SPCParametersForStatistics spcstatisticsparameters)
            : this(repository, applicationDirectories, reportNameProvider, userCulture)
        {
            var backup_culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                this.FillSampleStatistics(measstats, spcstatisticsparameters);
                this.FillGroupStatistics(measstats);
                this.FillGradingStatistics(measstats);
                this.FillAllStatistics(measstats);
                this.FillStatisticsOverStatistics(measstats, spcstatisticsparameters);
                this.FillMeasurementData(whereClause, limitNrRecords);
                this.LoadMeasurementsReport(parent, applicationDirectories.ReportDir);

                this.report.RegData("CompleteMeasData", this.measurements);
                this.report.RegData("SampleFormItems", this.sampleformitems);
                this.report.RegData("SampleFormItemsCopy", this.sampleformitems);
                this.report.RegData("SampleStatistics", this.printstatsamplist);
                this.report.RegData("GroupStatistics", this.printstatgrouplist);
                this.report.RegData("GradingStatistics", this.printstatgradinglist);
                this.report.RegData("AllMeasStatistics", this.printallstatlist);
                this.report.RegData("StatsOverStatsSamples", this.printstatoverstatsamplist);
                this.report.RegData("StatsOverStatsGroups", this.printstatoverstatgrouplist);
                this.report.RegData("StatsOverStatsGradings", this.printstatoverstatgradinglist);
                // Overall statistics are also exposed as a business object named AllStatistics, in
                // addition to the AllMeasStatistics data source.
                this.report.RegBusinessObject("AllStatistics", "AllStatistics", this.printallstatlist);
            }
            catch (Exception e)
            {
                Utils.HandleException(e, false);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = backup_culture;
            }
        }

        /// <summary>
        /// Builds the measurement report from a list of measurements. Each row's group value comes
        /// from its measurement object instead of from the sample form items.
        /// </summary>
        public PrintMeasurementsReport(
            Window parent,
            ISPCDataProviderInterface repository,
            IApplicationDirectories applicationDirectories,
            IReportNameProvider reportNameProvider,
            CultureInfo userCulture,
            IList<ISPCMeasurement> spcMeasurements,
            MeasurementResultStats.MeasurementResultStatistics measstats,
            MeasurementResultStats.SPCParametersForStatistics spcstatisticsparameters)
            : this(repository, applicationDirectories, reportNameProvider, userCulture)
        {
            var backup_culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                this.FillSampleStatistics(measstats, spcstatisticsparameters);
                this.FillGroupStatistics(measstats);
                this.FillGradingStatistics(measstats);
                this.FillAllStatistics(measstats);
                this.FillStatisticsOverStatistics(measstats, spcstatisticsparameters);
                this.FillMeasurementData(spcMeasurements);
                this.LoadMeasurementsReport(parent, applicationDirectories.ReportDir);

                this.report.RegData("CompleteMeasData", this.measurements);
                this.report.RegData("SampleFormItems", this.sampleformitems);
                this.report.RegData("SampleFormItemsCopy", this.sampleformitems);
                this.report.RegData("SampleStatistics", this.printstatsamplist);
                this.report.RegData("GroupStatistics", this.printstatgrouplist);
                this.report.RegData("GradingStatistics", this.printstatgradinglist);
                this.report.RegData("AllMeasStatistics", this.printallstatlist);
                this.report.RegData("StatsOverStatsSamples", this.printstatoverstatsamplist);
                this.report.RegData("StatsOverStatsGroups", this.printstatoverstatgrouplist);
                this.report.RegData("StatsOverStatsGradings", this.printstatoverstatgradinglist);
                this.report.RegBusinessObject("AllStatistics", "AllStatistics", this.printallstatlist);
            }
            catch (Exception e)
            {
                Utils.HandleException(e, false);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = backup_culture;
            }
        }

        /// <summary>
        /// Builds the report for one measurement and registers the given picture names as
        /// PicturesList. No statistics over statistics are filled or registered for this report.
        /// </summary>
        public PrintMeasurementsReport(
            Window parent,
            ISPCDataProviderInterface repository,
            IApplicationDirectories applicationDirectories,
            IReportNameProvider reportNameProvider,
            CultureInfo userCulture,
            ISPCMeasurement meas,
            string[] measpictures,
            MeasurementResultStats.MeasurementResultStatistics measstats)
            : this(repository, applicationDirectories, reportNameProvider, userCulture)
        {
            var backup_culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // Without SPC parameters, the sample records carry no control limits.
                this.FillSampleStatistics(measstats, null);
                this.FillGroupStatistics(measstats);
                this.FillGradingStatistics(measstats);
                this.FillAllStatistics(measstats);
                this.FillMeasurementData(meas);
                this.LoadMeasurementsReport(parent, applicationDirectories.ReportDir);

                this.report.RegData("CompleteMeasData", this.measurements);
                this.report.RegData("SampleFormItems", this.sampleformitems);
                this.report.RegData("SampleFormItemsCopy", this.sampleformitems);
                this.report.RegData("SampleStatistics", this.printstatsamplist);
                this.report.RegData("GroupStatistics", this.printstatgrouplist);
                this.report.RegData("GradingStatistics", this.printstatgradinglist);
                this.report.RegData("AllMeasStatistics", this.printallstatlist);
                this.report.RegData("PicturesList", measpictures);
                this.report.RegBusinessObject("AllStatistics", "AllStatistics", this.printallstatlist);
            }
            catch (Exception e)
            {
                Utils.HandleException(e, false);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = backup_culture;
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Preview and the editor both go through the shared helper variants that show a limited
        /// toolbar.
        /// </summary>
        public void LoadPrinterPreview()
        {
            UtilsStimulsoftReports.ShowReportWithLimitedToolbar(report);
        }

        public void LoadReportEditor()
        {
            UtilsStimulsoftReports.EditReportWithLimitedToolbar(report);
        }

        /// <summary>
        /// Export and DirectExport pass the same report and directories, and differ only in the
        /// flag given to the export helper.
        /// </summary>
        public void Export()
        {
            UtilsStimulsoftReports.ExportReport(report, applicationDirectories, false);
        }

        public void DirectExport()
        {
            UtilsStimulsoftReports.ExportReport(report, applicationDirectories, true);
        }
        #endregion


      
        #region Private methods

        /// <summary>
        /// Loads the GRR template into report. The helper receives both the configured name and the
        /// default file name, and chooses between them.
        /// </summary>
        private void LoadGRRReport(Window parent, string reportDir)
        {
            UtilsStimulsoftReports.LoadStimulSoftReport(parent, report, reportDir, reportNameProvider.GRRReportName, defaultGRRReportName);
        }

        /// <summary>
        /// Loads the measurement template in the same way, using the measurement report names.
        /// </summary>
        private void LoadMeasurementsReport(Window parent, string reportDir)
        {
            UtilsStimulsoftReports.LoadStimulSoftReport(parent, report, reportDir, reportNameProvider.MeasurementsReportName, defaultMeasurementReportName);
        }

        /// <summary>
        /// Finds the lower and upper spec limits for a result number in the method's result
        /// definitions. Both outputs stay null when the method or the number is null, when there
        /// are no definitions or no match, or when the match has no SPC parameters. Only the first
        /// matching definition is used.
        /// </summary>
        private void GetSPCLimitsForMethodTestResult(IMethod method, byte? resultnr, out double? lsl, out double? usl)
        {
            lsl = null;
            usl = null;

            if (method != null && resultnr != null)
            {

                // The byte result number is cast straight to the enum, so a number of 3 looks for
                // the definition whose TestResultType has the value 3.
                TestResultType rtype = (TestResultType)resultnr.Value;

                List<TestResultDefinition> alltypes = method.TestResultDefinitions;

                if (alltypes != null)
                {
                    TestResultDefinition tf = alltypes.Find((TestResultDefinition d) => d.TestResultType == rtype);

                    if (tf != null)
                    {
                        SPCParameters param = tf.SPCParameters;

                        if (param != null)
                        {
                            lsl = param.LSL;
                            usl = param.USL;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Converts rows that were queried elsewhere. Form items are loaded once per new sample
        /// number, and the group item is copied from the form field named groupname.
        /// </summary>
        private void FillMeasurementData(DataRowView[] queryData)
        {
            sampleformitems = new List<ISPCFieldItemsForSample>();

            if (queryData != null)
            {
                // Mass converters are created once per fill and passed down for the comparison
                // values of every row.
                UtilsManaged.CalculateFromForcetoMassToUserPreference calcForceToMass = new UtilsManaged.CalculateFromForcetoMassToUserPreference();
                UtilsManaged.CalculateMassToUserPreference calcToMass = new UtilsManaged.CalculateMassToUserPreference();
                UtilsManaged.FormatterMassToUserPreference formatterMassToUserUnit = new UtilsManaged.FormatterMassToUserPreference();

                measurements = new List<PrintMeasurementData>();
                foreach (var record in queryData)
                {
                    PrintMeasurementData printdata = this.GetPrintMeasurementData(record, calcForceToMass, calcToMass, formatterMassToUserUnit);

                    if (printdata != null)
                    {
                        var sampnr = printdata.SAMP_SampNr;

                        // Exists turns true once a sample's items have been added, so the
                        // repository is asked only once for that sample. A sample with no items is
                        // asked again for each of its rows, because nothing is added for it.
                        if (sampleformitems.Exists((ISPCFieldItemsForSample s) => s.SampleNr == sampnr) == false)
                        {
                            IList<ISPCFieldItemsForSample> loadedsampleitems = repository.GetAllFieldItemsForSampleNr(sampnr);

                            if (loadedsampleitems != null && loadedsampleitems.Count() > 0)
                            {
                                sampleformitems.AddRange(loadedsampleitems);
                            }
                        }

                        if (groupname != null)
                        {
                            // Used only when FillGroupStatistics resolved a group field. The item
                            // for this sample and that field supplies GroupItem, and without a
                            // match GroupItem stays unset.
                            ISPCFieldItemsForSample itemforsample = sampleformitems.Find((ISPCFieldItemsForSample s) => s.SampleNr == printdata.SAMP_SampNr && s.FieldName == groupname);

                            if (itemforsample != null)
                            {
                                printdata.GroupItem = itemforsample.ItemValue;
                            }
                        }
                    }
                
                    measurements.Add(printdata);
                }
            }
        }

        /// <summary>
        /// Converts all rows of one sample for the GRR report and adds the given assembly's sensor
        /// details to each row. Nothing happens without a repository.
        /// </summary>
        private void FillMeasurementData(int samplenr, ISensorAssembly sensorassembly)
        {
            if (this.repository != null)
            {
                UtilsManaged.CalculateFromForcetoMassToUserPreference calcForceToMass = new UtilsManaged.CalculateFromForcetoMassToUserPreference();
                UtilsManaged.CalculateMassToUserPreference calcToMass = new UtilsManaged.CalculateMassToUserPreference();
                UtilsManaged.FormatterMassToUserPreference formatterMassToUserUnit = new UtilsManaged.FormatterMassToUserPreference();


                measurements = new List<PrintMeasurementData>();
                foreach (DataRowView record in repository.GetRecordsForSampleNr(samplenr))
                {
                    // The result number column is unboxed as a byte, so the column must hold a
                    // byte value or the cast throws.
                    var pk = (byte)record["MRES_ResultNr"];
                    // ADC average and ADC average temperature results are skipped; every other
                    // result type is kept.
                    if (pk != Convert.ToByte(TestResultType.ADCAvgValue) && pk != Convert.ToByte(TestResultType.ADCAvgTempValue))
                    {
                        PrintMeasurementData data = GetPrintMeasurementData(record, calcForceToMass, calcToMass, formatterMassToUserUnit, sensorassembly);

                        if (data != null)
                        {
                            measurements.Add(data);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Queries rows with the where clause and the optional record limit, converts each one and
        /// loads form items per new sample. A null query result returns with an empty measurement
        /// list and no form items.
        /// </summary>
        private void FillMeasurementData(string whereClause, int? limitNrRecords)
        {
            sampleformitems = new List<ISPCFieldItemsForSample>();

            if (this.repository != null)
            {
                UtilsManaged.CalculateFromForcetoMassToUserPreference calcForceToMass = new UtilsManaged.CalculateFromForcetoMassToUserPreference();
                UtilsManaged.CalculateMassToUserPreference calcToMass = new UtilsManaged.CalculateMassToUserPreference();
                UtilsManaged.FormatterMassToUserPreference formatterMassToUserUnit = new UtilsManaged.FormatterMassToUserPreference();

                measurements = new List<PrintMeasurementData>();

                DataRowView[] queryResults = repository.GetRecordsForWhereClause(whereClause, limitNrRecords);

                if (queryResults == null)
                    return;

                foreach (DataRowView record in queryResults)
                {
                    PrintMeasurementData data = this.GetPrintMeasurementData(record, calcForceToMass, calcToMass, formatterMassToUserUnit);
                    if (data != null)
                    {
                        var sampnr = data.SAMP_SampNr;

                        // Same once-per-sample form item load as for pre-queried rows.
                        if (sampleformitems.Exists((ISPCFieldItemsForSample s) => s.SampleNr == sampnr) == false)
                        {
                            IList<ISPCFieldItemsForSample> loadedsampleitems = repository.GetAllFieldItemsForSampleNr(sampnr);

                            if (loadedsampleitems != null && loadedsampleitems.Count() > 0)
                            {
                                sampleformitems.AddRange(loadedsampleitems);
                            }
                        }

                        measurements.Add(data);
                    }
                }
            }
        }

        /// <summary>
        /// Computes the GRR figures from the Difference values of the filled rows: the absolute
        /// value of the mean difference, the sample standard deviation, and mean plus three sigma,
        /// also as a percentage of the sensor force range. Each figure is kept raw, converted to
        /// the user's force unit and formatted.
        /// </summary>
        public void FillGRRStatistics(ISensorAssembly sensorassembly)
        {
            grrstatistics = new PrintGRRStatistics();

            // Null measurements or fewer than two rows with a difference leave all GRR figures at
            // their defaults, because the sample sigma divides by n − 1.
            var cnt = this.measurements?.Count(m => m.Difference != null);
            if (cnt > 1)
            {
                // Sum over nullable doubles skips rows without a difference, and Average likewise
                // uses only the rows that have one.
                double? totalsum = this.measurements.Sum(m => m.Difference);
                if (totalsum != null)
                {
                    // The mean is stored as an absolute value, so a mean difference of −0.4 and
                    // one of +0.4 both give 0.4.
                    this.grrstatistics.CurDifferencesAvg = Math.Abs((double) this.measurements.Average(m => m.Difference));
                    this.grrstatistics.CurCalcDifferencesAvg = (double)calcforceformatter.Convert(this.grrstatistics.CurDifferencesAvg, typeof(double), null,userculture);
                    this.grrstatistics.CurFormDifferencesAvg = accuformforceformatter.Convert(this.grrstatistics.CurDifferencesAvg, typeof(string), null,userculture).ToString();

                    double? sumofsquares = this.measurements.Sum(m => m.Difference * m.Difference);
                    cnt = this.measurements?.Count(m => m.Difference != null);
                    double? squareoftotalsum = totalsum * totalsum;
                    // n·Σd² − (Σd)² divided by n(n−1) is the sample variance. Example: differences
                    // 1, 2 and 3 give n = 3, Σd = 6 and Σd² = 14, so (3·14 − 36)/(3·2) = 1 and
                    // sigma = 1.
                    double? currdifferencessigma = cnt * sumofsquares - squareoftotalsum;

                    this.grrstatistics.curdifferencessigma = Math.Sqrt((double)currdifferencessigma / (cnt.Value * (cnt.Value - 1)));
                    // Continuing the example, a mean of 2 plus three times sigma 1 gives 5.
                    this.grrstatistics.curdifferencessigmax3 = this.grrstatistics.CurDifferencesAvg + 3 * this.grrstatistics.curdifferencessigma;

                    this.grrstatistics.curcalcdifferencessigma = (double)calcforceformatter.Convert(this.grrstatistics.curdifferencessigma, typeof(double), null, userculture);
                    this.grrstatistics.curformdifferencessigma = accuformforceformatter.Convert(this.grrstatistics.curdifferencessigma, typeof(string), null, userculture).ToString();

                    this.grrstatistics.curcalcdifferencessigmax3 = (double)calcforceformatter.Convert(this.grrstatistics.curdifferencessigmax3, typeof(double), null, userculture);
                    this.grrstatistics.curformdifferencessigmax3 = accuformforceformatter.Convert(this.grrstatistics.curdifferencessigmax3, typeof(string), null, userculture).ToString();

                    // Relative to the sensor force range: 5 against a range of 100 gives 5, shown
                    // with four decimals in userculture as 5.0000.
                    this.grrstatistics.curdifferencessigmax3percfr = this.grrstatistics.curdifferencessigmax3 / sensorassembly.GetForceRange() * 100.0;
                    this.grrstatistics.curformdifferencessigmax3percfr = string.Format(userculture, "{0:n4}", this.grrstatistics.curdifferencessigmax3percfr);

                    // The unit text comes from the force preset, matching the force converters
                    // used for these figures.
                    this.grrstatistics.unitforce = UnitForcePreset.Unit;
                    this.grrstatistics.sensorforcerange = formforceformatter.Convert(sensorassembly.GetForceRange(), typeof(string), null, userculture).ToString();

                }
            }
        }

        /// <summary>
        /// Collects force gauge force results for the assembly's sensor. When the assembly has no
        /// sensor or there is no repository, nothing is queried and measurements stays as it was.
        /// </summary>
        private void FillMeasurementData(ISensorAssembly sensorassembly)
        {
            ISensor sensor = sensorassembly.Sensor;
            if (sensor != null)
            {
                if (this.repository != null)
                {
                    UtilsManaged.CalculateFromForcetoMassToUserPreference calcForceToMass = new UtilsManaged.CalculateFromForcetoMassToUserPreference();
                    UtilsManaged.CalculateMassToUserPreference calcToMass = new UtilsManaged.CalculateMassToUserPreference();
                    UtilsManaged.FormatterMassToUserPreference formatterMassToUserUnit = new UtilsManaged.FormatterMassToUserPreference();


                    measurements = new List<PrintMeasurementData>();
                    // Rows are selected by the sensor's serial number, so they can span several
                    // samples and sensor histories.
                    foreach (DataRowView record in repository.GetRecordsForSensor(sensor.SerialNumber))
                    {
                        var pk = (byte)record["MRES_ResultNr"];
                        // Only force gauge force results are kept.
                        if (pk == Convert.ToByte(TestResultType.ForceGaugeForce))
                        {
                            PrintMeasurementData data = GetPrintMeasurementData(record, calcForceToMass, calcToMass, formatterMassToUserUnit, sensorassembly);

                            if (data != null)
                            {
                                measurements.Add(data);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts the rows of one measurement. The form items of its sample become a copy of what
        /// the repository returned, or stay an empty list when it returned none.
        /// </summary>
        private void FillMeasurementData(ISPCMeasurement meas)
        {
            if (this.repository != null)
            {
                sampleformitems = new List<ISPCFieldItemsForSample>();

                //Retrieve sampleformitems from the loaded sample
                {
                    IList<ISPCFieldItemsForSample> loadedsampleitems = repository.GetAllFieldItemsForSampleNr(meas.SampleNr);

                    if(loadedsampleitems != null && loadedsampleitems.Count() > 0)
                    {
                        sampleformitems = loadedsampleitems.ToList();
                    }
                }

                UtilsManaged.CalculateFromForcetoMassToUserPreference calcForceToMass = new UtilsManaged.CalculateFromForcetoMassToUserPreference();
                UtilsManaged.CalculateMassToUserPreference calcToMass = new UtilsManaged.CalculateMassToUserPreference();
                UtilsManaged.FormatterMassToUserPreference formatterMassToUserUnit = new UtilsManaged.FormatterMassToUserPreference();

                measurements = new List<PrintMeasurementData>();
                foreach (DataRowView record in repository.GetRecordsForSampleNrMeasurementNr(meas.SampleNr, meas.MeasurementNr))
                {
                    PrintMeasurementData data = GetPrintMeasurementData(record, calcForceToMass, calcToMass, formatterMassToUserUnit);
                    if (data != null)
                    {
                        measurements.Add(data);
                    }
                }
            }
        }

        /// <summary>
        /// Converts the rows of each listed measurement, in list order. GroupItem is taken from the
        /// measurement's own group value text, and form items are loaded once per new sample
        /// number.
        /// </summary>
        private void FillMeasurementData(IList<ISPCMeasurement> spcMeasurements)
        {
            if (this.repository != null)
            {
                sampleformitems = new List<ISPCFieldItemsForSample>();

                UtilsManaged.CalculateFromForcetoMassToUserPreference calcForceToMass = new UtilsManaged.CalculateFromForcetoMassToUserPreference();
                UtilsManaged.CalculateMassToUserPreference calcToMass = new UtilsManaged.CalculateMassToUserPreference();
                UtilsManaged.FormatterMassToUserPreference formatterMassToUserUnit = new UtilsManaged.FormatterMassToUserPreference();

                measurements = new List<PrintMeasurementData>();

                foreach (ISPCMeasurement spcmeasurement in spcMeasurements)
                {
                    foreach (DataRowView record in repository.GetRecordsForSampleNrMeasurementNr(spcmeasurement.SampleNr, spcmeasurement.MeasurementNr))
                    {
                        PrintMeasurementData data = GetPrintMeasurementData(record, calcForceToMass, calcToMass, formatterMassToUserUnit);

                        if (data != null)
                        {
                            data.GroupItem = spcmeasurement.GroupValueAsString;

                            var sampnr = data.SAMP_SampNr;

                            if (sampleformitems.Exists((ISPCFieldItemsForSample s) => s.SampleNr == sampnr) == false)
                            {
                                IList<ISPCFieldItemsForSample> loadedsampleitems = repository.GetAllFieldItemsForSampleNr(sampnr);

                                if (loadedsampleitems != null && loadedsampleitems.Count() > 0)
                                {
                                    sampleformitems.AddRange(loadedsampleitems);
                                }
                            }


                            measurements.Add(data);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one overall record per result type that has all_result_stats. counter numbers
        /// only the records that are added, so it runs 1, 2, 3 over the types that pass the checks.
        /// </summary>
        private void FillAllStatistics(MeasurementResultStats.MeasurementResultStatistics measstats)
        {
            printallstatlist = new List<PrintStatisticalData>();

            if (measstats != null)
            {
                List<TestResultTypeStatistic> alltestresulttypes = measstats.result_stats;

                if (alltestresulttypes != null)
                {
                    int counter = 0;
                    foreach (TestResultTypeStatistic teststat in alltestresulttypes)
                    {
                        SpcAwareStatistics samp = teststat.all_result_stats;
                        if (samp != null)
                        {
                            TestResultType type = (TestResultType)teststat.result_nr;

                            // Unit and converters depend on the result type. Here only
                            // accuconverter, formconverter and unit are used.
                            GetUnitSettings(type, out IValueConverter calcconverter, out IValueConverter formconverter, out IValueConverter accuconverter, out string unit);

                            // A fresh Cpk formatter is created for each result type. It formats
                            // the Cpk values and the bias percentages.
                            var cpkformatter = new UtilsManaged.WpfFormattingCpk();

                            // Add statistics for results when formatter is OK. 
                            if (formconverter != null)
                            {
                                counter++;
                                PrintStatisticalData data = null;
                                this.FillSampleStatisticRecord(teststat, samp, counter, accuconverter, cpkformatter, out data);

                                data.unit = unit;
                                printallstatlist.Add(data);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the grouping field and builds the group records. groupname is cleared first, so
        /// it ends null when measstats is null, has no group name, or no SPC field has exactly that
        /// name.
        /// </summary>
        private void FillGroupStatistics(MeasurementResultStats.MeasurementResultStatistics measstats)
        {
            groupname = null;
            printstatgrouplist = new List<PrintStatisticalData>();

            if (measstats != null)
            {
                // Get the name of the field that is used for grouping. 
                if (string.IsNullOrEmpty(measstats.GroupName) == false)
                {
                    // GetAllSPCFields may return null, and the null-conditional operator then
                    // leaves f null instead of throwing.
                    ISPCFields f = repository.GetAllSPCFields()?.FirstOrDefault((ISPCFields field) => field.Name == measstats.GroupName);

                    if (f != null)
                    {
                        groupname = f.Name;
                    }
                }

                List<TestResultTypeStatistic> alltestresulttypes = measstats.result_stats;

                if (alltestresulttypes != null)
                {
                    foreach (TestResultTypeStatistic teststat in alltestresulttypes)
                    {
                        ObservableCollection<GeneralStatisticsWithCategory> groupstats = teststat.group_stats;

                        if (groupstats != null)
                        {
                            // counter restarts at 0 for each result type, so group records are
                            // numbered per type. Two types with three groups each are numbered 1
                            // to 3 twice.
                            int counter = 0;
                            foreach (GeneralStatisticsWithCategory stats in groupstats)
                            {
                                TestResultType type = (TestResultType)teststat.result_nr;

                                GetUnitSettings(type, out IValueConverter calcconverter, out IValueConverter formconverter, out IValueConverter accuconverter, out string unit);

                                var cpkformatter = new UtilsManaged.WpfFormattingCpk();

                                // Add statistics for results when formatter is OK. 
                                if (formconverter != null)
                                {
                                    counter++;

                                    PrintStatisticalData data = null;

                                    FillSampleStatisticRecord(teststat, stats, counter, accuconverter, cpkformatter, out data);
                                    // The group's Category is turned into text for name. samplenr
                                    // is not set for group records.
                                    data.name = stats.Category.ToString();
                                    data.unit = unit;

                                    printstatgrouplist.Add(data);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the grading records from each result type's rcod_stats, numbered per type like
        /// the group records. This builder adds a record without checking the text formatter first.
        /// </summary>
        private void FillGradingStatistics(MeasurementResultStats.MeasurementResultStatistics measstats)
        {
            printstatgradinglist = new List<PrintStatisticalData>();
            if (measstats != null)
            {
                List<TestResultTypeStatistic> alltestresulttypes = measstats.result_stats;

                if (alltestresulttypes != null)
                {
                    foreach (TestResultTypeStatistic teststat in alltestresulttypes)
                    {
                        ObservableCollection<GeneralStatisticsWithCategory> groupstats = teststat.rcod_stats;

                        if (groupstats != null)
                        {
                            int counter = 0;
                            foreach (GeneralStatisticsWithCategory stats in groupstats)
                            {
                                TestResultType type = (TestResultType)teststat.result_nr;

                                GetUnitSettings(type, out IValueConverter calcconverter, out IValueConverter formconverter, out IValueConverter accuconverter, out string unit);

                                var cpkformatter = new UtilsManaged.WpfFormattingCpk();

                                counter++;

                                PrintStatisticalData data = null;

                                FillSampleStatisticRecord(teststat, stats, counter, accuconverter, cpkformatter, out data);
                                data.name = stats.Category.ToString();
                                data.unit = unit;

                                printstatgradinglist.Add(data);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the three statistics-over-statistics lists from samp_osta, group_osta and
        /// rcod_osta. Each list gets at most one record per result type, and a type without one of
        /// the three is simply absent from that list.
        /// </summary>
        private void FillStatisticsOverStatistics(
            MeasurementResultStats.MeasurementResultStatistics measstats,
            MeasurementResultStats.SPCParametersForStatistics spcstatisticsparameters)
        {
            printstatoverstatsamplist = new List<PrintStatisticsOverStatistics>();
            printstatoverstatgrouplist = new List<PrintStatisticsOverStatistics>();
            printstatoverstatgradinglist = new List<PrintStatisticsOverStatistics>();

            if (measstats != null)
            {
                List<TestResultTypeStatistic> alltestresultstats = measstats.result_stats;

                if (alltestresultstats != null)
                {
                    foreach (TestResultTypeStatistic testresultstat in alltestresultstats)
                    {
                        TestResultType testresulttype = (TestResultType)testresultstat.result_nr;

                        GetUnitSettings(testresulttype, out IValueConverter calcconverter, out IValueConverter formconverter, out IValueConverter accuconverter, out string unit);

                        var cpkformatter = new UtilsManaged.WpfFormattingCpk();

                        StatisticsOverStatistics samp_osta = testresultstat.samp_osta;
                        StatisticsOverStatistics group_osta = testresultstat.group_osta;
                        StatisticsOverStatistics rcod_osta = testresultstat.rcod_osta;

                        if (samp_osta != null)
                        {
                            // The record is built by FillStatisticsOverStatisticsRecord, which
                            // creates its own instance through the out parameter.
                            PrintStatisticsOverStatistics pstat = new PrintStatisticsOverStatistics();

                            FillStatisticsOverStatisticsRecord(testresultstat, samp_osta, accuconverter, cpkformatter, out pstat);
                            
                            if (pstat != null)
                            {
                                printstatoverstatsamplist.Add(pstat);
                            }
                        }
                        
                        if(group_osta != null)
                        {
                            PrintStatisticsOverStatistics pstat2 = new PrintStatisticsOverStatistics();
                            FillStatisticsOverStatisticsRecord(testresultstat, group_osta, accuconverter, cpkformatter, out pstat2);
                            if (pstat2 != null)
                            {
                                printstatoverstatgrouplist.Add(pstat2);
                            }

                        }

                        if (rcod_osta != null)
                        {
                            PrintStatisticsOverStatistics pstat3 = new PrintStatisticsOverStatistics();
                            FillStatisticsOverStatisticsRecord(testresultstat, rcod_osta, accuconverter, cpkformatter, out pstat3);
                            if (pstat3 != null)
                            {
                                printstatoverstatgradinglist.Add(pstat3);
                            }

                        }


                    }
                }
            }
        }

        /// <summary>
        /// The control limits of the averages and standard deviations come from the SPC parameters
        /// for this result type. The locals are reset for each result type, so a type without
        /// parameters gets no limits.
        /// </summary>
        private void FillSampleStatistics(MeasurementResultStats.MeasurementResultStatistics measstats, MeasurementResultStats.SPCParametersForStatistics spcstatisticsparameters)
        {
            double? sdvmin = null;
            double? sdvlcl = null;
            double? sdvta = null;
            double? sdvucl = null;
            double? sdvmax = null;

            double? xbarmin = null;
            double? xbarlcl = null;
            double? xbarta = null;
            double? xbarucl = null;
            double? xbarmax = null;


            printstatsamplist = new List<PrintStatisticalData>();
            if (measstats != null)
            {
                List<TestResultTypeStatistic> alltestresulttypes = measstats.result_stats;

                if (alltestresulttypes != null)
                {
                    foreach (TestResultTypeStatistic teststat in alltestresulttypes)
                    {
                        TestResultType type = (TestResultType)teststat.result_nr;

                        GetUnitSettings(type, out IValueConverter calcconverter, out IValueConverter formconverter, out IValueConverter accuconverter, out string unit);

                        sdvmin = sdvlcl = sdvta = sdvucl = sdvmax = null;
                        xbarmin = xbarlcl = xbarta = xbarucl = xbarmax = null;

                        // Load the standard deviation boundaries defined in the method. 
                        if (spcstatisticsparameters != null)
                        {
                            // The property named Avg with the Spc limit type supplies the xbar
                            // limits MIN, LCL, AGL, UCL and MAX. Only the first match is used.
                            MeasurementResultStatisticalControlProperty sdvprop = spcstatisticsparameters.ListSPCParametersForStatistics.Find((MeasurementResultStatisticalControlProperty ms) => ms.PropertyName == "Avg" && ms.TestResultType == type && ms.PropertyStatisticsType == ENControlLimitTypes.Spc);


                            if (sdvprop != null && sdvprop.SPCParameters != null)
                            {
                                xbarmin = sdvprop.SPCParameters.MIN;
                                xbarlcl = sdvprop.SPCParameters.LCL;
                                xbarta = sdvprop.SPCParameters.AGL;
                                xbarucl = sdvprop.SPCParameters.UCL;
                                xbarmax = sdvprop.SPCParameters.MAX;
                            }

                            // The property named StandardDev with the Spc limit type supplies the
                            // standard deviation limits.
                            MeasurementResultStatisticalControlProperty xbarprop = spcstatisticsparameters.ListSPCParametersForStatistics.Find((MeasurementResultStatisticalControlProperty ms) => ms.PropertyName == "StandardDev" && ms.TestResultType == type && ms.PropertyStatisticsType == ENControlLimitTypes.Spc);

                            if (xbarprop != null && xbarprop.SPCParameters != null)
                            {
                                sdvmin = xbarprop.SPCParameters.MIN;
                                sdvlcl = xbarprop.SPCParameters.LCL;
                                sdvta = xbarprop.SPCParameters.AGL;
                                sdvucl = xbarprop.SPCParameters.UCL;
                                sdvmax = xbarprop.SPCParameters.MAX;
                            }
                        }

                        ObservableCollection<GeneralStatisticsWithCategory> sampstats = teststat.samp_stats;

                        if (sampstats != null)
                        {
                            int counter = 0;
                            foreach (GeneralStatisticsWithCategory stats in sampstats)
                            {
                                var cpkformatter = new UtilsManaged.WpfFormattingCpk();

                                // Add statistics for results when formatter is OK. 
                                if (formconverter != null)
                                {
                                    counter++;

                                    PrintStatisticalData data = null;

                                    FillSampleStatisticRecord(teststat, stats, counter, accuconverter, cpkformatter, out data);
                                    // The sample's Category becomes the record's sample number.
                                    data.samplenr = (int) stats.Category;
                                    data.unit = unit;

                                    // Each limit is copied only when it is set and finite, so an
                                    // infinite limit leaves its three fields null. The numeric
                                    // value goes through calcconverter, or stays unchanged for
                                    // types without one, and accuconverter produces the text.
                                    if (sdvmin != null && double.IsInfinity((double)sdvmin) == false)
                                    {
                                        data.sdvmin = sdvmin;
                                        data.calcsdvmin = (calcconverter == null ? sdvmin : (double)calcconverter.Convert(sdvmin, typeof(double?), null, userculture));
                                        data.formsdvmin = accuconverter.Convert(sdvmin, typeof(double?), null, userculture).ToString();
                                    }
                                    if (sdvlcl != null && double.IsInfinity((double)sdvlcl) == false)
                                    {
                                        data.sdvlcl = sdvlcl;
                                        data.calcsdvlcl = (calcconverter == null ? sdvlcl : (double)calcconverter.Convert(sdvlcl, typeof(double?), null, userculture));
                                        data.formsdvlcl = accuconverter.Convert(sdvlcl, typeof(double?), null, userculture).ToString();
                                    }
                                    if (sdvta != null && double.IsInfinity((double)sdvta) == false)
                                    {
                                        data.sdvta = sdvta;
                                        data.calcsdvta = (calcconverter == null ? sdvta : (double)calcconverter.Convert(sdvta, typeof(double?), null, userculture));
                                        data.formsdvta = accuconverter.Convert(sdvta, typeof(double?), null, userculture).ToString();
                                    }
                                    if (sdvucl != null && double.IsInfinity((double)sdvucl) == false)
                                    {
                                        data.sdvucl = sdvucl;
                                        data.calcsdvucl = (calcconverter == null ? sdvucl : (double)calcconverter.Convert(sdvucl, typeof(double?), null, userculture));
                                        data.formsdvucl = accuconverter.Convert(sdvucl, typeof(double?), null, userculture).ToString();
                                    }

                                    if (sdvmax != null && double.IsInfinity((double)sdvmax) == false)
                                    {
                                        data.sdvmax = sdvmax;
                                        data.calcsdvmax = (calcconverter == null ? sdvmax : (double)calcconverter.Convert(sdvmax, typeof(double?), null, userculture));
                                        data.formsdvmax = accuconverter.Convert(sdvmax, typeof(double?), null, userculture).ToString();
                                    }

                                    // The xbar limits follow the same rule as the standard
                                    // deviation limits, and the target value goes into the xbarTA
                                    // fields.
                                    if (xbarmin != null && double.IsInfinity((double)xbarmin) == false)
                                    {
                                        data.xbarmin = xbarmin;
                                        data.calcxbarmin = (calcconverter == null ? xbarmin : (double)calcconverter.Convert(xbarmin, typeof(double?), null, userculture));
                                        data.formxbarmin = accuconverter.Convert(xbarmin, typeof(double?), null, userculture).ToString();
                                    }
                                    if (xbarlcl != null && double.IsInfinity((double)xbarlcl) == false )
                                    {
                                        data.xbarlcl = xbarlcl;
                                        data.calcxbarlcl = (calcconverter == null ? xbarlcl : (double)calcconverter.Convert(xbarlcl, typeof(double?), null, userculture));
                                        data.formxbarlcl = accuconverter.Convert(xbarlcl, typeof(double?), null, userculture).ToString();
                                    }
                                    if (xbarta != null && double.IsInfinity((double)xbarta) == false)
                                    {
                                        data.xbarTA = xbarta;
                                        data.calcxbarTA = (calcconverter == null ? xbarta : (double)calcconverter.Convert(xbarta, typeof(double?), null, userculture));
                                        data.formxbarTA = accuconverter.Convert(xbarta, typeof(double?), null, userculture).ToString();
                                    }
                                    if (xbarucl != null && double.IsInfinity((double)xbarucl) == false)
                                    {
                                        data.xbarucl = xbarucl;
                                        data.calcxbarucl = (calcconverter == null ? xbarucl : (double)calcconverter.Convert(xbarucl, typeof(double?), null, userculture));
                                        data.formxbarucl = accuconverter.Convert(xbarucl, typeof(double?), null, userculture).ToString();
                                    }

                                    if (xbarmax != null && double.IsInfinity((double)xbarmax) == false)
                                    {
                                        data.xbarmax = xbarmax;
                                        data.calcxbarmax = (calcconverter == null ? xbarmax : (double)calcconverter.Convert(xbarmax, typeof(double?), null, userculture));
                                        data.formxbarmax = accuconverter.Convert(xbarmax, typeof(double?), null, userculture).ToString();
                                    }

                                    printstatsamplist.Add(data);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Flattens one StatisticsOverStatistics for a result type. Plain values are divided by
        /// unit_factor and the calc values keep the undivided figure, so a minimum of 2000 with a
        /// unit_factor of 1000 gives min 2 and calcmin 2000. Text comes from formatter applied to
        /// the divided value, or is empty when there is no formatter.
        /// </summary>
        private void FillStatisticsOverStatisticsRecord(TestResultTypeStatistic teststat, StatisticsOverStatistics osta, IValueConverter formatter, WpfFormattingCpk cpkformatter, out PrintStatisticsOverStatistics psta)
        {
            psta = new PrintStatisticsOverStatistics();

            // The display name is derived from the result number by TestResultType2a, and the unit
            // text is taken from the statistic itself.
            psta.testtype = WELRORA.CondorSigma.TestResultUtils.TestResultType2a((CondorSigma.TestResultType)teststat.result_nr);
            psta.testtypenr = teststat.result_nr;
            psta.filterresult = teststat.result_filter;
            psta.unit = teststat.unit_name;
            // Counts are cast to int, with N, F, P and D going to tot, fail, pass and dis.
            psta.tot = (int)osta.N;
            psta.fail = (int)osta.F;
            psta.pass = (int)osta.P;
            psta.dis = (int)osta.D;
            psta.min = osta.Min / teststat.unit_factor;
            psta.calcmin = osta.Min;
            psta.formmin = formatter == null ? "" : formatter.Convert(psta.min, typeof(string), null, userculture).ToString();

            psta.avg = osta.Avg / teststat.unit_factor;
            psta.calcavg = osta.Avg;
            psta.formavg = formatter == null ? "" : formatter.Convert(psta.avg, typeof(string), null, userculture).ToString();

            psta.med = osta.Median / teststat.unit_factor;
            psta.calcmed = osta.Median;
            psta.formmed = formatter == null ? "" : formatter.Convert(psta.med, typeof(string), null, userculture).ToString();

            psta.max = osta.Max / teststat.unit_factor;
            psta.calcmax = osta.Max;
            psta.formmax = formatter == null ? "" : formatter.Convert(psta.max, typeof(string), null, userculture).ToString();

            psta.rng = osta.Range / teststat.unit_factor;
            psta.calcrng = osta.Range;
            psta.formrng = formatter == null ? "" : formatter.Convert(psta.rng, typeof(string), null, userculture).ToString();

            // Standard deviation and the control limits may be null. The division keeps the null,
            // and the formatter then receives null.
            psta.sdv = (osta.StandardDev != null) ? osta.StandardDev / teststat.unit_factor : null;
            psta.calcsdv = osta.StandardDev;
            psta.formsdv = formatter == null ? "" : formatter.Convert(psta.sdv, typeof(string), null, userculture).ToString();

            psta.clcl = (osta.LowerControlLimit != null) ? osta.LowerControlLimit / teststat.unit_factor : null;
            psta.calcclcl = osta.LowerControlLimit;
            psta.formclcl = formatter == null ? "" : formatter.Convert(psta.clcl, typeof(string), null, userculture).ToString();

            psta.cucl = (osta.UpperControlLimit != null) ? osta.UpperControlLimit / teststat.unit_factor : null;
            psta.calccucl = osta.UpperControlLimit;
            psta.formcucl = formatter == null ? "" : formatter.Convert(psta.cucl, typeof(string), null, userculture).ToString();

            // Cpk values are copied without unit scaling and formatted by the Cpk formatter, or
            // left empty without one.
            psta.cpklsl = osta.cpk_lsl;
            psta.formcpklsl = cpkformatter == null ? "" : cpkformatter.Convert(osta.cpk_lsl, typeof(string), null, userculture).ToString();

            psta.cpksl = osta.cpk_sl;
            psta.formcpksl = cpkformatter == null ? "" : cpkformatter.Convert(osta.cpk_sl, typeof(string), null, userculture).ToString();

            psta.cpkusl = osta.cpk_usl;
            psta.formcpkusl = cpkformatter == null ? "" : cpkformatter.Convert(osta.cpk_usl, typeof(string), null, userculture).ToString();
        }


        /// <summary>
        /// Same flattening as the statistics-over-statistics record, plus the bias figures and the
        /// counter. formatter and cpkformatter are called without null checks, so both must be
        /// non-null here.
        /// </summary>
        private void FillSampleStatisticRecord(
            TestResultTypeStatistic teststat, 
            Statistics.GeneralStatistics testresultstat, 
            int counter, 
            IValueConverter formatter, 
            UtilsManaged.WpfFormattingCpk cpkformatter,
            out PrintStatisticalData printstat)
        {
            printstat = new PrintStatisticalData();

            printstat.filterresult =  teststat.result_filter;
            printstat.counter = counter;
            printstat.testtype = WELRORA.CondorSigma.TestResultUtils.TestResultType2a((CondorSigma.TestResultType)teststat.result_nr);
            printstat.testtypenr = teststat.result_nr;
            printstat.tot = (int)testresultstat.N;
            printstat.fail = (int)testresultstat.F;
            printstat.pass = (int)testresultstat.P;
            printstat.dis = (int)testresultstat.D;
            printstat.min = testresultstat.Min / teststat.unit_factor;
            printstat.calcmin = testresultstat.Min;
            printstat.formmin = formatter.Convert(printstat.min, typeof(string), null,userculture).ToString();

            printstat.avg = testresultstat.Avg / teststat.unit_factor;
            printstat.calcavg = testresultstat.Avg;
            printstat.formavg = formatter.Convert(printstat.avg, typeof(string), null, userculture).ToString();

            printstat.med = testresultstat.Median / teststat.unit_factor;
            printstat.calcmed = testresultstat.Median;
            printstat.formmed = formatter.Convert(printstat.med, typeof(string), null, userculture).ToString();

            printstat.max = testresultstat.Max / teststat.unit_factor;
            printstat.calcmax = testresultstat.Max;
            printstat.formmax = formatter.Convert(printstat.max, typeof(string), null, userculture).ToString();

            printstat.rng = testresultstat.Range / teststat.unit_factor;
            printstat.calcrng = testresultstat.Range;
            printstat.formrng = formatter.Convert(printstat.rng, typeof(string), null, userculture).ToString();

            printstat.sdv = (testresultstat.StandardDev != null) ? testresultstat.StandardDev / teststat.unit_factor : null;
            printstat.calcsdv = testresultstat.StandardDev;
            // Only the standard deviation text becomes empty for a missing value. Control limit
            // texts are produced by the formatter even from null values.
            printstat.formsdv = (testresultstat.StandardDev != null) ? formatter.Convert(printstat.sdv, typeof(string), null, userculture).ToString() : "";

            printstat.clcl = (testresultstat.LowerControlLimit != null) ? testresultstat.LowerControlLimit / teststat.unit_factor : null;
            printstat.calcclcl = testresultstat.LowerControlLimit;
            printstat.formclcl = formatter.Convert(printstat.clcl, typeof(string), null, userculture).ToString();

            printstat.cucl = (testresultstat.UpperControlLimit != null) ? testresultstat.UpperControlLimit / teststat.unit_factor : null;
            printstat.calccucl = testresultstat.UpperControlLimit;
            printstat.formcucl = formatter.Convert(printstat.cucl, typeof(string), null, userculture).ToString();

            printstat.cpklsl = testresultstat.cpk_lsl;
            // Cpk values are not divided by unit_factor, since they are ratios.
            printstat.formcpklsl = cpkformatter.Convert(testresultstat.cpk_lsl, typeof(string), null, userculture).ToString();

            printstat.cpksl = testresultstat.cpk_sl;
            printstat.formcpksl = cpkformatter.Convert(testresultstat.cpk_sl, typeof(string), null, userculture).ToString();

            printstat.cpkusl = testresultstat.cpk_usl;
            printstat.formcpkusl = cpkformatter.Convert(testresultstat.cpk_usl, typeof(string), null, userculture).ToString();

            // Bias and its three-sigma value are scaled by unit_factor like the other figures. The
            // two bias percentages are left unscaled and formatted by the Cpk formatter.
            printstat.bias = testresultstat.bias / teststat.unit_factor;
            printstat.calcbias = testresultstat.bias;
            printstat.formbias = formatter.Convert(printstat.bias, typeof(string), null, userculture).ToString();

            printstat.bias3sigma = testresultstat.bias3sigma / teststat.unit_factor;
            printstat.calcbias3sigma = testresultstat.bias3sigma;
            printstat.formbias3sigma = formatter.Convert(printstat.bias3sigma, typeof(string), null, userculture).ToString();

            printstat.bias3sigmaperc = testresultstat.bias3sigmaperc;
            printstat.formbias3sigmaperc = cpkformatter.Convert(testresultstat.bias3sigmaperc, typeof(string), null, userculture).ToString();

            printstat.bias3sigmapercfr = testresultstat.bias3sigmapercfr;
            printstat.formbias3sigmapercfr = cpkformatter.Convert(testresultstat.bias3sigmapercfr, typeof(string), null, userculture).ToString();
        }


        /// <summary>
        /// Looks up the fail limits for the result type in the method's SPC warnings and asks the
        /// warnings whether the value fails. Without a method or without warnings, both limits stay
        /// null and the result counts as a pass.
        /// </summary>
        private bool PassFail(double result, TestResultType type, out double? lfl, out double? ufl, IMethod currentmethodsetting)
        {
            lfl = null;
            ufl = null;

            if (currentmethodsetting != null)
            {
                var spcwarnings = currentmethodsetting.SPCWarnings;
                if (spcwarnings != null)
                {
                    lfl = spcwarnings.GetLowerFailLimit(type);
                    ufl = spcwarnings.GetUpperFailLimit(type);
                    // The value is checked with a factor of 1 as a single-value statistic, and the
                    // result is negated so that true means pass.
                    return !spcwarnings.CheckIfValueIsFail(result, (double)1, type, StatisticsType.Value);
                }
            }

            return true;
        }

        /// <summary>
        /// Converts a row like the general overload, then replaces the sensor name, sensor type and
        /// calibration time with those of the given assembly, overriding what the row's own sensor
        /// history produced.
        /// </summary>
        private PrintMeasurementData GetPrintMeasurementData(DataRowView record, UtilsManaged.CalculateFromForcetoMassToUserPreference calcforcetomass, UtilsManaged.CalculateMassToUserPreference calctomass, UtilsManaged.FormatterMassToUserPreference formmasstouserunit, ISensorAssembly sensorassembly)
        {
            PrintMeasurementData data = this.GetPrintMeasurementData(record, calcforcetomass, calctomass, formmasstouserunit);
 
            if (data != null)
            {
                data.SHIS_SensorName = sensorassembly.Name;

                ISensor sensor = sensorassembly.Sensor;
                if (sensor != null)
                {
                    // The sensor type text is the runtime class name of the sensor object.
                    Type type = sensorassembly.Sensor.GetType();

                    data.SensorType = type.Name;

                    ICalibrationData caldata = sensor.CalibrationData;

                    if (caldata != null)
                    {
                        data.CalibrationDateTime = (DateTimeOffset)caldata.LastCalibrationTime;
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Turns one query row into a print record. It advances the running counters, refreshes the
        /// per-type converters, resolves method, tester and sensor details through cached lookups,
        /// and applies spec limits, fail limits and result-code actions to decide Pass or Fail. It
        /// also records the first matching picture file. Rows grouped by result type, method and
        /// sensor need the fewest repository calls.
        /// </summary>
        private PrintMeasurementData GetPrintMeasurementData(DataRowView record, UtilsManaged.CalculateFromForcetoMassToUserPreference calcForceToMass, UtilsManaged.CalculateMassToUserPreference calcToMass, UtilsManaged.FormatterMassToUserPreference formatterMassToUserUnit)
        {
            // DBNull columns are detected by comparing the runtime type of a value with this type.
            Type dbnull = typeof(DBNull);

            PrintMeasurementData data = new PrintMeasurementData();

            data.SAMP_SampNr = (int)record["SAMP_SampNr"];
            // seqcnt restarts at 1 when the sample number changes and counts up otherwise, and
            // rescnt does the same on the measurement number alone. Rows (sample 1, meas 1), (1,
            // 1), (1, 2), (2, 1) get seqcount 1, 2, 3, 1 and rescount 1, 2, 1, 1.
            if (prevsampnr != data.SAMP_SampNr)
            {
                prevsampnr = data.SAMP_SampNr;
                seqcnt = 1;
            }
            else
            {
                seqcnt++;
            }

            data.MEAS_MeasurementNr = (int)record["MEAS_MeasurementNr"];
            if(prevseqnr != data.MEAS_MeasurementNr)
            {
                prevseqnr = data.MEAS_MeasurementNr;
                rescnt = 1;
            }
            else
            {
                rescnt++;
            }

            data.seqcount = seqcnt;
            data.rescount = rescnt;

            data.MRES_ResultNr = (byte)record["MRES_ResultNr"];
            // Pass starts false and is set later by the fail-limit check.
            data.MRES_Pass = false;

            // Converters, unit and result type name are refreshed only when the result number
            // differs from the previous row's, so rows of the same type reuse them.
            if (prevresultnr != data.MRES_ResultNr)
            {
                data.ResultType = TestResultUtils.TestResultType2a((TestResultType)(int)data.MRES_ResultNr);
                this.prevresulttype = data.ResultType;
                prevresultnr = data.MRES_ResultNr;
                this.testtype = (TestResultType)(byte)prevresultnr;
                GetUnitSettings(this.testtype, out this.calcconverter, out this.formconverter, out this.accuconverter,out this.unit);
            }

            data.ResultType = this.prevresulttype;
            // These columns are unboxed without a DBNull check, so the query must always supply
            // values for them.
            data.MRES_Result = (double)record["MRES_Result"];
            data.MEAS_Disabled = (bool)record["MEAS_Disabled"];
            data.MRES_Correlation = (double)record["MRES_Correlation"];

            var methodhistory = record["MHIS_MethodHistoryNr"];
            if (methodhistory.GetType() != dbnull)
            {
                int methodhistorynr = (int)methodhistory;
                // Method details are reloaded only when the history number changes. The settings
                // text is cleared first, so rows lose it when the setting cannot be loaded.
                // currentmethodsetting keeps its previous value when the history itself is not
                // found.
                if (this.prevMethodHistoryNr == 0 || this.prevMethodHistoryNr != methodhistorynr)
                {
                    this.prevMethodHistoryNr = methodhistorynr;
                    this.methodsetting = null;
                    ISPCMethodHistory method = repository.TryGetMethodHistoryFromHistorynr(methodhistorynr);
                    if (method != null)
                    {
                        IMethod setting = repository.GetMethodSetting(method);
                        if (setting != null)
                        {
                            // Spaces become non-breaking spaces and line breaks become "; ", so
                            // the settings print as one run of text that can wrap only after the
                            // semicolons.
                            this.methodsetting = setting.ToString().Replace(" ", "\u00A0").Replace(Environment.NewLine, "; ");
                        }

                        // The setting used for limits is fetched by method number, separately from
                        // the history's own setting that produced the text.
                        this.currentmethodsetting = repository.GetMethodSettingFromMethodNr(method.MethodNr);
                    }
                }
            }
            if (this.methodsetting != null)
            {
                data.MethodSettings = this.methodsetting;
            }

            var methodname = record["MHIS_MethodName"];
            // Method type and the destructive flag are read only when the method name is present,
            // and are unboxed without their own DBNull checks.
            if (methodname.GetType() != dbnull)
            {
                data.MHIS_MethodName = (string)methodname;
                data.MHIS_MethodType = (string)record["MHIS_MethodType"];
                data.MHIS_Destructive = (bool?)record["MHIS_Destructive"];
            }

            var methodmoddate = record["MHIS_ModificationDate"];
            var methodmodtime = record["MHIS_ModificationTime"];

            // Date and time are stored as two integer columns and combined by the SQL Server
            // helper. The value is set only when both columns are present, and otherwise keeps its
            // default.
            if (record["MHIS_ModificationDate"].GetType() != dbnull && record["MHIS_ModificationTime"].GetType() != dbnull)
            {
                UtilsSQLServer.DateTimeConversions.DatabaseDateAndTime2DateTime(out DateTimeOffset thedate, (int)methodmoddate, (int)methodmodtime);
                data.MHIS_ModificationDate = thedate;
            }

            // Spec limits come from the method setting cached for this row or an earlier one.
            GetSPCLimitsForMethodTestResult(this.currentmethodsetting, data.MRES_ResultNr, out double? lsl, out double? usl);

            if (this.calcconverter != null)
            {
                // The displayed result is the raw result times the correlation factor, converted
                // to the user's unit; 10.0 × 1.02 gives 10.2 before conversion. Spec limits are
                // converted without the correlation factor.
                data.calc_MRES_Result = (double) calcconverter.Convert(data.MRES_Result * data.MRES_Correlation, typeof(double), null, userculture);
                if(lsl != null)
                {
                    data.MRES_LSL = (double) lsl;
                    data.calc_MRES_LSL = (double) calcconverter.Convert(data.MRES_LSL, typeof(double), null, userculture);
                }
                if(usl != null)
                {
                    data.MRES_USL = (double) usl;
                    data.calc_MRES_USL = (double) calcconverter.Convert(data.MRES_USL, typeof(double), null, userculture);
                }
            }
            else
            {
                // Without a numeric converter, as for ADC results, the correlated value and the
                // limits are kept unchanged.
                data.calc_MRES_Result = data.MRES_Result * data.MRES_Correlation;
                if (lsl != null)
                {
                    data.MRES_LSL = (double)lsl;
                    data.calc_MRES_LSL = data.MRES_LSL;
                }
                if (usl != null)
                {
                    data.MRES_USL = (double)usl;
                    data.calc_MRES_USL = data.MRES_USL;
                }
            }
            if (this.formconverter != null)
            {
                // The text result uses the same correlated value. For rows that have a comparer,
                // this text is replaced later.
                data.form_MRES_Result = (string) formconverter.Convert( data.MRES_Result * data.MRES_Correlation , typeof(string), null, userculture);
                data.unit_MRES_Result = unit;
                if (lsl != null)
                {
                    data.form_MRES_LSL = (string) formconverter.Convert(data.MRES_LSL, typeof(string), null, userculture);
                }
                if (usl != null)
                {
                    data.form_MRES_USL = (string) formconverter.Convert(data.MRES_USL, typeof(string), null, userculture);
                }
            }

            // The start time is set only when both columns are present, and otherwise keeps the
            // default DateTimeOffset.
            if (record["MEAS_StartDate"].GetType() != dbnull && record["MEAS_StartTime"].GetType() != typeof(DBNull))
            {
                UtilsSQLServer.DateTimeConversions.DatabaseDateAndTime2DateTime(out DateTimeOffset thedate, (int)record["MEAS_StartDate"], (int)record["MEAS_StartTime"]);
                data.MEAS_StartTime = thedate;
            }

            if (record["MEAS_EndDate"].GetType() != dbnull && record["MEAS_EndTime"].GetType() != typeof(DBNull))
            {
                UtilsSQLServer.DateTimeConversions.DatabaseDateAndTime2DateTime(out DateTimeOffset thedate, (int)record["MEAS_EndDate"], (int)record["MEAS_EndTime"]);
                // On 10s lines this fails when rapid cycling because the EndTime may be before the StartTime.
                if (thedate < data.MEAS_StartTime)
                {
                    // Clamps the end time to the start time: a start of 12:00:05 with an end of
                    // 12:00:04 gives an end of 12:00:05.
                    data.MEAS_EndTime = data.MEAS_StartTime;
                }
                else
                {
                    data.MEAS_EndTime = thedate;
                }

            }

            var meastime = record["MEAS_TestTime"];
            if (meastime.GetType() != typeof(DBNull))
            {
                data.MEAS_TestTimeInSeconds = (double?)meastime;
                // Test time is stored in seconds and multiplied by the time preset factor for the
                // numeric value. The text is formatted from the raw column value.
                data.calc_MEAS_TestTime = UtilsManaged.UnitTimePreset.Factor * data.MEAS_TestTimeInSeconds;
                data.form_MEAS_TestTime = this.formtimeformatter.Convert(meastime, typeof(string), null, UtilsManaged.UnitTimePreset.Culture).ToString();
            }

            // Check limits to see if the result passes
            data.MRES_Pass = this.PassFail(data.MRES_Result * data.MRES_Correlation, this.testtype, out double? lfl, out double? ufl, this.currentmethodsetting);

            // Fail limits returned by the check are converted with the same converters as the
            // result, and only limits the method defines are set.
            if (lfl != null)
            {
                data.MRES_LFL = (double)lfl;
                data.calc_MRES_LFL = calcconverter != null ? (double)calcconverter.Convert(data.MRES_LFL, typeof(double), null, userculture) : data.MRES_LFL;
                data.form_MRES_LFL = formconverter.Convert(data.MRES_LFL, typeof(string), null, userculture).ToString();
            }

            if (ufl != null)
            {
                data.MRES_UFL = (double)ufl;
                data.calc_MRES_UFL = calcconverter != null ? (double)calcconverter.Convert(data.MRES_UFL, typeof(double), null, userculture) : data.MRES_UFL;
                data.form_MRES_UFL = formconverter.Convert(data.MRES_UFL, typeof(string), null, userculture).ToString();
            }

            var resultcodegroupname = record["RCGR_ResultcodeGroupDescription"];
            if (resultcodegroupname.GetType() != typeof(DBNull))
            {
                data.RCGR_ResultcodeGroupDescription = (string)resultcodegroupname;
            }

            // The group number is reset to null before reading, so a DBNull column leaves it null.
            data.RCGR_ResultcodeGroupNr = null;
            var resultcodegroupnr = record["RCOD_ResultcodeGroupNr"];
            if (resultcodegroupnr.GetType() != dbnull)
            {
                data.RCGR_ResultcodeGroupNr = (int)resultcodegroupnr;
            }

            // The percentage is kept for the Failed result-code rule below.
            var percmeas = record["MEAS_Percentage"];
            if (percmeas.GetType() != dbnull)
            {
                data.MEAS_Percentage = (byte?)percmeas;
            }

            var resultcodeindex = record["MEAS_ResultcodeIndex"];
            if (resultcodeindex.GetType() != dbnull)
            {
                // The result code index selects a result code whose action can override the
                // outcome computed so far.
                ISPCResultcode resultcode = repository.GetSPCResultCodeByIndex((long)resultcodeindex);

                if (resultcode != null)
                {
                    data.RCOD_ResultcodeNr = resultcode.Key;
                    data.RCOD_ResultcodDescription = resultcode.CodeName;
                    data.RCOD_ResultcodePercentage = resultcode.UsePercentage;

                    ENResultCodeActions action = (ENResultCodeActions)resultcode.Action;

                    switch (action)
                    {
                        // A Disabled action marks the measurement disabled without changing Pass.
                        case ENResultCodeActions.Disabled:
                            {
                                data.MEAS_Disabled = true;
                                break;
                            }
                        case ENResultCodeActions.Failed:
                            {
                                // A Failed action that does not use a percentage always fails the
                                // row. One that does fails it only when the recorded percentage is
                                // below the threshold: 75 against a threshold of 80 fails, 80 does
                                // not, and a missing percentage leaves the outcome unchanged.
                                if (data.RCOD_ResultcodePercentage == false)
                                {
                                    data.MRES_Pass = false;
                                }
                                else
                                {
                                    if(data.MEAS_Percentage != null)
                                    { 
                                        var percentage = data.MEAS_Percentage.Value;
                                        if (percentage < resultcode.Threshold)
                                        {
                                            data.MRES_Pass = false;
                                        }
                                    }
                                }
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }
                }
            }

            // The automation name is read with as, so a DBNull or any other non-string value is
            // skipped.
            var moduleresultname = record["MACR_AutomationName"] as string;
            if (moduleresultname != null)
            {
                data.MEAS_AutomationName = moduleresultname;
            }

            // The Pass/Fail text reflects both the fail-limit check and any result-code action.
            if (data.MRES_Pass)
            {
                data.MRES_PassFail = "Pass";
            }
            else
            {
                data.MRES_PassFail= "Fail";
            }

            var remark = record["MEAS_Remark"];
            if (remark.GetType() != dbnull)
            {
                data.MEAS_Remark = (string)remark;
            }

            var tooldesignation = record["MEAS_AutomationDesignation"];
            if (tooldesignation.GetType() != dbnull)
            {
                (string Module, string Designation) module_designation = repository.GetModuleAndDesignation((string)tooldesignation);
                // The repository splits the automation designation column into a module part and a
                // designation part.
                string name = module_designation.Module;
                string designation = module_designation.Designation;

                data.MEAS_Designation = designation;
                data.MEAS_Module = name;
            }

            // Sample start date and time are combined only when both are present.
            if (record["SAMP_StartDate"].GetType() != dbnull && record["SAMP_StartTime"].GetType() != dbnull)
            {
                UtilsSQLServer.DateTimeConversions.DatabaseDateAndTime2DateTime(out DateTimeOffset thedate, (int)record["SAMP_StartDate"], (int)record["SAMP_StartTime"]);
                data.SAMP_StartDate = thedate;

            }
            
            // A sample counts as open unless both its end date and its end time are present.
            if (record["SAMP_EndDate"].GetType() != dbnull && record["SAMP_EndTime"].GetType() != dbnull)
            {
                //Sample closed
                UtilsSQLServer.DateTimeConversions.DatabaseDateAndTime2DateTime(out DateTimeOffset thedate, (int)record["SAMP_EndDate"], (int)record["SAMP_EndTime"]);

                data.SAMP_EndDate = thedate;

                data.SampleOpen = false;
            }
            else
            {
                //Sample open
                data.SampleOpen = true;
            }

            remark = record["SAMP_Remark"];
            if (remark.GetType() != dbnull)
            {
                data.SAMP_Remark = (string)remark;

            }


            var meascompvalue = record["MEAS_Comparer"];
            if (meascompvalue.GetType() != typeof(DBNull))
            {
                // Rows with a comparer get Difference = raw result − comparer, without the
                // correlation factor, so 50.3 − 50.0 gives 0.3. These differences feed the GRR
                // figures, and comparer and difference are always converted as forces.
                data.MEAS_Comparer = (double?)meascompvalue;
                data.calc_MEAS_Comparer = (double?) calcforceformatter.Convert(data.MEAS_Comparer, typeof(double), null, userculture);
                data.form_MEAS_Comparer = accuformforceformatter.Convert(data.MEAS_Comparer, typeof(string), null, userculture).ToString();
                data.Difference = data.MRES_Result - data.MEAS_Comparer;
                data.calc_Difference = (double?) calcforceformatter.Convert(data.Difference, typeof(double), null, userculture);
                data.form_Difference = accuformforceformatter.Convert(data.Difference, typeof(string), null, userculture).ToString();

                // For these rows the result text is replaced by the higher-precision force text of
                // the correlated result.
                data.form_MRES_Result = accuformforceformatter.Convert(data.MRES_Result*data.MRES_Correlation, typeof(string), null, userculture).ToString();
            }

            var formname = record["FORM_Name"];
            if (formname.GetType() != typeof(DBNull))
            {
                data.FORM_Name = (string)formname;
            }

            var formdescription = record["FORM_Description"];
            if (formdescription.GetType() != typeof(DBNull))
            {
                data.FORM_Description = (string)formdescription;
            }



            // Rows without a user history get a fixed user name and user group.
            if (record["UHIS_UserHistoryNr"].GetType() == typeof(DBNull))
            {
                data.USER_UserName = "WELRORA";
                data.UGRP_UserGroupName = "Superuser";
            }
            else
            {
                data.USER_UserName = (string)record["UHIS_UserName"];
                data.UGRP_UserGroupName = (string)record["UHIS_UserGroupName"];

                // The user modification time is read only for rows that have a user history.
                if (record["UHIS_ModificationDate"].GetType() != typeof(DBNull) && record["UHIS_ModificationTime"].GetType() != typeof(DBNull))
                {
                    UtilsSQLServer.DateTimeConversions.DatabaseDateAndTime2DateTime(out DateTimeOffset thedate, (int)record["UHIS_ModificationDate"], (int)record["UHIS_ModificationTime"]);
                    data.USER_ModificationDate = thedate;
                }
            }

            // Without a tester serial number, the latest tester history is used. Its serial number
            // goes onto the row only when the tester is loaded for this row, not when it is reused
            // from the cache.
            if (record["THIS_TesterSerialNr"].GetType() == typeof(DBNull))
            {
                int latesthistorynr = repository.GetLatestTesterHistoryNumber();

                if (prevtesterhistorynr != latesthistorynr || tester == null)
                {
                    tester = repository.GetTesterFromHistory(latesthistorynr);

                    if (tester != null)
                    {
                        prevtestername = tester.Name;
                        data.THIS_TesterSerialNumber = tester.SerialNumber;
                    }
                }
            }
            else
            {
                data.THIS_TesterSerialNumber = (string)record["THIS_TesterSerialNr"];

                // With a serial number, the tester is looked up by the row's history number. A
                // DBNull history keeps the cached tester and its name.
                var historynr = record["THIS_TesterHistoryNr"];

                if (historynr.GetType() != typeof(DBNull))
                {
                    int inthistorynr = (int)historynr;

                    if (prevtesterhistorynr != inthistorynr || tester == null)
                    {
                        tester = repository.GetTesterFromHistory((int)historynr);


                        if (tester != null)
                        {
                            prevtestername = tester.Name;
                        }
                    }

                }
            }

            // Uses the name carried from the last loaded tester, which may come from an earlier
            // row.
            data.THIS_TesterName = prevtestername;

            // Tester modification time is read independently of the tester lookup.
            if (record["THIS_ModificationDate"].GetType() != typeof(DBNull) && record["THIS_ModificationTime"].GetType() != typeof(DBNull))
            {
                UtilsSQLServer.DateTimeConversions.DatabaseDateAndTime2DateTime(out DateTimeOffset thedate, (int)record["THIS_ModificationDate"], (int)record["THIS_ModificationTime"]);
                data.THIS_ModificationDate = thedate;
            }

            var sensorsn = record["SHIS_SensorSerialNr"];
            if (sensorsn.GetType() != typeof(DBNull))
            {
                data.SHIS_SensorSerialNr = (string)sensorsn;

                // Once a serial number is present, the history number column is unboxed without a
                // DBNull check.
                data.SHIS_SensorHistoryNr = (int)record["SHIS_SensorHistoryNr"];

                // Sensor assembly, calibration data and the comparison value are loaded when the
                // sensor history number changes, no assembly is cached, or the row has a comparison
                // value. Other rows that share the history number reuse the cached name, type and
                // calibration time set below.
                if (prevsensorhistorynr != (int)data.SHIS_SensorHistoryNr || (assembly == null) || record["SAMP_ComparisonValue"].GetType() != typeof(DBNull))
                {
                    if (data.SHIS_SensorHistoryNr != null)
                    {
                        this.prevsensorhistorynr = (int)data.SHIS_SensorHistoryNr;
                        // Sensor history, assembly and calibration measurements are all loaded for
                        // the row's history number.
                        ISPCSensorHistory sensorhistory = repository.TryGetSensorHistoryFromNumber((int)data.SHIS_SensorHistoryNr);
                        assembly = repository.GetSensorAssemblyFromHistory((int)data.SHIS_SensorHistoryNr);

                        CalibrationMeasurements calibrationmeasurements = repository.GetCalibrationMeasurementsFromSensorHistory(sensorhistory);

                        // A non-null comparison value forces the reload above, so every row that
                        // has one reaches this read.
                        if (record["SAMP_ComparisonValue"].GetType() != typeof(DBNull))
                        {
                            data.SAMP_ComparisonValue = (double)record["SAMP_ComparisonValue"];
                        }

                        if (calibrationmeasurements != null)
                        {
                            // The comparison value is converted only when calibration measurements
                            // exist. Force gauge calibrations show it as a percentage, and other
                            // calibrations convert it from force to mass and show it in the mass
                            // unit.
                            if (data.SAMP_ComparisonValue != null)
                            {
                                if (calibrationmeasurements.calibrationmethod is IMethodForceGaugeCalibration)
                                {

                                    data.calc_SAMP_ComparisonValue = data.SAMP_ComparisonValue;
                                    data.form_SAMP_ComparisonValue = new UtilsManaged.FormatterPercentageToUserPreference().Convert(data.SAMP_ComparisonValue, typeof(string), null, userculture).ToString();
                                    data.unit_SAMP_ComparisonValue = UnitPercentagePreset.Unit;
                                }
                                else
                                {

                                    // The intermediate force-to-mass result feeds both the numeric
                                    // mass conversion and the mass text.
                                    var temp_SAMP_ComparisonValue = calcForceToMass.Convert(data.SAMP_ComparisonValue, typeof(double), null, userculture);
                                    data.calc_SAMP_ComparisonValue = (double?)calcToMass.Convert(temp_SAMP_ComparisonValue, typeof(double), null, userculture);
                                    data.form_SAMP_ComparisonValue = formatterMassToUserUnit.Convert(temp_SAMP_ComparisonValue, typeof(string), null, userculture).ToString();
                                    data.unit_SAMP_ComparisonValue = UnitMassPreset.Unit;
                                }
                            }
                        }


                        if (assembly != null)
                        {
                            if (data.SHIS_SensorHistoryNr != null)
                            {
                                this.prevsensorhistorynr = (int)data.SHIS_SensorHistoryNr;
                            }

                            ISensor currentsensorinassembly = assembly.Sensor;
                            // Name, type and calibration time are taken only when the assembly's
                            // current sensor has the row's serial number, compared after trimming
                            // the row value. Otherwise name and type become null and the
                            // calibration time keeps its earlier value.
                            if (currentsensorinassembly != null && currentsensorinassembly.SerialNumber == data.SHIS_SensorSerialNr.Trim())
                            {
                                var sensordata = currentsensorinassembly.CalibrationData;

                                if(sensordata != null)
                                { 
                                    this.prevcalldatetime = (DateTimeOffset)sensordata.LastCalibrationTime;
                                }

                                this.prevsensortype = currentsensorinassembly.GetType().Name;

                                this.prevsensorname = assembly.Name;
                            }
                            else
                            {
                                this.prevsensortype = null;
                                this.prevsensorname = null;
                            }
                        }
                    }
                }

                // Rows that share the cached sensor history reuse these values without any lookup.
                data.SHIS_SensorName = this.prevsensorname;
                data.SensorType = this.prevsensortype;

                data.CalibrationDateTime = this.prevcalldatetime;
            }

            // Sensor modification time is read for every row, whether or not a sensor serial
            // number is present.
            if (record["SHIS_ModificationDate"].GetType() != typeof(DBNull) && record["SHIS_ModificationTime"].GetType() != typeof(DBNull))
            {
                UtilsSQLServer.DateTimeConversions.DatabaseDateAndTime2DateTime(out DateTimeOffset thedate, (int)record["SHIS_ModificationDate"], (int)record["SHIS_ModificationTime"]);
                data.SHIS_ModificationDate = thedate;
            }

            // Directory.GetFiles throws when PictureDir does not exist, which ends the whole fill
            // in the constructor. With several matches, the chosen name depends on the order the
            // file system returns.
            var picnames = System.IO.Directory.GetFiles(this.applicationDirectories.PictureDir, BaseMeasurement.MeasurementPicturesPattern(data.SAMP_SampNr, data.MEAS_MeasurementNr));
            if (picnames != null && picnames.Length > 0)
            {
                data.MPIC_FirstPictureName = picnames[0];
            }

            return data;
        }

        /// <summary>
        /// Maps a result type to a numeric converter, a text converter, a higher-precision text
        /// converter and a unit text. Every branch assigns all four outputs, and any type that is
        /// not listed gets the force converters.
        /// </summary>
        private void GetUnitSettings(TestResultType type, out IValueConverter calcconv, out IValueConverter formconv, out IValueConverter accuconv, out string unit)
        {
            switch (type)
            {
                // ADC values have no numeric conversion and use the fixed unit text AD.
                case TestResultType.ADCAvgValue:
                case TestResultType.ADCAvgTempValue:
                    calcconv = null;
                    formconv = new UtilsManaged.FormatterADCToUserPreference();
                    accuconv = new UtilsManaged.FormatterADCToUserPreference();
                    unit = "AD";
                    break;
                case TestResultType.Distance:
                case TestResultType.Width:
                case TestResultType.Height:
                    calcconv = new UtilsManaged.CalculateLengthToUserPreference();
                    formconv = new UtilsManaged.FormatterLengthToUserPreference();
                    accuconv = new UtilsManaged.FormatterLengthToUserPreference();
                    unit = UnitLengthPreset.Unit;
                    break;
                case TestResultType.Area:
                    calcconv = new UtilsManaged.CalculateAreaToUserPreference();
                    formconv = new UtilsManaged.FormatterAreaToUserPreference();
                    accuconv = new UtilsManaged.FormatterAreaToUserPreference();
                    unit = UnitAreaPreset.Unit;
                    break;
                case TestResultType.Angle:
                    calcconv = new UtilsManaged.CalculateAngleToUserPreference();
                    formconv = new UtilsManaged.FormatterAngleToUserPreference();
                    accuconv = new UtilsManaged.FormatterAngleToUserPreference();
                    unit = UnitAnglePreset.Unit;
                    break;
                case TestResultType.EnergyPeakValue:
                case TestResultType.EnergyEndValue:
                    calcconv = new UtilsManaged.CalculateEnergyToUserPreference();
                    formconv = new UtilsManaged.FormatterEnergyToUserPreference();
                    accuconv = new UtilsManaged.FormatterEnergyToUserPreference();
                    unit = UnitEnergyPreset.Unit;
                    break;
                case TestResultType.Pressure://CalPressure
                    calcconv = new UtilsManaged.CalculatePressureToUserPreference();
                    formconv = new UtilsManaged.FormatterPressureToUserPreference();
                    accuconv = new UtilsManaged.FormatterPressureToUserPreference();
                    unit = UnitPressurePreset.Unit;
                    break;
                case TestResultType.ForceSlope:
                    calcconv = new UtilsManaged.CalculateForceSlopeToUserPreference();
                    formconv = new UtilsManaged.FormatterForceSlopeToUserPreference();
                    accuconv = new UtilsManaged.FormatterForceSlopeToUserPreference();
                    unit = UnitForceSlopePreset.Unit;
                    break;
                case TestResultType.Percentage:
                    calcconv = new UtilsManaged.CalculatePercentageToUserPreference();
                    formconv = new UtilsManaged.FormatterPercentageToUserPreference();
                    accuconv = new UtilsManaged.FormatterPercentageToUserPreference();
                    unit = UnitPercentagePreset.Unit;
                    break;
                case TestResultType.Torque:
                    calcconv = new UtilsManaged.CalculateTorqueToUserPreference();
                    formconv = new UtilsManaged.FormatterTorqueToUserPreference();
                    accuconv = new UtilsManaged.FormatterTorqueToUserPreference();
                    unit = UnitTorquePreset.Unit;
                    break;
                case TestResultType.Custom:
                    calcconv = new UtilsManaged.CalculateCustomToUserPreference();
                    formconv = new UtilsManaged.FormatterCustomToUserPreference();
                    accuconv = new UtilsManaged.FormatterCustomToUserPreference();
                    unit = UnitCustomPreset.Unit;
                    break;
                // Custom1 and Custom2 are shown as percentages when the matching autograding
                // setting is present, and as forces otherwise.
                case TestResultType.Custom1:
                    {
                        if (TestResultUtils.AutogradingCustom1 != null)
                        {
                            calcconv = new UtilsManaged.CalculatePercentageToUserPreference();
                            formconv = new UtilsManaged.FormatterPercentageToUserPreference();
                            accuconv = new UtilsManaged.FormatterPercentageToUserPreference();
                            unit = UnitPercentagePreset.Unit;
                        }
                        else
                        {
                            calcconv = new UtilsManaged.CalculateForceToUserPreference();
                            formconv = new UtilsManaged.FormatterForceToUserPreference();
                            accuconv = new UtilsManaged.AccurateFormatterForceToUserPreference();
                            unit = UnitForcePreset.Unit;
                        }
                        break;
                    }
                case TestResultType.Custom2:
                    {
                        if (TestResultUtils.AutogradingCustom2 != null)
                        {
                            calcconv = new UtilsManaged.CalculatePercentageToUserPreference();
                            formconv = new UtilsManaged.FormatterPercentageToUserPreference();
                            accuconv = new UtilsManaged.FormatterPercentageToUserPreference();
                            unit = UnitPercentagePreset.Unit;
                        }
                        else
                        {
                            calcconv = new UtilsManaged.CalculateForceToUserPreference();
                            formconv = new UtilsManaged.FormatterForceToUserPreference();
                            accuconv = new UtilsManaged.AccurateFormatterForceToUserPreference();
                            unit = UnitForcePreset.Unit;
                        }
                        break;
                    }
                // All remaining result types are treated as forces, with the higher-precision
                // force formatter for accurate text.
                default: //BreakingForce
                    {
                        calcconv = new UtilsManaged.CalculateForceToUserPreference();
                        formconv = new UtilsManaged.FormatterForceToUserPreference();
                        accuconv = new UtilsManaged.AccurateFormatterForceToUserPreference();
                        unit = UnitForcePreset.Unit;
                        break;
                    }
            }
        }
        #endregion

        #region sub classes
        /// <summary>
        /// Single object registered as GRRStatistics. Plain, calc and form names hold the raw,
        /// converted and formatted forms of each figure, and all of them stay at defaults when
        /// fewer than two differences exist.
        /// </summary>
        private class PrintGRRStatistics
        {
            public double CurDifferencesAvg
            {
                get;
                set;
            }

            public double CurCalcDifferencesAvg
            {
                get;
                set;
            }

            public string CurFormDifferencesAvg
            {
                get;
                set;
            }

            public double curdifferencessigma
            {
                get;
                set;
            }

            public double curcalcdifferencessigma
            {
                get;
                set;
            }

            public string curformdifferencessigma
            {
                get;
                set;
            }

            public double currdifferences3sigma
            {
                get;
                set;
            }

            public double curdifferencessigmax3
            {
                get;
                set;
            }

            public double curcalcdifferencessigmax3
            {
                get;
                set;
            }

            public string curformdifferencessigmax3
            {
                get;
                set;
            }

            /// <summary>
            /// Mean plus three sigma as a percentage of the sensor force range.
            /// </summary>
            public double curdifferencessigmax3percfr
            {
                get;
                set;
            }

            public string curformdifferencessigmax3percfr
            {
                get;
                set;
            }

            public string unitforce
            {
                get;
                set;
            }

            /// <summary>
            /// Force range text from the plain force formatter.
            /// </summary>
            public string sensorforcerange
            {
                get;
                set;
            }
        }

        /// <summary>
        /// One print row per measurement result, registered as CompleteMeasData. Fields named after
        /// their source columns hold raw values, calc_ fields hold numeric values in the user's
        /// unit, and form_ fields hold their text.
        /// </summary>
        private class PrintMeasurementData
        {
            public int SAMP_SampNr
            {
                get;
                set;
            }

            public int MEAS_MeasurementNr
            {
                get;
                set;
            }

            public byte MRES_ResultNr
            {
                get;
                set;
            }

            /// <summary>
            /// Position of the row within a run of rows with the same sample number, starting at 1.
            /// </summary>
            public int seqcount
            {
                get;
                set;
            }

            /// <summary>
            /// Position of the row within a run of rows with the same measurement number, starting
            /// at 1.
            /// </summary>
            public int rescount
            {
                get;
                set;
            }
            public string ResultType
            {
                get;
                set;
            }

            public double MRES_Result
            {
                get;
                set;
            }

            /// <summary>
            /// Factor multiplied with MRES_Result for every displayed result and for the fail-limit
            /// check.
            /// </summary>
            public double MRES_Correlation
            {
                get;
                set;
            }

            public double calc_MRES_Result
            {
                get;
                set;
            }

            public string form_MRES_Result
            {
                get;
                set;
            }

            public string unit_MRES_Result
            {
                get;
                set;
            }

            /// <summary>
            /// Fail limit from the method's SPC warnings. It stays 0 when the method defines none.
            /// </summary>
            public double MRES_LFL
            {
                get;
                set;
            }

            public double calc_MRES_LFL
            {
                get;
                set;
            }

            public string form_MRES_LFL
            {
                get;
                set;
            }

            public double MRES_UFL
            {
                get;
                set;
            }

            public double calc_MRES_UFL
            {
                get;
                set;
            }

            public string form_MRES_UFL
            {
                get;
                set;
            }

            /// <summary>
            /// Spec limit from the method's result definition. It stays 0 when none is defined.
            /// </summary>
            public double MRES_LSL
            {
                get;
                set;
            }

            public double calc_MRES_LSL
            {
                get;
                set;
            }

            public string form_MRES_LSL
            {
                get;
                set;
            }

            public double MRES_USL
            {
                get;
                set;
            }

            public double calc_MRES_USL
            {
                get;
                set;
            }

            public string form_MRES_USL
            {
                get;
                set;
            }

            public bool MEAS_Disabled
            {
                get;
                set;
            }

            /// <summary>
            /// Outcome of the fail-limit check, which a Failed result-code action can override.
            /// </summary>
            public bool MRES_Pass
            {
                get;
                set;
            }

            public string MRES_PassFail
            {
                get;
                set;
            }

            /// <summary>
            /// Default DateTimeOffset when the start date or time is missing.
            /// </summary>
            public DateTimeOffset MEAS_StartTime
            {
                get;
                set;
            }

            public DateTimeOffset MEAS_EndTime
            {
                get;
                set;
            }

            public double? MEAS_TestTimeInSeconds
            {
                get;
                set;
            }

            public double? calc_MEAS_TestTime
            {
                get;
                set;
            }

            public string form_MEAS_TestTime
            {
                get;
                set;
            }

            public string RCGR_ResultcodeGroupDescription
            {
                get;
                set;
            }

            public int? RCGR_ResultcodeGroupNr
            {
                get;
                set;
            }

            public int? RCOD_ResultcodeNr
            {
                get;
                set;
            }

            public string RCOD_ResultcodDescription
            {
                get;
                set;
            }

            public bool? RCOD_ResultcodePercentage
            {
                get;
                set;
            }

            public string RCOD_ResultcodeAction
            {
                get;
                set;
            }

            /// <summary>
            /// Recorded percentage used by percentage-based result codes.
            /// </summary>
            public byte? MEAS_Percentage
            {
                get;
                set;
            }

            public string MEAS_Remark
            {
                get;
                set;
            }

            public string MEAS_Designation
            {
                get;
                set;
            }

            public string MEAS_Module
            {
                get;
                set;
            }

            public DateTimeOffset SAMP_StartDate
            {
                get;
                set;
            }

            public DateTimeOffset SAMP_EndDate
            {
                get;
                set;
            }

            /// <summary>
            /// True when the sample has no end date and time.
            /// </summary>
            public bool SampleOpen
            {
                get;
                set;
            }

            public string SAMP_Remark
            {
                get;
                set;
            }

            public double? MEAS_Comparer
            {
                get;
                set;
            }

            public double? calc_MEAS_Comparer
            {
                get;
                set;
            }

            public string form_MEAS_Comparer
            {
                get;
                set;
            }

            /// <summary>
            /// Raw result minus comparer, or null for rows without a comparer. The GRR figures are
            /// computed from it.
            /// </summary>
            public double? Difference
            {
                get;
                set;
            }

            public double? calc_Difference
            {
                get;
                set;
            }

            public string form_Difference
            {
                get;
                set;
            }

            public double? SAMP_ComparisonValue
            {
                get;
                set;
            }

            public double? calc_SAMP_ComparisonValue
            {
                get;
                set;
            }

            public string form_SAMP_ComparisonValue
            {
                get;
                set;
            }

            public string unit_SAMP_ComparisonValue
            {
                get;
                set;
            }

            public string FORM_Name
            {
                get;
                set;
            }

            public string FORM_Description
            {
                get;
                set;
            }

            public string MHIS_MethodName
            {
                get;
                set;
            }

            public DateTimeOffset MHIS_ModificationDate
            {
                get;
                set;
            }

            public string MHIS_MethodType
            {
                get;
                set;
            }

            public bool? MHIS_Destructive
            {
                get;
                set;
            }

            /// <summary>
            /// Method settings text with non-breaking spaces and "; " separators.
            /// </summary>
            public string MethodSettings
            {
                get;
                set;
            }

            public string USER_UserName
            {
                get;
                set;
            }

            public string UGRP_UserGroupName
            {
                get;
                set;
            }

            public DateTimeOffset USER_ModificationDate
            {
                get;
                set;
            }

            public string THIS_TesterSerialNumber
            {
                get;
                set;
            }

            /// <summary>
            /// Name of the last loaded tester, which may have been carried over from an earlier
            /// row.
            /// </summary>
            public string THIS_TesterName
            {
                get;
                set;
            }

            public DateTimeOffset THIS_ModificationDate
            {
                get;
                set;
            }

            public int? SHIS_SensorHistoryNr
            {
                get;
                set;
            }

            public string SHIS_SensorSerialNr
            {
                get;
                set;
            }

            /// <summary>
            /// Name of the cached assembly, or of the given assembly in the sensor-based overload.
            /// </summary>
            public string SHIS_SensorName
            {
                get;
                set;
            }

            public string SensorType
            {
                get;
                set;
            }

            public DateTimeOffset SHIS_ModificationDate
            {
                get;
                set;
            }

            /// <summary>
            /// Calibration time of the sensor in the cached assembly, or of the given assembly in
            /// the sensor-based overload.
            /// </summary>
            public DateTimeOffset CalibrationDateTime
            {
                get;
                set;
            }

            /// <summary>
            /// Full path of the first picture file matching the sample and measurement, or null
            /// when there is none.
            /// </summary>
            public string MPIC_FirstPictureName
            {
                get;
                set;
            }

            /// <summary>
            /// Group value text: the matching form item for pre-queried rows, or the measurement's
            /// group value for measurement lists.
            /// </summary>
            public string GroupItem
            {
                get;
                set;
            }

            public string MEAS_AutomationName
            {
                get;
                set;
            }


        }

        /// <summary>
        /// Flat statistics record used for the overall, sample, group and grading lists. Plain
        /// fields are divided by unit_factor, calc fields keep the undivided value, and form fields
        /// hold text.
        /// </summary>
        class PrintStatisticalData
        {
            /// <summary>
            /// 1-based position among records of the same result type, or among all added types for
            /// the overall list.
            /// </summary>
            public int counter
            {
                get;
                set;
            }

            public string testtype
            {
                get;
                set;
            }

            public byte testtypenr
            {
                get;
                set;
            }

            public bool filterresult
            {
                get;
                set;
            }

            public string unit
            {
                get;
                set;
            }

            /// <summary>
            /// Set only for sample records, from the sample's category.
            /// </summary>
            public int samplenr
            {
                get;
                set;
            }

            /// <summary>
            /// Category text for group and grading records.
            /// </summary>
            public object name
            {
                get;
                set;
            }

            public int tot
            {
                get;
                set;
            }

            public int pass
            {
                get;
                set;
            }

            public int fail
            {
                get;
                set;
            }

            public int dis
            {
                get;
                set;
            }

            public double min
            {
                get;
                set;
            }

            public double calcmin
            {
                get;
                set;
            }

            public string formmin
            {
                get;
                set;
            }

            public double avg
            {
                get;
                set;
            }

            public double calcavg
            {
                get;
                set;
            }

            public string formavg
            {
                get;
                set;
            }

            public double med
            {
                get;
                set;
            }

            public double calcmed
            {
                get;
                set;
            }


            public string formmed
            {
                get;
                set;
            }

            public double max
            {
                get;
                set;
            }

            public double calcmax
            {
                get;
                set;
            }

            public string formmax
            {
                get;
                set;
            }

            public double rng
            {
                get;
                set;
            }

            public double calcrng
            {
                get;
                set;
            }

            public string formrng
            {
                get;
                set;
            }

            public double? sdv
            {
                get;
                set;
            }

            public double? calcsdv
            {
                get;
                set;
            }

            public string formsdv
            {
                get;
                set;
            }

            /// <summary>
            /// SPC limit fields are filled only for sample records, and only for limits that are
            /// set and finite.
            /// </summary>
            public double? sdvmin
            {
                get;
                set;
            }

            public double? calcsdvmin
            {
                get;
                set;
            }

            public string formsdvmin
            {
                get;
                set;
            }

            public double? sdvlcl
            {
                get;
                set;
            }

            public double? calcsdvlcl
            {
                get;
                set;
            }

            public string formsdvlcl
            {
                get;
                set;
            }

            public double? sdvta
            {
                get;
                set;
            }

            public double? calcsdvta
            {
                get;
                set;
            }

            public string formsdvta
            {
                get;
                set;
            }

            public double? sdvucl
            {
                get;
                set;
            }

            public double? calcsdvucl
            {
                get;
                set;
            }


            public string formsdvucl
            {
                get;
                set;
            }

            public double? sdvmax
            {
                get;
                set;
            }

            public double? calcsdvmax
            {
                get;
                set;
            }


            public string formsdvmax
            {
                get;
                set;
            }

            public double? xbarmin
            {
                get;
                set;
            }

            public double? calcxbarmin
            {
                get;
                set;
            }


            public string formxbarmin
            {
                get;
                set;
            }

            public double? xbarlcl
            {
                get;
                set;
            }

            public double? calcxbarlcl
            {
                get;
                set;
            }


            public string formxbarlcl
            {
                get;
                set;
            }

            public double? xbarTA
            {
                get;
                set;
            }

            public double? calcxbarTA
            {
                get;
                set;
            }


            public string formxbarTA
            {
                get;
                set;
            }

            public double? xbarucl
            {
                get;
                set;
            }

            public double? calcxbarucl
            {
                get;
                set;
            }

            public string formxbarucl
            {
                get;
                set;
            }

            public double? xbarmax
            {
                get;
                set;
            }

            public double? calcxbarmax
            {
                get;
                set;
            }

            public string formxbarmax
            {
                get;
                set;
            }

            public double? clcl
            {
                get;
                set;
            }

            public double? calcclcl
            {
                get;
                set;
            }


            public string formclcl
            {
                get;
                set;
            }

            public double? cucl
            {
                get;
                set;
            }

            public double? calccucl
            {
                get;
                set;
            }


            public string formcucl
            {
                get;
                set;
            }

            public double? cpklsl
            {
                get;
                set;
            }

            public string formcpklsl
            {
                get;
                set;
            }

            public double? cpksl
            {
                get;
                set;
            }

            public string formcpksl
            {
                get;
                set;
            }

            public double? cpkusl
            {
                get;
                set;
            }

            public string formcpkusl
            {
                get;
                set;
            }

            public double? bias
            {
                get;
                set;
            }

            public double? calcbias
            {
                get;
                set;
            }

            public string formbias
            {
                get;
                set;
            }

            public double? bias3sigma
            {
                get;
                set;
            }

            public double? calcbias3sigma
            {
                get;
                set;
            }

            public string formbias3sigma
            {
                get;
                set;
            }

            public double? bias3sigmaperc
            {
                get;
                set;
            }

            public string formbias3sigmaperc
            {
                get;
                set;
            }

            public double? bias3sigmapercfr
            {
                get;
                set;
            }

            public string formbias3sigmapercfr
            {
                get;
                set;
            }

            
        }

        /// <summary>
        /// Flat record for statistics over statistics. The builder fills the counts, the value
        /// figures with their calc and text forms, and the Cpk values.
        /// </summary>
        private class PrintStatisticsOverStatistics
        {
            public int counter
            {
                get;
                set;
            }

            public string testtype
            {
                get;
                set;
            }

            public byte testtypenr
            {
                get;
                set;
            }

            public bool filterresult
            {
                get;
                set;
            }

            public string unit
            {
                get;
                set;
            }

            public int samplenr
            {
                get;
                set;
            }

            public object name
            {
                get;
                set;
            }

            public int tot
            {
                get;
                set;
            }

            public int pass
            {
                get;
                set;
            }

            public int fail
            {
                get;
                set;
            }

            public int dis
            {
                get;
                set;
            }

            public double min
            {
                get;
                set;
            }

            public double calcmin
            {
                get;
                set;
            }

            public string formmin
            {
                get;
                set;
            }

            public double avg
            {
                get;
                set;
            }

            public double calcavg
            {
                get;
                set;
            }

            public string formavg
            {
                get;
                set;
            }

            public double med
            {
                get;
                set;
            }

            public double calcmed
            {
                get;
                set;
            }


            public string formmed
            {
                get;
                set;
            }

            public double max
            {
                get;
                set;
            }

            public double calcmax
            {
                get;
                set;
            }

            public string formmax
            {
                get;
                set;
            }

            public double rng
            {
                get;
                set;
            }

            public double calcrng
            {
                get;
                set;
            }

            public string formrng
            {
                get;
                set;
            }

            public double? sdv
            {
                get;
                set;
            }

            public double? calcsdv
            {
                get;
                set;
            }

            public string formsdv
            {
                get;
                set;
            }

            public double? sdvlcl
            {
                get;
                set;
            }

            public double? calcsdvlcl
            {
                get;
                set;
            }

            public string formsdvlcl
            {
                get;
                set;
            }

            public double? sdvucl
            {
                get;
                set;
            }

            public double? calcsdvucl
            {
                get;
                set;
            }


            public string formsdvucl
            {
                get;
                set;
            }

            public double? xbarlcl
            {
                get;
                set;
            }

            public double? calcxbarlcl
            {
                get;
                set;
            }


            public string formxbarlcl
            {
                get;
                set;
            }

            public double? xbarTA
            {
                get;
                set;
            }

            public double? calcxbarTA
            {
                get;
                set;
            }


            public string formxbarTA
            {
                get;
                set;
            }

            public double? xbarucl
            {
                get;
                set;
            }

            public double? calcxbarucl
            {
                get;
                set;
            }

            public string formxbarucl
            {
                get;
                set;
            }

            public double? clcl
            {
                get;
                set;
            }

            public double? calcclcl
            {
                get;
                set;
            }


            public string formclcl
            {
                get;
                set;
            }

            public double? cucl
            {
                get;
                set;
            }

            public double? calccucl
            {
                get;
                set;
            }


            public string formcucl
            {
                get;
                set;
            }

            public double? cpklsl
            {
                get;
                set;
            }

            public string formcpklsl
            {
                get;
                set;
            }

            public double? cpksl
            {
                get;
                set;
            }

            public string formcpksl
            {
                get;
                set;
            }

            public double? cpkusl
            {
                get;
                set;
            }

            public string formcpkusl
            {
                get;
                set;
            }
        }
        #endregion


        #region IDisposable Support
        /// <summary>
        /// Makes Dispose safe to repeat: the report is disposed only on the first call.
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// Only the report is released. A call with disposing false just marks the object as
        /// disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    this.report?.Dispose();
                }
                disposedValue = true;
            }
        }

        /// <summary>
        /// No finalizer is declared, so the report is released only through this call.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
