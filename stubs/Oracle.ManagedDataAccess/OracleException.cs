// Stand-in for Oracle.ManagedDataAccess (ODP.NET managed client): the error the Oracle dialect catches.
// The OrmLite stand-in raises it where MariaDB (sql_mode ORACLE) meets the same condition.
using System;
using System.Data.Common;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>An Oracle error; <see cref="Number"/> is the ORA- code (8002: CURRVAL not yet defined in this session).</summary>
    public sealed class OracleException : DbException
    {
        public OracleException(int number, string message, Exception inner = null)
            : base($"ORA-{number:00000}: {message}", inner)
        {
            Number = number;
        }

        public int Number { get; }
    }
}
