/*
 * Handles user groups, users, seeding of the method list and several "highest number" lookups
 * against the Entity Framework context held in _dataContext. Nearly every database access runs
 * inside lock(syncObject), and because C# locks are re-entrant for the same thread, methods such
 * as InsertorCopyUserGroup and PopulateUsers can call other locked helpers while already holding
 * the lock. PopulateDatabase seeds in a fixed order: methods, users, result code groups, then
 * testers. Group authorisations and user settings are stored as XML text converted to byte arrays
 * and read back through ReadXml. Some helpers only add objects to the context and rely on a later
 * SavePendingChanges call to commit them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.SPCDatabase;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Statistics;

using dboo = WELRORA.SPCDatabase;
using WELRORA.Autograding;


namespace WELRORA.DatabaseFunctionality
{
    public partial class CollectedDatabaseFunctions : ITesterRepository, ISPCDataProviderInterface, ISupportsGetOverView, ILookupResultCodesService, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Marks the group for deletion and commits it at once. Only UpdateException is caught and
        /// handed to Utils.HandleException, so any other exception from the delete or the save
        /// reaches the caller.
        /// </summary>
        public void DeleteUserGroup(dboo.UGRP_UserGroups ugrp)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());

            // THREAD SAFE
            lock (syncObject)
            {
                try
                {
                    // ReSharper disable once PossibleNullReferenceException
                    _dataContext.DeleteObject(ugrp);
                    SavePendingChanges();
                }
                catch (UpdateException upe)
                {
                    Utils.HandleException(upe);
                }
            }
        }

        /// <summary>
        /// There is no orderby, so which group counts as first is decided by the store; an empty
        /// table gives null.
        /// </summary>
        public dboo.UGRP_UserGroups GetFirstUserGroup()
        {

            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());

            //THREAD SAFE
            lock (syncObject)
            {
                return (from ugrp in _dataContext.UGRP_UserGroups
                        select ugrp).FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns the highest group number in use, or 0 when the table is empty, so the first
        /// group created through InsertorCopyUserGroup gets number 1.
        /// </summary>
        private byte GetMaximumUserGroupNr()
        {

            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());

            //THREAD SAFE
            lock (syncObject)
            {
                var groups = from ugrp in _dataContext.UGRP_UserGroups
                             select ugrp.UGRP_UserGroupNr; //provider

                // The Count check is needed because Max over an empty sequence of a non-nullable
                // byte throws instead of returning a value.
                if (groups == null || groups.Count() == 0)
                {
                    return 0;
                }

                return groups.Max();
            }
        }

        /// <summary>
        /// The list is materialised with ToList while the lock is held, so callers get the rows
        /// sorted by group name without running further queries against the shared context.
        /// </summary>
        public List<dboo.UGRP_UserGroups> GetAllUserGroups()
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());

            //THREAD SAFE
            lock (syncObject)
            {
                return (from ugrp in _dataContext.UGRP_UserGroups
                        orderby ugrp.UGRP_UserGroupName
                        select ugrp).ToList();
            }
        }

        /// <summary>
        /// Looks the user up by name. An unknown user makes FirstOrDefault return a null byte?,
        /// which GetValueOrDefault turns into group 0. For example, a name with no row in
        /// USER_Users gives 0.
        /// </summary>
        public byte GetUserGroupForUser(User user)
        {
            //THREAD SAFE
            lock (syncObject)
            {
                byte? groupNr = (from u in _dataContext.USER_Users
                                 where u.USER_UserName == user.Name
                                 select u.USER_UserGroupNr).FirstOrDefault();
                return groupNr.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Serialises the authorisations to XML with type info, stores them as bytes on the group
        /// and saves every pending change in the context. When authorisations is null, nothing is
        /// written or saved and the group is returned unchanged.
        /// </summary>
        public dboo.UGRP_UserGroups SetUserGroupAuthorisations(UGRP_UserGroups ugrp, UserInterfaceAuthorisations authorisations)
        {

            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());

            //THREAD SAFE
            lock (syncObject)
            {
                if (authorisations != null)
                {
                    ugrp.UGRP_Authorisations = Utils.StringToByteArray(XmlUtils.XmlWriteWithTypeInfo(authorisations.GenericRootElementName, authorisations));
                    SavePendingChanges();
                }
                return ugrp;
            }
        }

        /// <summary>
        /// The inverse of SetUserGroupAuthorisations. It reads only the entity already passed in,
        /// so it takes no lock and runs no query. A group with no stored authorisations gives null.
        /// </summary>
        public UserInterfaceAuthorisations GetUserGroupAuthorisations(dboo.UGRP_UserGroups ugrp)
        {

            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());

            if (ugrp.UGRP_Authorisations != null)
            {
                using (StringReader sr = new StringReader(Utils.ByteArrayToString(ugrp.UGRP_Authorisations)))
                {
                    using (XmlReader xmlReader = XmlReader.Create(sr))
                    {
                        UserInterfaceAuthorisations ret = new UserInterfaceAuthorisations();
                        ret.ReadXml(xmlReader);
                        // Runs after ReadXml and uses the group name, so whatever it sets is
                        // applied on top of the deserialised values.
                        ret.DeduceOperatorLevelFromName(ugrp.UGRP_UserGroupName);
                        return ret;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A group number of 0 means the group is new and is inserted itself; any other number
        /// means it is copied into a fresh entity. In both cases the result gets the next free
        /// number. The object is only added to the context, so a later SavePendingChanges call must
        /// commit it.
        /// </summary>
        public UGRP_UserGroups InsertorCopyUserGroup(UGRP_UserGroups sel_ugrp)
        {

            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());

            //THREAD SAFE
            lock (syncObject)
            {
                UGRP_UserGroups new_ugrp = new UGRP_UserGroups();
                byte max_group_nr;

                // GetMaximumUserGroupNr takes the same lock again on this thread. Example: with
                // groups 1 to 3 present, max_group_nr becomes 4 and a newly inserted group is
                // named "User group 4".
                max_group_nr = this.GetMaximumUserGroupNr();
                max_group_nr++;

                if (sel_ugrp.UGRP_UserGroupNr == 0)
                {
                    //Inserting (no copying!!)
                        new_ugrp = sel_ugrp;
                        new_ugrp.UGRP_UserGroupNr = max_group_nr;
                        new_ugrp.UGRP_UserGroupName = "User group " + max_group_nr.ToString();
                }
                else
                {
                    //Copying
                    new_ugrp.UGRP_UserGroupNr = max_group_nr;
                    // A copy takes the source name plus " copy" and the same authorisation bytes.
                    // For example, copying "Engineer" as the fourth group gives "Engineer copy"
                    // with number 4.
                    new_ugrp.UGRP_UserGroupName = sel_ugrp.UGRP_UserGroupName + " copy";
                    new_ugrp.UGRP_Authorisations = sel_ugrp.UGRP_Authorisations;
                }
                _dataContext.AddObject("UGRP_UserGroups", new_ugrp);
                return new_ugrp;
            }
        }

        /// <summary>
        /// Fills four out values from the group row with four separate queries.
        /// </summary>
        public void TryGetDatesandTimesfromUserGroupNr(int group_nr, out int? credate, out int? cretime, out int? moddate, out int? modtime)
        {

            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());

            // C# requires out parameters to be assigned on every path. Setting them to null first
            // means that if a query throws, the values not yet read stay null after
            // HandleException.
            credate = null;
            cretime = null;
            moddate = null;
            modtime = null;
            //THREAD SAFE
            lock (syncObject)
            {
                try
                {

                    // For a group number with no row, FirstOrDefault yields the default of the
                    // selected column type.
                    credate = (from ugrp in _dataContext.UGRP_UserGroups
                                   where ugrp.UGRP_UserGroupNr == group_nr
                                   select ugrp.UGRP_CreationDate).FirstOrDefault(); //provider

                    cretime =  (from ugrp in _dataContext.UGRP_UserGroups
                                    where ugrp.UGRP_UserGroupNr == group_nr
                                    select ugrp.UGRP_CreationTime).FirstOrDefault(); //provider

                    moddate =  (from ugrp in _dataContext.UGRP_UserGroups
                                    where ugrp.UGRP_UserGroupNr == group_nr
                                    select ugrp.UGRP_ModificationDate).FirstOrDefault(); //provider

                    modtime =  (from ugrp in _dataContext.UGRP_UserGroups
                                    where ugrp.UGRP_UserGroupNr == group_nr
                                    select ugrp.UGRP_ModificationTime).FirstOrDefault(); //provider

                }
                catch (Exception x)
                {
                    Utils.HandleException(x);
                }
            }
        }

        /// <summary>
        /// The query runs under the lock. The returned entity is null when no group has that
        /// number.
        /// </summary>
        public dboo.UGRP_UserGroups TryGetUserGroupFromGroupNr(byte groupnr)
        {

            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());

            UGRP_UserGroups foundgrp;
            //THREAD SAFE
            lock (syncObject)
            {
                foundgrp = (from ugrp in _dataContext.UGRP_UserGroups
                            where ugrp.UGRP_UserGroupNr == groupnr
                            select ugrp).FirstOrDefault();
            }
                return foundgrp;
        }

        /// <summary>
        /// Returns the history row with this number. Both "not found" and a failed query, which is
        /// handled first, give null.
        /// </summary>
        public dboo.UHIS_UserHistory TryGetUserHistoryFromNr(int uhisnr)
        {

            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());

            //THREAD SAFE
            lock (syncObject)
            {
                try
                {
                    return (from uhis in _dataContext.UHIS_UserHistory
                            where uhis.UHIS_UserHistoryNr == uhisnr
                            select uhis).FirstOrDefault();
                }
                catch (Exception x)
                {
                    Utils.HandleException(x);
                }
                return null;
            }
        }

        public IList<ISPCFieldItemsForSample> GetAllFieldItemsForSampleNr(int sampleNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());

            // THREAD SAFE
            lock (syncObject)
            {
                // The first ToList runs the query on the view. The Cast to the interface then
                // happens in memory on the loaded rows, so the query provider is never asked to
                // translate a cast to an interface type.
                return _dataContext.View_FIELD_FITM_SITM.Where(sitm => sitm.SITM_SampleNr == sampleNr).ToList().Cast<ISPCFieldItemsForSample>().ToList();
            }
        }

        /// <summary>
        /// A method count of zero is taken as "not populated". A disposed context, an
        /// EntityException or the class's own CollectedDatabaseFunctionsException is handled as
        /// expected and also reported as false.
        /// </summary>
        public bool HasBeenPopulated()
        {
            try
            {
                if (GetMethodsCount() == 0)
                {
                    return false;
                }
                return true;
            }
            catch (ObjectDisposedException ode)
            {
                Utils.HandleExpectedException(ode, false);
                return false;
            }
            catch (EntityException ex)
            {
                Utils.HandleExpectedException(ex);
                return false;
            }
            catch (CollectedDatabaseFunctionsException cdbe)
            {
                Utils.HandleExpectedException(cdbe);
                return false;
            }
        }

        /// <summary>
        /// Each seeding step has its own try, so a failure in one is handled and the following
        /// steps still run. The lock is held across all four steps, so no other caller can use the
        /// context in between.
        /// </summary>
        public void PopulateDatabase(ITester tester, IEnumerable<IMethod> methods, string locationResultCodeImages)
        {
            lock (syncObject) //maybe this is not entirely necessary since it only call other functions.
            {
                try
                {
                    Utils.ReportProgress("Populating methods");
                    // Passing false means existing methods are never updated here. Methods are
                    // written only when the table is empty.
                    PopulateMethods(methods, false);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }

                try
                {
                    Utils.ReportProgress("Populating users");
                    PopulateUsers();
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }

                try
                {
                    Utils.ReportProgress("Populating result code groups");
                    PopulateResultCodeGroups(locationResultCodeImages);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }

                try
                {
                    PopulateTesters(tester);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
            // Reported after the lock is released, even if some steps failed.
            Utils.ReportProgress("Populating database finished");
        }

        /// <summary>
        /// Standard dispose pattern: the real clean-up is done in Dispose(bool) with true, and
        /// finalisation is suppressed because nothing is left for a finaliser to do.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns the highest measurement number for the sample, or 0 when it has none. The Count
        /// check avoids Max throwing on an empty set, at the cost of a second query.
        /// </summary>
        public int GetLastMeasurementNr(int sampleNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());

            // THREAD SAFE
            lock (syncObject)
            {
                var measurements = from measurement in _dataContext.MEAS_Measurements
                                   where measurement.MEAS_SampleNr == sampleNr
                                   select measurement.MEAS_MeasurementNr; //provider
                if (measurements == null || measurements.Count() == 0)
                {
                    return 0;
                }

                return measurements.Max();
            }
        }

        // THREAD SAFE
        private void PopulateMethods(IEnumerable<IMethod> methods, bool updateIfNotEmpty)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());

            // The count is checked outside the lock. An empty table gets every method inserted,
            // while a filled table is changed only when updateIfNotEmpty is true.
            if (GetMethodsCount() == 0)
            {
                MethodsSave(methods);
            }
            else if (updateIfNotEmpty)   //Only for methods update
            {
                lock (syncObject)
                {
                    //examine all methods in the database
                    foreach (dboo.METH_Methods method1 in _dataContext.METH_Methods.ToList())
                    {
                        //for each method in the database, run thru all methods in XCel
                        foreach (IMethod method2 in methods)
                        {
                            //if the name of the XCel method is equal to the name of a method in the database
                            if (method1.METH_MethodName == method2.Name)
                            {
                                //then update de database method foor the selected method
                                Trace.WriteLine(string.Format("Updating '{0}', method.Nr = {1}, dbo.METH_MethodNr = {2}", method2.Name, method2.Nr, method1.METH_MethodNr));
                                // Names are compared with ordinal string equality. The break makes
                                // only the first incoming method with a matching name update the
                                // database row. Database rows with no match stay as they are, and
                                // incoming methods with no database row are not added here.
                                MethodUpdate(method1, method2);
                                break;
                            }
                        }
                    }

                    // One save covers all updates made in the loop.
                    SavePendingChanges();
                }
            }

        }

        /// <summary>
        /// Linear search by exact, case-sensitive name.
        /// </summary>
        private static bool MethodIsInDatabase(IEnumerable<METH_Methods> methodsInDatabase, IMethod method)
        {
            foreach (dboo.METH_Methods methodInDatabase in methodsInDatabase)
            {
                if (methodInDatabase.METH_MethodName == method.Name)
                {
                    return true;
                }
            }
            return false;
        }

        private void AddNewMethods(IEnumerable<IMethod> methods)
        {
            Trace.WriteLine(Utils.GetFunctionCallDescription(this, Utils45.GetNameOfCallingFunction()));

            int addedCount = 0;

            // THREAD SAFE
            lock (syncObject)
            {
                // The list of existing methods is loaded once before the loop, so methods added
                // during the loop are not in it. Two incoming methods with the same new name are
                // therefore both added.
                var methodsInDatabase = _dataContext.METH_Methods.ToList();

                foreach (IMethod method in methods)
                {
                    if (!MethodIsInDatabase(methodsInDatabase, method))
                    {
                        Utils.ReportProgress("Adding method '" + method.Name + "'");
                        MethodSaveWithoutCommit(method);
                        addedCount++;
                    }
                }
                // One commit covers all added methods. addedCount is reported after the lock is
                // released.
                SavePendingChanges();
            }
            Utils.ReportProgress(string.Format("Added {0} methods to the database", addedCount));
        }

        /// <summary>
        /// Copies the settings into a new entity and adds it to the context without saving; the
        /// caller commits with SavePendingChanges.
        /// </summary>
        private dboo.METH_Methods MethodSaveWithoutCommit(IMethod method)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());

            dboo.METH_Methods newMethod = new dboo.METH_Methods();

            // THREAD SAFE
            lock (syncObject)
            {
                MethodCopyFromSetting(newMethod, method);
                _dataContext.AddObject("METH_Methods", newMethod);
            }
            return newMethod;
        }

        /// <summary>
        /// Adds every method without committing, then commits them all in a single
        /// SavePendingChanges call.
        /// </summary>
        private void MethodsSave(IEnumerable<IMethod> methods)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                Trace.WriteLine(string.Format("{0}.MethodSave()", GetType().Name));

            // THREAD SAFE
            lock (syncObject)
            {
                foreach (IMethod method in methods)
                {
                    MethodSaveWithoutCommit(method);
                }
                SavePendingChanges();
            }
        }

        /// <summary>
        /// Returns the highest history number recorded for this sensor's serial number, or 0 when
        /// there is no sensor or no history. Both sides are trimmed, so "A1 " and "A1" match.
        /// </summary>
        private int SensorGetHistoryNumber(ISensorAssembly sensorAssembly)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());

            if (sensorAssembly != null && sensorAssembly.Sensor != null)
            {
                // THREAD SAFE
                lock (syncObject)
                {
                    var sensorHistoryNrs = from sensor in _dataContext.SHIS_SensorSettingHistory
                                           where sensor.SHIS_SensorSerialNr.Trim() == sensorAssembly.Sensor.SerialNumber.Trim()
                                           select sensor.SHIS_SensorHistoryNr; //provider
                    if (sensorHistoryNrs == null || sensorHistoryNrs.Count() == 0)
                    {
                        return 0;
                    }

                    return sensorHistoryNrs.Max();
                }
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Same as SensorGetHistoryNumber but over all sensors, giving the highest history number
        /// in the whole table, or 0 when it is empty.
        /// </summary>
        private int GetLatestSensorHistoryNr()
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());

            // THREAD SAFE
            lock (syncObject)
            {
                var sensorHistoryNrs = from sensor in _dataContext.SHIS_SensorSettingHistory
                                       select sensor.SHIS_SensorHistoryNr; //provider
                if (sensorHistoryNrs == null || sensorHistoryNrs.Count() == 0)
                {
                    return 0;
                }
                return sensorHistoryNrs.Max();
            }
        }

        private void PopulateUsers()
        {

            // One authorisation object is reused for all three groups. Its Level is changed before
            // each SetUserGroupAuthorisations call, which serialises it straight away, so each
            // group stores its own level.
            UserInterfaceAuthorisations ia = new UserInterfaceAuthorisations();

            // The method should only do something when it is called the first time
            if (GetUserGroupCount() == 0 && GetUsersCount() == 0)
            {
                //Retrieve sample lists of users
                List<User> operators = ExampleData.GetSampleOperators();
                // Seeding happens only when both the group table and the user table are empty, so
                // calling PopulateDatabase again on a filled database adds no users.
                List<User> engineers = ExampleData.GetSampleEngineers();
                List<User> supervisors = ExampleData.GetSampleSupervisors();

                // The group is named after the operator level; GetUserGroupAuthorisations later
                // passes this name to DeduceOperatorLevelFromName.
                UGRP_UserGroups operators_grp = new UGRP_UserGroups() { UGRP_UserGroupName = EnOperatorLevel.Operator.ToString() };

                // THREAD SAFE
                lock (syncObject)
                {

                    //operator usergroup and users
                    _dataContext.AddObject("UGRP_UserGroups", operators_grp);

                    ia.Level = EnOperatorLevel.Operator;
                    // SetUserGroupAuthorisations saves the context, so the new group is written
                    // before SaveUsers reads its UGRP_UserGroupNr and gives that number to the
                    // sample users.
                    SetUserGroupAuthorisations(operators_grp, ia);
                    SaveUsers(operators, operators_grp.UGRP_UserGroupNr);

                    //engineer usergroup and samples
                    UGRP_UserGroups engineers_grp = new UGRP_UserGroups() { UGRP_UserGroupName = EnOperatorLevel.Engineer.ToString() };
                    _dataContext.AddObject("UGRP_UserGroups", engineers_grp);

                    ia.Level = EnOperatorLevel.Engineer;
                    SetUserGroupAuthorisations(engineers_grp, ia);
                    SaveUsers(engineers, engineers_grp.UGRP_UserGroupNr);

                    //supervisor usergroup and samples
                    UGRP_UserGroups supervisors_grp = new UGRP_UserGroups() { UGRP_UserGroupName = EnOperatorLevel.Supervisor.ToString() };
                    _dataContext.AddObject("UGRP_UserGroups", supervisors_grp);

                    ia.Level = EnOperatorLevel.Supervisor;
                    SetUserGroupAuthorisations(supervisors_grp, ia);
                    SaveUsers(supervisors, supervisors_grp.UGRP_UserGroupNr);
                }
            }
        }

        /// <summary>
        /// Builds one USER_Users row per user, holding the name, the group number and the user's
        /// XML settings, then commits all rows with a single save at the end.
        /// </summary>
        public void SaveUsers(IEnumerable<User> users, Byte groupNr)
        {
            Utils45.LogFunctionCall(this);

            // THREAD SAFE
            lock (syncObject)
            {
                foreach (User user in users)
                {
                    try
                    {
                        dboo.USER_Users dboUser = new dboo.USER_Users()
                        {
                            USER_UserName = user.Name,
                            USER_UserGroupNr = groupNr
                        };

                        StringBuilder sb = new StringBuilder();
                        // The user's own WriteXml output is wrapped in a "User" element.
                        // User_Users2User reads this text back with ReadXml.
                        using (XmlWriter writer = XmlWriter.Create(sb, Utils.MyXmlWriterSettings))
                        {
                            writer.WriteStartElement("User");
                            user.WriteXml(writer);
                            writer.WriteEndElement();
                        }
                        string headertest = sb.ToString();

                        // The XML text is stored as bytes, matching Utils.ByteArrayToString in
                        // User_Users2User.
                        dboUser.USER_UserSettings = Utils.StringToByteArray(headertest);
                        _dataContext.AddObject("USER_Users", dboUser);
                    }
                    catch (CultureNotFoundException cnfe)   //The method may be unfinished. So exception is thrown needing a solution.
                    {
                        //In this case the exception should be handled by program. Usually it is handled in SetCurrentOperator()
                        //The correct cultureinfo of user should be retrieved to compare to the new one.
                        Utils.HandleException(cnfe);
                    }
                }
                // A user skipped because of CultureNotFoundException leaves no row; every other
                // user is still saved here.
                SavePendingChanges();
            }
        }

        // THREAD SAFE
        private int UserGetHistoryNumber(User user)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());

            // Returns the highest history number for the user's name, or 0 when the user has no
            // history. The Count check keeps Max away from an empty set.
            lock (syncObject)
            {
                var users = from history in _dataContext.UHIS_UserHistory
                            where history.UHIS_UserName == user.Name
                            select history.UHIS_UserHistoryNr; //provider
                if (users == null || users.Count() == 0)
                {
                    return 0;
                }
                return users.Max();
            }
        }

        /// <summary>
        /// Rebuilds a User from the settings bytes written by SaveUsers: bytes to string, then
        /// ReadXml on a fresh User.
        /// </summary>
        private User User_Users2User(USER_Users dboUser)
        {
            using (StringReader sr = new StringReader(Utils.ByteArrayToString(dboUser.USER_UserSettings)))
            {
                using (XmlReader xmlReader = XmlReader.Create(sr))
                {
                    User user = new User();
                    user.ReadXml(xmlReader);
                    return user;
                }
            }
        }
    }
}
