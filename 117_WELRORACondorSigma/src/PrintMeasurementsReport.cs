/*
 * Builds a Stimulsoft report of measurement results and their statistics, then shows, edits or
 * exports it. Each internal constructor picks a source of rows: query rows from the caller, a
 * where clause, one measurement, or the GRR rows of a sensor assembly. GetPrintMeasurementData
 * turns each selected database row into a PrintMeasurementData, and the precomputed
 * MeasurementResultStatistics are flattened into PrintStatisticalData and
 * PrintStatisticsOverStatistics lists. The constructor then loads a template file named in the
 * machine parameters and registers the lists under fixed data source names. Row conversion keeps
 * running state in fields (previous sample, measurement, result type, method history, tester,
 * sensor), so rows are handled in query order and each constructor fills once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using WELRORA.CondorSigma.Converters;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.Statistics;
using WELRORA.UtilsManaged;
using WELRORA.MeasurementResultStats;
using WELRORA.SharedClasses;
using WELRORA.DatabaseFunctionality.TesterRepository;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Holds one report: the Stimulsoft report object, the flattened lists it binds to, and the
    /// per-row caches used while converting database rows. All filling and template loading happens
    /// inside the constructor. Afterwards callers use the four report actions.
    /// </summary>
    internal class PrintMeasurementsReport
    {
        /// <summary>
        /// One printable measurement result, built from a single database row by
        /// GetPrintMeasurementData. Raw database values keep their column-style names. The calc_
        /// fields hold the value converted to the user's unit, the form_ fields the formatted
        /// string, and the unit_ fields the unit text. The report reads these properties by name
        /// through the CompleteMeasData source.
        /// </summary>
        private class PrintMeasurementData
        {
            public int SAMP_SampNr { get; set; }
            public int MEAS_MeasurementNr { get; set; }
            public byte MRES_ResultNr { get; set; }
            /// <summary>
            /// Running position of the row within its sample, counted per row: rows of sample 7 for
            /// measurements 1, 1, 2 get 1, 2, 3.
            /// </summary>
            public Int32 seqcount { get; set; }
            /// <summary>
            /// Running position within the current measurement number; it restarts at 1 when the
            /// measurement number changes, so the rows above get 1, 2, 1.
            /// </summary>
            public Int32 rescount { get; set; }
            public string ResultType { get; set; }
            public double MRES_Result { get; set; }
            public double MRES_Correlation { get; set; }
            /// <summary>
            /// Result multiplied by MRES_Correlation and then passed through the result type's
            /// calculation converter. ADC results have no converter, so for them it is the plain
            /// product.
            /// </summary>
            public double calc_MRES_Result { get; set; }
            public string form_MRES_Result { get; set; }
            public string unit_MRES_Result { get; set; }
            public double MRES_LFL { get; set; }
            public double calc_MRES_LFL { get; set; }
            public string form_MRES_LFL { get; set; }
            public double MRES_UFL { get; set; }
            public double calc_MRES_UFL { get; set; }
            public string form_MRES_UFL { get; set; }
            public double MRES_LSL { get; set; }
            public double calc_MRES_LSL { get; set; }
            public string form_MRES_LSL { get; set; }
            public double MRES_USL { get; set; }
            public double calc_MRES_USL { get; set; }
            public string form_MRES_USL { get; set; }
            public bool MRES_Pass { get; set; }
            public string MRES_PassFail { get; set; }
            public DateTimeOffset MEAS_StartTime { get; set; }
            public DateTimeOffset MEAS_EndTime { get; set; }
            public string RCGR_ResultcodeGroupDescription { get; set; }
            public int? RCGR_ResultcodeGroupNr { get; set; }
            public byte? RCOD_ResultcodeNr { get; set; }
            public string RCOD_ResultcodDescription { get; set; }
            public bool? RCOD_ResultcodePercentage { get; set; }
            public string RCOD_ResultcodeAction { get; set; }
            public byte? MEAS_Percentage { get; set; }
            public string MEAS_Remark { get; set; }
            public DateTimeOffset SAMP_StartDate { get; set; }
            public DateTimeOffset SAMP_EndDate { get; set; }
            /// <summary>
            /// True when the row lacks a sample end date or end time.
            /// </summary>
            public bool SampleOpen { get; set; }
            public string SAMP_Remark { get; set; }
            public double? SAMP_ComparisonValue { get; set; }
            public double? calc_SAMP_ComparisonValue { get; set; }
            public string form_SAMP_ComparisonValue { get; set; }
            public string unit_SAMP_ComparisonValue { get; set; }
            public string FORM_Name { get; set; }
            public string FORM_Description { get; set; }
            public string MHIS_MethodName { get; set; }
            public DateTimeOffset MHIS_ModificationDate { get; set; }
            public string MHIS_MethodType { get; set; }
            public bool? MHIS_Destructive { get; set; }
            /// <summary>
            /// Text of the method setting object for the row's method history, with spaces turned
            /// into non-breaking spaces and line breaks replaced by "; ".
            /// </summary>
            public string MethodSettings { get; set; }
            public string USER_UserName { get; set; }
            public string UGRP_UserGroupName { get; set; }
            public DateTimeOffset USER_ModificationDate { get; set; }
            public string THIS_TesterSerialNumber { get; set; }
            public string THIS_TesterName { get; set; }
            public DateTimeOffset THIS_ModificationDate { get; set; }
            public int? SHIS_SensorHistoryNr { get; set; }
            public string SHIS_SensorSerialNr { get; set; }
            public string SHIS_SensorName { get; set; }
            /// <summary>
            /// Class name of the sensor object's type, not a stored column.
            /// </summary>
            public string SensorType { get; set; }
            public DateTimeOffset SHIS_ModificationDate { get; set; }
            /// <summary>
            /// Last calibration time of a loaded sensor. It may come from an earlier row when the
            /// current row's sensor lookup sets nothing.
            /// </summary>
            public DateTimeOffset CalibrationDateTime { get; set; }
            /// <summary>
            /// Path of the first file that matches the measurement picture pattern in the picture
            /// directory, or null when none matches.
            /// </summary>
            public string MPIC_FirstPictureName { get; set; }
        }

        /// <summary>
        /// One statistics line for a result type and one category (sample, group or grading code),
        /// or for all results of a type. In fields filled by FillSampleStatisticRecord, plain
        /// values are the statistic divided by the result's unit_factor, calc values hold the
        /// undivided statistic, and form values hold strings from the chosen formatter. Only
        /// FillSampleStatistics sets the sdv and xbar min/lcl/ta/ucl/max fields, and it takes them
        /// from SPC limits.
        /// </summary>
        private class PrintStatisticalData
        {
            /// <summary>
            /// 1-based index assigned by the caller, restarting per result type except in the
            /// all-results list.
            /// </summary>
            public int counter { get; set; }
            public string testtype { get; set; }
            public byte testtypenr { get; set; }
            public bool filterresult { get; set; }
            public string unit { get; set; }
            public int samplenr { get; set; }
            /// <summary>
            /// Category label that the group and grading fills set to the category's string. Sample
            /// lines use samplenr instead.
            /// </summary>
            public Object name { get; set; }
            public int tot { get; set; }
            public int pass { get; set; }
            public int fail { get; set; }
            public int dis { get; set; }
            public double min { get; set; }
            public double calcmin { get; set; }
            public string formmin { get; set; }
            public double avg { get; set; }
            public double calcavg { get; set; }
            public string formavg { get; set; }
            public double med { get; set; }
            public double calcmed { get; set; }
            public string formmed { get; set; }
            public double max { get; set; }
            public double calcmax { get; set; }
            public string formmax { get; set; }
            public double rng { get; set; }
            public double calcrng { get; set; }
            public string formrng { get; set; }
            public double? sdv { get; set; }
            public double? calcsdv { get; set; }
            public string formsdv { get; set; }
            public double? sdvmin { get; set; }
            public double? calcsdvmin { get; set; }
            public string formsdvmin { get; set; }
            public double? sdvlcl { get; set; }
            public double? calcsdvlcl { get; set; }
            public string formsdvlcl { get; set; }
            public double? sdvta { get; set; }
            public double? calcsdvta { get; set; }
            public string formsdvta { get; set; }
            public double? sdvucl { get; set; }
            public double? calcsdvucl { get; set; }
            public string formsdvucl { get; set; }
            public double? sdvmax { get; set; }
            public double? calcsdvmax { get; set; }
            public string formsdvmax { get; set; }
            public double? xbarmin { get; set; }
            public double? calcxbarmin { get; set; }
            public string formxbarmin { get; set; }
            public double? xbarlcl { get; set; }
            public double? calcxbarlcl { get; set; }
            public string formxbarlcl { get; set; }
            public double? xbarTA { get; set; }
            public double? calcxbarTA { get; set; }
            public string formxbarTA { get; set; }
            public double? xbarucl { get; set; }
            public double? calcxbarucl { get; set; }
            public string formxbarucl { get; set; }
            public double? xbarmax { get; set; }
            public double? calcxbarmax { get; set; }
            public string formxbarmax { get; set; }
            public double? clcl { get; set; }
            public double? calcclcl { get; set; }
            public string formclcl { get; set; }
            public double? cucl { get; set; }
            public double? calccucl { get; set; }
            public string formcucl { get; set; }
            /// <summary>
            /// Cpk values are copied without unit_factor scaling and formatted by WpfFormattingCpk
            /// rather than the unit formatter.
            /// </summary>
            public double? cpklsl { get; set; }
            public string formcpklsl { get; set; }
            public double? cpksl { get; set; }
            public string formcpksl { get; set; }
            public double? cpkusl { get; set; }
            public string formcpkusl { get; set; }
            /// <summary>
            /// Bias and bias3sigma are divided by unit_factor like the other statistics. The two
            /// percentage variants are copied as they are.
            /// </summary>
            public double? bias { get; set; }
            public double? calcbias { get; set; }
            public string formbias { get; set; }
            public double? bias3sigma { get; set; }
            public double? calcbias3sigma { get; set; }
            public string formbias3sigma { get; set; }
            public double? bias3sigmaperc { get; set; }
            public string formbias3sigmaperc { get; set; }
            public double? bias3sigmapercfr { get; set; }
            public string formbias3sigmapercfr { get; set; }
        }

        /// <summary>
        /// Statistics-over-statistics line for one result type, filled by
        /// FillStatisticsOverStatisticsRecord. It follows the same plain, calc and form convention
        /// as PrintStatisticalData but has no SPC min/max, target or bias fields. Its counter,
        /// samplenr and name are left unset.
        /// </summary>
        private class PrintStatisticsOverStatistics
        {
            public int counter { get; set; }
            public string testtype { get; set; }
            public byte testtypenr { get; set; }
            public bool filterresult { get; set; }
            public string unit { get; set; }
            public int samplenr { get; set; }
            public Object name { get; set; }
            public int tot { get; set; }
            public int pass { get; set; }
            public int fail { get; set; }
            public int dis { get; set; }
            public double min { get; set; }
            public double calcmin { get; set; }
            public string formmin { get; set; }
            public double avg { get; set; }
            public double calcavg { get; set; }
            public string formavg { get; set; }
            public double med { get; set; }
            public double calcmed { get; set; }
            public string formmed { get; set; }
            public double max { get; set; }
            public double calcmax { get; set; }
            public string formmax { get; set; }
            public double rng { get; set; }
            public double calcrng { get; set; }
            public string formrng { get; set; }
            public double? sdv { get; set; }
            public double? calcsdv { get; set; }
            public string formsdv { get; set; }
            public double? sdvlcl { get; set; }
            public double? calcsdvlcl { get; set; }
            public string formsdvlcl { get; set; }
            public double? sdvucl { get; set; }
            public double? calcsdvucl { get; set; }
            public string formsdvucl { get; set; }
            public double? xbarlcl { get; set; }
            public double? calcxbarlcl { get; set; }
            public string formxbarlcl { get; set; }
            public double? xbarTA { get; set; }
            public double? calcxbarTA { get; set; }
            public string formxbarTA { get; set; }
            public double? xbarucl { get; set; }
            public double? calcxbarucl { get; set; }
            public string formxbarucl { get; set; }
            public double? clcl { get; set; }
            public double? calcclcl { get; set; }
            public string formclcl { get; set; }
            public double? cucl { get; set; }
            public double? calccucl { get; set; }
            public string formcucl { get; set; }
            public double? cpklsl { get; set; }
            public string formcpklsl { get; set; }
            public double? cpksl { get; set; }
            public string formcpksl { get; set; }
            public double? cpkusl { get; set; }
            public string formcpkusl { get; set; }
        }

        /// <summary>
        /// Culture handed to every converter call. It starts as invariant, and the repository
        /// constructor, which every internal constructor chains through, replaces it with the
        /// caller's culture. It is independent of the thread culture that the constructors switch
        /// to invariant.
        /// </summary>
        private readonly CultureInfo userculture = CultureInfo.InvariantCulture;
        /// <summary>
        /// Taken from the application at construction; the template loaders read the configured
        /// template file names from it.
        /// </summary>
        private MachineParameters machineParameters;
        /// <summary>
        /// Source of every database lookup. All row-reading overloads except the query-rows one
        /// read nothing when it is null.
        /// </summary>
        private ITesterRepository repository;

        /// <summary>
        /// Built-in template names. A missing template can be restored by copying the bundled
        /// reports into the user directory only when the configured name equals one of these.
        /// </summary>
        private const string defaultMeasurementReportName = "ReportMeasurements.mrt";
        private const string defaultGRRReportName = "ReportGRRMeasurements.mrt";

        /// <summary>
        /// Report used by all four actions; it stays empty if no template was loaded.
        /// </summary>
        private Stimulsoft.Report.StiReport report = new Stimulsoft.Report.StiReport();

        /// <summary>
        /// Method whose SPC limits and warnings provide LSL/USL and the pass/fail verdict. It is
        /// null in the GRR and single-measurement constructors, and then every row passes the limit
        /// check.
        /// </summary>
        private IMethod _method;
        /// <summary>
        /// Converted rows registered as CompleteMeasData. It stays null when the chosen overload
        /// reads nothing because input, repository or sensor is missing.
        /// </summary>
        private List<PrintMeasurementData> measurements;
        /// <summary>
        /// Statistics lists per category kind (sample, group, grading) and their
        /// statistics-over-statistics counterparts. Each Fill method rebuilds its list from
        /// scratch.
        /// </summary>
        private List<PrintStatisticalData> printstatsamplist;
        private List<PrintStatisticsOverStatistics> printstatoverstatsamplist;
        private List<PrintStatisticalData> printstatgrouplist;
        private List<PrintStatisticsOverStatistics> printstatoverstatgrouplist;
        private List<PrintStatisticalData> printstatgradinglist;
        private List<PrintStatisticsOverStatistics> printstatoverstatgradinglist;
        /// <summary>
        /// One line per result type covering all its results, registered as AllMeasStatistics. Two
        /// constructors also register it as the AllStatistics business object.
        /// </summary>
        private List<PrintStatisticalData> printallstatlist;
        /// <summary>
        /// Form field items of every sample met while reading rows, appended each time the sample
        /// number changes.
        /// </summary>
        private List<View_FIELD_FITM_SITM> sampleformitems;
        private Int32 prevtesterhistorynr;
        private Int32 prevsensorhistorynr;
        /// <summary>
        /// Values cached by GetPrintMeasurementData and reused on later rows: the result type text,
        /// the last found tester name, and the sensor type, name and calibration time of the last
        /// matching sensor.
        /// </summary>
        private string prevresulttype;
        private string prevtestername;
        private string prevsensortype;
        private string prevsensorname;
        private DateTimeOffset prevcalldatetime;
        /// <summary>
        /// Last tester loaded from history; a null value forces a new lookup.
        /// </summary>
        private ITester tester;
        /// <summary>
        /// Last sensor assembly loaded from history; a null value forces a new lookup.
        /// </summary>
        private ISensorAssembly assembly;                                                                                // assembly
        /// <summary>
        /// Converters and unit of the current result type. GetUnitSettings replaces them only when
        /// a row's result number differs from prevresultnr.
        /// </summary>
        private IValueConverter calcconverter;
        private IValueConverter formconverter;
        private IValueConverter accuconverter;
        /// <summary>
        /// Starts at -1, which no byte result number equals, so the first row always sets the
        /// result type, converters and unit.
        /// </summary>
        private int prevresultnr = -1;
        private TestResultType testtype;
        /// <summary>
        /// MHIS_MethodHistoryNr of the last row whose method setting was built. It is compared with
        /// Equals because it holds the boxed database value.
        /// </summary>
        private Object prevMethodHistoryNr;
        /// <summary>
        /// Setting text built for prevMethodHistoryNr and reused while rows keep that number.
        /// </summary>
        private string methodsetting;
        private string unit = "";
        /// <summary>
        /// Previous sample and measurement numbers with their running counters; together they
        /// produce seqcount and rescount.
        /// </summary>
        private int prevsampnr;
        private int prevseqnr;
        private int seqcnt;
        private int rescnt;

        /// <summary>
        /// Default constructor, reads the machine parameters
        /// </summary>
        private PrintMeasurementsReport()
        {
            machineParameters = App.MachineParameters;
        }

        /// <summary>
        /// Constructor with DB as input parameter
        /// User culture as input parameter
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="userCulture"></param>
        private PrintMeasurementsReport(ITesterRepository repository,
            CultureInfo userCulture)
            : this()
        {
            this.repository = repository;
            this.userculture = userCulture;
        }

        /// <summary>
        /// Constructor with query results of the measurements as input parameter
        /// </summary>
        /// <param name="queryResults"></param>
        internal PrintMeasurementsReport(Window parent,
                                        ITesterRepository repository,
                                        CultureInfo userCulture,
                                        string reportDir,
                                        DataRowView[] queryResults,
                                        IMethod method,
                                        MeasurementResultStatistics measstats,
                                        SPCParametersForStatistics spcstatisticsparameters)
            : this(repository, userCulture)
        {
            // The thread culture is switched to invariant for the whole fill and restored in
            // finally, even when filling throws. Culture-sensitive calls that do not take
            // userculture therefore run with invariant settings.
            CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            try
            {
                // Must be set before FillMeasurementData, which reads _method for SPC limits and
                // pass/fail.
                _method = method;

                // Rows are converted first, then the statistics. The statistics fills read only
                // measstats, the SPC parameters and userculture, so their order among themselves
                // does not change the lists.
                FillMeasurementData(queryResults);
                FillAllStatistics(measstats);
                FillSampleStatistics(measstats, spcstatisticsparameters);
                FillGradingStatistics(measstats);
                FillGroupStatistics(measstats);
                FillStatisticsOverStatistics(measstats, spcstatisticsparameters);
 
                // Data is registered only after a template loaded. If loading fails, the lists are
                // built but the report stays empty.
                if (LoadMeasurementsReport(parent, reportDir))
                {
                    // Each list is registered under the data source name that the template refers
                    // to, so these names must match the template.
                    report.RegData("CompleteMeasData", measurements);
                    report.RegData("SampleFormItems", sampleformitems);
                    report.RegData("SampleStatistics", printstatsamplist);
                    report.RegData("GroupStatistics", printstatgrouplist);
                    report.RegData("GradingStatistics", printstatgradinglist);
                    report.RegData("AllMeasStatistics", printallstatlist);
                    report.RegData("StatsOverStatsSamples", printstatoverstatsamplist);
                    report.RegData("StatsOverStatsGroups", printstatoverstatgrouplist);
                    report.RegData("StatsOverStatsGradings", printstatoverstatgradinglist);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are reported and swallowed. The object still exists, holding whatever
                // lists were filled before the failure.
                Utils.HandleException(ex);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = cultureInfo;
            }
        }

        /// <summary>
        /// Constructor with a sample of a sensor assembly as input parameter, for GRR only
        /// </summary>
        internal PrintMeasurementsReport(Window parent,
                                        ITesterRepository repository,
                                        CultureInfo userCulture,
                                        string reportDir,
                                        ISensorAssembly sensorassembly,
                                        Int32 samplenr,
                                        MeasurementResultStatistics measstats)
            : this(repository, userCulture)
        {
            CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            try
            {
                // With no method, rows carry no LSL/USL and PassFail passes every row; only the
                // result code logic can mark a row as failed.
                _method = null;
                // Reads the sample's rows except result numbers 6 and 8, and takes sensor name,
                // type and calibration time from the passed assembly.
                FillMeasurementData(samplenr, sensorassembly);
                FillAllStatistics(measstats);
                // Null SPC parameters leave all sdv and xbar limit fields empty.
                FillSampleStatistics(measstats, null);

                // Uses the GRR template and registers only four sources.
                if (LoadGRRReport(parent, reportDir))
                {
                    report.RegData("CompleteMeasData", measurements);
                    report.RegData("SampleStatistics", printstatsamplist);
                    report.RegData("GroupStatistics", printstatgrouplist);
                    report.RegData("AllMeasStatistics", printallstatlist);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = cultureInfo;
            }
        }

        /// <summary>
        /// Constructor with a sensor assembly as input parameter, for GRR only
        /// </summary>
        internal PrintMeasurementsReport(Window parent,
                                        ITesterRepository repository,
                                        CultureInfo userCulture,
                                        string reportDir,
                                        ISensorAssembly sensorassembly,
                                        MeasurementResultStatistics measstats)
            : this(repository, userCulture)
        {
            CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            try
            {
                // Reads only the result number 5 rows for the assembly's sensor serial number;
                // with no sensor nothing is read.
                FillMeasurementData(sensorassembly);
                FillSampleStatistics(measstats, null);
                FillGroupStatistics(measstats);

                if (LoadGRRReport(parent, reportDir))
                {
                    report.RegData("CompleteMeasData", measurements);
                    report.RegData("SampleStatistics", printstatsamplist);
                    report.RegData("GroupStatistics", printstatgrouplist);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = cultureInfo;
            }
        }

        /// <summary>
        /// Constructor with a where clause selecting the measurements as input parameter
        /// </summary>
        internal PrintMeasurementsReport(Window parent,
                                        ITesterRepository repository,
                                        CultureInfo userCulture,
                                        string reportDir,
                                        IMethod method,
                                        string whereClause,
                                        int? limitNrRecords,
                                        MeasurementResultStatistics measstats,
                                        SPCParametersForStatistics spcstatisticsparameters)
           : this(repository, userCulture)
        {
            CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            try
            {
                _method = method;

                // Rows come from the repository's where-clause query, optionally capped at
                // limitNrRecords.
                FillMeasurementData(whereClause, limitNrRecords);
                FillSampleStatistics(measstats, spcstatisticsparameters);
                FillGroupStatistics(measstats);
                FillGradingStatistics(measstats);
                FillAllStatistics(measstats);
                FillStatisticsOverStatistics(measstats, spcstatisticsparameters);

                if (LoadMeasurementsReport(parent, reportDir))
                {
                    report.RegData("CompleteMeasData", measurements);
                    report.RegData("SampleFormItems", sampleformitems);
                    report.RegData("SampleStatistics", printstatsamplist);
                    report.RegData("GroupStatistics", printstatgrouplist);
                    report.RegData("GradingStatistics", printstatgradinglist);
                    report.RegData("AllMeasStatistics", printallstatlist);
                    report.RegData("StatsOverStatsSamples", printstatoverstatsamplist);
                    report.RegData("StatsOverStatsGroups", printstatoverstatgrouplist);
                    report.RegData("StatsOverStatsGradings", printstatoverstatgradinglist);
                    // The all-results list is also exposed as a business object named
                    // AllStatistics, in addition to the AllMeasStatistics data source.
                    report.RegBusinessObject("AllStatistics", "AllStatistics", printallstatlist);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = cultureInfo;
            }
        }

        /// <summary>
        /// Constructor with the measurement data as input parameter
        /// </summary>
        /// <param name="meas"></param>
        internal PrintMeasurementsReport(Window parent,
                                        ITesterRepository repository,
                                        CultureInfo userCulture,
                                        string reportDir,
                                        MEAS_Measurements meas,
                                        string[] measpictures,
                                        MeasurementResultStatistics measstats)
            : this(repository, userCulture)
        {
            CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            try
            {
                // _method is not assigned here and stays null, so this measurement gets no LSL/USL
                // and passes the limit check.
                FillMeasurementData(meas);
                // No SPC parameters are passed, and this report gets no statistics-over-statistics
                // lists.
                FillSampleStatistics(measstats, null);
                FillGroupStatistics(measstats);
                FillGradingStatistics(measstats);
                FillAllStatistics(measstats);

                if (LoadMeasurementsReport(parent, reportDir))
                {
                    report.RegData("CompleteMeasData", measurements);
                    report.RegData("SampleFormItems", sampleformitems);
                    report.RegData("SampleStatistics", printstatsamplist);
                    report.RegData("GroupStatistics", printstatgrouplist);
                    report.RegData("GradingStatistics", printstatgradinglist);
                    report.RegData("AllMeasStatistics", printallstatlist);
                    // Picture paths come from the caller and are registered as a plain string
                    // array.
                    report.RegData("PicturesList", measpictures);
                    report.RegBusinessObject("AllStatistics", "AllStatistics", printallstatlist);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = cultureInfo;
            }
        }

        /// <summary>
        /// All four report actions work on whatever the constructor loaded. Before a successful
        /// load the report is empty.
        /// </summary>
        internal void LoadPrinterPreview()
        {
            UtilsStimulsoftReports.ShowReportWithLimitedToolbar(report);
        }

        internal void LoadReportEditor()
        {
            UtilsStimulsoftReports.EditReportWithLimitedToolbar(report);
        }

        /// <summary>
        /// Export passes false as ExportReport's second argument, while DirectExport passes true.
        /// </summary>
        internal void Export()
        {
            UtilsStimulsoftReports.ExportReport(report, false);
        }

        internal void DirectExport()
        {
            UtilsStimulsoftReports.ExportReport(report, true);
        }   

        /// <summary>
        /// Loads the GRR template and reports whether one is now loaded. An existing configured
        /// file in reportDir is loaded directly. If it is missing and the configured name is the
        /// default, the bundled reports are copied into the user directory and the default is
        /// loaded from reportDir. A missing custom name only shows a message box. On any false
        /// return the caller registers no data.
        /// </summary>
        private bool LoadGRRReport(Window parent, string reportDir)
        {
            string reportName = machineParameters.GRRReportName;
            // First try to load user report
            string reportpath = Path.Combine(reportDir, reportName);
            if (File.Exists(reportpath))
            {
                report.Load(reportpath);
                return true;
            }
            else
            {
                // If user report not found, try to find default report in user directory
                if (reportName == defaultGRRReportName)
                {
                    reportName = defaultGRRReportName;
                    reportpath = Path.Combine(reportDir, reportName);

                    Trace.WriteLine("User report not available. Copy the report directory from the resources to the user directory.");

                    // If copying fails, only a trace line is written and false is returned.
                    if (UtilsStimulsoftReports.FillUserDirectoryWithReports())
                    {
                        report.Load(reportpath);
                        return true;
                    } 
                    else
                    {
                        Trace.WriteLine("No reports available in the resource directory.");
                    }
                }
                else
                {
                    // A missing custom template is reported in a message box owned by parent, and
                    // no fallback to the default template is tried.
                    Utils.MessageBoxImpl.MessageBoxShow(parent, string.Format(Resources.F1_report_file_does_not_exist, reportName), MessageBoxButton.OK);
                }
            }
            return false;
        }

        /// <summary>
        /// Same steps as LoadGRRReport, but with the measurements template name and its default.
        /// </summary>
        private bool LoadMeasurementsReport(Window parent, string reportDir)
        {
            string reportName = machineParameters.MeasurementsReportName;
            // First try to load user report
            string reportpath = Path.Combine(reportDir, reportName);
            if (File.Exists(reportpath))
            {
                report.Load(reportpath);
                return true;
            }
            else
            {
                // If user report not found, try to find default report in user directory
                if (reportName == defaultMeasurementReportName)
                {
                    reportName = defaultMeasurementReportName;
                    reportpath = Path.Combine(reportDir, reportName);

                    Trace.WriteLine("User report not available. Copy the report directory from the resources to the user directory.");

                    if (UtilsStimulsoftReports.FillUserDirectoryWithReports())
                    {
                        report.Load(reportpath);
                        return true;
                    }
                    else
                    {
                        Trace.WriteLine("No reports available in the resource directory.");
                    }
                }
                else
                {
                    Utils.MessageBoxImpl.MessageBoxShow(parent, string.Format(Resources.F1_report_file_does_not_exist, reportName), MessageBoxButton.OK);
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the method's test result definition whose type matches resultnr and gives the LSL
        /// and USL from its SPC parameters. Both are null when the method, result number,
        /// definition list, matching definition or SPC parameters is missing. Otherwise each gets
        /// whatever nullable value the parameters hold.
        /// </summary>
        private void GetSPCLimitsForMethodTestResult(IMethod method, byte? resultnr, out double? lsl, out double? usl)
        {
            lsl = null;
            usl = null;
            if (method != null)
            {
                if (resultnr.HasValue)
                {
                    // The stored byte is read as the enum value with that number.
                    TestResultType rtype = (TestResultType)resultnr.Value;
                    List<TestResultDefinition> testresults = method.TestResultDefinitions;
                    if (testresults != null)
                    {
                        // Find returns the first definition of that type, so any later duplicate
                        // is ignored.
                        TestResultDefinition tdef = testresults.Find(d => (d.TestResultType == rtype));
                        if (tdef != null)
                        {
                            SPCParameters spcp = tdef.SPCParameters;
                            if (spcp != null)
                            {
                                lsl = spcp.LSL;
                                usl = spcp.USL;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts the caller's rows in their given order into measurements and gathers the form
        /// items of each sample. With null input, sampleformitems is an empty list but measurements
        /// stays null.
        /// </summary>
        private void FillMeasurementData(DataRowView[] queryData)
        {
            byte? prevlimitresultnr = null;
            double? lsl = null;
            double? usl = null;
            sampleformitems = new List<View_FIELD_FITM_SITM>();
            int prevformsampnr = 0;
            if (queryData != null)
            {
                // Converters for the sample comparison value are created once and shared by all
                // rows.
                CalculateFromForcetoMassToUserPreference calcforcetomass = new CalculateFromForcetoMassToUserPreference();
                CalculateMassToUserPreference calctomass = new CalculateMassToUserPreference();
                FormatterMassToUserPreference formmasstouserunit = new FormatterMassToUserPreference();
                measurements = new List<PrintMeasurementData>();
                foreach (DataRowView record in queryData)
                {
                    // as byte? yields null for DBNull or a non-byte value instead of throwing.
                    byte? resultnr = record["MRES_ResultNr"] as byte?;
                    if (prevlimitresultnr != resultnr)
                    {
                        // Limits are looked up for every non-null result number. When resultnr is
                        // null, lsl and usl keep the previous row's limits.
                        GetSPCLimitsForMethodTestResult(_method, resultnr, out lsl, out usl);
                    }
                    PrintMeasurementData measdata = GetPrintMeasurementData(record, calcforcetomass, calctomass, formmasstouserunit, lsl, usl);
                    if (measdata != null)
                    {
                        int sampnr = measdata.SAMP_SampNr;
                        // Form items are fetched whenever the sample number differs from the
                        // previous row's, starting from 0. Rows grouped by sample fetch each
                        // sample once, while a sample that reappears after another adds its items
                        // again.
                        if (sampnr != prevformsampnr)
                        {
                            prevformsampnr = sampnr;
                            List<View_FIELD_FITM_SITM> formitems = repository.GetAllFieldItemsforSampleNr(sampnr);
                            if (formitems != null && formitems.Count() > 0)
                            {
                                sampleformitems.AddRange(formitems);
                            }
                        }
                        measurements.Add(measdata);
                    }
                }
            }
        }

        /// <summary>
        /// Reads all rows of one sample for a GRR report, skipping result numbers 6 and 8, and
        /// fills sensor details from the given assembly. MRES_ResultNr is unboxed as a non-nullable
        /// byte, so DBNull there throws and the constructor catches it. With a null repository,
        /// measurements stays null.
        /// </summary>
        private void FillMeasurementData(int samplenr, ISensorAssembly sensorassembly)
        {
            if (repository != null)
            {
                CalculateFromForcetoMassToUserPreference calcforcetomass = new CalculateFromForcetoMassToUserPreference();
                CalculateMassToUserPreference calctomass = new CalculateMassToUserPreference();
                FormatterMassToUserPreference formmasstouserunit = new FormatterMassToUserPreference();
                measurements = new List<PrintMeasurementData>();
                foreach (DataRowView record in repository.GetRecordsForSampleNr(samplenr))
                {
                    byte resultnr = (byte)record["MRES_ResultNr"];
                    if (resultnr != Convert.ToByte(6) && resultnr != Convert.ToByte(8))
                    {
                        // No spec limits are passed on this path.
                        PrintMeasurementData measdata = GetPrintMeasurementData(record, calcforcetomass, calctomass, formmasstouserunit, sensorassembly);
                        if (measdata != null)
                        {
                            measurements.Add(measdata);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as the query-rows overload, but rows come from the repository's where-clause
        /// query, and nothing is read when repository is null.
        /// </summary>
        private void FillMeasurementData(string whereClause, int? limitNrRecords)
        {
            byte? prevlimitresultnr = null;
            double? lsl = null;
            double? usl = null;
            sampleformitems = new List<View_FIELD_FITM_SITM>();
            int prevformsampnr = 0;
            if (repository != null)
            {
                CalculateFromForcetoMassToUserPreference calcforcetomass = new CalculateFromForcetoMassToUserPreference();
                CalculateMassToUserPreference calctomass = new CalculateMassToUserPreference();
                FormatterMassToUserPreference formmasstouserunit = new FormatterMassToUserPreference();
                measurements = new List<PrintMeasurementData>();
                foreach (DataRowView record in repository.GetRecordsForWhereClause(whereClause, limitNrRecords))
                {
                    byte? resultnr = record["MRES_ResultNr"] as byte?;
                    if (prevlimitresultnr != resultnr)
                    {
                        GetSPCLimitsForMethodTestResult(_method, resultnr, out lsl, out usl);
                    }
                    PrintMeasurementData measdata = GetPrintMeasurementData(record, calcforcetomass, calctomass, formmasstouserunit, lsl, usl);
                    if (measdata != null)
                    {
                        int sampnr = measdata.SAMP_SampNr;
                        if (sampnr != prevformsampnr)
                        {
                            prevformsampnr = sampnr;
                            List<View_FIELD_FITM_SITM> formitems = repository.GetAllFieldItemsforSampleNr(sampnr);
                            if (formitems != null && formitems.Count() > 0)
                            {
                                sampleformitems.AddRange(formitems);
                            }
                        }
                        measurements.Add(measdata);
                    }
                }
            }
        }

        /// <summary>
        /// Reads every row recorded for the assembly's sensor serial number, keeps only result
        /// number 5 and fills sensor details from the assembly. A null sensor or repository leaves
        /// measurements null.
        /// </summary>
        private void FillMeasurementData(ISensorAssembly sensorassembly)
        {
            ISensor sensor = sensorassembly.Sensor;
            if (sensor != null && repository != null)
            {
                CalculateFromForcetoMassToUserPreference calcforcetomass = new CalculateFromForcetoMassToUserPreference();
                CalculateMassToUserPreference calctomass = new CalculateMassToUserPreference();
                FormatterMassToUserPreference formmasstouserunit = new FormatterMassToUserPreference();
                measurements = new List<PrintMeasurementData>();
                foreach (DataRowView record in repository.GetRecordsForSensor(sensor.SerialNumber))
                {
                    byte resultnr = (byte)record["MRES_ResultNr"];
                    byte grrresultnr = Convert.ToByte(5);
                    if (resultnr == grrresultnr)
                    {
                        PrintMeasurementData measdata = GetPrintMeasurementData(record, calcforcetomass, calctomass, formmasstouserunit, sensorassembly);
                        if (measdata != null)
                        {
                            measurements.Add(measdata);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts the rows of one measurement, identified by its sample and measurement numbers.
        /// The field is replaced by the repository's returned form item list only when that list
        /// has items; otherwise it stays a new empty list.
        /// </summary>
        private void FillMeasurementData(MEAS_Measurements meas)
        {
            byte? prevlimitresultnr = null;
            double? lsl = null;
            double? usl = null;
            if (repository != null)
            {
                sampleformitems = new List<View_FIELD_FITM_SITM>();
                List<View_FIELD_FITM_SITM> formitems = repository.GetAllFieldItemsforSampleNr(meas.MEAS_SampleNr);
                if (formitems != null && formitems.Count() > 0)
                {
                    sampleformitems = formitems;
                }
                CalculateFromForcetoMassToUserPreference calcforcetomass = new CalculateFromForcetoMassToUserPreference();
                CalculateMassToUserPreference calctomass = new CalculateMassToUserPreference();
                FormatterMassToUserPreference formmasstouserunit = new FormatterMassToUserPreference();
                measurements = new List<PrintMeasurementData>();
                foreach (DataRowView record in repository.GetRecordsForSampleNrMeasurementNr(meas.MEAS_SampleNr, meas.MEAS_MeasurementNr))
                {
                    byte? resultnr = record["MRES_ResultNr"] as byte?;
                    if (prevlimitresultnr != resultnr)
                    {
                        GetSPCLimitsForMethodTestResult(_method, resultnr, out lsl, out usl);
                    }
                    PrintMeasurementData measdata = GetPrintMeasurementData(record, calcforcetomass, calctomass, formmasstouserunit, lsl, usl);
                    if (measdata != null)
                    {
                        measurements.Add(measdata);
                    }
                }
            }
        }

        /// <summary>
        /// utility function to compare 2 results
        /// </summary>
        /// <param name="result"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private bool PassFail(double result, TestResultType type)
        {
            // Returns the inverse of the method's SPC warning check for the value, called with 1
            // as the second argument and the grouping statistics type. Without a method or
            // warnings, every value passes.
            if (_method != null)
            {
                SPCWarnings warnings = _method.SPCWarnings;
                if (warnings != null)
                {
                    return !warnings.CheckIfValueIsFail(result, 1, type, StatisticsType.Grouping);
                }
            }
            return true;
        }
        
        /// <summary>
        /// Converts a row like the main overload, without limits, then overwrites the sensor name
        /// with the given assembly's name. Type and calibration time are replaced only when the
        /// assembly has a sensor, and the calibration time only when that sensor has calibration
        /// data. Otherwise the values found through the row's sensor history remain.
        /// </summary>
        private PrintMeasurementData GetPrintMeasurementData(DataRowView record,
                                                             CalculateFromForcetoMassToUserPreference calcforcetomass,
                                                             CalculateMassToUserPreference calctomass,
                                                             FormatterMassToUserPreference formmasstouserunit,
                                                             ISensorAssembly sensorassembly)
        {
            PrintMeasurementData measdata = GetPrintMeasurementData(record, calcforcetomass, calctomass, formmasstouserunit, null, null);
            if (measdata != null)
            {
                measdata.SHIS_SensorName = sensorassembly.Name;
                ISensor sensor = sensorassembly.Sensor;
                if (sensor != null)
                {
                    measdata.SensorType = sensorassembly.Sensor.GetType().Name;

                    ICalibrationData calibrationdata = sensor.CalibrationData;
                    if (calibrationdata != null)
                    {
                        measdata.CalibrationDateTime = calibrationdata.LastCalibrationTime;
                    }
                }
            }
            return (measdata);
        }

        /// <summary>
        /// Turns one database row into a PrintMeasurementData. A DBNull column is detected by
        /// comparing the value's type with DBNull, and the property then keeps its default.
        /// Counters, result type converters, method setting, tester and sensor details persist in
        /// fields between calls, so each result depends on the rows converted before it. Columns
        /// cast without a DBNull check, such as sample, measurement and result numbers, result,
        /// correlation and sensor serial and history number, throw when empty.
        /// </summary>
        private PrintMeasurementData GetPrintMeasurementData(DataRowView record, 
                                                             CalculateFromForcetoMassToUserPreference calcforcetomass,
                                                             CalculateMassToUserPreference calctomass,
                                                             FormatterMassToUserPreference formmasstouserunit,
                                                             double? lsl,
                                                             double? usl)
        {
            // System.DBNull
            Type nulltype = typeof(DBNull);

            // Measurement data
            PrintMeasurementData measdata = new PrintMeasurementData();
            // MEAS_Measurements: SAMP_SampNr
            measdata.SAMP_SampNr = (Int32)record["SAMP_SampNr"];
            // Sample-level counter: it restarts at 1 when the sample number differs from the
            // previous row's, and otherwise counts up by one per row.
            if (prevsampnr != measdata.SAMP_SampNr)
            {
                prevsampnr = measdata.SAMP_SampNr;
                seqcnt = 1;
            }
            else
            {
                seqcnt = seqcnt + 1;
            }
            // MEAS_Measurements: MEAS_MeasurementNr
            measdata.MEAS_MeasurementNr = (Int32)record["MEAS_MeasurementNr"];

            // Measurement-level counter. Only the measurement number is compared, so if sample 8
            // starts with the same measurement number that sample 7 ended with, counting continues
            // instead of restarting.
            if (prevseqnr != measdata.MEAS_MeasurementNr)
            {
                prevseqnr = measdata.MEAS_MeasurementNr;
                rescnt = 1;
            }
            else
            {
                rescnt = rescnt + 1;
            }
            measdata.seqcount = seqcnt;
            measdata.rescount = rescnt;

            // MEAS_Measurements: MRES_ResultNr
            measdata.MRES_ResultNr = (byte)record["MRES_ResultNr"];

            measdata.MRES_Pass = false;

            // MEAS_Measurements: ResultType
            if (prevresultnr != measdata.MRES_ResultNr)
            {
                measdata.ResultType = TestResultUtils.TestResultType2a((TestResultType)measdata.MRES_ResultNr);
                prevresulttype = measdata.ResultType;
                prevresultnr = measdata.MRES_ResultNr;
                testtype = (TestResultType)prevresultnr;
                // The converters and unit stay in fields, so rows of the same result type reuse
                // them without calling GetUnitSettings again.
                GetUnitSettings(testtype, out calcconverter, out formconverter, out accuconverter, out unit);
            }
            // Every row gets the cached text, including rows that did not change the result type.
            measdata.ResultType = prevresulttype;
            // MEAS_Measurements: MRES_Result
            measdata.MRES_Result = (Double)record["MRES_Result"];
            // MEAS_Measurements: MRES_Correlation
            measdata.MRES_Correlation = (Double)record["MRES_Correlation"];

            // Force unit     
            if (calcconverter != null)
            {
                // The stored result is multiplied by its correlation before conversion: a result
                // of 10.0 with correlation 1.02 is converted from 10.2.
                measdata.calc_MRES_Result = (double)calcconverter.Convert(measdata.MRES_Result * measdata.MRES_Correlation, typeof(double), null, userculture);

                // MEAS_Measurements: MRES_LSL
                if (lsl.HasValue)
                {
                    // Limits are converted without the correlation factor. Without a limit,
                    // MRES_LSL or MRES_USL and their calc values stay 0.
                    measdata.MRES_LSL = (double)lsl.Value;
                    measdata.calc_MRES_LSL = (double)calcconverter.Convert(measdata.MRES_LSL, typeof(double), null, userculture);
                }

                // MEAS_Measurements: MRES_USL
                if (usl.HasValue)
                {
                    measdata.MRES_USL = (double)usl.Value;
                    measdata.calc_MRES_USL = (double)calcconverter.Convert(measdata.MRES_USL, typeof(double), null, userculture);
                }
            }
            else
            {
                // No calculation converter (ADC results): the product and limits are used as they
                // are.
                measdata.calc_MRES_Result = measdata.MRES_Result * measdata.MRES_Correlation;

                // MEAS_Measurements: MRES_LSL
                if (lsl.HasValue)
                {
                    measdata.MRES_LSL = (double)lsl.Value;
                    measdata.calc_MRES_LSL = measdata.MRES_LSL;
                }

                // MEAS_Measurements: MRES_USL
                if (usl.HasValue)
                {
                    measdata.MRES_USL = (double)usl.Value;
                    measdata.calc_MRES_USL = measdata.MRES_USL;
                }
            }

            if (formconverter != null)
            {
                // The formatter receives the same unconverted product that the calculation
                // converter gets.
                measdata.form_MRES_Result = (string)formconverter.Convert(measdata.MRES_Result * measdata.MRES_Correlation, typeof(string), null, userculture);
                measdata.unit_MRES_Result = unit;

                if (lsl.HasValue)
                {
                    measdata.form_MRES_LSL = (string)formconverter.Convert(measdata.MRES_LSL, typeof(string), null, userculture);
                }

                if (usl.HasValue)
                {
                    measdata.form_MRES_USL = (string)formconverter.Convert(measdata.MRES_USL, typeof(string), null, userculture);
                }
            }

            // MEAS_Measurements: MEAS_StartDate + MEAS_StartTime
            if (record["MEAS_StartDate"].GetType() != nulltype
                && record["MEAS_StartTime"].GetType() != typeof(DBNull))
            {
                DateTimeOffset measstartdatetime;
                // Dates and times are stored as separate integers and combined by DatabaseSupport.
                // If either part is DBNull, the property keeps its default.
                DatabaseSupport.DatabaseDateAndTime2DateTime(out measstartdatetime,
                                                                (Int32)record["MEAS_StartDate"],
                                                                (Int32)record["MEAS_StartTime"]);
                measdata.MEAS_StartTime = measstartdatetime;
            }
            // MEAS_Measurements: MEAS_EndDate + MEAS_EndTime
            if (record["MEAS_EndDate"].GetType() != nulltype
                && record["MEAS_EndTime"].GetType() != typeof(DBNull))
            {
                DateTimeOffset measenddatetime;
                DatabaseSupport.DatabaseDateAndTime2DateTime(out measenddatetime,
                                                                (Int32)record["MEAS_EndDate"],
                                                                (Int32)record["MEAS_EndTime"]);
                measdata.MEAS_EndTime = measenddatetime;
            }

            // Determine pass or fail
            measdata.MRES_Pass = PassFail(measdata.MRES_Result * measdata.MRES_Correlation, testtype);

            // RCGR_ResultcodeGroups: RCGR_ResultcodeGroupDescription
            Object rcogv = record["RCGR_ResultcodeGroupDescription"];
            if (rcogv.GetType() != nulltype)
            {
                measdata.RCGR_ResultcodeGroupDescription = (string)rcogv;
            }
            // RCGR_ResultcodeGroups: RCGR_ResultcodeGroupNr
            measdata.RCGR_ResultcodeGroupNr = null;
            // Taken from the result code's RCOD_ResultcodeGroupNr column, and null when the row
            // has no result code.
            Object rgnv = record["RCOD_ResultcodeGroupNr"];
            if (rgnv.GetType() != nulltype)
            {
                measdata.RCGR_ResultcodeGroupNr = (int)rgnv;
            }
            // RCOD_ResultCodes: RCOD_ResultcodeNr
            measdata.RCOD_ResultcodeNr = null;
            Object rcnv = record["RCOD_ResultcodeNr"];
            if (rcnv.GetType() != nulltype)
            {
                measdata.RCOD_ResultcodeNr = (byte)rcnv;
            }
            // RCOD_ResultCodes: RCOD_ResultcodeDescription 
            Object rcdv = record["RCOD_ResultcodeDescription"];
            if (rcdv.GetType() != nulltype)
            {
                measdata.RCOD_ResultcodDescription = (string)rcdv;
            }
            // RCOD_ResultCodes: RCOD_ResultcodePercentage
            Object rptv = record["RCOD_ResultcodePercentage"];
            if (rptv.GetType() != nulltype)
            {
                measdata.RCOD_ResultcodePercentage = (Boolean)rptv;
            }

            // MEAS_Measurements: MEAS_Percentage
            Object mpv = record["MEAS_Percentage"];
            if (mpv.GetType() != nulltype)
            {
                measdata.MEAS_Percentage = (Byte)mpv;
            }


            // RCOD_ResultCodes: RCOD_ResultcodeAction
            Object rcav = record["RCOD_ResultcodeAction"];

            ResultcodeActiontoActionDescription rcatoad = new ResultcodeActiontoActionDescription();
            // The converter is called with the raw value, DBNull included.
            measdata.RCOD_ResultcodeAction = (String)rcatoad.Convert(rcav, typeof(String), null, userculture);

            // A result code with action 2 can turn a passing row into a fail, but nothing here
            // turns a fail into a pass. Convert.ToInt32 reads the action from any numeric column
            // type.
            if (rcav.GetType() != nulltype
                && Convert.ToInt32(rcav) == 2)
            {
                // A percentage flag of false fails the row outright. True or null goes on to the
                // threshold check.
                if (measdata.RCOD_ResultcodePercentage == false)
                {
                    measdata.MRES_Pass = false;
                }
                else
                {
                    // When both the threshold and the measured percentage are present, a
                    // percentage below the threshold fails the row: 40 against a threshold of 50
                    // fails, while 50 keeps the earlier verdict. If either is missing, the earlier
                    // verdict stays.
                    Object threadholdvalue = record["RCOD_Threshold"];
                    if (threadholdvalue.GetType() != nulltype
                        && mpv.GetType() != nulltype)
                    {
                        if (threadholdvalue != null
                            && mpv != null)
                        {
                            double value = Convert.ToDouble(mpv);
                            double threshold = Convert.ToDouble(threadholdvalue);
                            if (value < threshold)
                            {
                                measdata.MRES_Pass = false;
                            }
                        }
                    }
                }
            }
            // Pass or fail indication in human readable form
            if (measdata.MRES_Pass)
            {
                measdata.MRES_PassFail = "Pass";
            }
            else
            {
                measdata.MRES_PassFail = "Fail";
            }

            // MEAS_Measurements: MEAS_Remark
            Object mremarkv = record["MEAS_Remark"];
            if (mremarkv.GetType() != nulltype)
            {
                measdata.MEAS_Remark = (string)mremarkv;
            }

            // SAMP_Samples: SAMP_StartDate
            if (record["SAMP_StartDate"].GetType() != nulltype
                && record["SAMP_StartTime"].GetType() != nulltype)
            {
                DateTimeOffset sampstartdatetime;
                DatabaseSupport.DatabaseDateAndTime2DateTime(out sampstartdatetime,
                                                                (Int32)record["SAMP_StartDate"],
                                                                (Int32)record["SAMP_StartTime"]);
                measdata.SAMP_StartDate = sampstartdatetime;
            }
            // SAMP_Samples: SAMP_EndDate
            if (record["SAMP_EndDate"].GetType() != nulltype
                && record["SAMP_EndTime"].GetType() != nulltype)
            {
                DateTimeOffset sampenddatetime;
                DatabaseSupport.DatabaseDateAndTime2DateTime(out sampenddatetime,
                                                                (Int32)record["SAMP_EndDate"],
                                                                (Int32)record["SAMP_EndTime"]);
                measdata.SAMP_EndDate = sampenddatetime;
                // An end date and end time that are both present mark the sample closed; anything
                // missing counts as open.
                measdata.SampleOpen = false;
            }
            else
            {
                measdata.SampleOpen = true;
            }

            // SAMP_Samples: SAMP_Remark
            Object sampremarkv = record["SAMP_Remark"];
            if (sampremarkv.GetType() != nulltype)
            {
                measdata.SAMP_Remark = (String)sampremarkv;
            }

            // SAMP_Samples: SAMP_ComparisonValue
            Object sampcomparevalv = record["SAMP_ComparisonValue"];
            if (sampcomparevalv.GetType() != nulltype)
            {
                measdata.SAMP_ComparisonValue = (Double?)sampcomparevalv;
            }
            // The comparison value is converted from force to mass, then to the user's mass unit,
            // and formatted. These calls run even when the value is null, passing null into the
            // converters.
            Object conv_compareval = calcforcetomass.Convert(measdata.SAMP_ComparisonValue, typeof(double), null, userculture);
            measdata.calc_SAMP_ComparisonValue = (double?)calctomass.Convert((double?)conv_compareval, typeof(double), null, userculture);
            measdata.form_SAMP_ComparisonValue = formmasstouserunit.Convert((double?)conv_compareval, typeof(String), null, userculture).ToString();
            // Unit text comes from the mass preset, whatever the row's result type.
            measdata.unit_SAMP_ComparisonValue = UnitMassPreset.Unit;

            // FIELD_FormatItems: FORM_Name
            Object formmatrefnamev = record["FORM_Name"];
            if (formmatrefnamev.GetType() != nulltype)
            {
                measdata.FORM_Name = (String)formmatrefnamev;
            }
            // FIELD_FormatItems: FORM_Description
            Object formmatrefdecriptionv = record["FORM_Description"];
            if (formmatrefdecriptionv.GetType() != nulltype)
            {
                measdata.FORM_Description = (String)formmatrefdecriptionv;
            }

            // The method setting is rebuilt only when the history number differs from the previous
            // one. When the number is DBNull, the setting built for an earlier row is reused. When
            // MHIS_MethodObject is DBNull or a lookup returns null, the setting for this number is
            // null.
            Object methodhistory = record["MHIS_MethodHistoryNr"];
            if (methodhistory.GetType() != typeof(DBNull))
            {
                if (prevMethodHistoryNr == null || !prevMethodHistoryNr.Equals(methodhistory))
                {
                    methodsetting = null;
                    prevMethodHistoryNr = methodhistory;
                    if (record["MHIS_MethodObject"].GetType() != typeof(DBNull))
                    {
                        // The stored method history is loaded and turned into a method object
                        // whose text becomes the setting.
                        MHIS_MethodHistory method = repository.TryGetMethodHistoryFromHistorynr((Int32)methodhistory);
                        if (method != null)
                        {
                            IMethod implmethod = repository.GetMethodSetting(method);
                            if (implmethod != null)
                            {
                                // Spaces become non-breaking spaces and line breaks become "; ",
                                // so the setting prints as flowing text that does not wrap at
                                // those spaces.
                                methodsetting = (implmethod.ToString()).Replace(" ", "\u00A0").Replace(Environment.NewLine, "; ");
                            }
                        }
                    }
                }
            }

            if (methodsetting != null)
            {
                measdata.MethodSettings = methodsetting;
            }

            // MHIS_MethodHistory: MHIS_MethodName
            Object methodnamev = record["MHIS_MethodName"];
            // Type and destructive flag are read only together with a method name.
            if (methodnamev.GetType() != nulltype)
            {
                measdata.MHIS_MethodName = (String)methodnamev;
                measdata.MHIS_MethodType = (String)record["MHIS_MethodType"];
                measdata.MHIS_Destructive = (Boolean?)record["MHIS_Destructive"];
            }
            // MHIS_MethodHistory: MHIS_ModificationDate+MHIS_ModificationTime
            if (record["MHIS_ModificationDate"].GetType() != nulltype
                && record["MHIS_ModificationTime"].GetType() != nulltype)
            {
                DateTimeOffset methodmodificationdatetime;
                DatabaseSupport.DatabaseDateAndTime2DateTime(out methodmodificationdatetime,
                                                                (Int32)record["MHIS_ModificationDate"],
                                                                (Int32)record["MHIS_ModificationTime"]);
                measdata.MHIS_ModificationDate = methodmodificationdatetime;
            }

            // UHIS_UserHistory
            if (record["UHIS_UserHistoryNr"].GetType() == nulltype)
            {
                // Rows without user history get a fixed user and group name and no modification
                // date.
                measdata.USER_UserName = "WELRORA";
                measdata.UGRP_UserGroupName = "Superuser";
            }
            else
            {
                // USERS_Users: USER_Name
                measdata.USER_UserName = (String)record["UHIS_UserName"];
                // UGRP_UserGroups: UGRP_Name
                measdata.UGRP_UserGroupName = (String)record["UHIS_UserGroupName"];

                // USERS_Users: USER_ModificationDate+USER_ModificationTime
                if (record["UHIS_ModificationDate"].GetType() != nulltype
                    && record["UHIS_ModificationTime"].GetType() != nulltype)
                {
                    DateTimeOffset usermodificationdatetime;
                    DatabaseSupport.DatabaseDateAndTime2DateTime(out usermodificationdatetime,
                                                                    (Int32)record["UHIS_ModificationDate"],
                                                                    (Int32)record["UHIS_ModificationTime"]);
                    measdata.USER_ModificationDate = usermodificationdatetime;
                }
            }

            // THIS_TesterHistory: THIS_TesterSerialNr
            if (record["THIS_TesterSerialNr"].GetType() == nulltype)
            {
                // With no tester serial on the row, the latest tester history is used instead. The
                // serial number is set only when a tester is fetched and found here.
                Int32 latesthistorynr = repository.GetLatestTesterHistoryNumber();
                if (prevtesterhistorynr != latesthistorynr || tester == null)
                {
                    tester = repository.GetTesterFromHistory(latesthistorynr);
                    if (tester != null)
                    {
                        prevtestername = tester.Name;
                        measdata.THIS_TesterSerialNumber = tester.SerialNumber;
                    }
                }
            }
            else
            {
                // A tester is fetched by the row's history number when it differs from
                // prevtesterhistorynr or no tester is loaded. A null result keeps the earlier
                // name.
                measdata.THIS_TesterSerialNumber = (String)record["THIS_TesterSerialNr"];
                Object testerhistory = record["THIS_TesterHistoryNr"];
                if (testerhistory.GetType() != nulltype)
                {
                    Int32 historynr = (Int32)testerhistory;
                    if (prevtesterhistorynr != historynr || tester == null)
                    {
                        tester = repository.GetTesterFromHistory(historynr);
                        if (tester != null)
                        {
                            prevtestername = tester.Name;
                        }
                    }
                }
            }
            // Name of the most recently found tester, which may come from an earlier row.
            measdata.THIS_TesterName = prevtestername;
           
            // THIS_TesterHistory: THIS_ModificationDate+THIS_ModificationTime
            if (record["THIS_ModificationDate"].GetType() != nulltype
                && record["THIS_ModificationTime"].GetType() != nulltype)
            {
                DateTimeOffset testermodificationdatetime;
                DatabaseSupport.DatabaseDateAndTime2DateTime(out testermodificationdatetime,
                                                                (Int32)record["THIS_ModificationDate"],
                                                                (Int32)record["THIS_ModificationTime"]);
                measdata.THIS_ModificationDate = testermodificationdatetime;
            }
            // SHIS_SensorHistory: SHIS_SensorSerialNr
            measdata.SHIS_SensorSerialNr = (String)record["SHIS_SensorSerialNr"];
            // A DBNull history number throws on this cast.
            measdata.SHIS_SensorHistoryNr = (Int32)record["SHIS_SensorHistoryNr"];
            // Sensor details are refreshed when the history number differs from
            // prevsensorhistorynr or no assembly is loaded.
            if (prevsensorhistorynr != measdata.SHIS_SensorHistoryNr || assembly == null)
            {
                if (measdata.SHIS_SensorHistoryNr.HasValue)
                {
                    assembly = repository.GetSensorAssemblyFromHistory(measdata.SHIS_SensorHistoryNr.Value);
                    if (assembly != null)
                    {
                        ISensor sensor = assembly.Sensor;
                        // Details are taken only if the loaded sensor's serial equals the row's
                        // serial with whitespace trimmed. Otherwise name and type become null.
                        if (sensor != null  && sensor.SerialNumber == measdata.SHIS_SensorSerialNr.Trim())
                        {
                            ICalibrationData calibrationdata = sensor.CalibrationData;
                            if (calibrationdata != null)
                            {
                                // The calibration time is updated only when calibration data
                                // exists and is never cleared. A serial mismatch or missing data
                                // leaves the previous sensor's time on this row.
                                prevcalldatetime = calibrationdata.LastCalibrationTime;
                            }
                            prevsensortype = sensor.GetType().Name;
                            prevsensorname = assembly.Name;
                        }
                        else
                        {
                            prevsensortype = null;
                            prevsensorname = null;
                        }
                    }
                }
            }
            // These cached values are also used when no lookup happened or the assembly came back
            // null, so they carry over the previous row's sensor.
            measdata.SHIS_SensorName = prevsensorname;
            measdata.SensorType = prevsensortype;
            measdata.CalibrationDateTime = prevcalldatetime;
                      
            // SHIS_SensorHistory: SHIS_ModificationDate+SHIS_ModificationTime
            if (record["SHIS_ModificationDate"].GetType() != nulltype && record["SHIS_ModificationTime"].GetType() != nulltype)
            {
                DateTimeOffset modificationdatetime;
                DatabaseSupport.DatabaseDateAndTime2DateTime(out modificationdatetime,
                                                                (Int32)record["SHIS_ModificationDate"],
                                                                (Int32)record["SHIS_ModificationTime"]);
                measdata.SHIS_ModificationDate = modificationdatetime;
            }

            // Pictures are found on disk with a pattern built from the sample and measurement
            // numbers. A missing picture directory makes GetFiles throw, which the constructor
            // catches.
            string[] measpictures = Directory.GetFiles(App.MachineParameters.PictureDir,
                BaseMeasurement.MeasurementPicturesPattern(measdata.SAMP_SampNr, measdata.MEAS_MeasurementNr));
            if ((measpictures != null) && (measpictures.Length > 0 ))
            {
                // The first path in GetFiles' returned order is kept; that order is not guaranteed
                // to be sorted.
                measdata.MPIC_FirstPictureName = measpictures[0];
            }

            return measdata;
        }

        /// <summary>
        /// Builds one line per sample category of every result type and attaches that type's SPC
        /// limits for the sample average and sample standard deviation. Limits come from the
        /// entries whose PropertyName is Avg or StandardDev with the matching type and
        /// SampleStatistics kind. With null parameters every limit stays empty, and each line's
        /// counter restarts at 1 for every result type.
        /// </summary>
        private void FillSampleStatistics(MeasurementResultStatistics measstats, SPCParametersForStatistics spcstatisticsparameters)
        {
            double? limxbarmin = null;
            double? limxbarlcl = null;
            double? limxbarmle = null;
            double? limxbarucl = null;
            double? limxbarmax = null;
            double? limsdvmin = null;
            double? limsdvlcl = null;
            double? limsdvmle = null;
            double? limsdvucl = null;
            double? limsdvmax = null;

            // The list is created even without statistics, so the template gets an empty list
            // rather than null.
            printstatsamplist = new List<PrintStatisticalData>();
            if (measstats != null)
            {
                var stats = measstats.result_stats;
                if (stats != null)
                {
                    foreach (var st in stats)
                    {
                        // Limits are reset for every result type so that a type without parameters
                        // does not inherit the previous type's limits.
                        limxbarmin = limxbarlcl = limxbarmle = limxbarucl = limxbarmax = null;
                        limsdvmin = limsdvlcl = limsdvmle = limsdvucl = limsdvmax = null;

                        TestResultType type = (TestResultType)st.result_nr;
                        IValueConverter calcconv, formconv, accuconv = null;
                        string unit = "";
                        // Outputs are bound here in their declared order: calculation converter,
                        // display formatter, accurate formatter, unit.
                        GetUnitSettings(type, out calcconv, out formconv, out accuconv, out unit);

                        if (spcstatisticsparameters != null)
                        {
                            MeasurementResultStatisticalControlProperty smin =
                                spcstatisticsparameters.ListSPCParametersForStatistics.Find(ms => (ms.PropertyName == "Avg" && ms.TestResultType == type && ms.PropertyStatisticsType == ENControlLimitTypes.SampleStatistics));
                            if (smin != null)
                            {
                                if (smin.SPCParameters != null)
                                {
                                    limxbarmin = smin.SPCParameters.MIN;
                                    limxbarlcl = smin.SPCParameters.LCL;
                                    limxbarmle = smin.SPCParameters.AGL;
                                    limxbarucl = smin.SPCParameters.UCL;
                                    limxbarmax = smin.SPCParameters.MAX;
                                }
                            }
                            MeasurementResultStatisticalControlProperty ssdv =
                                spcstatisticsparameters.ListSPCParametersForStatistics.Find(ms => (ms.PropertyName == "StandardDev" && ms.TestResultType == type && ms.PropertyStatisticsType == ENControlLimitTypes.SampleStatistics));
                            if (ssdv != null)
                            {
                                if (ssdv.SPCParameters != null)
                                {
                                    limsdvmin = ssdv.SPCParameters.MIN;
                                    limsdvlcl = ssdv.SPCParameters.LCL;
                                    limsdvmle = ssdv.SPCParameters.AGL;
                                    limsdvucl = ssdv.SPCParameters.UCL;
                                    limsdvmax = ssdv.SPCParameters.MAX;
                                }
                            }
                        }

                        var grp = st.samp_stats;
                        if (grp != null)
                        {
                            Int32 cnt = 0;
                            foreach (GeneralStatisticsWithCategory gs in grp)
                            {
                                WpfFormattingCpk cpkformatter = new WpfFormattingCpk();
                                // GetUnitSettings returns a display formatter for every result
                                // type, so each category becomes a line.
                                if (formconv != null)
                                {
                                    cnt++;
                                    PrintStatisticalData printstat;
                                    // The values are formatted with the accurate formatter.
                                    FillSampleStatisticRecord(st, gs, cnt, accuconv, cpkformatter, out printstat);
                                    // Category is unboxed as int, so a sample category stored as
                                    // any other type throws.
                                    printstat.samplenr = (int)gs.Category;
                                    printstat.unit = unit;
                                    // sample standard deviation
                                    if (limsdvmin.HasValue && !(double.IsInfinity((double)limsdvmin.Value)))
                                    {
                                        // Each limit is skipped when missing or infinite. The raw
                                        // limit is kept; the calc value is converted to the user
                                        // unit, or stays raw for ADC results, which lack a
                                        // converter; the form text comes from the accurate
                                        // formatter.
                                        printstat.sdvmin = limsdvmin;
                                        printstat.calcsdvmin = (calcconv == null ? limsdvmin : (double)calcconv.Convert(limsdvmin, typeof(double?), null, userculture));
                                        printstat.formsdvmin = accuconv.Convert(limsdvmin, typeof(double?), null, userculture).ToString();
                                    }
                                    if (limsdvlcl.HasValue && !(double.IsInfinity((double)limsdvlcl.Value)))
                                    {
                                        printstat.sdvlcl = limsdvlcl;
                                        printstat.calcsdvlcl = (calcconv == null ? limsdvlcl : (double)calcconv.Convert(limsdvlcl, typeof(double?), null, userculture));
                                        printstat.formsdvlcl = accuconv.Convert(limsdvlcl, typeof(double?), null, userculture).ToString();
                                    }
                                    if (limsdvmle.HasValue && !(double.IsInfinity((double)limsdvmle.Value)))
                                    {
                                        printstat.sdvta = limsdvmle;
                                        printstat.calcsdvta = (calcconv == null ? limsdvmle : (double)calcconv.Convert(limsdvmle, typeof(double?), null, userculture));
                                        printstat.formsdvta = accuconv.Convert(limsdvmle, typeof(double?), null, userculture).ToString();
                                    }
                                    if (limsdvucl.HasValue && !(double.IsInfinity((double)limsdvucl.Value)))
                                    {
                                        printstat.sdvucl = limsdvucl;
                                        printstat.calcsdvucl = (calcconv == null ? limsdvucl : (double)calcconv.Convert(limsdvucl, typeof(double?), null, userculture));
                                        printstat.formsdvucl = accuconv.Convert(limsdvucl, typeof(double?), null, userculture).ToString();
                                    }
                                    if (limsdvmax.HasValue && !(double.IsInfinity((double)limsdvmax.Value)))
                                    {
                                        printstat.sdvmax = limsdvmax;
                                        printstat.calcsdvmax = (calcconv == null ? limsdvmax : (double)calcconv.Convert(limsdvmax, typeof(double?), null, userculture));
                                        printstat.formsdvmax = accuconv.Convert(limsdvmax, typeof(double?), null, userculture).ToString();
                                    }
                                    // sample average
                                    if (limxbarmin.HasValue && !(double.IsInfinity((double)limxbarmin.Value)))
                                    {
                                        printstat.xbarmin = limxbarmin;
                                        printstat.calcxbarmin = (calcconv == null ? limxbarmin : (double)calcconv.Convert(limxbarmin, typeof(double?), null, userculture));
                                        printstat.formxbarmin = accuconv.Convert(limxbarmin, typeof(double?), null, userculture).ToString();
                                    }
                                    if (limxbarlcl.HasValue && !(double.IsInfinity((double)limxbarlcl.Value)))
                                    {
                                        printstat.xbarlcl = limxbarlcl;
                                        printstat.calcxbarlcl = (calcconv == null ? limxbarlcl : (double)calcconv.Convert(limxbarlcl, typeof(double?), null, userculture));
                                        printstat.formxbarlcl = accuconv.Convert(limxbarlcl, typeof(double?), null, userculture).ToString();
                                    }
                                    if (limxbarmle.HasValue && !(double.IsInfinity((double)limxbarmle.Value)))
                                    {
                                        printstat.xbarTA = limxbarmle;
                                        printstat.calcxbarTA = (calcconv == null ? limxbarmle : (double)calcconv.Convert(limxbarmle, typeof(double?), null, userculture));
                                        printstat.formxbarTA = accuconv.Convert(limxbarmle, typeof(double?), null, userculture).ToString();
                                    }
                                    if (limxbarucl.HasValue && !(double.IsInfinity((double)limxbarucl.Value)))
                                    {
                                        printstat.xbarucl = limxbarucl;
                                        printstat.calcxbarucl = (calcconv == null ? limxbarucl : (double)calcconv.Convert(limxbarucl, typeof(double?), null, userculture));
                                        printstat.formxbarucl = accuconv.Convert(limxbarucl, typeof(double?), null, userculture).ToString();
                                    }
                                    if (limxbarmax.HasValue && !(double.IsInfinity((double)limxbarmax.Value)))
                                    {
                                        printstat.xbarmax = limxbarmax;
                                        printstat.calcxbarmax = (calcconv == null ? limxbarmax : (double)calcconv.Convert(limxbarmax, typeof(double?), null, userculture));
                                        printstat.formxbarmax = accuconv.Convert(limxbarmax, typeof(double?), null, userculture).ToString();
                                    }

                                    printstatsamplist.Add(printstat);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one line per group category of every result type, numbered from 1 within each
        /// type and labelled with the category's text.
        /// </summary>
        private void FillGroupStatistics(MeasurementResultStatistics measstats)
        {
            printstatgrouplist = new List<PrintStatisticalData>();
            if (measstats != null)
            {
                var stats = measstats.result_stats;
                if (stats != null)
                {
                    foreach (var st in stats)
                    {
                        var grp = st.group_stats;
                        if (grp != null)
                        {
                            Int32 cnt = 0;
                            foreach (GeneralStatisticsWithCategory gs in grp)
                            {
                                IValueConverter calcconv, accuconv, cpkformatter = null;
                                string unit = "";
                                TestResultType type = (TestResultType)st.result_nr;
                                // Outputs are bound by position: cpkformatter receives the
                                // calculation converter, calcconv the display formatter and
                                // accuconv the accurate formatter. The record is formatted with
                                // accuconv and WpfFormattingCpk.
                                GetUnitSettings(type, out cpkformatter, out calcconv, out accuconv, out unit);

                                WpfFormattingCpk wpfcpkformatter = new WpfFormattingCpk();
                                // The display formatter is non-null for every result type, so
                                // every group category is added.
                                if (calcconv != null)
                                {
                                    cnt++;
                                    PrintStatisticalData printstat;
                                    FillSampleStatisticRecord(st, gs, cnt, accuconv, wpfcpkformatter, out printstat);
                                    printstat.name = gs.Category.ToString();
                                    printstat.unit = unit;
                                    printstatgrouplist.Add(printstat);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one line per result code (grading) category of every result type. Unlike the
        /// other fills, it adds every category without a converter check.
        /// </summary>
        private void FillGradingStatistics(MeasurementResultStatistics measstats)
        {
            printstatgradinglist = new List<PrintStatisticalData>();
            if (measstats != null)
            {
                var stats = measstats.result_stats;
                if (stats != null)
                {
                    foreach (var st in stats)
                    {
                        var grp = st.rcod_stats;
                        if (grp != null)
                        {
                            Int32 cnt = 0;
                            foreach (GeneralStatisticsWithCategory gs in grp)
                            {
                                IValueConverter calcconv, accuconv, cpkformatter = null;
                                string unit = "";
                                TestResultType type = (TestResultType)st.result_nr;
                                // Bound by position: accuconv gets the calculation converter,
                                // calcconv the display formatter, and cpkformatter the accurate
                                // formatter, which formats the record.
                                GetUnitSettings(type, out accuconv, out calcconv, out cpkformatter, out unit);

                                WpfFormattingCpk wpfcpkformatter = new WpfFormattingCpk();
                                cnt++;
                                PrintStatisticalData printstat;
                                FillSampleStatisticRecord(st, gs, cnt, cpkformatter, wpfcpkformatter, out printstat);
                                printstat.name = gs.Category.ToString();
                                printstat.unit = unit;
                                printstatgradinglist.Add(printstat);
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Builds one line per result type from its all-results statistics. The counter runs across
        /// all types, so lines are numbered 1, 2, 3 in result type order, skipping types without
        /// statistics.
        /// </summary>
        private void FillAllStatistics(MeasurementResultStatistics measstats)
        {
            printallstatlist = new List<PrintStatisticalData>();
            if (measstats != null)
            {
                var stats = measstats.result_stats;
                if (stats != null)
                {
                    Int32 cnt = 0;
                    foreach (var st in stats)
                    {
                        GeneralStatistics stat = st.all_result_stats;
                        if (stat != null)
                        {
                            IValueConverter calcconv, accuconv, cpkformatter = null;
                            string unit = "";
                            TestResultType type = (TestResultType)st.result_nr;
                            // Same positional binding as the grading fill: cpkformatter holds the
                            // accurate formatter used for the record, and calcconv holds the
                            // display formatter tested below.
                            GetUnitSettings(type, out accuconv, out calcconv, out cpkformatter, out unit);

                            WpfFormattingCpk wpfcpkformatter = new WpfFormattingCpk();
                            if (calcconv != null)
                            {
                                cnt++;
                                PrintStatisticalData printstat;
                                FillSampleStatisticRecord(st, stat, cnt, cpkformatter, wpfcpkformatter, out printstat);
                                printstat.unit = unit;
                                printallstatlist.Add(printstat);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each result type, turns its sample, group and grading statistics-over-statistics
        /// objects into one line each in the matching list. A missing object adds nothing to its
        /// list.
        /// </summary>
        private void FillStatisticsOverStatistics(MeasurementResultStatistics measstats, SPCParametersForStatistics spcstatisticsparameters)
        {
            // All three lists are created even without statistics, so the template receives empty
            // lists rather than null.
            printstatoverstatsamplist = new List<PrintStatisticsOverStatistics>();
            printstatoverstatgrouplist = new List<PrintStatisticsOverStatistics>();
            printstatoverstatgradinglist = new List<PrintStatisticsOverStatistics>();
            if (measstats != null)
            {
                List<TestResultTypeStatistic> trts = measstats.result_stats;
                if (trts != null)
                {
                    foreach (TestResultTypeStatistic ttr in trts)
                    {
                        IValueConverter formconv, accuconv, cpkformatter = null;
                        string unit = "";
                        TestResultType type = (TestResultType)ttr.result_nr;
                        // Positional binding: accuconv receives the accurate formatter, which
                        // formats the record, and cpkformatter the calculation converter.
                        GetUnitSettings(type, out cpkformatter, out formconv, out accuconv, out unit);

                        WpfFormattingCpk wpfcpkformatter = new WpfFormattingCpk();

                        StatisticsOverStatistics sos = ttr.samp_osta;
                        StatisticsOverStatistics gos = ttr.group_osta;
                        StatisticsOverStatistics ros = ttr.rcod_osta;

                        if (sos != null)
                        {
                            PrintStatisticsOverStatistics printsos = new PrintStatisticsOverStatistics();
                            FillStatisticsOverStatisticsRecord(ttr, sos, accuconv, wpfcpkformatter, out printsos);
                            if (printsos != null)
                            {
                                printstatoverstatsamplist.Add(printsos);
                            }
                        }
                        if (gos != null)
                        {
                            PrintStatisticsOverStatistics printgos = new PrintStatisticsOverStatistics();
                            FillStatisticsOverStatisticsRecord(ttr, gos, accuconv, wpfcpkformatter, out printgos);
                            if (printgos != null)
                            {
                                printstatoverstatgrouplist.Add(printgos);
                            }
                        }
                        if (ros != null)
                        {
                            PrintStatisticsOverStatistics printros = new PrintStatisticsOverStatistics();
                            FillStatisticsOverStatisticsRecord(ttr, ros, accuconv, wpfcpkformatter, out printros);
                            if (printros != null)
                            {
                                printstatoverstatgradinglist.Add(printros);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the counts and statistics of one StatisticsOverStatistics into a new print line.
        /// Plain values are divided by the result type's unit_factor, while calc values keep the
        /// undivided figure: a Min of 20 with unit_factor 10 gives min 2 and calcmin 20. Strings
        /// come from the formatter, or are empty when it is null, and cpk strings come from
        /// cpkformatter.
        /// </summary>
        private void FillStatisticsOverStatisticsRecord(TestResultTypeStatistic teststat,
                                                        StatisticsOverStatistics osta,
                                                        IValueConverter formatter,
                                                        WpfFormattingCpk cpkformatter,
                                                        out PrintStatisticsOverStatistics psta)
        {
            psta = new PrintStatisticsOverStatistics();
            psta.testtype = TestResultUtils.TestResultType2a((TestResultType)teststat.result_nr);
            psta.testtypenr = teststat.result_nr;
            psta.filterresult = teststat.result_filter;
            // The unit text comes from the statistics object here, not from GetUnitSettings.
            psta.unit = teststat.unit_name;
            psta.tot = (int)osta.N;
            psta.fail = (int)osta.F;
            psta.pass = (int)osta.P;
            psta.dis = (int)osta.D;

            psta.min = (double)(osta.Min / teststat.unit_factor);
            psta.calcmin = (double)(osta.Min);
            // The divided plain value is what gets formatted, not the calc value.
            psta.formmin = (formatter == null ? "" : (formatter.Convert(psta.min, typeof(string), null, userculture)).ToString());

            psta.avg = (double)(osta.Avg / teststat.unit_factor);
            psta.calcavg = (double)(osta.Avg);
            psta.formavg = (formatter == null ? "" : (formatter.Convert(psta.avg, typeof(string), null, userculture)).ToString());

            psta.med = (double)(osta.Median / teststat.unit_factor);
            psta.calcmed = (double)(osta.Median);
            psta.formmed = (formatter == null ? "" : (formatter.Convert(psta.med, typeof(string), null, userculture)).ToString());

            psta.max = (double)(osta.Max / teststat.unit_factor);
            psta.calcmax = (double)(osta.Max);
            psta.formmax = (formatter == null ? "" : (formatter.Convert(psta.max, typeof(string), null, userculture)).ToString());

            psta.rng = (double)(osta.Range / teststat.unit_factor);
            psta.calcrng = (double)(osta.Range);
            psta.formrng = (formatter == null ? "" : (formatter.Convert(psta.rng, typeof(string), null, userculture)).ToString());

            // Nullable statistics stay null when absent, and the formatter is then called with
            // null.
            psta.sdv = (osta.StandardDev.HasValue ? (double?)(osta.StandardDev / teststat.unit_factor) : null);
            psta.calcsdv = (double?)(osta.StandardDev);
            psta.formsdv = (formatter == null ? "" : (formatter.Convert(psta.sdv, typeof(string), null, userculture)).ToString());

            psta.clcl = (osta.LowerControlLimit.HasValue ? (double?)(osta.LowerControlLimit / teststat.unit_factor) : null);
            psta.calcclcl = (double?)(osta.LowerControlLimit);
            psta.formclcl = (formatter == null ? "" : (formatter.Convert(psta.clcl, typeof(string), null, userculture)).ToString());

            psta.cucl = (osta.UpperControlLimit.HasValue ? (double?)(osta.UpperControlLimit / teststat.unit_factor) : null);
            psta.calccucl = (double?)(osta.UpperControlLimit);
            psta.formcucl = (formatter == null ? "" : (formatter.Convert(psta.cucl, typeof(string), null, userculture)).ToString());

            psta.cpklsl = (double?)(osta.cpk_lsl);
            psta.formcpklsl = (cpkformatter == null ? "" : ((cpkformatter.Convert(osta.cpk_lsl, typeof(string), null, userculture)).ToString()));

            psta.cpksl = (double?)(osta.cpk_sl);
            psta.formcpksl = (cpkformatter == null ? "" : ((cpkformatter.Convert(osta.cpk_sl, typeof(string), null, userculture)).ToString()));

            psta.cpkusl = (double?)(osta.cpk_usl);
            psta.formcpkusl = (cpkformatter == null ? "" : ((cpkformatter.Convert(osta.cpk_usl, typeof(string), null, userculture)).ToString()));

        }

        /// <summary>
        /// Copies one GeneralStatistics into a new print line, following the same convention of
        /// values divided by unit_factor, undivided calc values and formatted strings. Unlike the
        /// statistics-over-statistics record, it calls formatter and cpkformatter without null
        /// checks. Every caller passes a new WpfFormattingCpk and a formatter from GetUnitSettings.
        /// </summary>
        private void FillSampleStatisticRecord(TestResultTypeStatistic teststat, 
                                                GeneralStatistics testresultstat,
                                                Int32 counter,
                                                IValueConverter formatter,
                                                WpfFormattingCpk cpkformatter,
                                                out PrintStatisticalData printstat)
        {
            printstat = new PrintStatisticalData();
            printstat.filterresult = teststat.result_filter;
            printstat.counter = counter;
            printstat.testtype = TestResultUtils.TestResultType2a((TestResultType)teststat.result_nr);
            printstat.testtypenr = teststat.result_nr;
            printstat.tot = (int)testresultstat.N;
            printstat.fail = (int)testresultstat.F;
            printstat.pass = (int)testresultstat.P;
            printstat.dis = (int)testresultstat.D;

            printstat.min = (double)(testresultstat.Min/teststat.unit_factor);
            printstat.calcmin = (double)(testresultstat.Min);
            printstat.formmin = (formatter.Convert(printstat.min, typeof(string), null, userculture)).ToString();

            printstat.avg = (double)(testresultstat.Avg/teststat.unit_factor);
            printstat.calcavg = (double)(testresultstat.Avg);
            printstat.formavg = (formatter.Convert(printstat.avg, typeof(string), null, userculture)).ToString();

            printstat.med = (double)(testresultstat.Median/teststat.unit_factor);
            printstat.calcmed = (double)(testresultstat.Median);
            printstat.formmed = (formatter.Convert(printstat.med, typeof(string), null, userculture)).ToString();

            printstat.max = (double)(testresultstat.Max/teststat.unit_factor);
            printstat.calcmax = (double)(testresultstat.Max);
            printstat.formmax = (formatter.Convert(printstat.max, typeof(string), null, userculture)).ToString();

            printstat.rng = (double)(testresultstat.Range/teststat.unit_factor);
            printstat.calcrng = (double)(testresultstat.Range);
            printstat.formrng = (formatter.Convert(printstat.rng, typeof(string), null, userculture)).ToString();

            printstat.sdv = (testresultstat.StandardDev.HasValue ? (double?)(testresultstat.StandardDev / teststat.unit_factor) : null);
            printstat.calcsdv = (double?)(testresultstat.StandardDev);
            // A missing standard deviation gives an empty string instead of a formatter call.
            printstat.formsdv = (!testresultstat.StandardDev.HasValue ? "" : (formatter.Convert(printstat.sdv, typeof(string), null, userculture)).ToString());

            printstat.clcl = (testresultstat.LowerControlLimit.HasValue ? (double?)(testresultstat.LowerControlLimit / teststat.unit_factor) : null);
            printstat.calcclcl = (double?)(testresultstat.LowerControlLimit);
            printstat.formclcl = (formatter.Convert(printstat.clcl, typeof(string), null, userculture)).ToString();

            printstat.cucl = ((double?)(testresultstat.UpperControlLimit/teststat.unit_factor));
            printstat.calccucl = (double?)(testresultstat.UpperControlLimit);
            printstat.formcucl = (formatter.Convert(printstat.cucl, typeof(string), null, userculture)).ToString();

            printstat.cpklsl = (double?)(testresultstat.cpk_lsl);
            printstat.formcpklsl = ((cpkformatter.Convert(testresultstat.cpk_lsl, typeof(string), null, userculture)).ToString());

            printstat.cpksl = (double?)(testresultstat.cpk_sl);
            printstat.formcpksl = ((cpkformatter.Convert(testresultstat.cpk_sl, typeof(string), null, userculture)).ToString());

            printstat.cpkusl = (double?)(testresultstat.cpk_usl);
            printstat.formcpkusl = ((cpkformatter.Convert(testresultstat.cpk_usl, typeof(string), null, userculture)).ToString());

            printstat.bias = (double?)(testresultstat.bias/teststat.unit_factor);
            printstat.calcbias = (double?)(testresultstat.bias);
            printstat.formbias = (formatter.Convert(printstat.bias, typeof(string), null, userculture)).ToString();

            printstat.bias3sigma = (double?)(testresultstat.bias3sigma / teststat.unit_factor);
            printstat.calcbias3sigma = (double?)(testresultstat.bias3sigma);
            printstat.formbias3sigma = (formatter.Convert(printstat.bias3sigma, typeof(string), null, userculture)).ToString();

            // The percentages are copied unscaled and formatted by the cpk formatter, not the unit
            // formatter.
            printstat.bias3sigmaperc = testresultstat.bias3sigmaperc;
            printstat.formbias3sigmaperc = ((cpkformatter.Convert(testresultstat.bias3sigmaperc, typeof(string), null, userculture)).ToString());

            printstat.bias3sigmapercfr = testresultstat.bias3sigmapercfr;
            printstat.formbias3sigmapercfr = ((cpkformatter.Convert(testresultstat.bias3sigmapercfr, typeof(string), null, userculture)).ToString());
        }

        /// <summary>
        /// Maps a result type to its calculation converter, display formatter, accurate formatter
        /// and unit text. ADC results get formatters but no calculation converter, plus the fixed
        /// unit AD. Every other type not listed falls to the force branch, the only one with a
        /// separate accurate formatter class. The display formatter is non-null for every type,
        /// which is what the converter checks in the statistics fills test.
        /// </summary>
        private void GetUnitSettings(TestResultType type,
                                     out IValueConverter calcconv,
                                     out IValueConverter formconv,
                                     out IValueConverter accuconv,
                                     out string unit)
        {
            calcconv = null;
            formconv = null;
            accuconv = null;
            unit = "";
            switch (type)
            {
                case TestResultType.AdcValue:
                case TestResultType.AdcPeakValue:
                    calcconv = null;
                    formconv = new FormatterADCToUserPreference();
                    accuconv = new FormatterADCToUserPreference();
                    unit = "AD";
                    break;
                case TestResultType.Distance:
                    calcconv = new CalculateLengthToUserPreference();
                    formconv = new FormatterLengthToUserPreference();
                    accuconv = new FormatterLengthToUserPreference();
                    unit = UnitLengthPreset.Unit;
                    break;
                case TestResultType.EnergyToPeak:
                case TestResultType.EnergyTotal:
                    calcconv = new CalculateEnergyToUserPreference();
                    formconv = new FormatterEnergyToUserPreference();
                    accuconv = new FormatterEnergyToUserPreference();
                    unit = UnitEnergyPreset.Unit;
                    break;
                case TestResultType.Pressure:
                    calcconv = new CalculatePressureToUserPreference();
                    formconv = new FormatterPressureToUserPreference();
                    accuconv = new FormatterPressureToUserPreference();
                    unit = UnitPressurePreset.Unit;
                    break;
                case TestResultType.ForceSlope:
                    calcconv = new CalculateForceSlopeToUserPreference();
                    formconv = new FormatterForceSlopeToUserPreference();
                    accuconv = new FormatterForceSlopeToUserPreference();
                    unit = UnitForceSlopePreset.Unit;
                    break;
                case TestResultType.Percentage:
                    calcconv = new CalculatePercentageToUserPreference();
                    formconv = new FormatterPercentageToUserPreference();
                    accuconv = new FormatterPercentageToUserPreference();
                    unit = UnitPercentagePreset.Unit;
                    break;
                // Any result type not named above is treated as a force value.
                default:
                    calcconv = new CalculateForceToUserPreference();
                    formconv = new FormatterForceToUserPreference();
                    accuconv = new AccurateFormatterForceToUserPreference();
                    unit = UnitForcePreset.Unit;
                    break;
            }
        }
     }
}
