// Stand-in for ServiceStack.OrmLite: the dialect provider base that the project's SQL Server and Oracle
// providers derive from. Connections are MySqlConnector connections to MariaDB (see SqlServerDialect.cs,
// OracleDialect.cs); values pass through the virtual hooks SetParameterValues<T> -> SetParameterValue<T>,
// InsertAndGetLastInsertId<T>, SetDbValue -> ConvertDbValue and GetQuotedValue.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;
using ServiceStack.Text;

namespace ServiceStack.OrmLite
{
    public interface INamingStrategy
    {
        string GetTableName(string name);
        string GetTableName(ModelDefinition modelDef);
        string GetColumnName(string name);
    }

    internal sealed class OrmLiteNamingStrategy : INamingStrategy
    {
        public string GetTableName(string name) => name;
        public string GetTableName(ModelDefinition modelDef) => modelDef.ModelName;
        public string GetColumnName(string name) => name;
    }

    public interface IOrmLiteDialectProvider
    {
        string ParamString { get; set; }
        INamingStrategy NamingStrategy { get; set; }
        IStringSerializer StringSerializer { get; set; }

        /// <summary>A new, closed MySqlConnector connection for the connection string.</summary>
        IDbConnection CreateConnection(string connectionString);
        /// <summary>Prepares a freshly opened connection (session sql_mode).</summary>
        void InitConnection(IDbConnection dbConn);
        /// <summary>The command text MariaDB runs for the given SQL (see SqlRewriter).</summary>
        string RewriteSql(string sql);
        /// <summary>Checks a scalar result; raises the database error MariaDB reports as a plain value.</summary>
        object CheckScalarResult(string sql, object result);

        string GetQuotedTableName(ModelDefinition modelDef);
        string GetQuotedColumnName(string columnName);
        string GetQuotedValue(string paramValue);
        string GetQuotedValue(object value, Type fieldType);
        string SanitizeFieldNameForParamName(string fieldName);
        bool InsertsAutoIncrementColumns { get; }

        object ConvertDbValue(object value, Type type);
        void SetDbValue(FieldDefinition fieldDef, IDataReader reader, int colIndex, object instance);
        object GetParamValue(object value, Type fieldType);
        void SetParameterValues<T>(IDbCommand dbCmd, object obj);
        void SetParameterValue<T>(FieldDefinition fieldDef, IDataParameter p, object obj);
        long InsertAndGetLastInsertId<T>(IDbCommand dbCmd);
    }

    public abstract class OrmLiteDialectProviderBase<TDialect> : IOrmLiteDialectProvider
        where TDialect : IOrmLiteDialectProvider
    {
        /// <summary>Column type of byte[] fields in DDL.</summary>
        public string BlobColumnDefinition = "BLOB";

        public string ParamString { get; set; } = "@";
        public INamingStrategy NamingStrategy { get; set; } = new OrmLiteNamingStrategy();
        public IStringSerializer StringSerializer { get; set; } = new JsvStringSerializer();

        /// <summary>The MariaDB sql_mode of this dialect's sessions.</summary>
        protected abstract string SqlMode { get; }

        public virtual IDbConnection CreateConnection(string connectionString)
        {
            var builder = new MySqlConnectionStringBuilder(connectionString)
            {
                // Commands made by callers need not carry the OrmLiteConnection's transaction.
                IgnoreCommandTransaction = true,
                // Backslashes are plain characters in SQL Server and Oracle literals (see InitConnection).
                NoBackslashEscapes = true,
            };
            return new MySqlConnection(builder.ConnectionString);
        }

        public virtual void InitConnection(IDbConnection dbConn)
        {
            using (var cmd = dbConn.CreateCommand())
            {
                cmd.CommandText = $"SET SESSION sql_mode='{SqlMode},NO_BACKSLASH_ESCAPES,STRICT_TRANS_TABLES'";
                cmd.ExecuteNonQuery();
            }
        }

        public abstract string RewriteSql(string sql);

        public virtual object CheckScalarResult(string sql, object result) => result;

        public virtual bool InsertsAutoIncrementColumns => false;

        protected static ModelDefinition GetModel(Type modelType) => ModelDefinition.For(modelType);

        /// <summary>The columns of the model by their parameter name (case-insensitive).</summary>
        public virtual Dictionary<string, FieldDefinition> GetFieldDefinitionMap(ModelDefinition modelDef)
        {
            var map = new Dictionary<string, FieldDefinition>(StringComparer.OrdinalIgnoreCase);
            foreach (var f in modelDef.FieldDefinitions)
                map[SanitizeFieldNameForParamName(f.FieldName)] = f;
            return map;
        }

        public virtual string SanitizeFieldNameForParamName(string fieldName) =>
            Regex.Replace(fieldName ?? "", @"[^\w]", "");

        public virtual string GetQuotedName(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        public virtual string GetQuotedTableName(ModelDefinition modelDef)
        {
            var table = GetQuotedName(NamingStrategy.GetTableName(modelDef));
            return modelDef.Schema == null ? table : GetQuotedName(modelDef.Schema) + "." + table;
        }

        public virtual string GetQuotedColumnName(string columnName) => GetQuotedName(NamingStrategy.GetColumnName(columnName));

        // ---- values written into SQL text (SqlExpression, SqlFmt) ----

        public virtual string GetQuotedValue(string paramValue) => "'" + paramValue.Replace("'", "''") + "'";

        public virtual string GetQuotedValue(object value, Type fieldType)
        {
            if (value == null || value is DBNull) return "NULL";
            var type = Nullable.GetUnderlyingType(fieldType) ?? fieldType;
            if (type.IsEnum && !(value is Enum) && IsInteger(value)) value = Enum.ToObject(type, value);
            switch (value)
            {
                case string s: return GetQuotedValue(s);
                case char c: return GetQuotedValue(c.ToString());
                case bool b: return b ? "1" : "0";
                case Guid g: return GetQuotedValue(g.ToString());
                case DateTime d: return GetQuotedValue(d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                case DateTimeOffset d: return GetQuotedValue(d.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                case TimeSpan t: return GetQuotedValue(t.ToString("c", CultureInfo.InvariantCulture));
                case byte[] bytes: return "X'" + BitConverter.ToString(bytes).Replace("-", "") + "'";
                case Type t: return GetQuotedValue(AssemblyUtils.ToTypeString(t));
                case Enum e: return IsFlags(e.GetType()) ? Convert.ToInt64(e).ToString(CultureInfo.InvariantCulture) : GetQuotedValue(e.ToString());
                case IFormattable f when value.GetType().IsPrimitive || value is decimal: return f.ToString(null, CultureInfo.InvariantCulture);
            }
            return GetQuotedValue(StringSerializer.SerializeToString(value));
        }

        // ---- values bound as parameters ----

        /// <summary>The parameter value for a field value: enums by name, types by name, complex values as JSV text.</summary>
        public virtual object GetParamValue(object value, Type fieldType)
        {
            if (value == null) return DBNull.Value;
            switch (value)
            {
                case string _: case bool _: case DateTime _: case DateTimeOffset _: case TimeSpan _: case Guid _: case byte[] _: case decimal _:
                    return value;
                case char c: return c.ToString();
                case Type t: return AssemblyUtils.ToTypeString(t);
                case Enum e: return IsFlags(e.GetType()) ? (object)Convert.ToInt64(e) : e.ToString();
            }
            if (value.GetType().IsPrimitive) return value;
            return StringSerializer.SerializeToString(value);
        }

        /// <summary>Binds every parameter of the command from the model's field of the same name.</summary>
        public virtual void SetParameterValues<T>(IDbCommand dbCmd, object obj)
        {
            var fieldMap = GetFieldDefinitionMap(GetModel(typeof(T)));
            foreach (IDataParameter p in dbCmd.Parameters)
            {
                if (fieldMap.TryGetValue(this.ToFieldName(p.ParameterName), out var fieldDef))
                    SetParameterValue<T>(fieldDef, p, obj);
            }
        }

        public virtual void SetParameterValue<T>(FieldDefinition fieldDef, IDataParameter p, object obj)
        {
            p.Value = GetParamValue(fieldDef.GetValue(obj), fieldDef.FieldType);
        }

        /// <summary>Runs the INSERT command and returns the id the database gave the new row.</summary>
        public abstract long InsertAndGetLastInsertId<T>(IDbCommand dbCmd);

        // ---- values read from a reader ----

        public virtual void SetDbValue(FieldDefinition fieldDef, IDataReader reader, int colIndex, object instance)
        {
            if (OrmLiteUtils.HandledDbNullValue(fieldDef, reader, colIndex, instance)) return;
            fieldDef.SetValueFn(instance, ConvertDbValue(reader.GetValue(colIndex), fieldDef.FieldType));
        }

        public virtual object ConvertDbValue(object value, Type type)
        {
            if (value == null || value is DBNull) return null;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value)) return value;
            if (target == typeof(string))
                return value is byte[] bytes ? Encoding.UTF8.GetString(bytes) : Convert.ToString(value, CultureInfo.InvariantCulture);
            if (target.IsEnum)
                return value is string name ? Enum.Parse(target, name, true) : Enum.ToObject(target, Convert.ToInt64(value));
            if (target == typeof(Type)) return AssemblyUtils.FindType(value.ToString());
            if (target == typeof(Guid)) return value is byte[] raw ? new Guid(raw) : new Guid(value.ToString());
            if (target == typeof(bool))
                return value is string str ? str == "1" || str.Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            if (target == typeof(char)) return value.ToString().FirstOrDefault();
            if (target == typeof(DateTimeOffset)) return new DateTimeOffset(Convert.ToDateTime(value, CultureInfo.InvariantCulture));
            if (target == typeof(TimeSpan)) return value is string ts ? TimeSpan.Parse(ts, CultureInfo.InvariantCulture) : TimeSpan.FromTicks(Convert.ToInt64(value));
            if (value is string text && !(value is IConvertible && typeof(IConvertible).IsAssignableFrom(target)))
                return StringSerializer.DeserializeFromString(text, target);
            if (value is byte[] blob && !typeof(IConvertible).IsAssignableFrom(target))
                return StringSerializer.DeserializeFromString(Encoding.UTF8.GetString(blob), target);
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        private static bool IsInteger(object value) =>
            value is int || value is long || value is short || value is byte || value is sbyte || value is ushort || value is uint || value is ulong;

        private static bool IsFlags(Type enumType) => enumType.IsDefined(typeof(FlagsAttribute), false);
    }

    public static class OrmLiteDialectProviderExtensions
    {
        public static string GetParam(this IOrmLiteDialectProvider dialect, string name) => dialect.ParamString + name;

        /// <summary>The field name of a parameter name: without the dialect's (or any) parameter prefix.</summary>
        public static string ToFieldName(this IOrmLiteDialectProvider dialect, string paramName) =>
            paramName != null && paramName.StartsWith(dialect.ParamString, StringComparison.Ordinal)
                ? paramName.Substring(dialect.ParamString.Length)
                : paramName?.TrimStart('@', ':', '?');
    }

    /// <summary>
    /// The one place where given SQL is rewritten for MariaDB: only constructs that MariaDB lacks in the
    /// dialect's sql_mode. String literals, quoted names and comments are left alone.
    /// </summary>
    internal static class SqlRewriter
    {
        private static readonly Regex Top = new Regex(@"\bSELECT(\s+DISTINCT)?\s+(TOP\s*(\(\s*(\d+)\s*\)|(\d+)))", RegexOptions.IgnoreCase);
        private static readonly Regex IsNull = new Regex(@"\bISNULL(\s*\()", RegexOptions.IgnoreCase);
        private static readonly Regex DateAdd = new Regex(@"\bDATEADD(\s*\(\s*)(day|dd|d)\s*,", RegexOptions.IgnoreCase);
        private static readonly Regex ColonParam = new Regex(@"(?<![:\w]):(\w+)");
        private static readonly Regex TableFunction = new Regex(@"\bFROM\s+((?:dbo\.)?(fn\w+))\s*\(([^()]*)\)", RegexOptions.IgnoreCase);
        private static readonly Regex DbmsRandom = new Regex(@"\bdbms_random\.value\b", RegexOptions.IgnoreCase);
        private static readonly Regex InsertAll = new Regex(@"\bINSERT\s+ALL\s+(INTO\b[\s\S]*?)(\bSELECT\b[^;]*?\bFROM\s+DUAL\b)", RegexOptions.IgnoreCase);
        private static readonly Regex Into = new Regex(@"\bINTO\b", RegexOptions.IgnoreCase);
        private static readonly Regex TempTable = new Regex(@"(?<![\w@#$])#(\w+)");
        private static readonly Regex CreateTempTable = new Regex(@"\bCREATE(?=\s+TABLE\s+#)", RegexOptions.IgnoreCase);
        private static readonly Regex StatementBlock = new Regex(@"^(\s*BEGIN[ \t]*\r?\n)[\s\S]*?(\r?\n\s*END\s*;?\s*)$", RegexOptions.IgnoreCase);
        private static readonly Regex SelectInto = new Regex(@"\bSELECT\b(?:(?!\bSELECT\b|;)[\s\S])*?(?<into>\bINTO\s+(?<name>#\w+)\s+)(?=FROM\b)", RegexOptions.IgnoreCase);
        private static readonly Regex LineStatement = new Regex(@"(?<=\n)[ \t]*(INSERT|UPDATE|DELETE|DROP|CREATE|TRUNCATE)\b", RegexOptions.IgnoreCase);
        private static readonly Regex DeleteFromView = new Regex(
            @"\bDELETE\s+FROM\s+(?<view>TEILNEHMER|DOZENTEN|FIRMA|INSTITUT)\s+WHERE\b(?<where>[\s\S]*?)(?=;|\n[ \t]*(INSERT|UPDATE|DELETE|DROP|CREATE|TRUNCATE)\b|$)", RegexOptions.IgnoreCase);
        private static readonly Regex OpensStatement = new Regex(@"(^|[;,(]|\b(BEGIN|THEN|ELSE|AS))\s*$", RegexOptions.IgnoreCase | RegexOptions.RightToLeft);

        /// <summary>
        /// SQL Server: SELECT TOP n ... becomes SELECT ... LIMIT n; two-argument ISNULL becomes IFNULL; DATEADD(day, n, d)
        /// becomes TIMESTAMPADD(DAY, n, d) (same argument order); a table-valued
        /// function fnX(a, b), which MariaDB lacks, is read from the view fnX with its arguments in ARG1, ARG2; a local
        /// temporary table #name is the session's temporary table `#name` (CREATE TABLE #name and SELECT ... INTO #name create
        /// it TEMPORARY); a command that is one BEGIN ... END statement block runs as the statements in it; in a batch whose
        /// statements are not separated by ';', a line that starts a further INSERT, UPDATE, DELETE, DROP, CREATE or
        /// TRUNCATE gets its ';'; a DELETE from one of the LISSY views over X_DATA and ADRESSEN (TEILNEHMER, DOZENTEN, FIRMA,
        /// INSTITUT), a join view that MariaDB deletes nothing through, deletes the view's rows of X_DATA.
        /// </summary>
        public static string ForSqlServer(string sql)
        {
            var masked = Mask(sql, true);
            var edits = new List<(int At, int Remove, string Insert)>();
            foreach (Match m in Top.Matches(masked))
            {
                var top = m.Groups[2];
                edits.Add((top.Index, top.Length, ""));
                edits.Add((ScopeEnd(masked, sql, m.Index), 0, " LIMIT " + (m.Groups[4].Success ? m.Groups[4].Value : m.Groups[5].Value)));
            }
            foreach (Match m in IsNull.Matches(masked))
                edits.Add((m.Index, 6, "IFNULL"));
            foreach (Match m in DateAdd.Matches(masked))
                edits.Add((m.Index, m.Length, "TIMESTAMPADD" + m.Groups[1].Value + "DAY,"));
            foreach (Match m in TableFunction.Matches(masked))
            {
                var args = sql.Substring(m.Groups[3].Index, m.Groups[3].Length).Split(',');
                var where = string.Join(" AND ", args.Select((a, i) => $"ARG{i + 1} = {a.Trim()}"));
                edits.Add((m.Index, m.Length, $"FROM (SELECT * FROM {m.Groups[1].Value} WHERE {where}) {m.Groups[2].Value}"));
            }
            var selectedInto = new HashSet<int>();
            foreach (Match m in SelectInto.Matches(masked))
            {
                edits.Add((m.Index, 0, $"CREATE TEMPORARY TABLE `{m.Groups["name"].Value}` AS "));
                edits.Add((m.Groups["into"].Index, m.Groups["into"].Length, ""));
                selectedInto.Add(m.Groups["name"].Index);
            }
            foreach (Match m in TempTable.Matches(masked))
                if (!selectedInto.Contains(m.Index))
                    edits.Add((m.Index, m.Length, $"`{m.Value}`"));
            foreach (Match m in DeleteFromView.Matches(masked))
            {
                var view = m.Groups["view"];
                edits.Add((view.Index + view.Length, 0, "_DATA"));
                edits.Add((m.Groups["where"].Index, 0, $" ROWID IN (SELECT ROWID FROM {view.Value} WHERE"));
                edits.Add((m.Groups["where"].Index + m.Groups["where"].Length, 0, ")"));
            }
            foreach (Match m in LineStatement.Matches(masked))
                if (Depth(masked, m.Index) == 0 && !OpensStatement.IsMatch(masked.Substring(0, m.Index)))
                    edits.Add((m.Index, 0, ";"));
            foreach (Match m in CreateTempTable.Matches(masked))
                edits.Add((m.Index + m.Length, 0, " TEMPORARY"));
            var block = StatementBlock.Match(masked);
            if (block.Success)
            {
                edits.Add((block.Groups[1].Index, block.Groups[1].Length, ""));
                edits.Add((block.Groups[2].Index, block.Groups[2].Length, ""));
            }
            return Apply(sql, edits);
        }

        /// <summary>
        /// Oracle: :name parameters become @name (MySqlConnector binds only @name); dbms_random.value becomes RAND();
        /// INSERT ALL INTO a ... INTO b ... SELECT ... FROM DUAL (one row) becomes INSERT INTO a ...; INSERT INTO b ...
        /// </summary>
        public static string ForOracle(string sql)
        {
            var masked = Mask(sql, false);
            var edits = new List<(int At, int Remove, string Insert)>();
            foreach (Match m in InsertAll.Matches(masked))
            {
                edits.Add((m.Index, m.Groups[1].Index - m.Index, ""));
                foreach (Match into in Into.Matches(m.Groups[1].Value))
                    edits.Add((m.Groups[1].Index + into.Index, 0, into.Index == 0 ? "INSERT " : ";INSERT "));
                edits.Add((m.Groups[2].Index, m.Groups[2].Length, ""));
            }
            foreach (Match m in ColonParam.Matches(masked))
                edits.Add((m.Index, 1, "@"));
            foreach (Match m in DbmsRandom.Matches(masked))
                edits.Add((m.Index, m.Length, "RAND()"));
            return Apply(sql, edits);
        }

        private static string Apply(string sql, List<(int At, int Remove, string Insert)> edits)
        {
            if (edits.Count == 0) return sql;
            var sb = new StringBuilder(sql);
            foreach (var e in edits.OrderByDescending(e => e.At))
            {
                sb.Remove(e.At, e.Remove);
                sb.Insert(e.At, e.Insert);
            }
            return sb.ToString();
        }

        /// <summary>Where the statement that starts at 'from' ends: its closing parenthesis, or the end (before a trailing ';').</summary>
        private static int ScopeEnd(string masked, string sql, int from)
        {
            var depth = 0;
            for (var i = from; i < masked.Length; i++)
            {
                if (masked[i] == '(') depth++;
                else if (masked[i] == ')' && --depth < 0) return i;
            }
            var end = masked.Length;
            while (end > from && (char.IsWhiteSpace(sql[end - 1]) || sql[end - 1] == ';')) end--;
            return end;
        }

        /// <summary>The depth of parentheses at the position.</summary>
        private static int Depth(string masked, int at) => masked.Take(at).Count(c => c == '(') - masked.Take(at).Count(c => c == ')');

        /// <summary>The SQL with literals, quoted names and comments blanked out (same length).</summary>
        private static string Mask(string sql, bool brackets)
        {
            var chars = sql.ToCharArray();
            var i = 0;
            while (i < chars.Length)
            {
                var c = chars[i];
                int end;
                if (c == '\'' || c == '"' || c == '`') end = CloseQuote(sql, i, c);
                else if (c == '[' && brackets) end = CloseQuote(sql, i, ']');
                else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-') { end = sql.IndexOf('\n', i); if (end < 0) end = sql.Length; }
                else if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*') { end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal); end = end < 0 ? sql.Length : end + 2; }
                else { i++; continue; }
                for (var j = i; j < end; j++) chars[j] = ' ';
                i = end;
            }
            return new string(chars);
        }

        private static int CloseQuote(string sql, int start, char close)
        {
            var i = start + 1;
            while (i < sql.Length)
            {
                if (sql[i] == close)
                {
                    if (i + 1 < sql.Length && sql[i + 1] == close && close != ']') { i += 2; continue; }
                    return i + 1;
                }
                i++;
            }
            return sql.Length;
        }
    }
}
