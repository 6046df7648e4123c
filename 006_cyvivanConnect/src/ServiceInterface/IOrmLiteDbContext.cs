/*
 * A disposable database context. It exposes the database type, SQL Server version flags, state,
 * and the OrmLite connection factory and connection. It also opens transactions and keeps named
 * session variables.
 */
using System;
using cyvivan.Connect.ServiceModel;
using ServiceStack.OrmLite;
using System.Data;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IOrmLiteDbContext : IDisposable
    {
        DbTypeEnum DbType { get; }
        bool IsSqlServer2005 { get; }
        bool IsSqlServer2016 { get; }
        cyvivanConnectState State { get; }
        OrmLiteConnectionFactory ConnectionFactory { get; }
        OrmLiteConnection Connection { get; }

        /// <summary>
        /// The transaction scope defaults to DbTransactionScope.Local.
        /// </summary>
        IDbTransaction BeginTransaction(DbTransactionScope scope = DbTransactionScope.Local);
        void PrepareSessionVariable(string key, object value);
        bool HasSessionVariable(string key);
        bool TryGetSessionVariable(string key, out object value);
        /// <summary>
        /// Resets all session variables at once; no key is taken.
        /// </summary>
        void ResetSessionVariables();
    }
}
