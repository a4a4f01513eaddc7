// Stand-in for Dapper.SqlBuilder (SqlBuilder, SqlBuilder.Template), which is not served; written
// from the callers in WELRORA.QueryModel. A template's /**where**/ marker becomes
// "WHERE c1 AND c2 ..." from the builder's Where clauses (nothing when there are none), and its
// parameters are those of the template and of every clause.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Dapper
{
    public class SqlBuilder
    {
        private readonly List<string> _whereClauses = new List<string>();
        private readonly DynamicParameters _parameters = new DynamicParameters();

        public class Template
        {
            private readonly SqlBuilder _builder;
            private readonly string _sql;
            private readonly object _parameters;

            public Template(SqlBuilder builder, string sql, object parameters)
            {
                _builder = builder;
                _sql = sql;
                _parameters = parameters;
            }

            /// <summary>The SQL with its markers filled from the builder's clauses.</summary>
            public string RawSql
            {
                get
                {
                    string where = _builder._whereClauses.Count == 0 ? string.Empty : "WHERE " + string.Join(" AND ", _builder._whereClauses) + " ";
                    return Regex.Replace(_sql, @"/\*\*where\*\*/", where);
                }
            }

            /// <summary>The template's parameters together with those of the clauses.</summary>
            public object Parameters
            {
                get
                {
                    var parameters = new DynamicParameters(_parameters);
                    parameters.AddDynamicParams(_builder._parameters);
                    return parameters;
                }
            }
        }

        public Template AddTemplate(string sql, object parameters = null)
        {
            return new Template(this, sql, parameters);
        }

        /// <summary>Adds a condition; all conditions are joined with AND.</summary>
        public SqlBuilder Where(string sql, object parameters = null)
        {
            _whereClauses.Add("(" + sql + ")");
            if (parameters != null)
            {
                _parameters.AddDynamicParams(parameters);
            }
            return this;
        }
    }
}
