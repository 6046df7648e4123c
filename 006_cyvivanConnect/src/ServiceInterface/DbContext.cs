using System;
using System.Collections.Generic;
using System.Data;
using ServiceStack.Logging;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// An OrmLite connection (opened on first use) with the dialect facts of the target database
    /// and session variables. Transactions honour TargetSystemConfig.MaxDbTransactionScope.
    /// </summary>
    public class DbContext : IOrmLiteDbContext
    {
        private static readonly ILog s_log = LogManager.GetLogger(typeof(DbContext));

        private readonly TargetSystemConfig _config;
        private readonly bool _readOnly;
        private readonly Dictionary<string, object> _sessionVariables = new Dictionary<string, object>();
        private OrmLiteConnection _connection;

        public DbContext(OrmLiteConnectionFactory connectionFactory, cyvivanConnectState state, TargetSystemConfig config, bool readOnly = false)
        {
            ConnectionFactory = connectionFactory;
            State = state;
            _config = config;
            _readOnly = readOnly;
        }

        public DbTypeEnum DbType => _config?.DbType ?? State?.DbType ?? DbTypeEnum.none;
        /// <summary>SQL Server before 2008 (the state's IsSqlServer: major version below 10).</summary>
        public bool IsSqlServer2005 => DbType == DbTypeEnum.MSSQL && State?.IsSqlServer == true;
        public bool IsSqlServer2016 => DbType == DbTypeEnum.MSSQL && State?.IsSqlServer2016 == true;
        public cyvivanConnectState State { get; }
        public OrmLiteConnectionFactory ConnectionFactory { get; }

        public OrmLiteConnection Connection
        {
            get
            {
                if (_connection == null)
                {
                    try
                    {
                        _connection = (OrmLiteConnection)ConnectionFactory.OpenDbConnection();
                        if (_config?.GlobalSqlCommandTimeout > 0)
                            _connection.CommandTimeout = _config.GlobalSqlCommandTimeout;
                    }
                    catch (Exception)
                    {
                        if (State != null)
                            State.DatabaseConnected = false;
                        throw;
                    }
                    if (State != null)
                        State.DatabaseConnected = true;
                }
                return _connection;
            }
        }

        /// <summary>
        /// A real transaction when the scope is allowed (see <see cref="IsAllowed"/>) and none is open
        /// on the connection yet; else a stand-in that leaves commit and rollback to the open
        /// transaction, or to the statements themselves (autocommit).
        /// </summary>
        public IDbTransaction BeginTransaction(DbTransactionScope scope = DbTransactionScope.Local)
        {
            var max = _config?.MaxDbTransactionScope ?? DbTransactionScope.Local;
            if (_readOnly || !IsAllowed(scope, max) || Connection.Transaction != null)
            {
                s_log.Debug($"Transaction of scope {scope} runs without own transaction (allowed: {max}).");
                return new NoTransaction(Connection);
            }
            return Connection.BeginTransaction();
        }

        /// <summary>
        /// Scopes rank Local (statements that generate ids) &lt; Medium (a repository's writes) &lt;
        /// Global (a whole registration) &lt; PerSession (everything); the other names rank with the
        /// level their callers use them for. A scope runs in a transaction when it does not rank
        /// above the allowed one; Skip never does.
        /// </summary>
        public static bool IsAllowed(DbTransactionScope scope, DbTransactionScope max)
        {
            return scope != DbTransactionScope.Skip && max != DbTransactionScope.Skip && Rank(scope) <= Rank(max);
        }

        private static int Rank(DbTransactionScope scope)
        {
            switch (scope)
            {
                case DbTransactionScope.Local:
                    return 0;
                case DbTransactionScope.Medium:
                case DbTransactionScope.Person:
                case DbTransactionScope.Write:
                case DbTransactionScope.NewWriteTransaction:
                case DbTransactionScope.Extended:
                    return 1;
                case DbTransactionScope.PerSession:
                    return 3;
                default:
                    // Global and the whole-order scopes (Commit, Rollback, CommitInnerScope,
                    // RollbackInnerScope, Nested, RequireNew).
                    return 2;
            }
        }

        public void PrepareSessionVariable(string key, object value) => _sessionVariables[key] = value;
        public bool HasSessionVariable(string key) => _sessionVariables.ContainsKey(key);
        public bool TryGetSessionVariable(string key, out object value) => _sessionVariables.TryGetValue(key, out value);
        public void ResetSessionVariables() => _sessionVariables.Clear();

        public void Dispose()
        {
            _connection?.Transaction?.Dispose();
            _connection?.Dispose();
            _connection = null;
        }

        private sealed class NoTransaction : IDbTransaction
        {
            public NoTransaction(IDbConnection connection) { Connection = connection; }
            public IDbConnection Connection { get; }
            public IsolationLevel IsolationLevel => IsolationLevel.Unspecified;
            public void Commit() { }
            public void Rollback() { }
            public void Dispose() { }
        }
    }
}
