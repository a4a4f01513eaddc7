/*
 * Exports collected bond-test measurements as semicolon-separated text files and keeps the export
 * settings that drive this. Callers clear the buffer with StartNewCollection, feed it through
 * AddMeasurement, then call Export, which splits the buffer into shear and pull groups keyed by
 * method name and writes one file per group through the private Export overload. An existing file
 * of the same name is first renamed to a timestamped ".bk" backup, and old backups are then pruned
 * by age. Both export settings live in the shared application Settings object and are saved as
 * soon as they change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace SQLExport
{
    public class SQLExportTALLEVIKSpecific: SimpleINotifyPropertyChangedImplementation, IExportAutomationResult
    {
        /// <summary>
        /// Runs once, before the first instance or static member is used, so settings are upgraded
        /// before any property reads them.
        /// </summary>
        static SQLExportTALLEVIKSpecific()
        {
            UpgradeUserSettings();
        }

        private static void UpgradeUserSettings()
        {
            SQLExport.Properties.Settings settings = SQLExport.Properties.Settings.Default;
            // The flag is set to false and saved right after the upgrade, so the upgrade happens
            // only on the first run that finds it set.
            if (settings.UpgradeSettings)
            {
                settings.Upgrade();
                settings.UpgradeSettings = false;
                settings.Save();
            }
            Trace.WriteLine(string.Format("App.config ({0}):", settings.GetType().FullName));
            Trace.WriteLine(GetAppConfig());
        }

        // Test to verify that the user settings passed from MMI were passed correctly
        protected static string GetAppConfig()
        {
            SQLExport.Properties.Settings settings = SQLExport.Properties.Settings.Default;
            StringBuilder sb = new StringBuilder();
            // Left-aligns each setting name in a 40-character column so the values line up in the
            // trace output.
            const string formatString = "{0,-40}: {1}";
            sb.AppendLine(string.Format(formatString, "ExportDirectory", settings.ExportDirectory));
            return sb.ToString();
        }

        public string ExportDirectory
        {
            get
            {
                return SQLExport.Properties.Settings.Default.ExportDirectory;
            }
            set
            {
                // Saves only on a real change, which avoids a settings write when a binding pushes
                // back the same path.
                if (SQLExport.Properties.Settings.Default.ExportDirectory != value)
                {
                    SQLExport.Properties.Settings.Default.ExportDirectory = value;
                    SQLExport.Properties.Settings.Default.Save();
                }
            }
        }

        public int MaxAgeOfExportFilesInDays
        {
            get
            {
                return SQLExport.Properties.Settings.Default.MaxAgeOfExportFilesInDays;
            }

            set
            {
                if (SQLExport.Properties.Settings.Default.MaxAgeOfExportFilesInDays != value)
                {
                    SQLExport.Properties.Settings.Default.MaxAgeOfExportFilesInDays = value;
                    SQLExport.Properties.Settings.Default.Save();
                    // Both names are raised because the years value is computed from the days
                    // value and has no setter of its own.
                    OnPropertyChanged("MaxAgeOfExportFilesInDays");
                    OnPropertyChanged("MaxAgeOfExportFilesInYears");
                }
            }
        }
        
        public double MaxAgeOfExportFilesInYears
        {
            get
            {
                // Uses 365.0 so the integer day count gives a fractional result, for example 730
                // days gives 2.0 and 400 days about 1.096.
                return SQLExport.Properties.Settings.Default.MaxAgeOfExportFilesInDays / 365.0;
            }
        }

        #region IExportAutomationResult Members

        /// <summary>
        /// Holds measurements between StartNewCollection and Export; Export empties it only after
        /// both files are written without an exception.
        /// </summary>
        private List<IMeasurement> measurements;

        public SQLExportTALLEVIKSpecific()
        {
            measurements = new List<IMeasurement>();
        }

        public void StartNewCollection()
        {
            measurements.Clear();
        }

        public void AddMeasurement(IMeasurement measurement)
        {
            Trace.WriteLine(string.Format("{0}(measurement with sequenceNumber: {1})", Utils45.GetNameOfCallingFunction("AddMeasurement"), measurement.SequenceNr));
            measurements.Add(measurement);
        }

        /// <summary>
        /// Assumes AddMeasurement has been called to store all interesting measurements.
        /// </summary>
        public void Export(string testerName, string testerSerialNumber, string waferId, string lotId)
        {
            Trace.WriteLine(string.Format("{0}('{1}')", Utils45.GetNameOfCallingFunction("Export"), ExportDirectory));
            Dictionary<string, List<IMeasurement>> measurementsByMethodForShear = new Dictionary<String, List<IMeasurement>>();
            Dictionary<string, List<IMeasurement>> measurementsByMethodForPull = new Dictionary<String, List<IMeasurement>>();
            Trace.WriteLine(string.Format("{0}: {1} measurements to add", Utils45.GetNameOfCallingFunction("Export"), measurements.Count));
            try
            {
                foreach (IMeasurement measurement in measurements)
                {
                    IMethod method = measurement.Method;
                    // Any method that is not an IMethodShear goes to the pull group, so the two
                    // groups cover every measurement.
                    var measurementsByMethod = (method is IMethodShear) ? measurementsByMethodForShear : measurementsByMethodForPull;
                    if (!measurementsByMethod.ContainsKey(method.Name))
                    {
                        measurementsByMethod[method.Name] = new List<IMeasurement>();
                    }
                    // Each list ends up with at least one entry, which the private Export relies
                    // on when it reads value[0].
                    measurementsByMethod[method.Name].Add(measurement);
                }
                if (measurementsByMethodForShear.Count > 0)
                {
                    Export(measurementsByMethodForShear, "Shear", testerName, testerSerialNumber, waferId, lotId);
                }
                if (measurementsByMethodForPull.Count > 0)
                {
                    Export(measurementsByMethodForPull, "Pull", testerName, testerSerialNumber, waferId, lotId);
                }
                // If any step above throws, the catch below skips this Clear and the measurements
                // stay buffered until StartNewCollection is called.
                measurements.Clear();
                // The "*.bk" pattern matches the backups made by RenameExistingFilesWithThisName,
                // so they are the files checked against the day limit.
                Utils.DeleteOutDatedFiles(ExportDirectory, string.Format("*{0}", bkExtension), MaxAgeOfExportFilesInDays);
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }
        }

        public TreeViewItem GetOverView()
        {
            TreeViewItem result = new TreeViewItem();
            result.Header = "Export all automation related tests";
            // The Tag lets tree-view code find this exporter again from the node.
            result.Tag = this;
            ContextMenu contextMenu = new ContextMenu();
            MenuItem mi = new MenuItem { Header = "Edit properties" };
            mi.Click += new RoutedEventHandler(menuItemEditProperies_Click);
            contextMenu.Items.Add(mi);
            result.ContextMenu = contextMenu;
            return result;
        }

        private void menuItemEditProperies_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "menuItemEditProperies_Click");
            // The dialog binds straight to this instance, so edits there go through the property
            // setters and are saved at once.
            var userControl = new UserControlPropertiesSqlExportTALLEVIKSpecific { DataContext = this };
            var window = Utils.GetSimpleWindowClose("Export properties", userControl, null, true);
            window.ShowDialog();
        }

        /// <summary>
        /// Determines whether the result fits within spec
        /// </summary>
        private static bool HasPassed(double? lfl, double? ufl, double value)
        {
            // Limits are inclusive and a null limit is not checked. For example, with lfl 10 and
            // ufl null, a value of 9.5 fails and 10.0 passes.
            if (lfl != null && ((value) < lfl.GetValueOrDefault()))
            {
                return false;
            }
            if (ufl != null && ((value) > ufl.GetValueOrDefault()))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Renames existing SQLsuite files to another name using version number.
        /// </summary>
        private static void RenameExistingFilesWithThisName(string pathName)
        {
            FileInfo fileInfo = new FileInfo(pathName);
            // The backup name is the full path plus the file's last write time and ".bk", for
            // example "L1_W3_Shear.txt.<time>.bk".
            string referencePath = pathName + string.Format(".{0}{1}", Utils.FormatDateTimeForFileNameCompatibleWithCondorV3(fileInfo.LastWriteTime), bkExtension);
            if (File.Exists(referencePath))
            {
                // Utils.MoveFiles is called only when a backup with the same timestamp already
                // exists, before the move below.
                Utils.MoveFiles(pathName, 999);
            }
            File.Move(pathName, referencePath);
        }

        const string bkExtension = ".bk";

        /// <summary>
        /// method to write all in TALLEVIK specific format
        /// </summary>
        private void Export(Dictionary<string, List<IMeasurement>> measurementsByMethodName, string testTypeName, string testerName, string testerSerialNumber, string waferId, string lotId)
        {
            Trace.WriteLine(string.Format("{0}('{1}', '{2}', testerName: '{3}', testerSerialNumber: '{4}', waferId: '{5}', lotId: '{6}')",
                Utils45.GetNameOfCallingFunction("Export"), ExportDirectory, testTypeName, testerName, testerSerialNumber, waferId, lotId));
            // For lotId "L1", waferId "W3" and testTypeName "Shear", the result is
            // "L1_W3_Shear.txt" in ExportDirectory.
            string fileName = string.Format("{0}_{1}_{2}.txt", lotId, waferId, testTypeName);
            string newName = Path.Combine(ExportDirectory, fileName);

            if (File.Exists(newName))
            {
                RenameExistingFilesWithThisName(newName);
            }
            Trace.WriteLine(string.Format("Saving('{0}')", newName));
            using (StreamWriter sw = File.CreateText(newName))
            {
                // The machine line appears once per file. Each method group below adds its own
                // header block followed by one row per measurement.
                sw.WriteLine(string.Format("Machine type;{0},{1}", testerName, testerSerialNumber));
                
                foreach (KeyValuePair<string, List<IMeasurement>> kvp in measurementsByMethodName)
                {
                    List<IMeasurement> value = kvp.Value;
                    // The sensor, date, user and limits for the whole block come from the group's
                    // first measurement only.
                    IMeasurement firstMeasurement = value[0];
                    ISensor sensor = firstMeasurement.SensorAssembly.Sensor;
                    sw.WriteLine(string.Format("Sensor Name;{0};{1}", sensor.Name,sensor.SerialNumber));
                    sw.WriteLine(string.Format("LotID;{0}", lotId));
                    sw.WriteLine(string.Format("Date;{0:dd/MM/yyyy}", firstMeasurement.StartTime));
                    User user = firstMeasurement.User;
                    sw.WriteLine(string.Format("User name;{0}", user.Name));
                    SPCWarnings spcWarnings = firstMeasurement.Method.SPCWarnings;
                    // The same Custom result type is used for the limits and for the values, so
                    // pass and fail compare like with like.
                    const TestResultType SsbTestResultType = TestResultType.Custom;
                    double? lfl = spcWarnings.GetLowerFailLimit(SsbTestResultType);
                    double? ufl = spcWarnings.GetUpperFailLimit(SsbTestResultType);
                    int lastSequenceNr = -1;
                    foreach (var measurement in value)
                    {
                        double valueCustom = TestResultUtils.GetTestResult(measurement.TestResults, SsbTestResultType);
                        // The written number is the Custom value divided by this constant times
                        // NewtonPerGramForce. The unit label "gf/mil²" in the row is fixed text.
                        var valueMennessosDune = valueCustom / (1.5500031000061998e+09 * SiUnitsBase.NewtonPerGramForce);
                        // A row looks like "7;0.123456;gf/mil²;Pass". Pass or Fail is judged on
                        // the raw Custom value, not on the scaled one.
                        string columns = string.Format(
                            "{0};{1:F6};gf/mil²;{2}", 
                            measurement.SequenceNr,
                            valueMennessosDune,
                            HasPassed(lfl, ufl, valueCustom) ? "Pass" : "Fail"
                        );
                        // Only a sequence number equal to the row just before it is skipped, so
                        // repeats that are not next to each other are all written.
                        if (lastSequenceNr != measurement.SequenceNr)
                        {
                            sw.WriteLine(columns);
                            lastSequenceNr = measurement.SequenceNr;
                        }
                        else
                        {
                            Trace.WriteLine(string.Format("Skipping nth instance of '{0}'", columns));
                        }
                    }
                }
                sw.Close();
            }
        }

        #endregion
    }
}
