using System;
using System.Data;
using System.Data.Common;

namespace UtilsSQLServer.ColumnDependentRawExecution
{
    /// <summary>
    /// Runs raw SQL against the SPC database only when a column is present, so that one statement
    /// can serve databases of different versions (a column added by an upgrade script).
    /// </summary>
    public static class ColumnDependentCommand
    {
        /// <summary>True when the table (e.g. "dbo.MEAS_Measurements") has the named column.</summary>
        public static bool ColumnExists(DbConnection connection, string tableName, string columnName)
        {
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT COL_LENGTH(@table, @column)";
                AddParameter(command, "@table", tableName);
                AddParameter(command, "@column", columnName);
                bool wasClosed = connection.State == ConnectionState.Closed;
                if (wasClosed)
                {
                    connection.Open();
                }
                try
                {
                    object length = command.ExecuteScalar();
                    return length != null && length != DBNull.Value;
                }
                finally
                {
                    if (wasClosed)
                    {
                        connection.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Executes the command text when the column exists and returns the rows affected;
        /// returns null without executing when it does not.
        /// </summary>
        public static int? ExecuteIfColumnExists(DbConnection connection, string tableName, string columnName, string commandText)
        {
            if (!ColumnExists(connection, tableName, columnName))
            {
                return null;
            }
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = commandText;
                bool wasClosed = connection.State == ConnectionState.Closed;
                if (wasClosed)
                {
                    connection.Open();
                }
                try
                {
                    return command.ExecuteNonQuery();
                }
                finally
                {
                    if (wasClosed)
                    {
                        connection.Close();
                    }
                }
            }
        }

        private static void AddParameter(DbCommand command, string name, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }
    }
}
