/*
 * Hard-codes the SQL for one export layout. Filenames, bodies and the update share the same FROM
 * and WHERE text, and filenames and bodies also share the ORDER BY, so row i of each list refers
 * to the same measurement result. Rows qualify when they are result number 0 of a finished sample
 * that is not yet flagged as exported. The update sets that flag, which keeps those rows out of
 * the next run.
 */
using System.Data.Common;

namespace WELRORA.CondorSigmaExport
{
    /// <summary>
    /// Export the tests which have not been exported before.
    /// </summary>
    public class SQLExportTALLEVIKSpecific : SQLExportBase, IExport
    {
        /// <summary>
        /// Inner joins require matching measurement, sample and method-history rows; the left joins
        /// keep a row even when its result code, user, tester or sensor history is missing.
        /// </summary>
        const string fromClause =
            " FROM MRES_MeasurementResults" +
            " INNER JOIN MEAS_Measurements" +
            "         ON (MRES_MeasurementResults.MRES_MeasurementNr = MEAS_MeasurementNr" +
            "        AND MRES_MeasurementResults.MRES_SampleNr = MEAS_SampleNr)" +
            " INNER JOIN SAMP_Samples" +
            "         ON MRES_MeasurementResults.MRES_SampleNr = SAMP_SampNr" +
            " INNER JOIN MHIS_MethodHistory" +
            "         ON MHIS_MethodHistoryNr = SAMP_MethodHistoryNr" +
            " LEFT JOIN RCOD_Resultcodes" +
            "         ON MEAS_ResultcodeIndex = RCOD_Index" +
            " LEFT JOIN UHIS_UserHistory" +
            "         ON SAMP_UserHistoryNr   = UHIS_UserHistoryNr" +
            " LEFT JOIN THIS_TesterSettingHistory" +
            "         ON MEAS_TesterHistoryNr = THIS_TesterHistoryNr" +
            " LEFT JOIN SHIS_SensorSettingHistory" +
            "         ON SHIS_SensorHistoryNr = MEAS_SensorHistoryNr";


        const string whereClause =
            " WHERE MRES_ResultNr = 0" +
            "   AND SAMP_EndDate IS NOT NULL" +
            "   AND MRES_Export = 0";

        /// <summary>
        /// Sorts by sample and then measurement, so each sample's measurement 1, which carries the
        /// header lines in GetBodies, is written before that sample's other rows.
        /// </summary>
        const string orderByClause =
            " ORDER BY MRES_SampleNr, MRES_MeasurementNr";


        public SQLExportTALLEVIKSpecific(string connectionString, string directory)
            : base(connectionString, directory)
        {
        }

        /// <summary>
        /// Builds names of the form LotIDvalue_WaferIDvalue_Pull.txt or …_Shear.txt from
        /// dbo.GetItemValueforSampleNrFieldNr, passing field number 0 when no field of that name
        /// exists. Any method type other than IMethodPull gives Shear. All results of a sample get
        /// the same name, so WriteNewFiles appends them into one file.
        /// </summary>
        override public System.Collections.Generic.List<string> GetFileNames(DbConnection dbConnection)
        {
            string selectClause = "SELECT ";

            selectClause +=
            @"dbo.GetItemValueforSampleNrFieldNr(MRES_SampleNr, IIF( (SELECT FIELD_FieldNr FROM FIELD_Fields WHERE FIELD_Name = 'LotID') is Null, 0, (SELECT FIELD_FieldNr FROM FIELD_Fields WHERE FIELD_Name = 'LotID') ), '')";

            selectClause +=
                " + '_' + " +
            @"dbo.GetItemValueforSampleNrFieldNr(MRES_SampleNr, IIF( (SELECT FIELD_FieldNr FROM FIELD_Fields WHERE FIELD_Name = 'WaferID') is Null, 0, (SELECT FIELD_FieldNr FROM FIELD_Fields WHERE FIELD_Name = 'WaferID')), '')";

            selectClause +=
                " + '_' +" +
            "IIF(MHIS_MethodType = 'IMethodPull', 'Pull', 'Shear') + '.txt'";

            string query =
                selectClause + fromClause + whereClause + orderByClause;

            return (ExecuteQuery(dbConnection, query));
        }

        private System.Collections.Generic.List<string> GetFileHeaders(DbConnection dbConnection)
        {
            string selectClause = "SELECT ''";

            string query =
                selectClause + whereClause + orderByClause;

            return (ExecuteQuery(dbConnection, query));
        }

        /// <summary>
        /// Each row becomes one CR LF-terminated line: the measurement number, the result scaled by
        /// a fixed factor with two decimals and commas removed, the unit gf, and Pass or Fail. Rows
        /// for measurement 1 are prefixed with tester, sensor, lot, date and user lines. Fail needs
        /// both limits nonzero and the result at or beyond one of them: with limits 10 and 20, a
        /// result of 20 gives Fail and 15 gives Pass, and a zero limit always gives Pass.
        /// </summary>
        override public System.Collections.Generic.List<string> GetBodies(DbConnection dbConnection)
        {
            //Select-clause
            string selectClause = "SELECT " +
                "IIF(MRES_MeasurementNr = 1, " + //header is for first measurement,
                    "'Machine type;BS002;' + " +
                    "THIS_TesterSerialNr + CHAR(13) + CHAR(10) + " +
                    "IIF(MHIS_SensorMaxForceRange is Null, '', " +
                       "('Sensor Name;' + IIF(MHIS_MethodType = 'IMethodPull', 'Pull ', " +
                           "IIF(MHIS_MethodType = 'IMethodShear', 'Shear ', '')) + " +
                            "FORMAT(101.97162129779282425700927431896 * MHIS_SensorMaxForceRange, '0.') + " +
                            "' gf' + ';' + REPLACE(SHIS_SensorSettingHistory.SHIS_SensorSerialNr, ' ', ''))" +
                       ") + CHAR(13) + CHAR(10) " +
                    "+ " +
                    "'LotID;' + dbo.GetItemValueforSampleNrFieldNr(MRES_SampleNr, IIF((SELECT FIELD_FieldNr FROM FIELD_Fields WHERE FIELD_Name = 'LotID') is Null, 0, (SELECT FIELD_FieldNr FROM FIELD_Fields WHERE FIELD_Name = 'LotID')),'')+CHAR(13) + CHAR(10) + " +
                    "'Date;' + FORMAT(DBO.DateToDateTimeOffset(SAMP_StartDate, SAMP_StartTime), 'dd/MM/yyyy') + CHAR(13) + CHAR(10) + " +
                    "'User name;' + IIF(UHIS_UserName is Null, 'WELRORA', UHIS_UserName) + CHAR(13) + CHAR(10), " +
                    "'') + " +
                "CAST(MRES_MeasurementNr as nvarchar) + ';' + " +
                "REPLACE(FORMAT(101.97162129779282425700927431896 * MRES_Result, '0.00'), ',', '') + ';' + " +
                "'gf;' + " +
                "IIF(MRES_LFL <> 0 AND MRES_UFL <> 0, " +
                    "IIF(MRES_Result <= MRES_LFL OR " +
                        "MRES_Result >= MRES_UFL, " +
                    "'Fail', " +
                    "'Pass'), " +
                "'Pass') " +
                "+ CHAR(13) + CHAR(10)";

            // Under the default null-concatenation setting, a NULL in any concatenated part makes
            // the whole value NULL. ExecuteQuery then drops the row, which shortens the body list
            // relative to the filenames.
            string query =
                selectClause + fromClause + whereClause + orderByClause;

            return (ExecuteQuery(dbConnection, query));
        }

        override public void RunUpdateQuery(DbConnection dbConnection)
        {
            // Sets the flag on every result row of each sample that the shared FROM and WHERE
            // select at the moment the update runs.
            string updateStatement =
                "UPDATE MRES_MeasurementResults SET MRES_Export = 1 " +
                "WHERE MRES_SampleNr IN(" +
                    "SELECT SAMP_SampNr " +
                    fromClause +
                    whereClause +
                    ")";

            RunUpdateQuery(dbConnection, updateStatement);
        }

    }
}
