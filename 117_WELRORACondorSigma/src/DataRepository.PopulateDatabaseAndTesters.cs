/*
 * Reads field items, measurement numbers, result codes and tester settings from the Entity
 * Framework context `_dataContext`, and fills an empty database with methods, example user groups
 * and users, example result code groups and a tester. Nearly every method that touches the context
 * takes the `syncObject` lock. Because C# locks are reentrant, `PopulateDatabase` can hold the
 * lock across the seeding steps while each step locks again. Users and tester settings are stored
 * as XML strings turned into byte arrays with `Utils.StringToByteArray`, and are read back with
 * `Utils.ByteArrayToString` and an `XmlReader`. Verbose call tracing runs only when the
 * `tsDatabaseActivity` switch exists and is set to verbose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Entity.Core.Objects;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.ResultCodesCore;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.CondorSigma.Shared.Interfaces;
using WelroRa.Framework.ObjectPool;
using System.Linq.Expressions;
using WelroRa.Framework.Log;

namespace WELRORA.CondorSigma
{
    public partial class DataRepository : IDataRepository, ISPCDataProviderInterface, ISupportsGetOverView, ILookupResultCodesService, IDisposable, INotifyPropertyChanged
    {
        #region ISPCDataProviderInterface Members

        /// <summary>
        /// Materialises the whole view into a list while the lock is held, so the caller gets rows
        /// already read, not a query that would run later against the shared context.
        /// </summary>
        public List<View_FIELD_FITM_SITM> GetAllFieldItemsforAllSamples()
        {
            // The null-conditional check means no trace is sent when the switch is missing,
            // because `null == true` is false.
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction($"{nameof(GetAllFieldItemsforAllSamples)}"));
            }
            lock (syncObject)
            {
                return _dataContext.View_FIELD_FITM_SITM.ToList();
            }
        }

        /// <summary>
        /// The sample filter runs in the query and the rows are materialised before the cast.
        /// `Cast` throws `InvalidCastException` if a view row does not implement
        /// `ISPCFieldItemsForSample`. A sample with no rows gives an empty list, not null.
        /// </summary>
        public IList<ISPCFieldItemsForSample> GetAllFieldItemsForSampleNr(int sampleNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction($"{nameof(GetAllFieldItemsForSampleNr)}"));
            }
            lock (syncObject)
            {
                return _dataContext.View_FIELD_FITM_SITM
                    .Where(sitm => sitm.SITM_SampleNr == sampleNr).ToList().Cast<ISPCFieldItemsForSample>().ToList();
            }
        }
        #endregion

        #region ISupportPopulate Members

        /// <summary>
        /// Counts as populated as soon as at least one method row exists; the other tables are not
        /// checked. A disposed context, an `EntityException` or a
        /// `CollectedDatabaseFunctionsException` is reported as expected and gives false, so the
        /// caller can go on to populate. Any other exception is not caught here.
        /// </summary>
        public bool HasBeenPopulated()
        {
            try
            {
                if (GetMethodsCount() == 0)
                {
                    //no methods, so nothing else to do
                    return false;
                }
                return true;
            }
            catch (ObjectDisposedException ex)
            {
                Utils.HandleExpectedException(ex, false, false);
                return false;
            }
            catch (EntityException ex)
            {
                Utils.HandleExpectedException(ex, true, false);
                return false; // not initialized, hence not populated
            }
            catch (CollectedDatabaseFunctionsException ex)
            {
                Utils.HandleExpectedException(ex, true, false);
                return false; // not initialized, hence not populated
            }
        }

        /// <summary>
        /// Runs the seeding steps in the order methods, users, result code groups, tester. Each
        /// step is in its own try block, so a step that throws is reported and the later steps
        /// still run. The outer lock keeps the whole sequence from interleaving with other calls on
        /// this instance. Methods are passed with `updateIfNotEmpty` false, so existing method rows
        /// stay as they are.
        /// </summary>
        public void PopulateDatabase(ITester tester, IEnumerable<IMethod> methods, string locationResultCodeImages)
        {
            lock (this.syncObject)
            {
                try
                {
                    Utils.ReportProgress("Populating methods");
                    PopulateMethods(methods, false);
                }
                catch (Exception exception)
                {
                    Utils.HandleException(exception, false);
                }
                try
                {
                    Utils.ReportProgress("Populating users");
                    PopulateUsers();
                }
                catch (Exception exception)
                {
                    Utils.HandleException(exception, false);
                }
                try
                {
                    Utils.ReportProgress("Populating result code groups");
                    PopulateResultCodeGroups(locationResultCodeImages);
                }
                catch (Exception exception)
                {
                    Utils.HandleException(exception, false);
                }
                try
                {
                    PopulateTesters(tester);
                }
                catch (Exception exception)
                {
                    Utils.HandleException(exception, false);
                }
            }
            // Reported after the lock is released, and reported even when one or more steps
            // failed.
            Utils.ReportProgress("Populating database finished");
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Releases resources through `Dispose(bool)` and then suppresses finalisation, so a
        /// finaliser does not release them a second time.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        public int GetLastMeasurementNr(int sampleNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction($"{nameof(GetLastMeasurementNr)}"));
            }
            lock (syncObject)
            {
                IQueryable<int> measurementNrQuery = (from measurement in _dataContext.MEAS_Measurements
                                                      where measurement.MEAS_SampleNr == sampleNr
                                                      select measurement.MEAS_MeasurementNr);
                // The query is never null. The `Count` check matters because `Max` over an empty
                // sequence of non-nullable int throws. Example: a sample with measurements 1, 2
                // and 5 returns 5; a sample with none returns 0.
                if (measurementNrQuery == null
                    || measurementNrQuery.Count() == 0)
                {
                    return 0;
                }
                else
                {
                    return measurementNrQuery.Max();
                }
            }
        }

        /// <summary>
        /// Has three outcomes. If the table is empty, every given method is inserted. If it is not
        /// empty and `updateIfNotEmpty` is true, only rows whose name matches a given method are
        /// updated. Otherwise nothing changes. Given methods with no matching row are not added
        /// here; `AddNewMethods` does that.
        /// </summary>
        private void PopulateMethods(IEnumerable<IMethod> methods, bool updateIfNotEmpty)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction($"{nameof(PopulateMethods)}"));
            }
            if (GetMethodsCount() == 0)
            {
                MethodsSave(methods);
            }
            else if (updateIfNotEmpty == true)
            {
                lock (this.syncObject)
                {
                    // Rows are listed before the loop so `MethodUpdate` can change entities while
                    // no query is still being read. Matching is by name, not by number, which is
                    // why the trace shows both numbers. The `break` means only the first method
                    // with a given name is applied to a row.
                    foreach (METH_Methods dboMeth in _dataContext.METH_Methods.ToList())
                    {
                        foreach (IMethod method in methods)
                        {
                            if (dboMeth.METH_MethodName == method.Name)
                            {
                                Trace.WriteLine($"Updating '{method.Name}', method.Nr = {method.Nr}, dbo.METH_MethodNr = {dboMeth.METH_MethodNr}");
                                MethodUpdate(dboMeth, method);
                                break;
                            }
                        }
                    }
                    // All updates are written with a single save after the loop.
                    SavePendingChanges();
                }
            }
            // Else assume that if not empty, it is consistent: this allows the customer to change field names, eg.
        }

        /// <summary>
        /// Compares names with `string ==`, which is ordinal and case-sensitive, so "Test" and
        /// "test" count as different methods.
        /// </summary>
        private static bool MethodIsInDatabase(IEnumerable<METH_Methods> methodsInDatabase, IMethod method)
        {
            foreach (METH_Methods dboMethod in methodsInDatabase)
            {
                if (dboMethod.METH_MethodName == method.Name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the existing rows once, queues each method whose name is not among them, writes
        /// all of them in one save, and reports the count. Example: the database holds A and B and
        /// the input is A, C, D; C and D are added and "Added 2 methods" is reported.
        /// `allMethodsInDb` is not updated inside the loop, so a name that appears twice in the
        /// input is queued twice.
        /// </summary>
        private void AddNewMethods(IEnumerable<IMethod> methods)
        {
            Trace.WriteLine(Utils.GetFunctionCallDescription(this, Utils45.GetNameOfCallingFunction($"{nameof(AddNewMethods)}")));
            int myCount = 0;
            lock (this.syncObject)
            {
                List<METH_Methods> allMethodsInDb = _dataContext.METH_Methods.ToList();
                foreach (var m in methods)
                {
                    if (MethodIsInDatabase(allMethodsInDb, m) == false)
                    {
                        Utils.ReportProgress("Adding method '" + m.Name + "'");
                        MethodSaveWithoutCommit(m);
                        myCount++;
                    }
                }
                SavePendingChanges();
            }
            Utils.ReportProgress(string.Format("Added {0} methods to the database", myCount));
        }

        /// <summary>
        /// Only queues the new entity in the "METH_Methods" set; nothing is written until the
        /// caller's `SavePendingChanges`. Returns the entity so the caller still holds it after the
        /// save.
        /// </summary>
        private METH_Methods MethodSaveWithoutCommit(IMethod method)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction($"{nameof(MethodSaveWithoutCommit)}"));
            }
            METH_Methods newDbMethod = new METH_Methods();
            lock (this.syncObject)
            {
                MethodCopyFromSetting(newDbMethod, method);
                _dataContext.AddObject("METH_Methods", newDbMethod);
            }
            return newDbMethod;
        }

        /// <summary>
        /// Queues every method and writes them all in one save.
        /// </summary>
        private void MethodsSave(IEnumerable<IMethod> methods)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                Trace.WriteLine($"{GetType().Name}.MethodSave()");
            }
            lock (this.syncObject)
            {
                foreach (IMethod method in methods)
                {
                    MethodSaveWithoutCommit(method);
                }
                SavePendingChanges();
            }
        }


        /// <summary>
        /// Returns the highest history number stored for the sensor's serial number. Both sides are
        /// trimmed, so "S1 " and "S1" match. Returns 0 when the assembly or its sensor is null, or
        /// when no history row exists.
        /// </summary>
        private int SensorGetHistoryNumber(ISensorAssembly sensorAssembly)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction($"{nameof(SensorGetHistoryNumber)}"));
            }
            if (sensorAssembly != null && sensorAssembly.Sensor != null)
            {
                lock (this.syncObject)
                {
                    IQueryable<int> sensorDBNrQuery = (from sensor in this._dataContext.SHIS_SensorSettingHistory
                                                       where sensor.SHIS_SensorSerialNr.Trim() == sensorAssembly.Sensor.SerialNumber.Trim()
                                                       select sensor.SHIS_SensorHistoryNr);

                    if (sensorDBNrQuery == null
                        || sensorDBNrQuery.Count() == 0)
                    {
                        return 0;
                    }
                    else
                    {
                        return sensorDBNrQuery.Max();
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Takes the maximum over every sensor history row, whatever the sensor; returns 0 on an
        /// empty table.
        /// </summary>
        private int GetLatestSensorHistoryNr()
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction($"{nameof(GetLatestSensorHistoryNr)}"));
            }
            lock (this.syncObject)
            {
                IQueryable<int> sensorDBNrQuery = (from sensor in this._dataContext.SHIS_SensorSettingHistory
                                                   select sensor.SHIS_SensorHistoryNr);

                if (sensorDBNrQuery == null
                    || sensorDBNrQuery.Count() == 0)
                {
                    return 0;
                }
                else
                {
                    return sensorDBNrQuery.Max();
                }
            }
        }

        /// <summary>
        /// Seeds only when both the group table and the user table are empty. It then creates one
        /// group each for Operator, Engineer and Supervisor, sets each group's authorisations and
        /// adds that level's example users.
        /// </summary>
        private void PopulateUsers()
        {

            UserInterfaceAuthorisations auth = new UserInterfaceAuthorisations();

            if (GetUserGroupCount() == 0
                && GetUsersCount() == 0)
            {

                List<User> operators = ExampleData.GetSampleOperators();
                List<User> engineers = ExampleData.GetSampleEngineers();
                List<User> supervisors = ExampleData.GetSampleSupervisors();

                //insert into table:
                UGRP_UserGroups dbMethTesterGroup = new UGRP_UserGroups()
                {
                    UGRP_UserGroupName = EnOperatorLevel.Operator.ToString()
                };
                lock (this.syncObject)
                {
                    _dataContext.AddObject("UGRP_UserGroups", dbMethTesterGroup);
                    // One `auth` instance is reused for all three groups; its level is changed
                    // just before each `SetUserGroupAuthorisations` call.
                    auth.Level = EnOperatorLevel.Operator;
                    SetUserGroupAuthorisations(dbMethTesterGroup, auth);
                    SaveUsers(operators, dbMethTesterGroup.UGRP_UserGroupNr);
                    //Create Engineer Groups
                    UGRP_UserGroups metTestGroupEng = new UGRP_UserGroups()
                    {
                        UGRP_UserGroupName = EnOperatorLevel.Engineer.ToString()
                    };
                    _dataContext.AddObject("UGRP_UserGroups", metTestGroupEng);
                    auth.Level = EnOperatorLevel.Engineer;
                    SetUserGroupAuthorisations(metTestGroupEng, auth);
                    SaveUsers(engineers, metTestGroupEng.UGRP_UserGroupNr);
                    //Create Supervisor Groups
                    UGRP_UserGroups metTestGroupSup = new UGRP_UserGroups()
                    {
                        UGRP_UserGroupName = EnOperatorLevel.Supervisor.ToString()
                    };
                    _dataContext.AddObject("UGRP_UserGroups", metTestGroupSup);
                    auth.Level = EnOperatorLevel.Supervisor;
                    SetUserGroupAuthorisations(metTestGroupSup, auth);
                    SaveUsers(supervisors, metTestGroupSup.UGRP_UserGroupNr);
                }
            }
        }

        /// <summary>
        /// Stores each user with their name, the given group number and their XML settings as
        /// bytes, then writes all of them in one save. A `CultureNotFoundException` for one user is
        /// reported, that user is skipped and the rest are still added. Any other exception leaves
        /// the loop, so the users queued before it stay unsaved.
        /// </summary>
        public void SaveUsers(IEnumerable<User> users, byte groupNr)
        {
            Utils45.LogFunctionCall(this, nameof(SaveUsers));
            lock (this.syncObject)
            {
                foreach (var user in users)
                {
                    try
                    {
                        USER_Users newUsr = new USER_Users()
                        {
                            USER_UserName = user.Name
                        ,
                            USER_UserGroupNr = groupNr
                        };
                        StringBuilder sb = new StringBuilder();
                        // The writer is disposed before `sb.ToString()` is called, so its buffered
                        // output has been flushed into the `StringBuilder` by then.
                        using (XmlWriter writer = XmlWriter.Create(sb, Utils.MyXmlWriterSettings))
                        {
                            // Under the `IXmlSerializable` convention `WriteXml` writes only the
                            // contents, so the enclosing "User" element is written here around it.
                            writer.WriteStartElement("User");
                            user.WriteXml(writer);
                            writer.WriteEndElement();
                        }
                        string xmlStr = sb.ToString();
                        newUsr.USER_UserSettings = Utils.StringToByteArray(xmlStr);
                        _dataContext.AddObject("USER_Users", newUsr);
                    }
                    catch (System.Globalization.CultureNotFoundException ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                }
                SavePendingChanges();
            }
        }

        /// <summary>
        /// Returns the highest user history number for an exact name match; unlike the sensor and
        /// tester versions, nothing is trimmed. Returns 0 when there is no row.
        /// </summary>
        private int UserGetHistoryNumber(User user)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction($"{nameof(UserGetHistoryNumber)}"));
            }
            lock (this.syncObject)
            {
                IQueryable<int> userDBNrQuery = (from history in this._dataContext.UHIS_UserHistory
                                                 where history.UHIS_UserName == user.Name
                                                 select history.UHIS_UserHistoryNr);

                if (userDBNrQuery == null
                    || userDBNrQuery.Count() == 0)
                {
                    return 0;
                }
                else
                {
                    return userDBNrQuery.Max();
                }
            }
        }

        /// <summary>
        /// Reverses the encoding used in `SaveUsers`: bytes to string, string to `XmlReader`, then
        /// `User.ReadXml` fills a new `User`.
        /// </summary>
        private User User_Users2User(USER_Users dboUser)
        {
            using (StringReader strReader = new StringReader(Utils.ByteArrayToString(dboUser.USER_UserSettings)))
            {
                using (XmlReader reader = XmlReader.Create(strReader))
                {
                    User myUser = new User();
                    myUser.ReadXml(reader);
                    return myUser;
                }
            }
        }

        /// <summary>
        /// Maps each result code number to its description for one group. The indexer is used, so a
        /// repeated number keeps the last description instead of throwing as `Add` would. An
        /// unknown group gives an empty dictionary.
        /// </summary>
        public IDictionary<int, string> GetDictionaryResultCodes(int resultCodeGroupNr)
        {
            lock (this.syncObject)
            {
                IQueryable<RCOD_Resultcodes> resultCodesQuery = (from codes in _dataContext.RCOD_Resultcodes
                                                                 where codes.RCOD_ResultcodeGroupNr == resultCodeGroupNr
                                                                 select codes);
                Dictionary<int, string> resultCodesDict = new Dictionary<int, string>();
                foreach (RCOD_Resultcodes code in resultCodesQuery.ToList())
                {
                    resultCodesDict[code.RCOD_ResultcodeNr] = code.RCOD_ResultcodeDescription;
                }
                return resultCodesDict;
            }
        }

        /// <summary>
        /// The example groups are inserted only when no group exists, but the images are rebuilt on
        /// every call from the groups currently in the database.
        /// </summary>
        private void PopulateResultCodeGroups(string directory)
        {
            lock (this.syncObject)
            {
                if (GetResultCodeGroupCount() == 0)
                {
                    List<ResultCodeGroup> resultCodeGroups =
                        WELRORA.ResultCodesCore.ExampleData.GenerateSampleResultCodeGroup();
                    Save(resultCodeGroups);
                }
                GenerateResultCodeImages(directory);
            }
        }

        /// <summary>
        /// Each group is saved on its own before its codes are built. That way, if the database
        /// generates the group number, it is filled in before the codes copy it into
        /// `RCOD_ResultcodeGroupNr`. All codes of one group are then written with one save.
        /// </summary>
        private void Save(IEnumerable<ResultCodeGroup> resultCodeGroups)
        {
            Trace.WriteLine($"{GetType().Name}.SaveResultCodeGroups()");
            foreach (var resultCodeGroup in resultCodeGroups)
            {
                RCGR_ResultcodeGroups newGroup = new RCGR_ResultcodeGroups()
                {
                    RCGR_ResultcodeGroupDescription = resultCodeGroup.Description
                };
                lock (this.syncObject)
                {
                    _dataContext.AddObject("RCGR_ResultcodeGroups", newGroup);
                    SavePendingChanges();

                    // A group whose `ResultCodes` is null is stored with no codes.
                    if (resultCodeGroup.ResultCodes != null)
                    {
                        Trace.WriteLine($"{GetType().Name}.SaveResultCodes('{resultCodeGroup.Description}')");
                        foreach (var resultCode in resultCodeGroup.ResultCodes)
                        {
                            RCOD_Resultcodes newResultCode = new RCOD_Resultcodes()
                            {
                                RCOD_ResultcodeNr = (byte)resultCode.IndexResultCode,
                                RCOD_ResultcodeDescription = resultCode.Description,
                                RCOD_ResultcodePercentage = resultCode.UsePercentage,
                                RCOD_ResultcodeAction = (byte)resultCode.FailCode,
                                RCOD_ResultcodeGroupNr = newGroup.RCGR_ResultcodeGroupNr
                            };
                            _dataContext.AddObject("RCOD_Resultcodes", newResultCode);
                        }
                        SavePendingChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Sets the static `ResultCode.ImageDirectory`, which every `ResultCode` shares. It then
        /// deletes every file in the directory and writes stock images for the groups read from the
        /// database. A file that cannot be deleted is reported, and the loop moves on to the next
        /// file.
        /// </summary>
        private void GenerateResultCodeImages(string directory)
        {
            ResultCode.ImageDirectory = directory;
            int nrFiles = Utils.GetNrOfFiles(directory);
            if (nrFiles > 0)
            {
                // remove existing images
                string[] fileNames = System.IO.Directory.GetFiles(directory);
                foreach (string fileName in fileNames)
                {
                    string longFileName = Path.Combine(directory, fileName);
                    try
                    {
                        // Resetting the attributes to Normal clears read-only, which would
                        // otherwise make `Delete` fail.
                        System.IO.File.SetAttributes(longFileName, System.IO.FileAttributes.Normal);
                        System.IO.File.Delete(longFileName);
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                }
            }

            ResultCodeGroup.SaveStockImages(GetResultCodeGroupsSettings(), directory);
        }

        /// <summary>
        /// Builds a domain `ResultCodeGroup` for every group row. Each group always gets a non-null
        /// code list, which is empty when the row has no codes. Stored byte values are widened back
        /// to int, and the action byte is cast back to `ENResultCodeActions`.
        /// </summary>
        public List<ResultCodeGroup> GetResultCodeGroupsSettings()
        {
            Trace.WriteLine($"{GetType().Name}.{Utils45.GetNameOfCallingFunction($"{nameof(GetResultCodeGroupsSettings)}")}");
            lock (this.syncObject)
            {
                // for all result code groups
                List<ResultCodeGroup> groups = new List<ResultCodeGroup>();
                foreach (RCGR_ResultcodeGroups dbGroup in _dataContext.RCGR_ResultcodeGroups)
                {
                    ResultCodeGroup newGroup = new ResultCodeGroup()
                    {
                        Description = dbGroup.RCGR_ResultcodeGroupDescription
                        ,
                        IndexResultCodeGroup = dbGroup.RCGR_ResultcodeGroupNr
                        ,
                        ResultCodes = new List<ResultCode>()
                    };

                    // put result codes in group
                    if (dbGroup.RCOD_Resultcodes != null)
                    {
                        foreach (RCOD_Resultcodes dbResult in dbGroup.RCOD_Resultcodes)
                        {
                            ResultCode code = new ResultCode()
                            {
                                IndexResultCode = (int)dbResult.RCOD_ResultcodeNr
                                ,
                                Description = dbResult.RCOD_ResultcodeDescription
                                ,
                                UsePercentage = dbResult.RCOD_ResultcodePercentage
                                ,
                                FailCode = (ENResultCodeActions)dbResult.RCOD_ResultcodeAction
                                ,
                                IndexResultCodeGroup = dbResult.RCOD_ResultcodeGroupNr
                            };
                            newGroup.ResultCodes.Add(code);
                        }
                    }
                    groups.Add(newGroup);
                }
                return groups;
            }
        }

        #region ILookupResultCodesService Members

        /// <summary>
        /// Saves the given tester only when the tester settings table is empty; existing settings
        /// are kept otherwise.
        /// </summary>
        private void PopulateTesters(ITester tester)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction($"{nameof(PopulateTesters)}"));
            }
            if (GetTesterSettingCount() == 0)
            {
                TesterSave(tester);
            }
        }

        /// <summary>
        /// Inserts or updates the setting row whose serial number equals the tester's exactly. The
        /// tester is serialised with type information first. A null serial number throws
        /// `CollectedDatabaseFunctionsException`, and `CheckVersionAndThrow` runs before any row is
        /// touched. On update only the stored object bytes really change, because the serial number
        /// is set to the same value it already has.
        /// </summary>
        public void TesterSave(ITester tester)
        {
            Trace.WriteLine($"{GetType().Name}.TesterSave()");
            lock (this.syncObject)
            {
                string tempXmlString = XmlUtils.XmlWriteWithTypeInfo("Tester", tester as IXmlSerializable);

                if (tester.SerialNumber == null)
                {
                    throw new CollectedDatabaseFunctionsException("Before storing the tester into the database, it should be configured (assigned with a serial number etc.)", ApplicationErrorsDb.TesterHasNoValidSerialNumber);
                }

                CheckVersionAndThrow();

                TSET_TesterSetting dbTester = _dataContext.TSET_TesterSetting.Where(tset => tset.TSET_TesterSerialNr == tester.SerialNumber).FirstOrDefault();
                if (dbTester == null)
                {
                    dbTester = new TSET_TesterSetting()
                    {
                        TSET_TesterSerialNr = tester.SerialNumber
                    ,
                        TSET_TesterObject = Utils.StringToByteArray(tempXmlString)
                    };
                    _dataContext.AddObject("TSET_TesterSetting", dbTester);
                    SavePendingChanges();
                }
                else
                {
                    dbTester.TSET_TesterSerialNr = tester.SerialNumber;
                    dbTester.TSET_TesterObject = Utils.StringToByteArray(tempXmlString);
                    SavePendingChanges();
                }
            }
        }


        /// <summary>
        /// Returns the tester from the last row in the order the store returned them, since no
        /// ordering is applied. Returns null when the table has no rows.
        /// </summary>
        private ITester GetTester()
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction($"{nameof(GetTester)}"));
            }
            lock (this.syncObject)
            {
                List<TSET_TesterSetting> dbTesters = _dataContext.TSET_TesterSetting.ToList();
                if (dbTesters == null)
                {
                    return null;
                }
                if (dbTesters.Count == 0)
                {
                    return null;
                }
                using (StringReader strReader = new StringReader(Utils.ByteArrayToString(dbTesters[dbTesters.Count - 1].TSET_TesterObject)))
                {
                    using (XmlReader reader = System.Xml.XmlReader.Create(strReader))
                    {
                        return _xmlDeserializationSupport.ReadTester(reader);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up one history row by its number and deserialises its stored tester through
        /// `_xmlDeserializationSupport`; returns null when no row has that number.
        /// </summary>
        public ITester GetTesterFromHistory(int historynr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction($"{nameof(GetTesterFromHistory)}"));
            }
            lock (this.syncObject)
            {
                THIS_TesterSettingHistory TesterHistory = _dataContext.THIS_TesterSettingHistory
                .Where(history => history.THIS_TesterHistoryNr == historynr).FirstOrDefault();
                if (TesterHistory != null)
                {
                    using (StringReader strReader = new StringReader(Utils.ByteArrayToString(TesterHistory.THIS_TesterObject)))
                    {
                        using (XmlReader reader = XmlReader.Create(strReader))
                        {
                            return this._xmlDeserializationSupport.ReadTester(reader);
                        }
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returning early for a null or empty serial also keeps `Contains("")` from matching every
        /// row. Matching is by substring, not equality: "12" matches a stored "A123". With no
        /// ordering, any one matching row may be returned.
        /// </summary>
        public int? TryGetTesterSettingNrFromSerialNr(string serialNumber)
        {
            if (String.IsNullOrEmpty(serialNumber) == true)
            {
                return null;
            }
            lock (this.syncObject)
            {
                TSET_TesterSetting dbTester = _dataContext.TSET_TesterSetting.Where(tset => tset.TSET_TesterSerialNr.Contains(serialNumber) == true).FirstOrDefault();
                if (dbTester != null)
                {
                    return dbTester.TSET_TesterSettingNr;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same substring match and empty-input rule as
        /// `TryGetTesterSettingNrFromSerialNr`, but returns the entity itself, or null.
        /// </summary>
        public TSET_TesterSetting TryGetTesterSettingFromSerialNr(string serialNumber)
        {
            if (String.IsNullOrEmpty(serialNumber) == true)
            {
                return null;
            }
            lock (this.syncObject)
            {
                return _dataContext.TSET_TesterSetting.Where(tset => tset.TSET_TesterSerialNr.Contains(serialNumber) == true).FirstOrDefault();
            }
        }

        /// <summary>
        /// Materialises every tester setting row while the lock is held.
        /// </summary>
        public List<TSET_TesterSetting> GetAllTesters()
        {
            lock (this.syncObject)
            {
                return _dataContext.TSET_TesterSetting.ToList();
            }
        }

        /// <summary>
        /// Returns the highest tester history number for the serial number, trimming both sides, or
        /// 0 when there is none.
        /// </summary>
        private int TesterGetHistoryNumber(string serialNumber)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction($"{nameof(TesterGetHistoryNumber)}"));
            }
            lock (this.syncObject)
            {
                IQueryable<int> testerDBNrQuery = (from history in this._dataContext.THIS_TesterSettingHistory
                                                   where history.THIS_TesterSerialNr.Trim() == serialNumber.Trim()
                                                   select history.THIS_TesterHistoryNr);

                if (testerDBNrQuery == null
                    || testerDBNrQuery.Count() == 0)
                {
                    return 0;
                }
                else
                {
                    return testerDBNrQuery.Max();
                }
            }
        }
        #endregion
    }
}
