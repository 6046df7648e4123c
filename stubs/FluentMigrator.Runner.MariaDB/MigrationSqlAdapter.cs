// Stand-in part of FluentMigrator's SQL Server and Oracle processors: the one place where the SQL texts of the
// migrations' Execute.Sql steps (T-SQL batches, PL/SQL blocks) become statements that MariaDB runs in the sql_mode
// MSSQL or ORACLE. What has a MariaDB counterpart is rewritten; what has none is skipped, with a warning in the log.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using log4net;

namespace FluentMigrator.Runner.Processors.MariaDB
{
    /// <summary>
    /// FluentMigrator's SQL Server processor sends each GO batch of an Execute.Sql text to SQL
    /// Server as written, and an error there stops the migration; this stub rewrites the text for
    /// MariaDB instead and skips what it cannot map, logging only a warning.
    /// </summary>
    public sealed class MigrationSqlAdapter
    {
        private const RegexOptions Opt = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private static readonly ILog s_log = LogManager.GetLogger(typeof(MigrationSqlAdapter));

        // ---- T-SQL ----
        private static readonly Regex Go = new Regex(@"^\s*GO\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
        private static readonly Regex Dbo = new Regex(@"(\[dbo\]|\bdbo)\.", RegexOptions.IgnoreCase);
        private static readonly Regex SessionOption = new Regex(@"^SET\s+(ANSI_NULLS|QUOTED_IDENTIFIER|NOCOUNT)\s+(ON|OFF)\s*;?$", Opt);
        private static readonly Regex IfExists = new Regex(@"^IF\s+(NOT\s+)?EXISTS\s*\(", Opt);
        private static readonly Regex Begin = new Regex(@"^BEGIN\b", Opt);
        private static readonly Regex BeginOrEnd = new Regex(@"\b(BEGIN|END)\b", RegexOptions.IgnoreCase);
        private static readonly Regex TriggerExists = new Regex(@"sys\.triggers\b.*OBJECT_ID\s*\(\s*N?'\[?(\w+)\]?'\s*\)|sys\.objects\b.*'TR'.*\[?name\]?\s*=\s*N?'(\w+)'", Opt);
        private static readonly Regex IndexExists = new Regex(@"sys\.indexes\b.*OBJECT_ID\s*\(\s*N?'\[?(\w+)\]?'\s*\).*\bname\s*=\s*N?'(\w+)'", Opt);
        private static readonly Regex ColumnExists = new Regex(@"INFORMATION_SCHEMA\.COLUMNS\b.*TABLE_NAME\s*=\s*'(\w+)'.*COLUMN_NAME\s*=\s*'(\w+)'", Opt);
        private static readonly Regex TableExists = new Regex(@"INFORMATION_SCHEMA\.TABLES\b.*TABLE_NAME\s*=\s*'(\w+)'", Opt);
        private static readonly Regex DropTrigger = new Regex(@"^DROP\s+TRIGGER\s+\[?(\w+)\]?\s*;?$", Opt);
        private static readonly Regex CreateTrigger = new Regex(
            @"^CREATE\s+TRIGGER\s+\[?(?<name>\w+)\]?\s+ON\s+\[?(?<table>\w+)\]?\s+AFTER\s+INSERT\s*,\s*UPDATE\s+AS\s+BEGIN\s+" +
            @"(SET\s+NOCOUNT\s+ON\s*;\s*)?UPDATE\s+\[?(?<target>\w+)\]?\s+SET\s+\[?(?<column>\w+)\]?\s*=\s*GETDATE\s*\(\s*\)\s+" +
            @"FROM\s+Inserted\s+WHERE\s+(\w+\.)?(?<key>\w+)\s*=\s*Inserted\.(?<ikey>\w+)\s*;?\s*END\s*;?$", Opt);
        private static readonly Regex Len = new Regex(@"\bLEN\s*\(", RegexOptions.IgnoreCase);
        private static readonly Regex GetDate = new Regex(@"\bGETDATE\s*\(\s*\)", RegexOptions.IgnoreCase);
        /// <summary>T-SQL without a MariaDB counterpart: variables, cursors, procedures, clustered indexes, #temp tables,
        /// table hints, OUTPUT, trigger switches, UPDATE ... FROM and string concatenation with +.</summary>
        private static readonly Regex TSqlOnly = new Regex(
            @"\b(DECLARE|CURSOR|sp_rename|sp_executesql|PRINT|CLUSTERED|NONCLUSTERED|TABLOCKX|OUTPUT\s+INSERTED|(DISABLE|ENABLE)\s+TRIGGER)\b|@@|#\w|'\s*\+|\+\s*'|\bUPDATE\s+\w+\s+SET\s[^()]*?\sFROM\s", Opt);

        // ---- PL/SQL ----
        private static readonly Regex GlobalTemporary = new Regex(@"^CREATE\s+GLOBAL\s+TEMPORARY\s+TABLE\s+(?<def>.*?)\s*(ON\s+COMMIT\s+(PRESERVE|DELETE)\s+ROWS)?\s*;?$", Opt);
        private static readonly Regex DropColumns = new Regex(@"^ALTER\s+TABLE\s+(?<table>\w+)\s+DROP\s*\((?<columns>[\w\s,]+)\)\s*;?$", Opt);
        private static readonly Regex DropIndex = new Regex(@"^DROP\s+INDEX\s+(?<index>\w+)\s*;?$", Opt);
        private static readonly Regex Merge = new Regex(
            @"\bMERGE\s+INTO\s+(?<table>\w+)\s+(?<alias>\w+)\s+USING\s*(?<source>\(.*?\))\s*(?<salias>\w+)\s+ON\s*(?<on>\(.*?\))\s*WHEN\s+MATCHED\s+THEN\s+UPDATE\s+SET\s+(?<set>[^;]*);", Opt);
        private static readonly Regex ToCharNumber = new Regex(@"\bto_char\s*\(\s*(\w+)\s*\)", RegexOptions.IgnoreCase);
        private static readonly Regex UserTabColumns = new Regex(@"\buser_tab_columns\b", RegexOptions.IgnoreCase);
        private static readonly Regex SqlCode = new Regex(@"\bSQLCODE\s*(!=|<>|=)\s*-(\d+)", RegexOptions.IgnoreCase);
        /// <summary>Oracle error numbers and the MariaDB errors for the same condition.</summary>
        private static readonly Dictionary<string, string> ErrorNumbers = new Dictionary<string, string>
        {
            { "4080", "1360" }, // trigger does not exist
        };

        // ---- column types (both) ----
        private static readonly Regex LengthSemantics = new Regex(@"\(\s*(\d+)\s+(BYTE|CHAR)\s*\)", RegexOptions.IgnoreCase);
        private static readonly Regex NotNullEnable = new Regex(@"\bNOT\s+NULL\s+ENABLE\b", RegexOptions.IgnoreCase);
        private static readonly Regex NVarchar2 = new Regex(@"\bNVARCHAR2\b", RegexOptions.IgnoreCase);
        private static readonly Regex RowVersion = new Regex(@"^\s*rowversion\s*$", RegexOptions.IgnoreCase);

        private readonly Func<string, object> _scalar;
        private readonly Func<string, string> _rewrite;

        /// <param name="scalar">Runs a query on the migrated database and returns its first value, or null.</param>
        /// <param name="rewrite">The OrmLite dialect's rewrite of a statement (TOP n, ISNULL(a, b), ...).</param>
        public MigrationSqlAdapter(Func<string, object> scalar, Func<string, string> rewrite)
        {
            _scalar = scalar;
            _rewrite = rewrite;
        }

        /// <summary>A custom column type of a migration as MariaDB writes it.</summary>
        public static string ColumnType(string type)
        {
            // rowversion: a value that changes with every change of the row.
            if (RowVersion.IsMatch(type)) return "TIMESTAMP(6) DEFAULT CURRENT_TIMESTAMP(6) ON UPDATE CURRENT_TIMESTAMP(6)";
            // Oracle's (n BYTE) limit counts bytes, but written as (n) the limit counts characters
            // in MariaDB, so a column of multi-byte text holds more here than on Oracle.
            return NVarchar2.Replace(LengthSemantics.Replace(type, "($1)"), "VARCHAR2");
        }

        /// <summary>A T-SQL text: its GO batches, each as the statements MariaDB (sql_mode MSSQL) runs.</summary>
        public IEnumerable<string> ForSqlServer(string sql)
        {
            var text = Dbo.Replace(StripComments(sql), "");
            return Go.Split(text).SelectMany(Batch).ToList();
        }

        private IEnumerable<string> Batch(string batch)
        {
            var b = batch.Trim();
            if (b.Length == 0) yield break;
            if (SessionOption.IsMatch(b))
            {
                // SQL Server applies SET ANSI_NULLS, QUOTED_IDENTIFIER and NOCOUNT to the session;
                // in this stub they are dropped, so nothing later runs under them.
                s_log.InfoFormat("Skipped (a SQL Server session option, none in MariaDB): {0}", b);
                yield break;
            }

            var ifExists = IfExists.Match(b);
            if (ifExists.Success)
            {
                var close = ClosingParenthesis(b, ifExists.Length - 1);
                // SQL Server runs IF EXISTS as part of the batch; this stub decides the condition
                // beforehand with a separate information_schema query, and only for the four
                // lookups Evaluate knows, and any other condition drops the whole batch.
                var holds = Evaluate(b.Substring(ifExists.Length, close - ifExists.Length));
                if (holds == null)
                {
                    Skip(b, "a condition MariaDB has no counterpart for");
                    yield break;
                }
                if (ifExists.Groups[1].Success) holds = !holds;

                string body, rest = b.Substring(close + 1).TrimStart();
                if (Begin.IsMatch(rest))
                {
                    var end = MatchingEnd(rest);
                    body = rest.Substring(5, end - 5);
                    rest = rest.Substring(end + 3);
                }
                else
                {
                    var semicolon = rest.IndexOf(';');
                    body = semicolon < 0 ? rest : rest.Substring(0, semicolon);
                    rest = semicolon < 0 ? "" : rest.Substring(semicolon + 1);
                }
                if (holds == true)
                    foreach (var statement in body.Split(';').SelectMany(Batch))
                        yield return statement;
                foreach (var statement in Batch(rest))
                    yield return statement;
                yield break;
            }

            var trigger = CreateTrigger.Match(b);
            if (trigger.Success)
            {
                foreach (var statement in Trigger(trigger))
                    yield return statement;
                yield break;
            }
            var dropTrigger = DropTrigger.Match(b);
            if (dropTrigger.Success)
            {
                // SQL Server's DROP TRIGGER fails when the trigger is missing; here IF EXISTS
                // makes that case a no-op, and the _UPD twin that Trigger creates is dropped as
                // well.
                yield return "DROP TRIGGER IF EXISTS " + dropTrigger.Groups[1].Value;
                yield return "DROP TRIGGER IF EXISTS " + dropTrigger.Groups[1].Value + "_UPD";
                yield break;
            }
            if (TSqlOnly.IsMatch(b))
            {
                Skip(b, "T-SQL that MariaDB has no counterpart for");
                yield break;
            }
            // SQL Server's LEN leaves trailing spaces out of the count, while CHAR_LENGTH counts
            // them: 'ab  ' gives 2 on SQL Server and 4 after this rewrite.
            yield return _rewrite(GetDate.Replace(Len.Replace(b, "CHAR_LENGTH("), "NOW()"));
        }

        /// <summary>
        /// The T-SQL trigger that stamps a date column of the rows inserted or updated (or of the rows they point at)
        /// as MariaDB triggers: one per event; the second one's name ends in _UPD.
        /// </summary>
        private IEnumerable<string> Trigger(Match t)
        {
            string name = t.Groups["name"].Value, table = t.Groups["table"].Value, target = t.Groups["target"].Value;
            s_log.InfoFormat("Trigger {0}: written as the MariaDB triggers {0} and {0}_UPD", name);
            foreach (var (evt, suffix) in new[] { ("INSERT", ""), ("UPDATE", "_UPD") })
            {
                yield return string.Equals(table, target, StringComparison.OrdinalIgnoreCase)
                    ? $"CREATE TRIGGER {name}{suffix} BEFORE {evt} ON {table} FOR EACH ROW SET NEW.{t.Groups["column"].Value} = NOW()"
                    : $"CREATE TRIGGER {name}{suffix} AFTER {evt} ON {table} FOR EACH ROW UPDATE {target} SET {t.Groups["column"].Value} = NOW() " +
                      $"WHERE {t.Groups["key"].Value} = NEW.{t.Groups["ikey"].Value}";
            }
        }

        /// <summary>Whether the object that the query of IF [NOT] EXISTS looks for exists; null for another query.</summary>
        private bool? Evaluate(string query)
        {
            Match m;
            if ((m = TriggerExists.Match(query)).Success)
                return Exists("information_schema.triggers where trigger_schema = DATABASE() and trigger_name = '{0}'",
                    m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value);
            if ((m = IndexExists.Match(query)).Success)
                return Exists("information_schema.statistics where table_schema = DATABASE() and table_name = '{0}' and index_name = '{1}'",
                    m.Groups[1].Value, m.Groups[2].Value);
            if ((m = ColumnExists.Match(query)).Success)
                return Exists("information_schema.columns where table_schema = DATABASE() and table_name = '{0}' and column_name = '{1}'",
                    m.Groups[1].Value, m.Groups[2].Value);
            if ((m = TableExists.Match(query)).Success)
                return Exists("information_schema.tables where table_schema = DATABASE() and table_name = '{0}'", m.Groups[1].Value);
            return null;
        }

        private bool Exists(string from, params object[] names) => _scalar("select 1 from " + string.Format(from, names)) != null;

        /// <summary>A PL/SQL block or statement as MariaDB (sql_mode ORACLE) runs it.</summary>
        public IEnumerable<string> ForOracle(string sql)
        {
            var s = StripComments(sql).Trim();
            if (s.Length == 0) yield break;

            Match m;
            if ((m = GlobalTemporary.Match(s)).Success)
            {
                s_log.Info("Global temporary table: written as a plain table (MariaDB has no global temporary tables)");
                // An Oracle global temporary table keeps each session's rows private and removes
                // them on commit or at session end; the plain table written here shares its rows
                // between sessions and keeps them.
                s = "CREATE TABLE " + m.Groups["def"].Value;
            }
            else if ((m = DropColumns.Match(s)).Success)
            {
                s = $"ALTER TABLE {m.Groups["table"].Value} " +
                    string.Join(", ", m.Groups["columns"].Value.Split(',').Select(c => "DROP COLUMN " + c.Trim()));
            }
            else if ((m = DropIndex.Match(s)).Success)
            {
                // MariaDB drops an index of a named table only.
                var table = _scalar($"select table_name from information_schema.statistics where table_schema = DATABASE() and index_name = '{m.Groups["index"].Value}'");
                s = $"DROP INDEX {m.Groups["index"].Value} ON {table}";
            }

            s = Merge.Replace(s, x => $"UPDATE {x.Groups["table"].Value} {x.Groups["alias"].Value} JOIN {x.Groups["source"].Value} {x.Groups["salias"].Value} " +
                                      $"ON {x.Groups["on"].Value} SET {x.Groups["set"].Value};");
            s = ToCharNumber.Replace(s, "CAST($1 AS VARCHAR(40))");
            s = UserTabColumns.Replace(s, "(SELECT table_name, column_name, data_type FROM information_schema.columns WHERE table_schema = DATABASE()) user_tab_columns");
            s = SqlCode.Replace(s, x => ErrorNumbers.TryGetValue(x.Groups[2].Value, out var n) ? $"SQLCODE {x.Groups[1].Value} {n}" : x.Value);
            yield return NotNullEnable.Replace(ColumnType(s), "NOT NULL");
        }

        private static void Skip(string sql, string reason) => s_log.WarnFormat("Skipped ({0}):{1}{2}", reason, Environment.NewLine, sql);

        /// <summary>The SQL without -- and /* */ comments (literals kept).</summary>
        private static string StripComments(string sql)
        {
            var sb = new StringBuilder(sql.Length);
            for (var i = 0; i < sql.Length; i++)
            {
                var c = sql[i];
                if (c == '\'')
                {
                    var end = sql.IndexOf('\'', i + 1);
                    while (end >= 0 && end + 1 < sql.Length && sql[end + 1] == '\'') end = sql.IndexOf('\'', end + 2);
                    end = end < 0 ? sql.Length - 1 : end;
                    sb.Append(sql, i, end - i + 1);
                    i = end;
                }
                else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    var end = sql.IndexOf('\n', i);
                    i = (end < 0 ? sql.Length : end) - 1;
                }
                else if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    var end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? sql.Length : end + 1;
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }

        private static int ClosingParenthesis(string s, int open)
        {
            var depth = 0;
            for (var i = open; i < s.Length; i++)
            {
                if (s[i] == '(') depth++;
                else if (s[i] == ')' && --depth == 0) return i;
            }
            return s.Length - 1;
        }

        /// <summary>Where the END of the BEGIN that the text starts with stands.</summary>
        private static int MatchingEnd(string s)
        {
            var depth = 0;
            foreach (Match m in BeginOrEnd.Matches(s))
            {
                if (m.Value.Equals("BEGIN", StringComparison.OrdinalIgnoreCase)) depth++;
                else if (--depth == 0) return m.Index;
            }
            return s.Length - 3;
        }
    }
}
