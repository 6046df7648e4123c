// Stand-in for ServiceStack.OrmLite.SqlServer: the SQL Server dialect, run on MariaDB with the session
// sql_mode MSSQL (bracketed names); SqlRewriter.ForSqlServer rewrites what MariaDB lacks (TOP n, ISNULL(a,b)).
using System;
using System.Data;

namespace ServiceStack.OrmLite.SqlServer
{
    public class SqlServerOrmLiteDialectProvider : OrmLiteDialectProviderBase<SqlServerOrmLiteDialectProvider>
    {
        /// <summary>Marks DateTime values read from the database as UTC.</summary>
        protected bool _ensureUtc;

        public SqlServerOrmLiteDialectProvider() { }

        protected override string SqlMode => "MSSQL";

        public override string RewriteSql(string sql) => SqlRewriter.ForSqlServer(sql);

        public override object ConvertDbValue(object value, Type type)
        {
            var converted = base.ConvertDbValue(value, type);
            if (_ensureUtc && converted is DateTime date) return DateTime.SpecifyKind(date, DateTimeKind.Utc);
            return converted;
        }

        /// <summary>Runs the INSERT, then reads the identity (AUTO_INCREMENT) value of this session.</summary>
        public override long InsertAndGetLastInsertId<T>(IDbCommand dbCmd)
        {
            dbCmd.ExecuteNonQuery();
            dbCmd.Parameters.Clear();
            dbCmd.CommandText = "SELECT LAST_INSERT_ID()";
            return dbCmd.LongScalar();
        }
    }
}
