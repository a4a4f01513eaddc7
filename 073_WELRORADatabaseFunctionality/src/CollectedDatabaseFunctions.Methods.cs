/*
 * Reads and writes method groups, method histories, result codes and result code groups through
 * the shared _dataContext object context, and builds report rows with raw SQL against View_Query.
 * Entity methods take the syncObject lock before they touch _dataContext. Writers commit right
 * after AddObject or DeleteObject, so each insert or delete reaches the store before the method
 * returns. Report methods build a SQL string and hand it to GetRecordsForQuery, which runs it on
 * its own SqlConnection and returns one DataRowView per row. Method settings and unit settings are
 * kept as XML stored in byte columns.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;

using Utils45 = WELRORA.UtilsManaged45.Utils45;

namespace WELRORA.DatabaseFunctionality
{
	public partial class CollectedDatabaseFunctions
    {
        public void TryGetDatesandTimesfromMethodGroupNr(int group_nr, out int? credate, out int? cretime, out int? moddate, out int? modtime)
        {
            // The caller's name is logged only when tsDatabaseActivity exists and TraceVerbose is
            // true. A null tsDatabaseActivity makes the null-conditional yield null, which is not
            // equal to true, so nothing is logged.
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            // syncObject serializes access to _dataContext across threads, and every entity query
            // in this class runs inside it.
            lock (syncObject)
            {
                // The out values are reset before the try block so they have a defined value even
                // when a query throws.
                credate = null;
                cretime = null;
                moddate = null;
                modtime = null;

                try
                {
                    // Each column is fetched by its own query, taking the first row that has
                    // group_nr. When no group has that number, FirstOrDefault returns the default
                    // of the column type.
                    var Result = (from mgrp in _dataContext.MGRP_MethodGroups
                                  where mgrp.MGRP_GroupNr == group_nr
                                  select mgrp.MGRP_CreationDate);
                    
                    credate = Result.FirstOrDefault();

                    var Result1 = (from mgrp in _dataContext.MGRP_MethodGroups
                                   where mgrp.MGRP_GroupNr == group_nr
                                   select mgrp.MGRP_CreationTime);

                    cretime = Result1.FirstOrDefault();

                    var Result2 = (from mgrp in _dataContext.MGRP_MethodGroups
                                   where mgrp.MGRP_GroupNr == group_nr
                                   select mgrp.MGRP_ModificationDate);

                    moddate = Result2.FirstOrDefault();

                    var Result3 = (from mgrp in _dataContext.MGRP_MethodGroups
                                   where mgrp.MGRP_GroupNr == group_nr
                                   select mgrp.MGRP_ModificationTime);

                    modtime = Result3.FirstOrDefault();
                }
                catch (Exception ex)
                {
                    // If a later query throws, values read earlier are kept. For example, if the
                    // creation date is read and the creation time query then fails, credate holds
                    // the date and the other three stay null.
                    Utils.HandleException(ex);
                }
            }
        }

        //PRIVATE FUNCTIONS
        private int MethodGetHistoryNumber(IMethod method)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
				// The query is deferred, so Count and Max below each run as a separate statement
				// against the store.
				var historylist = from history in _dataContext.MHIS_MethodHistory
									where history.MHIS_MethodNr == method.Nr
									select history.MHIS_MethodHistoryNr;

				// The method returns int and returns Max directly, so the sequence holds
				// non-nullable values, and Max on an empty sequence would throw. A method with no
				// history rows therefore yields 0. With history numbers 3, 7 and 5 the result is
				// 7. There is no try/catch, so store errors reach the caller.
				if (historylist == null || historylist.Count() == 0)
                {
                    return 0;
                }

                return historylist.Max();
            }
        }
        /// <summary>
        /// Returns the history row through its ISPCMethodHistory interface, or null when no row has
        /// that number.
        /// </summary>
        public ISPCMethodHistory TryGetMethodHistoryFromHistorynr(int historynr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                try
                {
                    return _dataContext.MHIS_MethodHistory.Where(mhis => mhis.MHIS_MethodHistoryNr == historynr).FirstOrDefault();
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }

                // Reached only when Utils.HandleException returns after an exception.
                return null;
            }
        }
        //Gets methodsetting for given method history
        public IMethod GetMethodSetting(MHIS_MethodHistory method)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            // A null history row, or a row without a serialized method object, yields null. This
            // method reads only the given entity, so it does not take syncObject.
            IMethod meth = null;
            if (method?.MHIS_MethodObject != null)
            {
                using (var stringreader = new System.IO.StringReader(Utils.ByteArrayToString(method.MHIS_MethodObject)))
                {
                    using (var reader = XmlReader.Create(stringreader))
                    {
                        // After the XML is deserialized, Nr and Name are overwritten from the
                        // history row, so the row's columns win over the serialized values.
                        // Destructive is replaced only when the column is non-null, otherwise the
                        // deserialized value stays.
                        meth = _xmlDeserializationSupport.ReadMethod(reader);
                        meth.Nr = method.MHIS_MethodNr;
                        meth.Name = method.MHIS_MethodName;
                        if (method.MHIS_Destructive != null)
                        {
                            meth.Destructive = (bool)method.MHIS_Destructive;
                        }
                    }
                }
            }

            return meth;
        }

        //Gets methodhistory list for methodnumber
        public List<MHIS_MethodHistory> GetHistoriesForMethodNr(int methodnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                try
                {
                    // Newest history first, ordered by descending history number.
                    return _dataContext.MHIS_MethodHistory.Where(mhis => mhis.MHIS_MethodNr == methodnr).OrderByDescending(mhis => mhis.MHIS_MethodHistoryNr).ToList();
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }

                return null;
            }
        }

        //Check if combination method and group exists already in database
        public bool CheckifMethodinGroupExists(int methodnr, int groupnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                try
                {
                    // When the query throws and Utils.HandleException returns, the method gives
                    // false. A false result can therefore mean either "not found" or "lookup
                    // failed".
                    if (_dataContext.MEGR_MethodGroups.Where(megr => megr.MEGR_MethodNr == methodnr && megr.MEGR_GroupNr == groupnr).FirstOrDefault() != null)
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }

                return false;
            }
        }

        //Add method into a group
        public MEGR_MethodGroups InsertMethodinGroup(int methodnr, int groupnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
				// The existence check and the insert run under the same lock, so this method never
				// adds a second row for the same method and group pair. When the pair already
				// exists it returns null instead of an entity.
				if (_dataContext.MEGR_MethodGroups.Where(megr => megr.MEGR_MethodNr == methodnr && megr.MEGR_GroupNr == groupnr).FirstOrDefault() == null)
				{
					var megr = new MEGR_MethodGroups()
					{
						MEGR_MethodNr = methodnr,
						MEGR_GroupNr = groupnr
					};

					// AddObject names the entity set, and SavePendingChanges commits at once. The
					// returned megr is the tracked entity that was saved.
					_dataContext.AddObject("MEGR_MethodGroups", megr);
					SavePendingChanges();
					return megr;
				}
                return null;
            }
        }

		public MEGR_MethodGroups DeleteMethodinGroup(int methodnr, int groupnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                // Returns the entity that was deleted and saved, or null when the pair does not
                // exist, in which case nothing is changed.
                var megr = _dataContext.MEGR_MethodGroups.Where(megr => megr.MEGR_MethodNr == methodnr && megr.MEGR_GroupNr == groupnr).FirstOrDefault();
                if (megr != null)
                {
                    _dataContext.DeleteObject(megr);
                    SavePendingChanges();
                }
                return megr;
            }
        }

		//Report button usage
		private string GetReportSQLQueryFromWhereClause(string whereClause, int? limitNrRecords)
        {
            // whereClause is inserted verbatim after the sample number column, so it must begin
            // with an operator, such as "= 12" or "BETWEEN 1 AND 5". With "> 100" and a limit of
            // 50, the inner query picks 50 measurement indexes with the highest sample numbers
            // above 100. The outer query then returns their rows in ascending sample and
            // measurement order.
            if (!limitNrRecords.HasValue)
            {
                return $"SELECT * FROM View_Query WHERE View_Query.MRES_SampleNr {whereClause} ORDER BY View_Query.MRES_SampleNr, View_Query.MRES_MeasurementNr";
            }
            else
            {
                return $"SELECT * FROM View_Query WHERE MEAS_Index IN (SELECT TOP {limitNrRecords.Value} MEAS_Index FROM MEAS_Measurements WHERE MEAS_Measurements.MEAS_SampleNr {whereClause} ORDER BY MEAS_SampleNr DESC,MEAS_MeasurementNr) ORDER BY View_Query.MRES_SampleNr, View_Query.MRES_MeasurementNr";
            }
        }

        //Report functionality
        public System.Data.DataRowView[] GetRecordsForWhereClause(string whereClause, int? limitNrRecords)
        {
            // A null or empty clause returns null without running any query.
            if (string.IsNullOrEmpty(whereClause))
            {
                return null;
            }

            string sqlQuery = GetReportSQLQueryFromWhereClause(whereClause, limitNrRecords);
            return GetRecordsForQuery(sqlQuery);
        }

        private System.Data.DataRowView[] GetRecordsForQuery(string query, params System.Data.SqlClient.SqlParameter[] parameters)
        {
            // This runs on a new SqlConnection built from GetQueryCommandConnectionString rather
            // than through _dataContext, so it does not take syncObject.
            var connectionstring = this.GetQueryCommandConnectionString();
            try
            {
                var counter = 0;
                using (var sqlconnection = new System.Data.SqlClient.SqlConnection(connectionstring))
                {
                    var sqlcommand = new System.Data.SqlClient.SqlCommand(query, sqlconnection);
                    if (sqlcommand != null)
                    {
                        // When no parameters are passed, the params array is empty rather than
                        // null, and AddRange accepts an empty array.
                        if (parameters != null)
                        {
                            sqlcommand.Parameters.AddRange(parameters);
                        }

                        if (sqlconnection.State != System.Data.ConnectionState.Open)
                        {
                            sqlconnection.Open();
                        }

                        // The command is started asynchronously, and the calling thread then
                        // sleeps in 100 ms steps until IsCompleted. The call stays blocking and
                        // ends on a 100 ms boundary after the query finishes. EndExecuteReader
                        // then returns the reader.
                        IAsyncResult ir = sqlcommand.BeginExecuteReader();
                        while (!ir.IsCompleted)
                        {
                            counter++;
                            System.Threading.Thread.Sleep(100);
                        }

                        using (var sqlreader = sqlcommand.EndExecuteReader(ir))
                        {
                            using (var sqltable = new System.Data.DataTable())
                            {
                                // Load reads every row into the table. The DefaultView has no sort
                                // or filter set, so CopyTo fills the array in table order, one
                                // DataRowView per row. An empty result gives a zero-length array,
                                // not null.
                                sqltable.Load(sqlreader);
                                if (sqltable != null)
                                {
                                    var dataview = new System.Data.DataRowView[sqltable.Rows.Count];
                                    sqltable.DefaultView.CopyTo(dataview, 0);
                                    sqlconnection.Close();
                                    return dataview;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any connection or query error ends in null once Utils.HandleException returns,
                // the same result as an empty where clause.
                Utils.HandleException(ex);
            }

            return null;
        }

        //Get all records for SampleNr
        public System.Data.DataRowView[] GetRecordsForSampleNr(int samplenr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            // samplenr is an int, so the interpolated text is only digits with an optional minus
            // sign.
            string query = $"SELECT * FROM View_Query WHERE MRES_SampleNr = {samplenr}";

            return GetRecordsForQuery(query);
        }

        //Get all records where serialnr is the same
        public System.Data.DataRowView[] GetRecordsForSensor(string serialnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            // The serial number is sent as a parameter. RTRIM drops trailing spaces from the
            // stored serial before comparing. Only rows without a method number are returned.
            string query = "SELECT * FROM View_Query WHERE MHIS_MethodNr IS NULL AND RTRIM(SHIS_SensorSerialNr)=@serialnr";

            // A null serial number is replaced by an empty string, because a SqlParameter whose
            // Value is null counts as not supplied when the command runs.
            return GetRecordsForQuery(query, new System.Data.SqlClient.SqlParameter("@serialnr", serialnr ?? ""));
        }

        //Get all records for SampleNr and Measurementnumber
        public System.Data.DataRowView[] GetRecordsForSampleNrMeasurementNr(int samplenr, int measnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            // Both numbers are ints, so the concatenated SQL holds only their digits.
            string query = "SELECT * FROM View_Query WHERE MRES_SampleNr = " + samplenr.ToString() + " AND MRES_MeasurementNr = " + measnr.ToString();

            return GetRecordsForQuery(query);
        }

        //Query functionality
        public QUER_Queries SaveUnitSettings(QUER_Queries query, UnitSettings unitsettings)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                // Auto-ranging is switched off on the caller's own UnitSettings object before it
                // is serialized, so the stored XML always has it off and the caller's instance
                // changes too.
                unitsettings.DisableAutoRanging();
                // The settings are written as XML with type info under the element name
                // "UnitSettings", then turned into bytes on the query entity. SavePendingChanges
                // commits every pending change on the context, not only this one.
                query.QUER_UnitSettings = Utils.StringToByteArray(XmlUtils.XmlWriteWithTypeInfo("UnitSettings", unitsettings));

                SavePendingChanges();

                return query;
            }
        }

        public UnitSettings LoadUnitSettings(QUER_Queries query)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            // Null bytes, or bytes that decode to null or an empty string, yield null.
            if (query.QUER_UnitSettings != null)
            {
                string settings = Utils.ByteArrayToString(query.QUER_UnitSettings);
                if (settings != null && settings != "")
                {
                    using (var stringreader = new System.IO.StringReader(settings))
                    {
                        using (var reader = XmlReader.Create(stringreader))
                        {
                            // A fresh UnitSettings is filled from the XML, and auto-ranging is
                            // disabled again after reading, matching what SaveUnitSettings stores.
                            UnitSettings retunitsettings = new UnitSettings();
                            retunitsettings.ReadXml(reader);
                            retunitsettings.DisableAutoRanging();
                            return retunitsettings;
                        }
                    }
                }
            }

            return null;
        }
        #region DatabaseUpgrade5_3Functions
        //Resultcodes functionality
        /// <summary>
        /// Fetch the first resultcode from the resultcodegroup that is appointed with the number
        /// </summary>
        /// <param name="groupnr">Resultcodegroup number</param>
        /// <returns>RCOD_Resultcodes object with the first resultcode</returns>
        public RCOD_Resultcodes GetFirstResultcodeFromGroup(int groupnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                // The row with the lowest result code number in the group, or null when the group
                // has no codes.
                var rcod = _dataContext.RCOD_Resultcodes.Where(rcode => rcode.RCOD_ResultcodeGroupNr == groupnr).OrderBy(rcode => rcode.RCOD_ResultcodeNr).FirstOrDefault();

                return rcod;
            }
        }

        /// <summary>
        ///  Gets the first resultcode that is appointed to the resultcodegroup <paramref name="groupnr"/> 
        /// </summary>
        /// <param name="groupnr">Resultcodegroup number</param>
        /// <returns></returns>
        public ISPCResultcode GetFirstSPCResultCodeFromGroup(int groupnr)
        {
            // Returns the same entity as GetFirstResultcodeFromGroup through its ISPCResultcode
            // interface.
            return GetFirstResultcodeFromGroup(groupnr);
        }

        /// <summary>
        /// Searches for resultcode that fulfills the combination of the parameters.
        /// </summary>
        /// <param name="groupnr">Number of the group to hold the resultcode</param>
        /// <param name="keynr">If the resultcode is a 'super-resultcode', it can only hold the index values of these resultcodes that should be interpreted.</param>
        /// <returns></returns>
        public RCOD_Resultcodes GetResultcodeByGroupNrandKeyNr(int groupnr, byte keynr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                // Matches on RCOD_KeyIndex, so rows whose key index is null never match here.
                var rcod = _dataContext.RCOD_Resultcodes.Where(rcode => rcode.RCOD_ResultcodeGroupNr == groupnr && rcode.RCOD_KeyIndex == keynr).FirstOrDefault();

                return rcod;
            }
        }

        /// <summary>
        /// Get resultcode of <paramref name="groupnr"/> with resultcode number <paramref name="codenr"/>. Returns null if no resultcode is found
        /// </summary>
        /// <param name="groupnr">Parameter for the database </param>
        /// <param name="codenr">Parameter for the database</param>
        /// <returns>Resultcode</returns>
        public RCOD_Resultcodes GetResultcodeByGroupNrandCodeNr(int groupnr, byte codenr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                return _dataContext.RCOD_Resultcodes.Where(rcode => rcode.RCOD_ResultcodeGroupNr == groupnr && rcode.RCOD_ResultcodeNr == codenr).FirstOrDefault();
            }
        }

        /// <summary>
        /// Definition to find the index in the list of resultcodes that are appointed to one resultcodegroup
        /// </summary>
        /// <param name="groupnr">Resultcodegroup number</param>
        /// <param name="keynr">Resultcode index number</param>
        /// <returns>
        /// Index of the resultcode in the list of resultcodes, that is appointed to one resultcodegroup
        /// </returns>
        public int GetIndexforGroupNrandKeyNr(int groupnr, byte keynr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                // The sort key is the key index when one is set, and otherwise the result code
                // number. For codes (nr 1, key null), (nr 2, key 0) and (nr 3, key 5), the keys
                // are 1, 0 and 5, giving the order nr 2, nr 1, nr 3.
                var resultcodelist = _dataContext.RCOD_Resultcodes.Where(rcode => rcode.RCOD_ResultcodeGroupNr == groupnr).OrderBy(rcode => (rcode.RCOD_KeyIndex == null ? rcode.RCOD_ResultcodeNr : rcode.RCOD_KeyIndex));
                if (resultcodelist.Count() > 0)
                {
                    var codelist = resultcodelist.ToList();
                    // The key lookup runs first and the code number lookup is the fallback. In the
                    // example above, keynr 5 finds nr 3 by key, giving index 2. keynr 1 matches no
                    // key, falls back to code nr 1 and gives index 1. The nested lookups take
                    // syncObject again, which is allowed because C# lock is reentrant for the same
                    // thread.
                    RCOD_Resultcodes rcod = GetResultcodeByGroupNrandKeyNr(groupnr, keynr);                    
                    if (rcod == null)
                    {
                        rcod = GetResultcodeByGroupNrandCodeNr(groupnr, keynr);
                    }

                    if (rcod != null)
                    {
                        // IndexOf compares references, so it relies on the object context
                        // returning the same tracked instance for the same row in both queries.
                        return codelist.IndexOf(rcod);
                    }
                }
            }

            // -1 means the group has no result codes or neither lookup found a match.
            return -1;
        }

        /// <summary>
        /// Searches for resultcode with the given index number
        /// </summary>
        /// <param name="index">Parameter for the search</param>
        /// <returns>Resultcode for the given parameter</returns>
        public RCOD_Resultcodes GetResultcodeByIndex(long index)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                // Matches on RCOD_Index, which is a long, unlike the byte group-scoped numbers
                // used above.
                var rcod = _dataContext.RCOD_Resultcodes.Where(rcode => rcode.RCOD_Index == index).FirstOrDefault();

                return rcod;
            }
        }

        /// <summary>
        /// Searches for resultcode with the given index number
        /// </summary>
        /// <param name="index">Parameter for the search</param>
        /// <returns>Resultcode for the given parameter</returns>
        public ISPCResultcode GetSPCResultCodeByIndex(long index)
        {
            return GetResultcodeByIndex(index);
        }
        /// <summary>
        /// Inserts a new resultcode that belongs to the group that is given with the number
        /// </summary>
        /// <param name="groupnr">Resultcodegroup number</param>
        /// <returns>RCOD_Resultcodes object with the inserted resultcode</returns>
        public RCOD_Resultcodes InsertResultcode(int groupnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            // A new code starts with number 0, action None and percentage false. The number is
            // replaced below when the group already has codes.
            var rcod = new RCOD_Resultcodes()
            {
                RCOD_ResultcodeGroupNr = groupnr,
                RCOD_ResultcodeNr = 0,
                RCOD_ResultcodeAction = (int)WELRORA.ResultCodesCore.ENResultCodeActions.None,
                RCOD_ResultcodePercentage = false,
            };

            lock (syncObject)
            {
                // The new number is one above the highest number in the group, so a group holding
                // 4 gets 5, and an empty group keeps 0. If the highest is 255, Convert.ToByte(256)
                // throws OverflowException before AddObject, so nothing is added and the exception
                // reaches the caller.
                var resultcodelist = _dataContext.RCOD_Resultcodes.Where(
                    rcode => rcode.RCOD_ResultcodeGroupNr == groupnr).Select(rcode => rcode.RCOD_ResultcodeNr);
                if (resultcodelist.Count() > 0)
                {
                    rcod.RCOD_ResultcodeNr = Convert.ToByte(resultcodelist.Max() + 1);
                }

                _dataContext.AddObject("RCOD_Resultcodes", rcod);
                // The description is set after AddObject but before the save, so it is stored as
                // an empty string.
                rcod.RCOD_ResultcodeDescription = "";
                SavePendingChanges();
            }

            return rcod;
        }

        //ResultcodesList
        public List<RCOD_Resultcodes> GetAllResultcodes()
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                // Returns every result code across all groups.
                return _dataContext.RCOD_Resultcodes.ToList();
            }
        }

        /// <summary>
        /// Deletes the given resultcode
        /// </summary>
        /// <param name="rcod"></param>
        public void DeleteResultcode(RCOD_Resultcodes rcod)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                // rcod must be an entity tracked by this _dataContext for DeleteObject to accept
                // it, and the delete is committed at once.
                _dataContext.DeleteObject(rcod);
                SavePendingChanges();
            }
        }
        #endregion

        #region DatabaseUpgrade5_6Functions
        public ISPCResultcodeGroup GetResultcodeGroupFromNr(int? groupnr)
        {
            return GetResultcodeGroup(groupnr);
        }

        public RCGR_ResultcodeGroups GetResultcodeGroup(int? groupnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            // A null group number returns null without taking the lock or querying.
            if (groupnr == null)
            {
                return null;
            }

            lock (syncObject)
            {
                return _dataContext.RCGR_ResultcodeGroups.Where(rcgr => rcgr.RCGR_ResultcodeGroupNr == groupnr).FirstOrDefault();
            }
        }
        #endregion

        public RCGR_ResultcodeGroups InsertResultcodeGroup(string descriptionname = "")
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            // Only the description is set on the new group. The commit goes through
            // _dataContext.SaveChanges directly, unlike the other writers in this class, which
            // call SavePendingChanges.
            var rcgr = new RCGR_ResultcodeGroups();

            lock (syncObject)
            {
                _dataContext.AddObject("RCGR_ResultcodeGroups", rcgr);
				rcgr.RCGR_ResultcodeGroupDescription = descriptionname;
				_dataContext.SaveChanges();
			}

			return rcgr;
        }
	}
}
