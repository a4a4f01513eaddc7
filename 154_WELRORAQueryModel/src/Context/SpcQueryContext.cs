using System.Data;
using System.Data.SqlClient;

namespace WELRORA.QueryModel.Context
{
    /// <summary>Gives the connections to the SPC database.</summary>
    public interface ISpcQueryContext
    {
        IDbConnection GetConnection();
    }

    /// <summary>Connections to the SPC database on SQL Server, from the program's connection string.</summary>
    public sealed class SpcQueryContext : ISpcQueryContext
    {
        private readonly string _connectionString;

        public SpcQueryContext(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>A new, closed connection.</summary>
        public IDbConnection GetConnection()
        {
            return new SqlConnection(_connectionString);
        }
    }
}
