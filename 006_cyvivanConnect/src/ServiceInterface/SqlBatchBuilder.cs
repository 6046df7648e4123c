/*
 * Builds and runs multi-row SQL batches: one SQL template is repeated for each data item, and each
 * item's parameter values are bound under names made unique per row. Callers set the template, an
 * optional separator, header, footer, data and a row mapper through the chaining With methods,
 * then call ExecuteBatch. ExecuteBatch splits the rows into chunks, builds one statement per chunk
 * and sums the affected-row counts. For Oracle and SQL Server each statement is wrapped in a BEGIN
 * ... END block.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using cyvivan.Connect.ServiceModel;
using ServiceStack;
using ServiceStack.OrmLite;

namespace cyvivan.Connect.ServiceInterface
{
    public class SqlBatchBuilder<T>
    {
        private class SqlBatchResult
        {
            public readonly string Statement;
            public readonly Dictionary<string, object> Parameters;

            public SqlBatchResult(string sql, Dictionary<string, object> parameters)
            {
                Statement = sql;
                Parameters = parameters;
            }
        }
        /// <summary>
        /// Holds the compiled placeholder regexes per parameter key. It is static for each closed T
        /// and shared across threads, hence the lock; key lookup ignores case, as the regexes
        /// themselves do.
        /// </summary>
        private static readonly Dictionary<string, Regex> s_regexCache = new Dictionary<string, Regex>(StringComparer.CurrentCultureIgnoreCase);
        private readonly IOrmLiteDbContext _dbContext;
        private string _sqlRepeatFragment;
        private string _sqlSepFragment;
        private string _sqlPreFragement;
        private string _sqlPostFragement;
        private Action<T, IDictionary<string, object>> _mapper;
        private IEnumerable<T> _data;

        public SqlBatchBuilder(IOrmLiteDbContext dbContext)
        {
            _dbContext = dbContext;
        }
        /// <summary>
        /// The command is required; a null separator becomes empty, so rows are then joined with
        /// nothing between them.
        /// </summary>
        public SqlBatchBuilder<T> WithMainSql(string sqlCommand, string sqlSep = null)
        {
            if (string.IsNullOrWhiteSpace(sqlCommand))
                throw new ArgumentException("message", nameof(sqlCommand));

            _sqlRepeatFragment = sqlCommand;
            _sqlSepFragment = sqlSep ?? string.Empty;

            return this;
        }

        public SqlBatchBuilder<T> WithPreSql(string sqlHeader)
        {
            _sqlPreFragement = sqlHeader;
            return this;
        }

        public SqlBatchBuilder<T> WithPostSql(string sqlFooter)
        {
            _sqlPostFragement = sqlFooter;
            return this;
        }

        public SqlBatchBuilder<T> WithData(IEnumerable<T> data)
        {
            _data = data;
            return this;
        }

        public SqlBatchBuilder<T> WithParams(Action<T, IDictionary<string, object>> paramValuesMapper)
        {
            _mapper = paramValuesMapper;
            return this;
        }

        /// <summary>
        /// Needs WithParams and WithMainSql to have been called first; the pre and post fragments
        /// are appended only when they contain non-blank text.
        /// </summary>
        private SqlBatchResult Build(IEnumerable<T> rows)
        {
            if (_mapper == null)
                throw new InvalidOperationException("Set mapper first.");

            if(_sqlRepeatFragment == null)
                throw new InvalidOperationException("Set sql command first.");

            var sqlParams = new Dictionary<String, object>();

            // The prefix comes from the connection's OrmLite dialect and names the final
            // parameters, whether the template wrote @ or :.
            var paramPrefix = _dbContext.ConnectionFactory.DialectProvider.ParamString;

            var stmtBuilder = new StringBuilder();

            //Start Statement Block
            if (_dbContext.DbType.IsIn(DbTypeEnum.Oracle, DbTypeEnum.MSSQL))
                stmtBuilder.AppendLine("BEGIN");

            if(!_sqlPreFragement.IsNullOrEmptyAfterTrim())
                stmtBuilder.Append(_sqlPreFragement);

            int i = 0;

            // One dictionary is reused for all rows and cleared before the mapper fills it again.
            var rowParams = new Dictionary<string, object>();
            foreach (var dataRow in rows)
            {
                rowParams.Clear();

                // The separator goes between rows only, never before the first.
                if (i > 0 && _sqlSepFragment != null)
                {
                    stmtBuilder.Append(_sqlSepFragment);
                }
                

                //Exec Statement
                var sqlRepeatFragmentTmp = _sqlRepeatFragment;

                //Call row mapper for this data record
                _mapper(dataRow, rowParams);

                //Replace parameters in sql with values from rowdata in this iteration
                foreach (var row in rowParams)
                {
                    // parameter names must have an postfix to longer parameter names win over shorter parameter names
                    // without postfix @param1 would replace also @param10 with @param10 => @param01 => Parameter name not found!
                    var colParam = $"{paramPrefix}{row.Key}_{i}";
                    // Placeholders carry a temporary marker instead of the prefix until all keys are replaced.
                    var colToken = $"\u0001{row.Key}_{i}";

                    // Trace for the third row (i = 2) with key "Id" on an "@" connection: ":id" in
                    // the template becomes the marked token "Id_2", later "@Id_2", and
                    // sqlParams["@Id_2"] gets the value.
                    sqlParams[colParam] = row.Value;

                    lock (s_regexCache)
                    {
                        // The marker works because each key regex requires a literal @ or : before
                        // the name, so text already substituted for one key cannot be matched
                        // again by a later key.
                        if (s_regexCache.TryGetValue(row.Key, out Regex regex))
                        {
                            sqlRepeatFragmentTmp = regex.Replace(sqlRepeatFragmentTmp, colToken);
                        }
                        else
                        {
                            var regex2 = new Regex($@"(@|:){row.Key}\b", RegexOptions.IgnoreCase);
                            s_regexCache[row.Key] = regex2;
                            sqlRepeatFragmentTmp = regex2.Replace(sqlRepeatFragmentTmp, colToken);
                        }
                    }
                }

                sqlRepeatFragmentTmp = sqlRepeatFragmentTmp.Replace("\u0001", paramPrefix);
                
                stmtBuilder.Append(sqlRepeatFragmentTmp);

                i++;
            }

            if (!_sqlPostFragement.IsNullOrEmptyAfterTrim())
                stmtBuilder.Append(_sqlPostFragement);

            // Closes the block opened for the same database types at the start.
            if (_dbContext.DbType.IsIn(DbTypeEnum.Oracle, DbTypeEnum.MSSQL))
                stmtBuilder.AppendLine("\r\nEND;");

            return new SqlBatchResult(stmtBuilder.ToString(), sqlParams);
        }

        public int ExecuteBatch(int batchSize)
        {
            if (_data == null)
                throw new InvalidOperationException("Data is missing.");

            return ExecuteBatch(_data, batchSize);
        }

        /// <summary>
        /// Null or empty input returns 0 without touching the database. Row numbering restarts in
        /// every chunk because Build is called per chunk; e.g. 5 rows with batchSize 2 give three
        /// statements of 2, 2 and 1 rows, each using suffixes _0 and _1 at most.
        /// </summary>
        public int ExecuteBatch(IEnumerable<T> rows, int batchSize)
        {
            if (rows.IsNullOrEmpty())
                return 0;

            int res = 0;
            foreach (var batch in rows.BatchesOf(batchSize))
            {
                var cmd = Build(batch);
                res += _dbContext.Connection.ExecuteNonQuery(cmd.Statement, cmd.Parameters);
            }

            return res;
        }
    }
}
