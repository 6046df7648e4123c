using System;
using System.Collections.Generic;
using System.Linq;

namespace weltanex.SqlTranslator
{
    /// <summary>What TranslateSql does with a statement it cannot parse or print back.</summary>
    public enum ParseErrorAction
    {
        ReturnInputSql,
        ThrowException,
        None
    }

    /// <summary>Casing of table, column and alias names in the translated statement.</summary>
    public enum Casing
    {
        None,
        Lower,
        Upper
    }

    /// <summary>
    /// ROWID handling for SQL Server. With None an UPDATE is left as it is; with Ignore the
    /// translator, as it is written, adds "ROWID = newid()" to the SET list of an UPDATE.
    /// </summary>
    public enum RowidType
    {
        None,
        Ignore
    }

    /// <summary>Options of the translator, shared by all its instances.</summary>
    public static class Settings
    {
        /// <summary>ReturnInputSql by default: a statement the SqlBase parser cannot read is passed on unchanged.</summary>
        public static ParseErrorAction OnParseError = ParseErrorAction.ReturnInputSql;

        /// <summary>Tables, columns and column types of the database; null when unknown.</summary>
        public static DbStructure DbStructure;

        public static Casing Casing = Casing.None;

        /// <summary>Unicode text types and N'...' literals for SQL Server.</summary>
        public static bool Unicode;

        public static RowidType Rowid = RowidType.None;

        /// <summary>Gives every select item without a name an alias built from its text.</summary>
        public static bool AddAlias;
    }

    /// <summary>
    /// The columns of the database's tables, in table order. Names are matched without owner,
    /// table qualifier, brackets or quotes, and case-insensitively.
    /// </summary>
    public class DbStructure
    {
        readonly List<string[]> columns = new List<string[]>();

        public void Add(string table, string column, string type)
        {
            columns.Add(new[] { Bare(table), Bare(column), type });
        }

        /// <summary>The tables holding the column, upper-case and comma-separated; null if none.</summary>
        public string this[string column]
        {
            get
            {
                string[] tables = columns.Where(c => c[1] == Bare(column)).Select(c => c[0]).Distinct().ToArray();
                return tables.Length > 0 ? string.Join(",", tables) : null;
            }
        }

        /// <summary>The type of the table's column; null if unknown.</summary>
        public string this[string column, string table]
        {
            get { return columns.Where(c => c[0] == Bare(table) && c[1] == Bare(column)).Select(c => c[2]).FirstOrDefault(); }
        }

        /// <summary>The type of the table's column at the (0-based) position; null if unknown.</summary>
        public string this[int index, string table]
        {
            get { return columns.Where(c => c[0] == Bare(table)).Select(c => c[2]).ElementAtOrDefault(index); }
        }

        static string Bare(string name)
        {
            return name.Substring(name.LastIndexOf('.') + 1).Trim('[', ']', '"').ToUpper();
        }
    }
}
