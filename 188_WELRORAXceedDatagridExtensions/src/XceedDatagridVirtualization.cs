using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Xceed.Wpf.DataGrid;

using WELRORA.UtilsManaged;

namespace WELRORA.XceedDatagridExtensions
{
    /// <summary>
    /// Feeds a virtualizing grid (the query screen) from one view or table of the SQL Server database: item
    /// count, pages of rows, distinct values for the auto-filters, group counts and deletes, each under the
    /// grid's current auto-filter values and sort order. Unbound item properties are not database columns and
    /// are left out of filters and sorting. The connection is the application's Entity Framework (or SQL
    /// Server) connection string from its configuration file.
    /// </summary>
    public class XceedDatagridVirtualization
    {
        private readonly string _tableName;
        private readonly string _keyColumn;
        private readonly Dictionary<AsyncQueryInfo, CancellationTokenSource> _reads = new Dictionary<AsyncQueryInfo, CancellationTokenSource>();
        private string _keyTable;

        /// <param name="tableName">View or table the rows are read from, e.g. View_Query.</param>
        /// <param name="keyColumn">Column that identifies a row; it orders rows of equal sort values and is the key for deletes.</param>
        public XceedDatagridVirtualization(string tableName, string keyColumn)
        {
            _tableName = tableName;
            _keyColumn = keyColumn;
        }

        /// <summary>
        /// SQL text of all rows under the filters and sort order of the last count, with the filter values
        /// written in as literals, for callers that run it as plain text.
        /// </summary>
        public string CurrentQuery { get; private set; }

        public int ReadCount(object sender, QueryItemCountEventArgs e)
        {
            DataGridVirtualizingCollectionView view = e.CollectionView;
            CurrentQuery = "SELECT * FROM " + Quote(_tableName) + Where(BuildFilter(view, null, ToSqlLiteral)) + " ORDER BY " + OrderBy(view);
            var parameters = new List<SqlParameter>();
            string sql = "SELECT COUNT(*) FROM " + Quote(_tableName) + Where(BuildFilter(view, null, v => AddParameter(parameters, v)));
            using (SqlConnection connection = Open())
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.AddRange(parameters.ToArray());
                e.Count = Convert.ToInt32(command.ExecuteScalar());
            }
            return e.Count;
        }

        /// <summary>Reads the requested page on a worker thread and hands its rows (DataRowView) to EndQuery.</summary>
        public void AsyncReadData(object sender, QueryItemsEventArgs e)
        {
            AsyncQueryInfo info = e.AsyncQueryInfo;
            var parameters = new List<SqlParameter>();
            string sql = PageQuery(_tableName, BuildFilter(e.CollectionView, null, v => AddParameter(parameters, v)), OrderBy(e.CollectionView),
                AddParameter(parameters, info.StartIndex), AddParameter(parameters, info.RequestedItemCount));
            var cancel = new CancellationTokenSource();
            lock (_reads)
                _reads[info] = cancel;
            Task.Run(async () =>
            {
                object[] rows = new object[0];
                try
                {
                    using (SqlConnection connection = Open())
                    using (var command = new SqlCommand(sql, connection))
                    {
                        command.Parameters.AddRange(parameters.ToArray());
                        var table = new DataTable();
                        using (SqlDataReader reader = await command.ExecuteReaderAsync(cancel.Token))
                            table.Load(reader);
                        rows = table.DefaultView.Cast<object>().ToArray();
                    }
                }
                catch (Exception ex)
                {
                    if (!cancel.IsCancellationRequested)
                        ex.HandleException(false);
                }
                finally
                {
                    lock (_reads)
                        _reads.Remove(info);
                }
                if (!cancel.IsCancellationRequested)
                    info.EndQuery(rows);
            });
        }

        public void AbortReadData(object sender, QueryItemsEventArgs e)
        {
            lock (_reads)
            {
                if (_reads.TryGetValue(e.AsyncQueryInfo, out CancellationTokenSource cancel))
                    cancel.Cancel();
            }
        }

        /// <summary>
        /// The distinct values of the column in ascending order: of all rows, or (Filtered) of the rows that pass
        /// the filters of the other columns.
        /// </summary>
        public void ReadDistinctValues(object sender, QueryAutoFilterDistinctValuesEventArgs e, DistinctValuesConstraint constraint)
        {
            string field = e.ItemProperty.Name;
            if (IsUnbound(e.CollectionView, field))
                return;
            var parameters = new List<SqlParameter>();
            string filter = constraint == DistinctValuesConstraint.Filtered ? BuildFilter(e.CollectionView, field, v => AddParameter(parameters, v)) : "";
            string sql = "SELECT DISTINCT " + Quote(field) + " FROM " + Quote(_tableName) + Where(filter, Quote(field) + " IS NOT NULL") + " ORDER BY " + Quote(field);
            foreach (object[] row in ReadRows(sql, parameters))
                e.DistinctValues.Add(row[0]);
        }

        /// <summary>The values of the grouped column under the current filters, each with its number of rows.</summary>
        public void ReadDistinctValuesAndCounts(object sender, QueryGroupsEventArgs e)
        {
            string field = e.GroupFieldName;
            if (IsUnbound(e.CollectionView, field))
                return;
            var parameters = new List<SqlParameter>();
            string sql = "SELECT " + Quote(field) + ", COUNT(*) FROM " + Quote(_tableName) + Where(BuildFilter(e.CollectionView, null, v => AddParameter(parameters, v)))
                         + " GROUP BY " + Quote(field) + " ORDER BY " + Quote(field);
            foreach (object[] row in ReadRows(sql, parameters))
                e.ChildGroupNameCountPairs.Add(new KeyValuePair<object, int>(row[0] is DBNull ? null : row[0], Convert.ToInt32(row[1])));
        }

        /// <summary>
        /// Deletes the row behind the removed item from the table whose primary key is the key column (the
        /// view itself when no table has it); an item without a key is kept.
        /// </summary>
        public void DeleteData(object sender, DataGridRemovingItemEventArgs e)
        {
            object key = e.Item == null ? null : TypeDescriptor.GetProperties(e.Item)[_keyColumn]?.GetValue(e.Item);
            if (key == null || key is DBNull)
            {
                e.Cancel = true;
                return;
            }
            using (SqlConnection connection = Open())
            {
                if (_keyTable == null)
                {
                    const string keyTableSql = "SELECT TOP 1 QUOTENAME(k.TABLE_SCHEMA) + '.' + QUOTENAME(k.TABLE_NAME) "
                        + "FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS c JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE k "
                        + "ON k.CONSTRAINT_NAME = c.CONSTRAINT_NAME AND k.CONSTRAINT_SCHEMA = c.CONSTRAINT_SCHEMA "
                        + "WHERE c.CONSTRAINT_TYPE = 'PRIMARY KEY' AND k.COLUMN_NAME = @column";
                    using (var command = new SqlCommand(keyTableSql, connection))
                    {
                        command.Parameters.AddWithValue("@column", _keyColumn);
                        _keyTable = command.ExecuteScalar() as string ?? Quote(_tableName);
                    }
                }
                using (var command = new SqlCommand("DELETE FROM " + _keyTable + " WHERE " + Quote(_keyColumn) + " = @key", connection))
                {
                    command.Parameters.AddWithValue("@key", key);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The auto-filter of the view as one SQL condition ("" when nothing is filtered): per column the
        /// allowed values (NULL included), columns joined with AND, or with OR when the view's mode is Or.
        /// </summary>
        private static string BuildFilter(DataGridVirtualizingCollectionView view, string leaveOut, Func<object, string> sqlValue)
        {
            var filters = view.AutoFilterValues.Where(f => f.Key != leaveOut && !IsUnbound(view, f.Key));
            return BuildFilterCondition(filters, view.AutoFilterMode == AutoFilterMode.Or, sqlValue);
        }

        internal static string BuildFilterCondition(IEnumerable<KeyValuePair<string, IList>> filters, bool or, Func<object, string> sqlValue)
        {
            var conditions = new List<string>();
            foreach (KeyValuePair<string, IList> filter in filters)
            {
                List<object> values = filter.Value.Cast<object>().ToList();
                if (values.Count == 0)
                    continue;
                List<object> notNull = values.Where(v => v != null && !(v is DBNull)).ToList();
                var parts = new List<string>();
                if (notNull.Count > 0)
                    parts.Add(Quote(filter.Key) + " IN (" + string.Join(", ", notNull.Select(sqlValue)) + ")");
                if (notNull.Count < values.Count)
                    parts.Add(Quote(filter.Key) + " IS NULL");
                conditions.Add(parts.Count == 1 ? parts[0] : "(" + string.Join(" OR ", parts) + ")");
            }
            return conditions.Count == 0 ? "" : "(" + string.Join(or ? " OR " : " AND ", conditions) + ")";
        }

        internal static string PageQuery(string tableName, string filter, string orderBy, string start, string count)
        {
            return "SELECT * FROM " + Quote(tableName) + Where(filter) + " ORDER BY " + orderBy
                   + " OFFSET " + start + " ROWS FETCH NEXT " + count + " ROWS ONLY";
        }

        /// <summary>The view's sort order on database columns, then the key column so that pages do not overlap.</summary>
        private string OrderBy(DataGridVirtualizingCollectionView view)
        {
            IEnumerable<SortDescription> sorts = view.SortDescriptions.Where(s => !IsUnbound(view, s.PropertyName));
            return BuildOrderBy(sorts, _keyColumn);
        }

        internal static string BuildOrderBy(IEnumerable<SortDescription> sorts, string keyColumn)
        {
            List<SortDescription> list = sorts.Where(s => !string.IsNullOrEmpty(s.PropertyName)).ToList();
            IEnumerable<string> parts = list.Select(s => Quote(s.PropertyName) + (s.Direction == ListSortDirection.Descending ? " DESC" : " ASC"));
            if (list.All(s => s.PropertyName != keyColumn))
                parts = parts.Concat(new[] { Quote(keyColumn) + " ASC" });
            return string.Join(", ", parts);
        }

        /// <summary>A value written into SQL text: strings quoted with quotes doubled, numbers and dates invariant.</summary>
        internal static string ToSqlLiteral(object value)
        {
            switch (value)
            {
                case null:
                case DBNull _:
                    return "NULL";
                case bool b:
                    return b ? "1" : "0";
                case DateTime d:
                    return "'" + d.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
                case double _:
                case float _:
                    return ((IFormattable)value).ToString("R", CultureInfo.InvariantCulture);
                case decimal _:
                case byte _:
                case short _:
                case int _:
                case long _:
                    return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
                default:
                    return "N'" + Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''") + "'";
            }
        }

        private static string Where(params string[] conditions)
        {
            string[] parts = conditions.Where(c => !string.IsNullOrEmpty(c)).ToArray();
            return parts.Length == 0 ? "" : " WHERE " + string.Join(" AND ", parts);
        }

        private static string AddParameter(List<SqlParameter> parameters, object value)
        {
            string name = "@p" + parameters.Count.ToString(CultureInfo.InvariantCulture);
            parameters.Add(new SqlParameter(name, value ?? DBNull.Value));
            return name;
        }

        internal static string Quote(string name) => "[" + name.Replace("]", "]]") + "]";

        private static bool IsUnbound(DataGridCollectionViewBase view, string field) =>
            view.ItemProperties.FirstOrDefault(p => p.Name == field) is DataGridUnboundItemProperty;

        private static List<object[]> ReadRows(string sql, List<SqlParameter> parameters)
        {
            var rows = new List<object[]>();
            using (SqlConnection connection = Open())
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.AddRange(parameters.ToArray());
                using (SqlDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
            }
            return rows;
        }

        /// <summary>Opens the database of the application's first Entity Framework (else SQL Server) connection string.</summary>
        private static SqlConnection Open()
        {
            ConnectionStringSettings[] settings = ConfigurationManager.ConnectionStrings.Cast<ConnectionStringSettings>().ToArray();
            ConnectionStringSettings entity = settings.FirstOrDefault(s => s.ProviderName == "System.Data.EntityClient");
            string connectionString = null;
            if (entity != null)
            {
                var builder = new DbConnectionStringBuilder { ConnectionString = entity.ConnectionString };
                if (builder.TryGetValue("provider connection string", out object inner))
                    connectionString = inner as string;
            }
            connectionString = connectionString
                               ?? settings.FirstOrDefault(s => s.ProviderName == "System.Data.SqlClient" && s.Name != "LocalSqlServer")?.ConnectionString
                               ?? throw new InvalidOperationException("The application configuration holds no SQL Server connection string.");
            var connection = new SqlConnection(connectionString);
            connection.Open();
            return connection;
        }
    }
}
