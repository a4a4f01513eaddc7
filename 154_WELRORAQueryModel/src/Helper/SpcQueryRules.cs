/*
 * Builds SQL text for Dapper's SqlBuilder against the measurement database: lookup lists for
 * filter pickers, a filtered and paged result grid with its row count, and statements that create,
 * update or delete saved queries and measurements. Most lookup methods take an optional dataquery
 * string that, when present, is placed in an IN (...) clause or rewritten, and
 * GetSpcQueryPreResult produces such a SELECT DISTINCT text from the same filters the grid uses.
 * FilterQueryConditions turns the prefilter items into one ModelFilterResult holding the WHERE
 * text and the pivot column lists. QueryFieldsPivotTable turns those lists into a join that
 * exposes sample field items as columns. The grid, count and pre-result queries share one join
 * chain, and none of the methods here runs SQL itself.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using WELRORA.NuGet.UtilsManaged;
using WELRORA.QueryModel.Models;
using static Dapper.SqlBuilder;

namespace WELRORA.QueryModel.Helper
{
    /// <summary>
    /// Static SPC query rules class
    /// </summary>
    public static class SpcQueryRules
    {
        #region Data query functions

        /// <summary>
        /// Query all forms from the database ordered by form name
        /// </summary>
        /// <param name="dataquery"> Optional extra data query</param>
        /// <returns>Raw SpcQueryTemplate</returns>
        public static Template GetAllFormsOrderedByName(string dataquery)
        {
            // Each call starts from a fresh SqlBuilder, so templates from different calls never
            // share clauses or parameters.
            var builder = new SqlBuilder();
            string query;

            // Without a filter, the rows come from SAMP_Samples joined to FORM_Forms, so only
            // forms that at least one sample references are listed; DISTINCT collapses the many
            // samples of one form into a single row.
            if (string.IsNullOrEmpty(dataquery))
            {
                query = @$"SELECT DISTINCT form.FORM_FormNr FormNr
                                    ,form.FORM_Name Name     
                     FROM dbo.[SAMP_Samples] WITH (NOLOCK)
                     JOIN dbo.[FORM_Forms] form WITH (NOLOCK) ON SAMP_FormNr = form.FORM_FormNr
                     ORDER BY form.FORM_Name";

                return builder.AddTemplate(query);
            }

            // With a filter, rows come straight from FORM_Forms, so a form listed in dataquery
            // appears even when no sample uses it. dataquery is pasted verbatim inside IN (...),
            // so it must be a comma-separated list of form numbers or a one-column SELECT yielding
            // form numbers.
            query = $@"SELECT DISTINCT FORM_FormNr FormNr
                                    ,FORM_Name Name     
                     FROM dbo.[FORM_Forms] WITH (NOLOCK)
                     WHERE FORM_FormNr IN ({dataquery})
                     ORDER BY FORM_Name";

            return builder.AddTemplate(query);
        }

        /// <summary>
        /// Query all forms from the database ordered by form description
        /// </summary>
        /// <param name="dataquery"> Optional extra data query</param>
        /// <returns>Raw SpcQueryTemplate</returns>
        public static Template GetAllFormsOrderedByDescription(string dataquery)
        {
            var builder = new SqlBuilder();
            string query;

            // Same split as the name-ordered variant: the unfiltered branch lists only forms used
            // by samples, while the filtered branch reads FORM_Forms directly.
            if (string.IsNullOrEmpty(dataquery))
            {
                query = @$"SELECT DISTINCT form.FORM_FormNr FormNr
                                    ,form.FORM_Description Description     
                     FROM dbo.[SAMP_Samples] WITH (NOLOCK)
                     JOIN dbo.[FORM_Forms] form WITH (NOLOCK) ON SAMP_FormNr = form.FORM_FormNr
                     ORDER BY form.FORM_Description";

                return builder.AddTemplate(query);
            }

            // Only the selected column and the sort key differ from GetAllFormsOrderedByName; when
            // the joins or the filter column change, both methods need the same edit.
            query = $@"SELECT DISTINCT FORM_FormNr FormNr
                                    ,FORM_Description Description     
                     FROM dbo.[FORM_Forms] WITH (NOLOCK)
                     WHERE FORM_FormNr IN ({dataquery})
                     ORDER BY FORM_Description";

            return builder.AddTemplate(query);
        }

        /// <summary>
        /// Query all result code groups from the database
        /// </summary>
        /// <param name="dataquery"> Optional extra data query</param>
        /// <returns>Raw SpcQueryTemplate</returns>
        public static Template GetAllResultcodeGroups(string dataquery)
        {
            var builder = new SqlBuilder();
            string query;

            // Unlike the form lookups, the unfiltered branch reads every group in
            // RCGR_ResultcodeGroups, whether or not any result code or measurement uses it.
            if (string.IsNullOrEmpty(dataquery))
            {
                query = $@"SELECT [RCGR_ResultcodeGroupNr] ResultcodeGroupNr
                                         ,[RCGR_ResultcodeGroupDescription] Description
                                   FROM [dbo].[RCGR_ResultcodeGroups] WITH (NOLOCK)
                                   ORDER BY [RCGR_ResultcodeGroupDescription]";

                return builder.AddTemplate(query);
            }

            // dataquery is compared with RCGR_ResultcodeGroupNr, so it must yield group numbers.
            query = $@"SELECT [RCGR_ResultcodeGroupNr] ResultcodeGroupNr
                                         ,[RCGR_ResultcodeGroupDescription] Description
                                   FROM [dbo].[RCGR_ResultcodeGroups] WITH (NOLOCK)
                                   WHERE [RCGR_ResultcodeGroupNr] IN ({dataquery})
                                   ORDER BY [RCGR_ResultcodeGroupDescription]";

            return builder.AddTemplate(query);
        }

        /// <summary>
        /// Query all result codes from the database
        /// </summary>
        /// <param name="dataquery"> Optional extra data query</param>
        /// <returns>Raw SpcQueryTemplate</returns>
        public static Template GetAllResultcodes(string dataquery)
        {
            var builder = new SqlBuilder();
            string query;

            if (string.IsNullOrEmpty(dataquery))
            {
                // The inner join drops result codes whose group number has no row in
                // RCGR_ResultcodeGroups. Ordering by group description first keeps the codes of
                // one group together, sorted by their own description inside the group.
                query = $@"SELECT [RCOD_ResultcodeNr] ResultcodeNr
                                         ,[RCOD_ResultcodeDescription] Description
                                         ,rcgr.RCGR_ResultcodeGroupDescription GroupName
                                         ,[RCOD_Index] ResultcodeIndex
                                   FROM [dbo].[RCOD_Resultcodes] WITH (NOLOCK)
                                   JOIN [dbo].[RCGR_ResultcodeGroups] rcgr WITH (NOLOCK) ON RCOD_ResultcodeGroupNr = rcgr.RCGR_ResultcodeGroupNr
                                   ORDER BY rcgr.RCGR_ResultcodeGroupDescription, [RCOD_ResultcodeDescription]";

                return builder.AddTemplate(query);
            }
            // The filter column is RCOD_Index, not RCOD_ResultcodeNr, so dataquery must yield
            // index values; RCOD_Index is also the column the grid query matches against
            // MEAS_ResultcodeIndex.
            query = $@"SELECT [RCOD_ResultcodeNr] ResultcodeNr
                                         ,[RCOD_ResultcodeDescription] Description
                                         ,rcgr.RCGR_ResultcodeGroupDescription GroupName
                                         ,[RCOD_Index] ResultcodeIndex
                                   FROM [dbo].[RCOD_Resultcodes] WITH (NOLOCK)
                                   JOIN [dbo].[RCGR_ResultcodeGroups] rcgr WITH (NOLOCK) ON RCOD_ResultcodeGroupNr = rcgr.RCGR_ResultcodeGroupNr
                                   WHERE [RCOD_Index] IN ({dataquery})
                                   ORDER BY rcgr.RCGR_ResultcodeGroupDescription, [RCOD_ResultcodeDescription]";

            return builder.AddTemplate(query);
        }

        /// <summary>
        /// Query all users from the database
        /// </summary>
        /// <param name="dataquery"> Optional extra data query</param>
        /// <returns>Raw SpcQueryTemplate</returns>
        public static Template GetAllUsers(string dataquery)
        {
            var builder = new SqlBuilder();
            string query;

            if (string.IsNullOrEmpty(dataquery))
            {
                // The join to MEAS_Measurements keeps only users with at least one measurement.
                // DISTINCT works on the number and name pair, so a user number whose history rows
                // carry two different names, say user 7 as A and later as B, gives two rows.
                query = $@"SELECT DISTINCT [UHIS_UserNr] UserNr
                                           ,[UHIS_UserName] UserName
                                     FROM [dbo].[UHIS_UserHistory] WITH (NOLOCK)
                                     JOIN [dbo].[MEAS_Measurements] meas WITH (NOLOCK) ON [UHIS_UserHistoryNr] = meas.MEAS_UserHistoryNr
                                     ORDER BY [UHIS_UserName]";

                return builder.AddTemplate(query);
            }

            // dataquery is compared with UHIS_UserNr, the user number, not with the history number
            // used in the join.
            query = $@"SELECT DISTINCT [UHIS_UserNr] UserNr
                                           ,[UHIS_UserName] UserName
                                     FROM [dbo].[UHIS_UserHistory] WITH (NOLOCK)
                                     JOIN [dbo].[MEAS_Measurements] meas WITH (NOLOCK) ON [UHIS_UserHistoryNr] = meas.MEAS_UserHistoryNr
                                     WHERE [UHIS_UserNr] IN ({dataquery})
                                     ORDER BY [UHIS_UserName]";

            return builder.AddTemplate(query);
        }

        /// <summary>
        /// Query all sensors from the database
        /// </summary>
        /// <param name="dataquery"> Optional extra data query</param>
        /// <returns>Raw SpcQueryTemplate</returns>
        public static Template GetAllSensors(string dataquery)
        {
            var builder = new SqlBuilder();
            string query;

            if (string.IsNullOrEmpty(dataquery))
            {
                // Serial numbers are read from SSET_SensorSetting, not from the
                // SHIS_SensorSettingHistory table the grid joins, so the list does not depend on
                // measurements.
                query = $@"SELECT DISTINCT [SSET_SensorSerialNr] SensorSerialNr
                                     FROM [dbo].[SSET_SensorSetting] WITH (NOLOCK)
                                     ORDER BY [SSET_SensorSerialNr]";

                return builder.AddTemplate(query);
            }

            // The filter compares serial numbers, so dataquery must yield serial number values
            // rather than setting numbers.
            query = @$"SELECT DISTINCT [SSET_SensorSerialNr] SensorSerialNr
                                   FROM [dbo].[SSET_SensorSetting] WITH (NOLOCK)
                                   WHERE [SSET_SensorSerialNr] IN ({dataquery})
                                   ORDER BY [SSET_SensorSerialNr]";

            return builder.AddTemplate(query);
        }

        /// <summary>
        /// Query all testers ordered by serial number from the database
        /// </summary>
        /// <param name="dataquery"> Optional extra data query</param>
        /// <returns>Raw SpcQueryTemplate</returns>
        public static Template GetAllTestersOrderedBySerialNr(string dataquery)
        {
            var builder = new SqlBuilder();
            string query;

            if (string.IsNullOrEmpty(dataquery))
            {
                // There is no DISTINCT here, so each tester setting row gives one entry, even when
                // two rows share a serial number.
                query = $@"SELECT [TSET_TesterSettingNr] TesterSettingNr
                                           ,[TSET_TesterSerialNr] TesterSerialNr
                                     FROM [dbo].[TSET_TesterSetting] WITH (NOLOCK)
                                     ORDER BY [TSET_TesterSerialNr]";
                return builder.AddTemplate(query);
            }

            // The filter compares TSET_TesterSettingNr while the rows stay sorted by serial
            // number, so dataquery must yield setting numbers.
            query = $@"SELECT [TSET_TesterSettingNr] TesterSettingNr
                                           ,[TSET_TesterSerialNr] TesterSerialNr
                                     FROM [dbo].[TSET_TesterSetting] WITH (NOLOCK)
                                     WHERE [TSET_TesterSettingNr] IN ({dataquery})
                                     ORDER BY [TSET_TesterSerialNr]";

            return builder.AddTemplate(query);
        }

        /// <summary>
        /// Query all automations from the database
        /// </summary>
        /// <param name="dataquery"> Optional extra data query</param>
        /// <returns>Raw SpcQueryTemplate</returns>
        public static Template GetAllAutomationsOrderedByAutomationName(string dataquery)
        {
            var builder = new SqlBuilder();
            string query;

            if (string.IsNullOrEmpty(dataquery))
            {
                // Every automation is listed, used by a measurement or not;
                // GetAllAutomationsOrderedByBarcode returns the same four columns in barcode
                // order.
                query = $@"SELECT [MACR_AutomationNr] AutomationNr
                                           ,[MACR_AutomationName] AutomationName
                                           ,[MACR_ApplicationName] ApplicationName
                                           ,[MACR_BarCode] Barcode
                                     FROM [dbo].[MACR_Automations] WITH (NOLOCK)
                                     ORDER BY [MACR_AutomationName]";

                return builder.AddTemplate(query);
            }

            // dataquery is compared with MACR_AutomationNr, so it must yield automation numbers.
            query = $@"SELECT [MACR_AutomationNr] AutomationNr
                                           ,[MACR_AutomationName] AutomationName
                                           ,[MACR_ApplicationName] ApplicationName
                                           ,[MACR_BarCode] Barcode
                                     FROM [dbo].[MACR_Automations] WITH (NOLOCK)
                                     WHERE [MACR_AutomationNr] IN ({dataquery})
                                     ORDER BY [MACR_AutomationName]";

            return builder.AddTemplate(query);
        }

        /// <summary>
        /// Query all automations from the database ordered by barcode
        /// </summary>
        /// <param name="dataquery"> Optional extra data query</param>
        /// <returns>Raw SpcQueryTemplate</returns>
        public static Template GetAllAutomationsOrderedByBarcode(string dataquery)
        {
            var builder = new SqlBuilder();
            string query;

            if (string.IsNullOrEmpty(dataquery))
            {
                query = $@"SELECT [MACR_AutomationNr] AutomationNr
                                           ,[MACR_AutomationName] AutomationName
                                           ,[MACR_ApplicationName] ApplicationName
                                           ,[MACR_BarCode] Barcode
                                     FROM [dbo].[MACR_Automations] WITH (NOLOCK)
                                     ORDER BY [MACR_BarCode]";

                return builder.AddTemplate(query);
            }

            // Only the ORDER BY column differs from the name-ordered variant; the filter column is
            // again MACR_AutomationNr.
            query = $@"SELECT [MACR_AutomationNr] AutomationNr
                                           ,[MACR_AutomationName] AutomationName
                                           ,[MACR_ApplicationName] ApplicationName
                                           ,[MACR_BarCode] Barcode
                                     FROM [dbo].[MACR_Automations] WITH (NOLOCK)
                                     WHERE [MACR_AutomationNr] IN ({dataquery})
                                     ORDER BY [MACR_BarCode]";

            return builder.AddTemplate(query);
        }

        /// <summary>
        /// Query all field nrs and field names
        /// </summary>
        /// <returns>Raw SpcQueryTemplate</returns>
        public static Template GetAllFields() 
        {
            var builder = new SqlBuilder();
                
            // Every row of FIELD_Fields, unfiltered. The FIELD_Name values here are the names the
            // PIVOT in QueryFieldsPivotTable turns into columns, so they are the values prompt
            // names must match.
            string query = $@"SELECT [FIELD_FieldNr] FieldNr
                                         ,[FIELD_Name] FieldName
                                   FROM [dbo].[FIELD_Fields] WITH (NOLOCK)
                                   ORDER BY [FIELD_FieldNr]";

            return builder.AddTemplate(query);
        }

        /// <summary>
        /// Query field items for a specific field nr
        /// </summary>
        /// <param name="fieldnr">FieldNr for operation</param>
        /// <param name="dataquery"> Optional extra data query</param>
        /// <returns>Raw SpcQueryTemplate</returns>
        public static Template GetAllFieldItemsForFieldNr(int fieldnr, string dataquery)
        {
            var builder = new SqlBuilder();
            string query;

            if (string.IsNullOrEmpty(dataquery))
            {
                // The aliases come from nameof on FIELDItem, so renaming those properties renames
                // the aliases and Dapper keeps mapping rows onto FIELDItem. fieldnr is an int and
                // lands in the text as digits; there is no ORDER BY, so row order is left to the
                // server.
                query = $@"SELECT [FITM_FieldNr] {nameof(FIELDItem.FieldNr)}
                                           ,[FITM_ItemNr] {nameof(FIELDItem.ItemNr)}
                                           ,[FITM_Value] {nameof(FIELDItem.FieldValue)}
                                     FROM [dbo].[FITM_FieldItems] WITH (NOLOCK)
                                     WHERE [FITM_FieldNr] = {fieldnr}";

                return builder.AddTemplate(query);
            }

            // With dataquery the items of the field are further limited by their value text, e.g.
            // fieldnr 3 with dataquery 'SAND','CLAY' returns at most the items of field 3 holding
            // those two values.
            query = $@"SELECT [FITM_FieldNr] {nameof(FIELDItem.FieldNr)}
                                           ,[FITM_ItemNr] {nameof(FIELDItem.ItemNr)}
                                           ,[FITM_Value] {nameof(FIELDItem.FieldValue)}
                                     FROM [dbo].[FITM_FieldItems] WITH (NOLOCK)
                                     WHERE [FITM_FieldNr] = {fieldnr} AND [FITM_Value] IN ({dataquery})";

            return builder.AddTemplate(query);
        }

        /// <summary>
        /// Query distinct measurement items for any measurement field
        /// </summary>
        /// <param name="fieldname">Field name for operation</param>
        /// <param name="dataquery"> Optional extra data query for filtering</param>
        /// <returns>Raw SpcQueryTemplate</returns>
        public static Template GetDistinctMeasurementSearchvalues(string fieldname, string dataquery)
        {
            // fieldname is placed inside square brackets below, so it must be a plain column name
            // of MEAS_Measurements with no brackets or table alias of its own.
            var builder = new SqlBuilder();
            string query;

            if (string.IsNullOrEmpty(dataquery))
            {
                // Aliasing whatever column is asked for as MeasurementFieldValue lets every field
                // map onto one result property.
                query = $@"SELECT DISTINCT [{fieldname}] MeasurementFieldValue
                                     FROM [dbo].[MEAS_Measurements] WITH (NOLOCK)
                                     ORDER BY [{fieldname}]";

                return builder.AddTemplate(query);
            }

            // With a filter, dataquery is rewritten rather than wrapped: the prefix SELECT
            // DISTINCT {fieldname}, as GetSpcQueryPreResult writes it, becomes the bracketed
            // column with the MeasurementFieldValue alias. For MEAS_Remark, SELECT DISTINCT
            // MEAS_Remark FROM ... becomes SELECT DISTINCT [MEAS_Remark] MeasurementFieldValue
            // FROM .... The match is exact and case-sensitive; without it the text is used
            // unchanged and has no alias.
            query = dataquery.Replace($"SELECT DISTINCT {fieldname}", $"SELECT DISTINCT [{fieldname}] MeasurementFieldValue");

            return builder.AddTemplate(query);
        }

        #endregion

        #region Queries functions

        /// <summary>
        /// Query spc query results with filters from the database
        /// </summary>
        /// <param name="modelPrefilterItems">ModelPrefilterItems for operation</param>
        /// <returns>Raw GetSpcQueryResultCountWithFiltersSqlBuilderTemplate</returns>
        public static Template GetSpcQueryResultCountWithFiltersSqlBuilderTemplate(ModelPrefilterItems modelPrefilterItems)
        {
            // The same filter result feeds both the pivot join and the WHERE text, and the joins
            // below match the grid query, so the count covers exactly the rows the pages are drawn
            // from.
            ModelFilterResult modelFilter = FilterQueryConditions(modelPrefilterItems);

            // COUNT counts the rows the joins produce, one per joined measurement result row, so a
            // sample is counted once for each of its result rows rather than once per sample.
            string query = $@"SELECT COUNT(samples.SAMP_SampNr)
                                   FROM  dbo.[SAMP_Samples] samples WITH (NOLOCK)
                                   INNER JOIN dbo.[MEAS_Measurements] meas WITH (NOLOCK) ON samples.SAMP_SampNr = meas.MEAS_SampleNr
                                   INNER JOIN dbo.[MRES_MeasurementResults] mres WITH (NOLOCK) ON meas.MEAS_SampleNr = mres.MRES_SampleNr AND meas.MEAS_MeasurementNr = mres.MRES_MeasurementNr
                                   INNER JOIN dbo.[CURU_CurrentUserUnits] curu WITH (NOLOCK) ON mres.MRES_ResultNr = CURU_CurrentUserUnits_ResultNr
                                   LEFT JOIN dbo.[MHIS_MethodHistory] methodHistory WITH (NOLOCK) ON samples.SAMP_MethodHistoryNr = methodHistory.MHIS_MethodHistoryNr
                                   LEFT JOIN dbo.[FORM_Forms] forms WITH (NOLOCK) ON samples.SAMP_FormNr = forms.FORM_FormNr
                                   LEFT JOIN dbo.[UHIS_UserHistory] userhistory WITH (NOLOCK) ON userhistory.UHIS_UserHistoryNr = meas.MEAS_UserHistoryNr
                                   LEFT JOIN dbo.[SHIS_SensorSettingHistory] sensorSettingHistory WITH (NOLOCK) ON sensorSettingHistory.SHIS_SensorHistoryNr = meas.MEAS_SensorHistoryNr
                                   LEFT JOIN dbo.[THIS_TesterSettingHistory] testerSettingsHistory WITH (NOLOCK) ON testerSettingsHistory.THIS_TesterHistoryNr = meas.MEAS_TesterHistoryNr
                                   LEFT JOIN dbo.[RCOD_Resultcodes] resultCodes WITH (NOLOCK) ON resultCodes.RCOD_Index = meas.MEAS_ResultcodeIndex
                                   LEFT JOIN dbo.[RCGR_ResultcodeGroups] resultCodeGroups WITH (NOLOCK) ON resultCodeGroups.RCGR_ResultcodeGroupNr = resultCodes.RCOD_ResultcodeGroupNr
                                   LEFT JOIN dbo.[MACR_Automations] automations WITH (NOLOCK) ON automations.MACR_AutomationNr = meas.MEAS_AutomationNr
                                   {QueryFieldsPivotTable(modelFilter.FieldNamesSelectQuery, modelFilter.FieldNames, modelFilter.FieldNamesWhereCondition)}
                                   /**where**/";

            var builder = new SqlBuilder();
            var firstTemplate = builder.AddTemplate(query);

            if (!string.IsNullOrEmpty(modelFilter.QueryCriteria))
            {
                // QueryCriteria already has its OR groups in parentheses from OptimizeOrClauses,
                // so it goes in as a single clause.
                builder.Where(modelFilter.QueryCriteria);
            }

            return firstTemplate;
        }

        /// <summary>
        /// Query the query distinct result with filters from the database
        /// </summary>
        /// <param name="modelPrefilterItems">ModelPrefilterItems for operation</param>
        /// <param name="fieldname"> Field name</param>
        /// <returns>Query String</returns>
        public static string GetSpcQueryPreResult(ModelPrefilterItems modelPrefilterItems, string fieldname)
        {
            // Uses the same filter result as the grid, but returns a plain string instead of a
            // template; its SELECT DISTINCT {fieldname} prefix is the text
            // GetDistinctMeasurementSearchvalues and GetAllMethods look for when they rewrite a
            // dataquery.
            ModelFilterResult modelFilter = FilterQueryConditions(modelPrefilterItems);

            // fieldname goes in unbracketed and unaliased; the pivot join is appended with + after
            // the interpolated part, so its text follows the shared join chain exactly as in the
            // other two queries.
            string query = $@"SELECT DISTINCT {fieldname}
                      FROM  dbo.[SAMP_Samples] samples WITH (NOLOCK)
                      INNER JOIN dbo.[MEAS_Measurements] meas WITH (NOLOCK) ON samples.SAMP_SampNr = meas.MEAS_SampleNr
                      INNER JOIN dbo.[MRES_MeasurementResults] mres WITH (NOLOCK) ON meas.MEAS_SampleNr = mres.MRES_SampleNr AND meas.MEAS_MeasurementNr = mres.MRES_MeasurementNr 
                      INNER JOIN dbo.[CURU_CurrentUserUnits] curu WITH (NOLOCK) ON mres.MRES_ResultNr = CURU_CurrentUserUnits_ResultNr
                      LEFT JOIN dbo.[MHIS_MethodHistory] methodHistory WITH (NOLOCK) ON samples.SAMP_MethodHistoryNr = methodHistory.MHIS_MethodHistoryNr
                      LEFT JOIN dbo.[FORM_Forms] forms WITH (NOLOCK) ON samples.SAMP_FormNr = forms.FORM_FormNr
                      LEFT JOIN dbo.[UHIS_UserHistory] userhistory WITH (NOLOCK) ON userhistory.UHIS_UserHistoryNr = meas.MEAS_UserHistoryNr
                      LEFT JOIN dbo.[SHIS_SensorSettingHistory] sensorSettingHistory WITH (NOLOCK) ON sensorSettingHistory.SHIS_SensorHistoryNr = meas.MEAS_SensorHistoryNr
                      LEFT JOIN dbo.[THIS_TesterSettingHistory] testerSettingsHistory WITH (NOLOCK) ON testerSettingsHistory.THIS_TesterHistoryNr = meas.MEAS_TesterHistoryNr
                      LEFT JOIN dbo.[RCOD_Resultcodes] resultCodes WITH (NOLOCK) ON resultCodes.RCOD_Index = meas.MEAS_ResultcodeIndex
                      LEFT JOIN dbo.[RCGR_ResultcodeGroups] resultCodeGroups WITH (NOLOCK) ON resultCodeGroups.RCGR_ResultcodeGroupNr = resultCodes.RCOD_ResultcodeGroupNr
                      LEFT JOIN dbo.[MACR_Automations] automations WITH (NOLOCK) ON automations.MACR_AutomationNr = meas.MEAS_AutomationNr
                      " + QueryFieldsPivotTable(modelFilter.FieldNamesSelectQuery, modelFilter.FieldNames, modelFilter.FieldNamesWhereCondition);


            if (!string.IsNullOrEmpty(modelFilter.QueryCriteria))
            {
                //this is a little trick so that the simple filter for fieldvalues results in a nice string.
                //we have to write it into a where cause and must chop the first invalid " OR " part off
                if (modelFilter.QueryCriteria.StartsWith(" OR "))
                {
                    // Substring(4) drops exactly the four characters of " OR ", so " OR F1 = 'A'"
                    // becomes "F1 = 'A'". The prefix can only remain when OptimizeOrClauses found
                    // a single clause and returned the text untouched.
                    modelFilter.QueryCriteria = modelFilter.QueryCriteria.Substring(4);
                }

                // There is no SqlBuilder marker here, so the WHERE is appended by hand; with no
                // criteria the distinct values cover all joined rows.
                query += $@"
                   WHERE {modelFilter.QueryCriteria}";
            }


            return query;
        }

        /// <summary>
        /// Query the sample, measurement, and measurement results with filters and pagination
        /// </summary>
        /// <param name="modelPrefilterItems">ModelPrefilterItems for operation</param>
        /// <param name="modelResultEntityFilter">ModelResultEntityFilter for operation</param>
        /// <returns>Raw GetSpcQueryResultWithFiltersSqlBuilderTemplate</returns>
        public static Template GetSpcQueryResultWithFiltersSqlBuilderTemplate(ModelPrefilterItems modelPrefilterItems, ModelResultEntityFilter modelResultEntityFilter)
        {
            // A zero or negative StartIndex becomes 0, the number of rows skipped before the page.
            int fromItem = modelResultEntityFilter.StartIndex > 0 ? modelResultEntityFilter.StartIndex : 0;
            // EndIndex works as the page size, not as a last row number: zero or negative means 30
            // rows.
            int toItem = modelResultEntityFilter.EndIndex > 0 ? modelResultEntityFilter.EndIndex : 30;
            // The sort column is spliced into ORDER BY, so it is kept only when non-empty and made
            // solely of letters, digits, underscores, dots and square brackets, e.g.
            // meas.MEAS_StartDate or [FORM_Name]; anything else, such as a name with a space,
            // falls back to SAMP_SampNr.
            string sortingFieldName = !string.IsNullOrEmpty(modelResultEntityFilter.SortingFieldName) && Regex.IsMatch(modelResultEntityFilter.SortingFieldName, @"^[\w\.\[\]]+$") ? modelResultEntityFilter.SortingFieldName : "SAMP_SampNr";
            // Only DESC, in any letter case, gives a descending sort; null, empty or any other
            // text gives ASC.
            string sortingFieldValue = string.Equals(modelResultEntityFilter.SortingFieldValue, "DESC", StringComparison.OrdinalIgnoreCase) ? "DESC" : "ASC";
            // Built after the paging values, but before the query text, because the query needs
            // its pivot column lists and criteria.
            ModelFilterResult modelFilter = FilterQueryConditions(modelPrefilterItems);

            string query = $@"WITH dynamicTable AS
                                  (
                                   SELECT ROW_NUMBER() OVER(ORDER BY {sortingFieldName} {sortingFieldValue}) RowNr
                                         ,samples.SAMP_SampNr
                                         ,meas.MEAS_MeasurementNr
                                         ,meas.MEAS_Index
                                         ,mres.MRES_Export as MRES_Pict
                                         ,meas.MEAS_Disabled
                                         ,mres.MRES_ResultNr
                                         ,resultCodes.RCOD_ResultcodeDescription
                                         ,meas.MEAS_Percentage
                                         ,meas.MEAS_ResultcodeIndex
                                         ,meas.MEAS_StartDate
                                         ,meas.MEAS_StartTime
                                         ,meas.MEAS_EndDate
                                         ,meas.MEAS_EndTime
                                         ,meas.MEAS_TestTime
                                         ,mres.MRES_Correlation
                                         ,mres.MRES_Result
                                         ,mres.MRES_Result * mres.MRES_Correlation as MRES_CorrelatedResult
                                         ,mres.MRES_Export
                                         ,curu.CURU_CurrentUserUnit_UnitPicture
                                         ,curu.CURU_CurrentUserUnit_UnitFactor as MRES_UnitFactorResult
                                         ,curu.CURU_CurrentUserUnit_UnitName
                                         ,curu.CURU_CurrentUserUnit_Unit
                                         ,curu.CURU_CurrentUserUnit_UnitFactor
                                         ,resultCodeGroups.RCGR_ResultcodeGroupDescription
                                         ,meas.MEAS_Remark
                                         ,meas.MEAS_AutomationDesignation
                                         ,meas.MEAS_MatrixLocationsIdentifier
                                         ,methodHistory.MHIS_MethodNr
                                         ,methodHistory.MHIS_MethodHistoryNr
                                         ,methodHistory.MHIS_MethodName
                                         ,methodHistory.MHIS_MethodType
                                         ,methodHistory.MHIS_Destructive
                                         ,samples.SAMP_StartDate
                                         ,samples.SAMP_StartTime
                                         ,samples.SAMP_EndDate
                                         ,samples.SAMP_EndTime
                                         ,samples.SAMP_Remark
                                         ,forms.FORM_FormNr
                                         ,forms.FORM_Name
                                         ,forms.FORM_Description
                                         ,userhistory.UHIS_UserNr as USER_UserNr
                                         ,userhistory.UHIS_UserName as USER_UserName
                                         ,sensorSettingHistory.SHIS_SensorSerialNr
                                         ,testerSettingsHistory.THIS_TesterSerialNr
                                         ,automations.MACR_AutomationName
                                         {modelFilter.FieldsPivotTable}
                                   FROM  dbo.[SAMP_Samples] samples WITH (NOLOCK)
                                   INNER JOIN dbo.[MEAS_Measurements] meas WITH (NOLOCK) ON samples.SAMP_SampNr = meas.MEAS_SampleNr
                                   INNER JOIN dbo.[MRES_MeasurementResults] mres WITH (NOLOCK) ON meas.MEAS_SampleNr = mres.MRES_SampleNr AND meas.MEAS_MeasurementNr = mres.MRES_MeasurementNr 
                                   INNER JOIN dbo.[CURU_CurrentUserUnits] curu WITH (NOLOCK) ON mres.MRES_ResultNr = CURU_CurrentUserUnits_ResultNr
                                   LEFT JOIN dbo.[MHIS_MethodHistory] methodHistory WITH (NOLOCK) ON samples.SAMP_MethodHistoryNr = methodHistory.MHIS_MethodHistoryNr
                                   LEFT JOIN dbo.[FORM_Forms] forms WITH (NOLOCK) ON samples.SAMP_FormNr = forms.FORM_FormNr
                                   LEFT JOIN dbo.[UHIS_UserHistory] userhistory WITH (NOLOCK) ON userhistory.UHIS_UserHistoryNr = meas.MEAS_UserHistoryNr
                                   LEFT JOIN dbo.[SHIS_SensorSettingHistory] sensorSettingHistory WITH (NOLOCK) ON sensorSettingHistory.SHIS_SensorHistoryNr = meas.MEAS_SensorHistoryNr
                                   LEFT JOIN dbo.[THIS_TesterSettingHistory] testerSettingsHistory WITH (NOLOCK) ON testerSettingsHistory.THIS_TesterHistoryNr = meas.MEAS_TesterHistoryNr
                                   LEFT JOIN dbo.[RCOD_Resultcodes] resultCodes WITH (NOLOCK) ON resultCodes.RCOD_Index = meas.MEAS_ResultcodeIndex
                                   LEFT JOIN dbo.[RCGR_ResultcodeGroups] resultCodeGroups WITH (NOLOCK) ON resultCodeGroups.RCGR_ResultcodeGroupNr = resultCodes.RCOD_ResultcodeGroupNr
                                   LEFT JOIN dbo.[MACR_Automations] automations WITH (NOLOCK) ON automations.MACR_AutomationNr = meas.MEAS_AutomationNr
                                   {QueryFieldsPivotTable(modelFilter.FieldNamesSelectQuery, modelFilter.FieldNames, modelFilter.FieldNamesWhereCondition)}
                                   /**where**/)
                                   SELECT RowNr
                                         ,SAMP_SampNr
                                         ,MEAS_MeasurementNr
                                         ,MEAS_Index
                                         ,MRES_Pict
                                         ,MEAS_Disabled
                                         ,MRES_ResultNr
                                         ,RCOD_ResultcodeDescription
                                         ,MEAS_Percentage
                                         ,MEAS_StartDate
                                         ,MEAS_StartTime
                                         ,MEAS_EndDate
                                         ,MEAS_EndTime
                                         ,MEAS_TestTime
                                         ,MRES_Correlation
                                         ,MRES_Result
                                         ,MRES_Export
                                         ,CURU_CurrentUserUnit_UnitPicture
                                         ,MRES_CorrelatedResult
                                         ,MRES_UnitFactorResult
                                         ,CURU_CurrentUserUnit_Unit
                                         ,CURU_CurrentUserUnit_UnitName
                                         ,CURU_CurrentUserUnit_UnitFactor
                                         ,MEAS_Remark
                                         ,MEAS_AutomationDesignation
                                         ,MEAS_MatrixLocationsIdentifier
                                         ,MHIS_MethodHistoryNr
                                         ,MHIS_MethodNr
                                         ,MHIS_MethodName
                                         ,MHIS_MethodType
                                         ,MHIS_Destructive
                                         ,SAMP_StartDate
                                         ,SAMP_StartTime
                                         ,SAMP_EndDate
                                         ,SAMP_EndTime
                                         ,SAMP_Remark
                                         ,FORM_Name
                                         ,FORM_Description
                                         ,USER_UserName
                                         ,SHIS_SensorSerialNr
                                         ,THIS_TesterSerialNr
                                         ,RCGR_ResultcodeGroupDescription
                                         ,MACR_AutomationName
                                         {modelFilter.FieldPromptNames}
                                   FROM dynamicTable
                                   WHERE RowNr > {fromItem} AND RowNr < {fromItem + toItem + 1}";

            // Inside the CTE, MRES_CorrelatedResult is MRES_Result times MRES_Correlation, e.g.
            // 2.5 times 1.2 gives 3.0, MRES_UnitFactorResult is the unit factor itself, and
            // MRES_Export is read twice, once under the MRES_Pict alias.
            var builder = new SqlBuilder();
            var firstTemplate = builder.AddTemplate(query);

            if (!string.IsNullOrEmpty(modelFilter.QueryCriteria))
            {
                // Works through the same late resolution as in the count query; the criteria must
                // stay identical in both so the total matches the pages.
                builder.Where(modelFilter.QueryCriteria);
            }

            return firstTemplate;
        }

        #endregion

        #region Queries functions for creating, updating, and deleting
        /// <summary>
        /// Lists every saved query with the column list from
        /// QueryFieldNamesToModelQueryEntityMapper; QUER_Query and QUER_UnitSettings are not in
        /// that list and are read by TryGetUnitSettingsAndQuerySettingsForQueryNr instead.
        /// </summary>
        public static Template GetAllSPCQueriesSqlBuilderTemplate()
        {
            var builder = new SqlBuilder();

            var query = $@"SELECT {QueryFieldNamesToModelQueryEntityMapper()} 
                     FROM [dbo].[QUER_Queries] WITH (NOLOCK)";

            return builder.AddTemplate(query);
        }
        /// <summary>
        /// querynr is an int written into the text as digits; a number with no matching row deletes
        /// nothing.
        /// </summary>
        public static Template DeleteSPCQueryItem(int querynr)
        {
            var builder = new SqlBuilder();

            var query = $@"DELETE FROM [dbo].[QUER_Queries] WHERE [QUER_QueryNr] = {querynr}";

            return builder.AddTemplate(query);
        }
        /// <summary>
        /// Runs as one batch: inserts a row named Query, takes the highest QUER_QueryNr as the new
        /// row's number, renames that row to Query plus the number and selects it back with the
        /// mapper's columns. If the new row gets number 42, its name becomes Query 42 and the
        /// batch's last result set is that row.
        /// </summary>
        public static Template InsertSPCQueryItem(string reportname)
        {
            var builder = new SqlBuilder();

            var query = $@"INSERT INTO QUER_Queries (QUER_QueryName,QUER_ReportName)
                     VALUES ('Query',@reportname)
                     DECLARE @MAXNR int
					           DECLARE @QUERNAME nvarchar(200)
                     SET @MAXNR = (SELECT MAX(QUER_QueryNr) FROM [dbo].[QUER_Queries] WITH (NOLOCK))
					           SET @QUERNAME = 'Query '+CAST(@MAXNR as nvarchar)
					           UPDATE [dbo].[QUER_Queries]
					           SET QUER_QueryName = @QUERNAME
					           WHERE QUER_QueryNr = @MAXNR
                     SELECT {QueryFieldNamesToModelQueryEntityMapper()}
                     FROM [dbo].[QUER_Queries] WITH (NOLOCK)
                     WHERE QUER_QueryNr = @MAXNR";

            // Only reportname is a Dapper parameter; the anonymous property name must stay equal
            // to the @reportname marker in the text.
            return builder.AddTemplate(query, new { reportname });
        }
        /// <summary>
        /// Reads the settings columns the mapper leaves out, for one query number. The aliases come
        /// from nameof on ModelQueryEntityFull and ModelQueryEntitySettings, so the reading type
        /// needs QueryNr, UnitSettings and QuerySettings properties for Dapper to fill.
        /// </summary>
        public static Template TryGetUnitSettingsAndQuerySettingsForQueryNr(int querynr)
        {
            var builder = new SqlBuilder();

            var query = $@"SELECT [QUER_QueryNr] {nameof(ModelQueryEntityFull.QueryNr)}
                           ,[QUER_UnitSettings] {nameof(ModelQueryEntityFull.UnitSettings)}
                           ,[QUER_Query] {nameof(ModelQueryEntitySettings.QuerySettings)}
                     FROM [dbo].[QUER_Queries] WITH (NOLOCK)
                     WHERE [QUER_QueryNr]={querynr}";

            return builder.AddTemplate(query);
        }
        /// <summary>
        /// Returns every unit row with its own column names, unaliased, so Dapper's default mapping
        /// needs properties named like the CURU_ columns. The grid query joins this table on
        /// CURU_CurrentUserUnits_ResultNr.
        /// </summary>
        public static Template GetAllCurrentUserUnits()
        {
            var builder = new SqlBuilder();
            var query = @$"SELECT [CURU_CurrentUserUnits_ResultNr]
                           ,[CURU_CurrentUserUnit_UnitName]
                           ,[CURU_CurrentUserUnit_UnitFactor]
                           ,[CURU_CurrentUserUnit_UnitPicture]
                           ,[CURU_CurrentUserUnit_Unit]
                           ,[CURU_CurrentUserUnit_Decimals]
                     FROM [dbo].[CURU_CurrentUserUnits] WITH (NOLOCK)";

            return builder.AddTemplate(query);
        }
        /// <summary>
        /// Lists methods by their newest history row: the innermost subquery gathers history
        /// numbers that measurements reference, MAX grouped by MHIS_MethodNr keeps the latest one
        /// per method, and the outer query returns that row's name and order number. If method 5
        /// has measured history rows 10 and 14, the values of row 14 are shown.
        /// </summary>
        public static Template GetAllMethods(string dataquery)
        {
            var builder = new SqlBuilder();
            string query;

            if (string.IsNullOrEmpty(dataquery))
            {
                // The aliases come from nameof on MethodItem so Dapper maps each row onto its
                // properties; ORDER BY uses the raw column name.
                query = @$"SELECT  [MHIS_MethodNr] {nameof(MethodItem.MethodNr)}
	                            ,[MHIS_MethodName] {nameof(MethodItem.MethodName)}
	                            ,[MHIS_MethodOrderNr] {nameof(MethodItem.OrderNr)}
                       FROM [dbo].[MHIS_MethodHistory] WITH (NOLOCK)
                       WHERE [MHIS_MethodHistoryNr] IN (SELECT MAX([MHIS_MethodHistoryNr])
                                                        FROM [dbo].[MHIS_MethodHistory] WITH (NOLOCK)
                                                        WHERE [MHIS_MethodHistoryNr] IN (SELECT [MEAS_MethodHistoryNr]
                                                                                         FROM [MEAS_Measurements] WITH (NOLOCK))
			   		                                      GROUP BY [MHIS_MethodNr])
                       ORDER BY MHIS_MethodName";

                return builder.AddTemplate(query);
            }

            // The prefix searched for is what GetSpcQueryPreResult writes for MHIS_MethodNr;
            // swapping it for MEAS_MethodHistoryNr makes the text yield history numbers, which is
            // what the IN clause below compares. Without that exact prefix the text is used as is.
            var newdataquery = dataquery.Replace("SELECT DISTINCT MHIS_MethodNr", "SELECT DISTINCT MEAS_MethodHistoryNr");

            query = $@"SELECT  [MHIS_MethodNr] {nameof(MethodItem.MethodNr)}
	                            ,[MHIS_MethodName] {nameof(MethodItem.MethodName)}
	                            ,[MHIS_MethodOrderNr] {nameof(MethodItem.OrderNr)}
                       FROM [dbo].[MHIS_MethodHistory] WITH (NOLOCK)
                       WHERE [MHIS_MethodHistoryNr] IN (SELECT MAX([MHIS_MethodHistoryNr])
                                                        FROM [dbo].[MHIS_MethodHistory] WITH (NOLOCK)
                                                        WHERE [MHIS_MethodHistoryNr] IN ({newdataquery})
			   		                                      GROUP BY [MHIS_MethodNr])
                       ORDER BY MHIS_MethodName";

            return builder.AddTemplate(query);
        }


        #endregion

        #region Update queries 

        /// <summary>
        /// Overwrites every listed column of one saved query: the query text and unit settings come
        /// from the settings object, all other values and the row number from the entity.
        /// </summary>
        public static Template UpdateSPCQueryItem(ModelQueryEntity queryentity, ModelQueryEntitySettings queryentitysettings)
        {
            var builder = new SqlBuilder();
            var query = $@"UPDATE [dbo].[QUER_Queries]
                     SET [QUER_QueryName] = @Name
                        ,[QUER_CreationDate] = @CreationDate
                        ,[QUER_CreationTime] = @CreationTime
                        ,[QUER_ModificationDate] = @ModificationDate
                        ,[QUER_ModificationTime] = @ModificationTime
                        ,[QUER_Query] = @QuerySettings
                        ,[QUER_UserUnitSettings] = @UserUnitSettings
                        ,[QUER_UnitSettings] = @UnitSettings
                        ,[QUER_ReportName] = @ReportName
                     WHERE [QUER_QueryNr] = @QueryNr";

            // Dapper binds each @ marker to the anonymous object's property of the same name, so
            // renaming a property here or a marker above breaks the binding.
            return builder.AddTemplate(query,
                                       new
                                       {
                                           queryentity.Name,
                                           queryentity.CreationDate,
                                           queryentity.CreationTime,
                                           queryentity.ModificationDate,
                                           queryentity.ModificationTime,
                                           queryentitysettings.QuerySettings,
                                           queryentity.UserUnitSettings,
                                           queryentitysettings.UnitSettings,
                                           queryentity.ReportName,
                                           queryentity.QueryNr,
                                       });
        }
        /// <summary>
        /// Same update as the overload above, but all values come from one ModelQueryEntityFull,
        /// its Query property fills QUER_Query, and the target row is newQueryNr rather than the
        /// entity's own number, so a full entity can be written onto another row.
        /// </summary>
        public static Template UpdateSPCQueryItem(int newQueryNr, ModelQueryEntityFull modelQueryEntityFull)
        {
            var builder = new SqlBuilder();
            var query = $@"UPDATE [dbo].[QUER_Queries]
                     SET [QUER_QueryName] = @Name
                        ,[QUER_CreationDate] = @CreationDate
                        ,[QUER_CreationTime] = @CreationTime
                        ,[QUER_ModificationDate] = @ModificationDate
                        ,[QUER_ModificationTime] = @ModificationTime
                        ,[QUER_Query] = @Query
                        ,[QUER_UserUnitSettings] = @UserUnitSettings
                        ,[QUER_UnitSettings] = @UnitSettings
                        ,[QUER_ReportName] = @ReportName
                     WHERE [QUER_QueryNr] = @newQueryNr";

            return builder.AddTemplate(query,
                                       new
                                       {
                                           modelQueryEntityFull.Name,
                                           modelQueryEntityFull.CreationDate,
                                           modelQueryEntityFull.CreationTime,
                                           modelQueryEntityFull.ModificationDate,
                                           modelQueryEntityFull.ModificationTime,
                                           modelQueryEntityFull.Query,
                                           modelQueryEntityFull.UserUnitSettings,
                                           modelQueryEntityFull.UnitSettings,
                                           modelQueryEntityFull.ReportName,
                                           newQueryNr,
                                       });
        }
        /// <summary>
        /// Every result row of the one sample and measurement pair gets the flag.
        /// </summary>
        public static Template UpdateMeasurementExport(int samplenr, int measnr, bool export)
        {
            var builder = new SqlBuilder();

            // The bool is written as the digit 1 or 0, and both keys are ints, so the statement
            // text holds only digits as values.
            int exportnr = export ? 1 : 0;
            var query = $@"UPDATE [dbo].[MRES_MeasurementResults]
                     SET [MRES_Export] = {exportnr}
                     WHERE [MRES_SampleNr] = {samplenr} AND [MRES_MeasurementNr] = {measnr}";

            return builder.AddTemplate(query);

        }
        /// <summary>
        /// Deletes by the same sample and measurement number pair the grid rows carry as
        /// SAMP_SampNr and MEAS_MeasurementNr.
        /// </summary>
        public static Template DeleteSPCMeasurement(int sampleNr, int measurementNr)
        {
            var builder = new SqlBuilder();
            var query = $@"DELETE FROM [dbo].[MEAS_Measurements] WHERE [MEAS_SampleNr] = {sampleNr} AND [MEAS_MeasurementNr] = {measurementNr}";

            return builder.AddTemplate(query);
        }
        /// <summary>
        /// Deletes by MEAS_Index, the long key the grid returns in its MEAS_Index column.
        /// </summary>
        public static Template DeleteSPCMeasurementFromMeasurementIndex(long measurementIndex)
        {
            var builder = new SqlBuilder();
            var query = $@"DELETE FROM [dbo].[MEAS_Measurements] WHERE [MEAS_Index] = {measurementIndex}";

            return builder.AddTemplate(query);
        }

        #endregion

        #region Help functions
        /// <summary>
        /// Wraps each OR-separated part in parentheses while leaving AND parts together, so " F1 =
        /// 'A' AND F2 = 'B' OR F3 = 'C'" becomes "(F1 = 'A' AND F2 = 'B') OR (F3 = 'C')". Null or
        /// empty input comes back as it was.
        /// </summary>
        private static string OptimizeOrClauses(string querystring)
        {
            var optimizedstring = string.Empty;
            if (!string.IsNullOrEmpty(querystring))
            {
                // RemoveEmptyEntries drops the empty piece in front of a leading " OR ", so " OR a
                // OR b" yields only a and b and the result starts with "(a)".
                var splittedorclauses = querystring.Split(new string[] { " OR " }, StringSplitOptions.RemoveEmptyEntries);

                // With zero or one part the input is returned untouched, leading " OR " included,
                // which is why GetSpcQueryPreResult strips that prefix itself.
                if (splittedorclauses != null && splittedorclauses.Length > 1)
                {
                    var size = splittedorclauses.Length;

                    for (int i = 0; i < size; i++)
                    {
                        // Removes the space that clauses start with, since FilterQueryConditions
                        // writes each clause as " F = ...".
                        var trimmedItem = splittedorclauses[i].TrimStart(' ');

                        if (i == 0)
                            optimizedstring = $"({trimmedItem})";
                        else
                            optimizedstring += $" OR ({trimmedItem})";
                    }

                    return optimizedstring;
                }
            }

            return querystring;
        }
        #endregion

        #region Name methods and filter methods

        /// <summary>
        /// Walks the prefilter items in order and builds the WHERE text and the pivot lists in one
        /// ModelFilterResult. A selection item with a PreQueryString writes an equality on its
        /// field, joined to the text before it by AND when FilterClause is true and by OR
        /// otherwise; any other item adds its own QueryString. Example: selections F1 = A, then F2
        /// = O'B with FilterClause true, give " F1 = 'A' AND F2 = 'O''B'" and FieldNames [P1],[P2]
        /// for prompt names P1 and P2.
        /// </summary>
        public static ModelFilterResult FilterQueryConditions(ModelPrefilterItems modelPrefilterItems)
        {
            var modelFilterResult = new ModelFilterResult();
            // Cleared at the end of every pass, so it only tells whether the current item is a
            // selection.
            bool selectionForFieldExists = false;
            // Counts every item, selection or not, so only the very first item gets no AND or OR
            // in front.
            int index = 0;

            foreach (BaseQueryItem item in modelPrefilterItems.PreFilterItems)
            {
                if (item is BaseQueryItemSelection baseQueryItemSelection && baseQueryItemSelection.PreQueryString != null)
                {
                    selectionForFieldExists = true;

                    //filter for all fields with selected values (eg. samples: sampletype with filtervalues drilling core or sand)
                    string concat = index > 0 ? baseQueryItemSelection.FilterClause ? " AND" : " OR" : string.Empty;
                    // Overwritten, not appended, so after the loop it holds only the last
                    // selection's clause; QueryFieldsPivotTable uses it only to see whether any
                    // selection existed. Single quotes in the value are doubled so it stays one
                    // SQL string, O'B becoming 'O''B', and a null value gives ''.
                    modelFilterResult.FieldNamesWhereCondition = $"{concat} {baseQueryItemSelection.FieldName} = '{baseQueryItemSelection.SelectedValue?.ToString().Replace("'", "''")}'";

                    //eg. max(pivotTable.[Sample_Sampletype2]) Sampletype2,max(pivotTable.[Sample_Sampletype1]) Sampletype1
                    if (string.IsNullOrEmpty(modelFilterResult.FieldNamesSelectQuery))
                    {
                        // The PIVOT needs the prompt names as bracketed column names, and they
                        // must equal FIELD_Name values to receive data; the select list then
                        // renames each through MAX to its field name. Prompt Sample_Sampletype1
                        // with field Sampletype1 adds [Sample_Sampletype1] and
                        // ,max(pivotTable.[Sample_Sampletype1]) Sampletype1; the first name has no
                        // comma because it opens the IN list.
                        modelFilterResult.FieldNames += $"[{baseQueryItemSelection.PromptName}]";
                        modelFilterResult.FieldNamesSelectQuery += $",max(pivotTable.[{baseQueryItemSelection.PromptName}]) {baseQueryItemSelection.FieldName}";
                    }
                    else
                    {
                        // The duplicate check is a substring test on the select text, so a field
                        // whose name already appears in it, also as part of a longer name, adds no
                        // second pivot column.
                        if (!modelFilterResult.FieldNamesSelectQuery.Contains(baseQueryItemSelection.FieldName))
                        {
                            modelFilterResult.FieldNames += $",[{baseQueryItemSelection.PromptName}]";
                            modelFilterResult.FieldNamesSelectQuery += $",max(pivotTable.[{baseQueryItemSelection.PromptName}]) {baseQueryItemSelection.FieldName}";
                        }
                    }
                }

                //eg. sample_sampletype1 = 'SAND'
                modelFilterResult.QueryCriteria += selectionForFieldExists ? modelFilterResult.FieldNamesWhereCondition : item.QueryString;

                selectionForFieldExists = false;
                index = index + 1;
                // OR (sample_sampletype1 = 'SAND') OR (sample_sampletype2 = 'drilling core')
            }

            //add arbitrary field elements to query (eg. AaaaaSample_Sampletype1, AaaaaSample_Sampletype2)
            foreach (BaseQueryItem item in modelPrefilterItems.DynamicColumns)
            {
                // FieldsPivotTable qualifies each dynamic column with the join alias
                // fieldsPivotTable for the CTE select, and FieldPromptNames lists the bare name
                // for the grid's outer select. Dynamic columns never touch QueryCriteria.
                modelFilterResult.FieldsPivotTable += $",fieldsPivotTable.{item.FieldName}";
                modelFilterResult.FieldPromptNames += $",{item.FieldName}";

                // The first dynamic column always makes FieldNames non-empty, so
                // QueryFieldsPivotTable then emits the join these columns read from; the same
                // substring check keeps a field already filtered on from being pivoted twice.
                if (string.IsNullOrEmpty(modelFilterResult.FieldNamesSelectQuery))
                {
                    modelFilterResult.FieldNames += $"[{item.PromptName}]";
                    modelFilterResult.FieldNamesSelectQuery += $",max(pivotTable.[{item.PromptName}]) {item.FieldName}";
                }
                else
                {
                    if (!modelFilterResult.FieldNamesSelectQuery.Contains(item.FieldName))
                    {
                        modelFilterResult.FieldNames += $",[{item.PromptName}]";
                        modelFilterResult.FieldNamesSelectQuery += $",max(pivotTable.[{item.PromptName}]) {item.FieldName}";
                    }
                }
            }
            // Parentheses go around the OR groups only once every item is in; see
            // OptimizeOrClauses for the leading " OR " case.
            modelFilterResult.QueryCriteria = OptimizeOrClauses(modelFilterResult.QueryCriteria);

            return modelFilterResult;
        }
        /// <summary>
        /// Shared select list for saved-query rows, aliased with nameof on ModelQueryEntity so
        /// Dapper maps them by property name; GetAllSPCQueriesSqlBuilderTemplate and the final
        /// SELECT of InsertSPCQueryItem both use it.
        /// </summary>
        private static string QueryFieldNamesToModelQueryEntityMapper()
        {
            return $@"[QUER_QueryNr] {nameof(ModelQueryEntity.QueryNr)}
               ,[QUER_QueryName] {nameof(ModelQueryEntity.Name)}
               ,[QUER_CreationDate] {nameof(ModelQueryEntity.CreationDate)}
               ,[QUER_CreationTime] {nameof(ModelQueryEntity.CreationTime)}
               ,[QUER_ModificationDate] {nameof(ModelQueryEntity.ModificationDate)}
               ,[QUER_ModificationTime] {nameof(ModelQueryEntity.ModificationTime)}
               ,[QUER_UserUnitSettings] {nameof(ModelQueryEntity.UserUnitSettings)}
               ,[QUER_ReportName] {nameof(ModelQueryEntity.ReportName)}";
        }
        /// <summary>
        /// Builds the join that turns sample field items into columns. The innermost query lists
        /// each sample's field items with field name and item value; PIVOT with MAX makes one
        /// column per name in fieldNames; that result is joined to measurements and grouped by
        /// sample and measurement, where fieldNamesSelectQuery applies MAX again and renames each
        /// prompt column to its field name.
        /// </summary>
        public static string QueryFieldsPivotTable(string fieldNamesSelectQuery, string fieldNames, string fieldNamesWhereCondition)
        {
            string queryFieldsPivotTable = string.Empty;

            // Any selection filter makes this an INNER join, dropping samples without matching
            // pivot rows; with only dynamic columns a LEFT join keeps every row and leaves those
            // columns null.
            string existTypeOfJoin = !string.IsNullOrEmpty(fieldNamesWhereCondition) ? "INNER" : "LEFT";

            // When all three inputs are empty the result is empty text, so the caller's query gets
            // no pivot join and must then reference no fieldsPivotTable columns.
            if (!string.IsNullOrEmpty(fieldNames) || !string.IsNullOrEmpty(fieldNamesSelectQuery) || !string.IsNullOrEmpty(fieldNamesWhereCondition))
            {
                // The join matches on both sample and measurement number, so every measurement of
                // a sample gets a row with the same field values. The text refers to the aliases
                // samples and meas, so it only fits after the shared join chain of the grid, count
                // and pre-result queries.
                queryFieldsPivotTable = @$"{existTypeOfJoin} JOIN 
                   (
                     SELECT * FROM
                     (
                       SELECT pivotTable.SITM_SampleNr
                             ,meas.MEAS_MeasurementNr 
                             {fieldNamesSelectQuery}
                       FROM
                       (
                         SELECT * FROM
                         (
                           SELECT sfim.[SITM_SampleNr]
                                 ,sfim.[SITM_FieldNr]
                                 ,fieldItems.[FITM_Value]
                                 ,fieldFields.[FIELD_Name]
                           FROM [dbo].[SITM_SampleFieldItems] sfim WITH (NOLOCK)
                           LEFT JOIN [dbo].[FIELD_Fields] fieldFields WITH (NOLOCK) ON sfim.SITM_FieldNr = fieldFields.FIELD_FieldNr
                           LEFT JOIN [dbo].[FITM_FieldItems] fieldItems WITH (NOLOCK) ON fieldFields.FIELD_FieldNr = fieldItems.FITM_FieldNr AND sfim.SITM_ItemNr = fieldItems.FITM_ItemNr
                         ) t
                         PIVOT (MAX(FITM_Value) FOR FIELD_Name IN ({fieldNames})) as pivotTableName
                       ) pivotTable
                       LEFT JOIN [dbo].[MEAS_Measurements] meas WITH (NOLOCK) ON meas.MEAS_SampleNr = pivotTable.SITM_SampleNr 
                       GROUP BY SITM_SampleNr, MEAS_MeasurementNr
                     ) ts
                   ) AS fieldsPivotTable ON fieldsPivotTable.SITM_SampleNr = samples.SAMP_SampNr AND meas.MEAS_MeasurementNr = fieldsPivotTable.MEAS_MeasurementNr";
            }

            return queryFieldsPivotTable;
        }


        /// <summary>
        /// List of all dynamic column definitions for the data grids.
        /// </summary>
        public static List<Tuple<string, string, int, bool, bool,Type>> DataColumnDefinitions => new List<Tuple<string, string, int, bool, bool, Type>>
        {
            new Tuple<string, string, int, bool, bool,Type>("RowNr", Resources.ResultsColumn_RowNr, 50, false, true,typeof(long)),
            new Tuple<string, string, int, bool, bool,Type>("SAMP_SampNr", Resources.ResultsColumn_SampleNr, 70, false, true,typeof(int)),
            new Tuple<string, string, int, bool, bool,Type>("MEAS_MeasurementNr", Resources.ResultsColumn_MeasurementNr, 70, false, true,typeof(int)),
            new Tuple<string, string, int, bool, bool,Type>("MEAS_Index", Resources.ResultsColumn_MeasurementIndex, 0, false, false,typeof(long)),
            new Tuple<string, string, int, bool, bool,Type>("SAMP_StartDate", Resources.ResultsColumn_SampleStartDate, 110, true, true,typeof(string)),
            new Tuple<string, string, int, bool, bool,Type>("SAMP_StartTime", Resources.ResultsColumn_SampleStartTime, 90, true, true,typeof(string)),
            new Tuple<string, string, int, bool, bool,Type>("SAMP_EndDate", Resources.ResultsColumn_SampleEndDate, 110, true, true,typeof(string)),
            new Tuple<string, string, int, bool, bool,Type>("SAMP_EndTime", Resources.ResultsColumn_SampleEndTime, 90, true, true,typeof(string)),
            new Tuple<string, string, int, bool, bool,Type>("SAMP_Remark", Resources.ResultsColumn_SampleRemark, 250, true, true,typeof(string)),
            new Tuple<string, string, int, bool, bool,Type>("MEAS_StartDate", Resources.ResultsColumn_MeasStartDate, 110, true, true,typeof(string)),
            new Tuple<string, string, int, bool, bool,Type>("MEAS_StartTime", Resources.ResultsColumn_MeasStartTime, 90, true, true,typeof(string)),
            new Tuple<string, string, int, bool, bool,Type>("MEAS_EndDate", Resources.ResultsColumn_MeasEndDate, 110, true, true,typeof(string)),
            new Tuple<string, string, int, bool, bool,Type>("MEAS_EndTime", Resources.ResultsColumn_MeasEndTime, 90, true, true,typeof(string)),
            new Tuple<string, string, int, bool, bool,Type>("MEAS_TestTime", Resources.ResultsColumn_MeasurementTestTime, 90, true, true,typeof(string)),
            new Tuple<string, string, int, bool, bool,Type>("MEAS_Remark", Resources.ResultsColumn_MeasRemark, 250, true, true,typeof(string)),
            new Tuple<string, string, int, bool, bool,Type>("MEAS_AutomationDesignation", Resources.ResultsColumn_Designation, 150, true, true,typeof(string)),
            new Tuple<string, string, int, bool, bool,Type>("MEAS_MatrixLocationsIdentifier", Resources.ResultsColumn_MatrixLocation, 200, true, true,typeof(string)),
            new Tuple<string, string, int, bool, bool,Type>("MRES_Pict", Resources.ResultsColumn_Picture, 50, true, true,typeof(bool)),
            new Tuple<string, string, int, bool, bool,Type>("MEAS_Disabled", Resources.ResultsColumn_MeasDisabled, 50, true, true,typeof(bool)),
            new Tuple<string, string, int, bool, bool,Type>("MRES_ResultNr", Resources.ResultsColumn_ResultNr, 50, false, false,typeof(byte)),
            new Tuple<string, string, int, bool, bool,Type>("CURU_CurrentUserUnit_UnitName", Resources.ResultsColumn_MeasResultType, 100, true, true,typeof(string)),
            new Tuple<string, string, int, bool, bool,Type>("MRES_Correlation", Resources.ResultsColumn_MeasCorrelation, 0, false, false,typeof(double)),
            new Tuple<string, string, int, bool, bool,Type>("MRES_CorrelatedResult", Resources.ResultsColumn_MeasResult, 0, false, false,typeof(double)),
            new Tuple<string, string, int, bool, bool,Type>("MRES_Result", "", 0, false, false,typeof(double)),
            new Tuple<string, string, int, bool, bool,Type>("MRES_Export", Resources.ResultsColumn_MeasExport, 50, true, true,typeof(bool)),
            new Tuple<string, string, int, bool, bool,Type>("MRES_UnitFactorResult", Resources.ResultsColumn_MeasResult, 0, false, false,typeof(double)),
            new Tuple<string, string, int, bool, bool,Type>("CURU_CurrentUserUnit_UnitPicture", Resources.ResultsColumn_MeasResult, 90, true, true,typeof(string)),
            new Tuple<string, string, int, bool, bool,Type>("CURU_CurrentUserUnit_Unit", Resources.ResultsColumn_MeasResultUnit, 50, true, true,typeof(string)),
            new Tuple<string, string, int, bool, bool,Type>("CURU_CurrentUserUnit_UnitFactor", Resources.ResultsColumn_ResultUnitFactor, 0, false, false,typeof(string)),
            new Tuple<string, string, int, bool, bool,Type>("MHIS_MethodHistoryNr", "", 0, false, false,typeof(int)),
            new Tuple<string, string, int, bool, bool,Type>("MHIS_MethodNr", Resources.ResultsColumn_MethodNr, 70, true, true,typeof(int)),
            new Tuple<string, string, int, bool, bool,Type>("MHIS_MethodName", Resources.ResultsColumn_MethodName, 250, true, true,typeof(string)),
            new Tuple<string, string, int, bool, bool,Type>("MHIS_MethodType", Resources.ResultsColumn_MethodType, 150, true, true,typeof(string)),
            new Tuple<string, string, int, bool, bool,Type>("MHIS_Destructive", Resources.ResultsColumn_MethodDestructive, 50, true, true,typeof(bool)),
            new Tuple<string, string, int, bool, bool,Type>("FORM_Name", Resources.ResultsColumn_FormName, 250, true, true,typeof(string)),
            new Tuple<string, string, int, bool, bool,Type>("FORM_Description", Resources.ResultsColumn_FormDescription, 250, true, true,typeof(string)),
            new Tuple<string, string, int, bool, bool,Type>("USER_UserName", Resources.ResultsColumn_UserName, 150, true, true,typeof(string)),
            new Tuple<string, string, int, bool, bool,Type>("SHIS_SensorSerialNr", Resources.ResultsColumn_SensorSerialNr, 100, true, true,typeof(string)),
            new Tuple<string, string, int, bool, bool,Type>("THIS_TesterSerialNr", Resources.ResultsColumn_TesterSerialNr, 100, true, true,typeof(string)),
            new Tuple<string, string, int, bool, bool,Type>("RCOD_ResultcodeDescription", Resources.ResultsColumn_ResultcodeName, 250, true, true,typeof(string)),
            new Tuple<string, string, int, bool, bool,Type>("MEAS_Percentage", Resources.ResultsColumn_ResultcodePercentage, 50, true, true,typeof(string)),
            new Tuple<string, string, int, bool, bool,Type>("RCGR_ResultcodeGroupDescription", Resources.ResultsColumn_ResultcodeGroupname, 200, true, true,typeof(string)),
            new Tuple<string, string, int, bool, bool,Type>("MACR_AutomationName", Resources.ResultsColumn_Automation, 250, true, true,typeof(string))
        };
        #endregion
    }
}
