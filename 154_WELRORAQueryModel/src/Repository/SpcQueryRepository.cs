namespace WELRORA.QueryModel.Repository
{
	using System.Collections.Generic;
	using System.Linq;
    using Dapper;
    using WELRORA.QueryModel.Models;
    using WELRORA.QueryModel.UnitOfWork;

    /// <summary>
    /// SPC Query Repository
    /// </summary>
    /// <typeparam name="T">T</typeparam>
    public sealed class SpcQueryRepository<T> : ISpcQueryRepository<T> where T : class
	{
		/// <summary>
		/// Every method runs the SQL text it is given on the unit of work's connection. The
		/// repository builds no SQL and leaves connection state to the unit of work.
		/// </summary>
		private readonly ISpcQueryUnitOfWork _spcQueryUnitOfWork;


		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="spcQueryUnitOfWork">SPC Query Unit Of work</param>
		public SpcQueryRepository(ISpcQueryUnitOfWork spcQueryUnitOfWork)
		{
			// There is no null check here, so a null unit of work fails only at the first query.
			_spcQueryUnitOfWork = spcQueryUnitOfWork;
		}


		/// <summary>
		/// Gets the results count
		/// </summary>
		/// <param name="sqlQuery">sqlQuery</param>
		/// <param name="parameters">parameters</param>
		/// <returns>Results count</returns>
		public int GetSpcQueryResultsCount(string sqlQuery, object parameters)
		{
			// The count is the first column of the first row. A statement that returns no rows
			// gives 0.
			return _spcQueryUnitOfWork.Connection.Query<int>(sqlQuery, parameters).FirstOrDefault();
		}

        /// <summary>
        /// Update SPC Query
        /// </summary>
        public void UpdateSPCQueryItem(string sqlQuery, object parameters)
        {
            // The affected-row count is discarded, so an update that matches no rows returns
            // normally.
            _spcQueryUnitOfWork.Connection.Execute(sqlQuery, parameters);
        }

        /// <summary>
        /// Update measurement export
        /// </summary>
        public void UpdateMeasurementExport(string sqlQuery)
        {
            // This overload passes no parameters, so every value must already be written into the
            // SQL text.
            _spcQueryUnitOfWork.Connection.Execute(sqlQuery);
        }

        /// <summary>
        /// Delete selected spc query
        /// </summary>
        public void DeleteSPCQuery(string sqlQuery)
        {
            // No parameters are passed; the SQL text must already name the query to delete.
            _spcQueryUnitOfWork.Connection.Execute(sqlQuery);
        }

        /// <summary>
        /// Delete selected spc measurement
        /// </summary>
        public void DeleteSPCMeasurement(string sqlQuery)
        {
            // No parameters are passed; the SQL text must already name the measurement to delete.
            _spcQueryUnitOfWork.Connection.Execute(sqlQuery);
        }

        /// <summary>
        /// Gets the SPC queries
        /// </summary>
        /// <param name="sqlQuery">sqlQuery</param>
        /// <param name="sqlParameters">sqlParameters</param>
        /// <returns>SPC queries</returns>
        public IEnumerable<ModelQueryEntity> GetSpcQueries(string sqlQuery, object sqlParameters)
        {
            // Dapper maps columns to members by name and buffers the whole result before
            // returning. Columns with no matching member are ignored.
            return _spcQueryUnitOfWork.Connection.Query<ModelQueryEntity>(sqlQuery, sqlParameters);
        }

        /// <summary>
        /// Insert SPC Query
        /// </summary>
        public IEnumerable<ModelQueryEntity> InsertSPCQuery(string sqlQuery)
        {
            // This runs through Query rather than Execute, so the returned entities are only the
            // rows the statement itself selects or outputs.
            return _spcQueryUnitOfWork.Connection.Query<ModelQueryEntity>(sqlQuery);
        }

        /// <summary>
        /// Gets the SPC unit settings and queries settings
        /// </summary>
        /// <param name="sqlQuery">sqlQuery</param>
        /// <returns>SPC queries</returns>
        public IEnumerable<ModelQueryEntitySettings> TryGetUnitSettingsAndQuerySettingsForQueryNr(string sqlQuery)
		{
            // Nothing is caught despite the name; database errors reach the caller.
            return _spcQueryUnitOfWork.Connection.Query<ModelQueryEntitySettings>(sqlQuery);
        }

		/// <summary>
		/// Gets the SPC user units
		/// </summary>
		/// <param name="sqlQuery">sqlQuery</param>
		/// <param name="sqlParameters">sqlParameters</param>
		/// <returns>SPC user units</returns>
		public IEnumerable<ModelUserUnitEntity> GetSpcUserUnits(string sqlQuery, object sqlParameters)
		{
			return _spcQueryUnitOfWork.Connection.Query<ModelUserUnitEntity>(sqlQuery, sqlParameters);
		}

		/// <summary>
		/// Gets all methods
		/// </summary>
		/// <param name="sqlQuery">sqlQuery</param>
		/// <param name="sqlParameters">sqlParameters</param>
		/// <returns>All methods</returns>
		public IEnumerable<ModelMethodEntity> GetAllMethods(string sqlQuery, object sqlParameters)
		{
			return _spcQueryUnitOfWork.Connection.Query<ModelMethodEntity>(sqlQuery, sqlParameters);
		}

        /// <summary>
        /// Gets all fields
        /// </summary>
        /// <param name="sqlQuery">sqlQuery</param>
        /// <param name="sqlParameters">sqlParameters</param>
        /// <returns>All fields</returns>
        public IEnumerable<ModelFieldEntity> GetAllFields(string sqlQuery, object sqlParameters)
        {
            return _spcQueryUnitOfWork.Connection.Query<ModelFieldEntity>(sqlQuery, sqlParameters);
        }

        /// <summary>
        /// Gets all fieldItems for fieldNr
        /// </summary>
        /// <param name="sqlQuery">sqlQuery</param>
        /// <param name="sqlParameters">sqlParameters</param>
        /// <returns>All fieldItems</returns>
        public IEnumerable<ModelFieldItemEntity> GetAllFieldItemsForFieldNr(string sqlQuery, object sqlParameters)
        {
            return _spcQueryUnitOfWork.Connection.Query<ModelFieldItemEntity>(sqlQuery, sqlParameters);
        }

        /// <summary>
        /// Gets all forms
        /// </summary>
        /// <param name="sqlQuery">sqlQuery</param>
        /// <param name="sqlParameters">sqlParameters</param>
        /// <returns>All forms</returns>
        public IEnumerable<ModelFormEntity> GetAllForms(string sqlQuery, object sqlParameters)
		{
			return _spcQueryUnitOfWork.Connection.Query<ModelFormEntity>(sqlQuery, sqlParameters);
		}

		/// <summary>
		/// Gets all resultcodeGroups
		/// </summary>
		/// <param name="sqlQuery">sqlQuery</param>
		/// <param name="sqlParameters">sqlParameters</param>
		/// <returns>All resultcodeGroups</returns>
		public IEnumerable<ModelResultcodeGroupEntity> GetAllResultcodeGroups(string sqlQuery, object sqlParameters)
		{
			return _spcQueryUnitOfWork.Connection.Query<ModelResultcodeGroupEntity>(sqlQuery, sqlParameters);
		}

		/// <summary>
		/// Gets all resultcodes
		/// </summary>
		/// <param name="sqlQuery">sqlQuery</param>
		/// <param name="sqlParameters">sqlParameters</param>
		/// <returns>All resultcodes</returns>
		public IEnumerable<ModelResultcodeEntity> GetAllResultcodes(string sqlQuery, object sqlParameters)
		{
			return _spcQueryUnitOfWork.Connection.Query<ModelResultcodeEntity>(sqlQuery, sqlParameters);
		}

		/// <summary>
		/// Gets all users
		/// </summary>
		/// <param name="sqlQuery">sqlQuery</param>
		/// <param name="sqlParameters">sqlParameters</param>
		/// <returns>All users</returns>
		public IEnumerable<ModelUserEntity> GetAllUsers(string sqlQuery, object sqlParameters)
		{
			return _spcQueryUnitOfWork.Connection.Query<ModelUserEntity>(sqlQuery, sqlParameters);
		}

        /// <summary>
        /// Gets all sensors
        /// </summary>
        public IEnumerable<ModelSensorEntity> GetAllSensors(string sqlQuery, object sqlParameters)
        {
            return _spcQueryUnitOfWork.Connection.Query<ModelSensorEntity>(sqlQuery, sqlParameters);
        }

		/// <summary>
		/// Gets all testers
		/// </summary>
		/// <param name="sqlQuery">sqlQuery</param>
		/// <param name="sqlParameters">sqlParameters</param>
		/// <returns>All testers</returns>
		public IEnumerable<ModelTesterEntity> GetAllTesters(string sqlQuery, object sqlParameters)
		{
			return _spcQueryUnitOfWork.Connection.Query<ModelTesterEntity>(sqlQuery, sqlParameters);
		}

		/// <summary>
		/// Gets all automations
		/// </summary>
		/// <param name="sqlQuery">sqlQuery</param>
		/// <param name="sqlParameters">sqlParameters</param>
		/// <returns>All automations</returns>
		public IEnumerable<ModelAutomationEntity> GetAllAutomations(string sqlQuery, object sqlParameters)
		{
			return _spcQueryUnitOfWork.Connection.Query<ModelAutomationEntity>(sqlQuery, sqlParameters);
		}

		/// <summary>
		/// Gets distinct Measurement Searchvalues
		/// </summary>
		/// <param name="sqlQuery">sqlQuery</param>
		/// <param name="sqlParameters">sqlParameters</param>
		/// <returns>Measurementvalues</returns>
		public IEnumerable<ModelMeasurementValue> GetDistinctMeasurementSearchvalues(string sqlQuery, object sqlParameters)
		{
			return _spcQueryUnitOfWork.Connection.Query<ModelMeasurementValue>(sqlQuery, sqlParameters);
		}

		/// <summary>
		/// Gets the results
		/// </summary>
		/// <param name="sqlQuery">sqlQuery</param>
		/// <param name="parameters">parameters</param>
		/// <returns>Results</returns>
		public IEnumerable<object> GetSpcQueryResults(string sqlQuery, object parameters)
		{
			// With object as the type, Dapper returns its dynamic row objects. Each row exposes
			// whatever columns the SQL selects, read by name.
			return _spcQueryUnitOfWork.Connection.Query<object>(sqlQuery, parameters);
		}
	}
}
