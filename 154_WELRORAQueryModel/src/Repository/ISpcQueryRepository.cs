/*
 * Declares the query model's data access. Each member takes a finished SQL string, and most also
 * take a parameter object. Each member either runs the SQL or returns typed rows of the model
 * entities.
 */
using System.Collections.Generic;
using WELRORA.QueryModel.Models;

namespace WELRORA.QueryModel.Repository
{
    /// <summary>
    /// Runs the SQL the query rules build on the unit of work's connection.
    /// </summary>
    public interface ISpcQueryRepository<T> where T : class
    {
        /// <summary>
        /// Returns a single scalar count rather than rows.
        /// </summary>
        int GetSpcQueryResultsCount(string sqlQuery, object parameters);
        void UpdateSPCQueryItem(string sqlQuery, object parameters);
        /// <summary>
        /// Takes no parameter object, so any values must already be written into the SQL text; the
        /// same holds for the next four members.
        /// </summary>
        void UpdateMeasurementExport(string sqlQuery);
        void DeleteSPCQuery(string sqlQuery);
        void DeleteSPCMeasurement(string sqlQuery);
        IEnumerable<ModelQueryEntity> GetSpcQueries(string sqlQuery, object sqlParameters);
        /// <summary>
        /// Returns query entities rather than nothing, so the SQL can give back the inserted query.
        /// </summary>
        IEnumerable<ModelQueryEntity> InsertSPCQuery(string sqlQuery);
        /// <summary>
        /// Returns the serialized query and unit settings blobs for the rows the SQL selects.
        /// </summary>
        IEnumerable<ModelQueryEntitySettings> TryGetUnitSettingsAndQuerySettingsForQueryNr(string sqlQuery);
        IEnumerable<ModelUserUnitEntity> GetSpcUserUnits(string sqlQuery, object sqlParameters);
        IEnumerable<ModelMethodEntity> GetAllMethods(string sqlQuery, object sqlParameters);
        IEnumerable<ModelFieldEntity> GetAllFields(string sqlQuery, object sqlParameters);
        IEnumerable<ModelFieldItemEntity> GetAllFieldItemsForFieldNr(string sqlQuery, object sqlParameters);
        IEnumerable<ModelFormEntity> GetAllForms(string sqlQuery, object sqlParameters);
        IEnumerable<ModelResultcodeGroupEntity> GetAllResultcodeGroups(string sqlQuery, object sqlParameters);
        IEnumerable<ModelResultcodeEntity> GetAllResultcodes(string sqlQuery, object sqlParameters);
        IEnumerable<ModelUserEntity> GetAllUsers(string sqlQuery, object sqlParameters);
        IEnumerable<ModelSensorEntity> GetAllSensors(string sqlQuery, object sqlParameters);
        IEnumerable<ModelTesterEntity> GetAllTesters(string sqlQuery, object sqlParameters);
        IEnumerable<ModelAutomationEntity> GetAllAutomations(string sqlQuery, object sqlParameters);
        /// <summary>
        /// Each row wraps one value as a plain object, because the measurement column can be of any
        /// type.
        /// </summary>
        IEnumerable<ModelMeasurementValue> GetDistinctMeasurementSearchvalues(string sqlQuery, object sqlParameters);
        /// <summary>
        /// Returns rows as plain objects, unlike the typed members above.
        /// </summary>
        IEnumerable<object> GetSpcQueryResults(string sqlQuery, object parameters);
    }
}
