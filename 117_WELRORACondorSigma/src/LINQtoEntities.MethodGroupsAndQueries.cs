/*
 * Manages method groups, method history records, method-to-group links, method-sensor pairs and
 * stored report queries through an Entity Framework ObjectContext, and reads raw rows from
 * View_Query with SQL commands. Each member that touches the context does so inside the shared
 * syncObject lock. Writes go through AddObject or DeleteObject and then SavePendingChanges. Raw
 * SQL reads go through GetRecordsForQuery, which opens its own SqlConnection and returns rows as a
 * DataRowView array. Many members pass exceptions to Utils.HandleException and then return null,
 * so callers must treat null as either "not found" or "failed".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Core.Objects;
using System.Data.SqlClient;
using System.Linq;
using System.Xml;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    internal partial class LINQtoEntities : ITesterRepository, System.IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
        #region Method Group
        /// <summary>
        /// Returns the first group with the given number, or null when no group matches.
        /// </summary>
        public MGRP_MethodGroups GetMethodGroup(int groupnr)
        {
            #region Logging
            if (tsDatabaseActivity.TraceVerbose)
                this.LogSend(Utils45.GetNameOfCallingFunction());
            #endregion

            lock (syncObject)
            {
                return database.MGRP_MethodGroups.Where(mgrp => mgrp.MGRP_GroupNr == groupnr).FirstOrDefault();
            }
        }

        /// <summary>
        /// Finds the highest group number in use, or 0 when the table is empty, so the first group
        /// created gets the name "Group 1". The count check comes first because Max over an empty
        /// set of non-nullable ints throws InvalidOperationException. The count and the maximum are
        /// sent as two separate database round trips.
        /// </summary>
        private int GetMaximumMethodGroupNr()
        {
            #region Logging
            if (tsDatabaseActivity.TraceVerbose)
                this.LogSend(Utils45.GetNameOfCallingFunction());
            #endregion

            lock (syncObject)
            {
                IQueryable<int> q1 = database.MGRP_MethodGroups.Select(mgrp => mgrp.MGRP_GroupNr);
                // Example: with groups numbered 3 and 7, Count is 2 and Max returns 7, so
                // InsertorCopyMethodGroup names the next new group "Group 8".
                if (q1.Count() > 0)
                    return q1.Max();
                else
                    return 0;
            }
        }

        /// <summary>
        /// Builds a placeholder with number 0 that stands for "all method groups". It is not added
        /// to the context here, so it is never saved by this method.
        /// </summary>
        public MGRP_MethodGroups GetNoneMethodGroup()
        {
            return new MGRP_MethodGroups { MGRP_GroupNr = 0, MGRP_GroupName = "<all method groups>" };
        }

        /// <summary>
        /// A group number of 0 means "create": the passed object itself is renamed and added. Any
        /// other number means "copy": a fresh object is added, and only its name is set, to the
        /// source name plus " copy". The result is saved immediately. Exceptions from the save are
        /// not caught here.
        /// </summary>
        public MGRP_MethodGroups InsertorCopyMethodGroup(MGRP_MethodGroups sel_group)
        {
            #region Logging
            if (tsDatabaseActivity.TraceVerbose)
                this.LogSend(Utils45.GetNameOfCallingFunction());
            #endregion

            lock (syncObject)
            {
                MGRP_MethodGroups group = new MGRP_MethodGroups();
                if (sel_group.MGRP_GroupNr == 0)
                {
                    // Create a new group
                    group = sel_group;
                    // Example: if the highest existing number is 4, the new group is named "Group
                    // 5". The name comes from the maximum number, not from any existing names.
                    group.MGRP_GroupName = "Group " + (GetMaximumMethodGroupNr() + 1);
                }
                else
                {
                    // create a copy of the group
                    group.MGRP_GroupName = sel_group.MGRP_GroupName + " copy";
                }
                // The string must match the entity set name in the context. Without it, AddObject
                // cannot place the object.
                database.AddObject("MGRP_MethodGroups", group);
                SavePendingChanges();

                return group;
            }
        }

        public List<MGRP_MethodGroups> GetAllMethodGroups()
        {
            #region Logging
            if (tsDatabaseActivity.TraceVerbose)
                this.LogSend(Utils45.GetNameOfCallingFunction());
            #endregion

            lock (syncObject)
            {
                return database.MGRP_MethodGroups.ToList();
            }
        }

        /// <summary>
        /// Only an UpdateException raised by the delete or the save goes to HandleException. Any
        /// other exception reaches the caller.
        /// </summary>
        public void DeleteMethodGroup(MGRP_MethodGroups methodgroup)
        {
            #region Logging
            if (tsDatabaseActivity.TraceVerbose)
                this.LogSend(Utils45.GetNameOfCallingFunction());
            #endregion

            lock (syncObject)
            {
                try
                {
                    database.DeleteObject(methodgroup);
                    SavePendingChanges();
                }
                catch (UpdateException e)
                {
                    Utils.HandleException(e);
                }
            }
        }

        /// <summary>
        /// Reads the four date and time columns of one group with four separate queries. Each
        /// FirstOrDefault yields null when no group has that number or when the column itself is
        /// null.
        /// </summary>
        public void TryGetDatesandTimesfromMethodGroupNr(int group_nr, out int? credate, out int? cretime, out int? moddate, out int? modtime)
        {
            #region Logging
            if (tsDatabaseActivity.TraceVerbose)
                this.LogSend(Utils45.GetNameOfCallingFunction());
            #endregion

            lock (syncObject)
            {
                // The out parameters must be assigned before the method can return. Setting them
                // to null before the try also covers the catch path. If, say, the third query
                // throws, credate and cretime keep the values already read, and moddate and
                // modtime stay null.
                credate = null;
                cretime = null;
                moddate = null;
                modtime = null;

                try
                {
                    IQueryable<int?> q1 = database.MGRP_MethodGroups.Where(mgrp => mgrp.MGRP_GroupNr == group_nr).Select(mgrp => mgrp.MGRP_CreationDate);
                    credate = q1.FirstOrDefault();

                    IQueryable<int?> q2 = database.MGRP_MethodGroups.Where(mgrp => mgrp.MGRP_GroupNr == group_nr).Select(mgrp => mgrp.MGRP_CreationTime);
                    cretime = q2.FirstOrDefault();

                    IQueryable<int?> q3 = database.MGRP_MethodGroups.Where(mgrp => mgrp.MGRP_GroupNr == group_nr).Select(mgrp => mgrp.MGRP_ModificationDate);
                    moddate = q3.FirstOrDefault();

                    IQueryable<int?> q4 = database.MGRP_MethodGroups.Where(mgrp => mgrp.MGRP_GroupNr == group_nr).Select(mgrp => mgrp.MGRP_ModificationTime);
                    modtime = q4.FirstOrDefault();
                }
                catch (Exception e)
                {
                    Utils.HandleException(e);
                }
            }
        }
        #endregion

        #region MethodHistory
        /// <summary>
        /// Returns the highest history number recorded for method.Nr, or null when the method has
        /// no history rows. Count is checked first for the same empty-set reason as in
        /// GetMaximumMethodGroupNr. The method argument must not be null, because its Nr is read
        /// inside the query.
        /// </summary>
        private int? MethodGetHistoryNumber(IMethod method)
        {
            #region Logging
            if (tsDatabaseActivity.TraceVerbose)
                this.LogSend(Utils45.GetNameOfCallingFunction());
            #endregion

            lock (syncObject)
            {
                IQueryable<int> q1 = database.MHIS_MethodHistory.Where(history => history.MHIS_MethodNr == method.Nr).Select(history => history.MHIS_MethodHistoryNr);
                if (q1.Count() > 0)
                    return q1.Max();
                else
                    return null;
            }
        }

        /// <summary>
        /// Returns null both when no history row has this number and when the query throws.
        /// </summary>
        public MHIS_MethodHistory TryGetMethodHistoryFromHistorynr(int historynr)
        {
            #region Logging
            if (tsDatabaseActivity.TraceVerbose)
                this.LogSend(Utils45.GetNameOfCallingFunction());
            #endregion

            lock (syncObject)
            {
                try
                {
                    return database.MHIS_MethodHistory.Where(mhis => mhis.MHIS_MethodHistoryNr == historynr).FirstOrDefault();
                }
                catch (Exception e)
                {
                    Utils.HandleException(e);
                }

                return null;
            }
        }

        /// <summary>
        /// Rebuilds an IMethod from the XML bytes stored in the history row. The path runs bytes →
        /// string (ByteArrayToString) → XmlReader → xmlDeserializationSupport.ReadMethod. It
        /// returns null when the row has no stored object. It reads only the passed entity, so it
        /// takes no lock.
        /// </summary>
        public IMethod GetMethodSetting(MHIS_MethodHistory method)
        {
            #region Logging
            if (tsDatabaseActivity.TraceVerbose)
                this.LogSend(Utils45.GetNameOfCallingFunction());
            #endregion

            if (method.MHIS_MethodObject != null)
            {
                using (System.IO.StringReader stringreader = new System.IO.StringReader(method.MHIS_MethodObject.ByteArrayToString()))
                using (System.Xml.XmlReader xmlreader = System.Xml.XmlReader.Create(stringreader))
                {
                    IMethod sigmamethod = xmlDeserializationSupport.ReadMethod(xmlreader);
                    // Nr and Name are taken from the row's columns and overwrite whatever the XML
                    // carried.
                    sigmamethod.Nr = method.MHIS_MethodNr;
                    sigmamethod.Name = method.MHIS_MethodName;

                    // Destructive is overwritten only when the column holds a value. When the
                    // column is null, the deserialized value stays.
                    if (method.MHIS_Destructive.HasValue)
                    {
                        sigmamethod.Destructive = method.MHIS_Destructive.Value;
                    }

                    return sigmamethod;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns history rows newest number first. For example, numbers 5, 12 and 9 come back as
        /// 12, 9, 5. The result is an empty list when the method has no history, and null when the
        /// query throws.
        /// </summary>
        public List<MHIS_MethodHistory> GetHistoriesForMethodNr(int methodnr)
        {
            #region Logging
            if (tsDatabaseActivity.TraceVerbose)
                this.LogSend(Utils45.GetNameOfCallingFunction());
            #endregion

            lock (syncObject)
            {
                try
                {
                    return database.MHIS_MethodHistory.Where(mhis => mhis.MHIS_MethodNr == methodnr).OrderByDescending(mhis => mhis.MHIS_MethodHistoryNr).ToList();
                }
                catch (Exception e)
                {
                    Utils.HandleException(e);
                }

                return null;
            }
        }
        #endregion

        #region Methods in groups
        /// <summary>
        /// Returns true only when a link row exists for the pair. It returns false both when no row
        /// exists and when the query fails.
        /// </summary>
        public bool CheckifMethodinGroupExists(int methodnr, int groupnr)
        {
            #region Logging
            if (tsDatabaseActivity.TraceVerbose)
                this.LogSend(Utils45.GetNameOfCallingFunction());
            #endregion

            lock (syncObject)
            {
                try
                {
                    MEGR_MethodGroups q1 = database.MEGR_MethodGroups.Where(megr => megr.MEGR_MethodNr == methodnr && megr.MEGR_GroupNr == groupnr).FirstOrDefault();
                    if (q1 != null)
                        return true;
                }
                catch (Exception e)
                {
                    Utils.HandleException(e);
                }

                return false;
            }
        }

        /// <summary>
        /// Adds a link only when the pair is not already stored, so no duplicate pairs are created
        /// here. A null result means the pair already existed. Exceptions from the save are not
        /// caught here.
        /// </summary>
        public MEGR_MethodGroups InsertMethodinGroup(int methodnr, int groupnr)
        {
            #region Logging
            if (tsDatabaseActivity.TraceVerbose)
                this.LogSend(Utils45.GetNameOfCallingFunction());
            #endregion

            lock (syncObject)
            {
                MEGR_MethodGroups q1 = database.MEGR_MethodGroups.Where(megr => megr.MEGR_MethodNr == methodnr && megr.MEGR_GroupNr == groupnr).FirstOrDefault();
                if (q1 == null)
                {
                    MEGR_MethodGroups megr = new MEGR_MethodGroups();

                    megr.MEGR_MethodNr = methodnr;
                    megr.MEGR_GroupNr = groupnr;

                    database.AddObject("MEGR_MethodGroups", megr);
                    SavePendingChanges();
                    return megr;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Deletes the link for the pair if there is one, and returns the deleted entity. It
        /// returns null when there was nothing to delete.
        /// </summary>
        public MEGR_MethodGroups DeleteMethodinGroup(int methodnr, int groupnr)
        {
            #region Logging
            if (tsDatabaseActivity.TraceVerbose)
                this.LogSend(Utils45.GetNameOfCallingFunction());
            #endregion

            lock (syncObject)
            {
                MEGR_MethodGroups megr = database.MEGR_MethodGroups.Where(megro => megro.MEGR_MethodNr == methodnr && megro.MEGR_GroupNr == groupnr).FirstOrDefault();
                if (megr != null)
                {
                    database.DeleteObject(megr);
                    SavePendingChanges();
                }

                return megr;
            }
        }

        public List<MEGR_MethodGroups> GetMethodsinGroups()
        {
            #region Logging
            if (tsDatabaseActivity.TraceVerbose)
                this.LogSend(Utils45.GetNameOfCallingFunction());
            #endregion

            lock (syncObject)
            {
                return database.MEGR_MethodGroups.ToList();
            }
        }
        #endregion

        #region Method Sensor
        /// <summary>
        /// Returns true when no MSEN row exists for the serial and method pair, and false when one
        /// does.
        /// </summary>
        public bool CheckSensorSerialMethodNr(string sensorSerial, int methodNr)
        {
            #region Logging
            if (tsDatabaseActivity.TraceVerbose)
                this.LogSend(Utils45.GetNameOfCallingFunction());
            #endregion

            lock (syncObject)
            {
                Boolean ok = true;
                // StoreWins overwrites the values of MSEN entities already tracked by the context
                // with the current database values before the lookup runs.
                database.Refresh(RefreshMode.StoreWins, database.MSEN_MethodNotInSensor);
                MSEN_MethodNotInSensor q1 = database.MSEN_MethodNotInSensor.Where(msen => (msen.MSEN_SensorSerialNr == sensorSerial) && (msen.MSEN_MethodNr == methodNr)).FirstOrDefault();
                if (q1 != null)
                {
                    // The row is needed only for the existence test, so it is detached and the
                    // long-lived context stops tracking it.
                    database.Detach(q1);
                    ok = false;
                }
                return ok;
            }
        }

        public void AddMethodSensor(string sensorSerial, int methodNr)
        {
            #region Logging
            if (tsDatabaseActivity.TraceVerbose)
                this.LogSend(Utils45.GetNameOfCallingFunction());
            #endregion

            // A row is inserted only when CheckSensorSerialMethodNr finds none, which keeps the
            // pair from being stored twice.
            if (CheckSensorSerialMethodNr(sensorSerial, methodNr))
            {
                lock (syncObject)
                {
                    MSEN_MethodNotInSensor msen = new MSEN_MethodNotInSensor();
                    msen.MSEN_SensorSerialNr = sensorSerial;
                    msen.MSEN_MethodNr = methodNr;
                    database.AddObject("MSEN_MethodNotInSensor", msen);
                    try
                    {
                        SavePendingChanges();
                        // After a successful save the new row is detached, so the context stops
                        // tracking it, as in CheckSensorSerialMethodNr.
                        database.Detach(msen);
                    }
                    catch (Exception e)
                    {
                        Utils.HandleException(e);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the first MSEN row matching the pair. Nothing happens when there is no match.
        /// Save errors go to HandleException.
        /// </summary>
        public void DelMethodSensor(string sensorSerial, int methodNr)
        {
            #region Logging
            if (tsDatabaseActivity.TraceVerbose)
                this.LogSend(Utils45.GetNameOfCallingFunction());
            #endregion

            lock (syncObject)
            {
                IQueryable<MSEN_MethodNotInSensor> q1 = database.MSEN_MethodNotInSensor.Where(msen => (msen.MSEN_SensorSerialNr == sensorSerial) && (msen.MSEN_MethodNr == methodNr));
                if (q1.Count() > 0)
                {
                    MSEN_MethodNotInSensor msen = q1.FirstOrDefault();
                    if (msen != null)
                    {
                        database.DeleteObject(msen);
                        try
                        {
                            SavePendingChanges();
                        }
                        catch (Exception e)
                        {
                            Utils.HandleException(e);
                        }
                    }
                }
            }
        }
        #endregion

        #region Query
        /// <summary>
        /// Builds the report SQL. whereClause is appended directly after the sample number column,
        /// so it must begin with an operator, such as "= 5", "IN (1,2)" or "BETWEEN 1 AND 9".
        /// Without a limit, every view row for the matching samples is returned. With a limit, the
        /// subquery first picks the TOP N measurement indexes by descending sample number, and the
        /// outer query returns their view rows sorted ascending. Example: limit 10 with "&gt; 100"
        /// selects the ten measurements with the highest sample numbers above 100.
        /// </summary>
        private string GetReportSQLQueryFromWhereClause(string whereClause, int? limitNrRecords)
        {
            if (limitNrRecords == null)
                return string.Format("SELECT * FROM View_Query WHERE View_Query.MRES_SampleNr {0} ORDER BY View_Query.MRES_SampleNr, View_Query.MRES_MeasurementNr", whereClause);
            else
                return string.Format("SELECT * FROM View_Query WHERE MEAS_Index IN (SELECT TOP {0} MEAS_Index FROM MEAS_Measurements WHERE MEAS_Measurements.MEAS_SampleNr {1} ORDER BY MEAS_SampleNr DESC,MEAS_MeasurementNr) ORDER BY View_Query.MRES_SampleNr, View_Query.MRES_MeasurementNr", limitNrRecords.Value, whereClause);
        }

        public DataRowView[] GetRecordsForWhereClause(string whereClause, int? limitNrRecords)
        {
            // A null or empty clause returns null without touching the database.
            if (String.IsNullOrEmpty(whereClause))
                return null;
            else
            {
                string query = GetReportSQLQueryFromWhereClause(whereClause, limitNrRecords);
                return GetRecordsForQuery(query);
            }
        }

        /// <summary>
        /// Runs any SQL text on a fresh connection built from GetQueryCommandConnectionString. It
        /// starts the reader asynchronously and then polls every 100 ms, so the calling thread is
        /// blocked until the command completes. It loads the rows into a DataTable and returns them
        /// as DataRowView objects. An empty result gives a zero-length array. Any exception goes to
        /// HandleException, and the method then returns null.
        /// </summary>
        DataRowView[] GetRecordsForQuery(string query, params SqlParameter[] parameters)
        {
            string connstring = GetQueryCommandConnectionString();
            try
            {
                int i = 0;
                DataRowView[] result = null;
                using (SqlConnection conn = new SqlConnection(connstring))
                {
                    SqlCommand cmd = new SqlCommand(query, conn);
                    if (cmd != null)
                    {
                        // When no parameters are passed, the params array is empty rather than
                        // null. It is null only if a caller passes null explicitly.
                        if (parameters != null)
                            cmd.Parameters.AddRange(parameters);

                        if (conn.State != ConnectionState.Open)
                        {
                            conn.Open();
                        }
                        
                        IAsyncResult asyncresult = cmd.BeginExecuteReader();
                        while (!asyncresult.IsCompleted)
                        {
                            i++;
                            System.Threading.Thread.Sleep(100);
                        }
                        using (SqlDataReader reader = cmd.EndExecuteReader(asyncresult))
                        {
                            DataTable datatable = new DataTable();
                            datatable.Load(reader);
                            if (datatable != null)
                            {
                                result = new DataRowView[datatable.Rows.Count];
                                // The default view has no sort or filter, so the array keeps the
                                // order set by the SQL ORDER BY. For example, 3 rows give an array
                                // of length 3.
                                datatable.DefaultView.CopyTo(result, 0);
                            }
                            conn.Close();
                            return result;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }

            return null;
        }

        public DataRowView[] GetRecordsForSampleNr(int samplenr)
        {
            #region Logging
            if (tsDatabaseActivity.TraceVerbose)
                this.LogSend(Utils45.GetNameOfCallingFunction());
            #endregion

            // samplenr is an int, so it is formatted into the SQL text as digits.
            string query = String.Format("SELECT * FROM View_Query WHERE MRES_SampleNr = {0}", samplenr);
            return GetRecordsForQuery(query);
        }

        public DataRowView[] GetRecordsForSensor(string serialnr)
        {
            #region Logging
            if (tsDatabaseActivity.TraceVerbose)
                this.LogSend(Utils45.GetNameOfCallingFunction());
            #endregion

            string query = "SELECT * FROM View_Query WHERE MHIS_MethodNr IS NULL AND RTRIM(SHIS_SensorSerialNr)=@serialnr";
            // RTRIM on the stored serial lets a column value with trailing spaces still match. A
            // null serial is sent as an empty string, so the parameter always carries a value.
            // MHIS_MethodNr IS NULL limits the result to rows without a method history.
            return GetRecordsForQuery(query, new SqlParameter("@serialnr", serialnr ?? string.Empty));
        }

        public DataRowView[] GetRecordsForSampleNrMeasurementNr(int samplenr, int measnr)
        {
            #region Logging
            if (tsDatabaseActivity.TraceVerbose)
                this.LogSend(Utils45.GetNameOfCallingFunction());
            #endregion

            string query = "SELECT * FROM View_Query WHERE MRES_SampleNr = " + samplenr + " AND MRES_MeasurementNr = " + measnr;
            return GetRecordsForQuery(query);
        }

        public DataRowView[] GetRecordsForMethodNrFormNr(int methodnr, int? formnr)
        {
            #region Logging
            if (tsDatabaseActivity.TraceVerbose)
                this.LogSend(Utils45.GetNameOfCallingFunction());
            #endregion

            string query = "";
            // When formnr has no value, the query tests FORM_FormNr IS NULL, because "= NULL"
            // matches no row in SQL.
            if (formnr.HasValue)
                query = "SELECT * FROM View_Query WHERE MHIS_MethodNr = " + methodnr + " AND FORM_FormNr = " + formnr;
            else
                query = "SELECT * FROM View_Query WHERE MHIS_MethodNr = " + methodnr + " AND FORM_FormNr IS NULL";
            return GetRecordsForQuery(query);
        }

        public DataRowView[] GetAllRecordsForQuery(string query)
        {
            #region Logging
            if (tsDatabaseActivity.TraceVerbose)
                this.LogSend(Utils45.GetNameOfCallingFunction());
            #endregion

            #region Logging
            if (tsDatabaseActivity.TraceVerbose)
                this.LogSend(Utils45.GetNameOfCallingFunction());
            #endregion

            // The query text is passed through unchanged, with no WHERE or limit added.
            return GetRecordsForQuery(query);
        }

        #region Stored SQL Queries
        /// <summary>
        /// Adds and saves a new stored query with the source name plus "-copy" and the same query
        /// bytes. The source entity is not changed.
        /// </summary>
        public QUER_Queries CopyQuery(QUER_Queries org_query)
        {
            #region Logging
            if (tsDatabaseActivity.TraceVerbose)
                this.LogSend(Utils45.GetNameOfCallingFunction());
            #endregion

            lock (syncObject)
            {
                QUER_Queries query = new QUER_Queries();
                query.QUER_QueryName = org_query.QUER_QueryName + "-copy";
                query.QUER_Query = org_query.QUER_Query;

                database.AddObject("QUER_Queries", query);
                SavePendingChanges();

                return query;
            }
        }

        /// <summary>
        /// Builds a placeholder named from Resources.DatabaseNone. It is not added to the context
        /// here.
        /// </summary>
        public QUER_Queries GetNoneQuery()
        {
            #region Logging
            if (tsDatabaseActivity.TraceVerbose)
                this.LogSend(Utils45.GetNameOfCallingFunction());
            #endregion

            return new QUER_Queries { QUER_QueryName = Resources.DatabaseNone };
        }

        /// <summary>
        /// Saves an empty-named query at once, so the caller receives a row already stored in the
        /// database.
        /// </summary>
        public QUER_Queries InsertQuery()
        {
            #region Logging
            if (tsDatabaseActivity.TraceVerbose)
                this.LogSend(Utils45.GetNameOfCallingFunction());
            #endregion

            lock (syncObject)
            {
                QUER_Queries query = new QUER_Queries();
                query.QUER_QueryName = "";
                database.AddObject("QUER_Queries", query);
                SavePendingChanges();

                return query;
            }
        }

        /// <summary>
        /// Returns null when no stored query has this number.
        /// </summary>
        public QUER_Queries TryGetQuerybyNr(int querynr)
        {
            #region Logging
            if (tsDatabaseActivity.TraceVerbose)
                this.LogSend(Utils45.GetNameOfCallingFunction());
            #endregion

            lock (syncObject)
            {
                return database.QUER_Queries.Where(quer => quer.QUER_QueryNr == querynr).FirstOrDefault();
            }
        }

        public List<QUER_Queries> GetAllQueries()
        {
            #region Logging
            if (tsDatabaseActivity.TraceVerbose)
                this.LogSend(Utils45.GetNameOfCallingFunction());
            #endregion

            lock (syncObject)
            {
                return database.QUER_Queries.ToList();
            }
        }

        /// <summary>
        /// The lock sits inside the try. Only an UpdateException is handed to HandleException, and
        /// other exceptions reach the caller.
        /// </summary>
        public void DeleteQuery(QUER_Queries query)
        {
            #region Logging
            if (tsDatabaseActivity.TraceVerbose)
                this.LogSend(Utils45.GetNameOfCallingFunction());
            #endregion

            try
            {
                lock (syncObject)
                {
                    database.DeleteObject(query);
                    SavePendingChanges();
                }
            }
            catch (UpdateException e)
            {
                Utils.HandleException(e);
            }
        }

        /// <summary>
        /// Serializes the filter settings to XML with type information under the root name
        /// "DataGridFilterSettings". It stores the result as bytes in QUER_Query, replacing the
        /// previous content. The change is saved only if the entity is tracked by this context. The
        /// same instance is returned.
        /// </summary>
        public QUER_Queries SaveQueryDataGridFilterSettings(QUER_Queries query, DataGridFilterSettings filtersettings)
        {
            #region Logging
            if (tsDatabaseActivity.TraceVerbose)
                this.LogSend(Utils45.GetNameOfCallingFunction());
            #endregion

            lock (syncObject)
            {
                query.QUER_Query = XmlUtils.XmlWriteWithTypeInfo("DataGridFilterSettings", filtersettings).StringToByteArray();
                SavePendingChanges();

                return query;
            }
        }
        #endregion
        #endregion
    }
}
