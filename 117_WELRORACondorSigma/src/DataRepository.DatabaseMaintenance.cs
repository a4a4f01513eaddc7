/*
 * Maintains the database behind the repository: it counts rows, reads column metadata, creates,
 * deletes, upgrades, backs up and restores the database, and resolves the methods of automations.
 * Query and schema methods write a verbose trace line and take the syncObject lock before touching
 * the shared _dataContext. CheckVersion and CheckIfAvailable go through CheckVersionAndThrow,
 * which reads DatabaseVersion and compares it with the expected version 62. A lower version raises
 * an upgrade exception whose callback runs UpdateDatabase, which applies one update script per
 * version step. Backup and Restore copy every file in the database folder while the server is
 * stopped, either through the LocalDB API or through an elevated command shell that stops and
 * starts the SQL Server services.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Data.Entity.Core;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using AutomationModel;
using AutomationModel.Entries;
using MartinCostello.SqlLocalDb;
using WELRORA.PluggableDeviceFactory.DeviceD;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.SPCDatabase.Extensions;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Repository of methods, machines, options, recipes, contacts, ...
    /// </summary>
    public partial class DataRepository : IDataRepository, INotifyPropertyChanged, IDisposable
    {
        #region Public methods

        /// <summary>
        /// Finds out what the latest history number (last digit of the RTF file name without extension) of the tester is.
        /// Used during start up: otherwise, the first count assigns the previous history number to the tester result.
        /// </summary>
        /// <returns>the latest history number of the tester settings. Can be 0 if the Tester Setting History table is empty in the database.</returns>
        public int GetLatestTesterHistoryNumber()
        {
            // Logging runs before the lock is taken, so the trace line appears even while another
            // thread holds syncObject.
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            // The lock serializes every use of the shared _dataContext, because an Entity
            // Framework object context is not thread-safe.
            lock (syncObject)
            {
                var temps = _dataContext.THIS_TesterSettingHistory.Select(history => history.THIS_TesterHistoryNr);
                if (temps == null) return 0;
                // An empty table returns 0 here, because Max over an empty sequence cannot produce
                // an int. This is the documented start-up value when no history exists.
                if (temps.Count() == 0) return 0;
                // Returns the highest history number, not the most recently inserted row. For
                // example, stored numbers 1, 4 and 2 give 4.
                return temps.Max();
            }
        }

        /// <summary>
        /// Obtain the total number of methods.
        /// </summary>
        /// <returns></returns>
        private int GetMethodsCount()
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                // Count() on the entity set is turned into a COUNT query on the server, so the
                // rows are not loaded into memory.
                var methods = _dataContext.METH_Methods;
                if (methods == null) return 0;
                return methods.Count();
            }
        }

        /// <summary>
        /// Obtain the total number of result codes groups.
        /// </summary>
        /// <returns></returns>
        private int GetResultCodeGroupCount()
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                var groups = _dataContext.RCGR_ResultcodeGroups;
                if (groups == null) return 0;
                return groups.Count();
            }
        }

        /// <summary>
        /// Obtain the total number of samples.
        /// </summary>
        /// <returns></returns>
        private int GetSampleCount()
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                var samples = _dataContext.SAMP_Samples;
                if (samples == null) return 0;
                return samples.Count();
            }
        }

        /// <summary>
        /// Obtain the total number of tester settings in the database.
        /// These are the ones currently in the database, not the ones that have been in the database.
        /// </summary>
        /// <returns></returns>
        private int GetTesterSettingCount()
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                // Counts only the rows currently in TSET_TesterSetting. Earlier settings kept in
                // the history table are not included.
                var users = _dataContext.TSET_TesterSetting;
                if (users == null) return 0;
                return users.Count();
            }
        }

        /// <summary>
        /// Obtain the total number of users.
        /// </summary>
        /// <returns></returns>
        private int GetUsersCount()
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                var users = _dataContext.USER_Users;
                if (users == null) return 0;
                return users.Count();
            }
        }

        /// <summary>
        /// Obtain the total number of user groups.
        /// </summary>
        /// <returns></returns>
        private int GetUserGroupCount()
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                var userGroups = _dataContext.UGRP_UserGroups;
                if (userGroups == null) return 0;
                return userGroups.Count();
            }
        }

        /// <summary>
        /// CallerMemberName fills in the name of the calling member. A property setter that calls
        /// OnPropertyChanged() with no argument therefore raises the event for that property's own
        /// name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Runs its cleanup only once, and only when called with disposing set to true. On that
        /// path, pending changes are saved before the context is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Dispose managed state (managed objects).
                    if (_dataContext != null)
                    {
                        try
                        {
                            // Pending changes are written before the context goes away, because
                            // the changes are lost once it is disposed.
                            SavePendingChanges();
                        }
                        catch (DatabaseShouldBeUpgradedException exception)
                        {
                            // A database that still needs an upgrade, or a collected database
                            // error, is only logged here. Disposal then continues and the context
                            // is still released.
                            Utils.HandleExpectedException(exception);
                        }
                        catch (CollectedDatabaseFunctionsException exception)
                        {
                            Utils.HandleExpectedException(exception);
                        }
                        _dataContext.Dispose();
                        // Clearing the field makes later null checks, such as the one in
                        // CheckIfAvailable, treat the repository as having no context.
                        _dataContext = null;
                    }
                    // Because the flag is set only inside the disposing branch, a call with
                    // disposing set to false leaves the object free to be disposed again later.
                    _disposed = true;
                }
            }
        }

        /// <summary>
        /// Obtain maximum length of string column.
        /// </summary>
        /// <param name="entityType"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public int GetMaxLength(Type entityType, string columnName)
        {
            // Reads the conceptual (CSpace) model rather than querying the database, so the limit
            // comes from the entity metadata loaded by the context.
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                // Stays 0 when no entity, no matching string column or no MaxLength value is
                // found, or when reading the metadata throws.
                int maxLength = 0;
                try
                {
                    // directly obtain the maximum length by iterating over all items and their properties:
                    // if a property is of type 'EdmProperty', its name is equal to 'columnName', and its type 
                    // is String, then more then likely we have found the one and its length is the value of the facet below

                    var maxLengths =
                        _dataContext.MetadataWorkspace.GetItems(dataSpace: DataSpace.CSpace)
                        .Where(meta => meta.BuiltInTypeKind == BuiltInTypeKind.EntityType && ((EntityType)meta).Name == entityType.Name)
                        .Select(meta => ((EntityType)meta).Properties)
                        .SelectMany(meta => meta, (meta, property) => new { meta, property })
                        .Where(a => a.property.Name == columnName && a.property.TypeUsage.EdmType.Name == "String")
                        .Select(a => a.property.TypeUsage.Facets["MaxLength"].Value);
                    // An entity is matched only by its simple type name, and a column only by its
                    // name and the EDM type name "String". Non-string columns therefore always
                    // give 0.
                    if (maxLengths.Count() > 0)
                    {
                        var result = maxLengths.FirstOrDefault();
                        if (result != null)
                        {
                            // A column declared with a fixed length, such as nvarchar(50), stores
                            // an Int32 facet value and yields 50. Any other kind of facet value is
                            // treated as having no limit and gives int.MaxValue.
                            if (result.GetType() == typeof(Int32))
                            {
                                maxLength = Convert.ToInt32(result);
                            }
                            else
                            {
                                maxLength = int.MaxValue;
                            }
                        }
                    }
                }
                catch (System.Exception exception)
                {
                    // Errors are logged without a message box, and the method falls back to
                    // returning 0.
                    exception.HandleException(showInMessageBox: false);
                }
                return maxLength;
            }
        }
        /// <summary>
        /// Create a new, empty database using the specified connection string.
        /// 
        /// The connection string is obtained from
        /// <see cref="GetDataSourceName"/>.
        /// 
        /// </summary>
        /// <param name="connectionString">the connectionString to the database</param>
        /// <param name="directoryWithDatabaseScripts">The directory where the database scripts reside</param>
        /// <param name="databaseDirectory">The directory in which the database will be located</param>
        /// <param name="databaseName">The name of the database</param>
        /// <returns></returns>
        public string CreateDatabase(string connectionString, string directoryWithDatabaseScripts, string databaseDirectory, string databaseName, CancellationToken cancellationToken)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                // Drops the reference to the current context before the new database is built.
                // Later access therefore depends on a context being set up again.
                _dataContext = null;

                // The call and all of its arguments are written to the trace so that a failed
                // creation can be reproduced.
                string s1 = $"{Utils45.GetNameOfCallingFunction()}(connectionString = '{connectionString}', directoryWithDatabaseScripts = '{directoryWithDatabaseScripts}', databaseDirectory = '{databaseDirectory}', databaseName = '{databaseName}')";
                Trace.WriteLine(s1);

                // The creation script is tied to the expected database version 62. The D4 format
                // pads it to "0062", which gives the file name SPCDatabaseVersion0062.sql.
                string scriptNumber = string.Format("{0:D4}", 62);
                string databaseScriptFile = string.Format("SPCDatabaseVersion{0}.sql", scriptNumber);
                Utils.ReportProgress($"Executing '{databaseScriptFile}' with database directory '{databaseDirectory}'");
                var combinedPathName = Path.Combine(directoryWithDatabaseScripts, databaseScriptFile);
                // Without a database directory, the overload that takes no directory is used, and
                // the server decides where the database files are placed.
                if (!String.IsNullOrEmpty(databaseDirectory))
                {
                    Utils.ExecuteSqlScriptFromFile(connectionString, combinedPathName, databaseDirectory, databaseName);
                }
                else
                {
                    Utils.ExecuteSqlScriptFromFile(connectionString, combinedPathName, databaseName);
                }
                Utils.ReportProgress("Database has been created. Wait and then check if database file is available.");
                // Creation is given ten seconds to settle before the file is looked for. The
                // cancellation token lets a caller stop this wait.
                Utils.Wait("Waiting for the database", TimeSpan.FromSeconds(10), cancellationToken);

                try
                {
                    // Example: databaseDirectory "C:\Data" and databaseName "SPCDatabase" give
                    // "C:\Data\SPCDatabase.mdf". Without a directory the server chose the folder,
                    // so the server is asked where the file is.
                    var databaseFilePath = !String.IsNullOrEmpty(databaseDirectory)
                        ? Path.Combine(databaseDirectory, databaseName + ".mdf")
                        : Utils.GetDatabasePhysicalLocation(new SqlConnectionStringBuilder { DataSource = connectionString, IntegratedSecurity = true }.ConnectionString, databaseName);
                    // Success is judged only by whether the .mdf file exists, not by the outcome
                    // of the script. If the file is not found, null is returned.
                    if (File.Exists(databaseFilePath))
                    {
                        return databaseFilePath;
                    }

                    Utils.ReportProgress("Database file not created.");
                }
                catch (System.Data.EntityException exception)
                {
                    // Entity errors raised while locating the file are logged, and the method
                    // returns null as if no file had been created.
                    exception.HandleException(showInMessageBox: false);
                }
                return null;
            }
        }

        private string directoryWithResources
        {
            get
            {
                return machineParameters.ResourceDir;
            }
        }

        private string directoryWithDatabaseScripts
        {
            get
            {
                // The script folder is the "Database" subfolder of the machine's resource
                // directory. For example, a resource directory C:\Res gives C:\Res\Database.
                return Path.Combine(directoryWithResources, "Database");
            }
        }

        /// <summary>
        /// Delete the database.
        /// </summary>
        public void DeleteDatabase()
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                // Without a context nothing is dropped and no exception is raised. The call simply
                // returns.
                if (_dataContext != null)
                {
                    Trace.WriteLine($"database.Connection = '{_dataContext.Connection}'");
                    Utils.ReportProgress("Deleting database");
                    try
                    {

                        string connectionString = GetQueryCommandConnectionString();
                        // The context's own connection is closed first, so it does not remain open
                        // as a session on the database being dropped.
                        _dataContext.Connection.Close();


                        using (var connection = new SqlConnection(connectionString))
                        {
                            if (connection != null)
                            {
                                if (connection.State != System.Data.ConnectionState.Open)
                                {
                                    connection.Open();
                                }
                                try
                                {
                                    // The command switches to master, because the database to be
                                    // dropped cannot be the current one. SINGLE_USER WITH ROLLBACK
                                    // IMMEDIATE disconnects other sessions and rolls back their
                                    // work so that DROP can proceed. The database name is fixed as
                                    // SPCDatabase and is not taken from GetDatabaseName.
                                    var sqlCommand =
                                        "USE [master]" + Environment.NewLine +
                                        "ALTER DATABASE [SPCDatabase] SET SINGLE_USER WITH ROLLBACK IMMEDIATE" + Environment.NewLine +
                                        "DROP DATABASE [SPCDatabase]" + Environment.NewLine;
                                    var command = new SqlCommand(sqlCommand, connection);
                                    command.ExecuteNonQuery();
                                }
                                catch (Exception exception)
                                {
                                    // Errors from the drop are logged and passed on, so the context
                                    // is kept and the database is not reported as deleted.
                                    exception.HandleException(showInMessageBox: false);
                                    throw;
                                }
                                finally
                                {
                                    connection.Close();
                                }
                            }

                        }

                        // The context is released only after a successful drop. A failure skips
                        // these lines and keeps the context.
                        _dataContext.Dispose();
                        _dataContext = null;
                        Utils.ReportProgress("Database has been deleted");
                    }
                    catch (SqlException exception)
                    {
                        // Only SqlException is wrapped with the CannotDeleteDatabase error code.
                        // Any other exception from the drop reaches the caller unchanged.
                        throw new CollectedDatabaseFunctionsException(
                            "Cannot delete database",
                            ApplicationErrorsDb.CannotDeleteDatabase,
                            exception);
                    }
                }
            }
        }

        public bool CreateDatabase(string databaseDirectory, string dataSource, CancellationToken cancellationToken)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            var connectionStringDataSourceName = GetDataSourceName();
            var databaseName = GetDatabaseName();
            // A DatabaseVersion of 0 means no database has been detected. Creation is attempted
            // only in that case, and only when both the data source name and the database name are
            // known.
            if (DatabaseVersion == 0 && !String.IsNullOrEmpty(connectionStringDataSourceName) && !String.IsNullOrEmpty(databaseName))
            {
                // The data source name is passed as the connectionString argument, because the
                // string overload uses it as a server name.
                string databaseFilePath = CreateDatabase(
                    connectionString: connectionStringDataSourceName,
                    directoryWithDatabaseScripts: directoryWithDatabaseScripts,
                    databaseDirectory: databaseDirectory,
                    databaseName: databaseName,
                    cancellationToken: cancellationToken);
                if (!String.IsNullOrEmpty(databaseFilePath))
                {
                    var builder = new SqlConnectionStringBuilder();
                    builder.DataSource = connectionStringDataSourceName;
                    // For LocalDB the new .mdf file is attached directly with Windows
                    // authentication. For other servers only the catalog name is set, and the rest
                    // of the data source settings are left as they are.
                    if (IsLocalDb)
                    {
                        builder.AttachDBFilename = databaseFilePath;
                        builder.IntegratedSecurity = true;
                    }
                    builder.InitialCatalog = databaseName;
                    // Multiple active result sets are turned on, so one connection can keep
                    // several readers open at once.
                    builder.MultipleActiveResultSets = true;
                    Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    var connectionStringsSection = (ConnectionStringsSection)config.GetSection("connectionStrings");
                    // The stored value is converted to the entity-client form before it replaces
                    // the SPCDatabaseEntities entry in the executable's configuration file.
                    connectionStringsSection.ConnectionStrings["SPCDatabaseEntities"].ConnectionString = builder.ConnectionString.ToEntityConnectionString();
                    config.Save();
                    // Refreshing the section makes ConfigurationManager re-read the saved file.
                    // Without it, the old connection string would still be returned from the cache
                    // within this process.
                    ConfigurationManager.RefreshSection("connectionStrings");
                    return true;
                }
            }
            // False means nothing was created: a database already existed, a name was missing, or
            // no database file was found afterwards.
            return false;
        }
        public void UpdateDatabase(bool backupPriorToUpdate)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            try
            {
                // Refreshes DatabaseVersion before upgrading. If the context is disposed or the
                // database cannot be reached, the error is tolerated and the previous
                // DatabaseVersion is used.
                GetDatabaseVersionNumber();

            }
            catch (ObjectDisposedException exception)
            {
                Utils.HandleExpectedException(exception);
            }
            catch (System.Data.EntityException exception)
            {
                Utils.HandleExpectedException(exception);
            }
            var databaseName = GetDatabaseName();
            UpdateVersions(backupPriorToUpdate, databaseName);
        }

        private void UpdateVersions(bool backupPriorToUpdate, string databaseName)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            // The backup is taken before the lock, and its folder name includes the version that
            // existed before the upgrade.
            if (backupPriorToUpdate)
            {
                var dstDir = Path.Combine(machineParameters.AutomaticBackupsDir, "SpcDatabase_" + this.DatabaseVersionIdentifierString);
                this.Backup(dstDir);
            }
            lock (syncObject)
            {
                var dataSourceName = GetDataSourceName();
                // Version 0 means no database was found, so there is nothing to upgrade and no
                // scripts run.
                if (DatabaseVersion != 0)
                {
                    // The scripts are applied one version step at a time. For example, version 59
                    // runs update_v059_v060.sql, then update_v060_v061.sql, then
                    // update_v061_v062.sql. At version 62 or higher the loop runs no scripts.
                    for (int version = DatabaseVersion; version < 62; version++)
                    {
                        var sqlScriptFile = $"update_v{version:D3}_v{version + 1:D3}.sql";
                        Utils.ReportProgress($"Executing '{sqlScriptFile}'");
                        var path = Path.Combine(directoryWithDatabaseScripts, sqlScriptFile);
                        Utils.ExecuteSqlScriptFromFile(dataSourceName, path, databaseName);
                        // The version is re-read after each script, so every step is checked
                        // against the version actually stored in the database.
                        GetDatabaseVersionNumber();
                        // Each script must raise the version by exactly one. Otherwise an
                        // exception is thrown and the later scripts are not run.
                        if (DatabaseVersion != version + 1)
                        {
                            throw new CollectedDatabaseFunctionsException("Execution of '" + sqlScriptFile + "' failed", ApplicationErrorsDb.ExecutionOfSqlScriptFailed);
                        }
                        else
                        {
                            Utils.ReportProgress($"Database updated to version {DatabaseVersion}");
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Get an identifier with date, assembly version and database version that is needed as file name for back-ups.
        /// </summary>
        public string DatabaseVersionIdentifierString
        {
            get
            {
                // Uses the assembly of the runtime type, so a derived class defined in another
                // assembly would report that assembly's version.
                Version currentVersion = Assembly.GetAssembly(this.GetType()).GetName().Version;
                // Joins a file-name-safe timestamp with the assembly version and DatabaseVersion.
                // Two backups taken in the same second with unchanged versions get the same name.
                return $"{Utils.FormatDateTimeForFileName(DateTime.Now)}_AssemblyVersion_{currentVersion}_DatabaseVersion_{DatabaseVersion}";
            }
        }

        /// <summary>
        /// Backup database as a whole using copy.
        /// </summary>
        /// <param name="dstDir">The directory to which the database is copied.</param>
        public void Backup(string dstDir)
        {
            if (!Directory.Exists(dstDir))
            {
                Directory.CreateDirectory(dstDir);
            }

            var connectionString = GetQueryCommandConnectionString();
            bool isLocal = connectionString.IsLocalDb();
            // The source is the folder that holds the database's physical file. Every file in that
            // folder is copied, not only the database files.
            var srcDir = Path.GetDirectoryName(GetPhysicalLocation(connectionString, isLocal));
            Utils.ReportProgress("Backing up database from '" + srcDir + "' to '" + dstDir + "' via separate process with admin privileges ...");

            if (isLocal)
            {
                SqlConnectionStringBuilder builder = connectionString.ToSqlConnectionStringBuilder();
                if (builder != null)
                {
                    // Removes the LocalDB prefix to get the instance name. For example,
                    // "(localdb)\Instance1" becomes "Instance1".
                    string dataSource = builder.DataSource.Replace(@"(localdb)\", "");
                    using (SqlLocalDbApi api = new SqlLocalDbApi())
                    {
                        var info = api.GetInstanceInfo(dataSource);
                        ISqlLocalDbInstanceManager instanceManager = info.Manage();
                        // The instance is stopped so that its database files are no longer locked
                        // and can be copied.
                        if (info.IsRunning)
                        {
                            instanceManager.Stop();
                        }

                        // Copy the database files.
                        foreach (string file in Directory.GetFiles(srcDir))
                        {
                            string dest = Path.Combine(dstDir, Path.GetFileName(file));
                            // The true argument overwrites files already present in the
                            // destination folder.
                            System.IO.File.Copy(file.ToString(), dest, true);
                        }

                        // Restart the database instance.
                        instanceManager.Start();
                    }
                }
            }
            else
            {
                // A full server cannot be stopped through the LocalDB API. Instead, the copy runs
                // in an elevated shell between service stop and start commands.
                List<string> commands = GetCommandsBackup(srcDir, dstDir);
                ExecuteOfflineDatabaseCommands(commands);
            }

            // The copy is checked afterwards, because the elevated shell reports no result. A
            // mismatch produces a message-box error that mentions user rights.
            if (!Utils.FilesHaveBeenCopied(srcDir, dstDir))
            {
                throw new CollectedDatabaseFunctionsException("Failed to backup '" + srcDir + "'. Maybe you do not have sufficient user rights", ApplicationErrorsDb.BackupFailed)
                {
                    ShowInMessageBox = true
                };
            }
        }

        private static List<string> GetCommandsBackup(string srcDir, string dstDir)
        {
            List<string> commands = new List<string>();
            // Builds one shell copy command. For example, C:\Db and D:\Bak give: copy "C:\Db\*.*"
            // "D:\Bak\" /y. The /y switch stops the overwrite prompt, which would otherwise wait
            // forever in the hidden window.
            commands.Add("copy \"" + srcDir + @"\*.*" + "\" \"" + dstDir + "\\\" /y");
            return commands;
        }

        private List<string> GetCommandsRestore(string srcDir, string dstDir, string automaticBackupDirectoryDatabase)
        {
            // When backupPriorToRestore is set, the current database files are first copied into
            // the automatic backup folder. Only then are they overwritten by the files from the
            // source.
            if (backupPriorToRestore)
            {
                List<string> commands = new List<string>();
                // old database is backed up before restoring
                commands.Add("copy \"" + dstDir + @"\*.*" + "\" \"" + automaticBackupDirectoryDatabase + "\\\" /y");
                commands.Add("copy \"" + srcDir + @"\*.*" + "\" \"" + dstDir + "\\\" /y");
                return commands;
            }
            else
            {
                List<string> commands = new List<string>();
                commands.Add("copy \"" + srcDir + @"\*.*" + "\" \"" + dstDir + "\\\" /y");
                return commands;
            }
        }

        /// <summary>
        /// Restore database as a whole using copy.
        /// </summary>
        /// <param name="srcDir">the full directory specification where to find the database with method files, and parameter files (e.g. the Datafile directory)</param>
        public void Restore(string srcDir, string automaticBackupDirectory)
        {
            var connectionString = GetQueryCommandConnectionString();
            bool isLocal = connectionString.IsLocalDb();
            // The destination is the folder of the live database file, so the restored files
            // replace the current database in place.
            string dstDir = Path.GetDirectoryName(GetPhysicalLocation(connectionString, isLocal));
            string automaticBackupDirectoryDatabase = Path.Combine(automaticBackupDirectory, "SpcDatabase_" + DatabaseVersionIdentifierString);
            // The automatic backup folder is created even when backupPriorToRestore is off and
            // nothing is copied into it.
            if (!Directory.Exists(automaticBackupDirectoryDatabase))
            {
                Directory.CreateDirectory(automaticBackupDirectoryDatabase);
            }

            Utils.ReportProgress("Restoring database from '" + srcDir + "' via separate process with admin privileges ...");

            if (isLocal)
            {
                SqlConnectionStringBuilder builder = connectionString.ToSqlConnectionStringBuilder();
                if (builder != null)
                {
                    // As in Backup: the LocalDB instance is stopped so its files can be replaced,
                    // and started again afterwards.
                    string dataSource = builder.DataSource.Replace(@"(localdb)\", "");
                    using (SqlLocalDbApi api = new SqlLocalDbApi())
                    {
                        var info = api.GetInstanceInfo(dataSource);
                        ISqlLocalDbInstanceManager instanceManager = info.Manage();
                        if (info.IsRunning)
                        {
                            instanceManager.Stop();
                        }
                        try
                        {
                            // The current files are saved before any of them are overwritten. This
                            // order keeps a copy of the database that existed before the restore.
                            if (backupPriorToRestore)
                            {
                                foreach (string file in Directory.GetFiles(dstDir))
                                {
                                    System.IO.File.Copy(file, Path.Combine(automaticBackupDirectoryDatabase, Path.GetFileName(file)), true);
                                }
                            }
                            foreach (string file in Directory.GetFiles(srcDir))
                            {
                                System.IO.File.Copy(file, Path.Combine(dstDir, Path.GetFileName(file)), true);
                            }
                        }
                        finally
                        {
                            // Restarting in finally brings the instance back up even if a copy
                            // fails partway through.
                            instanceManager.Start();
                        }
                    }
                }
            }
            else
            {
                // No check like the one in Backup follows here, so a failed copy in the elevated
                // shell goes unreported.
                List<string> commands = GetCommandsRestore(srcDir, dstDir, automaticBackupDirectoryDatabase);
                ExecuteOfflineDatabaseCommands(commands);
            }
        }

        private void ExecuteOfflineDatabaseCommands(IEnumerable<string> offlineCommands)
        {
            var services = ServiceController.GetServices();
            // Only the default instance and the SQLEXPRESS named instance are looked for among the
            // installed services. On a machine with neither, the offline commands run without any
            // service being stopped.
            bool mssqlserver = services.Any(s => s.ServiceName == "MSSQLSERVER");
            bool mssqlexpressserver = services.Any(s => s.ServiceName == "MSSQL$SQLEXPRESS");

            List<string> commands = new List<string>();
            if (mssqlserver)
            {
                commands.Add(@"net stop ""SQL Server (MSSQLSERVER)"" /y");
            }
            if (mssqlexpressserver)
            {
                commands.Add(@"net stop ""SQL Server (SQLEXPRESS)"" /y");
            }

            // The given commands run between the stop and start commands, so the database files
            // are not held open by the server while they are copied.
            commands.AddRange(offlineCommands);

            if (mssqlserver)
            {
                commands.Add(@"net start ""SQL Server (MSSQLSERVER)"" /y");
            }
            if (mssqlexpressserver)
            {
                commands.Add(@"net start ""SQL Server (SQLEXPRESS)"" /y");
            }
            // The " & " separator makes cmd run each command even when an earlier one fails. A
            // failed copy therefore still lets the services restart.
            string arguments = "/c " + String.Join(" & ", commands.ToArray());
            ProcessStartInfo startInfo = new ProcessStartInfo("cmd.exe", arguments);
            // The "runas" verb asks Windows to start the shell with administrator rights, so the
            // user may see an elevation prompt.
            startInfo.Verb = "runas";
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;

            using (Process process = new Process { StartInfo = startInfo })
            {
                process.Start();
                // Blocks until the whole command chain has finished. The exit code is not read.
                process.WaitForExit();
            }
        }

        /// <summary>
        /// Returns true only when the stored version equals 62. A database that needs an upgrade
        /// gives false silently, and other exception types reach the caller.
        /// </summary>
        public bool CheckVersion()
        {
            try
            {
                CheckVersionAndThrow();
                return true;

            }
            catch (CollectedDatabaseFunctionsException exception)
            {
                exception.HandleException(showInMessageBox: false);
                return false;
            }
            catch (DatabaseShouldBeUpgradedException)
            {
                return false;
            }
            catch (System.Data.EntityException exception)
            {
                Utils.HandleExpectedException(exception);
                return false;
            }
        }

        public bool CheckIfAvailable()
        {
            // Without a context the database counts as unavailable, and no query is attempted.
            if (_dataContext == null)
            {
                return false;
            }
            try
            {
                // Version problems do not make the database unavailable here. Both a version
                // mismatch and a pending upgrade fall through to the version check below.
                CheckVersionAndThrow();
            }
            catch (CollectedDatabaseFunctionsException exception)
            {
                Utils.HandleExpectedException(exception);
            }
            catch (DatabaseShouldBeUpgradedException)
            {
                // do nothing for the moment instead go on with the checks
            }
            catch (System.Data.EntityException exception)
            {
                Utils.HandleExpectedException(exception);
                return false;
            }
            catch (System.Exception exception)
            {
                Utils.HandleExpectedException(exception);
                return false;
            }
            // Available means a version could be read. For example, a database at version 40 is
            // reported as available even though it still needs an upgrade.
            return DatabaseVersion != 0;
        }

        private void CheckVersionAndThrow()
        {
            // The version is read from the database only while it is still 0, so a version cached
            // earlier is reused without a query.
            if (DatabaseVersion == 0)
            {
                GetDatabaseVersionNumber();
            }
            // This also covers version 0 after the read, when no database exists at all.
            if (DatabaseVersion < 62)
            {
                var method = Utils45.GetNameOfCallingFunction();
                // The exception carries a callback that a handler can run. The callback shows a
                // please-wait dialog and runs UpdateDatabase(false), with no backup first.
                throw new DatabaseShouldBeUpgradedException(
                    $"Database should be updated from version {DatabaseVersion} to version {62}",
                    p =>
                    {
                        var dialog = new WindowModalPleaseWait(p, Properties.Resources.Please_wait_while_the_database_is_being_updated, null);
                        dialog.doAction(() =>
                        {
                            Utils45.LogStartBackgroundTask(this, "Update database", "CheckVersionAndThrow");
                            try
                            {
                                UpdateDatabase(false);

                            }
                            catch (Exception exception)
                            {
                                // Errors during the upgrade are only logged, and the callback
                                // still returns true.
                                exception.HandleException(showInMessageBox: false);
                            }
                        });
                        return true;
                    })
                {
                    Accumulate = true
                };
            }
            // A database newer than 62 cannot be handled by the scripts in this file, so it is
            // reported as a version mismatch rather than an upgrade.
            if (DatabaseVersion > 62)
            {
                throw new CollectedDatabaseFunctionsException(
                    $"The database version is {DatabaseVersion}. This application however expects database version {62}",
                    ApplicationErrorsDb.VersionMismatch);
            }
        }

        /// <summary>
        /// Get all methods of a automation.
        /// </summary>
        /// <param name="automationScript">the automation</param>
        /// <returns>the 'Methods' of the 'SampleDefinitions' in the DB table 'Automations'</returns>
        public List<IMethod> GetAllMethodsOfAutomation(MACR_Automations automationScript)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                int automationNr = automationScript.MACR_AutomationNr;
                // The sample definitions are loaded by the automation number, not by its name.
                List<MACR_SampleDefinitions> sampleDefinitions = GetSampleDefinitionsForAutomation(automationNr);
                return GetMethodsFromSampleDefinitions(automationScript.MACR_AutomationName, sampleDefinitions);
            }
        }

        /// <summary>
        /// Get all methods of a automation.
        /// </summary>
        /// <param name="automationScript">the automation</param>
        /// <returns>the 'Methods' of the 'SampleDefinitions' of the automation</returns>
        public List<IMethod> GetAllMethodsOfAutomation(Automation automationScript)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                // This overload uses the sample definitions already held by the Automation object
                // and does not query the database for them.
                var sampleDefinitions = automationScript.SampleDefinitions;
                return GetMethodsFromSampleDefinitions(automationScript.AutomationName, sampleDefinitions);
            }
        }

        private List<IMethod> GetMethodsFromSampleDefinitions(string recipeName, IList<SampleDefinition> sampleDefinitions)
        {
            // Null or empty input returns null rather than an empty list, so callers must check
            // for null.
            if (sampleDefinitions == null || sampleDefinitions.Count == 0)
            {
                return null;
            }
            var result = new List<IMethod>();
            foreach (var _sampleDefinition in sampleDefinitions)
            {
                try
                {
                    // Reading Method is inside the try, so a definition whose method cannot be
                    // resolved is reported and skipped. The returned list can therefore be shorter
                    // than the input.
                    var method = _sampleDefinition.Method;
                    result.Add(method);
                }
                catch (Exception exception)
                {
                    Utils.ReportError(new SigmaInterfaceException("This recipe '" + recipeName + "' has a problem (see inner exception)", SigmaInterfaceApplicationErrors.MethodIsProbablyNotMappedToSampleDefinition, exception));
                }
            }
            return result;
        }

        private List<IMethod> GetMethodsFromSampleDefinitions(string recipeName, IList<MACR_SampleDefinitions> sampleDefinitions)
        {
            if (sampleDefinitions == null || sampleDefinitions.Count == 0)
            {
                return null;
            }
            var result = new List<IMethod>();
            foreach (var _sampleDefinition in sampleDefinitions)
            {
                var nullableMethodNumber = _sampleDefinition.MACR_MethodNr;
                // Definitions without a method number are skipped silently, without an error
                // report.
                if (nullableMethodNumber != null)
                {
                    try
                    {
                        // The method is looked up by number and converted with GetMethodSetting. A
                        // failed lookup or conversion is reported with the recipe name, and the
                        // loop continues with the next definition.
                        METH_Methods methodFromDatabase = GetMethodByNumber((int)nullableMethodNumber);
                        result.Add(GetMethodSetting(methodFromDatabase));
                    }
                    catch (Exception exception)
                    {
                        Utils.ReportError(new SigmaInterfaceException("This recipe '" + recipeName + "' has a problem (see inner exception)", SigmaInterfaceApplicationErrors.MethodIsProbablyNotMappedToSampleDefinition, exception));
                    }
                }
            }
            return result;
        }

        #endregion
    }
}
