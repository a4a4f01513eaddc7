/*
 * Keeps the SPC database in step with the application and copies its files for backup and restore.
 * CheckVersionAndThrow compares the stored version with the target 62, and UpdateVersions runs
 * numbered SQL scripts one step at a time up to that target. Backup and Restore find the directory
 * that holds the database files from the connection string. For LocalDB they stop the instance and
 * copy the files in-process; otherwise ExecuteOfflineDatabaseCommands stops the SQL Server
 * services, runs copy commands in an elevated shell and starts the services again. Version updates
 * run under syncObject, which the other parts of this class also lock.
 */
namespace WELRORA.DatabaseFunctionality
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity.Core;
    using System.Data.Entity.Core.EntityClient;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.ServiceProcess;
    using SharedClasses;
    using SigmaInterfaces;
    using SPCDatabase;
    using SPCDatabase.Extensions;
    using WELRORA.Autograding.ServiceUI;
    using WELRORA.CondorSigma;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;
    using DatabaseFunctionality.TesterRepository;
    using MartinCostello.SqlLocalDb;

    /// <summary>
    /// This object encapsulates all database functions and
    /// can be either fully instantiated by using the IDatabaseParameters or
    /// instantiated by using the IMachineInterface and IApplicationDataProvider
    /// </summary>
    public partial class CollectedDatabaseFunctions : ITesterRepository, ISPCDataProviderInterface, ISupportsGetOverView, ILookupResultCodesService, IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Runs one update script per version step, from the current DatabaseVersion up to 62. For
        /// example, at version 59 it runs update_v059_v060.sql, then update_v060_v061.sql, then
        /// update_v061_v062.sql. A version of 0 runs nothing, and a version of 62 or above runs no
        /// script at all. Every script gets databaseName and the data source from
        /// GetDataSourceName.
        /// </summary>
        private void UpdateVersions(bool backupPriorToUpdate, string databaseName)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                this.LogSend(Utils45.GetNameOfCallingFunction(MethodBase.GetCurrentMethod().Name));
            }
            // we cannot rely on a backup existing, but anyways please do a backup before updating the scripts!
            if (backupPriorToUpdate)
            {
                // The folder name carries a timestamp, the assembly version and the version before
                // the update, so runs at different times write to different folders under
                // AutomaticBackupsDir.
                string backupDir = Path.Combine(this._databaseFunctionalityParameters.AutomaticBackupsDir, "SpcDatabase_" + this.DatabaseVersionIdentifierString);
                this.Backup(backupDir);
            }

            // The lock keeps the scripts and the version re-reads from interleaving with other
            // calls on this object that take syncObject.
            lock (this.syncObject)
            {
                string datasourceName = this.GetDataSourceName();
                if (this.DatabaseVersion != 0)
                {
                    for (int dbVersionCurrent = this.DatabaseVersion; dbVersionCurrent < 62; dbVersionCurrent = dbVersionCurrent + 1)
                    {
                        string sqlUpdateScript = string.Format("update_v{0:D3}_v{1:D3}.sql", dbVersionCurrent, dbVersionCurrent + 1);
                        Utils.ReportProgress(string.Format("Executing '{0}'", sqlUpdateScript));
                        string sqlScriptPathName = Path.Combine(this.directoryWithDatabaseScripts, sqlUpdateScript);
                        Utils.ExecuteSqlScriptFromFile(datasourceName, sqlScriptPathName, databaseName);

                        // The script itself must raise the stored version. If the re-read value is
                        // not exactly one step higher, the chain stops with
                        // ExecutionOfSqlScriptFailed, so later scripts never run on a database
                        // left at an unexpected version.
                        this.GetDatabaseVersionNumber();
                        if (this.DatabaseVersion != dbVersionCurrent + 1)
                        {
                            throw new CollectedDatabaseFunctionsException("Execution of '" + sqlUpdateScript + "' failed", ApplicationErrorsDb.ExecutionOfSqlScriptFailed);
                        }
                        Utils.ReportProgress(string.Format("Database updated to version {0}", this.DatabaseVersion));
                    }
                }
            }
        }
        /// <summary>
        /// Builds a name of the form &lt;timestamp&gt;_AssemblyVersion_&lt;assembly
        /// version&gt;_DatabaseVersion_&lt;n&gt;. It uses the current time, the version of the
        /// assembly that defines the runtime type and the stored database version. Each read takes
        /// DateTime.Now anew, so two reads can give different names.
        /// </summary>
        public string DatabaseVersionIdentifierString
        {
            get
            {
                var assemblyVersion = Assembly.GetAssembly(this.GetType()).GetName().Version;
                return string.Format("{0}_AssemblyVersion_{1}_DatabaseVersion_{2}", Utils.FormatDateTimeForFileName(DateTime.Now), assemblyVersion, this.DatabaseVersion);
            }
        }

        /// <summary>
        /// Copies every top-level file in the directory of the database's physical file into
        /// dstDir, overwriting files of the same name, and then checks the copy. dstDir is created
        /// if it is missing.
        /// </summary>
        public void Backup(string dstDir)
        {
            if (!Directory.Exists(dstDir))
            {
                Directory.CreateDirectory(dstDir);
            }
            string connection = this.GetQueryCommandConnectionString();

            var isLocalDB = connection.IsLocalDb();
            string srcDir = Path.GetDirectoryName(this.GetPhysicalLocation(connection, isLocalDB));

            Utils.ReportProgress(
                "Backing up database from '" + srcDir + "' to '" + dstDir + "' via separate process with admin privileges ...");

            if (isLocalDB)
            {
                SqlConnectionStringBuilder localDBconnectionStringBuilder = connection.ToSqlConnectionStringBuilder();
                if (localDBconnectionStringBuilder != null)
                {
                    // The instance name is the data source without its (localdb)\ prefix; for
                    // example, (localdb)\MSSQLLocalDB gives MSSQLLocalDB.
                    string instanceName = localDBconnectionStringBuilder.DataSource.Replace(@"(localdb)\", "");
                    using (SqlLocalDbApi localDb = new SqlLocalDbApi())
                    {
                        ISqlLocalDbInstanceInfo instanceInfo = localDb.GetInstanceInfo(instanceName);
                        ISqlLocalDbInstanceManager instance = instanceInfo.Manage();

                        // The instance is stopped so that its files can be copied, and it is
                        // started afterwards whether or not it was running before.
                        if (instanceInfo.IsRunning)
                        {
                            instance.Stop();
                        }
                        foreach (var file in Directory.GetFiles(srcDir))
                        {
                            var fileDest = Path.Combine(dstDir, Path.GetFileName(file));
                            File.Copy(file.ToString(), fileDest, true);
                        }
                        instance.Start();
                    }
                }
            }
            else
            {
                // On a full SQL Server the files are copied by a cmd copy command. That command
                // runs in a separate elevated process while the services are stopped.
                List<string> offlineCommands = GetCommandsBackup(srcDir, dstDir);
                this.ExecuteOfflineDatabaseCommands(offlineCommands);
            }

            // Both paths end here, so a copy that did not reach dstDir is raised as a BackupFailed
            // error, flagged to be shown in a message box.
            if (!Utils.FilesHaveBeenCopied(srcDir, dstDir))
            {
                throw new CollectedDatabaseFunctionsException(
                    "Failed to backup '" + srcDir + "'. Maybe you do not have sufficient user rights",
                    ApplicationErrorsDb.BackupFailed)
                {
                    ShowInMessageBox = true
                };
            }
        }

        /// <summary>
        /// The paths are placed between double quotes on a cmd line, where a quote inside a path
        /// would end the quoting early. Such a path is rejected with ArgumentException, and null
        /// entries are skipped.
        /// </summary>
        private static void EnsurePathsUsableInCommand(params string[] paths)
        {
            foreach (string path in paths)
            {
                if (path != null && path.IndexOf('"') >= 0)
                {
                    throw new ArgumentException("Path contains a quote character: " + path);
                }
            }
        }

        /// <summary>
        /// Builds a single cmd line. For example, srcDir C:\Db and dstDir D:\Bak give copy
        /// "C:\Db\*.*" "D:\Bak\" /y, where /y overwrites without prompting.
        /// </summary>
        private static List<string> GetCommandsBackup(string srcDir, string dstDir)
        {
            EnsurePathsUsableInCommand(srcDir, dstDir);
            List<string> offlineCommands = new List<string>
            {
                @"copy " + "\"" + srcDir + "\\*.*" + "\"" + " " + "\"" + dstDir + "\\" + "\"" + " /y"
            };
            return offlineCommands;
        }

        /// <summary>
        /// With backupPriorToRestore, the current files in dstDir are first copied to the automatic
        /// backup folder and only then overwritten from srcDir. That order matters because the
        /// second copy replaces the very files the first one saves. All three paths are checked for
        /// quotes, even when the backup folder is not used.
        /// </summary>
        private List<string> GetCommandsRestore(string srcDir, string dstDir, string automaticBackupDirectoryDatabase)
        {
            EnsurePathsUsableInCommand(srcDir, dstDir, automaticBackupDirectoryDatabase);
            if (this.backupPriorToRestore)
            {
                var cmd = new List<string>();
                cmd.Add(@"copy " + "\"" + dstDir + "\\*.*" + "\"" + " " + "\"" + automaticBackupDirectoryDatabase + "\\" + "\"" + " /y");
                cmd.Add(@"copy " + "\"" + srcDir + "\\*.*" + "\"" + " " + "\"" + dstDir + "\\" + "\"" + " /y");

                return cmd;
            }
            else
            {
                var cmd = new List<string>();
                cmd.Add(@"copy " + "\"" + srcDir + "\\*.*" + "\"" + " " + "\"" + dstDir + "\\" + "\"" + " /y");
                return cmd;
            }
        }

        /// <summary>
        /// Replaces the files in the live database directory with those in srcDir. The automatic
        /// backup folder is created in every case, even when backupPriorToRestore is false and
        /// nothing is written there.
        /// </summary>
        public void Restore(string srcDir, string automaticBackupDirectory)
        {

            string connection = this.GetQueryCommandConnectionString();

            var isLocalDB = connection.IsLocalDb();
            string dstDir = Path.GetDirectoryName(this.GetPhysicalLocation(connection, isLocalDB));

            string automaticBackupDirectoryDatabase = Path.Combine(automaticBackupDirectory, "SpcDatabase_" + this.DatabaseVersionIdentifierString);
            if (!Directory.Exists(automaticBackupDirectoryDatabase))
            {
                Directory.CreateDirectory(automaticBackupDirectoryDatabase);
            }

            Utils.ReportProgress("Restoring database from '" + srcDir + "' via separate process with admin privileges ...");

            if (isLocalDB)
            {
                SqlConnectionStringBuilder localDBconnectionStringBuilder = connection.ToSqlConnectionStringBuilder();
                if (localDBconnectionStringBuilder != null)
                {
                    string instanceName = localDBconnectionStringBuilder.DataSource.Replace(@"(localdb)\", "");
                    using (SqlLocalDbApi localDb = new SqlLocalDbApi())
                    {
                        ISqlLocalDbInstanceInfo instanceInfo = localDb.GetInstanceInfo(instanceName);
                        ISqlLocalDbInstanceManager instance = instanceInfo.Manage();

                        // The LocalDb instance is stopped so its files can be replaced. It is always
                        // started again afterwards, even if it was not running before.
                        if (instanceInfo.IsRunning)
                        {
                            instance.Stop();
                        }
                        // Doing the copies inside try/finally restarts the instance even if a copy
                        // throws, for example on a locked or missing file.
                        try
                        {
                            if (this.backupPriorToRestore)
                            {
                                foreach (var file in Directory.GetFiles(dstDir))
                                {
                                    File.Copy(file, Path.Combine(automaticBackupDirectoryDatabase, Path.GetFileName(file)), true);
                                }
                            }
                            foreach (var file in Directory.GetFiles(srcDir))
                            {
                                File.Copy(file, Path.Combine(dstDir, Path.GetFileName(file)), true);
                            }
                        }
                        finally
                        {
                            instance.Start();
                        }
                    }
                }
            }
            else
            {
                List<string> offlineCommands = GetCommandsRestore(srcDir, dstDir, automaticBackupDirectoryDatabase);
                this.ExecuteOfflineDatabaseCommands(offlineCommands);
            }
        }

        /// <summary>
        /// Stops the default and Express SQL Server services, runs the given commands and starts
        /// those services again, all in one elevated cmd process. Each flag is true when a service
        /// with that name is installed, whether or not it is running. The commands are joined with
        /// &amp;, so each runs even if an earlier one failed. The runas verb asks for administrator
        /// rights, and WaitForExit blocks until the whole chain has ended.
        /// </summary>
        private void ExecuteOfflineDatabaseCommands(IEnumerable<string> offlineCommands)
        {
            var services = ServiceController.GetServices();
            bool isDefaultSqlServerServiceRunning = services.Any(s => s.ServiceName == "MSSQLSERVER");
            bool isExpressSqlServerServiceRunning = services.Any(s => s.ServiceName == "MSSQL$SQLEXPRESS");

            List<string> commands = new List<string>();

            if (isDefaultSqlServerServiceRunning)
            {
                commands.Add("net stop \"SQL Server (MSSQLSERVER)\" /y");
            }

            if (isExpressSqlServerServiceRunning)
            {
                commands.Add("net stop \"SQL Server (SQLEXPRESS)\" /y");
            }

            // The copy commands sit between the stops and the starts, so the database files are
            // not in use while they are copied.
            commands.AddRange(offlineCommands);

            if (isDefaultSqlServerServiceRunning)
            {
                commands.Add("net start \"SQL Server (MSSQLSERVER)\" /y");
            }

            if (isExpressSqlServerServiceRunning)
            {
                commands.Add("net start \"SQL Server (SQLEXPRESS)\" /y");
            }

            string batchfileContents = "/c " + string.Join(" & ", commands.ToArray());
            ProcessStartInfo processInfo = new ProcessStartInfo("cmd.exe", batchfileContents)
            {
                Verb = "runas",
                WindowStyle = ProcessWindowStyle.Hidden
            };
            Process thecommand = new Process();
            thecommand.StartInfo = processInfo;

            using (Process shellCommand = thecommand)
            {
                shellCommand.Start();
                shellCommand.WaitForExit();
            }
        }

        /// <summary>
        /// Returns true only when the stored version is exactly 62. A
        /// CollectedDatabaseFunctionsException, such as a too-high version, is reported and gives
        /// false. An outdated version gives false without any report, and a failed connection is
        /// handled as expected and also gives false. Any other exception passes to the caller.
        /// </summary>
        public bool CheckVersion()
        {
            try
            {
                this.CheckVersionAndThrow();
                return true;
            }
            catch (CollectedDatabaseFunctionsException ex)
            {
                Utils.HandleException(ex, false);
                return false;
            }
            catch (DatabaseShouldBeUpgradedException)
            {
                return false;
            }
            catch (EntityException ex)
            {
                Utils.HandleExpectedException(ex);
                return false;
            }
        }

        /// <summary>
        /// Tells whether the database can be reached and holds a version number, not whether that
        /// version matches. Without a data context it returns false at once. Outdated and too-new
        /// versions are tolerated by swallowing their exceptions, so the result then depends only
        /// on DatabaseVersion being non-zero. Any other exception gives false.
        /// </summary>
        public bool CheckIfAvailable()
        {
            if (this._dataContext == null)
            {
                return false;
            }
            try
            {
                this.CheckVersionAndThrow();
            }
            catch (CollectedDatabaseFunctionsException ex)
            {
                Utils.HandleExpectedException(ex);
            }
            catch (DatabaseShouldBeUpgradedException)
            {
            }
            catch (EntityException ex)
            {
                // this happens if the database server or the database does not exist
                Utils.HandleExpectedException(ex);
                return false;
            }
            catch (Exception ex)
            {
                Utils.HandleExpectedException(ex);
                return false;
            }

            if (this.DatabaseVersion == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the version only while it is still 0, then compares it with 62, which must match
        /// the loop bound in UpdateVersions. Below 62 it throws DatabaseShouldBeUpgradedException
        /// carrying an action. Given a parent window, that action runs UpdateDatabase without a
        /// prior backup inside a modal wait window, reports any failure and returns true. Above 62
        /// it throws VersionMismatch.
        /// </summary>
        private void CheckVersionAndThrow()
        {
            if (this.DatabaseVersion == 0)
            {
                this.GetDatabaseVersionNumber();
            }

            if (this.DatabaseVersion < 62)
            {
                string callingFunction = Utils45.GetNameOfCallingFunction(MethodBase.GetCurrentMethod().Name);
                throw new DatabaseShouldBeUpgradedException(string.Format("Database should be updated from version {0} to version {1}", this.DatabaseVersion, 62), (parent =>
                {
                    new WindowModalPleaseWait(parent, Resources.Please_wait_while_the_database_is_being_updated, null).doAction(
                        (() =>
                    {
                        Utils45.LogStartBackgroundTask(this, "Update database", "CheckVersionAndThrow");
                        try
                        {
                            this.UpdateDatabase(backupPriorToUpdate: false);
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex, false);
                        }
                    }));

                    return true;
                }))
                {
                    Accumulate = true
                };
            }
            if (this.DatabaseVersion > 62)
            {
                throw new CollectedDatabaseFunctionsException(string.Format("The database version is {0}. This application however expects database version {1}", this.DatabaseVersion, 62), ApplicationErrorsDb.VersionMismatch);
            }
        }

        #region Methods
        /// <summary>
        /// Writes outgoing trace lines marked with &gt;, prefixed by a timestamp and the runtime
        /// type name. LogReceive below uses &lt; for incoming lines.
        /// </summary>
        protected void LogSend(string msg)
        {
            Trace.WriteLine(Utils.Timestamp + " > " + GetType().Name + "." + msg);
        }
        protected void LogReceive(string msg)
        {
            Trace.WriteLine(Utils.Timestamp + " < " + GetType().Name + "." + msg);
        }
        #endregion

        #region Menu item clicks

#pragma warning disable 612, 618
        /// <summary>
        /// Each menu handler below first logs the operator action and then reports any exception
        /// instead of letting it escape the handler. This one builds result code images in
        /// ResultcodeImagesDir.
        /// </summary>
        private void miGenerateResultCodeImages_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "miGenerateResultCodeImages_Click");
            try
            {
                this.PopulateResultCodeGroups(this._databaseFunctionalityParameters.ResultcodeImagesDir);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
#pragma warning restore 612, 618

        private void miRepopulateMethods_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "miRepopulateMethods_Click");
            try
            {
                // Sample methods are generated from the method types the provider settings make
                // available, then added as new methods.
                List<IMethod> methodData = ExampleData.GenerateSampleMethods(this._spcDataProviderSettings.AvailableMethodTypes);
                this.AddNewMethods(methodData);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void miPopulateUsers_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "miPopulateUsers_Click");
            try
            {
                this.PopulateUsers();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
        #endregion
    }
}
