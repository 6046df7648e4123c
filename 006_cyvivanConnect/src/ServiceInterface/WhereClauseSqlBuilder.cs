/*
 * Builds the WHERE text of a parameterized SQL query together with a case-insensitive variable
 * dictionary and a dictionary of argument values. Each filter either appends a line of the form "
 * and field op @n" or, for variable filters, stores its parameter list as a named variable. Values
 * never enter the SQL directly: AddParams rewrites each placeholder into the dialect's parameter
 * prefix plus a running index and records the value under that index, expanding collections into
 * comma-separated lists. A ReportFilter description is kept for every addition in order. Build
 * stores the finished text as the WHERE variable and hands the variables, descriptions and
 * arguments to WhereClauseInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using ServiceStack;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// OrmLite does not provide functionality for "dynamic" 'where' clauses like this.
    ///
    /// The main improvement here (imho) is the acceptance of "raw" sql statements
    /// so you can use more complex where clauses when using Join(..) or Where(sql).
    /// </summary>
    public class WhereClauseSqlBuilder
    {
        private static readonly Regex s_regexParams = new Regex(@"(?<!@)(@|:)\w+", RegexOptions.Compiled);

        private readonly StringBuilder _whereSb;

        private readonly ISqlDialectHelper _sqlDialectHelper;

        private readonly Dictionary<string, string>
            _vars = CreateEmptyVariableDic(); // Variables (if used / required)
        /// <summary>
        /// Keys are the string of the dictionary's count at the moment of insertion ("0", "1", …).
        /// They therefore stay unique and in order until Clear resets the count.
        /// </summary>
        private readonly Dictionary<string, object>
            _args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase); // Individual where params (defined inside 'where' string), and their values
        private readonly List<ReportFilter> _descriptions = new List<ReportFilter>(); // Anything added, in order

        #region common init ...

        public WhereClauseSqlBuilder(
            ISqlDialectHelper sqlDialectHelper,
            string whereStart = "where 1=1")
        {
            _whereSb = new StringBuilder(whereStart);
            _sqlDialectHelper = sqlDialectHelper;
        }
        #endregion

        #region properties ...

        public int Length => _whereSb.Length;
        public int Count => _descriptions.Count;
        #endregion


        #region action methods ...
        /// <summary>
        /// This also removes the start text given to the constructor and the TEMP and TOP defaults,
        /// not just what was added afterwards.
        /// </summary>
        public void Clear()
        {
            _whereSb.Clear();
            _vars.Clear();
            _descriptions.Clear();
            _args.Clear();
        }

        public bool TryAddMatchingFilterByName(InternalReport report, string fieldName, object value,
            ReportFilterOperator op = ReportFilterOperator.unspecified, bool checkFieldName = false)
        {
            var reportFilter = report.TryFindMatchingFilter(fieldName, checkFieldName);
            if (reportFilter != null)
            {
                AddFilter(reportFilter, value, op);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Add a report filter with given value to the sql string, name is the actual parameter name. Raw filterdefs don't have a field name to use which can be different from the parameter name.
        /// </summary>
        public void AddFilter(InternalReportFilter filter, object value,
            ReportFilterOperator op = ReportFilterOperator.unspecified)
        {
            // The filter's Variable flag decides whether the value becomes a named variable rather
            // than a condition in the WHERE text.
            Add(filter.Name, filter.FieldName, op, value, filter.DataType, filter.Variable);
        }

        public bool TryAddMatchingFilterById(InternalReport report, string id, object value, ReportFilterOperator op = ReportFilterOperator.unspecified)
        {
            var reportFilter = report.TryFindMatchingFilterById(id);
            if (reportFilter != null)
            {
                AddFilter(reportFilter, value, op);
                return true;
            }

            return false;
        }

        public WhereClauseSqlBuilder AddFilter(ReportFilter filter, string fieldName = null)
        {
            // The filter's own operator and value are used, and a null fieldName falls back to the
            // filter's Name inside Add.
            return Add(filter.Name, fieldName, filter.Operator, filter.Value, filter.DataType);
        }

        public WhereClauseSqlBuilder AddFilters(IEnumerable<ReportFilter> filters)
        {
            foreach (var filter in filters.Safe())
                AddFilter(filter);
            return this;
        }

        public WhereClauseSqlBuilder AddSql(ReportFilter description, string sql, params object[] args)
        {
            string newSql = AddParams(sql, args);

            _whereSb.AppendLine(newSql);
            _descriptions.Add(description);
            return this;
        }

        #endregion


        #region fluent adders ...

        public WhereClauseSqlBuilder AddParam(string name, object value, ReportFilterDataType dataType = ReportFilterDataType.unspecified)
        {
            var op = ReportFilterOperator.isIn;
            value = _sqlDialectHelper.ConvertValue(value, dataType, op);

            string newSql = AddParams(_sqlDialectHelper.ParamPrefix + '0' + " ", value);
            _vars[name] = newSql;
            // Unlike Add, the description stores the converted value's text rather than the raw
            // value.
            _descriptions.Add(new ReportFilter { Name = name, Operator = op, Value = value != null ? value.ToString() : null, DataType = dataType });

            return this;
        }

        public WhereClauseSqlBuilder AddParams(IDictionary<string, object> values)
        {
            foreach (var kv in values.Safe())
                AddParam(kv.Key, kv.Value);
            return this;
        }

        /// <summary>
        /// These values are stored as plain text and are not parameterized, and a null value stays
        /// null.
        /// </summary>
        public WhereClauseSqlBuilder AddVars(IDictionary<string, object> values)
        {
            foreach (var kv in values.Safe())
                _vars[kv.Key] = (kv.Value?.ToString());
            return this;
        }
        #endregion


        #region build ...
        public WhereClauseInfo Build()
        {
            // This overwrites any variable named WHERE, ignoring case, with the current text.
            // Build can be called again after more additions.
            _vars["WHERE"] = _whereSb.ToString();
            return new WhereClauseInfo(_sqlDialectHelper, _vars, _descriptions, _args);
        }
        #endregion


        public override string ToString()
        {
            return "[WhereClauseSqlBuilder] " + StringHelper.ConcatStrings(_descriptions.Select(f => f.ToString()));
        }


        #region helpers ...

        private WhereClauseSqlBuilder Add<T>(string name, string fieldName, ReportFilterOperator op, T value, ReportFilterDataType dataType, bool isVariable = false)
        {
            // An unspecified operator defaults to isIn, so the conditional in the description
            // below always yields the already normalized op.
            if (op == ReportFilterOperator.unspecified)
                op = ReportFilterOperator.isIn;

            if (isVariable)
            {
                AddParam(name, value, dataType);
            }
            else
            {
                fieldName = fieldName.WithDefault(name);
                object paramValue = _sqlDialectHelper.ConvertValue(value, dataType, op);

                string newSql = AddParams($" and {fieldName} {_sqlDialectHelper.GetOperatorAndParamSql(op)}", paramValue);

                // Negated conditions also let NULL fields pass. For example, a negated filter on
                // Status becomes " and (Status is null or Status … @3)".
                if (op.IsNegated())
                    newSql = " and (" + fieldName + " is null or " + newSql.Substring(" and ".Length) + ")";

                _whereSb.AppendLine(newSql);
                _descriptions.Add(new ReportFilter { Name = name, DataType = dataType, Operator = op == ReportFilterOperator.unspecified ? ReportFilterOperator.isIn : op, Value = value?.ToString() });
            }

            return this;
        }

        private string AddParams(string sql, params object[] args_src)
        {
            return s_regexParams.Replace(sql, m =>
            {
                var paramName = m.Value.Substring(1);

                object param;
                // Numeric placeholders refer to argument positions, and an index outside the
                // supplied arguments throws.
                if (int.TryParse(paramName, out var p))
                {
                    if (p < 0 || p >= args_src.Length)
                        throw new ArgumentOutOfRangeException(string.Format("Parameter '@{0}' specified but only {1} parameters supplied (in `{2}`)", p, args_src.Length, sql));
                    param = args_src[p];
                }
                else
                {
                    // Look for a property on one of the arguments with this name
                    var found = false;
                    param = null;
                    // Named placeholders take the value of a property with that name on the first
                    // argument that has one. If no argument has it, the placeholder is left in the
                    // text unchanged.
                    foreach (var o in args_src)
                    {
                        var pi = o.GetType().GetProperty(paramName);
                        if (pi != null)
                        {
                            param = pi.GetValue(o, null);
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                        return m.Value;
                }

                // Expand collections to parameter lists
                if ((param as System.Collections.IEnumerable) != null &&
                    (param as string) == null &&
                    (param as byte[]) == null)
                {
                    var sb = new StringBuilder();
                    foreach (var i in param as System.Collections.IEnumerable)
                    {
                        var indexName = _args.Count.ToString();
                        sb.Append((sb.Length == 0 ? _sqlDialectHelper.ParamPrefix : "," + _sqlDialectHelper.ParamPrefix) + indexName);
                        _args[indexName] = i;
                    }
                    return sb.ToString();
                }
                else
                {
                    var indexName = _args.Count.ToString();
                    _args[indexName] = param;
                    return _sqlDialectHelper.ParamPrefix + indexName;
                }
            });
        }
        #endregion

        #region static helpers ...
        protected static Dictionary<string, string> CreateEmptyVariableDic()
        {
            // Variable names ignore case. TEMP gives a uniquely named global temp-table name
            // per builder, and TOP defaults to empty.
            return new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase) {
                ["TEMP"] = "##TEMP_WS_" + Guid.NewGuid().ToString("N"),
                ["TOP"] = string.Empty
            };
        }
        #endregion
    }
}
