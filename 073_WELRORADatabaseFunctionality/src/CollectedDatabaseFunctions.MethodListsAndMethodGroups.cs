/*
 * Handles method records, the rows that hide methods from a tester or a user group, per-form SPC
 * display settings and method groups, all through the shared _dataContext. Most members log their
 * caller when verbose tracing is on. They then take syncObject before they query or save, so calls
 * from different threads reach the one context one at a time. GetAllMethods filters by the
 * automation flag and by tester exclusions, then passes the list to FilterMethodsOnUser for the
 * user-group exclusions. The METS and MEUG tables store what is not allowed: a row there hides a
 * method. The two Save…Selection methods add or remove such rows. Form settings are created with
 * defaults the first time they are read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using WELRORA.CondorSigma;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using IMethod = WELRORA.CondorSigma.IMethod;

namespace WELRORA.DatabaseFunctionality
{
    public partial class CollectedDatabaseFunctions : ITesterRepository, ISPCDataProviderInterface, ISupportsGetOverView, ILookupResultCodesService, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns all methods; the parameter automationMethods (false/true) determines whether
        /// the normal methods or the automation methods are returned.
        /// The testerSerialNr parameter is used to filter out all method that are excluded for the given tester, when
        /// the tester serial nr is null, only the user group filter is applied (if enabled).
        /// </summary>
        /// <param name="automationMethods"></param>
        /// <param name="testerSerialNr"></param>
        /// <returns></returns>
        public List<METH_Methods> GetAllMethods(bool automationMethods, string testerSerialNr)
        {
            // The caller's name is logged only when the trace switch exists and is set to verbose;
            // a null switch counts as off.
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());
            }
            // Holds the shared lock for the whole query so that no other thread uses _dataContext
            // at the same time.
            lock (syncObject)
            {
                List<METH_Methods> allmethods = new List<METH_Methods>();

                // With a serial number, methods excluded for that tester are removed; without one,
                // only the automation flag and the user-group filter apply.
                if (testerSerialNr != null)
                {
                    var testerSettingQuery = _dataContext.TSET_TesterSetting.Where(tset => tset.TSET_TesterSerialNr == testerSerialNr);
                    // FirstOrDefault gives 0 when the serial number has no TSET row, and the
                    // exclusions are then looked up for setting number 0.
                    int tsetNr = testerSettingQuery.Select(tset => tset.TSET_TesterSettingNr).FirstOrDefault();
                    // This query is not run on its own; it is composed into the next query and
                    // used there as a subquery through Contains.
                    var METS_Query = _dataContext.METS_MethodsNotForTester.Where(mets => mets.METS_TesterSettingNr == tsetNr).Select(mets => mets.METS_MethodNr);
                    // The result is sorted by method name and keeps only rows whose automation
                    // flag equals the argument and that have no exclusion row for this tester.
                    allmethods = _dataContext.METH_Methods.OrderBy(meth => meth.METH_MethodName).Where(meth => meth.METH_AutomationMethods == automationMethods && !METS_Query.Contains(meth.METH_MethodNr)).ToList();

                }
                else
                {
                    allmethods = _dataContext.METH_Methods.OrderBy(meth => meth.METH_MethodName).Where(meth => meth.METH_AutomationMethods == automationMethods).ToList();
                }
                // The user-group filter is applied in both branches, so GetAllMethods never
                // returns methods hidden from the current user's group while that filter is on.
                return FilterMethodsOnUser(allmethods);
            }
        }


        /// <summary>
        /// Removes methods that have an MEUG row for the current user's group; a null list passes
        /// through unchanged.
        /// </summary>
        private List<METH_Methods> FilterMethodsOnUser(List<METH_Methods> methods)
        {
            if (methods == null)
            {
                return null;
            }
            // With group filtering switched off, the same list instance is returned as it was
            // passed in.
            if (!_databaseFunctionalityParameters.FilterOnUserGroup)
            {
                return methods;
            }
            lock (syncObject)
            {
                // The group is looked up each time for the user held in the parameters, so a
                // change of CurrentUser takes effect on the next call.
                byte userGroupNr = GetUserGroupForUser(_databaseFunctionalityParameters.CurrentUser);
                var MEUG_MethodUserGroupQuery = _dataContext.MEUG_MethodsNotForUserGroup.Where(meug => meug.MEUG_UserGroupNr == userGroupNr).Select(meug => meug.MEUG_MethodNr);
                // Every method whose number appears in the MEUG rows for that group is dropped,
                // and a new list is returned.
                return methods.Where(m => !MEUG_MethodUserGroupQuery.Contains(m.METH_MethodNr)).ToList();
            }
        }

        /// <summary>
        /// Returns the method with this number, or null when none exists; by default it is detached
        /// from the context before it is returned.
        /// </summary>
        public METH_Methods TryGetMethodByNumber(int methodNr, bool detach = true)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                METH_Methods foundMethod = _dataContext.METH_Methods.Where(method => method.METH_MethodNr == methodNr).FirstOrDefault();
                // Detaching means later edits by the caller are no longer tracked by the shared
                // context, so SavePendingChanges will not write them.
                if (detach && foundMethod != null)
                {
                    try
                    {
                        _dataContext.Detach(foundMethod);
                    }
                    catch (InvalidOperationException ioe)
                    {
                        // A failed detach is handled as an expected exception, and the method is
                        // still returned.
                        Utils.HandleExpectedException(ioe, false, false);
                    }
                }
                return foundMethod;
            }
        }

        /// <summary>
        /// Builds a settings object for each non-automation method.
        /// </summary>
        public List<IMethod> GetAllMethodSettings()
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                List<IMethod> methodsettingslist = new List<IMethod>();

                // Each row is converted on its own inside the try. A record that fails to convert
                // is logged and skipped, and the remaining records are still processed.
                foreach (METH_Methods method in _dataContext.METH_Methods)
                {
                    try
                    {
                        if (!method.METH_AutomationMethods)
                        {
                            IMethod methodsetting = GetMethodSetting(method);
                            // A conversion that yields null is skipped rather than added to the
                            // list.
                            if (methodsetting != null)
                            {
                                methodsettingslist.Add(methodsetting);
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                }
                return methodsettingslist;
            }
        }


        public void DeleteMethod(METH_Methods method)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                // DeleteObject only marks the entity; the row is removed when SavePendingChanges
                // commits.
                _dataContext.DeleteObject(method);
                SavePendingChanges();
            }

        }


        /// <summary>
        /// Fills the database entity from a settings object in memory only. It takes no lock and
        /// does not save, so the caller must save afterwards.
        /// </summary>
        public void MethodCopyFromSetting(METH_Methods dbo, IMethod method)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());
            }
            // A null name leaves the stored name unchanged.
            if (method.Name != null) dbo.METH_MethodName = method.Name;
            dbo.METH_MethodType = method.MethodType.Name;
            // The cast requires that method implement IMethodRequiringBondTester; any other type
            // throws InvalidCastException here.
            dbo.METH_Destructive = ((IMethodRequiringBondTester)method).Destructive;
            // The settings are written as XML with type information under a "Method" element; that
            // text is then stored as bytes in METH_MethodObject.
            string errormsg = XmlUtils.XmlWriteWithTypeInfo("Method", method as System.Xml.Serialization.IXmlSerializable);
            dbo.METH_MethodObject = Utils.StringToByteArray(errormsg);
        }


        /// <summary>
        /// Copies the settings into the entity and commits. The change is written only if the
        /// entity is still attached to the context, which is not the case after
        /// TryGetMethodByNumber has detached it.
        /// </summary>
        public void MethodUpdate(METH_Methods method, IMethod method_setting)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());
            }
            MethodCopyFromSetting(method, method_setting);
            SavePendingChanges();
        }


        /// <summary>
        /// Returns the number of the first method, in table enumeration order, that fits the sensor
        /// assembly, or null when none fits or an error occurs.
        /// </summary>
        public int? GetFirstValidMethodforAssembly(ISensorAssembly sensorassembly, bool automationMethods)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                try
                {
                    foreach (METH_Methods method in _dataContext.METH_Methods)
                    {
                        if (method.METH_AutomationMethods == automationMethods)
                        {
                            double rangeSensor = sensorassembly.GetForceRange();
                            // A method without a maximum force range fits any sensor. A method
                            // with one must match exactly: a method range of 50 with a sensor
                            // range of 50 goes on to the next checks, while 100 against 50 is
                            // skipped.
                            if (method.METH_SensorMaxForceRange != null && method.METH_SensorMaxForceRange != rangeSensor)
                            {
                                continue; // The found method doesn't match the forcerangeLimit of sensor.
                            }
                            IMethod newmethodsettings = GetMethodSetting(method);
                            if (newmethodsettings != null)
                            {
                                // Only pull and shear methods are candidates; other method types
                                // are never returned.
                                if (newmethodsettings is IMethodPull || newmethodsettings is IMethodShear)
                                {
                                    if (tsDatabaseActivity?.TraceInfo ?? false)
                                        System.Diagnostics.Trace.WriteLine(string.Format(" Method: {0}: {1}", newmethodsettings.ToString(), ((IMethodRequiringBondTester)newmethodsettings).IsSensorAssemblySuitable(sensorassembly) ? "suitable" : "not suitable"));
                                    // The method must suit the assembly and must also pass
                                    // CheckSensorSerialMethodNr for the sensor's serial number
                                    // before its number is returned.
                                    if (((IMethodRequiringBondTester)newmethodsettings).IsSensorAssemblySuitable(sensorassembly)
                                        && CheckSensorSerialMethodNr(sensorassembly.Sensor.SerialNumber, method.METH_MethodNr))
                                    {
                                        return method.METH_MethodNr;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception ends the search and is handled here, and the method then
                    // returns null.
                    Utils.HandleException(ex, false);
                }
                return null;
            }
        }


        public void TryGetDatesandTimesfromMethodNr(int method_nr, out int? credate, out int? cretime, out int? moddate, out int? modtime)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                // All four out values are set to null first, so they are assigned even if a query
                // throws.
                credate = null;
                cretime = null;
                moddate = null;
                modtime = null;
                try
                {
                    // Four separate queries read the four fields; for a method number with no row,
                    // FirstOrDefault leaves each value null.
                    var creDateQuery = _dataContext.METH_Methods.Where(meth => meth.METH_MethodNr == method_nr).Select(meth => meth.METH_CreationDate);
                    credate = creDateQuery.FirstOrDefault();

                    var modDateQuery = _dataContext.METH_Methods.Where(meth => meth.METH_MethodNr == method_nr).Select(meth => meth.METH_ModificationDate);
                    moddate = modDateQuery.FirstOrDefault();

                    var creTimeQuery = _dataContext.METH_Methods.Where(meth => meth.METH_MethodNr == method_nr).Select(meth => meth.METH_CreationTime);
                    cretime = creTimeQuery.FirstOrDefault();

                    var modTimeQuery = _dataContext.METH_Methods.Where(meth => meth.METH_MethodNr == method_nr).Select(meth => meth.METH_ModificationTime);
                    modtime = modTimeQuery.FirstOrDefault();
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }
        }


        public bool IsMethodTesterExcluded(int methodNr, int testerSettingNr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                // A single exclusion row for this method and tester setting is enough to report
                // the method as excluded.
                return _dataContext.METS_MethodsNotForTester.Where(mets => mets.METS_MethodNr == methodNr
                                                                        && mets.METS_TesterSettingNr == testerSettingNr).Count() > 0;
            }
        }

        /// <summary>
        /// Sets whether a method is allowed for a user group by adding or removing its exclusion
        /// row; null arguments are ignored.
        /// </summary>
        private void SaveUserGroupMethodSelection(ISPCMethods spcmethod, ISPCUserGroups spcgroup, bool enabled)
        {
            if (spcmethod == null || spcgroup == null)
            {
                return;
            }
            lock (syncObject)
            {
                // The existing exclusion row for this method and group, if any, decides whether a
                // row must be added or removed.
                MEUG_MethodsNotForUserGroup fromdb = _dataContext.MEUG_MethodsNotForUserGroup.Where(meug => meug.MEUG_MethodNr == spcmethod.MethodNr
                                                                               && meug.MEUG_UserGroupNr == spcgroup.UserGroupNr).FirstOrDefault();
                // Enabled means allowed, so an existing exclusion row is deleted. Disabled adds a
                // row only when none exists, so repeated calls do not create duplicates. Each
                // change is saved right away.
                if (enabled)
                {
                    if (fromdb != null)
                    {
                        _dataContext.DeleteObject(fromdb);
                        _dataContext.SaveChanges();
                    }
                }
                else
                {
                    if (fromdb == null)
                    {
                        _dataContext.AddObject("MEUG_MethodsNotForUserGroup",
                                           new MEUG_MethodsNotForUserGroup()
                                           {
                                               MEUG_MethodNr = spcmethod.MethodNr,
                                               MEUG_UserGroupNr = spcgroup.UserGroupNr,
                                           });
                        _dataContext.SaveChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Works like SaveUserGroupMethodSelection, but for tester settings and the METS table.
        /// </summary>
        private void SaveTesterMethodSelection(ISPCMethods spcmethod, ISPCTesterSettings spctester, bool enabled)
        {

            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());
            }
            if (spcmethod == null || spctester == null)
            {
                return;
            }
            lock (syncObject)
            {
                METS_MethodsNotForTester fromdb = _dataContext.METS_MethodsNotForTester.Where(mets => mets.METS_MethodNr == spcmethod.MethodNr
                                                                               && mets.METS_TesterSettingNr == spctester.TesterSettingNr).FirstOrDefault();
                // Enabling removes the exclusion row and disabling creates it only if it is
                // missing; calling again with the same value changes nothing.
                if (enabled)
                {
                    if (fromdb != null)
                    {
                        _dataContext.DeleteObject(fromdb);
                        _dataContext.SaveChanges();
                    }
                }
                else
                {
                    if (fromdb == null)
                    {
                        _dataContext.AddObject("METS_MethodsNotForTester",
                                               new METS_MethodsNotForTester()
                                               {
                                                   METS_MethodNr = spcmethod.MethodNr,
                                                   METS_TesterSettingNr = spctester.TesterSettingNr,
                                               });
                        _dataContext.SaveChanges();
                    }
                }
            }
        }

        public bool IsMethodUserGroupExcluded(int methodNr, int userGroupNr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());
            }
            bool rtn = false;
            lock (syncObject)
            {
                // True when at least one row excludes this method for this user group.
                rtn = _dataContext.MEUG_MethodsNotForUserGroup.Where(meug => meug.MEUG_MethodNr == methodNr
                                                                          && meug.MEUG_UserGroupNr == userGroupNr).Count() > 0;
            }
            return rtn;
        }

        public bool IsMethodAnyUserGroupExcluded(int methodNr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());
            }
            bool rtn = false;
            lock (syncObject)
            {
                // True when any user group at all excludes the method.
                rtn = _dataContext.MEUG_MethodsNotForUserGroup.Where(meug => meug.MEUG_MethodNr == methodNr).Count() > 0;
            }
            return rtn;
        }

        /// <summary>
        /// Reads the display settings for a method on a form. When no row exists yet, one is
        /// inserted with the defaults false and 1, and those defaults are returned.
        /// </summary>
        public void GetSPCMethodFormSettings(int methodNr, int formNr, out bool allSamples, out int nrRepeats)
        {
            allSamples = false;
            nrRepeats = 1;

            // GetMethodFormSettings has already raised a stored repeat count below 1 to 1 before
            // the value is read here.
            var dbSetting = GetMethodFormSettings(methodNr, formNr);
            if (dbSetting == null)
            {
                dbSetting = InsertMethodFormSetting(methodNr, formNr, allSamples, nrRepeats);
            }
            else
            {
                allSamples = dbSetting.MEFO_ShowAllSamples;
                nrRepeats = dbSetting.MEFO_NrOfRepeats;
            }
        }


        public void SetSPCMethodFormSettings(int methodNr, int formNr, bool allSamples, int nrRepeats)
        {
            // Repeat counts below 1 are raised to 1; for example 0 or -3 is stored as 1.
            nrRepeats = nrRepeats < 1 ? 1 : nrRepeats;
            var dbSetting = GetMethodFormSettings(methodNr, formNr);
            if (dbSetting == null)
            {
                dbSetting = InsertMethodFormSetting(methodNr, formNr, allSamples, nrRepeats);
            }
            else
            {
                dbSetting.MEFO_ShowAllSamples = allSamples;
                dbSetting.MEFO_NrOfRepeats = nrRepeats;
                // Only the update branch saves here, because InsertMethodFormSetting saves on its
                // own.
                SavePendingChanges();
            }
        }


        public MEFO_MethodFormSettings GetMethodFormSettings(int methodNr, int formNr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                var dbsetting = _dataContext.MEFO_MethodFormSettings.Where(mefo => mefo.MEFO_MethodNr == methodNr && mefo.MEFO_FormNr == formNr).FirstOrDefault();
                if (dbsetting != null)
                {
                    // A stored repeat count below 1 is replaced by 1 on the returned entity
                    // through NrOfRepeats.
                    if (dbsetting.MEFO_NrOfRepeats < 1)
                    {
                        dbsetting.NrOfRepeats = 1;
                    }
                }
                return dbsetting;
            }
        }


        public MEFO_MethodFormSettings InsertMethodFormSetting(int methodnr, int formnr, bool showallsamples, int nrofrepeats)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                MEFO_MethodFormSettings newsetting = new MEFO_MethodFormSettings();
                newsetting.MEFO_MethodNr = methodnr;
                newsetting.MEFO_FormNr = formnr;
                newsetting.MEFO_ShowAllSamples = showallsamples;
                newsetting.MEFO_NrOfRepeats = nrofrepeats;
                // The new row is added and committed at once, and the returned entity is the
                // instance now tracked by the context.
                _dataContext.AddObject("MEFO_MethodFormSettings", newsetting);
                SavePendingChanges();
                return newsetting;
            }
        }


        private int GetMaximumMethodGroupNr()
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                var query = _dataContext.MGRP_MethodGroups.Select(mgrp => mgrp.MGRP_GroupNr);
                // An empty table returns 0, because Max on an empty sequence would throw.
                if (query == null || query.Count() == 0)
                {
                    return 0;
                }
                else
                {
                    return query.Max();
                }
            }
        }


        public MGRP_MethodGroups InsertorCopyMethodGroup(MGRP_MethodGroups sel_group)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                MGRP_MethodGroups newgroup = new MGRP_MethodGroups();
                // A group number of 0 marks a new group. The passed object itself is inserted and
                // named from the highest existing number plus one; for example, with a maximum of
                // 4 it becomes "Group 5".
                if (sel_group.MGRP_GroupNr == 0) // new
                {
                    newgroup = sel_group;
                    newgroup.MGRP_GroupName = "Group " + ((GetMaximumMethodGroupNr()) + 1);
                }
                else // copy
                {
                    // For a copy, a fresh entity gets only the name with " copy" appended; no
                    // other fields of sel_group are copied here.
                    newgroup.MGRP_GroupName = sel_group.MGRP_GroupName + " copy";
                }
                _dataContext.AddObject("MGRP_MethodGroups", newgroup);
                SavePendingChanges();
                return newgroup;
            }
        }


        public List<MGRP_MethodGroups> GetAllMethodGroups()
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                // Loads every method group into a list while the lock is held.
                return _dataContext.MGRP_MethodGroups.ToList();
            }
        }


        public void DeleteMethodGroup(MGRP_MethodGroups methodgroup)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                try
                {
                    // When the delete cannot be saved, the UpdateException is handled here and is
                    // not passed on to the caller.
                    _dataContext.DeleteObject(methodgroup);
                    SavePendingChanges();
                }
                catch (System.Data.Entity.Core.UpdateException ex)
                {
                    Utils.HandleException(ex, false);
                }
            }
        }
    }
}
