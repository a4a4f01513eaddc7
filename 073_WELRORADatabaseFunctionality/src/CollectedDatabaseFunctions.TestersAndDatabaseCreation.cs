/*
 * Reads and writes result code groups, tester settings and table counts through the shared
 * _dataContext, and creates, deletes and updates the SPC database itself. Almost every database
 * access runs under a lock on syncObject, and because that lock is re-entrant, locked methods can
 * call each other. Result code groups are seeded through Save only when none exist, then read back
 * by GetResultCodeGroupsSettings to regenerate the image files. Testers are stored as XML text
 * converted to bytes in TSET_TesterSetting rows and read back through _xmlDeserializationSupport.
 * The boolean CreateDatabase runs the script-based overload and then rewrites the application's
 * connection string; Dispose flushes pending changes before releasing the context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.ResultCodesCore;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.SPCDatabase.Extensions;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.DatabaseFunctionality
{
    /// <summary>
    /// Implements some methods to read and store information from and to the SPC database. Structured to be independent of the framework (wpdatacontext, wcfservices, entityframework or nhibernate)
    /// </summary>
    public partial class CollectedDatabaseFunctions : TesterRepository.ITesterRepository, ISPCDataProviderInterface, ISupportsGetOverView,ILookupResultCodesService, IDisposable, INotifyPropertyChanged
    {
        public IDictionary<int, string> GetDictionaryResultCodes(int resultCodeGroupNr)
        {
            lock (syncObject)
            {
                // The query is only defined here; it runs when ToList is called below, still
                // inside the lock, so the rows are read while no other thread uses the context.
                IQueryable<RCOD_Resultcodes> matchingResultCodes = _dataContext.RCOD_Resultcodes.Where(rcode => rcode.RCOD_ResultcodeGroupNr == resultCodeGroupNr);

                var dictionary = new Dictionary<int, string>();
                foreach (var rc in matchingResultCodes.ToList())
                {
                    // The indexer assignment means that if two rows share a result code number,
                    // the one read last wins instead of an exception being thrown. With no
                    // matching rows, an empty dictionary is returned.
                    dictionary[(int)rc.RCOD_ResultcodeNr] = rc.RCOD_ResultcodeDescription;
                }
                return dictionary;
            }
        }

        private void PopulateResultCodeGroups(string directory)
        {
            // Seeding must happen before the images are generated, because
            // GenerateResultCodeImages builds them from the groups it reads back from the
            // database. The nested locks taken by Save and GetResultCodeGroupsSettings are allowed
            // because the lock is re-entrant.
            lock (syncObject)
            {
                // Is support for result code groups already broken in? If not, add a default result code group.
                if (GetResultCodeGroupCount() == 0)
                {
                    // Runs only on an empty table, so existing groups are never duplicated or
                    // overwritten by the sample group.
                    var resultCodeGroups = ExampleData.GenerateSampleResultCodeGroup();
                    Save(resultCodeGroups); 
                }

                // In any case, generate result code images
                GenerateResultCodeImages(directory);
            }
        }

        /// <summary>
        /// Stores a list of result code groups, together with their result codes, in the database.
        /// </summary>
        /// <param name="resultCodeGroups"></param>
        private void Save(IEnumerable<WELRORA.ResultCodesCore.ResultCodeGroup> resultCodeGroups)
        {
            Trace.WriteLine(string.Format("{0}.SaveResultCodeGroups()", GetType().Name));

            foreach (var resultCodeGroup in resultCodeGroups)
            {
                var rcgr_ResultcodeGroup = new RCGR_ResultcodeGroups() { RCGR_ResultcodeGroupDescription = resultCodeGroup.Description };
                lock (syncObject)
                {
                    // Each group is saved on its own before its result codes are built, so the
                    // codes read RCGR_ResultcodeGroupNr from the group after this save has stored
                    // it.
                    _dataContext.AddObject("RCGR_ResultcodeGroups", rcgr_ResultcodeGroup);
                    SavePendingChanges();
                    
                    // A group with a null ResultCodes list is stored without any codes, and the
                    // second save is skipped.
                    if (resultCodeGroup.ResultCodes != null)
                    {

                        Trace.WriteLine(string.Format("{0}.SaveResultCodes('{1}')", GetType().Name, resultCodeGroup.Description));
                        foreach (var resultCode in resultCodeGroup.ResultCodes)
                        {
                            // The byte casts mean the result code index and the fail code are
                            // expected to fit in the range 0 to 255.
                            var rcodResultcode = new RCOD_Resultcodes()
                            {
                                RCOD_ResultcodeNr = (byte)resultCode.IndexResultCode,
                                RCOD_ResultcodeDescription = resultCode.Description,
                                RCOD_ResultcodePercentage = resultCode.UsePercentage,
                                RCOD_ResultcodeAction = (byte)resultCode.FailCode,
                                RCOD_ResultcodeGroupNr = rcgr_ResultcodeGroup.RCGR_ResultcodeGroupNr,
                            };
                            _dataContext.AddObject("RCOD_Resultcodes", rcodResultcode);
                        }
                        // All codes of one group are written in a single save. A group whose code
                        // save fails has still been stored by the earlier save.
                        SavePendingChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Generates images for the result codes in the result code groups.
        /// </summary>
        /// <param name="directory"></param>
        void GenerateResultCodeImages(string directory)
        {
            // Sets a static property, so every ResultCode in the process uses this directory for
            // its images from now on.
            ResultCode.ImageDirectory = directory;

            // Delete all result code images
            if (Utils.GetNrOfFiles(directory) > 0)
            {
                // Every file in the folder is removed, not only result code images, so the folder
                // must be dedicated to these images.
                foreach (var resultCodeImage in Directory.GetFiles(directory))
                {
                    var fileName = Path.Combine(directory, resultCodeImage);
                    try
                    {
                        // Clears a read-only attribute first, because File.Delete refuses to
                        // delete read-only files.
                        File.SetAttributes(fileName, FileAttributes.Normal);
                        File.Delete(fileName);
                    }
                    catch (Exception ex)
                    {
                        // Continue with the deletion of the other results if this one fails
                        // because the folder does not exist or is locked by another application
                        Utils.HandleException(ex, false);
                    }
                }
            }

            // Writes the images from the groups as they are now stored in the database, so it
            // reflects any group that PopulateResultCodeGroups has just seeded.
            ResultCodeGroup.SaveStockImages(GetResultCodeGroupsSettings(), directory);
        }
 
        /// <summary>
        /// Builds plain ResultCodeGroup objects, each with its ResultCode list, from the group rows
        /// and their related result code rows. It returns an empty list when the table has no rows.
        /// </summary>
        public List<ResultCodeGroup> GetResultCodeGroupsSettings()
        {
            Trace.WriteLine(string.Format("{0}.{1}", GetType().Name, Utils45.GetNameOfCallingFunction("GetResultCodeGroupsSettings")));
            lock (syncObject)
            {
                var resultCodeGroups = new List<ResultCodeGroup>();
                // The timer is created with a description and a 10-second span, and it is disposed
                // when the read finishes.
                using (var mode = new EntityTimer(() => { }, false, "Get result code groups list from database", TimeSpan.FromSeconds(10)))
                {
                    foreach (var itRCGR in _dataContext.RCGR_ResultcodeGroups)
                    {
                        var resultCodeGroup = new ResultCodeGroup()
                        {
                            Description = itRCGR.RCGR_ResultcodeGroupDescription,
                            IndexResultCodeGroup = itRCGR.RCGR_ResultcodeGroupNr,
                            ResultCodes = new List<ResultCode>()
                        };
                        // A group without related rows keeps the empty list set above, so callers
                        // can always iterate ResultCodes.
                        if (itRCGR.RCOD_Resultcodes != null)
                        {

                            foreach (var itRCOD in itRCGR.RCOD_Resultcodes)
                            {
                                var resultCode = new ResultCode()
                                {
                                    IndexResultCode = itRCOD.RCOD_ResultcodeNr,
                                    Description = itRCOD.RCOD_ResultcodeDescription,
                                    UsePercentage = itRCOD.RCOD_ResultcodePercentage,
                                    FailCode = (ENResultCodeActions)itRCOD.RCOD_ResultcodeAction,
                                    IndexResultCodeGroup = itRCOD.RCOD_ResultcodeGroupNr
                                };
                                resultCodeGroup.ResultCodes.Add(resultCode);
                            }
                        }

                        resultCodeGroups.Add(resultCodeGroup);
                    }
                }

                return resultCodeGroups;
            }
        }

        /// <summary>
        /// Stores the given tester only when no tester setting exists yet, so an already configured
        /// tester is never replaced at startup.
        /// </summary>
        private void PopulateTesters(ITester tester)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            if (GetTesterSettingCount() == 0)
            {
                TesterSave(tester);
            }
        }

        /// <summary>
        /// Serializes the tester and stores it in the tester setting with the same serial number. The serialization procedure uses an xmldocument
        /// containing a node containing the type as an attribute to "type"
        /// </summary>
        public void TesterSave(ITester tester)
        {
            Trace.WriteLine(string.Format("{0}.TesterSave()", GetType().Name));

            lock (syncObject)
            {
                // Serialization happens before the serial number check, so a tester without a
                // serial number is serialized and then rejected without reaching the database.
                string content = XmlUtils.XmlWriteWithTypeInfo("Tester", tester as IXmlSerializable);

                if (tester.SerialNumber == null)
                {
                    throw new CollectedDatabaseFunctionsException(
                        "Before storing the tester into the database, it should be configured (assigned with a serial number etc.)",
                        ApplicationErrorsDb.TesterHasNoValidSerialNumber);
                }
                // Runs before any row is read or written, so a version check that throws leaves
                // the tester table untouched.
                CheckVersionAndThrow();
                // Matches the serial number exactly, unlike the lookup methods below, which match
                // on a substring.
                TSET_TesterSetting testerSetting = _dataContext.TSET_TesterSetting.Where(tset => tset.TSET_TesterSerialNr == tester.SerialNumber).FirstOrDefault();
                if (testerSetting == null)
                {
                    // A new serial number gets a new row; an existing serial number has its object
                    // bytes replaced in place, so each serial number keeps at most one row through
                    // this method.
                    testerSetting = new TSET_TesterSetting() { TSET_TesterSerialNr = tester.SerialNumber, TSET_TesterObject = Utils.StringToByteArray(content) };
                    _dataContext.AddObject("TSET_TesterSetting", testerSetting);
                    SavePendingChanges();
                }
                else // A few changes that need to be put in the new Tester
                {
                    testerSetting.TSET_TesterSerialNr = tester.SerialNumber;
                    testerSetting.TSET_TesterObject = Utils.StringToByteArray(content);
                    SavePendingChanges();
                }
            }
        }

        /// <summary>
        /// Returns the tester built from the last row in the order the query returns them, or null
        /// when the table is empty.
        /// </summary>
        private ITester GetTester()
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                var tsetTesterSettings = _dataContext.TSET_TesterSetting.ToList();
                if (tsetTesterSettings == null)
                {
                    return null;
                }
                if (tsetTesterSettings.Count == 0)
                {
                    return null;
                }

                // The stored bytes are turned back into XML text and read by
                // _xmlDeserializationSupport, which reverses the XmlWriteWithTypeInfo step in
                // TesterSave.
                using (var stringReader = new StringReader(Utils.ByteArrayToString(tsetTesterSettings[tsetTesterSettings.Count - 1].TSET_TesterObject)))
                {
                    using (var xmlReader = XmlReader.Create(stringReader))
                    {
                        return _xmlDeserializationSupport.ReadTester(xmlReader);
                    }
                }
            }
        }

        public ITester GetTesterFromHistory(int historynr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                // Looks up one history row by its number and deserializes it the same way
                // GetTester does; an unknown number gives null.
                var testerSetting = _dataContext.THIS_TesterSettingHistory.Where(history => history.THIS_TesterHistoryNr == historynr).FirstOrDefault();
                if (testerSetting != null)
                {
                    using (var stringReader = new StringReader(Utils.ByteArrayToString(testerSetting.THIS_TesterObject)))
                    {
                        using (var xmlReader = XmlReader.Create(stringReader))
                        {
                            return _xmlDeserializationSupport.ReadTester(xmlReader);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Null or empty input returns null without querying. Otherwise the first row whose serial
        /// number contains the text is used, so for example "12" would also match "A123".
        /// </summary>
        public int? TryGetTesterSettingNrFromSerialNr(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                return null;
            }
            lock (syncObject)
            {
                var testerSetting = _dataContext.TSET_TesterSetting.Where(tset => tset.TSET_TesterSerialNr.Contains(serialNumber) == true).FirstOrDefault();
                if (testerSetting != null)
                {
                    return testerSetting.TSET_TesterSettingNr;
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same substring rule as TryGetTesterSettingNrFromSerialNr, but returns the whole
        /// row instead of its number.
        /// </summary>
        public TSET_TesterSetting TryGetTesterSettingFromSerialNr(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                return null;
            }
            lock (syncObject)
            {
                return _dataContext.TSET_TesterSetting.Where(tset => tset.TSET_TesterSerialNr.Contains(serialNumber) == true).FirstOrDefault();
            }
        }

        /// <summary>
        /// The list is built inside the lock, so callers get the rows as they were at one moment
        /// and can iterate them after the lock is released.
        /// </summary>
        public List<TSET_TesterSetting> GetAllTesters()
        {
            lock (syncObject)
            {
                return _dataContext.TSET_TesterSetting.ToList();
            }
        }

        /// <summary>
        /// Returns the highest history number stored for this serial number, or 0 when there is
        /// none. Both sides are trimmed, so stored serials with surrounding spaces still match.
        /// </summary>
        private int TesterGetHistoryNumber(string serialNumber)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                var query = from history in _dataContext.THIS_TesterSettingHistory
                            where history.THIS_TesterSerialNr.Trim() == serialNumber.Trim()
                            select history.THIS_TesterHistoryNr;
                // The empty case is handled first because Max on an empty sequence throws. Count
                // and Max each send their own query.
                if (query == null || query.Count() == 0)
                {
                    return 0;
                }
                return query.Max();
            }
        }

        /// <summary>
        /// Same as TesterGetHistoryNumber but taken over all testers, so 0 means the history table
        /// is empty.
        /// </summary>
        public int GetLatestTesterHistoryNumber()
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                var query = from history in _dataContext.THIS_TesterSettingHistory
                            select history.THIS_TesterHistoryNr;
                if (query == null || query.Count() == 0)
                {
                    return 0;
                }
                return query.Max();
            }
        }

        /// <summary>
        /// Counts the rows of the table and returns 0 when the set itself is null. The three count
        /// methods after this one follow the same pattern for other tables.
        /// </summary>
        private int GetMethodsCount()
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                var methods = _dataContext.METH_Methods;
                if (methods == null)
                {
                    return 0;
                }
                else
                {
                    return methods.Count();
                }
            }
        }

        private int GetResultCodeGroupCount()
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                var resultCodeGroups = _dataContext.RCGR_ResultcodeGroups;
                if (resultCodeGroups == null)
                {
                    return 0;
                }

                return resultCodeGroups.Count();
            }
        }

        private int GetTesterSettingCount()
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                var testSettings = _dataContext.TSET_TesterSetting;
                if (testSettings == null)
                {
                    return 0;
                }
                else
                {
                    return testSettings.Count();
                }
            }
        }

        private int GetUsersCount()
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                var users = _dataContext.USER_Users;
                if (users == null)
                {
                    return 0;
                }
                else
                {
                    return users.Count();
                }
            }
        }

        private int GetUserGroupCount()
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                var userGroups = _dataContext.UGRP_UserGroups;
                if (userGroups == null)
                {
                    return 0;
                }
                else
                {
                    return userGroups.Count();
                }
            }
        }

        /// <summary>
        /// CallerMemberName fills in the name of the calling member, so a property setter can raise
        /// the event without passing its own name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Pending changes are saved before the context is disposed, so work not yet saved by the
        /// methods above is written out here. Only the two exception types below are absorbed; any
        /// other save exception leaves the context undisposed and _disposed false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_dataContext != null)
                    {
                        try
                        {
                            SavePendingChanges();
                        }
                        catch (DatabaseShouldBeUpgradedException ex)
                        {
                            // Allowing this exception to go to higher levels results in exception when trying to upgrade the database, therefore sort this problem out here
                            Utils.HandleExpectedException(ex, true, false);
                        }
                        catch (CollectedDatabaseFunctionsException ex)
                        {
                            // This error is not that harmful as the context is going to be disposed, no exception should be thrown in the dispose function
                            Utils.HandleExpectedException(ex, true, false);
                        }
                        _dataContext.Dispose();
                        // Clearing the reference lets later checks for a null _dataContext, such
                        // as the one in DeleteDatabase, see that the context is gone.
                        _dataContext = null;
                    }
                    // Set only when disposing is true, so a call with false leaves the object able
                    // to be disposed again later.
                    _disposed = true;
                }
            }
        }

        /// <summary>
        /// Determines if type information in a string column in the database has a maximum length (also known as entity framework metadata)  
        /// If the maximum length is not a number, int.MaxValue is returned.
        /// If 0, an error has occurred or the function could not determine if a maximum length is available.
        /// </summary>
        /// <param name="entityType"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public int GetMaxLength(Type entityType, string columnName)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            // Searches the conceptual model's entity types for one named like entityType, then for
            // a string property called columnName, and takes its MaxLength facet. A matching int
            // facet is returned as is, any other facet value gives int.MaxValue, and no match or
            // an exception gives 0.
            lock (syncObject)
            {
                var result = 0;
                try
                {

                    // Get the metadata from the workspace item collection
                    var metadata = _dataContext.MetadataWorkspace.GetItems(System.Data.Entity.Core.Metadata.Edm.DataSpace.CSpace);
                    var query = from meta in metadata
                                where meta.BuiltInTypeKind == System.Data.Entity.Core.Metadata.Edm.BuiltInTypeKind.EntityType &&
                                ((System.Data.Entity.Core.Metadata.Edm.EntityType)meta).Name == entityType.Name
                                from property in ((System.Data.Entity.Core.Metadata.Edm.EntityType)meta).Properties
                                // In the next line you should query for the members of the property that has
                                // the same type as the enumerable property that you want to query
                                where property.Name == columnName && property.TypeUsage.EdmType.Name == "String"
                                select property.TypeUsage.Facets["MaxLength"].Value;

                    // Query properties.
                    if (query.Count() > 0)
                    {
                        var maxLengthOb = query.FirstOrDefault();
                        if (maxLengthOb != null)
                        {
                            if (maxLengthOb.GetType() == typeof(int))
                            {
                                result = Convert.ToInt32(maxLengthOb);
                            }
                            else
                            {
                                result = int.MaxValue;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is handled without being rethrown, so callers only see the 0
                    // result.
                    Utils.HandleException(ex, false);
                }
                return result;
            }
        }


        /// <summary>
        /// Runs the versioned creation script, waits, then returns the full path of the new .mdf
        /// file, or null when that file cannot be found.
        /// </summary>
        public string CreateDatabase(string connectionString, string directoryWithDatabaseScripts, string databaseDirectory, string databaseName, CancellationToken cancellationToken)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                // The context is dropped before the new database is created, so later database
                // calls on this instance need a new context.
                _dataContext = null;
                Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()}" +
                    $"(connectionString = '{connectionString}', directoryWithDatabaseScripts = '{directoryWithDatabaseScripts}', " +
                    $"databaseDirectory = '{databaseDirectory}', databaseName = '{databaseName}')");

                // Formats the number to four digits, giving "0062", so the script run is
                // SPCDatabaseVersion0062.sql in the scripts directory.
                var databaseCreationVersion = $"{(int)62:D4}";

                string executeScriptFile = $"SPCDatabaseVersion{databaseCreationVersion}.sql";
                Utils.ReportProgress($"Executing '{executeScriptFile}' with database directory '{databaseDirectory}'");

                var fullPathToScript = Path.Combine(directoryWithDatabaseScripts, executeScriptFile);

                // With a database directory, the script is run with that directory as well as the
                // name; with none, only the name is passed.
                if (!string.IsNullOrEmpty(databaseDirectory))
                {
                    Utils.ExecuteSqlScriptFromFile(connectionString, fullPathToScript, databaseDirectory, databaseName);
                }
                else
                {
                    Utils.ExecuteSqlScriptFromFile(connectionString, fullPathToScript, databaseName);
                }

                Utils.ReportProgress("Database has been created. Wait and then check if database file is available.");
                // Waits up to 10 seconds before looking for the file; the token lets a caller
                // cancel the wait.
                Utils.Wait("Waiting for the database", TimeSpan.FromSeconds(10), cancellationToken);

                try
                {
                    // With an empty databaseDirectory the server chose the folder, so the server
                    // is asked where the file is. The full path is returned only if that file
                    // exists; otherwise the result is null.
                    var databaseFileName = !string.IsNullOrEmpty(databaseDirectory)
                        ? Path.Combine(databaseDirectory, databaseName + ".mdf")
                        : Utils.GetDatabasePhysicalLocation(new SqlConnectionStringBuilder { DataSource = connectionString, IntegratedSecurity = true }.ConnectionString, databaseName);
                    if (File.Exists(databaseFileName))
                    {
                        return databaseFileName;
                    }
                    else
                    {
                        // for local databases this situation can occur
                        Utils.ReportProgress("Database file not created.");
                    }
                }
                catch (System.Data.Entity.Core.EntityException ex)
                {
                    // Only entity exceptions are absorbed here; the method then returns null just
                    // as it does when the file is missing.
                    Utils.HandleException(ex, false);
                }
            }

            return null;
        }

        string directoryWithResources
        {
            get
            {
                return _databaseFunctionalityParameters.ResourceDir;
            }
        }

        /// <summary>
        /// Resolves to the "Database" subfolder of the resource directory, which is where
        /// CreateDatabase looks for the versioned script.
        /// </summary>
        string directoryWithDatabaseScripts
        {
            get
            {
                return Path.Combine(directoryWithResources, "Database");
            }
        }

        /// <summary>
        /// Deletes the current open database system.
        /// </summary>
        public void DeleteDatabase()
        {
            // Does nothing when no context is open. Otherwise the database is dropped through a
            // separate SQL client connection, and on success the context is disposed and cleared.
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                if (_dataContext != null)
                {
                    Trace.WriteLine($"database.Connection = '{_dataContext.Connection}'");

                    Utils.ReportProgress("Deleting database");
                    try
                    {
                        // The connection string is read before the context's connection is closed,
                        // and that connection is closed so that this instance does not hold the
                        // database open during the drop.
                        var adoConnectionString = GetQueryCommandConnectionString();
                        _dataContext.Connection.Close();
                        var adoConnection = new SqlConnection(adoConnectionString);
                        if (adoConnection != null)
                        {
                            if (adoConnection.State != ConnectionState.Open)
                            {
                                adoConnection.Open();
                            }
                            try
                            {
                                // SINGLE_USER WITH ROLLBACK IMMEDIATE ends other sessions and
                                // rolls back their work, so DROP DATABASE is not blocked by open
                                // connections. The database name is fixed here and does not come
                                // from the connection string.
                                var query = new SqlCommand("USE [master]" + Environment.NewLine + "ALTER DATABASE [SPCDatabase] SET SINGLE_USER WITH ROLLBACK IMMEDIATE" + Environment.NewLine + "DROP DATABASE [SPCDatabase]" + Environment.NewLine, adoConnection);
                                query.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                // Errors from the drop are handled and passed on, so the context
                                // is kept and the database is not reported as deleted; a
                                // SqlException becomes CannotDeleteDatabase below.
                                Utils.HandleException(ex, false);
                                throw;
                            }
                            finally
                            {
                                // Runs whether the drop succeeds or fails, so the separate
                                // connection is always closed.
                                adoConnection.Close();
                            }
                        }
                        _dataContext.Dispose();
                        _dataContext = null;

                        Utils.ReportProgress("Database has been deleted");
                    }
                    catch (SqlException ex)
                    {
                        // Only SqlException is wrapped with the CannotDeleteDatabase code; other
                        // exceptions from the drop reach the caller unchanged.
                        throw new CollectedDatabaseFunctionsException("Cannot delete database", ApplicationErrorsDb.CannotDeleteDatabase, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only after the database has been created and the connection string in the
        /// application configuration has been rewritten. Every other path returns false and leaves
        /// the configuration unchanged.
        /// </summary>
        public bool CreateDatabase(string databaseDirectory, string dataSource, CancellationToken cancellationToken)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            var dataSourceName = GetDataSourceName();

            var databaseName = GetDatabaseName();

            // The database is created only when DatabaseVersion is 0 and both the data source and
            // database names are known.
            if ((DatabaseVersion == 0) && (!string.IsNullOrEmpty(dataSourceName)) && (!string.IsNullOrEmpty(databaseName)))
            {
                var newDatabaseName = CreateDatabase(dataSourceName, directoryWithDatabaseScripts, databaseDirectory, databaseName, cancellationToken);

                // Check if the database has been created and set the public variable accordingly
                if (!string.IsNullOrEmpty(newDatabaseName))
                {
                    var sb = new SqlConnectionStringBuilder
                    {
                        DataSource = dataSourceName,
                    };

                    // For LocalDB the new file is attached directly with Windows authentication;
                    // for other servers only the data source and catalog are set.
                    if (IsLocalDb)
                    {
                        sb.AttachDBFilename = newDatabaseName;
                        sb.IntegratedSecurity = true;
                    }
                    sb.InitialCatalog = databaseName;
                    // Multiple active result sets are enabled so that one connection can have
                    // several result sets open at the same time.
                    sb.MultipleActiveResultSets = true;
                    
                    var connectionString = sb.ConnectionString;



                    var configuration = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
                    var section = configuration.GetSection("connectionStrings") as System.Configuration.ConnectionStringsSection;
                    // The SQL connection string is converted to an entity connection string and
                    // stored under "SPCDatabaseEntities" in the executable's own configuration
                    // file.
                    section.ConnectionStrings["SPCDatabaseEntities"].ConnectionString = connectionString.ToEntityConnectionString();
                    configuration.Save();

                    // Refreshing the section makes later reads in this process see the saved value
                    // instead of the cached one.
                    System.Configuration.ConfigurationManager.RefreshSection("connectionStrings");
                    return true;
                }
            }

            return false;
        }

        public void UpdateDatabase(bool backupPriorToUpdate)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            try
            {
                // Only the call matters here; its result is discarded. A disposed context or an
                // entity error is absorbed so that the update below still runs.
                GetDatabaseVersionNumber();
            }
            catch (ObjectDisposedException ex)
            {
                Utils.HandleExpectedException(ex, true, false);
            }
            catch (System.Data.Entity.Core.EntityException ex)
            {
                Utils.HandleExpectedException(ex, true, false);
            }

            var databaseName = GetDatabaseName();

            // The database name is read after the version call above and passed on together with
            // the backup flag.
            UpdateVersions(backupPriorToUpdate, databaseName);
        }
    }
}
