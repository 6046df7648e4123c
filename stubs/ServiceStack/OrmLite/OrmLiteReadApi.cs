// Stand-in for ServiceStack.OrmLite: the read extension methods on IDbConnection (v4 overload shapes).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace ServiceStack.OrmLite
{
    public static class OrmLiteReadApi
    {
        internal static TReturn Exec<TReturn>(this IDbConnection db, string sql, object anonType, Func<IDbCommand, TReturn> run)
        {
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.SetParameters(db.GetDialectProvider(), anonType);
                return run(cmd);
            }
        }

        internal static List<T> ExecList<T>(this IDbConnection db, string sql, object anonType = null) =>
            db.Exec(sql, anonType, cmd =>
            {
                using (var reader = cmd.ExecuteReader())
                    return reader.ConvertToList<T>(db.GetDialectProvider());
            });

        internal static object ExecScalar(this IDbConnection db, string sql, object anonType = null) =>
            db.Exec(sql, anonType, cmd => cmd.ExecuteScalar());

        internal static T ExecScalar<T>(this IDbConnection db, string sql, object anonType = null) =>
            OrmLiteUtils.ConvertScalar<T>(db.GetDialectProvider(), db.ExecScalar(sql, anonType));

        /// <summary>SELECT of the model's columns; the filter is SQL text.</summary>
        internal static string SelectSql<T>(this IDbConnection db, string where) => SelectSql(db.GetDialectProvider(), ModelDefinition<T>.Definition) + where;

        internal static string SelectSql(IOrmLiteDialectProvider dialect, ModelDefinition modelDef)
        {
            var table = dialect.GetQuotedTableName(modelDef);
            return $"SELECT {string.Join(", ", modelDef.FieldDefinitions.Select(f => table + "." + dialect.GetQuotedColumnName(f.FieldName)))} FROM {table}";
        }

        /// <summary>" WHERE col IN (...)" with each id written by the dialect's GetQuotedValue for its own type; null if there are none.</summary>
        internal static string WhereIdIn(IOrmLiteDialectProvider dialect, FieldDefinition col, IEnumerable ids)
        {
            var values = ids.Cast<object>().Select(id => dialect.GetQuotedValue(id, id?.GetType() ?? col.FieldType)).ToList();
            return values.Count == 0 ? null : $" WHERE {dialect.GetQuotedColumnName(col.FieldName)} IN ({string.Join(", ", values)})";
        }

        public static T SingleById<T>(this IDbConnection dbConn, object idValue)
        {
            var where = WhereIdIn(dbConn.GetDialectProvider(), ModelDefinition<T>.Definition.PrimaryKey, new[] { idValue });
            return dbConn.ExecList<T>(dbConn.SelectSql<T>(where)).FirstOrDefault();
        }

        public static T Single<T>(this IDbConnection dbConn, string sql, object anonType = null) => dbConn.ExecList<T>(sql, anonType).FirstOrDefault();

        public static List<T> Select<T>(this IDbConnection dbConn) => dbConn.ExecList<T>(dbConn.SelectSql<T>(""));
        /// <summary>
        /// As with Single, text that is only a filter is not wrapped in a SELECT of T's columns
        /// here, unlike real OrmLite.
        /// </summary>
        public static List<T> Select<T>(this IDbConnection dbConn, string sql, object anonType = null) => dbConn.ExecList<T>(sql, anonType);
        /// <summary>
        /// Same as the overload above: a bare filter is sent as it stands rather than being wrapped
        /// in a SELECT.
        /// </summary>
        public static List<T> Select<T>(this IDbConnection dbConn, string sql, Dictionary<string, object> dict) => dbConn.ExecList<T>(sql, dict);

        public static List<T> SelectByIds<T>(this IDbConnection dbConn, IEnumerable idValues)
        {
            var where = WhereIdIn(dbConn.GetDialectProvider(), ModelDefinition<T>.Definition.PrimaryKey, idValues);
            return where == null ? new List<T>() : dbConn.ExecList<T>(dbConn.SelectSql<T>(where));
        }

        public static List<T> SqlList<T>(this IDbConnection dbConn, string sql, object anonType = null) => dbConn.ExecList<T>(sql, anonType);
        public static List<T> SqlList<T>(this IDbConnection dbConn, string sql, Dictionary<string, object> dict) => dbConn.ExecList<T>(sql, dict);

        public static T SqlScalar<T>(this IDbConnection dbConn, string sql, object anonType = null) => dbConn.ExecScalar<T>(sql, anonType);
        public static T Scalar<T>(this IDbConnection dbConn, string sql, object anonType = null) => dbConn.ExecScalar<T>(sql, anonType);

        /// <summary>The first column of every row.</summary>
        public static List<T> Column<T>(this IDbConnection dbConn, string sql, object anonType = null) =>
            dbConn.Exec(sql, anonType, cmd =>
            {
                var dialect = dbConn.GetDialectProvider();
                var list = new List<T>();
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read()) list.Add(OrmLiteUtils.ConvertScalar<T>(dialect, reader.GetValue(0)));
                return list;
            });

        /// <summary>The first column as key, the second as value.</summary>
        public static Dictionary<K, V> Dictionary<K, V>(this IDbConnection dbConn, string sql, object anonType = null) =>
            dbConn.Exec(sql, anonType, cmd =>
            {
                var dialect = dbConn.GetDialectProvider();
                var map = new Dictionary<K, V>();
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                        map[OrmLiteUtils.ConvertScalar<K>(dialect, reader.GetValue(0))] = OrmLiteUtils.ConvertScalar<V>(dialect, reader.GetValue(1));
                return map;
            });

        public static int ExecuteNonQuery(this IDbConnection dbConn, string sql) => dbConn.Exec(sql, null, cmd => cmd.ExecuteNonQuery());
        public static int ExecuteNonQuery(this IDbConnection dbConn, string sql, object anonType) => dbConn.Exec(sql, anonType, cmd => cmd.ExecuteNonQuery());
        public static int ExecuteNonQuery(this IDbConnection dbConn, string sql, Dictionary<string, object> dict) => dbConn.Exec(sql, dict, cmd => cmd.ExecuteNonQuery());

        // ---- [Reference] children ----

        private static readonly MethodInfo ExecListMethod = typeof(OrmLiteReadApi).GetMethod(nameof(ExecList), BindingFlags.Static | BindingFlags.NonPublic);

        /// <summary>Fills the [Reference] child lists of one row read without them.</summary>
        public static void LoadReferences<T>(this IDbConnection dbConn, T instance) => dbConn.LoadReferences(new List<T> { instance });

        /// <summary>Fills each [Reference] List&lt;Child&gt; of the parents with the children whose key points at them.</summary>
        internal static void LoadReferences<T>(this IDbConnection db, List<T> parents)
        {
            var modelDef = ModelDefinition<T>.Definition;
            if (parents.Count == 0) return;
            foreach (var refField in modelDef.ReferenceFieldDefinitions)
            {
                // Only generic references such as List<Child> are filled here. A [Reference]
                // property holding a single child object has no generic argument and is skipped,
                // while real OrmLite also loads such one-to-one references.
                var childType = refField.FieldType.GetGenericArguments().FirstOrDefault();
                if (childType == null) continue;
                var childDef = ModelDefinition.For(childType);
                var fk = childDef.GetForeignKeyTo(modelDef);
                if (fk == null) continue;
                var ids = parents.Select(p => modelDef.PrimaryKey.GetValue(p)).Distinct().ToList();
                var sql = SelectSql(db.GetDialectProvider(), childDef)
                          + WhereIdIn(db.GetDialectProvider(), fk, ids);
                var children = ((IEnumerable)ExecListMethod.MakeGenericMethod(childType).Invoke(null, new object[] { db, sql, null })).Cast<object>()
                    .ToLookup(c => Convert.ToString(fk.GetValue(c), System.Globalization.CultureInfo.InvariantCulture));
                foreach (var parent in parents)
                {
                    var key = Convert.ToString(modelDef.PrimaryKey.GetValue(parent), System.Globalization.CultureInfo.InvariantCulture);
                    if (!children.Contains(key)) continue;
                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(childType));
                    foreach (var child in children[key]) list.Add(child);
                    refField.SetValue(parent, list);
                }
            }
        }
    }

    public static class OrmLiteReadExpressionsApi
    {
        public static SqlExpression<T> From<T>(this IDbConnection dbConn) => new SqlExpression<T>(dbConn.GetDialectProvider());

        public static T Single<T>(this IDbConnection dbConn, Expression<Func<T, bool>> predicate) => dbConn.Single(dbConn.From<T>().Where(predicate));
        public static T Single<T>(this IDbConnection dbConn, SqlExpression<T> expression) => dbConn.ExecList<T>(expression.ToSelectStatement(1)).FirstOrDefault();

        public static List<T> Select<T>(this IDbConnection dbConn, Expression<Func<T, bool>> predicate) => dbConn.Select(dbConn.From<T>().Where(predicate));
        public static List<T> Select<T>(this IDbConnection dbConn, SqlExpression<T> expression) => dbConn.ExecList<T>(expression.ToSelectStatement());
        /// <summary>Rows of T read with another table's expression (T's columns matched over the joined tables).</summary>
        public static List<T> Select<T>(this IDbConnection dbConn, ISqlExpression expression, object anonType = null) => dbConn.ExecList<T>(expression.SelectInto<T>(), anonType);

        public static T Scalar<T>(this IDbConnection dbConn, ISqlExpression sqlExpression) => dbConn.ExecScalar<T>(sqlExpression.ToSelectStatement());

        public static bool Exists<T>(this IDbConnection dbConn, Expression<Func<T, bool>> expression) => dbConn.Exists(dbConn.From<T>().Where(expression));
        public static bool Exists<T>(this IDbConnection dbConn, SqlExpression<T> expression) => dbConn.ExecScalar<long>(expression.ToCountStatement()) > 0;

        public static long Count<T>(this IDbConnection dbConn) => dbConn.ExecScalar<long>(dbConn.From<T>().ToCountStatement());
        public static long Count<T>(this IDbConnection dbConn, Expression<Func<T, bool>> expression) => dbConn.ExecScalar<long>(dbConn.From<T>().Where(expression).ToCountStatement());
        public static long Count<T>(this IDbConnection dbConn, SqlExpression<T> expression) => dbConn.ExecScalar<long>(expression.ToCountStatement());

        /// <summary>Select, then fill the [Reference] child lists.</summary>
        public static List<T> LoadSelect<T>(this IDbConnection dbConn, Expression<Func<T, bool>> predicate) => dbConn.LoadSelect(dbConn.From<T>().Where(predicate));

        public static List<T> LoadSelect<T>(this IDbConnection dbConn, SqlExpression<T> expression)
        {
            var rows = dbConn.Select(expression);
            dbConn.LoadReferences(rows);
            return rows;
        }
    }
}
