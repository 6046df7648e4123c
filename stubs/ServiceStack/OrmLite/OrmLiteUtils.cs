// Stand-in for ServiceStack.OrmLite: command helpers and row materialization through the dialect's
// SetDbValue/ConvertDbValue hooks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace ServiceStack.OrmLite
{
    public static class OrmLiteUtils
    {
        /// <summary>Sets a NULL column's field to its default; true if the column was NULL.</summary>
        public static bool HandledDbNullValue(FieldDefinition fieldDef, IDataReader dataReader, int colIndex, object instance)
        {
            if (fieldDef == null || !dataReader.IsDBNull(colIndex)) return false;
            var type = fieldDef.FieldType;
            fieldDef.SetValueFn(instance, type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null);
            return true;
        }

        /// <summary>string.Format with each argument written as a quoted SQL value of the global dialect.</summary>
        public static string SqlFmt(this string sqlText, params object[] sqlParams) =>
            SqlFmt(sqlText, OrmLiteConfig.DialectProvider, sqlParams);

        public static string SqlFmt(this string sqlText, IOrmLiteDialectProvider dialect, params object[] sqlParams) =>
            string.Format(sqlText, (sqlParams ?? new object[0]).Select(p => (object)dialect.GetQuotedValue(p, p?.GetType() ?? typeof(object))).ToArray());

        internal static bool IsScalar(Type type) =>
            type.IsValueType || type == typeof(string) || type == typeof(byte[]);

        /// <summary>The rows of the reader as T: scalars from the first column, models by column name.</summary>
        internal static List<T> ConvertToList<T>(this IDataReader reader, IOrmLiteDialectProvider dialect)
        {
            var list = new List<T>();
            if (IsScalar(typeof(T)))
            {
                while (reader.Read()) list.Add(ConvertScalar<T>(dialect, reader.GetValue(0)));
                return list;
            }
            var modelDef = ModelDefinition<T>.Definition;
            var fields = new FieldDefinition[reader.FieldCount];
            for (var i = 0; i < fields.Length; i++)
            {
                var name = reader.GetName(i);
                fields[i] = modelDef.FieldDefinitions.FirstOrDefault(f => string.Equals(f.FieldName, name, StringComparison.OrdinalIgnoreCase))
                            ?? modelDef.FieldDefinitions.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
                // A column name that comes twice (SELECT a.*, b.ID ...) fills the field once: from the first column.
                if (fields[i] != null && Array.IndexOf(fields, fields[i], 0, i) >= 0) fields[i] = null;
            }
            // A model whose only constructor takes optional parameters is built with their defaults.
            var ctor = typeof(T).GetConstructors().OrderBy(c => c.GetParameters().Length).FirstOrDefault(c => c.GetParameters().All(p => p.IsOptional));
            while (reader.Read())
            {
                var row = ctor == null ? Activator.CreateInstance<T>() : (T)ctor.Invoke(ctor.GetParameters().Select(p => p.DefaultValue).ToArray());
                for (var i = 0; i < fields.Length; i++)
                    if (fields[i] != null) dialect.SetDbValue(fields[i], reader, i, row);
                list.Add(row);
            }
            return list;
        }

        internal static T ConvertScalar<T>(IOrmLiteDialectProvider dialect, object value)
        {
            if (value == null || value is DBNull) return default(T);
            var converted = dialect.ConvertDbValue(value, typeof(T));
            return converted == null ? default(T) : (T)converted;
        }
    }

    public static class OrmLiteReadCommandExtensions
    {
        public static long LongScalar(this IDbCommand dbCmd)
        {
            var value = dbCmd.ExecuteScalar();
            return value == null || value is DBNull ? 0 : Convert.ToInt64(value);
        }

        public static IDbDataParameter AddParam(this IDbCommand dbCmd, string name, object value)
        {
            var p = dbCmd.CreateParameter();
            p.ParameterName = name;
            p.Value = value ?? DBNull.Value;
            dbCmd.Parameters.Add(p);
            return p;
        }

        /// <summary>Adds the properties of an anonymous object, or the entries of a dictionary, as parameters.</summary>
        internal static void SetParameters(this IDbCommand dbCmd, IOrmLiteDialectProvider dialect, object anonType)
        {
            if (anonType == null) return;
            if (anonType is IDictionary dict)
            {
                foreach (DictionaryEntry e in dict)
                    dbCmd.AddParam(ParamName(dialect, e.Key.ToString()), dialect.GetParamValue(e.Value, e.Value?.GetType()));
                return;
            }
            foreach (var pi in anonType.GetType().GetProperties())
            {
                var value = pi.GetValue(anonType, null);
                dbCmd.AddParam(ParamName(dialect, pi.Name), dialect.GetParamValue(value, pi.PropertyType));
            }
        }

        private static string ParamName(IOrmLiteDialectProvider dialect, string name) =>
            Regex.IsMatch(name, @"^[@:?]") ? name : dialect.ParamString + name;
    }
}
