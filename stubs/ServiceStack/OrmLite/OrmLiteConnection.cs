// Stand-in for ServiceStack.OrmLite / ServiceStack.Data: connection factory, connection (with its open
// transaction), commands and global settings. Connections are MySqlConnector connections to MariaDB.
using System;
using System.Collections;
using System.Data;
using System.Linq;
using MySqlConnector;
using ServiceStack.OrmLite;

namespace ServiceStack.Data
{
    public interface IDbConnectionFactory
    {
        IDbConnection OpenDbConnection();
        IDbConnection CreateDbConnection();
    }
}

namespace ServiceStack.OrmLite
{
    using ServiceStack.Data;

    public class OrmLiteConnectionFactory : IDbConnectionFactory
    {
        public OrmLiteConnectionFactory(string connectionString, IOrmLiteDialectProvider dialectProvider)
            : this(connectionString, dialectProvider, true) { }

        public OrmLiteConnectionFactory(string connectionString, IOrmLiteDialectProvider dialectProvider, bool setGlobalDialectProvider)
        {
            ConnectionString = connectionString;
            DialectProvider = dialectProvider;
            if (setGlobalDialectProvider) OrmLiteConfig.DialectProvider = dialectProvider;
        }

        public string ConnectionString { get; set; }
        public IOrmLiteDialectProvider DialectProvider { get; set; }

        public IDbConnection CreateDbConnection() => new OrmLiteConnection(this);

        public IDbConnection OpenDbConnection()
        {
            var conn = new OrmLiteConnection(this);
            conn.Open();
            return conn;
        }
    }

    /// <summary>A database connection with its dialect, command timeout and open transaction.</summary>
    public class OrmLiteConnection : IDbConnection
    {
        private readonly OrmLiteConnectionFactory _factory;

        public OrmLiteConnection(OrmLiteConnectionFactory factory)
        {
            _factory = factory;
            DbConnection = factory.DialectProvider.CreateConnection(factory.ConnectionString);
        }

        public IDbConnection DbConnection { get; }
        public IOrmLiteDialectProvider DialectProvider => _factory.DialectProvider;
        /// <summary>The transaction begun on this connection and not yet ended.</summary>
        public IDbTransaction Transaction { get; set; }
        /// <summary>Seconds; null takes OrmLiteConfig.CommandTimeout.</summary>
        public int? CommandTimeout { get; set; }

        public string ConnectionString { get => DbConnection.ConnectionString; set => DbConnection.ConnectionString = value; }
        public int ConnectionTimeout => DbConnection.ConnectionTimeout;
        public string Database => DbConnection.Database;
        public ConnectionState State => DbConnection.State;

        /// <summary>
        /// Open always opens the MySqlConnector connection and then calls InitConnection in this
        /// stub. Real OrmLite opens only a closed connection, closing a broken one first. So a
        /// second Open here goes straight to the provider on an already open connection.
        /// </summary>
        public void Open()
        {
            DbConnection.Open();
            DialectProvider.InitConnection(DbConnection);
        }

        public void Close() => DbConnection.Close();
        public void ChangeDatabase(string databaseName) => DbConnection.ChangeDatabase(databaseName);

        public IDbTransaction BeginTransaction() => BeginTransaction(IsolationLevel.ReadCommitted);

        public IDbTransaction BeginTransaction(IsolationLevel il)
        {
            Transaction = new OrmLiteTransaction(this, DbConnection.BeginTransaction(il));
            return Transaction;
        }

        public IDbCommand CreateCommand() =>
            new OrmLiteCommand(this, (MySqlCommand)DbConnection.CreateCommand())
            {
                Transaction = Transaction,
                CommandTimeout = CommandTimeout ?? OrmLiteConfig.CommandTimeout,
            };

        public void Dispose() => DbConnection.Dispose();
    }

    internal sealed class OrmLiteTransaction : IDbTransaction
    {
        private readonly OrmLiteConnection _conn;
        private readonly IDbTransaction _tx;

        public OrmLiteTransaction(OrmLiteConnection conn, IDbTransaction tx) { _conn = conn; _tx = tx; }

        public IDbConnection Connection => _conn;
        public IsolationLevel IsolationLevel => _tx.IsolationLevel;
        public void Commit() { _tx.Commit(); End(); }
        public void Rollback() { _tx.Rollback(); End(); }
        public void Dispose() { _tx.Dispose(); End(); }
        private void End() { if (_conn.Transaction == this) _conn.Transaction = null; }
    }

    /// <summary>
    /// A command on an OrmLiteConnection. It keeps the text and parameters as the caller gave them and hands
    /// MariaDB the dialect's rewrite of the text with @-prefixed parameter names.
    /// </summary>
    internal sealed class OrmLiteCommand : IDbCommand
    {
        private readonly OrmLiteConnection _conn;
        private readonly MySqlCommand _cmd;
        private readonly ParameterList _parameters = new ParameterList();

        public OrmLiteCommand(OrmLiteConnection conn, MySqlCommand cmd) { _conn = conn; _cmd = cmd; }

        public string CommandText { get; set; }
        public int CommandTimeout { get => _cmd.CommandTimeout; set => _cmd.CommandTimeout = value; }
        public CommandType CommandType { get => _cmd.CommandType; set => _cmd.CommandType = value; }
        /// <summary>
        /// The setter ignores its value in this stub, so the command always stays on the connection
        /// it was made from. Real OrmLite's command passes a new connection on to the wrapped
        /// provider command.
        /// </summary>
        public IDbConnection Connection { get => _conn; set { } }
        public IDataParameterCollection Parameters => _parameters;
        public IDbTransaction Transaction { get; set; }
        public UpdateRowSource UpdatedRowSource { get => _cmd.UpdatedRowSource; set => _cmd.UpdatedRowSource = value; }

        public void Cancel() => _cmd.Cancel();
        public IDbDataParameter CreateParameter() => _cmd.CreateParameter();
        /// <summary>
        /// Prepare does nothing in this stub, while the real OrmLite command passes it on to the
        /// wrapped provider command.
        /// </summary>
        public void Prepare() { }
        public void Dispose() => _cmd.Dispose();

        public int ExecuteNonQuery() { Bind(); return _cmd.ExecuteNonQuery(); }
        public IDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);
        public IDataReader ExecuteReader(CommandBehavior behavior) { Bind(); return new Reader(_cmd.ExecuteReader(behavior), behavior.HasFlag(CommandBehavior.KeyInfo)); }
        public object ExecuteScalar() { Bind(); return _conn.DialectProvider.CheckScalarResult(CommandText, _cmd.ExecuteScalar()); }

        private void Bind()
        {
            _cmd.CommandText = _conn.DialectProvider.RewriteSql(CommandText);
            _cmd.Parameters.Clear();
            foreach (IDataParameter p in _parameters)
            {
                var copy = p is MySqlParameter mp ? mp.Clone() : new MySqlParameter { Value = p.Value, Direction = p.Direction };
                copy.ParameterName = "@" + p.ParameterName.TrimStart('@', ':', '?');
                _cmd.Parameters.Add(copy);
            }
        }

        private sealed class ParameterList : ArrayList, IDataParameterCollection
        {
            public object this[string parameterName]
            {
                get => this.Cast<IDataParameter>().FirstOrDefault(p => p.ParameterName == parameterName);
                set { RemoveAt(parameterName); Add(value); }
            }

            public bool Contains(string parameterName) => IndexOf(parameterName) >= 0;
            public int IndexOf(string parameterName) => this.Cast<IDataParameter>().ToList().FindIndex(p => p.ParameterName == parameterName);
            public void RemoveAt(string parameterName) { var i = IndexOf(parameterName); if (i >= 0) RemoveAt(i); }
        }

        /// <summary>
        /// The reader of a command. Its schema table marks key and unique columns only when they were asked for with
        /// CommandBehavior.KeyInfo, as the SQL Server and Oracle readers do (MySqlConnector marks them always, and
        /// DataTable.Load would then merge the rows that share a key).
        /// </summary>
        private sealed class Reader : IDataReader
        {
            private readonly IDataReader _reader;
            private readonly bool _keyInfo;

            public Reader(IDataReader reader, bool keyInfo) { _reader = reader; _keyInfo = keyInfo; }

            public DataTable GetSchemaTable()
            {
                var schema = _reader.GetSchemaTable();
                if (schema != null && !_keyInfo)
                    foreach (DataRow row in schema.Rows) row["IsKey"] = row["IsUnique"] = false;
                return schema;
            }

            public object this[int i] => _reader[i];
            public object this[string name] => _reader[name];
            public int Depth => _reader.Depth;
            public bool IsClosed => _reader.IsClosed;
            public int RecordsAffected => _reader.RecordsAffected;
            public int FieldCount => _reader.FieldCount;
            public void Close() => _reader.Close();
            public void Dispose() => _reader.Dispose();
            public bool NextResult() => _reader.NextResult();
            public bool Read() => _reader.Read();
            public bool GetBoolean(int i) => _reader.GetBoolean(i);
            public byte GetByte(int i) => _reader.GetByte(i);
            public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) => _reader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
            public char GetChar(int i) => _reader.GetChar(i);
            public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) => _reader.GetChars(i, fieldoffset, buffer, bufferoffset, length);
            public IDataReader GetData(int i) => _reader.GetData(i);
            public string GetDataTypeName(int i) => _reader.GetDataTypeName(i);
            public DateTime GetDateTime(int i) => _reader.GetDateTime(i);
            public decimal GetDecimal(int i) => _reader.GetDecimal(i);
            public double GetDouble(int i) => _reader.GetDouble(i);
            public Type GetFieldType(int i) => _reader.GetFieldType(i);
            public float GetFloat(int i) => _reader.GetFloat(i);
            public Guid GetGuid(int i) => _reader.GetGuid(i);
            public short GetInt16(int i) => _reader.GetInt16(i);
            public int GetInt32(int i) => _reader.GetInt32(i);
            public long GetInt64(int i) => _reader.GetInt64(i);
            public string GetName(int i) => _reader.GetName(i);
            public int GetOrdinal(string name) => _reader.GetOrdinal(name);
            public string GetString(int i) => _reader.GetString(i);
            public object GetValue(int i) => _reader.GetValue(i);
            public int GetValues(object[] values) => _reader.GetValues(values);
            public bool IsDBNull(int i) => _reader.IsDBNull(i);
        }
    }

    public static class OrmLiteConfig
    {
        /// <summary>Default command timeout in seconds.</summary>
        public static int CommandTimeout { get; set; } = 30;
        /// <summary>The dialect of connections that are no OrmLiteConnection (set by the connection factory).</summary>
        public static IOrmLiteDialectProvider DialectProvider { get; set; }
        /// <summary>Runs on every row before it is inserted.</summary>
        public static Action<IDbCommand, object> InsertFilter { get; set; }
        /// <summary>Runs on every row before it is updated.</summary>
        public static Action<IDbCommand, object> UpdateFilter { get; set; }

        public static IOrmLiteDialectProvider GetDialectProvider(this IDbConnection db) =>
            (db as OrmLiteConnection)?.DialectProvider ?? OrmLiteConfig.DialectProvider;
    }
}
