// Stand-in for ServiceStack.OrmLite: the write extension methods on IDbConnection (v4 overload shapes).
// Row values are bound through the dialect's SetParameterValues<T>; inserts that return the new id run
// through InsertAndGetLastInsertId<T>; OrmLiteConfig.InsertFilter/UpdateFilter run first.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace ServiceStack.OrmLite
{
    public static class OrmLiteWriteApi
    {
        private static string ParamFor(IOrmLiteDialectProvider dialect, FieldDefinition f) =>
            dialect.GetParam(dialect.SanitizeFieldNameForParamName(f.FieldName));

        /// <summary>Adds "col = param" for each field to the command; returns the SQL pieces.</summary>
        internal static List<string> AddFieldParams(IDbCommand cmd, IOrmLiteDialectProvider dialect, IEnumerable<FieldDefinition> fields)
        {
            var sets = new List<string>();
            foreach (var f in fields)
            {
                var name = ParamFor(dialect, f);
                if (!cmd.Parameters.Contains(name)) cmd.AddParam(name, null);
                sets.Add($"{dialect.GetQuotedColumnName(f.FieldName)} = {name}");
            }
            return sets;
        }

        public static long Insert<T>(this IDbConnection dbConn, T obj, bool selectIdentity = false)
        {
            var dialect = dbConn.GetDialectProvider();
            var modelDef = ModelDefinition<T>.Definition;
            using (var cmd = dbConn.CreateCommand())
            {
                OrmLiteConfig.InsertFilter?.Invoke(cmd, obj);
                var fields = modelDef.FieldDefinitions.Where(f => !f.IsComputed && (!f.AutoIncrement || dialect.InsertsAutoIncrementColumns)).ToList();
                foreach (var f in fields) cmd.AddParam(ParamFor(dialect, f), null);
                cmd.CommandText = $"INSERT INTO {dialect.GetQuotedTableName(modelDef)} ({string.Join(", ", fields.Select(f => dialect.GetQuotedColumnName(f.FieldName)))}) " +
                                  $"VALUES ({string.Join(", ", fields.Select(f => ParamFor(dialect, f)))})";
                dialect.SetParameterValues<T>(cmd, obj);
                return selectIdentity ? dialect.InsertAndGetLastInsertId<T>(cmd) : cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Updates the row with the object's primary key.</summary>
        public static int Update<T>(this IDbConnection dbConn, T obj)
        {
            var dialect = dbConn.GetDialectProvider();
            var modelDef = ModelDefinition<T>.Definition;
            using (var cmd = dbConn.CreateCommand())
            {
                OrmLiteConfig.UpdateFilter?.Invoke(cmd, obj);
                var sets = AddFieldParams(cmd, dialect, modelDef.FieldDefinitions.Where(f => !f.IsPrimaryKey && !f.IsComputed));
                var where = AddFieldParams(cmd, dialect, new[] { modelDef.PrimaryKey });
                cmd.CommandText = $"UPDATE {dialect.GetQuotedTableName(modelDef)} SET {string.Join(", ", sets)} WHERE {where[0]}";
                dialect.SetParameterValues<T>(cmd, obj);
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Inserts the object (an auto-increment key gets the new id) or updates its row; true if inserted.</summary>
        public static bool Save<T>(this IDbConnection dbConn, T obj, bool references = false)
        {
            var modelDef = ModelDefinition<T>.Definition;
            var pk = modelDef.PrimaryKey;
            var id = pk.GetValue(obj);
            bool inserted;
            if (pk.AutoIncrement && (id == null || id.Equals(DefaultOf(pk.FieldType))))
            {
                var newId = dbConn.Insert(obj, selectIdentity: true);
                if (newId != 0) pk.SetValue(obj, ChangeType(newId, pk.FieldType));
                inserted = true;
            }
            else if (dbConn.SelectByIds<T>(new[] { id }).Count > 0)
            {
                dbConn.Update(obj);
                inserted = false;
            }
            else
            {
                dbConn.Insert(obj);
                inserted = true;
            }
            if (references) dbConn.SaveReferences(obj);
            return inserted;
        }

        /// <summary>Saves each object; returns how many were inserted.</summary>
        public static int SaveAll<T>(this IDbConnection dbConn, IEnumerable<T> objs) => objs.Count(o => dbConn.Save(o));

        /// <summary>Deletes the rows whose every column equals the object's value (IS NULL where the value is null).</summary>
        public static int Delete<T>(this IDbConnection dbConn, T allFieldsFilter)
        {
            var dialect = dbConn.GetDialectProvider();
            var modelDef = ModelDefinition<T>.Definition;
            using (var cmd = dbConn.CreateCommand())
            {
                var isNull = modelDef.FieldDefinitions.ToLookup(f => f.GetValue(allFieldsFilter) == null);
                var where = AddFieldParams(cmd, dialect, isNull[false]).Concat(isNull[true].Select(f => $"{dialect.GetQuotedColumnName(f.FieldName)} IS NULL"));
                cmd.CommandText = $"DELETE FROM {dialect.GetQuotedTableName(modelDef)} WHERE {string.Join(" AND ", where)}";
                dialect.SetParameterValues<T>(cmd, allFieldsFilter);
                return cmd.ExecuteNonQuery();
            }
        }

        public static int DeleteById<T>(this IDbConnection dbConn, object id) => dbConn.DeleteByIds<T>(new[] { id });

        public static int DeleteByIds<T>(this IDbConnection dbConn, IEnumerable idValues)
        {
            var dialect = dbConn.GetDialectProvider();
            var modelDef = ModelDefinition<T>.Definition;
            var where = OrmLiteReadApi.WhereIdIn(dialect, modelDef.PrimaryKey, idValues);
            return where == null ? 0 : dbConn.ExecuteNonQuery($"DELETE FROM {dialect.GetQuotedTableName(modelDef)}{where}");
        }

        public static int ExecuteSql(this IDbConnection dbConn, string sql) => dbConn.ExecuteNonQuery(sql);
        public static int ExecuteSql(this IDbConnection dbConn, string sql, object dbParams) => dbConn.ExecuteNonQuery(sql, dbParams);

        // ---- [Reference] children ----

        private static readonly MethodInfo SaveMethod = typeof(OrmLiteWriteApi).GetMethod(nameof(Save));

        /// <summary>Points each child of the [Reference] lists at the parent's key and saves it.</summary>
        private static void SaveReferences<T>(this IDbConnection dbConn, T obj)
        {
            var modelDef = ModelDefinition<T>.Definition;
            foreach (var refField in modelDef.ReferenceFieldDefinitions)
            {
                // A [Reference] field whose value is not a collection is skipped here.
                // ServiceStack.OrmLite's Save with references also saves single (1:1) references,
                // but this stub saves only list children.
                if (!(refField.GetValue(obj) is IEnumerable children)) continue;
                var childType = refField.FieldType.GetGenericArguments().FirstOrDefault();
                if (childType == null) continue;
                var fk = ModelDefinition.For(childType).GetForeignKeyTo(modelDef);
                var save = SaveMethod.MakeGenericMethod(childType);
                foreach (var child in children.Cast<object>().ToList())
                {
                    fk?.SetValue(child, ChangeType(modelDef.PrimaryKey.GetValue(obj), fk.FieldType));
                    save.Invoke(null, new object[] { dbConn, child, false });
                }
            }
        }

        private static object DefaultOf(Type type) => type.IsValueType ? Activator.CreateInstance(type) : null;

        internal static object ChangeType(object value, Type type)
        {
            if (value == null) return null;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            return target.IsInstanceOfType(value) ? value : Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }

    public static class OrmLiteWriteExpressionsApi
    {
        /// <summary>UPDATE of the given fields (all but the key if none) with the object's values, where the filter holds.</summary>
        public static int UpdateOnly<T, TKey>(this IDbConnection dbConn, T obj, Expression<Func<T, TKey>> onlyFields = null, Expression<Func<T, bool>> where = null)
        {
            var modelDef = ModelDefinition<T>.Definition;
            var fields = onlyFields == null
                ? modelDef.FieldDefinitions.Where(f => !f.IsPrimaryKey && !f.IsComputed)
                : SqlVisitor.MemberNames(onlyFields.Body).Select(modelDef.GetFieldDefinition);
            return dbConn.UpdateFields(obj, fields, where);
        }

        /// <summary>The same with the field list typed as object (explicit type argument, e.g. UpdateOnly&lt;T&gt;(obj, x => new { x.A }, where: ...)).</summary>
        public static int UpdateOnly<T>(this IDbConnection dbConn, T obj, Expression<Func<T, object>> onlyFields, Expression<Func<T, bool>> where = null)
            => dbConn.UpdateOnly<T, object>(obj, onlyFields, where);

        /// <summary>UPDATE of the fields the initializer sets, e.g. () => new T { A = 1 }, where the filter holds.</summary>
        public static int UpdateOnly<T>(this IDbConnection dbConn, Expression<Func<T>> updateFields, Expression<Func<T, bool>> where = null)
        {
            var obj = updateFields.Compile()();
            var modelDef = ModelDefinition<T>.Definition;
            return dbConn.UpdateFields(obj, SqlVisitor.MemberNames(updateFields.Body).Select(modelDef.GetFieldDefinition), where);
        }

        private static int UpdateFields<T>(this IDbConnection dbConn, T obj, IEnumerable<FieldDefinition> fields, Expression<Func<T, bool>> where)
        {
            var dialect = dbConn.GetDialectProvider();
            using (var cmd = dbConn.CreateCommand())
            {
                OrmLiteConfig.UpdateFilter?.Invoke(cmd, obj);
                var sets = OrmLiteWriteApi.AddFieldParams(cmd, dialect, fields);
                var q = dbConn.From<T>();
                if (where != null) q.Where(where);
                cmd.CommandText = $"UPDATE {dialect.GetQuotedTableName(q.ModelDef)} SET {string.Join(", ", sets)}{q.WhereClause()}";
                dialect.SetParameterValues<T>(cmd, obj);
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>UPDATE of the columns named by the anonymous object's properties, where the filter holds.</summary>
        public static int Update<T>(this IDbConnection dbConn, object updateOnly, Expression<Func<T, bool>> where = null)
        {
            var dialect = dbConn.GetDialectProvider();
            var q = dbConn.From<T>();
            if (where != null) q.Where(where);
            var args = new Dictionary<string, object>();
            var sets = new List<string>();
            foreach (var pi in updateOnly.GetType().GetProperties())
            {
                var field = q.ModelDef.GetFieldDefinition(pi.Name);
                var name = dialect.GetParam(dialect.SanitizeFieldNameForParamName(field.FieldName));
                args[name] = dialect.GetParamValue(pi.GetValue(updateOnly, null), field.FieldType);
                sets.Add($"{dialect.GetQuotedColumnName(field.FieldName)} = {name}");
            }
            return dbConn.ExecuteNonQuery($"UPDATE {dialect.GetQuotedTableName(q.ModelDef)} SET {string.Join(", ", sets)}{q.WhereClause()}", args);
        }

        public static int Delete<T>(this IDbConnection dbConn, Expression<Func<T, bool>> where) => dbConn.Delete(dbConn.From<T>().Where(where));

        public static int Delete<T>(this IDbConnection dbConn, SqlExpression<T> where) =>
            dbConn.ExecuteNonQuery($"DELETE FROM {where.DialectProvider.GetQuotedTableName(where.ModelDef)}{where.WhereClause()}");
    }
}
