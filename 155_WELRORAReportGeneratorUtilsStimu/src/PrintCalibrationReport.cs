/*
 * Builds a calibration report for a tester's active sensor. Initialize reads the tester, the
 * sensor's calibration data and a list of calibration measurements, turns them into flat row and
 * summary objects, loads the report template and registers those objects with the StiReport under
 * fixed names. Each measurement yields a current row, whose force comes from the sensor's present
 * calibration, and, when requested, a previous row that runs the same raw ADC value through the
 * previous calibration stored with the measurements. Rows are grouped by setpoint into reference
 * statistics, which FillCalibrationStatistics turns into per-setpoint summaries and an OK or
 * failed verdict against a target. Initialize must run before preview, editing or export, which
 * all act on the same report object. Most figures appear three ways: raw, converted to the user's
 * preferred unit (calc prefix) and formatted as text (form prefix).
 */
using System;
using WELRORA.UtilsManaged;
using Stimulsoft.Report;
using WELRORA.CondorSigma;
using System.Data;
using WELRORA.SigmaInterfaces;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Windows;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Calibration;
using WELRORA.StatisticsSpcAware;

namespace WELRORA.ReportGeneratorUtilsStimulsoft
{
    /// <summary>
    /// Keeps the state that Initialize builds and that the preview, edit and export calls then use.
    /// One instance serves one report and releases its StiReport on Dispose.
    /// </summary>
    public class PrintCalibrationReport : IDisposable
    {
        /// <summary>
        /// The single report that Initialize loads and fills and that LoadPrinterPreview,
        /// LoadReportEditor and ExportReportData hand to UtilsStimulsoftReports; Dispose sets it to
        /// null.
        /// </summary>
        StiReport report = new StiReport();

        public PrintCalibrationReport()
        {
        }

        /// <summary>
        /// Shows whatever Initialize loaded into report, so Initialize should run first to put the
        /// template and data in place.
        /// </summary>
        public void LoadPrinterPreview()
        {
            UtilsStimulsoftReports.ShowReportWithLimitedToolbar(this.report);
        }

        /// <summary>
        /// Opens the designer on the same report object, so any edits apply to the template and
        /// data Initialize registered.
        /// </summary>
        public void LoadReportEditor()
        {
            UtilsStimulsoftReports.EditReportWithLimitedToolbar(this.report);
        }

        /// <summary>
        /// Uses the applicationDirectories stored by Initialize, which is still null before
        /// Initialize has run; createfilename is passed through unchanged.
        /// </summary>
        public void ExportReportData(bool createfilename)
        {
            UtilsStimulsoftReports.ExportReport(this.report, this.applicationDirectories, createfilename);
        }
        
        /// <summary>
        /// Row lists registered as report data sources: listmeasdata holds rows computed with the
        /// current calibration, listmeasprev the rows recomputed with the previous calibration.
        /// FillMeasurements resets both to null first, and both stay null when there are no
        /// measurements.
        /// </summary>
        List<ReportCalMeasData> listmeasdata;
        List<ReportCalMeasData> listmeasprev;
        /// <summary>
        /// Per-setpoint summaries built by FillCalibrationStatistics from the matching reference
        /// lists below; a summary list is left as an earlier call set it when its source list is
        /// null.
        /// </summary>
        List<ReportCalStatistics> prevcalstats;
        List<ReportCalStatistics> currcalstats;
        List<ReportCalStatistics> prevcomstats;
        List<ReportCalStatistics> currcomstats;
        /// <summary>
        /// Sensor force range converted to mass with the force preset's culture rather than the
        /// user's culture; set in Initialize only when an assembly is active.
        /// </summary>
        double maxsensorweight;
        /// <summary>
        /// Setpoint groups from GetReferenceStatistics. The calibration lists collect pairs of
        /// computed force and reference weight, the comparer lists collect the weight against
        /// itself. Initialize clears only the two calibration lists; the comparer lists keep what
        /// an earlier call left until FillMeasurements replaces them.
        /// </summary>
        List<CalibrationReferenceStatistics> CurrCalibrationReferenceStatistics;
        List<CalibrationReferenceStatistics> PrevCalibrationReferenceStatistics;
        List<CalibrationReferenceStatistics> CurrComparerReferenceStatistics;
        List<CalibrationReferenceStatistics> PrevComparerReferenceStatistics;

        /// <summary>
        /// Header business objects. repcaldata is created only when it is null, so a second
        /// Initialize on the same instance reuses it and any field not overwritten keeps its
        /// earlier value.
        /// </summary>
        ReportTesterData testerdata;
        ReportCalData repcaldata;

        /// <summary>
        /// Stored by Initialize for later use by ExportReportData and for loading the template.
        /// </summary>
        IApplicationDirectories applicationDirectories;
        IReportNameProvider reportNameProvider;

        /// <summary>
        /// Fills and loads the report in a fixed order: FillTester, FillMeasurements,
        /// FillCalibrationStatistics, then the template is loaded and the data registered. Nothing
        /// is loaded or registered unless the tester has an active sensor assembly with a sensor
        /// that has calibration data. previous decides whether the previous-calibration rows are
        /// built. Any exception is passed to Utils.HandleException with false and not rethrown, so
        /// the report can be left partly filled.
        /// </summary>
        public void Initialize<T>(Window parent, ITester tester, ISPCDataProviderInterface repository, IApplicationDirectories applicationDirectories, IReportNameProvider reportNameProvider, User user, CalibrationMeasurements currCalibrationmeasurements, IList<T> currMeasurements, bool previous) where T : CalibrationMeasurement
        {
            try
            {
                IMeasurementUnit measUnit = tester.MeasurementUnit;
                ISensorAssembly assembly = tester.CurrentlyActiveSensorAssembly;

                // Cleared so that FillCalibrationStatistics skips these two lists when
                // FillMeasurements finds no measurements and does not replace them.
                this.CurrCalibrationReferenceStatistics = null;
                this.PrevCalibrationReferenceStatistics = null;

                this.applicationDirectories = applicationDirectories;
                this.reportNameProvider = reportNameProvider;
                
                if (assembly != null)
                {
                    // The converter's result is cast straight to double, so a result of another
                    // type throws here and ends in the catch below.
                    CalculateFromForcetoMassToUserPreference forcetomassconvertor = new CalculateFromForcetoMassToUserPreference();
                    maxsensorweight = (double)forcetomassconvertor.Convert(assembly.GetForceRange(), typeof(double), null, UnitForcePreset.Culture);

                    ISensor sensor = assembly.Sensor;
                    if (sensor != null)
                    {
                        ICalibrationData caldata = sensor.CalibrationData;
                        ITemperatureCalibrationData temcaldata = sensor.TemperatureCalibrationData;

                        ReportUserdata userdata = new ReportUserdata();

                        if (caldata != null)
                        {
                            // Invariant culture is used when there is no user or the user has no
                            // culture; otherwise the user's culture drives every converter and
                            // formatter below.
                            CultureInfo culture = CultureInfo.InvariantCulture;

                            if (user != null)
                            {
                                userdata.username = user.Name;

                                CultureInfo userculture = user.Culture;
                                if (userculture != null)
                                {
                                    culture = userculture;
                                }
                            }

                            // FillMeasurements must run before FillCalibrationStatistics: it
                            // creates the reference statistics lists and the difference sigma
                            // values that the verdict reads.
                            FillTester(tester, culture);
                            // The force range read here is the value the 3-sigma differences are
                            // divided by to express them as a percentage of full scale.
                            FillMeasurements<T>(currCalibrationmeasurements, assembly.GetForceRange(), caldata, temcaldata, culture, currMeasurements, previous);
                            FillCalibrationStatistics(currCalibrationmeasurements.calibrationmethod, culture, currCalibrationmeasurements.calibrationtarget);

                            // Unit names come from the global unit presets, not from the user's
                            // culture.
                            ReportUnitdata unitdata = new ReportUnitdata();
                            unitdata.forceunit = UnitForcePreset.Unit;
                            unitdata.massunit = UnitMassPreset.Unit;
                            unitdata.tempunit = UnitTemperaturePreset.Unit;

                            // The template is loaded before any data is registered. The names used
                            // below, such as ListMeasdata, CurrCalibrationStatistics and UnitData,
                            // are the ones the template binds to, so renaming one here breaks that
                            // binding.
                            LoadCalibrationReport(parent, applicationDirectories, reportNameProvider);

                            // Lists that are still null at this point are registered as null.
                            report.RegData("ListMeasdata", listmeasdata);
                            report.RegData("ListMeasprev", listmeasprev);

                            report.RegData("CurrCalibrationStatistics", currcalstats);
                            report.RegData("PrevCalibrationStatistics", prevcalstats);
                            report.RegData("CurrComparerStatistics", currcomstats);
                            report.RegData("PrevComparerStatistics", prevcomstats);

                            // Single objects are registered as business objects, using the same
                            // string for category and name.
                            report.RegBusinessObject("UnitData", "UnitData", unitdata);
                            report.RegBusinessObject("TesterData", "TesterData", testerdata);
                            report.RegBusinessObject("Userdata", "Userdata", userdata);
                            report.RegBusinessObject("Calibration", "Calibration", repcaldata);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WELRORA.UtilsManaged.Utils.HandleException(e, false);
            }
        }

        private void LoadCalibrationReport(Window parent, IApplicationDirectories applicationDirectories, IReportNameProvider reportNameProvider)
        {           
            // Passes the report directory, the name from reportNameProvider and
            // defaultCalibrationReportName together to the loader, along with the parent window.
            UtilsStimulsoftReports.LoadStimulSoftReport(parent, this.report, applicationDirectories.ReportDir, reportNameProvider.CalibrationReportName, defaultCalibrationReportName);
        }

        private void FillTester(ITester tester, CultureInfo culture)
        {
            // testerdata is rebuilt from scratch on every call; a null tester leaves it null, and
            // that null is what gets registered as TesterData.
            this.testerdata = null;

            if (tester != null)
            {
                this.testerdata = new ReportTesterData();
                this.testerdata.TesterName = tester.Name;
                this.testerdata.TesterSerialNr = tester.SerialNumber;

                // Accuracy is a fixed figure chosen only by ADC resolution: for example 20 or 22
                // bits give 0.25, while 24 bits or more give 0.075.
                if (tester.AccuracyInBits < 24)
                {
                    this.testerdata.TesterAccuracy = 0.25;
                }
                else
                {
                    this.testerdata.TesterAccuracy = 0.075; // all other accuracies are equal for 24-bit (0.075) and 26-bit (0.075)
                }
                
                IMeasurementUnit measUnit = tester.MeasurementUnit;
                if (measUnit != null)
                {
                    // The unit name and the sensor type columns show the runtime class name of the
                    // object, not a model name read from the device.
                    this.testerdata.MeasurementUnitName = measUnit.GetType().Name;
                    this.testerdata.MeasurementUnitSerialNr = measUnit.SerialNumber;
                }

                ISensorAssembly assembly = tester.CurrentlyActiveSensorAssembly;
                if (assembly != null)
                {
                    this.testerdata.SensorName = assembly.Name;
                    this.testerdata.SensorSerialNr = assembly.Sensor.SerialNumber;

                    ISensor sensor = assembly.Sensor;
                    if (sensor != null)
                    {
                        this.testerdata.SensorType = sensor.GetType().Name;
                    }
                }
            }
        }

        /// <summary>
        /// Creates one CalibrationReferenceStatistics per distinct setpointvalue, seeded with the
        /// setpoint, the mean of compvalue times unitfactor at that setpoint and the sensor range.
        /// Example: setpoints 10, 10, 20 with compvalues 9.9, 10.1, 20 give two entries, (10, 10.0)
        /// and (20, 20.0). The entries hold no measurements yet; FillMeasurements adds them later
        /// and finds each entry by the same exact double comparison, so setpoints differing only in
        /// the last bit form separate groups. An empty input gives an empty list.
        /// </summary>
        private List<CalibrationReferenceStatistics> GetReferenceStatistics(List<CalibrationMeasurement> measurements, double unitfactor, double sensorrange)
        {
            List<CalibrationReferenceStatistics> list = new List<CalibrationReferenceStatistics>();

            double[] setpoints = measurements.Select(meas => meas.setpointvalue).Distinct().ToArray();

            for (int i = 0; i < setpoints.Length; i++)
            {
                double setpointval = setpoints[i];
                // Average cannot meet an empty sequence here because each setpoint was taken from
                // at least one measurement.
                double avgval = measurements.Where(meas => meas.setpointvalue == setpointval).Select(meas => (meas.compvalue * unitfactor)).Average();

                list.Add(new CalibrationReferenceStatistics(setpointval, avgval, sensorrange));
            }

            return list;
        }

        /// <summary>
        /// Builds the row lists, the four reference lists and the header values in repcaldata. Rows
        /// are produced only when measurements is non-empty; otherwise the row lists stay null and
        /// the reference lists keep whatever they held. For each measurement the raw ADC is
        /// converted to force with the current calibration and, when previous is set, with the
        /// previous one, and the differences to the compensated weight feed a sample standard
        /// deviation per list.
        /// </summary>
        private void FillMeasurements<T>(CalibrationMeasurements calibrationmeasurements,
                                double forcerange,
                                ICalibrationData caldata,
                                ITemperatureCalibrationData temdata,
                                CultureInfo culture,
                                IList<T> measurements,
                                bool previous) where T : CalibrationMeasurement
        {
            if (this.repcaldata == null)
            {
                this.repcaldata = new ReportCalData();
            }

            this.listmeasdata = null;
            this.listmeasprev = null;

            // Previous calibration and temperature data are parsed from bytes stored with the
            // measurements. When parsing gives null the current data is used in its place, so
            // without stored previous data the previous rows are computed with the current
            // calibration.
            ICalibrationData prevcaldata = BaseCalibrationData.CalibrationDataFromByteArray(calibrationmeasurements.PreviousCalibrationData);
            prevcaldata = prevcaldata ?? caldata; //use current calibration if previous data is not available

            ITemperatureCalibrationData prevtemdata = TemperatureCalibrationData.TemperatureCalibrationDataFromByteArray(calibrationmeasurements.PreviousTemperatureCalibrationData);
            prevtemdata = prevtemdata ?? temdata; //use current calibration if previous data is not available

            if (calibrationmeasurements != null)
            {
                IMethod method = calibrationmeasurements.calibrationmethod;

                // unitfactor stays 1, so weight equals compvalue throughout this method.
                double unitfactor = 1;

                this.repcaldata.forcerange = forcerange;
                // Formatted once here; the raw forcerange also divides the 3-sigma values further
                // down to give percentages of full scale.
                this.repcaldata.formforcerange = this.FormattedCalculatedForce(forcerange, culture);

                if (measurements != null && measurements.Count > 0)
                {
                    // Largest reference weight across all measurements; Max is safe because the
                    // list is known to be non-empty.
                    this.repcaldata.currmaxweight = measurements.Max(w => (w.compvalue * unitfactor));
                    this.repcaldata.currcalcmaxweight = this.CalculatedForce(this.repcaldata.currmaxweight, culture);
                    this.repcaldata.currformmaxweight = this.FormattedCalculatedForce(this.repcaldata.currmaxweight, culture);
                    this.repcaldata.currmethodsettings = method?.ToString();
                    this.repcaldata.currmethodsettings = this.repcaldata.currmethodsettings?.Replace(" ", "\u00A0").Replace(Environment.NewLine, "; ").Replace("\u00A0\u00A0", ""); //no break tags may not be inside the string.

                    this.repcaldata.currcaldatetime = caldata.LastCalibrationTime;
                    this.repcaldata.currduedatetime = caldata.DueCalibrationTime;
                    this.repcaldata.currcalmethod = calibrationmeasurements.calibrationtype.ToString();

                    this.repcaldata.currcalibrationcertificatenr = calibrationmeasurements.calibrationcertificatenumber;
                    this.repcaldata.currcalibrationengineer = calibrationmeasurements.calibrationengineer;
                    this.repcaldata.currcustomerdata = calibrationmeasurements.customerdata;
                    this.repcaldata.currenvironmentalsettings = calibrationmeasurements.environmentalsettings;
                    this.repcaldata.currsoftwareversion = calibrationmeasurements.softwareversion;
                    
                    // The multisegment flag is shown as the text Yes or No.
                    if (calibrationmeasurements.multisegment)
                    {
                        this.repcaldata.currcaltype = "Yes";
                    }
                    else
                    {
                        this.repcaldata.currcaltype = "No";
                    }

                    this.listmeasdata = new List<ReportCalMeasData>();

                    // All four reference lists are built from the same measurements, so they share
                    // the same setpoint groups; they differ only in what AddMeasurement receives
                    // in the loop below.
                    this.CurrCalibrationReferenceStatistics = this.GetReferenceStatistics(measurements.ToList<CalibrationMeasurement>(), unitfactor, forcerange);

                    this.CurrComparerReferenceStatistics = this.GetReferenceStatistics(measurements.ToList<CalibrationMeasurement>(), unitfactor, forcerange);

                    // These prev header fields come from the same calibrationmeasurements as the
                    // current ones; only the calibration and due times below are taken from
                    // prevcaldata.
                    this.repcaldata.prevmaxweight = measurements.Max(w => (w.compvalue * unitfactor));
                    this.repcaldata.prevcalcmaxweight = this.CalculatedForce(this.repcaldata.currmaxweight, culture);
                    this.repcaldata.prevformmaxweight = this.FormattedCalculatedForce(this.repcaldata.currmaxweight, culture);

                    this.repcaldata.prevcaldatetime = prevcaldata.LastCalibrationTime;
                    this.repcaldata.prevduedatetime = prevcaldata.DueCalibrationTime;
                    this.repcaldata.prevcalmethod = calibrationmeasurements.calibrationtype.ToString();

                    this.repcaldata.prevcalibrationcertificatenr = calibrationmeasurements.calibrationcertificatenumber;
                    this.repcaldata.prevcalibrationengineer = calibrationmeasurements.calibrationengineer;
                    this.repcaldata.prevcustomerdata = calibrationmeasurements.customerdata;
                    this.repcaldata.prevenvironmentalsettings = calibrationmeasurements.environmentalsettings;
                    this.repcaldata.prevsoftwareversion = calibrationmeasurements.softwareversion;

                    // Created whether or not previous is set, so listmeasprev is an empty list
                    // rather than null when previous is false, and its sigma block further down is
                    // then skipped.
                    this.listmeasprev = new List<ReportCalMeasData>();

                    this.PrevCalibrationReferenceStatistics = this.GetReferenceStatistics(measurements.ToList<CalibrationMeasurement>(), unitfactor, forcerange);

                    this.PrevComparerReferenceStatistics = this.GetReferenceStatistics(measurements.ToList<CalibrationMeasurement>(), unitfactor, forcerange);

                    // One current row per measurement, plus one previous row when previous is
                    // true; both are built from the same raw values.
                    foreach (T calmeas in measurements)
                    {
                        ReportCalMeasData mdata = new ReportCalMeasData();

                        mdata.weightset = calmeas.weightset;
                        mdata.liftnr = calmeas.liftnr;

                        double weight = calmeas.compvalue * unitfactor;
                        mdata.weight = weight;
                        mdata.usedweight = calmeas.setpoint;

                        mdata.compensation = calmeas.compensation;
                        // Compensation is shown through the jig-factor formatter.
                        mdata.formcompensation = this.FormattedCompensation(calmeas.compensation, culture);

                        mdata.calcweight = this.CalculatedForce(weight, culture);
                        mdata.calcusedweight = this.CalculatedForce(calmeas.setpoint, culture);

                        mdata.formweight = this.FormattedCalculatedForce(weight, culture);
                        mdata.formusedweight = this.FormattedCalculatedForce(calmeas.setpoint, culture);

                        mdata.calccompweight = this.CalculatedForce(weight, culture);
                        mdata.formcompweight = this.FormattedCalculatedForce(weight, culture);

                        // Setpoint and weight unit are filled only for calibration methods; for
                        // any other method calcsetpoint, formsetpoint and weightunit keep their
                        // defaults. Force-gauge methods treat the setpoint as a percentage, other
                        // calibration methods as a force.
                        if (method is IMethodCalibration)
                        {
                            IMethodCalibration methodcal = (IMethodCalibration)method;

                            mdata.calcsetpoint = this.CalculatedSetpoint(calmeas.setpointvalue, culture, methodcal);
                            mdata.formsetpoint = this.FormattedCalculatedSetpoint(calmeas.setpointvalue, culture, methodcal);

                            if (methodcal is IMethodForceGaugeCalibration)
                            {
                                mdata.weightunit = UnitPercentagePreset.Unit;
                            }
                            else
                            {
                                mdata.weightunit = UnitMassPreset.Unit;
                            }
                        }
                        mdata.ADC = calmeas.ADC;
                        // The ADC formatter created here is reused for the previous row of the
                        // same measurement.
                        FormatterADCToUserPreference formatterADCToUserPreference = new FormatterADCToUserPreference();
                        mdata.formADC = formatterADCToUserPreference.Convert(calmeas.ADC, typeof(string), null, culture).ToString();

                        // With temperature data the raw ADC is first corrected using
                        // temperatureADC and then passed through the force calibration; without it
                        // only the force calibration is applied.
                        if (temdata != null)
                        {
                            mdata.force = caldata.ApplyCalibration(temdata.ApplyCalibration(calmeas.ADC, calmeas.temperatureADC));
                        }
                        else
                        {
                            mdata.force = caldata.ApplyCalibration(calmeas.ADC);
                        }
                        mdata.calcforce = this.CalculatedForce(mdata.force, culture);
                        mdata.formforce = this.FormattedCalculatedForce(mdata.force, culture);

                        // difference is force minus compensated weight; for example a force of
                        // 100.5, a weight of 100 and a compensation of 1.0 give 0.5.
                        // calcdifference instead subtracts the values already converted to the
                        // user's unit.
                        mdata.difference = mdata.force - (mdata.weight * mdata.compensation);
                        mdata.calcdifference = mdata.calcforce - mdata.calccompweight;
                        mdata.formdifference = this.FormattedCalculatedForce(mdata.difference, culture);

                        mdata.temp = calmeas.temperature;
                        mdata.calctemp = this.CalculatedTemperature(mdata.temp, culture);
                        mdata.formtemp = this.FormattedCalculatedTemperature(mdata.temp, culture);

                        this.listmeasdata.Add(mdata);

                        // Each row is added to the reference entry with the same setpoint: the
                        // calibration entry gets the computed force against the weight, the
                        // comparer entry gets the weight against itself. The method's SPCWarnings,
                        // or null when there is no method, go with every measurement.
                        CalibrationReferenceStatistics curcalref = this.CurrCalibrationReferenceStatistics?.Find(c => c.Setpoint == calmeas.setpointvalue);
                        curcalref?.AddMeasurement(mdata.force, weight, method?.SPCWarnings);

                        CalibrationReferenceStatistics curcomref = this.CurrComparerReferenceStatistics?.Find(c => c.Setpoint == calmeas.setpointvalue);
                        curcomref?.AddMeasurement(weight, weight, method?.SPCWarnings);

                        if (previous)
                        {
                            // Mirrors the current row field by field; only force and the values
                            // derived from it are computed with prevcaldata and prevtemdata.
                            ReportCalMeasData prevmdata = new ReportCalMeasData();

                            prevmdata.weightset = calmeas.weightset;
                            prevmdata.liftnr = calmeas.liftnr;

                            prevmdata.weight = weight;
                            prevmdata.usedweight = calmeas.setpoint;

                            prevmdata.compensation = calmeas.compensation;
                            prevmdata.formcompensation = this.FormattedCompensation(calmeas.compensation, culture);


                            prevmdata.calcweight = this.CalculatedForce(weight, culture);
                            prevmdata.calcusedweight = this.CalculatedForce(calmeas.setpoint, culture);

                            prevmdata.formweight = this.FormattedCalculatedForce(weight, culture);
                            prevmdata.formusedweight = this.FormattedCalculatedForce(calmeas.setpoint, culture);

                            prevmdata.calccompweight = this.CalculatedForce(weight, culture);
                            prevmdata.formcompweight = this.FormattedCalculatedForce(weight, culture);

                            if (method is IMethodCalibration)
                            {
                                IMethodCalibration methodcal = (IMethodCalibration)method;

                                prevmdata.calcsetpoint = this.CalculatedSetpoint(calmeas.setpointvalue, culture, methodcal);
                                prevmdata.formsetpoint = this.FormattedCalculatedSetpoint(calmeas.setpointvalue, culture, methodcal);

                                if (methodcal is IMethodForceGaugeCalibration)
                                {
                                    prevmdata.weightunit = UnitPercentagePreset.Unit;
                                }
                                else
                                {
                                    prevmdata.weightunit = UnitMassPreset.Unit;
                                }
                            }
                            prevmdata.ADC = calmeas.ADC;
                            prevmdata.formADC = formatterADCToUserPreference.Convert(calmeas.ADC, typeof(string), null, culture).ToString();

                            // The branch is chosen by whether current temperature data exists;
                            // prevtemdata cannot be null on the first path because it falls back
                            // to temdata.
                            if (temdata != null)
                            {
                                prevmdata.force = prevcaldata.ApplyCalibration(prevtemdata.ApplyCalibration(calmeas.ADC, calmeas.temperatureADC));
                            }
                            else
                            {
                                prevmdata.force = prevcaldata.ApplyCalibration(calmeas.ADC);
                            }
                            prevmdata.calcforce = this.CalculatedForce(prevmdata.force, culture);
                            prevmdata.formforce = this.FormattedCalculatedForce(prevmdata.force, culture);

                            prevmdata.difference =  prevmdata.force - (prevmdata.weight * prevmdata.compensation);
                            prevmdata.calcdifference = prevmdata.calcforce - prevmdata.calccompweight;
                            prevmdata.formdifference = this.FormattedCalculatedForce(prevmdata.difference, culture);

                            prevmdata.temp = calmeas.temperature;
                            prevmdata.calctemp = this.CalculatedTemperature(prevmdata.temp, culture);
                            prevmdata.formtemp = this.FormattedCalculatedTemperature(prevmdata.temp, culture);

                            this.listmeasprev.Add(prevmdata);

                            // The previous reference entries receive measurements only on this
                            // path, so with previous false they stay without measurements.
                            CalibrationReferenceStatistics prevcalref = this.PrevCalibrationReferenceStatistics?.Find(c => c.Setpoint == calmeas.setpointvalue);
                            prevcalref?.AddMeasurement(prevmdata.force, weight, method?.SPCWarnings);

                            CalibrationReferenceStatistics prevcomref = this.PrevComparerReferenceStatistics?.Find(c => c.Setpoint == calmeas.setpointvalue);
                            prevcomref?.AddMeasurement(weight, weight, method?.SPCWarnings);
                        }
                    }

                    // Sample standard deviation of the differences, computed as sqrt((n·Σx² −
                    // (Σx)²) / (n·(n − 1))), which needs at least two rows. Example: differences
                    // 1, 2 and 3 give n = 3, Σx² = 14 and Σx = 6, so (42 − 36) / 6 = 1 and sigma
                    // is 1; three sigma is 3, which with a force range of 100 is 3 % of full
                    // scale. With fewer than two rows these header fields keep their earlier
                    // values.
                    int mlistc = this.listmeasdata.Count();
                    if (mlistc > 1)
                    {
                        double msumsqr = this.listmeasdata.Sum(m => m.difference * m.difference);
                        double msum = this.listmeasdata.Sum(m => m.difference);
                        double msigma = ((mlistc * msumsqr) - (msum * msum));
                        this.repcaldata.curdifferencessigma = Math.Sqrt((msigma / (mlistc * (mlistc - 1))));
                        this.repcaldata.curdifferencessigmax3 = 3 * this.repcaldata.curdifferencessigma;
                        this.repcaldata.curcalcdifferencessigma = this.CalculatedForce(this.repcaldata.curdifferencessigma, culture);
                        this.repcaldata.curformdifferencessigma = this.FormattedCalculatedForce(this.repcaldata.curdifferencessigma, culture);

                        this.repcaldata.curcalcdifferencessigmax3 = this.CalculatedForce(this.repcaldata.curdifferencessigmax3, culture);
                        this.repcaldata.curformdifferencessigmax3 = this.FormattedCalculatedForce(this.repcaldata.curdifferencessigmax3, culture);
                        // These are doubles, so a force range of zero gives infinity or NaN here
                        // rather than an exception.
                        this.repcaldata.curdifferencessigmax3percfr = this.repcaldata.curdifferencessigmax3 / this.repcaldata.forcerange * 100.0;
                        this.repcaldata.curformdifferencessigmax3percfr = this.FormattedPercentage(this.repcaldata.curdifferencessigmax3percfr, culture);
                    }

                    // The same calculation applied to the previous rows, filling the pre* fields.
                    mlistc = this.listmeasprev.Count();
                    if (mlistc > 1)
                    {
                        double msumsqr = this.listmeasprev.Sum(m => m.difference * m.difference);
                        double msum = this.listmeasprev.Sum(m => m.difference);
                        double msigma = ((mlistc * msumsqr) - (msum * msum));
                        this.repcaldata.predifferencessigma = Math.Sqrt((msigma / (mlistc * (mlistc - 1))));
                        this.repcaldata.predifferencessigmax3 = 3 * this.repcaldata.predifferencessigma;
                        this.repcaldata.precalcdifferencessigma = this.CalculatedForce(this.repcaldata.predifferencessigma, culture);
                        this.repcaldata.preformdifferencessigma = this.FormattedCalculatedForce(this.repcaldata.predifferencessigma, culture);

                        this.repcaldata.precalcdifferencessigmax3 = this.CalculatedForce(this.repcaldata.predifferencessigmax3, culture);
                        this.repcaldata.preformdifferencessigmax3 = this.FormattedCalculatedForce(this.repcaldata.predifferencessigmax3, culture);
                        this.repcaldata.predifferencessigmax3percfr = this.repcaldata.predifferencessigmax3 / this.repcaldata.forcerange * 100.0;
                        this.repcaldata.preformdifferencessigmax3percfr = this.FormattedPercentage(this.repcaldata.predifferencessigmax3percfr, culture);
                    }
                }
            }
        }

        /// <summary>
        /// Turns each non-null reference list into a list of report rows and, for the previous and
        /// current calibration lists, writes a verdict comparing a 3-sigma figure with target.
        /// Nothing happens when method is null. The verdict text starts empty and stays empty when
        /// no figure is available or formatting throws; such exceptions are handled locally and do
        /// not stop the remaining lists.
        /// </summary>
        private void FillCalibrationStatistics(IMethod method, CultureInfo culture, double target)
        {
            if (method != null)
            {
                if (this.PrevCalibrationReferenceStatistics != null)
                {
                    // The verdict below reads bias3sigmapercfr only after SetCalibrationStatistics
                    // has called CalculateStatistics on each entry and set NaN values there to 0,
                    // so this loop must stay ahead of it.
                    this.prevcalstats = new List<ReportCalStatistics>();
                    foreach (CalibrationReferenceStatistics calreference in this.PrevCalibrationReferenceStatistics)
                    {
                        ReportCalStatistics stat = this.SetCalibrationStatistics(calreference, method, culture);
                        this.prevcalstats.Add(stat);
                    }

                    this.repcaldata.prevcalibrationOK = "";
                    try
                    {
                        string targetperc = this.FormattedPercentage(target, culture);
                        
                        // Force-gauge methods are judged by the 3-sigma difference as a percentage
                        // of force range from FillMeasurements; other methods by the largest
                        // bias3sigmapercfr over all setpoints. A value equal to the target counts
                        // as OK; for example 0.05 against a target of 0.1 gives the OK text.
                        if (method is IMethodForceGaugeCalibration)
                        {
                            string biasperc = this.FormattedPercentage(this.repcaldata.predifferencessigmax3percfr, culture);
                            if (this.repcaldata.predifferencessigmax3percfr <= target)
                            {
                                this.repcaldata.prevcalibrationOK = "Calibration OK, max. |b|+3s (max weight) of " + biasperc + " % is below the target of " + targetperc + " %.";
                            }
                            else
                            {
                                this.repcaldata.prevcalibrationOK = "Calibration failed, max. |b|+3s (max weight) of " + biasperc + " % is above the target of " + targetperc + " %.";
                            }
                        }
                        else
                        {
                            // Max over nullable doubles skips nulls and gives null for an empty
                            // list or when all values are null; no verdict is written then.
                            double? maxbias = this.PrevCalibrationReferenceStatistics.Max(m => m.ReferenceStatistics.bias3sigmapercfr);
                            if (maxbias != null)
                            {
                                double maxbiasval = (double)maxbias;
                                string maxbiasperc = this.FormattedPercentage(maxbiasval, culture);

                                if (maxbiasval <= target)
                                {
                                    this.repcaldata.prevcalibrationOK = "Calibration OK, max. |b|+3s (max weight) of " + maxbiasperc + " % is below the target of " + targetperc + " %.";
                                }
                                else
                                {
                                    this.repcaldata.prevcalibrationOK = "Calibration failed, max. |b|+3s (max weight) of " + maxbiasperc + " % is above the target of " + targetperc + " %.";
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        WELRORA.UtilsManaged.Utils.HandleException(e, false);
                    }
                }

                // The comparer lists get summary rows but no verdict.
                if (this.CurrComparerReferenceStatistics != null)
                {
                    this.currcomstats = new List<ReportCalStatistics>();
                    foreach (CalibrationReferenceStatistics calreference in this.CurrComparerReferenceStatistics)
                    {
                        ReportCalStatistics stat = this.SetCalibrationStatistics(calreference, method, culture);
                        this.currcomstats.Add(stat);
                    }
                }

                if (this.PrevComparerReferenceStatistics != null)
                {
                    this.prevcomstats = new List<ReportCalStatistics>();
                    foreach (CalibrationReferenceStatistics calreference in this.PrevComparerReferenceStatistics)
                    {
                        ReportCalStatistics stat = this.SetCalibrationStatistics(calreference, method, culture);
                        this.prevcomstats.Add(stat);
                    }
                }

                // Same steps as the previous-calibration block, using the current reference list
                // and the cur* sigma values.
                if (this.CurrCalibrationReferenceStatistics != null)
                {
                    this.currcalstats = new List<ReportCalStatistics>();
                    foreach (CalibrationReferenceStatistics calreference in this.CurrCalibrationReferenceStatistics)
                    {
                        ReportCalStatistics stat = this.SetCalibrationStatistics(calreference, method, culture);
                        this.currcalstats.Add(stat);
                    }

                    this.repcaldata.currcalibrationOK = "";
                    try
                    {
                        string targetperc = this.FormattedPercentage(target, culture);

                        if (method is IMethodForceGaugeCalibration)
                        {
                            string biasperc = this.FormattedPercentage(this.repcaldata.curdifferencessigmax3percfr, culture);

                            if (this.repcaldata.curdifferencessigmax3percfr <= target)
                            {
                                this.repcaldata.currcalibrationOK = "Calibration OK, max. |b|+3s (max weight) of " + biasperc + " % is below the target of " + targetperc + " %.";
                            }
                            else
                            {
                                this.repcaldata.currcalibrationOK = "Calibration failed, max. |b|+3s (max weight) of " + biasperc + " % is above the target of " + targetperc + " %.";
                            }
                        }
                        else
                        {
                            double? maxbias = this.CurrCalibrationReferenceStatistics.Max(m => m.ReferenceStatistics.bias3sigmapercfr);
                            if (maxbias != null)
                            {
                                double maxbiasval = (double)maxbias;
                                string maxbiasperc = this.FormattedPercentage(maxbiasval, culture);

                                if (maxbiasval <= target)
                                {
                                    this.repcaldata.currcalibrationOK = "Calibration OK, max. |b|+3s (max weight) of " + maxbiasperc + " % is below the target of " + targetperc + " %.";
                                }
                                else
                                {
                                    this.repcaldata.currcalibrationOK = "Calibration failed, max. |b|+3s (max weight) of " + maxbiasperc + " % is above the target of " + targetperc + " %.";
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        WELRORA.UtilsManaged.Utils.HandleException(e, false);
                    }
                }
            }
        }

        /// <summary>
        /// Maps one reference entry to a report row after calling CalculateStatistics on its
        /// ReferenceStatistics. The reference weight is shown as force for force-gauge methods and
        /// as mass in the user's unit otherwise, while min, average, max, range, standard deviation
        /// and bias are always shown as force. Nullable figures are skipped when null, and NaN ones
        /// are reset to 0 on the entry's ReferenceStatistics first.
        /// </summary>
        private ReportCalStatistics SetCalibrationStatistics(CalibrationReferenceStatistics calreference, IMethod method, CultureInfo culture)
        {
            ReportCalStatistics calstats = new ReportCalStatistics();

            calreference.ReferenceStatistics.CalculateStatistics();

            calstats.weight = calreference.ReferenceValue;

            // The weight and compensated-weight columns receive the same value in both branches;
            // the compensation field of the row is not set here.
            if (method != null && method is IMethodForceGaugeCalibration)
            { 
                calstats.calcweightforce = this.CalculatedForce(calstats.weight, culture);
                calstats.formweight = this.FormattedCalculatedForce(calstats.weight, culture);

                calstats.calccompweightforce = this.CalculatedForce(calstats.weight, culture);
                calstats.formcompweightforce = this.FormattedCalculatedForce(calstats.weight, culture);

                calstats.weightunit = UnitForcePreset.Unit;
            }
            else
            {
                calstats.calcweightforce = this.CalculatedMassFromForce(calstats.weight, culture);
                calstats.formweight = this.FormattedMassFromForce(calstats.weight, culture);

                calstats.calccompweightforce = this.CalculatedMassFromForce(calstats.weight, culture);
                calstats.formcompweightforce = this.FormattedMassFromForce(calstats.weight, culture);

                calstats.weightunit = UnitMassPreset.Unit;
            }

            SpcAwareStatistics stats = calreference.ReferenceStatistics;

            calstats.calcmin = this.CalculatedForce(stats.Min, culture);
            calstats.formmin = this.FormattedCalculatedForce(stats.Min, culture);

            calstats.calcavg = this.CalculatedForce(stats.Avg, culture);
            calstats.formavg = this.FormattedCalculatedForce(stats.Avg, culture);

            calstats.calcmax = this.CalculatedForce(stats.Max, culture);
            calstats.formmax = this.FormattedCalculatedForce(stats.Max, culture);

            calstats.calcrng = this.CalculatedForce(stats.Range, culture);
            calstats.formrng = this.FormattedCalculatedForce(stats.Range, culture);

            // A NaN standard deviation is reset to 0 on the entry's ReferenceStatistics before it
            // is converted and formatted.
            if (stats.StandardDev != null)
            {
                if (Double.IsNaN((double)stats.StandardDev.Value))
                {
                    calreference.ReferenceStatistics.StandardDev = 0;
                }
                calstats.calcsdv = this.CalculatedForce((double)stats.StandardDev.Value, culture);
                calstats.formsdv = this.FormattedCalculatedForce((double)stats.StandardDev.Value, culture);
            }
            calstats.calcbias = this.CalculatedForce(stats.bias, culture);
            calstats.formbias = this.FormattedCalculatedForce(stats.bias, culture);

            if (stats.bias3sigma != null)
            {
                if (Double.IsNaN((double)stats.bias3sigma.Value))
                {
                    calreference.ReferenceStatistics.bias3sigma = 0;
                }
                calstats.calcbias3sigma = this.CalculatedForce((double)stats.bias3sigma.Value, culture);
                calstats.formbias3sigma = this.FormattedCalculatedForce((double)stats.bias3sigma.Value, culture);
            }

            if (calreference.ReferenceStatistics.bias3sigmaperc != null)
            {
                if (Double.IsNaN((double)stats.bias3sigmaperc.Value))
                {
                    stats.bias3sigmaperc = 0;
                }
                calstats.bias3sigmaperc = stats.bias3sigmaperc;
                calstats.formbias3sigmaperc = this.FormattedPercentage((double)stats.bias3sigmaperc.Value, culture);
            }

            if (stats.bias3sigmapercfr != null)
            {
                if (Double.IsNaN((double)stats.bias3sigmapercfr.Value))
                {
                    calreference.ReferenceStatistics.bias3sigmapercfr = 0;
                }
                calstats.bias3sigmapercfr = stats.bias3sigmapercfr;
                calstats.formbias3sigmapercfr = this.FormattedPercentage((double)stats.bias3sigmapercfr.Value, culture);
            }
            // forceunit is set for every row, whatever the method.
            calstats.forceunit = UnitForcePreset.Unit;

            return calstats;
        }

        /// <summary>
        /// Two steps: force is converted to mass, then that mass to the user's preferred mass unit.
        /// If either converter returns anything but a boxed double the result is 0, so a 0 in the
        /// report can also mean a failed conversion.
        /// </summary>
        private double CalculatedMassFromForce(double force, CultureInfo culture)
        {
            CalculateFromForcetoMassToUserPreference forcetomassconvertor = new CalculateFromForcetoMassToUserPreference();
            object m = forcetomassconvertor.Convert(force, typeof(double), null, culture);

            if (m != null && m.GetType() == typeof(double))
            {
                CalculateMassToUserPreference masscalc = new CalculateMassToUserPreference();
                object mass = masscalc.Convert((double)m, typeof(double), null, culture);

                if (mass != null && mass.GetType() == typeof(double))
                {
                    return (double)mass;
                }
            }
            return 0;
        }

        /// <summary>
        /// Four decimals with group separators in the given culture; for example 1234.5 gives
        /// 1,234.5000 with the invariant culture. The verdict texts add the " %" themselves.
        /// </summary>
        private string FormattedPercentage(double percentage, CultureInfo culture)
        {
            return string.Format(culture, "{0:n4}", percentage);
        }

        /// <summary>
        /// Same force-to-mass step as CalculatedMassFromForce, then formatted in the user's mass
        /// unit; gives an empty string when the first conversion does not yield a double.
        /// </summary>
        private string FormattedMassFromForce(double force, CultureInfo culture)
        {
            CalculateFromForcetoMassToUserPreference forcetomassconvertor = new CalculateFromForcetoMassToUserPreference();
            object m = forcetomassconvertor.Convert(force, typeof(double), null, culture);

            if (m != null && m.GetType() == typeof(double))
            {
                FormatterMassToUserPreference massform = new FormatterMassToUserPreference();
                object mass = massform.Convert((double)m, typeof(string), null, culture);

                return mass.ToString();
            }
            return "";
        }

        /// <summary>
        /// Converts a force to the user's preferred force unit; gives 0 when the converter returns
        /// no double.
        /// </summary>
        private double CalculatedForce(double force, CultureInfo culture)
        {
            CalculateForceToUserPreference calc = new CalculateForceToUserPreference();
            object o = calc.Convert(force, typeof(double), null, culture);

            if (o != null && o.GetType() == typeof(double))
            {
                return (double)o;
            }
            return 0;
        }

        /// <summary>
        /// Force-gauge setpoints are percentages and come back unchanged; all other setpoints are
        /// treated as force and converted.
        /// </summary>
        private double CalculatedSetpoint(double setpoint, CultureInfo culture, IMethodCalibration calmethod)
        {
            if (calmethod is IMethodForceGaugeCalibration)
            {
                return setpoint;
            }

            return this.CalculatedForce(setpoint, culture);
        }

        /// <summary>
        /// Same split as CalculatedSetpoint; the percentage branch gives null when the formatter
        /// returns null.
        /// </summary>
        private string FormattedCalculatedSetpoint(double setpoint, CultureInfo culture, IMethodCalibration calmethod)
        {
            if (calmethod is IMethodForceGaugeCalibration)
            {
                FormatterPercentageToUserPreference formatterPercentageToUserPreference = new FormatterPercentageToUserPreference();
                return formatterPercentageToUserPreference.Convert(setpoint, typeof(string), null, culture)?.ToString();
            }

            return this.FormattedCalculatedForce(setpoint, culture);
        }

        private string FormattedCalculatedForce(double force, CultureInfo culture)
        {
            // Used for almost every force text in the report; the converter result's ToString is
            // taken directly.
            AccurateFormatterForceToUserPreference form = new AccurateFormatterForceToUserPreference();
            return form.Convert(force, typeof(string), null, culture).ToString();
        }

        private string FormattedCompensation(double comp, CultureInfo culture)
        {
            // Compensation values are shown through the jig-factor formatter with the given
            // culture.
            FormatterJigFactor jigform = new FormatterJigFactor();
            return jigform.Convert(comp, typeof(string), null, culture).ToString();
        }

        /// <summary>
        /// Converts to the user's temperature unit; gives 0 when the converter returns no double.
        /// </summary>
        private double CalculatedTemperature(double temp, CultureInfo culture)
        {
            CalculateTemperatureToUserPreference calc = new CalculateTemperatureToUserPreference();
            object o = calc.Convert(temp, typeof(double), null, culture);

            if (o != null && o.GetType() == typeof(double))
            {
                return (double)o;
            }
            return 0;
        }

        private string FormattedCalculatedTemperature(double temp, CultureInfo culture)
        {
            FormatterTemperatureToUserPreference form = new FormatterTemperatureToUserPreference();
            return form.Convert(temp, typeof(string), null, culture).ToString();
        }
        #region IDisposable Support
        /// <summary>
        /// Makes Dispose run its body at most once.
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// Disposes the report only when disposing is true; report is set to null in both cases,
        /// after which preview, edit and export receive null.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    this.report?.Dispose();
                }

                this.report = null;

                disposedValue = true;
            }
        }
        /// <summary>
        /// Public entry point that disposes the report through Dispose(true).
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }
        #endregion

        /// <summary>
        /// Template file name passed to the loader together with the name from reportNameProvider.
        /// </summary>
        private const string defaultCalibrationReportName = "ReportCalibration.mrt";

        /// <summary>
        /// Header business object registered as TesterData, filled by FillTester.
        /// </summary>
        class ReportTesterData
        {
            public string TesterName { get; set; }
            public string TesterSerialNr { get; set; }
            public string MeasurementUnitName { get; set; }
            public string MeasurementUnitSerialNr { get; set; }
            public string SensorName { get; set; }
            public string SensorSerialNr { get; set; }
            public string SensorType { get; set; }
            public double TesterAccuracy { get; set; }
        }

        /// <summary>
        /// Header business object registered as Calibration, with prev* and curr* groups and the
        /// difference-sigma figures; most figures come as a raw double, a calc value in the user's
        /// unit and a form text.
        /// </summary>
        class ReportCalData
        {
            public DateTime prevcaldatetime { get; set; }
            public DateTime prevduedatetime { get; set; }
            public string prevcalmethod { get; set; }
            public string prevcaltype { get; set; }

            public double prevmaxweight { get; set; }
            public double prevcalcmaxweight { get; set; }
            public string prevformmaxweight { get; set; }
            public string prevmethodsettings { get; set; }
            public string prevcalibrationOK { get; set; }

            public string prevsoftwareversion { get; set; }
            public string prevcalibrationengineer { get; set; }
            public string prevcustomerdata { get; set; }
            public string prevcalibrationcertificatenr { get; set; }
            public string prevenvironmentalsettings { get; set; }

            //This is the calibration that is calibrated now, the other calibration is being previewed
            public DateTime currcaldatetime { get; set; }
            public DateTime currduedatetime { get; set; }
            public string currcalmethod { get; set; }
            public string currcaltype { get; set; }

            public double currmaxweight { get; set; }
            public double currcalcmaxweight { get; set; }
            public string currformmaxweight { get; set; }
            public string currmethodsettings { get; set; }
            public string currcalibrationOK { get; set; }

            public string currsoftwareversion { get; set; }
            public string currcalibrationengineer { get; set; }
            public string currcustomerdata { get; set; }
            public string currcalibrationcertificatenr { get; set; }
            public string currenvironmentalsettings { get; set; }


            public double forcerange { get; set; }
            public double calcforcerange { get; set; }
            public string formforcerange { get; set; }

            public double predifferencessigma { get; set; }
            public double precalcdifferencessigma { get; set; }
            public string preformdifferencessigma { get; set; }

            public double predifferencessigmax3 { get; set; }
            public double precalcdifferencessigmax3 { get; set; }
            public string preformdifferencessigmax3 { get; set; }

            public double predifferencessigmax3percfr { get; set; }
            public double precalcdifferencessigmax3percfr { get; set; }
            public string preformdifferencessigmax3percfr { get; set; }

            public double curdifferencessigma { get; set; }
            public double curcalcdifferencessigma { get; set; }
            public string curformdifferencessigma { get; set; }

            public double curdifferencessigmax3 { get; set; }
            public double curcalcdifferencessigmax3 { get; set; }
            public string curformdifferencessigmax3 { get; set; }

            public double curdifferencessigmax3percfr { get; set; }
            public double curcalcdifferencessigmax3percfr { get; set; }
            public string curformdifferencessigmax3percfr { get; set; }
        }

        /// <summary>
        /// One row of ListMeasdata or ListMeasprev: weight is the reference weight, force the value
        /// given by the calibration, and difference is force minus weight times compensation.
        /// </summary>
        class ReportCalMeasData
        {
            public string weightset { get; set; }

            public double weight { get; set; }
            public double usedweight { get; set; }
            public double setpoint { get; set; }

            public double compensation { get; set; }
            public string formcompensation { get; set; }

            public double calcweight { get; set; }
            public double calcusedweight { get; set; }
            public double calccompweight { get; set; }
            public double calcsetpoint { get; set; }

            public string formweight { get; set; }
            public string formusedweight { get; set; }
            public string formcompweight { get; set; }
            public string formsetpoint { get; set; }

            public string weightunit { get; set; }

            public double ADC { get; set; }
            public string formADC { get; set; }

            public double force { get; set; }
            public double calcforce { get; set; }
            public string formforce { get; set; }

            public double difference { get; set; }
            public double calcdifference { get; set; }
            public string formdifference { get; set; }

            public int liftnr { get; set; }

            public double temp { get; set; }
            public double calctemp { get; set; }
            public string formtemp { get; set; }
        }

        /// <summary>
        /// One per-setpoint row of the four statistics data sources; each calc and form pair holds
        /// a value in the user's unit and its text.
        /// </summary>
        class ReportCalStatistics
        {
            public double weight { get; set; }
            public double compensation { get; set; }

            public double calcweightforce { get; set; }
            public string formweight { get; set; }

            public double calccompweightforce { get; set; }
            public string formcompweightforce { get; set; }

            public string weightunit { get; set; }

            public double? calcmin { get; set; }
            public string formmin { get; set; }

            public double? calcavg { get; set; }
            public string formavg { get; set; }

            public double? calcmax { get; set; }
            public string formmax { get; set; }

            public double? calcrng { get; set; }     //== Range
            public string formrng { get; set; }    //== Range

            public double? calcsdv { get; set; }     //== Stdev
            public string formsdv { get; set; }    //== Stdev


            public double? calcbias { get; set; }
            public string formbias { get; set; }

            public double? calcbias3sigma { get; set; }
            public string formbias3sigma { get; set; }

            public double? bias3sigmaperc { get; set; }
            public string formbias3sigmaperc { get; set; }

            public double? bias3sigmapercfr { get; set; }
            public string formbias3sigmapercfr { get; set; }

            public string forceunit { get; set; }

            //THESE ARE NOT USED!
            public string calltext { get; set; }
        }

        /// <summary>
        /// Registered as UnitData, holding the unit names taken from the global presets.
        /// </summary>
        class ReportUnitdata
        {
            public string massunit { get; set; }
            public string forceunit { get; set; }
            public string tempunit { get; set; }
        }

        /// <summary>
        /// Holds statistics for one named group, with integer counters tot, pass, fail and dis and
        /// each figure as a raw, calc and form variant.
        /// </summary>
        class PrintStatisticalData
        {
            public string unit { get; set; }
            public Object name { get; set; }
            public int tot { get; set; }
            public int pass { get; set; }
            public int fail { get; set; }
            public int dis { get; set; }

            public double? min { get; set; }
            public double? calcmin { get; set; }
            public string formmin { get; set; }

            public double? avg { get; set; }
            public double? calcavg { get; set; }
            public string formavg { get; set; }

            public double? med { get; set; }
            public double? calcmed { get; set; }
            public string formmed { get; set; }

            public double? max { get; set; }
            public double? calcmax { get; set; }
            public string formmax { get; set; }

            public double? rng { get; set; }     //== Range
            public double? calcrng { get; set; }     //== Range
            public string formrng { get; set; }    //== Range

            public double? sdv { get; set; }     //== Stdev
            public double? calcsdv { get; set; }     //== Stdev
            public string formsdv { get; set; }    //== Stdev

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
        /// Registered as Userdata; username is filled only when a user is passed to Initialize.
        /// </summary>
        class ReportUserdata
        {
            public string username { get; set; }
        }
    }
}
