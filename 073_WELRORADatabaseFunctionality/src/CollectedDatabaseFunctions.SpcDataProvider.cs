/*
 * Serves the SPC data provider side of the repository: it reads methods, result codes, field
 * items, testers, user groups, result code groups and measurements from the shared entity data
 * context, and creates or copies forms. Most members write their name to the log when verbose
 * tracing is on, then do their work inside a lock on syncObject so the single _dataContext is not
 * used by two threads at once. Exclusion tables are built as IQueryable subqueries and combined
 * into the main query instead of being loaded first. Results go back as lists of the SPC
 * interfaces; method entities are detached and measurements get their result code and result rows
 * filled in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Data.OleDb;
using System.Data.SqlTypes;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.DatabaseFunctionality
{
    public partial class CollectedDatabaseFunctions : ITesterRepository, ISPCDataProviderInterface, ISupportsGetOverView, ILookupResultCodesService, IDisposable, INotifyPropertyChanged
    {
        #region ISPCDataProviderInterface

        /// <summary>
        /// Returns the methods a sensor assembly may use, ordered by name, for either automation or
        /// manual use as chosen by automationMethods. A method is kept only if its type belongs to
        /// the assembly, the sensor's serial number has not excluded it, the tester (when found)
        /// has not excluded it, and, when FilterOnUserGroup is set, the current user's group has
        /// not excluded it. A null sensor or an assembly with no method types gives an empty list.
        /// </summary>
        public IList<ISPCMethods> GetAllSPCMethodsForSensor(ISensorAssembly sensorAssembly, bool automationMethods, string testerSerialNr)
        {
            // The null-conditional with ?? false skips logging when no trace switch exists.
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction("GetAllSPCMethodsForSensor"));
            }

            // All work, including the lookups it calls, runs under the lock so the context's
            // tracked state stays consistent.
            lock (syncObject)
            {
                ISensor sensor = sensorAssembly.Sensor;

                if (sensor != null)
                {
                    IList<string> methodTypesforSensorAssembly = GetMethodTypesForSensorAssembly(sensorAssembly);
                    if (methodTypesforSensorAssembly.Count() > 0)
                    {
                        string serialNr = sensor.SerialNumber;
                        // The force range is compared exactly: with a range of 50, only methods
                        // whose METH_SensorMaxForceRange is 50 or null are kept, so a null maximum
                        // means the method fits any sensor.
                        double forcerange = sensorAssembly.GetForceRange();


                        List<ISPCMethods> result = new List<ISPCMethods>();

                        // The group is read even when FilterOnUserGroup is off; the filter below
                        // then ignores it.
                        byte userGroupNr = GetUserGroupForUser(_databaseFunctionalityParameters.CurrentUser);

                        // Only a query definition; it is run as part of the final method query.
                        IQueryable<int> MEUG_Query =
                            _dataContext.MEUG_MethodsNotForUserGroup
                            .Where(meug => meug.MEUG_UserGroupNr == userGroupNr)
                            .Select(meug => meug.MEUG_MethodNr);


                        // When no tester setting is found for the serial number, the query in the
                        // else branch runs, which leaves out the per-tester exclusion.
                        SPCDatabase.TSET_TesterSetting tsetting = TryGetTesterSettingFromSerialNr(testerSerialNr);
                        if (tsetting != null)
                        {

                            IQueryable<int> MSEN_Query =
                                _dataContext.MSEN_MethodNotInSensor
                                .Where(msen => msen.MSEN_SensorSerialNr == serialNr)
                                .Select(msen => msen.MSEN_MethodNr);

                            IQueryable<int> METS_Query =
                                _dataContext.METS_MethodsNotForTester
                                .Where(mets => mets.METS_TesterSettingNr == tsetting.TSET_TesterSettingNr)
                                .Select(mets => mets.METS_MethodNr);

                            // Combines all exclusion subqueries and the type and force range
                            // checks in one query; ToList is where it is finally executed.
                            result =
                                _dataContext.View_METH_Methods
                                .OrderBy(meth => meth.METH_MethodName)
                                .Where(meth =>
                                    meth.METH_AutomationMethods == automationMethods
                                    && !METS_Query.Contains(meth.METH_MethodNr)
                                    && (!_databaseFunctionalityParameters.FilterOnUserGroup || !MEUG_Query.Contains(meth.METH_MethodNr))
                                    && methodTypesforSensorAssembly.Contains(meth.METH_MethodType)
                                    && (!MSEN_Query.Contains(meth.METH_MethodNr))
                                    && (meth.METH_SensorMaxForceRange == null || meth.METH_SensorMaxForceRange == forcerange)).ToList<ISPCMethods>();
                        }
                        else
                        {
                            // Same sensor exclusion as above; this branch has no tester setting to
                            // filter on.
                            IQueryable<int> MSEN_Query =
                                 _dataContext.MSEN_MethodNotInSensor
                                 .Where(msen => msen.MSEN_SensorSerialNr == serialNr)
                                 .Select(msen => msen.MSEN_MethodNr);


                            result =
                                _dataContext.View_METH_Methods
                                .OrderBy(meth => meth.METH_MethodName)
                                .Where(meth =>
                                    meth.METH_AutomationMethods == automationMethods
                                    && (!_databaseFunctionalityParameters.FilterOnUserGroup || !MEUG_Query.Contains(meth.METH_MethodNr))
                                    && methodTypesforSensorAssembly.Contains(meth.METH_MethodType)
                                    && (!MSEN_Query.Contains(meth.METH_MethodNr))
                                    && (meth.METH_SensorMaxForceRange == null || meth.METH_SensorMaxForceRange == forcerange)).ToList<ISPCMethods>();
                        }
                        // Detaching means the returned entities are no longer tracked, so edits
                        // callers make to them are not saved by the context.
                        if ((result != null) &&
                            (result.Count > 0))
                        {
                            foreach (var method in result)
                            {
                                _dataContext.Detach(method);
                            }
                        }
                        return result;
                    }
                }

                // Reached when the sensor is null or the assembly has no method types.
                return new List<ISPCMethods>();
            }
        }

        /// <summary>
        /// Delegates to GetHistoriesForMethodNr and exposes each history as the interface type.
        /// </summary>
        public IList<ISPCMethodHistory> GetSPCMethodHistories(int methodnr)
        {
            return GetHistoriesForMethodNr(methodnr).ToList<ISPCMethodHistory>();
        }

        public IList<ISPCResultcode> GetSPCResultcodesForGroupNr(int groupNr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction("GetSPCResultcodesForGroupNr"));
            }
            lock (syncObject)
            {
                // Ordered by result code number; a group with no codes yields an empty list.
                return _dataContext.RCOD_Resultcodes.Where(rcode => rcode.RCOD_ResultcodeGroupNr == groupNr).OrderBy(rcode => rcode.RCOD_ResultcodeNr).ToList<ISPCResultcode>();
            }
        }

        /// <summary>
        /// Returns the items of one field, marking each against the tester given by serial number;
        /// filterfielditems decides whether excluded items are removed or kept.
        /// </summary>
        public IList<ISPCFieldItems> GetSPCFieldItemsForSPCField(int fieldnr, string testerSerialNr, bool filterfielditems)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction("GetSPCFieldItemsForSPCField"));
            }

            lock (syncObject)
            {
                SPCDatabase.TSET_TesterSetting tsetting = TryGetTesterSettingFromSerialNr(testerSerialNr);
                // An unknown tester gets every item of the field, with tester setting number 0
                // passed to the marking helper.
                if (tsetting == null)
                {
                    List<ISPCFieldItems> l = _dataContext.FITM_FieldItems.Where(fitm => fitm.FITM_FieldNr == fieldnr).ToList<ISPCFieldItems>();
                    SetTesterFilterForSPCFieldItemsList(l, 0, false);
                    return l;
                }

                // Pairs of field and item number excluded for this tester; the anonymous type
                // compares both members together.
                var FITS_Query = _dataContext.FITS_FieldItemsNotForTester.Where(fits => fits.FITS_TesterSettingNr == tsetting.TSET_TesterSettingNr)
                    .Select(fits => new { f = fits.FITS_FieldNr, i = fits.FITS_ItemNr });

                // Only this branch removes excluded items; the else branch keeps them all and is
                // the only call passing true as the third argument.
                if (filterfielditems)
                {
                    List<ISPCFieldItems> l = _dataContext.FITM_FieldItems.Where(fitm =>
                        (fitm.FITM_FieldNr == fieldnr) &&
                        !FITS_Query.Contains(new { f = fitm.FITM_FieldNr, i = fitm.FITM_ItemNr })
                        ).ToList<ISPCFieldItems>();

                    SetTesterFilterForSPCFieldItemsList(l, tsetting.TSET_TesterSettingNr, false);

                    return l;
                }
                else
                {
                    List<ISPCFieldItems> l = _dataContext.FITM_FieldItems.Where(fitm => fitm.FITM_FieldNr == fieldnr).ToList<ISPCFieldItems>();
                    SetTesterFilterForSPCFieldItemsList(l, tsetting.TSET_TesterSettingNr, true);

                    return l;
                }
            }
        }

        /// <summary>
        /// Returns all testers and sets Filtered on each according to the filter object's type,
        /// checked in order: form, field item, method. A null filter or one of another type leaves
        /// Filtered untouched. This method takes no lock or trace itself.
        /// </summary>
        public IList<ISPCTesterSettings> GetAllSPCTesters(ISPCContainsFilteredForTester spcfilter)
        {
            List<ISPCTesterSettings> l = GetAllTesters().ToList<ISPCTesterSettings>();
            if ((l != null) && (l.Count > 0))
            {
                if (spcfilter is ISPCForms)
                {
                    foreach (ISPCTesterSettings testersetting in l)
                    {
                        // Each tester triggers its own exclusion lookup, so the cost grows with
                        // the number of testers.
                        testersetting.Filtered = this.IsFormTesterExcluded((spcfilter as ISPCForms).FormNr, testersetting.TesterSettingNr);
                    }
                }
                else if (spcfilter is ISPCFieldItems)
                {
                    foreach (ISPCTesterSettings testersetting in l)
                    {
                        ISPCFieldItems fieldItem = (spcfilter as ISPCFieldItems);
                        testersetting.Filtered = this.IsFieldItemsTesterExcluded(fieldItem.FieldNr, fieldItem.ItemNr, testersetting.TesterSettingNr);
                    }
                }
                else if (spcfilter is ISPCMethods)
                {
                    foreach (ISPCTesterSettings testersetting in l)
                    {
                        testersetting.Filtered = this.IsMethodTesterExcluded((spcfilter as ISPCMethods).MethodNr, testersetting.TesterSettingNr);
                    }
                }
            }
            return l;
        }

        /// <summary>
        /// User groups ordered by name; Filtered is set only when the filter object is a method,
        /// otherwise the groups are returned unmarked.
        /// </summary>
        public IList<ISPCUserGroups> GetAllSPCUserGroups(ISPCContainsFilteredForUserGroup spcgroupfilter)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction("GetAllSPCUserGroups"));
            }
            lock (syncObject)
            {
                List<ISPCUserGroups> l = _dataContext.UGRP_UserGroups.OrderBy(ugrp => ugrp.UGRP_UserGroupName).ToList<ISPCUserGroups>();

                if (spcgroupfilter is ISPCMethods)
                {
                    foreach (ISPCUserGroups ug in l)
                    {
                        ug.Filtered = this.IsMethodUserGroupExcluded((spcgroupfilter as ISPCMethods).MethodNr, ug.UserGroupNr);
                    }
                }
                return l;
            }
        }

        /// <summary>
        /// Puts the shared NoneResultcodeGroupFlyWeight entry at index 0 ahead of the stored
        /// groups, so three stored groups give a four-item list whose first item is the none entry.
        /// </summary>
        public IList<ISPCResultcodeGroup> GetAllSPCResultcodeGroupsWithNone()
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction("GetAllSPCResultcodeGroupsWithNone"));
            }
            lock (syncObject)
            {
                List<ISPCResultcodeGroup> l = _dataContext.RCGR_ResultcodeGroups.ToList<ISPCResultcodeGroup>();
                l?.Insert(0, NoneResultcodeGroupFlyWeight);
                return l;
            }
        }

        /// <summary>
        /// Uses the configured results directory; an argument that is not a MEAS_Measurements is
        /// passed on as null by the as cast.
        /// </summary>
        public IMeasurement MeasurementReadDetails(ISPCMeasurement spcmeasurement)
        {
            return MeasurementReadDetails(_databaseFunctionalityParameters.ResultsDir, spcmeasurement as SPCDatabase.MEAS_Measurements);
        }

        /// <summary>
        /// Returns null, not an empty list, for a form number of zero or below.
        /// </summary>
        private List<ISPCSampleFields> GetSampleFieldsForSample(ISPCSample sample)
        {
            if (sample.FormNr > 0) // the number 0 is reserved for tester runtime use, and has no sample fields
            {
                lock (syncObject)
                {
                    return _dataContext.SITM_SampleFieldItems.Where(sitm => sitm.SITM_SampleNr == sample.SampleNr).ToList<ISPCSampleFields>();
                }
            }
            return null;
        }

        /// <summary>
        /// The out list stays null until the query has run; it holds every measurement of one
        /// automation number and position, each with its details loaded.
        /// </summary>
        public void GetSPCMeasurementsForAutomationRun(int automationNr, int runNr, out IList<ISPCMeasurement> measurements)
        {
            measurements = null;
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction("GetSPCMeasurementsForAutomationRun"));
            }

            lock (syncObject)
            {
                IQueryable<SPCDatabase.MEAS_Measurements> query = _dataContext.MEAS_Measurements.Where(meas => meas.MEAS_AutomationNr == automationNr && meas.MEAS_AutomationPositionNr == runNr);
                if (query != null)
                {
                    List<SPCDatabase.MEAS_Measurements> ms = query.ToList();
                    foreach (SPCDatabase.MEAS_Measurements meas in ms)
                    {
                        // Runs a separate results query for each measurement, still inside the
                        // lock.
                        LoadMeasurementData(meas);
                    }
                    measurements = ms.ToList<ISPCMeasurement>();
                }
            }
        }

        /// <summary>
        /// Fills the non-stored parts of a measurement: its result code object and its result rows
        /// ordered by result number. Callers hold the lock because it queries _dataContext.
        /// </summary>
        private void LoadMeasurementData(SPCDatabase.MEAS_Measurements meas)
        {
            // A null index clears any previously set result code instead of leaving a stale one.
            if (meas.MEAS_ResultcodeIndex == null)
            {
                meas.SPCResultcode = null;
            }
            else
            {
                meas.SPCResultcode = GetResultcodeByIndex(meas.MEAS_ResultcodeIndex.Value);
            }

            // Rows are matched on both sample number and measurement number, since one sample can
            // hold several measurements.
            var mresults = _dataContext.MRES_MeasurementResults.OrderBy(mres => mres.MRES_ResultNr).Where(mres => (mres.MRES_SampleNr == meas.MEAS_SampleNr) && (mres.MRES_MeasurementNr == meas.MEAS_MeasurementNr));
            // Clearing first keeps repeated loads of the same measurement from doubling its
            // results.
            meas.SPCMeasurementResults.Clear();

            foreach (var mres in mresults)
            {
                meas.SPCMeasurementResults.Add(mres);
            }
            // Called only after the result collection has been refilled.
            meas.SetSPCResults(false);
        }

        /// <summary>
        /// Creates a form with empty name and description and saves it at once, so the caller
        /// receives an entity the context has already saved.
        /// </summary>
        public ISPCForms InsertSPCForm()
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction("InsertSPCForm"));
            }

            SPCDatabase.FORM_Forms spcform = new SPCDatabase.FORM_Forms { FORM_Name = "", FORM_Description = "" };
            lock (syncObject)
            {
                // nameof gives the entity set name that AddObject expects for forms.
                _dataContext.AddObject(nameof(SPCDatabase.FORM_Forms), spcform);
                SavePendingChanges();
            }
            return spcform;
        }

        /// <summary>
        /// Copies the form, then copies its fields from the source form number to the new form's
        /// number; when CopyForm returns null, no fields are copied and null is returned.
        /// </summary>
        public ISPCForms CopySPCForm(ISPCForms spcform)
        {
            SPCDatabase.FORM_Forms spccopyform = CopyForm(spcform as SPCDatabase.FORM_Forms);
            if (spccopyform != null)
            {
                CopyFormFieldsFromTo(spcform.FormNr, spccopyform.FORM_FormNr);
            }
            return spccopyform;
        }
        #endregion

    }
}
