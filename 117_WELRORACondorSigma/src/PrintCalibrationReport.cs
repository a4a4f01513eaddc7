using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Globalization;

using Stimulsoft.Report;
using Stimulsoft.Report.Export;

using WELRORA.SPCDatabase;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Statistics;
using WELRORA.Wpf.ControlLibrary;
using Stimulsoft.Report.Components;

using System.Security.Permissions;
using System.Security;
namespace WELRORA.CondorSigma
{
    public class PrintCalibrationReport
    {
        /// <summary>
        /// This carries the tester, measurement unit and sensor identity for the report header.
        /// </summary>
        private class ReportTesterData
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

        private List<ReportCalMeasData> listmeasdata;
        private List<ReportCalMeasData> listmeasprev;
        private List<ReportCalStatistics> prevcalstats;
        private List<ReportCalStatistics> currcalstats;
        private StiReport report = new StiReport();
        private double maxsensorweight;
        List<CalibrationReferenceStatistics> CurrCalibrationReferenceStatistics = null;
        List<CalibrationReferenceStatistics> PrevCalibrationReferenceStatistics = null;

        private ReportTesterData testerdata;

        private ReportCalData repcaldata;

        private MachineParameters machineParameters;

        private const string defaultCalibrationReportName = "ReportCalibration.mrt";


        /// <summary>
        /// This holds the previous and current calibration side by side for one report page. The
        /// prev fields stay at their defaults when no earlier calibration is compared.
        /// </summary>
        private class ReportCalData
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

        }

        /// <summary>
        /// This is one row per calibration measurement. calc fields are numbers in the user's
        /// units, and form fields are the same values as culture-formatted text.
        /// </summary>
        private class ReportCalMeasData
        {
            public string weightset { get; set; }
            public double weight { get; set; }
            public double compensation { get; set; }
            public string formcompensation { get; set; }
            public double calcweight { get; set; }
            public double calccompweight { get; set; }
            public string formweight { get; set; }
            public string formcompweight { get; set; }
            public string weightunit { get; set; }

            public double ADC { get; set; }
            public string formADC { get; set; }

            public double force { get; set; }
            public double calcforce { get; set; }
            public string formforce { get; set; }

            public int liftnr { get; set; }

            public double temp { get; set; }
            public double calctemp { get; set; }
            public string formtemp { get; set; }
        }

        /// <summary>
        /// These are the statistics for one reference load. bias3sigmapercfr is the figure that
        /// decides pass or fail.
        /// </summary>
        private class ReportCalStatistics
        {
            public double weight { get; set; }
            public double compensation { get; set; }
            public double calcweightforce { get; set; }
            public string formweight { get; set; }
            public double calccompweightforce { get; set; }
            public string formcompweightforce { get; set; }

            public string weightunit { get; set; }
            //statistics
            public double? calcmin { get; set; }
            public string formmin { get; set; }
            public double? calcavg { get; set; }
            public string formavg { get; set; }
            public double? calcmax { get; set; }
            public string formmax { get; set; }
            public double? calcrng { get; set; }
            public string formrng { get; set; }
            public double? calcsdv { get; set; }
            public string formsdv { get; set; }
            public double? calcbias { get; set; }
            public string formbias { get; set; }
            public double? calcbias3sigma { get; set; }
            public string formbias3sigma { get; set; }
            public double? bias3sigmaperc { get; set; }
            public string formbias3sigmaperc { get; set; }
            public double? bias3sigmapercfr { get; set; }
            public string formbias3sigmapercfr { get; set; }

            public string forceunit { get; set; }

            public string calltext { get; set; }

        }

        //Units classes for exporting and printing
        private class ReportUnitdata
        {
            public string massunit { get; set; }
            public string forceunit { get; set; }
            public string tempunit { get; set; }
        }

        //Statistical classes for exporting and printing
        private class PrintStatisticalData
        {
            public string unit { get; set; }
            public object name { get; set; }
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
            public double? rng { get; set; }
            public double? calcrng { get; set; }
            public string formrng { get; set; }
            public double? sdv { get; set; }
            public double? calcsdv { get; set; }
            public string formsdv { get; set; }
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

        //User data class for exporting and printing
        private class ReportUserdata
        {
            public string username { get; set; }
        }

        /// <summary>
        /// Constructor of PrintCalibrationReport.
        /// </summary>
        public PrintCalibrationReport()
        {
        }

        /// <summary>
        /// Method for showing the document preview. Uses ShowReportWithLimitedToolbar from the report utils class.
        /// </summary>
        public void LoadPrinterPreview()
        {
           // Preview, editing and export all work on the report object that Initialize filled, so
           // Initialize must run first.
           UtilsStimulsoftReports.ShowReportWithLimitedToolbar(report);
        }

        /// <summary>
        /// Method for showing the report designer with only a browse toolbar. 
        /// Uses EditReportWithLimitedToolbar from the report utils class.
        /// </summary>
        public void LoadReportEditor()
        {
           UtilsStimulsoftReports.EditReportWithLimitedToolbar(report);
        }


        /// <summary>
        /// Method for exporting the report.
        /// Uses ExportReport from the report utils class.
        /// </summary>
        public void ExportReportData(bool createfilename)
        {
            UtilsStimulsoftReports.ExportReport(report, createfilename);
        }

        /// <summary>
        /// Method to fill the report data for a calibration report.
        /// According to the calibration settings the method will fill the measurements and statistics of the report.
        /// The current calibration measurements and the actually applied calibration factor are used for the calibration.
        /// The measurments are checked against the calibration being used 
        /// </summary>
        /// <param name="parent"> Used for showing the new window correctly. </param>
        /// <param name="tester"> The attached tester </param>
        /// <param name="currCalibrationmeasurements"> The current measurements </param>
        /// <param name="currMeasurements">Used with initializing, based on the current measurements </param>
        /// <param name="prevHistorynr">The history number of the calibration settings</param> 
        public void Initialize<T>(Window parent,
                                  ITester tester,
                                  CalibrationMeasurements currCalibrationmeasurements,
                                  BindingList<T> currMeasurements,
                                  int? prevHistorynr)
            where T : CalibrationMeasurement
        {
            try
            {
                IMeasurementUnit measunit = tester.MeasurementUnit;
                ISensorAssembly sensassypre = tester.CurrentlyActiveSensorAssembly;
                ISensorAssembly sensassyprev = null;
                CalibrationMeasurements prevCalibrationmeasurements = null;
                ICalibrationData prevcaldata = null;
                ITemperatureCalibrationData prevtemdata = null;

                // The reference statistics are reset on every call. Otherwise a second Initialize
                // would add measurements to the groups of the first one.
                CurrCalibrationReferenceStatistics = null;
                PrevCalibrationReferenceStatistics = null;
                repcaldata = null;
                listmeasprev = null;
                prevcalstats = null;

                machineParameters = App.MachineParameters;

                //get the repository
                var repository = machineParameters.repository;

                if (sensassypre != null)
                {
                    //calculate max sensorweight based on calibration units
                    CalculateFromForcetoMassToUserPreference tmpConv = new CalculateFromForcetoMassToUserPreference();
                    // The sensor's full force range is converted with the culture of the force
                    // preset, not the user's culture.
                    maxsensorweight = (double)tmpConv.Convert(sensassypre.GetForceRange(), typeof(double), null, UnitForcePreset.Culture);

                    // A history number of null or below 1 means that no earlier calibration is
                    // compared. The previous columns then stay empty.
                    if (prevHistorynr != null)
                    {
                        int prevhistoryNumber = prevHistorynr.Value;
                        if (prevhistoryNumber > 0)
                        {
                            //get the sensassy from history, used for old calibration
                            sensassyprev = repository.GetSensorAssemblyFromHistory(prevhistoryNumber);

                            if (sensassyprev != null)
                            {
                                //gather the old calibration data
                                ISensor tmpsens = sensassyprev.Sensor;

                                if (tmpsens != null)
                                {
                                    prevcaldata = tmpsens.CalibrationData;
                                    prevtemdata = tmpsens.TemperatureCalibrationData;
                                }
                            }

                            var tmpsent = repository.TryGetSensorHistoryFromNumber(prevhistoryNumber);
                            if (tmpsent != null)
                            {
                                prevCalibrationmeasurements = repository.GetCalibrationMeasurementsFromSensorHistory(tmpsent);
                            }
                        }
                    }

                    //current calibration data
                    ISensor sens = sensassypre.Sensor;
                    if (sens != null)
                    {
                        ICalibrationData caldata = sens.CalibrationData;
                        ITemperatureCalibrationData temdata = sens.TemperatureCalibrationData;

                        ReportUserdata user = new ReportUserdata();

                        if (caldata != null)
                        {
                            // The invariant culture is used unless a logged-in user has a culture
                            // set.
                            CultureInfo culture = CultureInfo.InvariantCulture;
                            User usr = machineParameters.CurrentUser;

                            if (usr != null)
                            {
                                user.username = usr.Name;

                                CultureInfo tmpculture = usr.Culture;
                                if (tmpculture != null)
                                {
                                    culture = tmpculture;
                                }
                            }

                            FillTester(tester, culture);

                            // The previous calibration is filled first, with currentMeas false,
                            // and the current one second. Both passes write into the same
                            // repcaldata, and each pass only clears its own list. The previous
                            // pass uses the current measurement list together with the historic
                            // constants, so its forces show how the old calibration reads the same
                            // ADC values.
                            if (prevHistorynr != null)
                            {
                                if (prevcaldata != null)
                                {
                                    // fill prev measdata 
                                    FillMeasurements(
                                        currCalibrationmeasurements,
                                        prevCalibrationmeasurements,
                                        prevcaldata,
                                        prevtemdata,
                                        culture,
                                        currMeasurements, false);
                                }
                            }

                            // fill report measurements-, statistics-, calibration- and unitdata.
                            FillMeasurements(
                                currCalibrationmeasurements,
                                prevCalibrationmeasurements,
                                caldata,
                                temdata,
                                culture,
                                currMeasurements, true);

                            // This must run after both FillMeasurements calls, because it consumes
                            // the reference statistics they built.
                            FillCalibrationStatistics(
                                currCalibrationmeasurements.calibrationmethod,
                                culture,
                                currCalibrationmeasurements.calibrationtarget);

                            ReportUnitdata unit = new ReportUnitdata();
                            unit.forceunit = UnitForcePreset.Unit;
                            unit.massunit = UnitMassPreset.Unit;
                            unit.tempunit = UnitTemperaturePreset.Unit;

                            // Load the report from the userdir
                            if (LoadCalibrationReport(parent))
                            {
                                // Fill report with the filled measurement-, statistics-, calibration- and unitdata.
                                report.RegData("ListMeasdata", listmeasdata);
                                report.RegData("ListMeasprev", listmeasprev);
                                report.RegData("CurrCalibrationStatistics", currcalstats);
                                report.RegData("PrevCalibrationStatistics", prevcalstats);
                                report.RegBusinessObject("UnitData", "UnitData", unit);
                                report.RegBusinessObject("TesterData", "TesterData", testerdata);
                                report.RegBusinessObject("Userdata", "Userdata", user);
                                report.RegBusinessObject("Calibration", "Calibration", repcaldata);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while gathering or loading is handled here, and it leaves the report
                // partly filled or unfilled.
                ex.HandleException();
            }
        }

        /// <summary>
        /// Test whether the destination might be a calibration report shipped with a previous version of CS.
        /// </summary>
        /// <param name="path">The full file name.</param>
        /// <returns>Returns true only if it "is" a file shipped previously.</returns>
        private static bool IsPreviouslyShippedCalibrationReportFile(string path)
        {
            var fileInfo = new System.IO.FileInfo(path); 
            // A file is treated as a shipped default only when both its exact byte size and its
            // last write date match fixed values. Any edit by the user changes at least one of
            // them.
            if (fileInfo.Length != 134446)
            {
                return false;
            }

            var timestamp = fileInfo.LastWriteTime;
            if (timestamp.Year == 2013)
            {
                if (timestamp.Month == 6 && timestamp.Day == 12)
                {
                    return true;
                }

                if (timestamp.Month == 10 && timestamp.Day == 29)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// The destination is only replaced when it still looks like an unchanged shipped default,
        /// has the given file name, and is the default report name. The copy source is the Reports
        /// folder under ResourceDir, and nothing happens if that file is missing.
        /// </summary>
        private static void CopyIfImprovedAndNotOverWritten(string destination, string file)
        {
            if (!IsPreviouslyShippedCalibrationReportFile(destination))
            {
                return;
            }

            Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()}(destination = '{destination}', file = '{file}')"); 

            // The destination file name must equal the passed name exactly, including case.
            if (Path.GetFileName(destination) != file)
            {
                return;
            }

            // Do not overwrite a user specific calibration report file.
            if (file != defaultCalibrationReportName)
            {
                return;
            }

            MachineParameters machineParameters = App.MachineParameters;
            if (machineParameters != null)
            {
                string source = Path.Combine(Path.Combine(machineParameters.ResourceDir, "Reports"), file);
                if (File.Exists(source))
                {
                    System.Diagnostics.Trace.WriteLine($"File.Copy(destination = '{destination}', file = '{file}')"); 
                    File.Copy(source, destination, true);
                }
            }
        }


        /// <summary>
        /// Method for loading the report.
        /// A User standard is the template for the chart and measurements.
        /// </summary>
        /// <param name="parent"> Used for showing the new window correctly. </param>
        private bool LoadCalibrationReport(Window parent)
        {
            // An empty or whitespace-only configured name falls back to the default template.
            var filename = machineParameters.CalibrationReportName;
            if (string.IsNullOrWhiteSpace(filename))
            {
                filename = defaultCalibrationReportName;
            }

            string filenameandpath = Path.Combine(machineParameters.ReportDir, filename);

            // if existing, then load specified file from user template folder. 
            if (File.Exists(filenameandpath))
            {
                report.Load(filenameandpath);
                return true;
            }
            else
            {
                // Only a missing default is recovered, by copying the shipped report directory
                // into the user directory and retrying. A missing user-chosen template is reported
                // to the user instead, and it returns false so that no data is registered.
                if (filename == defaultCalibrationReportName)
                {
                    // a default is missing in the user dir, Hence, copy the report directory from the resources.
                    Trace.WriteLine("User report not available. Copy the report directory from the resources to the user directory.");

                    if (UtilsStimulsoftReports.FillUserDirectoryWithReports())
                    {
                        // retry with the default
                        machineParameters.CalibrationReportName = defaultCalibrationReportName;
                        filename = machineParameters.CalibrationReportName;
                        filenameandpath = Path.Combine(machineParameters.ReportDir, filename);
                        // This Load runs without a File.Exists check, so a copy that did not
                        // produce this file makes Load throw. Initialize then handles the
                        // exception.
                        report.Load(filenameandpath);
                        return true;
                    }

                    Trace.WriteLine("No reports available in the resource directory.");
                }
                else
                {
                    // Show a warning: report file is not available.
                    Utils.MessageBoxImpl.MessageBoxShow(parent, string.Format(Resources.F1_report_file_does_not_exist, filename), System.Windows.MessageBoxButton.OK);
                }
            }

            return false;
        }

        /// <summary>
        /// Method to fill the tester data. This is used to print the general information as for instance the serial numbers.
        /// </summary>
        /// <param name="tester"> The tester data of the machine. </param>
        /// <param name="culture"> The current culture, used to get the correct machine information. </param>
        private void FillTester(ITester tester, CultureInfo culture)
        {
            testerdata = null;

            if (tester != null)
            {
                testerdata = new ReportTesterData();

                testerdata.TesterName = tester.Name;
                testerdata.TesterSerialNr = tester.SerialNumber;
                // Testers with fewer than 24 bits of accuracy get 0.25, and all others get 0.075.
                if (tester.AccuracyInBits < 24)
                {
                    testerdata.TesterAccuracy = 0.25;
                }
                else
                {
                    testerdata.TesterAccuracy = 0.075;
                }

                IMeasurementUnit measunit = tester.MeasurementUnit;
                if (measunit != null)
                {
                    // The runtime type name is used as the display name of the measurement unit.
                    testerdata.MeasurementUnitName = measunit.GetType().Name;
                    testerdata.MeasurementUnitSerialNr = measunit.SerialNumber;
                }

                ISensorAssembly sensorassy = tester.CurrentlyActiveSensorAssembly;
                if (sensorassy != null)
                {
                    testerdata.SensorName = sensorassy.Name;
                    testerdata.SensorSerialNr = sensorassy.Sensor.SerialNumber;

                    ISensor sens = sensorassy.Sensor;
                    if (sens != null)
                    {
                        testerdata.SensorType = sens.GetType().Name;
                    }
                }
            }
        }

        /// <summary>
        /// Method to fill the calibration and the measurements. This is used for printing.
        /// First the calibration is filled with the correct data based on the settings and the current measurements.
        /// Then the measurements are filled based on the work weights (and compensation when it is FGCM).
        /// The temperature and displayed weights are calculated first (based on the userpreferences)
        /// </summary>
        /// <param name="calibrationmeasurements"> The current calibration measurements and references. </param>
        /// <param name="prevcalibrationmeasurements"> The previous calibration measurements and references. </param>
        /// <param name="caldata"> the applied calibration constants. </param>
        /// <param name="temdata"> The applied temperature calibration. </param>
        /// <param name="culture"> The current culture, used to get the correct machine units. </param>
        /// <param name="measurements"> The actual measurements. </param>
        /// <param name="currentMeas"> True to fill the current calibration, false to fill the previous one. </param>
        private void FillMeasurements<T>(CalibrationMeasurements calibrationmeasurements,
                                         CalibrationMeasurements prevcalibrationmeasurements,
                                         ICalibrationData caldata,
                                         ITemperatureCalibrationData temdata,
                                         CultureInfo culture,
                                         BindingList<T> measurements,
                                         bool currentMeas)
            where T : CalibrationMeasurement
        {
            // One repcaldata object is kept across calls, so the previous and current passes each
            // fill their own half of it.
            if (repcaldata == null)
            {
                repcaldata = new ReportCalData();
            }

            // Clear the lists, to prevent double entries
            if (currentMeas)
            {
                listmeasdata = null;
            }
            else
            {
                listmeasprev = null;
            }

            if (calibrationmeasurements != null)
            {
                IMethod calmethod = calibrationmeasurements.calibrationmethod;

                // With no measurements, this pass leaves its list null and adds nothing to the
                // statistics.
                if (measurements != null && measurements.Count > 0)
                {
                    //calibration information: max weight, unit, date calibration, due date calibration, caltype, weight target, 
                    if (currentMeas)
                    {
                        // fill the calibration information
                        repcaldata.currmaxweight = measurements.Max(w => w.compensation * w.weight);
                        repcaldata.currcalcmaxweight = CalculatedForce(repcaldata.currmaxweight, culture);
                        repcaldata.currformmaxweight = FormattedCalculatedForce(repcaldata.currmaxweight, culture);

                        // use non-breaking spaces (to avoid linefeed in the middle of the number). 
                        if (calmethod != null)
                        {
                            repcaldata.currmethodsettings = calmethod.ToString().Replace(" ", "\u00A0").Replace(Environment.NewLine, "; ").Replace("\u00A0\u00A0", ""); 
                        }

                        // The calibration times come from the applied constants, not from the
                        // measurement set.
                        repcaldata.currcaldatetime = caldata.LastCalibrationTime;
                        repcaldata.currduedatetime = caldata.DueCalibrationTime;

                        repcaldata.currcalmethod = calibrationmeasurements.calibrationtype.ToString();
                        repcaldata.currcalibrationcertificatenr = calibrationmeasurements.calibrationcertificatenumber;
                        repcaldata.currcalibrationengineer = calibrationmeasurements.calibrationengineer;
                        repcaldata.currcustomerdata = calibrationmeasurements.customerdata;
                        repcaldata.currenvironmentalsettings = calibrationmeasurements.environmentalsettings;
                        repcaldata.currsoftwareversion = calibrationmeasurements.softwareversion;

                        if (calibrationmeasurements.multisegment)
                        {
                            repcaldata.currcaltype = "Yes";
                        }
                        else
                        {
                            repcaldata.currcaltype = "No";
                        }

                        //fill measurement list
                        listmeasdata = new List<ReportCalMeasData>();

                        if (CurrCalibrationReferenceStatistics == null)
                        {
                            CurrCalibrationReferenceStatistics = new List<CalibrationReferenceStatistics>();
                        }
                    }
                    else
                    {
                        // fill the calibration information
                        repcaldata.prevmaxweight = measurements.Max(w => w.compensation * w.weight);
                        repcaldata.prevcalcmaxweight = CalculatedForce(repcaldata.prevmaxweight, culture);
                        repcaldata.prevformmaxweight = FormattedCalculatedForce(repcaldata.prevmaxweight, culture);

                        repcaldata.prevcaldatetime = caldata.LastCalibrationTime;
                        repcaldata.prevduedatetime = caldata.DueCalibrationTime;

                        // Method, type and certificate text for the earlier calibration are only
                        // filled when its measurement set was found in the history.
                        if (prevcalibrationmeasurements != null)
                        {
                            IMethod prevcalmethod = prevcalibrationmeasurements.calibrationmethod;
                            if (prevcalmethod != null)
                            {
                                // use non-breaking spaces (to avoid linefeed in the middle of the number). 
                                repcaldata.prevmethodsettings = prevcalmethod.ToString().Replace(" ", "\u00A0").Replace(Environment.NewLine, "; ").Replace("\u00A0\u00A0", "");
                            }

                            repcaldata.prevcalmethod = prevcalibrationmeasurements.calibrationtype.ToString();
                            repcaldata.prevcalibrationcertificatenr = prevcalibrationmeasurements.calibrationcertificatenumber;
                            repcaldata.prevcalibrationengineer = prevcalibrationmeasurements.calibrationengineer;
                            repcaldata.prevcustomerdata = prevcalibrationmeasurements.customerdata;
                            repcaldata.prevenvironmentalsettings = prevcalibrationmeasurements.environmentalsettings;
                            repcaldata.prevsoftwareversion = prevcalibrationmeasurements.softwareversion;

                            if (prevcalibrationmeasurements.multisegment)
                            {
                                repcaldata.prevcaltype = "Yes";
                            }
                            else
                            {
                                repcaldata.prevcaltype = "No";
                            }
                        }

                        //fill measurement list
                        listmeasprev = new List<ReportCalMeasData>();

                        if (PrevCalibrationReferenceStatistics == null)
                        {
                            PrevCalibrationReferenceStatistics = new List<CalibrationReferenceStatistics>();
                        }
                    }

                    // fill calibration measurements with work weights (and compensation when FGCM).
                    foreach (T calmeas in measurements)
                    {
                        ReportCalMeasData measdata = new ReportCalMeasData();

                        measdata.weightset = calmeas.weightset;
                        measdata.liftnr = calmeas.liftnr;
                        measdata.weight = calmeas.weight;

                        // show FGCM measurements in force units, else in mass units
                        if (calmethod != null && calmethod is IMethodForceGaugeCalibration)
                        {
                            measdata.compensation = calmeas.compensation;
                            measdata.formcompensation = FormattedCompensation(calmeas.compensation, culture);
                            measdata.calcweight = CalculatedForce(calmeas.weight, culture);
                            measdata.formweight = FormattedCalculatedForce(calmeas.weight, culture);
                            measdata.calccompweight = CalculatedForce(calmeas.weight * calmeas.compensation, culture);
                            measdata.formcompweight = FormattedCalculatedForce(calmeas.weight * calmeas.compensation, culture);
                            measdata.weightunit = UnitForcePreset.Unit;
                        }
                        else
                        {
                            measdata.compensation = calmeas.compensation;
                            measdata.formcompensation = FormattedCompensation(calmeas.compensation, culture);
                            measdata.calcweight = CalculatedMassFromForce(calmeas.weight, culture);
                            measdata.formweight = FormattedMassFromForce(calmeas.weight, culture);
                            measdata.calccompweight = CalculatedMassFromForce(calmeas.weight * calmeas.compensation, culture);
                            measdata.formcompweight = FormattedMassFromForce(calmeas.weight * calmeas.compensation, culture);
                            measdata.weightunit = UnitMassPreset.Unit;
                        }

                        measdata.ADC = calmeas.ADC;
                        // The ADC is shown through the user's ADC formatter in the given culture.
                        FormatterADCToUserPreference tmpADC = new FormatterADCToUserPreference();
                        measdata.formADC = tmpADC.Convert(calmeas.ADC, typeof(string), null, culture).ToString();


                        // apply proper compensation to the calibration
                        if (temdata != null)
                        {
                            measdata.force = caldata.ApplyCalibration(temdata.ApplyCalibration(calmeas.ADC, calmeas.temperatureADC));
                        }
                        else
                        {
                            measdata.force = caldata.ApplyCalibration(calmeas.ADC);
                        }
                        measdata.calcforce = CalculatedForce(measdata.force, culture);
                        measdata.formforce = FormattedCalculatedForce(measdata.force, culture);

                        measdata.temp = calmeas.temperature;
                        measdata.calctemp = CalculatedTemperature(measdata.temp, culture);
                        measdata.formtemp = FormattedCalculatedTemperature(measdata.temp, culture);

                        if (currentMeas)
                        {
                            listmeasdata.Add(measdata);

                            //fill list with statistics
                            var caleference = CurrCalibrationReferenceStatistics.Find(c => c.ReferenceValue == calmeas.weight * calmeas.compensation);
                            if (caleference == null)
                            {
                                caleference = new CalibrationReferenceStatistics(calmeas.weight * calmeas.compensation, repcaldata.currmaxweight);

                                caleference.AddMeasurement(measdata.force);

                                CurrCalibrationReferenceStatistics.Add(caleference);
                            }
                            else
                            {
                                caleference.AddMeasurement(measdata.force);
                            }
                        }
                        else
                        {
                            listmeasprev.Add(measdata);

                            //fill list with statistics
                            var caleference = PrevCalibrationReferenceStatistics.Find(c => c.ReferenceValue == calmeas.weight * calmeas.compensation);
                            if (caleference == null)
                            {
                                caleference = new CalibrationReferenceStatistics(calmeas.weight * calmeas.compensation, repcaldata.prevmaxweight);

                                caleference.AddMeasurement(measdata.force);

                                PrevCalibrationReferenceStatistics.Add(caleference);
                            }
                            else
                            {
                                caleference.AddMeasurement(measdata.force);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Method to fill the statistics of the previous and current calibration and to decide whether each calibration passed.
        /// </summary>
        /// <param name="method">The calibration method.</param>
        /// <param name="culture">The current culture, used to get the correct machine units.</param>
        /// <param name="target">The target for the maximum bias plus three sigma, in percent.</param>
        private void FillCalibrationStatistics(IMethod method, CultureInfo culture, double target)
        {
            // Without a method, neither statistics list is rebuilt, and the pass/fail texts keep
            // their earlier values.
            if (method != null)
            {
                //repeat for each reference with statistics
                if (PrevCalibrationReferenceStatistics != null)
                {
                    prevcalstats = new List<ReportCalStatistics>();

                    foreach (CalibrationReferenceStatistics c in PrevCalibrationReferenceStatistics)
                    {
                        ReportCalStatistics calstat = SetCalibrationStatistics(c, method, culture);

                        //fill the information!
                        prevcalstats.Add(calstat);
                    }

                    // The text is cleared first, so that it stays empty when no value is available
                    // to rate.
                    repcaldata.prevcalibrationOK = "";
                    //get the maximum bias+3sigma (for all references!) to decide if pass or not in calibration!
                    try
                    {
                        double? maximumbiasing3sigma = PrevCalibrationReferenceStatistics.Max(m => m.ReferenceStatistics.bias3sigmapercfr);
                        if (maximumbiasing3sigma.HasValue)
                        {
                            double maximum = (double)maximumbiasing3sigma.Value;
                            String maxtext = FormattedPercentage(maximum, culture);

                            // Equality passes, the same as in the current-calibration check below.
                            if (maximum <= target)
                            {
                                repcaldata.prevcalibrationOK = "Calibration OK, max. |b|+3s (max weight) of " + maxtext + " % is below the target of " + target + " %.";
                            }
                            else
                            {
                                repcaldata.prevcalibrationOK = "Calibration failed, max. |b|+3s (max weight) of " + maxtext + " % is above the target of " + target + " %.";
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.HandleException();
                    }
                }

                //repeat for each reference with statistics
                if (CurrCalibrationReferenceStatistics != null)
                {
                    currcalstats = new List<ReportCalStatistics>();

                    foreach (CalibrationReferenceStatistics c in CurrCalibrationReferenceStatistics)
                    {
                        ReportCalStatistics calstat = SetCalibrationStatistics(c, method, culture);

                        //fill the information!
                        currcalstats.Add(calstat);
                    }

                    repcaldata.currcalibrationOK = "";

                    //get the maximum bias+3sigma (for all references!) to decide if pass or not in calibration!
                    try
                    {
                        // The loop above must run first, because SetCalibrationStatistics computes
                        // each reference's statistics before Max reads them. Max over nullable
                        // values skips nulls, and it returns null when every value is null or the
                        // list is empty. In that case currcalibrationOK stays empty.
                        double? maximumbiasing3sigma = CurrCalibrationReferenceStatistics.Max(m => m.ReferenceStatistics.bias3sigmapercfr);
                        if (maximumbiasing3sigma.HasValue)
                        {
                            double maximum = (double)maximumbiasing3sigma.Value;
                            string maxtext = FormattedPercentage(maximum, culture);

                            // A maximum equal to the target still passes. For example, a maximum
                            // of 0.0750 against a target of 0.075 is reported as OK.
                            if (maximum <= target)
                            {
                                repcaldata.currcalibrationOK = "Calibration OK, max. |b|+3s (max weight) of " + maxtext + " % is below the target of " + target + " %.";
                            }
                            else
                            {
                                repcaldata.currcalibrationOK = "Calibration failed, max. |b|+3s (max weight) of " + maxtext + " % is above the target of " + target + " %.";
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.HandleException();
                    }
                }

            }
        }

        private ReportCalStatistics SetCalibrationStatistics(CalibrationReferenceStatistics calreference, IMethod method, CultureInfo culture)
        {
            ReportCalStatistics calstat = new ReportCalStatistics();

            //!!Always run statistics before using the values!!
            calreference.ReferenceStatistics.CalculateStatistics();

            //weight
            calstat.weight = calreference.ReferenceValue;

            // statistics should be en forces (60 kg or 600 or whatever) no matter what the tester units are!
            if (method != null && method is IMethodForceGaugeCalibration)
            {
                //weight
                calstat.calcweightforce = CalculatedForce(calstat.weight, culture);
                calstat.formweight = FormattedCalculatedForce(calstat.weight, culture);
                calstat.calccompweightforce = CalculatedForce(calstat.weight, culture);
                calstat.formcompweightforce = FormattedCalculatedForce(calstat.weight, culture);
                calstat.weightunit = UnitForcePreset.Unit;
            }
            else
            {
                calstat.calcweightforce = CalculatedMassFromForce(calstat.weight, culture);
                calstat.formweight = FormattedMassFromForce(calstat.weight, culture);
                calstat.calccompweightforce = CalculatedMassFromForce(calstat.weight, culture);
                calstat.formcompweightforce = FormattedMassFromForce(calstat.weight, culture);
                calstat.weightunit = UnitMassPreset.Unit;
            }
            //General Statistics
            GeneralStatistics generstatistics = calreference.ReferenceStatistics;

            //min
            calstat.calcmin = CalculatedForce((double)generstatistics.Min, culture);
            calstat.formmin = FormattedCalculatedForce((double)generstatistics.Min, culture);

            //avg
            calstat.calcavg = CalculatedForce((double)generstatistics.Avg, culture);
            calstat.formavg = FormattedCalculatedForce((double)generstatistics.Avg, culture);

            //max
            calstat.calcmax = CalculatedForce((double)generstatistics.Max, culture);
            calstat.formmax = FormattedCalculatedForce((double)generstatistics.Max, culture);

            //rng
            calstat.calcrng = CalculatedForce((double)generstatistics.Range, culture);
            calstat.formrng = FormattedCalculatedForce((double)generstatistics.Range, culture);

            //sdv
            if (generstatistics.StandardDev != null)
            {
                // With a single measurement the standard deviation can be NaN. The stored
                // statistic is reset to 0 so that later reads see a number.
                if (double.IsNaN((double)generstatistics.StandardDev.Value))
                {
                    calreference.ReferenceStatistics.StandardDev = 0.0;
                }

                calstat.calcsdv = CalculatedForce((double)generstatistics.StandardDev.Value, culture);
                calstat.formsdv = FormattedCalculatedForce((double)generstatistics.StandardDev.Value, culture);
            }
            //bias
            calstat.calcbias = CalculatedForce(generstatistics.bias, culture);
            calstat.formbias = FormattedCalculatedForce(generstatistics.bias, culture);

            //bias3sigma
            if (generstatistics.bias3sigma != null)
            {
                if (double.IsNaN((double)generstatistics.bias3sigma.Value))
                {
                    calreference.ReferenceStatistics.bias3sigma = 0.0;
                }

                calstat.calcbias3sigma = CalculatedForce((double)generstatistics.bias3sigma.Value, culture);
                calstat.formbias3sigma = FormattedCalculatedForce((double)generstatistics.bias3sigma.Value, culture);
            }

            //bias3sigmaperc
            if (calreference.ReferenceStatistics.bias3sigmaperc != null)
            {
                //stupid NAN check
                if (double.IsNaN((double)generstatistics.bias3sigmaperc.Value))
                {
                    generstatistics.bias3sigmaperc = 0.0;
                }

                calstat.bias3sigmaperc = generstatistics.bias3sigmaperc;
                calstat.formbias3sigmaperc = FormattedPercentage((double)generstatistics.bias3sigmaperc.Value, culture);
            }

            //bias3sigmapercfr
            if (generstatistics.bias3sigmapercfr != null)
            {
                //stupid NAN check
                if (double.IsNaN((double)generstatistics.bias3sigmapercfr.Value))
                {
                    //set it to 0
                    calreference.ReferenceStatistics.bias3sigmapercfr = 0.0;
                }

                calstat.bias3sigmapercfr = generstatistics.bias3sigmapercfr;
                calstat.formbias3sigmapercfr = FormattedPercentage((double)generstatistics.bias3sigmapercfr.Value, culture);
            }

            calstat.forceunit = UnitForcePreset.Unit;
            return calstat;
        }

        /// <summary>
        /// A method for calculating the weight in the users mass preferences
        /// </summary>
        /// <param name="force"> The current force weight </param>
        /// <param name="culture"> The current culture, used to get the correct machine units. </param>
        /// <returns> The value in chosen units. </returns>
        private double CalculatedMassFromForce(double force, CultureInfo culture)
        {
            //calculate current mass in converted to right units
            CalculateFromForcetoMassToUserPreference TMPtoMass = new CalculateFromForcetoMassToUserPreference();
            // The force is converted to mass first and then to the user's mass unit. If either
            // converter returns something other than a double, 0.0 is returned, so a failed
            // conversion shows as zero.
            object convertedmass = TMPtoMass.Convert(force, typeof(double), null, culture);
            if (convertedmass != null && convertedmass.GetType() == typeof(double))
            {
                CalculateMassToUserPreference TMPpretoset = new CalculateMassToUserPreference();
                object convertedmass2 = TMPpretoset.Convert((double)convertedmass, typeof(double), null, culture);
                if (convertedmass2 != null && convertedmass2.GetType() == typeof(double))
                {
                    return (double)convertedmass2;
                }
            }

            return 0.0;
        }

       

        private string FormattedPercentage(double percentage, CultureInfo culture)
        {
            // The value is formatted with four decimals and group separators in the given culture.
            // For example, 0.12345 becomes "0.1235" in the invariant culture.
            return String.Format(culture, "{0:n4}", percentage);
        }

        /// <summary>
        /// A method to calculate and format the weight for the users mass preferences.
        /// </summary>
        /// <param name="force">The weight in force units</param>
        /// <param name="culture">The current culture, used to get the correct machine units.</param>
        /// <returns>A value in the prefered units, formatted</returns>
        private string FormattedMassFromForce(double force, CultureInfo culture)
        {
            CalculateFromForcetoMassToUserPreference TMPtoMass = new CalculateFromForcetoMassToUserPreference();
            object convertedmass = TMPtoMass.Convert(force, typeof(double), null, culture);
            // This returns an empty string when the mass conversion does not yield a double.
            if (convertedmass != null && convertedmass.GetType() == typeof(double))
            {
                FormatterMassToUserPreference TMPpretoset = new FormatterMassToUserPreference();
                return (TMPpretoset.Convert((double)convertedmass, typeof(string), null, culture)).ToString();
            }

            return "";
        }

        /// <summary>
        /// A method for calculating the force in the users force preferences.
        /// </summary>
        /// <param name="force"> The current force </param>
        /// <param name="culture"> The current culture, used to get the correct machine units. </param>
        /// <returns> The chosen force units </returns>
        private double CalculatedForce(double force, CultureInfo culture)
        {
            CalculateForceToUserPreference TMPtoMass = new CalculateForceToUserPreference();
            object convertedforce = TMPtoMass.Convert(force, typeof(double), null, culture);
            // A converter result that is not a double gives 0.0.
            if (convertedforce != null && convertedforce.GetType() == typeof(double))
            {
                return (double)convertedforce;
            }

            return 0.0;
        }

        /// <summary>
        /// A method to calculate and format the weight for the users force preferences.
        /// </summary>
        /// <param name="force">The weight in force units.</param>
        /// <param name="culture">The current culture, used to get the correct machine units.</param>
        /// <returns>A formatted string in the users force preference.</returns>
        private string FormattedCalculatedForce(double force, CultureInfo culture)
        {
            // The accurate formatter is used so that small force values keep their decimals in the
            // report.
            return (new AccurateFormatterForceToUserPreference().Convert(force, typeof(string), null, culture)).ToString();
        }

        /// <summary>
        /// A method to format the compensation factor for the users force preferences
        /// </summary>
        /// <param name="comp">The compensation factor</param>
        /// <param name="culture">The current culture, used to get the correct machine units</param>
        /// <returns>A formatted string in the users force preference.</returns>
        private string FormattedCompensation(double comp, CultureInfo culture)
        {
            // The variant without a factor formats the compensation as a plain number and does not
            // scale it as a force.
            return (new AccurateFormatterForceToUserPreferenceNoFactor().Convert(comp, typeof(string), null, culture)).ToString();
        }

        /// <summary>
        /// A method for calculating the temperature in the users temperature preferences.
        /// </summary>
        /// <param name="temp"> The current temperature </param>
        /// <param name="culture"> The current culture, used to get the correct machine units. </param>
        /// <returns> The chosen temperature units </returns>
        private double CalculatedTemperature(double temp, CultureInfo culture)
        {
            CalculateTemperatureToUserPreference TMPtoTemp = new CalculateTemperatureToUserPreference();
            object convertedtemp = TMPtoTemp.Convert(temp, typeof(double), null, culture);
            // A converter result that is not a double gives 0.0.
            if (convertedtemp != null && convertedtemp.GetType() == typeof(double))
            {
                return (double)convertedtemp;
            }

            return 0.0;
        }

        /// <summary>
        /// A method to calculate and format the temperature for the users temperature preferences.
        /// </summary>
        /// <param name="temp">The temperature in temperature units.</param>
        /// <param name="culture">The current culture, used to get the correct machine units.</param>
        /// <returns>A formatted string in the users temperature preference.</returns>
        private string FormattedCalculatedTemperature(double temp, CultureInfo culture)
        {
            return (new FormatterTemperatureToUserPreference().Convert(temp, typeof(string), null, culture)).ToString();
        }
    }
}
