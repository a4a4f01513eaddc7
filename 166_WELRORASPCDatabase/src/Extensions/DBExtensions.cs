/*
 * Extension methods that convert between plain SQL Server connection strings and Entity Framework
 * entity connection strings, and that test whether a data source names a LocalDB instance.
 */
using System;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;
using WELRORA.SPCDatabase.Constants;

namespace WELRORA.SPCDatabase.Extensions
{
    public static class DBExtensions
    {
        public static string ToEntityConnectionString(this string sqlConnectionString)
        {
            // The provider is fixed to SqlClient, and the metadata points at the SPCDatabase
            // conceptual, storage and mapping resources embedded in any loaded assembly.
            EntityConnectionStringBuilder entityBuilder = new EntityConnectionStringBuilder
            {
                Provider = "System.Data.SqlClient",
                ProviderConnectionString = sqlConnectionString,
                Metadata = "res://*/SPCDatabase.csdl|res://*/SPCDatabase.ssdl|res://*/SPCDatabase.msl"
            };

            return entityBuilder?.ToString();
        }

        /// <summary>
        /// The provider (SQL Server) connection string inside an entity connection string.
        /// </summary>
        public static string ToSQLConnectionString(this string entityConnectionString) => new EntityConnectionStringBuilder(entityConnectionString).ProviderConnectionString;

        /// <summary>
        /// Returns false for a null or empty data source, otherwise true if it contains (localdb)\
        /// in any letter case, for example (LocalDB)\MSSQLLocalDB.
        /// </summary>
        public static bool IsLocalDb(this string datasource) => !string.IsNullOrEmpty(datasource) && datasource.IndexOf(DBConstants.LocalDb, StringComparison.OrdinalIgnoreCase) >= 0;

        public static SqlConnectionStringBuilder ToSqlConnectionStringBuilder(this string connectionstring) => new SqlConnectionStringBuilder(connectionstring);
    }
}
