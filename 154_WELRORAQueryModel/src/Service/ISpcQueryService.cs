/*
 * Defines the data operations the SPC query screens need: stored queries, the choices offered in
 * the filter, and counts and pages of results. Most filter-choice members return an
 * Action<BaseQueryItemSelection> instead of a list, so the caller applies the returned action to a
 * selection item. The type parameter T is constrained to classes.
 */
using System;
using System.Collections.Generic;
using WELRORA.QueryModel.Models;

namespace WELRORA.QueryModel.Service
{
    /// <summary>
    /// The SPC query operations the query screens use: stored queries, filter choices and query results.
    /// </summary>
    public interface ISpcQueryService<T> where T : class
    {
        /// <summary>
        /// The prefilter view model calls this first and then calls GetSpcQueryResult with the same
        /// prefilter items.
        /// </summary>
        int GetSpcQueryResultCount(ModelPrefilterItems modelPrefilterItems);
        bool UpdateSPCQueryItem(ModelQueryEntity queryentity, ModelQueryEntitySettings queryentitysettings);
        /// <summary>
        /// This overload takes the same ModelQueryEntityFull type that ImportSPCQuery returns.
        /// </summary>
        bool UpdateSPCQueryItem(int newQueryNr, ModelQueryEntityFull modelQueryEntityFull);
        bool UpdateMeasurementExport(int samplenr, int measnr, bool export);
        bool DeleteSPCQuery(int querynr);
        bool DeleteSPCMeasurement(int sampleNr, int measurementNr);
        bool DeleteSPCMeasurementFromMeasurementIndex(long measurementIndex);
        /// <summary>
        /// The query settings and unit settings arrive as byte arrays, and the target is a complete
        /// path that includes the base directory.
        /// </summary>
        bool ExportSPCQuery(ModelQueryEntity modelQueryEntity, byte[] selectedSpcQuerySettings, byte[] selectedSpcQueryUnitSettings, string queryFileNameWithBaseDir);
        ModelQueryEntityFull ImportSPCQuery(string queryFileNameWithBaseDir);
        List<ModelQueryEntity> GetAllSpcQueries();
        /// <summary>
        /// Returns a list of queries rather than only the new one.
        /// </summary>
        List<ModelQueryEntity> InsertSPCQuery(string reportname);
        ModelQueryEntitySettings TryGetUnitSettingsAndQuerySettingsForQueryNr(int querynr);
        List<ModelUserUnitEntity> GetAllCurrentUserUnits();
        Action<BaseQueryItemSelection> GetAllMethodsAction();
        List<ModelFieldEntity> GetAllFields();
        Action<BaseQueryItemSelection> GetAllFieldItemsFromFieldNrAction(int fieldnr);
        Action<BaseQueryItemSelection> GetAllFormsOrderedByNameAction();
        Action<BaseQueryItemSelection> GetAllFormsOrderedByDescriptionAction();
        Action<BaseQueryItemSelection> GetAllResultcodeGroupsAction();
        Action<BaseQueryItemSelection> GetAllResultcodesAction();
        Action<BaseQueryItemSelection> GetAllUsersAction();
        Action<BaseQueryItemSelection> GetAllSensorsAction();
        Action<BaseQueryItemSelection> GetAllTestersOrderedBySerialNrAction();
        Action<BaseQueryItemSelection> GetAllAutomationsOrderedByAutomationNameAction();
        Action<BaseQueryItemSelection> GetAllAutomationsOrderedByBarcodeAction();
        Action<BaseQueryItemSelection> GetDistinctMeasurementSearchvaluesAction(string fieldname);
        /// <summary>
        /// The view model passes a page filter that starts at index 0, ends at index 30 and sorts
        /// "ASC" by default. It treats a null return as an empty list.
        /// </summary>
        IEnumerable<Object> GetSpcQueryResult(ModelPrefilterItems modelPrefilterItems, ModelResultEntityFilter modelResultEntityFilter);
    }
}
