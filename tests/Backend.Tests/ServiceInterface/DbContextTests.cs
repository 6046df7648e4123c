/*
 * Runs DbContext against the MariaDB server named by CYVIVAN_TEST_DB. The constructor drops and
 * recreates database infra_test with one table T, and xUnit constructs once per test, so every
 * test starts with an empty table. One test checks that a transaction scope above the configured
 * MaxDbTransactionScope runs without a transaction, while an allowed one makes a nested commit
 * part of the outer rollback. The other test checks that SqlBatchBuilder keeps each row's
 * parameter values apart.
 */
using System;
using System.Linq;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using MySqlConnector;
using ServiceStack.OrmLite;
using ServiceStack.OrmLite.SqlServer;
using Xunit;

namespace Backend.Tests.ServiceInterface
{
    /// <summary>Against the MariaDB of CYVIVAN_TEST_DB (scripts/test.sh), database infra_test.</summary>
    public class DbContextTests
    {
        private readonly string _connectionString;

        public DbContextTests()
        {
            // Fails every test with a plain message instead of a connection error when the
            // variable is missing.
            var server = Environment.GetEnvironmentVariable("CYVIVAN_TEST_DB")
                ?? throw new InvalidOperationException("CYVIVAN_TEST_DB is not set; run the tests with scripts/test.sh.");
            using (var connection = new MySqlConnection(server))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                // T has nullable ID and IDX columns; the scope test fills only ID.
                command.CommandText = "DROP DATABASE IF EXISTS infra_test; CREATE DATABASE infra_test; CREATE TABLE infra_test.T (ID int, IDX int)";
                command.ExecuteNonQuery();
            }
            // Same server with infra_test as default database, so statements can name T without a
            // prefix.
            _connectionString = new MySqlConnectionStringBuilder(server) { Database = "infra_test" }.ConnectionString;
        }

        [Theory]
        [InlineData(DbTransactionScope.Local, DbTransactionScope.Local, true)]
        [InlineData(DbTransactionScope.Local, DbTransactionScope.Global, false)]
        [InlineData(DbTransactionScope.Global, DbTransactionScope.RollbackInnerScope, true)]
        [InlineData(DbTransactionScope.Medium, DbTransactionScope.Person, true)]
        [InlineData(DbTransactionScope.Medium, DbTransactionScope.Commit, false)]
        [InlineData(DbTransactionScope.PerSession, DbTransactionScope.Skip, false)]
        public void ScopesAboveTheAllowedOneRunWithoutTransaction(DbTransactionScope max, DbTransactionScope scope, bool rolledBack)
        {
            using (var db = Context(max))
            {
                // Two inserts, the second inside a nested transaction that commits, then the outer
                // rollback. With an allowed scope the rollback removes both rows, giving count 0.
                // Above the maximum there is no transaction, each insert stands, and count is 2.
                using (var outer = db.BeginTransaction(scope))
                {
                    db.Connection.ExecuteNonQuery("insert into T (ID) values (1)");
                    using (var inner = db.BeginTransaction())
                    {
                        db.Connection.ExecuteNonQuery("insert into T (ID) values (2)");
                        inner.Commit();
                    }
                    outer.Rollback();
                }
                Assert.Equal(rolledBack ? 0 : 2, db.Connection.Scalar<int>("select count(*) from T"));
                // Neither the rollback nor the skipped transaction may leave the context marked
                // disconnected.
                Assert.True(db.State.DatabaseConnected);
            }
        }

        [Fact]
        public void BatchNamesParametersPerRowSoLongerNamesKeepTheirValues()
        {
            using (var db = Context(DbTransactionScope.Local))
            {
                var rows = Enumerable.Range(1, 5).Select(i => new Row { Id = i, Idx = i * 10 }).ToList();
                // Batches of 2 over 5 rows run as 2, 2 and 1 rows. @id is a prefix of @idx, so the
                // check below catches values swapped between those parameters.
                var count = new SqlBatchBuilder<Row>(db)
                    .WithMainSql("insert into T (ID, IDX) values (@id, @idx)", ";")
                    .WithParams((row, p) => { p["id"] = row.Id; p["idx"] = row.Idx; })
                    .ExecuteBatch(rows, 2);

                Assert.Equal(5, count);
                // Every row has IDX = ID * 10, so 10 + 20 + 30 + 40 + 50 = 150 only if all five
                // rows kept their own values.
                Assert.Equal(150, db.Connection.Scalar<int>("select sum(IDX) from T where IDX = ID * 10"));
            }
        }

        public class Row
        {
            public int Id { get; set; }
            public int Idx { get; set; }
        }

        /// <summary>
        /// A fresh context with its own state object each call; the scope test varies only
        /// MaxDbTransactionScope.
        /// </summary>
        private DbContext Context(DbTransactionScope max) =>
            new DbContext(new OrmLiteConnectionFactory(_connectionString, new SqlServerOrmLiteDialectProvider()), new cyvivanConnectState(),
                new TargetSystemConfig { ConnectionString = _connectionString, DbType = DbTypeEnum.MariaDb, MaxDbTransactionScope = max });
    }
}
