/*
 * Extension helpers for database access on OrmLite connections and contexts. They map entity
 * instances to global id type codes, choose the parameter prefix per database type, build numbered
 * parameter lists for IN clauses, run scripts and multi-result queries, and screen raw SQL
 * fragments for blocked words. The GetReferences methods expand @name placeholders through Eval
 * from SqlTemplateExtensions before the query runs, then group the rows into key and list pairs.
 * Oracle detection comes in two forms: one reads the connection's dialect provider name, the other
 * reads DbTypeEnum, where Privoria49 also counts as Oracle. The version checks read the DbVersion
 * string of cyvivanConnectState.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using ServiceStack;
using ServiceStack.OrmLite;
using ServiceStack.OrmLite.Dapper;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public static class DbExtensions
    {
        /// <summary>
        /// Checks run in the order written and the first matching type wins. Any other object falls
        /// through to PersonType, and so does null, which IsInstanceOfType never matches. Only
        /// CourseDate looks at fieldName, compared without case: "venueid" gives VenuesType,
        /// "LecturerId" gives LecturerType, and any other name or null gives TmpType.
        /// </summary>
        public static string GetGlobalIdTypeCode(this object instance, string fieldName = null)
        {
            if (typeof(CourseStatus).IsInstanceOfType(instance)) return GlobalId.CourseType;
            if (typeof(InternalOrderDetail).IsInstanceOfType(instance)) return GlobalId.CourseType;
            if (typeof(Lecturer).IsInstanceOfType(instance)) return GlobalId.LecturerType;
            if (typeof(Venue).IsInstanceOfType(instance)) return GlobalId.VenuesType;

            if (typeof(CourseDate).IsInstanceOfType(instance))
            {
                if ("VenueId".EqualsIgnoreCase(fieldName))
                    return GlobalId.VenuesType;

                if ("LecturerId".EqualsIgnoreCase(fieldName))
                    return GlobalId.LecturerType;

                return GlobalId.TmpType;
            }

            if (typeof(Category).IsInstanceOfType(instance))
                return GlobalId.CategoriesType;

            if (typeof(Qualification).IsInstanceOfType(instance))
                return GlobalId.CategoriesType;

            if (typeof(ImageContainer).IsInstanceOfType(instance))
                return GlobalId.ImageType;

            return GlobalId.PersonType;
        }

        #region SESSION / CONNECTION

        public static void ExecuteScript(this IDbConnection db, string script)
        {
            // Splits on GO as a standalone word; the lookarounds keep a bracketed [GO] identifier
            // intact. Each piece runs as its own statement; empty or whitespace pieces, such as
            // the one after a trailing GO, are skipped.
            foreach (var sql in Regex.Split(script, @"\b(?<!\[)GO(?!\])\b", RegexOptions.IgnoreCase))
            {
                if (string.IsNullOrWhiteSpace(sql)) continue;
                db.ExecuteSql(sql);
            }
        }

        /// <summary>
        /// Runs the query through Dapper on the context's connection, inside its current
        /// transaction if one is set. Each row becomes a dictionary with case-insensitive keys,
        /// optionally camel-cased. A null result becomes an empty sequence through Safe, and rows
        /// that are not dictionaries come out as null entries. Cloning is deferred until the result
        /// is enumerated.
        /// </summary>
        public static IEnumerable<IDictionary<string, object>> DynamicQuery(this IOrmLiteDbContext dbContext, string sql, object param = null, bool camelCaseKeys = false)
        {
            return dbContext.Connection.Query(sql, param, dbContext.Connection.Transaction)
                .Safe()
                .Select(x => x is IDictionary<string, object> item
                    ? item.Clone(StringComparer.OrdinalIgnoreCase, camelCaseKeys)
                    : null);
        }

        public static bool IsOracle(this IDbConnection conn)
        {
            // Matches on the dialect provider's ToString text, so any provider whose name contains
            // "oracle" in any case counts. Unlike the context overload, it ignores DbTypeEnum.
            return conn.GetDialectProvider().ToString().ToLower().Contains("oracle");
        }

        public static bool IsOracle(this IOrmLiteDbContext dbContext)
        {
            return dbContext.DbType.IsOracle();
        }

        public static bool IsOracle(this DbTypeEnum dbType)
        {
            // Privoria49 and Oracle both count as Oracle, so they share the ":" parameter prefix.
            return dbType.IsIn(DbTypeEnum.Privoria49, DbTypeEnum.Oracle);
        }

        public static DbTypeEnum NormalizeOracle(this DbTypeEnum dbType)
        {
            // Folds Oracle into Privoria49 so both can be handled as one case; every other value
            // passes through unchanged.
            return dbType == DbTypeEnum.Oracle ? DbTypeEnum.Privoria49 : dbType;
        }

        public static string GetParamPrefix(this IOrmLiteDbContext dbContext)
        {
            // The null-conditional covers the whole chain, so a null context yields null rather
            // than a prefix.
            return dbContext?.DbType.GetParamPrefix();
        }

        public static string GetParamPrefix(this DbTypeEnum dbType)
        {
            return dbType.IsOracle() ? ":" : "@";
        }

        /// <summary>
        /// Maps parameter names to values and carries the comma-separated SQL text that refers to
        /// them, so both can be handed to a query together.
        /// </summary>
        public class SqlParameterDic : Dictionary<string, object>
        {
            public string SqlFragment { get; set; }
            public bool IsEmpty => Count == 0;
        }

        /// <summary>
        /// Returns SQL string fragment and the parameters dictionary to be used inside of an e.g. IN clause. The next available parameter index is used to make the params unique.
        /// </summary>
        /// <returns></returns>
        public static SqlParameterDic GetCourseIdsParameterDic<T>(this IOrmLiteDbContext dbContext, System.Collections.Generic.IEnumerable<T> list, bool suppressParamPrefix = false)
        {
            // The keys carry the dialect prefix unless it is suppressed; the fragment always does.
            // With "@" and three ids the fragment is "@0,@1,@2".
            var paramTemplate = dbContext.ConnectionFactory.DialectProvider.ParamString + "{0}";
            var sqlFragment = new SqlParameterDic();
            var p = 0;
            foreach (var courseId in list)
            {
                // Keys are numbered by position, so duplicate ids still get separate parameters.
                // With the prefix suppressed the keys are "0", "1" and so on.
                var newParamKey = suppressParamPrefix ? p.ToString() : string.Format(paramTemplate, p);
                sqlFragment[newParamKey] = courseId;
                p++;
            }

            // Both branches give the same fragment and only the keys differ: suppressed keys "0"
            // and "1" are formatted to "@0" and "@1", while prefixed keys are used as they stand.
            sqlFragment.SqlFragment = sqlFragment.Keys.Select(k => suppressParamPrefix ? string.Format(paramTemplate, k) : k).ConcatStrings(",", ",");
            return sqlFragment;
        }

        /// <summary>
        /// Returns SQL string fragment and the parameters dictionary to be used inside of an e.g. IN clause. The next available parameter index is used to make the params unique.
        /// </summary>
        /// <returns></returns>
        public static SqlParameterDic GetIdsParameterDic<T>(this IOrmLiteDbContext dbContext, System.Collections.Generic.IEnumerable<T> list, string paramName = "")
        {
            // Unlike GetCourseIdsParameterDic, the keys here never carry the dialect prefix; it is
            // added only in the fragment. With paramName "id", "@" and two ids, the keys are "id0"
            // and "id1" and the fragment is "@id0,@id1".
            var paramTemplate = paramName + "{0}";
            var dbmsPrefix = dbContext.ConnectionFactory.DialectProvider.ParamString;
            var sqlFragment = new SqlParameterDic();
            var p = 0;
            foreach (var id in list)
            {
                var newParamKey = string.Format(paramTemplate, p);
                sqlFragment[newParamKey] = id;
                p++;
            }

            sqlFragment.SqlFragment = sqlFragment.Keys.Select(key => dbmsPrefix + key).ConcatStrings(",", ",");
            return sqlFragment;
        }

        
        #endregion SESSION / CONNECTION

        #region MULTIPLE SQL EXECUTION

        /// <summary>
        /// Returns a builder bound to the context. Data, when given, is passed on through WithData;
        /// null leaves the builder without data.
        /// </summary>
        public static SqlBatchBuilder<T> CreateSqlBatch<T>(this IOrmLiteDbContext dbContext, IEnumerable<T> data = null) 
        {
            var builder = new SqlBatchBuilder<T>(dbContext);
            if (data != null) builder.WithData(data);
            return builder;
        }

        /// <summary>
        /// An iterator, so nothing runs until the result is enumerated. The statement always goes
        /// through Eval, which returns it unchanged when variablesDic is null or empty. The rows
        /// are then grouped by CourseId, giving one pair per distinct id in first-seen order.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, List<T>>> GetReferences<T>(this IOrmLiteDbContext dbContext, SqlCommand sql, Dictionary<string, object> variablesDic, Dictionary<string, object> paramDic) where T : ICourseReference
        {
            var compiled = variablesDic.Eval(sql.Statement).Trim();

            foreach (var pair in dbContext.Connection.SqlList<T>(compiled, paramDic).GroupBy(x => x.CourseId))
            {
                yield return new KeyValuePair<string, List<T>>(pair.Key, pair.ToList());
            }
        }

        /// <summary>
        /// Same as the CourseId overload, but the caller chooses the grouping key, and placeholder
        /// expansion is skipped entirely when there are no variables.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, List<TEntity>>> GetReferences<TEntity>(this IOrmLiteDbContext dbContext, SqlCommand sql, Dictionary<string, object> variablesDic, Dictionary<string, object> paramDic, Func<TEntity, string> groupBy)
        {
            var compiled = (variablesDic.IsNullOrEmpty() ? sql.Statement : variablesDic.Eval(sql.Statement)).Trim();
            foreach (var pair in dbContext.Connection.SqlList<TEntity>(compiled, paramDic).GroupBy(groupBy))
            {
                yield return new KeyValuePair<string, List<TEntity>>(pair.Key, pair.ToList());
            }
        }

        /// <summary>
        /// This variant passes no SQL parameters, so the statement must be complete once its
        /// placeholders are expanded.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, List<TEntity>>> GetReferences<TEntity>(this IOrmLiteDbContext dbContext, SqlCommand sql, Func<TEntity, string> groupBy, Dictionary<string, object> variablesDic = null)
        {
            var compiled = (variablesDic.IsNullOrEmpty() ? sql.Statement : variablesDic.Eval(sql.Statement)).Trim();
            foreach (var pair in dbContext.Connection.SqlList<TEntity>(compiled).GroupBy(groupBy))
            {
                yield return new KeyValuePair<string, List<TEntity>>(pair.Key, pair.ToList());
            }
        }

        public static SqlExpression<T> InRandomOrder<T>(this SqlExpression<T> sqlExp)
        {
            // Picks the random-order expression by the dialect provider's type name: Oracle sorts
            // by dbms_random.value and SQL Server by newid(). Any other provider throws
            // NotSupportedException.
            var dpName = sqlExp.DialectProvider.GetType().FullName.ToLower();
            if (dpName.Contains("oracle")) return sqlExp.OrderBy("dbms_random.value"); 
            if (dpName.Contains("sqlserver")) return sqlExp.OrderBy("newid()");
            throw new NotSupportedException($"InRandomOrder not supported for {dpName}");
        }


        public static DataSet FillDataSet(this OrmLiteConnection conn, string sql, string tableName = "TABLE", Dictionary<string, object> args = null)
        {
            // Only a closed connection is opened here. Any other state that is not open, such as
            // Broken, leads to the exception below.
            if (conn.State == System.Data.ConnectionState.Closed)
            {
                conn.Open();
            }

            if (conn.State != System.Data.ConnectionState.Open)
            {
                throw new Exception("Could not open connection");
            }

            var dataSet = new DataSet();

            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;

                foreach (var arg in args.Safe())
                {
                    cmd.AddParam(arg.Key, arg.Value);
                }

                // The command joins the connection's current transaction, so it sees uncommitted
                // work done within it.
                cmd.Transaction = conn.Transaction;

                using (var reader = cmd.ExecuteReader())
                {
                    var resultSet = 0;
                    do
                    {
                        // The first result set goes into tableName and later ones get a suffix
                        // starting at 2. With the default name, the sets are TABLE, TABLE_2 and
                        // TABLE_3.
                        var newTableName = tableName + (resultSet > 0 ? "_" + (resultSet + 1).ToString() : String.Empty);

                        if (!dataSet.Tables.Contains(newTableName))
                        {
                            dataSet.Tables.Add(newTableName);
                        }
                        else
                        {
                            dataSet.Tables[newTableName].Clear();
                        }

                        // DataTable.Load reads one result set and moves the reader to the next. It
                        // closes the reader once none are left, and that is what ends the loop.
                        dataSet.Tables[newTableName].Load(reader);

                        if (!reader.IsClosed)
                        {
                            resultSet++;
                        }
                    } while (!reader.IsClosed && resultSet < 20); // 20 is a defensive count. 

                    return dataSet;
                }
            }
        }
        #endregion MULTIPLE SQL EXECUTION

        public static void InsertRetrieveIdentity<T>(this OrmLiteConnection conn, T item) where T : IHasId2<int>
        {
            // Insert with selectIdentity true returns the new identity as a long. It is narrowed
            // to int and written back to the item.
            item.Id = (int)conn.Insert(item, true);
        }

        /// <summary>
        /// Adds a column of type T only when no column with that name exists; an existing column is
        /// returned as it is, even if its type or mapping differ. Hidden mapping leaves the column
        /// out of the DataSet's XML output, while Element writes it as a child element.
        /// </summary>
        public static DataColumn GarantyColumn<T>(this DataTable dt, string columnName, bool visible = false)
        {
            if (!dt.Columns.Contains(columnName))
            {
                var dc = new DataColumn(columnName, typeof(T));
                if (visible)
                {
                    dc.ColumnMapping = MappingType.Element;
                }
                else
                {
                    dc.ColumnMapping = MappingType.Hidden;
                }

                dt.Columns.Add(dc);
            }

            return dt.Columns[columnName];
        }

        /// <summary>
        /// Built once, on first use. Each word must stand alone, must not follow "." or "[" and
        /// must not precede "]". So "t.update" and "[table]" pass, while "drop table x" matches
        /// both "drop" and "table".
        /// </summary>
        private static readonly System.Lazy<Regex> s_invalidSql = new System.Lazy<Regex>(() =>
        {
            string[] words = { "drop", "truncate", "grant", "create", "insert", "update", "delete", "alter", "modify", "database", "schema", "table", "view", "column", "exec", "execute", "sys" };
            // avoid table alias detection
            var pattern = @"\b(" + words.Select(w => $@"(?<!\.|\[)({w})(?!\])").ConcatStrings("|") + @")\b"; 
            return new Regex(pattern, RegexOptions.IgnoreCase);
        });

        public static string SqlVerifyFragment(this string sqlFragment)
        {
            var matches = s_invalidSql.Value.Matches(sqlFragment);
            if (matches.Count > 0)
            {
                // The HashSet drops repeated matches but compares with case, so "drop" and "DROP"
                // are both listed.
                var found = new HashSet<string>();
                foreach (Match match in matches)
                {
                    found.Add(match.Value);
                }
                throw new ArgumentException("Potential illegal fragment(s) detected: " + found.ConcatStrings(", "));
            }

            // The fragment comes back unchanged so the check can be chained inline.
            return sqlFragment;
        }

        public static bool IsPrivoriaV5(this cyvivanConnectState state)
        {
            // Version.TryParse needs at least a major and a minor part: "5.2" gives true, "4.9"
            // gives false, and a bare "5" fails to parse and gives false.
            return !String.IsNullOrWhiteSpace(state?.DbVersion) &&
                Version.TryParse(state.DbVersion, out var version) &&
                version.Major >= 5; 
        }

        public static bool IsLissyV21(this cyvivanConnectState state)
        {
            // Only LISSY targets qualify. Versions from "21.0" up give true, and a blank or
            // unparsable version gives false.
            if (state != null && state.TargetSystemType == TargetSystemEnum.LISSY && 
                !String.IsNullOrWhiteSpace(state?.DbVersion) &&
                Version.TryParse(state.DbVersion, out var version))
            {
                return version.Major >= 21;
            }

            return false;
        }
    }
}
