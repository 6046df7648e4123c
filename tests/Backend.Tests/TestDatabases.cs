/*
 * Builds fresh course databases for integration tests. It drops and recreates a database on the
 * server named by an environment variable and runs a schema script from the repository checkout
 * over a dialect-initialised connection. The Create* methods then migrate that database to the
 * latest version. Open and Scalar give tests their own sessions, and RepositoryRoot finds the
 * checkout by walking up from the test binaries.
 */
using System;
using System.Data;
using System.IO;
using cyvivan.Connect.ServiceInterface.Migrations;
using cyvivan.Connect.ServiceModel;
using MySqlConnector;
using ServiceStack.OrmLite;
using ServiceStack.OrmLite.Oracle;
using ServiceStack.OrmLite.SqlServer;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Fresh course databases on the MariaDB of CYVIVAN_TEST_DB: the plug-in's schema script, then (Create*) the
    /// project's migrations through SqlMigrationRunner. LISSY lives in the one database dbo, so LISSY tests join the
    /// collection <see cref="Lissy"/>; each Privoria test names its own database.
    /// </summary>
    public static class TestDatabases
    {
        /// <summary>
        /// The same string must appear in the CollectionDefinition below and in each LISSY test's
        /// Collection attribute, or those tests could run in parallel against the shared dbo.
        /// </summary>
        public const string Lissy = "LISSY database";

        /// <summary>
        /// The *Schema variants stop before migrating, while Create* runs the migrations on the
        /// schema they just built.
        /// </summary>
        public static TargetSystemConfig CreateLissy() => Migrated(CreateLissySchema());

        public static TargetSystemConfig CreatePrivoria(string database) => Migrated(CreatePrivoriaSchema(database));

        /// <summary>The LISSY database dbo (SQL Server, sql_mode MSSQL) with the course schema only.</summary>
        public static TargetSystemConfig CreateLissySchema() =>
            CreateSchema("dbo", TargetSystemEnum.LISSY, DbTypeEnum.MSSQL, "005_cyvivanConnectLISSY/Schema/lissy.sql");

        /// <summary>A Privoria database (Oracle, sql_mode ORACLE) with the course schema only.</summary>
        public static TargetSystemConfig CreatePrivoriaSchema(string database) =>
            CreateSchema(database, TargetSystemEnum.Privoria, DbTypeEnum.Oracle, "004_cyvivanConnectPrivoria/Schema/privoria.sql");

        /// <summary>A new session on the database of the config, in its dialect's sql_mode.</summary>
        public static IDbConnection Open(TargetSystemConfig config)
        {
            var dialect = Dialect(config);
            var connection = dialect.CreateConnection(config.ConnectionString);
            connection.Open();
            // InitConnection runs after Open because it applies the dialect's session setup to a
            // live connection.
            dialect.InitConnection(connection);
            return connection;
        }

        /// <summary>
        /// A new connection is opened and disposed on each call. ExecuteScalar returns the first
        /// column of the first row, or null when there are no rows.
        /// </summary>
        public static object Scalar(TargetSystemConfig config, string sql)
        {
            using (var connection = Open(config))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }

        private static TargetSystemConfig Migrated(TargetSystemConfig config)
        {
            SqlMigrationRunner.MigrateToLatest(config);
            return config;
        }

        private static TargetSystemConfig CreateSchema(string database, TargetSystemEnum target, DbTypeEnum dbType, string script)
        {
            // There is no fallback server, so a missing variable fails at once with a hint on how
            // to run the tests.
            var server = Environment.GetEnvironmentVariable("CYVIVAN_TEST_DB")
                ?? throw new InvalidOperationException("CYVIVAN_TEST_DB is not set; run the tests with scripts/test.sh.");
            using (var connection = new MySqlConnection(server))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                // Both statements run in one command. Dropping first means every call starts from
                // an empty database, even if an earlier run left one behind.
                command.CommandText = $"DROP DATABASE IF EXISTS {database}; CREATE DATABASE {database} CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci";
                command.ExecuteNonQuery();
            }

            var config = new TargetSystemConfig
            {
                ConnectionString = new MySqlConnectionStringBuilder(server) { Database = database }.ConnectionString,
                TargetType = target,
                DbType = dbType,
            };
            // The script runs through Open, so it executes in the dialect's session setup, just as
            // later test sessions do.
            using (var connection = Open(config))
            using (var command = connection.CreateCommand())
            {
                // The whole script file is sent as one command, resolved against the repository
                // root rather than the test output folder.
                command.CommandText = File.ReadAllText(Path.Combine(RepositoryRoot(), script));
                command.ExecuteNonQuery();
            }
            return config;
        }

        /// <summary>
        /// Every DbType other than MSSQL gets the Oracle provider.
        /// </summary>
        private static IOrmLiteDialectProvider Dialect(TargetSystemConfig config) =>
            config.DbType == DbTypeEnum.MSSQL
                ? new SqlServerOrmLiteDialectProvider()
                : (IOrmLiteDialectProvider)new OracleOrmLiteDialectProvider(false, true);

        internal static string RepositoryRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Each pass climbs one folder toward the root; Parent becomes null at the root, which
            // ends the loop.
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Backend.sln")))
                dir = dir.Parent;
            return dir?.FullName ?? throw new InvalidOperationException("Backend.sln not found above " + AppDomain.CurrentDomain.BaseDirectory);
        }
    }

    /// <summary>
    /// xUnit runs tests in one collection one after another; the class needs no members because
    /// only the attribute is used.
    /// </summary>
    [CollectionDefinition(TestDatabases.Lissy)]
    public class LissyDatabaseCollection
    {
    }
}
