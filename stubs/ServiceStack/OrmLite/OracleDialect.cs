// Stand-in for ServiceStack.OrmLite.Oracle: the Oracle dialect, run on MariaDB with the session sql_mode
// ORACLE (seq.NEXTVAL/CURRVAL FROM dual); SqlRewriter.ForOracle turns :name parameters into @name.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace ServiceStack.OrmLite.Oracle
{
    public class OracleOrmLiteDialectProvider : OrmLiteDialectProviderBase<OracleOrmLiteDialectProvider>
    {
        private static readonly Regex CurrVal = new Regex(@"^\s*SELECT\s+([\w$#.""]+)\.CURRVAL\s+FROM\s+dual\s*;?\s*$", RegexOptions.IgnoreCase);

        /// <summary>Oracle's reserved words, which Oracle needs quoted. MariaDB gets every name quoted (names stay case-insensitive there).</summary>
        protected List<string> ReservedNames = new List<string>
        {
            "ACCESS", "ADD", "ALL", "ALTER", "AND", "ANY", "AS", "ASC", "AUDIT", "BETWEEN", "BY", "CHAR", "CHECK", "CLUSTER",
            "COLUMN", "COMMENT", "COMPRESS", "CONNECT", "CREATE", "CURRENT", "DATE", "DECIMAL", "DEFAULT", "DELETE", "DESC",
            "DISTINCT", "DROP", "ELSE", "EXCLUSIVE", "EXISTS", "FILE", "FLOAT", "FOR", "FROM", "GRANT", "GROUP", "HAVING",
            "IDENTIFIED", "IMMEDIATE", "IN", "INCREMENT", "INDEX", "INITIAL", "INSERT", "INTEGER", "INTERSECT", "INTO", "IS",
            "LEVEL", "LIKE", "LOCK", "LONG", "MAXEXTENTS", "MINUS", "MODE", "MODIFY", "NOT", "NOWAIT", "NULL", "NUMBER", "OF",
            "OFFLINE", "ON", "ONLINE", "OPTION", "OR", "ORDER", "PASSWORD", "PCTFREE", "PRIOR", "PUBLIC", "RAW", "RENAME",
            "RESOURCE", "REVOKE", "ROW", "ROWID", "ROWNUM", "ROWS", "SELECT", "SESSION", "SET", "SHARE", "SIZE", "SMALLINT",
            "START", "SYNONYM", "SYSDATE", "TABLE", "THEN", "TO", "TRIGGER", "TYPE", "UID", "UNION", "UNIQUE", "UPDATE", "USER",
            "VALIDATE", "VALUES", "VARCHAR", "VARCHAR2", "VIEW", "WHENEVER", "WHERE", "WITH",
        };

        public OracleOrmLiteDialectProvider(bool compactGuid, bool quoteNames, string clientProvider = "Oracle.DataAccess.Client")
        {
            ClientProvider = clientProvider;
            ParamString = ":";
        }

        /// <summary>The ADO.NET provider the connection strings were written for (the connections are MySqlConnector ones).</summary>
        public string ClientProvider { get; }

        protected override string SqlMode => "ORACLE";

        public override bool InsertsAutoIncrementColumns => true;

        public override string RewriteSql(string sql) => SqlRewriter.ForOracle(sql);

        /// <summary>The sequence of an auto-increment column: the given one, else {table}_{field}_GEN.</summary>
        public virtual string Sequence(string modelName, string fieldName, string sequence) =>
            string.IsNullOrEmpty(sequence) ? $"{modelName}_{fieldName}_GEN" : sequence;

        /// <summary>MariaDB gives NULL for CURRVAL before NEXTVAL in the session, where Oracle raises ORA-08002.</summary>
        public override object CheckScalarResult(string sql, object result)
        {
            if (result == null || result is DBNull)
            {
                var m = CurrVal.Match(sql);
                if (m.Success)
                    throw new OracleException(8002, $"sequence {m.Groups[1].Value}.CURRVAL is not yet defined in this session");
            }
            return result;
        }

        /// <summary>Runs the INSERT, then reads the key: CURRVAL of its sequence, or the bound key value.</summary>
        public override long InsertAndGetLastInsertId<T>(IDbCommand dbCmd)
        {
            dbCmd.ExecuteNonQuery();
            var pk = GetModel(typeof(T)).PrimaryKey;
            if (pk == null) return 0;
            if (pk.AutoIncrement && !string.IsNullOrEmpty(pk.Sequence))
            {
                dbCmd.Parameters.Clear();
                dbCmd.CommandText = $"SELECT {pk.Sequence}.CURRVAL FROM dual";
                return dbCmd.LongScalar();
            }
            var p = (IDataParameter)dbCmd.Parameters[this.GetParam(SanitizeFieldNameForParamName(pk.FieldName))];
            return Convert.ToInt64(p.Value);
        }
    }
}
