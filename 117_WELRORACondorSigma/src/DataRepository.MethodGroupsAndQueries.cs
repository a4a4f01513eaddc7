/*
 * Handles method groups, method history, method-to-group links, result records, saved queries and
 * result codes for the repository. Most members first log their own name when tsDatabaseActivity
 * traces verbosely. Members that use the shared _dataContext take a lock on syncObject, so context
 * reads and writes are serialized across threads. Writes add or delete objects and then call
 * SavePendingChanges before returning. Result-record methods instead build SQL text against
 * View_Query and pass it to GetRecordsForQuery, which uses its own SqlConnection rather than the
 * context or the lock. Saved queries keep their filter and unit settings as XML stored in byte
 * arrays, which the Save and Load pairs write and read back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.XceedDatagridExtensions;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// DataRepository uses an Repository pattern. In acting we can entity framework 
    /// Entity framework uses an unit of work pattern
    /// http://www.asp.net/mvc/tutorials/getting-started-with-ef-using-mvc/implementing-the-repository-and-unit-of-work-patterns-in-an-asp-net-mvc-application
    /// </summary>
    public partial class DataRepository : IDataRepository, ISPCDataProviderInterface, ISupportsGetOverView, ILookupResultCodesService, IDisposable, INotifyPropertyChanged
    {
        #region METHODGROUPS

        /// <summary>
        /// Inserts a new methodgroup or copies the name of an existing one.
        /// </summary>
        /// <param name="sel_group">The sel_group.</param>
        /// <returns></returns>
        public MGRP_MethodGroups InsertorCopyMethodGroup(MGRP_MethodGroups sel_group)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            // Every context access in this class runs under syncObject, so tracked entities are
            // never touched by two threads at once through this repository.
            lock (this.syncObject)
            {
                var newmethodgroup = new MGRP_MethodGroups();
                // A group number of 0 marks a group that is not yet stored, so the passed object
                // itself becomes the new row and gets a generated name one above the value
                // GetMaximumMethodGroupNr returns; a return of 4 gives "Group 5".
                if (sel_group.MGRP_GroupNr == 0)
                {
                    newmethodgroup = sel_group;
                    newmethodgroup.MGRP_GroupName = "Group " + (GetMaximumMethodGroupNr() + 1).ToString();
                }
                else
                {
                    // For a stored group only the name is carried over, with " copy" appended, so
                    // "Line A" becomes "Line A copy"; no other field of sel_group is placed on the
                    // fresh object.
                    newmethodgroup.MGRP_GroupName = sel_group.MGRP_GroupName + " copy";
                }

                // Both branches are added and saved at once, so the caller gets back the instance
                // the context now tracks rather than an unsaved draft.
                _dataContext.AddObject("MGRP_MethodGroups", newmethodgroup);
                SavePendingChanges();
                return newmethodgroup;
            }
        }

        /// <summary>Gets all method groups.</summary>
        /// <returns>All method groups aka List of MGRP_MethodGroups.</returns>
        public List<MGRP_MethodGroups> GetAllMethodGroups()
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            lock (this.syncObject)
            {
                // ToList runs the query while the lock is still held; returning the set itself
                // would defer enumeration until after the lock is released.
                return _dataContext.MGRP_MethodGroups.ToList();
            }
        }

        /// <summary>Deletes the method group.</summary>
        /// <param name="methodgroup">The methodgroup.</param>
        public void DeleteMethodGroup(MGRP_MethodGroups methodgroup)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            lock (this.syncObject)
            {
                try
                {
                    // DeleteObject works on an entity tracked by this context. Only an
                    // UpdateException from the save is passed to Utils.HandleException and
                    // swallowed, so the caller sees no return value for a failed delete; other
                    // exceptions propagate.
                    _dataContext.DeleteObject(methodgroup);
                    SavePendingChanges();
                }
                catch (UpdateException ex)
                {
                    Utils.HandleException(ex);
                }
            }
        }

        /// <summary>Tries the get datesand timesfrom method group nr.</summary>
        /// <param name="group_nr">The group_nr.</param>
        /// <param name="credate">The credate.</param>
        /// <param name="cretime">The cretime.</param>
        /// <param name="moddate">The moddate.</param>
        /// <param name="modtime">The modtime.</param>
        public void TryGetDatesandTimesfromMethodGroupNr(int group_nr, out int? credate, out int? cretime, out int? moddate, out int? modtime)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            lock (this.syncObject)
            {
                // The four outputs are set to null first, so each is assigned even when a query
                // below throws and the catch block runs.
                credate = null; cretime = null; moddate = null; modtime = null;
                try
                {
                    // Four separate queries each read one column of the same row. The query
                    // variable is reused for all four, so the four columns share one type. A group
                    // number with no row gives FirstOrDefault's default for that type.
                    var query = from mgrp in _dataContext.MGRP_MethodGroups where mgrp.MGRP_GroupNr == group_nr select mgrp.MGRP_CreationDate;
                    credate = query.FirstOrDefault();
                    query = from mgrp in _dataContext.MGRP_MethodGroups where mgrp.MGRP_GroupNr == group_nr select mgrp.MGRP_CreationTime;
                    cretime = query.FirstOrDefault();
                    query = from mgrp in _dataContext.MGRP_MethodGroups where mgrp.MGRP_GroupNr == group_nr select mgrp.MGRP_ModificationDate;
                    moddate = query.FirstOrDefault();
                    query = from mgrp in _dataContext.MGRP_MethodGroups where mgrp.MGRP_GroupNr == group_nr select mgrp.MGRP_ModificationTime;
                    modtime = query.FirstOrDefault();
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
        }


        #endregion

        #region METHODHIST

        /// <summary>
        /// Methods the get history number.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <returns>System.Int32.</returns>
        private int MethodGetHistoryNumber(IMethod method)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            lock (this.syncObject)
            {
                // Collects every history number stored for method.Nr; for histories 3, 7 and 12
                // the method returns 12.
                IQueryable<int> query = from history in _dataContext.MHIS_MethodHistory
                                        where history.MHIS_MethodNr == method.Nr
                                        select history.MHIS_MethodHistoryNr;

                // The empty check comes first because Max over an empty sequence of int throws, so
                // a method without any history yields 0 instead. Count and Max are two separate
                // round trips to the store.
                if (query == null || query.Count() == 0)
                {
                    return 0;
                }

                return query.Max();
            }
        }

        /// <summary>
        /// Tries the get method history from historynr.
        /// </summary>
        /// <param name="historynr">The history number.</param>
        /// <returns>ISPCMethodHistory.</returns>
        public ISPCMethodHistory TryGetMethodHistoryFromHistorynr(int historynr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            lock (this.syncObject)
            {
                try
                {
                    // Looks up the row by history number alone. A missing row and a failed query
                    // both end in null, so callers cannot tell the two apart.
                    return _dataContext.MHIS_MethodHistory.Where(mhis => mhis.MHIS_MethodHistoryNr == historynr).FirstOrDefault();
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the method setting.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <returns>IMethod.</returns>
        public IMethod GetMethodSetting(MHIS_MethodHistory method)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            IMethod m = null;
            // No lock is taken here because only the passed entity and _xmlDeserializationSupport
            // are used. A null history or a null MHIS_MethodObject returns null.
            if (method?.MHIS_MethodObject != null)
            {
                // read xml into object
                using (StringReader stream = new StringReader(method.MHIS_MethodObject.ByteArrayToString()))
                {
                    using (XmlReader reader = XmlReader.Create(stream))
                    {
                        m = _xmlDeserializationSupport.ReadMethod(reader);
                        // Nr and Name are overwritten from the history row's columns, so those
                        // columns win over whatever the XML held. Destructive is overwritten only
                        // when its column has a value; otherwise the value read from the XML
                        // stays.
                        m.Nr = method.MHIS_MethodNr;
                        m.Name = method.MHIS_MethodName;
                        if (method.MHIS_Destructive.HasValue)
                        {
                            m.Destructive = method.MHIS_Destructive.Value;
                        }
                    }
                }
            }
            return m;
        }

        /// <summary>
        /// Gets the histories for method number.
        /// </summary>
        /// <param name="methodnr">The method number.</param>
        /// <returns>List&lt;MHIS_MethodHistory&gt;.</returns>
        public List<MHIS_MethodHistory> GetHistoriesForMethodNr(int methodnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            lock (this.syncObject)
            {
                try
                {
                    // Sorted by history number descending, so the newest history comes first. On
                    // an exception null is returned rather than an empty list, so callers must
                    // check for null as well as for no entries.
                    return _dataContext.MHIS_MethodHistory.Where(mhis => mhis.MHIS_MethodNr == methodnr).OrderByDescending(mhis => mhis.MHIS_MethodHistoryNr).ToList();
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
                return null;
            }
        }
        #endregion

        #region METHODGROUPMETHODS

        /// <summary>
        /// Checks the ifMethodinGroup Exists.
        /// </summary>
        /// <param name="methodnr">The method number.</param>
        /// <param name="groupnr">The group number.</param>
        /// <returns>If true, false.</returns>
        public bool CheckifMethodinGroupExists(int methodnr, int groupnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            lock (this.syncObject)
            {
                try
                {
                    // Any matching row means the link exists. An exception is handled and then
                    // falls through to false, the same answer as an absent link.
                    if (_dataContext.MEGR_MethodGroups.Where(megr => megr.MEGR_MethodNr == methodnr && megr.MEGR_GroupNr == groupnr).FirstOrDefault() != null) return true;
                }
                catch(Exception ex)
                {
                    Utils.HandleException(ex);
                }
                return false;
            }
        }

        /// <summary>
        /// Inserts the methodin group.
        /// </summary>
        /// <param name="methodnr">The method number.</param>
        /// <param name="groupnr">The group number.</param>
        /// <returns>MEGR_MethodGroups.</returns>
        public MEGR_MethodGroups InsertMethodinGroup(int methodnr, int groupnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            lock (this.syncObject)
            {
                // The existence check and the insert run under the same lock, so two threads going
                // through this repository cannot both add the same method and group pair. An
                // existing pair returns null and adds nothing.
                if (_dataContext.MEGR_MethodGroups.Where(megr => megr.MEGR_MethodNr == methodnr && megr.MEGR_GroupNr == groupnr).FirstOrDefault() == null)
                {
                    MEGR_MethodGroups newmethodinmethodgroup = new MEGR_MethodGroups();
                    newmethodinmethodgroup.MEGR_MethodNr = methodnr;
                    newmethodinmethodgroup.MEGR_GroupNr = groupnr;
                    _dataContext.AddObject("MEGR_MethodGroups", newmethodinmethodgroup);
                    SavePendingChanges();
                    return newmethodinmethodgroup;
                }
                return null;
            }
        }

        /// <summary>
        /// Deletes the methodin group.
        /// </summary>
        /// <param name="methodnr">The method number.</param>
        /// <param name="groupnr">The group number.</param>
        /// <returns>MEGR_MethodGroups.</returns>
        public MEGR_MethodGroups DeleteMethodinGroup(int methodnr, int groupnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            lock (this.syncObject)
            {
                // Returns the removed entry, or null when the pair was not linked, in which case
                // nothing is saved.
                MEGR_MethodGroups megrentry = _dataContext.MEGR_MethodGroups.Where(megr => megr.MEGR_MethodNr == methodnr && megr.MEGR_GroupNr == groupnr).FirstOrDefault();
                if (megrentry != null)
                {
                    _dataContext.DeleteObject(megrentry);
                    SavePendingChanges();
                }
                return megrentry;
            }
        }
        #endregion

        #region DATABASERESULTS

        /// <summary>Gets the report SQL query from where clause.</summary>
        /// <param name="whereClause">The where clause.</param>
        /// <param name="limitNrRecords">The limit nr records.</param>
        /// <returns>System.String.</returns>
        private string GetReportSQLQueryFromWhereClause(string whereClause, int? limitNrRecords)
        {
            // whereClause is placed right after the sample-number column, so it must be the tail
            // of a condition such as "= 5", "IN (1,2)" or "BETWEEN 10 AND 20"; "= 5" yields "...
            // WHERE View_Query.MRES_SampleNr = 5 ORDER BY ...". Without a limit, every matching
            // view row comes back, sorted by sample and measurement.
            if (!limitNrRecords.HasValue)
            {
                return string.Format("SELECT * FROM View_Query WHERE View_Query.MRES_SampleNr {0} ORDER BY View_Query.MRES_SampleNr, View_Query.MRES_MeasurementNr", whereClause);
            }
            else
            {
                // With a limit, the inner query takes the first n MEAS_Index values from
                // MEAS_Measurements, ordered by highest sample number first, and applies the same
                // clause to MEAS_SampleNr. The outer query returns all view rows for those
                // measurements in ascending order, so a limit of 50 caps measurements, not view
                // rows.
                return string.Format("SELECT * FROM View_Query WHERE MEAS_Index IN (SELECT TOP {0} MEAS_Index FROM MEAS_Measurements WHERE MEAS_Measurements.MEAS_SampleNr {1} ORDER BY MEAS_SampleNr DESC,MEAS_MeasurementNr) ORDER BY View_Query.MRES_SampleNr, View_Query.MRES_MeasurementNr", limitNrRecords.Value, whereClause);
            }
        }

        /// <summary>Gets the records for where clause.</summary>
        /// <param name="whereClause">The where clause.</param>
        /// <param name="limitNrRecords">The limit nr records.</param>
        /// <returns>System.Data.DataRowView[].</returns>
        public DataRowView[] GetRecordsForWhereClause(string whereClause, int? limitNrRecords)
        {
            // A null or empty clause returns null without touching the database, so it cannot
            // produce an unfiltered query.
            if (string.IsNullOrEmpty(whereClause)) return null;
            var query = GetReportSQLQueryFromWhereClause(whereClause, limitNrRecords);
            return GetRecordsForQuery(query);
        }

        /// <summary>Gets the records for query.</summary>
        /// <param name="query">The query.</param>
        /// <param name="parameters">The query parameters.</param>
        /// <returns>System.Data.DataRowView[].</returns>
        private DataRowView[] GetRecordsForQuery(string query, params SqlParameter[] parameters)
        {
            // Connection details come from GetQueryCommandConnectionString. A new connection is
            // opened per call and closed by the using block, separate from the entity context.
            string connString = GetQueryCommandConnectionString();
            try
            {
                int timeout = 0;
                using (SqlConnection connection = new SqlConnection(connString))
                {
                    SqlCommand sqlCommand = new SqlCommand(query, connection);

                    if (sqlCommand != null)
                    {
                        if (parameters != null)
                        {
                            // Only GetRecordsForSensor passes parameters; the other callers put
                            // values straight into the SQL text.
                            sqlCommand.Parameters.AddRange(parameters);
                        }

                        if (connection.State != ConnectionState.Open)
                        {
                            connection.Open();
                        }

                        // The reader is started asynchronously and then polled every 100 ms, so
                        // the calling thread still blocks until the command finishes.
                        IAsyncResult res = sqlCommand.BeginExecuteReader();
                        while (!res.IsCompleted)
                        {
                            timeout++;
                            Thread.Sleep(100);
                        }
                        using (SqlDataReader reader = sqlCommand.EndExecuteReader(res))
                        {
                            using (DataTable table = new DataTable())
                            {
                                // Load reads the whole result into the table. The table's default
                                // view is then copied into an array sized to the row count, so a
                                // query that matches nothing returns an empty array, not null.
                                table.Load(reader);
                                if (table != null)
                                {
                                    DataRowView[] array = new DataRowView[table.Rows.Count];
                                    table.DefaultView.CopyTo(array, 0);
                                    connection.Close();
                                    return array;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, from opening the connection to reading rows, is passed to
                // Utils.HandleException and ends in null, the same value an empty where clause
                // gives.
                Utils.HandleException(ex);
            }
            return null;
        }

        /// <summary>Gets the records for sample number.</summary>
        /// <param name="samplenr">The samplenr.</param>
        /// <returns>System.Data.DataRowView[].</returns>
        public DataRowView[] GetRecordsForSampleNr(int samplenr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            // samplenr is an int, so only its digits are formatted into the SQL text.
            string query = string.Format("SELECT * FROM View_Query WHERE MRES_SampleNr = {0}", samplenr);
            return GetRecordsForQuery(query);
        }

        /// <summary>Gets the records for sensor number.</summary>
        /// <param name="serialnr">The serialnr.</param>
        /// <returns>System.Data.DataRowView[].</returns>
        public DataRowView[] GetRecordsForSensor(string serialnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            // Matches rows without a method number whose serial equals the parameter once trailing
            // blanks are removed, so a stored value padded with spaces still matches.
            string query = "SELECT * FROM View_Query WHERE MHIS_MethodNr IS NULL AND RTRIM(SHIS_SensorSerialNr)=@serialnr";
            // A null serialnr is sent as an empty string, because a parameter whose value is null
            // is treated as not supplied.
            return GetRecordsForQuery(query, new SqlParameter("@serialnr", (object)serialnr ?? string.Empty));
        }

        /// <summary>
        /// Gets the records for sample number measurement number.
        /// </summary>
        /// <param name="samplenr">The samplenr.</param>
        /// <param name="measnr">The measnr.</param>
        /// <returns>DataRowView[].</returns>
        public DataRowView[] GetRecordsForSampleNrMeasurementNr(int samplenr, int measnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            string query = "SELECT * FROM View_Query WHERE MRES_SampleNr = " + samplenr.ToString() + " AND MRES_MeasurementNr = " + measnr.ToString();
            return GetRecordsForQuery(query);
        }

        /// <summary>Gets the records for method number form number.</summary>
        /// <param name="methodnr">The method number.</param>
        /// <param name="formnr">The form number.</param>
        /// <returns>System.Data.DataRowView[].</returns>
        public DataRowView[] GetRecordsForMethodNrFormNr(int methodnr, int? formnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            string query = "";
            // A missing form number is matched with IS NULL, because "= NULL" never matches any
            // row in SQL.
            if (formnr != null)
            {
                query = "SELECT * FROM View_Query WHERE MHIS_MethodNr = " + methodnr.ToString() + " AND FORM_FormNr = " + formnr.ToString();
            }
            else
            {
                query = "SELECT * FROM View_Query WHERE MHIS_MethodNr = " + methodnr.ToString() + " AND FORM_FormNr IS NULL";
            }
            return GetRecordsForQuery(query);
        }

        /// <summary>Gets all query records.</summary>
        /// <param name="query">The query.</param>
        /// <returns>Array of DataRowView.</returns>
        public DataRowView[] GetAllRecordsForQuery(string query)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            // The caller's SQL text is run exactly as given, without the View_Query wrapping the
            // other record methods add.
            return GetRecordsForQuery(query);
        }

        #endregion

        #region DATABASEQUERIES

        /// <summary>
        /// Copies the query.
        /// </summary>
        /// <param name="org_query">The org_query.</param>
        /// <returns>QUER_Queries.</returns>
        public QUER_Queries CopyQuery(QUER_Queries org_query)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            // A copy gets the old name plus "-copy", so "Shift report" becomes "Shift
            // report-copy". It takes over only the QUER_Query bytes, not the unit settings.
            QUER_Queries newquery = new QUER_Queries() { QUER_QueryName = org_query.QUER_QueryName + "-copy", QUER_Query = org_query.QUER_Query };
            lock (this.syncObject)
            {
                _dataContext.AddObject("QUER_Queries", newquery);
                SavePendingChanges();
            }
            return newquery;
        }

        public QUER_Queries GetNoneQuery()
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            // Builds a placeholder named by Resources.DatabaseNone without adding it to the
            // context, so it is never saved and needs no lock.
            return new QUER_Queries() { QUER_QueryName = Resources.DatabaseNone };
        }
        /// <summary>
        /// Inserts the query.
        /// </summary>
        /// <returns>QUER_Queries.</returns>
        public QUER_Queries InsertQuery()
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            // A new query starts with an empty name and is saved at once, so it gets its row
            // before the caller edits it.
            QUER_Queries newquery = new QUER_Queries() { QUER_QueryName = "" };
            lock (this.syncObject)
            {
                _dataContext.AddObject("QUER_Queries", newquery);
                SavePendingChanges();
            }
            return newquery;
        }

        /// <summary>
        /// Tries the get querybynr.
        /// </summary>
        /// <param name="querynr">The query number.</param>
        /// <returns>QUER_Queries.</returns>
        public QUER_Queries TryGetQuerybyNr(int querynr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            lock (this.syncObject)
            {
                return _dataContext.QUER_Queries.Where(quer => quer.QUER_QueryNr == querynr).FirstOrDefault();
            }
        }

        /// <summary>
        /// Gets the SPC queries.
        /// </summary>
        /// <returns>List&lt;ISPCQuery&gt;.</returns>
        public IList<ISPCQuery> GetAllSPCQueries()
        {
            // Wraps the entity list in a new list typed by the interface; the elements are the
            // same QUER_Queries objects.
            return GetAllQueries().ToList<ISPCQuery>();
        }

        /// <summary>
        /// Inserts the SPC query.
        /// </summary>
        /// <returns>ISPCQuery.</returns>
        public ISPCQuery InsertSPCQuery()
        {
            // The interface method forwards to InsertQuery, so the returned object is a saved
            // QUER_Queries.
            return InsertQuery();
        }

        /// <summary>
        /// Deletes the SPC query.
        /// </summary>
        /// <param name="spcquery">The SPC query.</param>
        public void DeleteSPCQuery(ISPCQuery spcquery)
        {
            // The interface method forwards to DeleteQuery with the object cast to the entity
            // type.
            DeleteQuery(spcquery as QUER_Queries);
        }

        /// <summary>Gets all queries.</summary>
        /// <returns>All queries aka List of QUER_Queries.</returns>
        public List<QUER_Queries> GetAllQueries()
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            lock (this.syncObject)
            {
                return _dataContext.QUER_Queries.ToList();
            }
        }

        /// <summary>
        /// Deletes the query.
        /// </summary>
        /// <param name="query">The query.</param>
        public void DeleteQuery(QUER_Queries query)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            try
            {
                // The lock sits inside the try, so an UpdateException is handled after the lock
                // has been released; like DeleteMethodGroup, only that exception type is
                // swallowed.
                lock (this.syncObject)
                {
                    _dataContext.DeleteObject(query);
                    SavePendingChanges();
                }
            }
            catch (UpdateException ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Saves the query data grid filter settings.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="filtersettings">The filtersettings.</param>
        /// <returns>QUER_Queries.</returns>
        public QUER_Queries SaveQueryDataGridFilterSettings(QUER_Queries query, DataGridFilterSettings filtersettings)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            lock (this.syncObject)
            {
                // The filter settings are written as XML with type information under the element
                // name "DataGridFilterSettings" and stored as bytes in QUER_Query, replacing what
                // it held before; LoadQueryDataGridFilterSettings reads this format back.
                query.QUER_Query = XmlUtils.XmlWriteWithTypeInfo("DataGridFilterSettings", filtersettings).StringToByteArray();
                SavePendingChanges();
                return query;
            }
        }

        /// <summary>
        /// Loads the query data grid filter settings.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns>DataGridFilterSettings.</returns>
        public DataGridFilterSettings LoadQueryDataGridFilterSettings(QUER_Queries query)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            // A query without stored filter bytes returns null.
            if (query.QUER_Query != null)
            {
                var resulttext = query.QUER_Query.ByteArrayToString();
                if (resulttext != null || resulttext != "")
                {
                    using (StringReader stream = new StringReader(resulttext))
                    {

                        using (XmlReader reader = XmlReader.Create(stream))
                        {

                            DataGridFilterSettings filtersettings = new DataGridFilterSettings();
                            // A fresh settings object is filled by its own ReadXml from the stored
                            // text, so the loaded settings share nothing with any earlier
                            // instance.
                            filtersettings.ReadXml(reader);
                            var filterkeys = filtersettings.filterkeys;
                            return filtersettings;

                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Saves the unit settings.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="unitsettings">The unitsettings.</param>
        /// <returns>QUER_Queries.</returns>
        public QUER_Queries SaveUnitSettings(QUER_Queries query, UnitSettings unitsettings)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            lock (this.syncObject)
            {
                // Auto ranging is switched off before the settings are serialized, and
                // LoadUnitSettings switches it off again after reading, so both storing and
                // loading give settings with auto ranging off.
                unitsettings.DisableAutoRanging();
                // Stored under the element name "UnitSettings" in QUER_UnitSettings, separate from
                // the filter bytes in QUER_Query.
                query.QUER_UnitSettings = XmlUtils.XmlWriteWithTypeInfo("UnitSettings", unitsettings).StringToByteArray();
                SavePendingChanges();
                return query;
            }
        }

        /// <summary>
        /// Loads the unit settings.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns>UnitSettings.</returns>
        public UnitSettings LoadUnitSettings(QUER_Queries query)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            // A query without stored unit settings returns null.
            if (query.QUER_UnitSettings != null)
            {
                var resulttext = query.QUER_UnitSettings.ByteArrayToString();
                if (resulttext != null || resulttext != "")
                {
                    using (StringReader stream = new StringReader(resulttext))
                    {

                        using (XmlReader reader = XmlReader.Create(stream))
                        {

                            UnitSettings unitsettings = new UnitSettings();
                            unitsettings.ReadXml(reader);
                            unitsettings.DisableAutoRanging();
                            return unitsettings;

                        }
                    }
                }
            }
            return null;
        }
        #endregion

        #region RESULTCODES

        /// <summary>
        /// Gets the first resultcode from group.
        /// </summary>
        /// <param name="groupnr">The group number.</param>
        /// <returns>RCOD_Resultcodes.</returns>
        public RCOD_Resultcodes GetFirstResultcodeFromGroup(int groupnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            lock (this.syncObject)
            {
                // Picks the code with the lowest RCOD_ResultcodeNr in the group, so codes 14, 9
                // and 21 give 9. An empty group gives null.
                return _dataContext.RCOD_Resultcodes.Where(rcode => rcode.RCOD_ResultcodeGroupNr == groupnr).OrderBy(rcode => rcode.RCOD_ResultcodeNr).FirstOrDefault();
            }
        }

        /// <summary>
        /// Gets the first SPC result code from group.
        /// </summary>
        /// <param name="groupnr">The group number.</param>
        /// <returns>ISPCResultcode.</returns>
        public ISPCResultcode GetFirstSPCResultCodeFromGroup(int groupnr)
        {
            // The interface method forwards to the entity lookup; the result is an
            // RCOD_Resultcodes or null.
            return GetFirstResultcodeFromGroup(groupnr);
        }

        /// <summary>
        /// Gets the resultcode by group nr andkey nr.
        /// </summary>
        /// <param name="groupnr">The group number.</param>
        /// <param name="keynr">The key nr.</param>
        /// <returns>RCOD_Resultcodes.</returns>
        public RCOD_Resultcodes GetResultcodeByGroupNrandKeyNr(int groupnr, byte keynr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction());
            lock (this.syncObject)
            {
                // Matches on group and key index with no ordering, so if several rows share both
                // values, the query does not fix which one comes back. No match gives null.
                return _dataContext.RCOD_Resultcodes.Where(rcode => rcode.RCOD_ResultcodeGroupNr == groupnr && rcode.RCOD_KeyIndex == keynr).FirstOrDefault();
            }
        }


        #endregion
    }
}
