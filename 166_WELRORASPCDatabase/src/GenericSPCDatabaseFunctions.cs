/*
 * Static helpers that read facts about the SPC database through an Entity Framework context, and
 * one that stops the context tracking its loaded entities. The version comes from the GetDBVersion
 * stored procedure through an output parameter. The connection string, server name and database
 * name are read from the store connection behind the context's EntityConnection. Those three
 * readers catch any exception, pass it to HandleException and leave the out value at its preset:
 * null for the connection string, and the class constants for the server and database names.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;
using System.Diagnostics;

using WELRORA.UtilsManaged;

namespace WELRORA.SPCDatabase
{
    /// <summary>
    /// Methods shared by the whole database
    /// </summary>
    public class GenericSPCDatabaseFunctions
    {
        private const string serverNameString = ".\\SQLEXPRESS"; 
        private const string serverDatabaseString = "SPCDatabase";

        public static void GetDatabaseVersionNumber(SPCDatabaseEntities database, out int? databaseVersion)
        {
            var outputParam = new System.Data.Entity.Core.Objects.ObjectParameter("Databaseversion", typeof(int));
            database.GetDBVersion(outputParam);
            // Read the parameter only after GetDBVersion has run, because that call is what fills
            // its Value.
            databaseVersion = (int)outputParam.Value;

            Trace.WriteLine("Database version: " + databaseVersion.ToString());
        }
        public static void GetQueryCommandConnectionString(SPCDatabaseEntities database, out string querystring)
        {
            querystring = null;
            try
            {
                EntityConnection conn = (EntityConnection)(((System.Data.Entity.Infrastructure.IObjectContextAdapter)database).ObjectContext.Connection);
                if (conn != null)
                {
                    // If the store connection is not a SqlConnection, this cast throws, the catch
                    // handles it, and querystring stays null.
                    SqlConnection sqlConnection = (SqlConnection)conn.StoreConnection;
                    if (sqlConnection != null)
                    {
                        querystring = sqlConnection.ConnectionString;
                    }
                }
            }
            catch(Exception ex)
            {
                ex.HandleException();
            }            
        }

        public static void GetDatabaseServerName(SPCDatabaseEntities database, out string serverName)
        {
            // Preset to the constant so the caller still gets a server name when the connection
            // lookup throws.
            serverName = serverNameString;
            try
            {
                EntityConnection conn = (EntityConnection)(((System.Data.Entity.Infrastructure.IObjectContextAdapter)database).ObjectContext.Connection);
                if (conn != null)
                {
                    serverName = conn.StoreConnection.DataSource;
                }
            }
            catch(Exception ex)
            {
                ex.HandleException();
            }
        }
        public static void GetDatabaseName(SPCDatabaseEntities database, out string serverDatabase)
        {
            // Preset to the constant so the caller still gets a database name when the lookup
            // below throws.
            serverDatabase = serverDatabaseString;
            try
            {
                EntityConnection conn = (EntityConnection)(((System.Data.Entity.Infrastructure.IObjectContextAdapter)database).ObjectContext.Connection);
                if (conn != null)
                {
                    serverDatabase = conn.StoreConnection.Database;
                }
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
        }

        /// <summary>
        /// Detaches (and therefore removes) all the items in the database
        /// </summary>
        /// <param name="database"> the database to filter</param>
        public static void ClearEntities(SPCDatabaseEntities database)
        {
            var stateManager = database?.ObjectStateManager;
            if (stateManager is null)
            {
                return;
            }

            // The four flags together select every tracked entry; entries already in the Detached
            // state are left out.
            IEnumerable<System.Data.Entity.Core.Objects.ObjectStateEntry> entries = stateManager.GetObjectStateEntries(System.Data.Entity.EntityState.Added | System.Data.Entity.EntityState.Deleted | System.Data.Entity.EntityState.Modified | System.Data.Entity.EntityState.Unchanged);
            if (entries is null)
            {
                return;
            }
            foreach (var entry in entries)
            {
                // A detached entity is no longer tracked, so a later SaveChanges on this context
                // does not write its pending add, change or delete.
                database.Detach(entry.Entity);
            }
        }
    }
}
