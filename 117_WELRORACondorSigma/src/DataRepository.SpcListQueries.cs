using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Linq;

using WELRORA.SPCDatabase;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged45;
using WELRORA.SharedClasses;
using MartinCostello.SqlLocalDb;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// This class implements the class DataRepository that uses Entity Framework 
    /// to communicate with the SPCDatbase
    /// </summary>
    public partial class DataRepository : IDataRepository
    {
        /// <summary>
        /// Get a list of all SPC methods for the specified sensorAssembly
        /// The methods are checked against the list of excluded methodships and also (no)automation filter is applied
        /// </summary>
        /// <param name="sensorAssembly">the sensor assembly</param>
        /// <param name="automationMethods">true if automation methods, otherwise false</param>
        /// <returns>list of spc methods</returns>
        public IList<ISPCMethods> GetAllSPCMethodsForSensor(ISensorAssembly sensorAssembly, bool automationMethods, string testerSerialNr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction(nameof(GetAllSPCMethodsForSensor)));
            }

            lock (syncObject)
            {
                ISensor sensor = sensorAssembly.Sensor;
                if (sensor != null)
                {
                    var methodTypesforSensorAssembly = GetMethodTypesForSensorAssembly(sensorAssembly);
                    // Count() runs the method type sequence once here. It is enumerated again
                    // inside the query below through Contains.
                    if (methodTypesforSensorAssembly.Count() > 0)
                    {
                        string sensorSerialNr = sensor.SerialNumber;
                        Double sensorforcerange = sensorAssembly.GetForceRange();
                        List<ISPCMethods> list = new List<ISPCMethods>();

                        // The user group is resolved before the query, so the query compares
                        // against a plain byte value.
                        byte currentUserGroupNr = GetUserGroupForUser(this.machineParameters.CurrentUser);



                        var MEUGquery = (from meug in _dataContext.MEUG_MethodsNotForUserGroup
                                         where meug.MEUG_UserGroupNr == currentUserGroupNr //calculate first, to decrease the number of necessary checks

                                         select meug.MEUG_MethodNr);

                        // Without a tester setting the tester exclusion table cannot be joined, so
                        // which query runs depends on this lookup.
                        TSET_TesterSetting tsetting = TryGetTesterSettingFromSerialNr(testerSerialNr);

                        if (tsetting != null)
                        {
                            var MsenQuery = (from msen in _dataContext.MSEN_MethodNotInSensor
                                             where msen.MSEN_SensorSerialNr == sensorSerialNr
                                             select msen.MSEN_MethodNr);

                            var METSquery = (from mets in _dataContext.METS_MethodsNotForTester
                                         where mets.METS_TesterSettingNr == tsetting.TSET_TesterSettingNr

                                         select mets.METS_MethodNr);


                            // A method is kept only if every rule holds: the automation flag
                            // matches, it is not excluded for this tester, user group or sensor,
                            // its type belongs to the assembly, and its force range is unset or
                            // equal to the sensor's. METS, MSEN and MEUG are composed into this
                            // one query, so a single database round trip evaluates them.
                            list = (from meth in _dataContext.View_METH_Methods.OrderBy(meth => meth.METH_MethodName) 
                                    where meth.METH_AutomationMethods == automationMethods 

                                    && !METSquery.Contains(meth.METH_MethodNr)
                                        && (!this.machineParameters.FilterOnUserGroup || !MEUGquery.Contains(meth.METH_MethodNr)) //execute always or calculate MEUGquery only if it's needed
                                        && methodTypesforSensorAssembly.Contains(meth.METH_MethodType)
                                        && !MsenQuery.Contains(meth.METH_MethodNr)
                                        && (meth.METH_SensorMaxForceRange == null || meth.METH_SensorMaxForceRange == sensorforcerange)
                                    select meth).ToList<ISPCMethods>();
                        }
                        else
                        {
                            // With no tester setting for the serial number there is no tester
                            // exclusion to apply, so this branch repeats the query without METS
                            // and keeps the sensor and user group rules.
                            var MsenQuery = (from msen in _dataContext.MSEN_MethodNotInSensor
                                             where msen.MSEN_SensorSerialNr == sensorSerialNr
                                             select msen.MSEN_MethodNr);


                            list = (from meth in _dataContext.View_METH_Methods.OrderBy(meth => meth.METH_MethodName)
                                    where meth.METH_AutomationMethods == automationMethods 

                                        && (!this.machineParameters.FilterOnUserGroup || !MEUGquery.Contains(meth.METH_MethodNr)) //execute always or calculate MEUGquery only if it's needed
                                        && methodTypesforSensorAssembly.Contains(meth.METH_MethodType)
                                        && !MsenQuery.Contains(meth.METH_MethodNr)
                                        && (meth.METH_SensorMaxForceRange == null || meth.METH_SensorMaxForceRange == sensorforcerange)
                                    select meth).ToList<ISPCMethods>();
                        }

                        if (list?.Count > 0)
                        {
                            // The results are detached so callers can hold and change them without
                            // the shared context tracking those changes. The cast assumes every
                            // element is a View_METH_Methods, which holds because the list comes
                            // from that view.
                            foreach (View_METH_Methods meth in list)
                            {
                                _dataContext.Detach(meth);
                            }
                        }
                        return list;
                    }
                }
                // Reached when the assembly has no sensor or no method types apply. Callers get an
                // empty list here, never null.
                return new List<ISPCMethods>();
            }
        }

        /// <summary>
        /// get a list of SPC method histories for the given method nr
        /// prior to returning the ISPCMthodHistories, reset the DbContext as this table is updated during database-less operation
        /// </summary>
        /// <param name="methodnr">the method nr</param>
        /// <returns>list of method histories lists</returns>
        public IList<ISPCMethodHistory> GetSPCMethodHistories(int methodnr)
        {
            return GetHistoriesForMethodNr(methodnr).ToList<ISPCMethodHistory>();
        }

        /// <summary>
        /// get a list of all configured SPC testers
        /// </summary>
        /// <returns>list of SPC tester settings</returns>
        /// <param name="spcfilter">the object that filters on testers (ISPCForms, ISPCFieldItems or ISPCMethods</param>
        public IList<ISPCTesterSettings> GetAllSPCTesters(ISPCContainsFilteredForTester spcfilter)
        {
            // Filtered is set on every tester against the one item passed in, so the caller can
            // show which testers exclude it. Any other filter type, or null, leaves Filtered as
            // the list provides it.
            var list = GetAllTesters().ToList<ISPCTesterSettings>();

            if (list?.Count > 0)
            {
                if (spcfilter is ISPCForms)
                {
                    foreach (var tset in list)
                    {
                        tset.Filtered = IsFormTesterExcluded((spcfilter as ISPCForms).FormNr, tset.TesterSettingNr);
                    }
                }
                else if (spcfilter is ISPCFieldItems)
                {
                    foreach (var tset in list)
                    {
                        // The cast is repeated per tester. It gives the same result each time,
                        // because spcfilter does not change inside the loop.
                        ISPCFieldItems itm = spcfilter as ISPCFieldItems;
                        tset.Filtered = IsFieldItemsTesterExcluded(itm.FieldNr, itm.ItemNr, tset.TesterSettingNr);
                    }
                }
                else if (spcfilter is ISPCMethods)
                {
                    foreach (var tset in list)
                    {
                        tset.Filtered = IsMethodTesterExcluded((spcfilter as ISPCMethods).MethodNr, tset.TesterSettingNr);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// get all SPC field items belonging to SPC field with nr fieldnr
        /// </summary>
        /// <param name="fieldnr">the field nr</param>
        /// <param name="filterfielditems">if true then retrieve only the items in the SPCField not filtered for the tester with serial number testerSerialNr</param>
        /// <returns>list of SPC field itmes</returns>
        public IList<ISPCFieldItems> GetSPCFieldItemsForSPCField(int fieldnr, string testerSerialNr, Boolean filterfielditems)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction(nameof(GetSPCFieldItemsForSPCField)));
            }

            lock (syncObject)
            {

                TSET_TesterSetting tsetting = TryGetTesterSettingFromSerialNr(testerSerialNr);


                // An unknown tester returns every item of the field, with tester setting 0 and the
                // not-filtered flag.
                if (tsetting == null)
                {
                    var list = (from fitm in _dataContext.FITM_FieldItems
                                where fitm.FITM_FieldNr == fieldnr
                                select fitm).ToList<ISPCFieldItems>();
                    SetTesterFilterForSPCFieldItemsList(list, 0, false);
                    return list;
                }
                
                // The exclusion rows are projected to an anonymous (field, item) pair, so the
                // Contains below matches on both numbers together. The property names and order
                // must match the pair built there, or the types differ.
                var FITSquery = from fits in _dataContext.FITS_FieldItemsNotForTester
                            where fits.FITS_TesterSettingNr == tsetting.TSET_TesterSettingNr

                            select new { f = fits.FITS_FieldNr, i = fits.FITS_ItemNr };

                // When filtering, excluded items are left out. Otherwise all items are returned
                // and flagged through the last argument, so excluded ones can still be marked in
                // the list.
                if (filterfielditems)
                {
                    var list = (from fitm in _dataContext.FITM_FieldItems
                                where fitm.FITM_FieldNr == fieldnr && !FITSquery.Contains(new { f = fitm.FITM_FieldNr, i = fitm.FITM_ItemNr })
                                select fitm).ToList<ISPCFieldItems>();
                    SetTesterFilterForSPCFieldItemsList(list, tsetting.TSET_TesterSettingNr, false);
                    return list;
                }
                else
                {
                    var list = (from fitm in _dataContext.FITM_FieldItems
                                where fitm.FITM_FieldNr == fieldnr
                                select fitm).ToList<ISPCFieldItems>();
                    SetTesterFilterForSPCFieldItemsList(list, tsetting.TSET_TesterSettingNr, true);
                    return list;
                }
            }
        }

        /// <summary>
        /// Get a list of all userGroups that are configured
        /// </summary>
        /// <returns>list of SPC userGroups</returns>
        public IList<ISPCUserGroups> GetAllSPCUserGroups(ISPCContainsFilteredForUserGroup spcgroupfilter)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction(nameof(GetAllSPCUserGroups)));
            }

            lock (syncObject)
            {
                var groups = (from ugrp in _dataContext.UGRP_UserGroups.OrderBy(ugrp => ugrp.UGRP_UserGroupName)
                              select ugrp).ToList<ISPCUserGroups>();

                // Only a method filter sets Filtered. For any other filter type the groups come
                // back in name order with Filtered untouched.
                if (spcgroupfilter is ISPCMethods)
                {
                    var meth = spcgroupfilter as ISPCMethods;
                    foreach (var grp in groups)
                    {
                        grp.Filtered = IsMethodUserGroupExcluded(meth.MethodNr, grp.UserGroupNr);
                    }
                }
                return groups;
            }
        }

        /// <summary>
        /// Get all available Resultcode groups including the group None
        /// </summary>
        /// <returns>List of SPC resultcode groups</returns>
        public IList<ISPCResultcodeGroup> GetAllSPCResultcodeGroupsWithNone()
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction(nameof(GetAllSPCResultcodeGroupsWithNone)));
            }

            lock (syncObject)
            {
                List<ISPCResultcodeGroup> groups = (from rcgr in _dataContext.RCGR_ResultcodeGroups
                                                   select rcgr).ToList<ISPCResultcodeGroup>();                                       
                    
                // The None group always goes at index 0, ahead of the database groups, so it
                // appears first in any list built from this result.
                groups?.Insert(0, NoneResultcodeGroupFlyWeight);
                                                
                return groups;
            }
        }

        /// <summary>
        /// Get all resultcodes for the specified group nr
        /// </summary>
        /// <returns>List of SPC resultcodes</returns>
        public IList<ISPCResultcode> GetSPCResultcodesForGroupNr(int groupNr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction(nameof(GetSPCResultcodesForGroupNr)));
            }

            lock (syncObject)
            {
                var list = (from rcode in _dataContext.RCOD_Resultcodes.Where(rcode => rcode.RCOD_ResultcodeGroupNr == groupNr).OrderBy(rcode => rcode.RCOD_ResultcodeNr)
                            select rcode).ToList<ISPCResultcode>();
                return list;
            }
        }

        /// <summary>
        /// get the SPC field items and stuff for the specified form nr and sample nr
        /// </summary>
        /// <returns>a list of SPC field items for sample</returns>
        public IList<ISPCFieldItemsForSample> GetSPCFormFilter(int formnr, int samplenr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction(nameof(GetSPCFormFilter)));
            }

            lock (syncObject)
            {
                List<ISPCFieldItemsForSample> list = null;

                // Returns null when the form has no fields. It returns an empty list when the form
                // has fields but the sample has no field data, or no filter field matches.
                var ffldquery = from ffld in _dataContext.FFLD_FormFields where ffld.FFLD_FormNr == formnr select ffld;

                // Count() sends its own query, and the foreach below runs ffldquery against the
                // database a second time.
                if (ffldquery != null && ffldquery.Count() > 0)
                {
                    var fdata = this.GetAllFieldItemsForSampleNr(samplenr);

                    list = new List<ISPCFieldItemsForSample>();

                    if (fdata != null && fdata.Count() > 0)
                    {
                        foreach (var ffld in ffldquery)
                        {
                            // Only the first field item for each field number is used. A form
                            // field counts only when it is marked as a filter and the sample has
                            // data for it.
                            var fd = fdata.FirstOrDefault(s => s.FieldNr == ffld.FFLD_FieldNr);

                            if (fd != null && ffld.FFLD_Filter)
                            {
                                list.Add(fd);
                            }
                        }
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Get the measurement details for the specified spc measurement, passed via the parameter spcmeasurement
        /// </summary>
        /// <param name="spcmeasurement">the spc measurements</param>
        /// <returns>the measurement</returns>
        public IMeasurement MeasurementReadDetails(ISPCMeasurement spcmeasurement)
        {
            // The as cast yields null for any ISPCMeasurement that is not a MEAS_Measurements, and
            // that null is passed on.
            return this.MeasurementReadDetails(machineParameters.ResultsDir, spcmeasurement as MEAS_Measurements);
        }

        /// <summary>
        /// Gets the SPC sample field items for the given sample
        /// </summary>
        /// <param name="sample">the sample</param>
        /// <returns>the SPC sample field items</returns>
        List<ISPCSampleFields> GetSampleFieldsForSample(ISPCSample sample)
        {
            // Samples with a FormNr of 0 or less return null rather than an empty list, so callers
            // must check for null.
            if (sample.FormNr > 0)
            {
                lock (syncObject)
                {
                    return (from sitm in _dataContext.SITM_SampleFieldItems
                            where sitm.SITM_SampleNr == sample.SampleNr
                            select sitm).ToList<ISPCSampleFields>();
                }
            }
            return null;
        }

        /// <summary>
        /// Gets all the SPC measurements that belong to a certain automation (all stitch runs are returned at once)
        /// NOTE: should normally only return 1 ISPCMeasurement
        /// </summary>
        /// <param name="automationNr">the automation number</param>
        /// <param name="measurements">a list of SPC measurements</param>
        public void GetSPCMeasurementsForAutomationRun(int automationNr, int runNr, out IList<ISPCMeasurement> measurements)
        {
            measurements = null;

            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction(nameof(GetSPCMeasurementsForAutomationRun)));
            }

            lock (syncObject)
            {
                var measList = from meas in _dataContext.MEAS_Measurements
                           where meas.MEAS_AutomationNr == automationNr
                               && meas.MEAS_AutomationPositionNr == runNr
                           select meas;

                // A LINQ query expression never evaluates to null, so measurements comes back as a
                // list, possibly empty, whenever the query runs.
                if (measList != null)
                {
                    List<MEAS_Measurements> list = measList.ToList<MEAS_Measurements>();
                    // Each measurement gets its result code and result rows loaded before the list
                    // is handed out as interfaces.
                    foreach (MEAS_Measurements meas in list)
                    {
                        LoadMeasurementData(meas);
                    }
                    measurements = list.ToList<ISPCMeasurement>();
                }
            }
        }

        /// <summary>
        /// Load the measurement data
        /// </summary>
        /// <param name="meas">the SPC measurement for which to load the data</param>
        void LoadMeasurementData(MEAS_Measurements meas)
        {
            //resolve resultcode
            if (!meas.MEAS_ResultcodeIndex.HasValue)
            {
                // The measurement object may be reused across loads, so an absent index has to
                // clear the old result code.
                meas.SPCResultcode = null;      //do this as the value may be reset in a previous cycle of load of results for the same method in the test series of SPC
            }
            else
            {
                meas.SPCResultcode = GetResultcodeByIndex(meas.MEAS_ResultcodeIndex.Value);
            }

            var mresultquery = from mres in _dataContext.MRES_MeasurementResults.OrderBy(mres => mres.MRES_ResultNr)
                               where mres.MRES_SampleNr == meas.MEAS_SampleNr
                                  && mres.MRES_MeasurementNr == meas.MEAS_MeasurementNr
                               select mres;

            // The collection is cleared first, so loading the same measurement again replaces its
            // results instead of appending duplicates. The results are added in ascending result
            // number order.
            meas.SPCMeasurementResults.Clear();
            foreach (ISPCMeasurementResult mres in mresultquery)
            {                
                meas.SPCMeasurementResults.Add(mres);
            }
            // SetSPCResults runs only after the result collection has been rebuilt, so it works on
            // the freshly loaded rows.
            meas.SetSPCResults(false);
        }
    }
}
