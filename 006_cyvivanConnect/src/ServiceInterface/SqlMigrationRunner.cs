/*
 * Builds a fresh FluentMigrator service provider from a TargetSystemConfig for every call,
 * resolves the runner and version loader in a scope, and then migrates up or down. CreateServices
 * checks the config and picks the migration namespace and the processor. Setup resolves the
 * services and reads the version table. Run wraps the migration step itself. Provider and scope
 * are disposed at the end of each call, so no state is kept between calls.
 */
using System;
using System.Linq;
using FluentMigrator.Runner;
using FluentMigrator.Runner.Initialization;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface.Migrations
{
    /// <summary>
    /// Runs the FluentMigrator migrations of the target system (the LISSY or the Privoria namespace) against the
    /// course database of a TargetSystemConfig; DbType picks the SQL Server or the Oracle processor. A failure before
    /// the first migration step (configuration, connection, version table) is a SqlSetupMigrationException, a failing
    /// step a SqlMigrationException.
    /// </summary>
    public static class SqlMigrationRunner
    {
        private static readonly ILog s_log = LogManager.GetLogger(typeof(SqlMigrationRunner));

        /// <summary>
        /// The version of the database before and after a migration.
        /// </summary>
        public class MigrationInfo
        {
            public MigrationInfo(long oldVersion, long targetVersion)
            {
                OldVersion = oldVersion;
                TargetVersion = targetVersion;
            }

            public long OldVersion { get; }

            public long TargetVersion { get; }
        }

        /// <summary>
        /// Applies every migration that the database lacks.
        /// </summary>
        public static MigrationInfo MigrateToLatest(TargetSystemConfig config)
        {
            // The provider is built inside the using, so a setup exception from CreateServices is
            // thrown before anything needs disposing.
            using (var services = CreateServices(config))
            using (var scope = services.CreateScope())
            {
                var runner = Setup(scope.ServiceProvider, out var loader);
                // Read before migrating; Latest() is the highest applied version in the table that
                // Setup loaded.
                var oldVersion = loader.VersionInfo.Latest();
                Run(() => runner.MigrateUp(), "Migration to the latest version failed");
                // The loader still holds the versions read in Setup, so without this reload
                // targetVersion would always equal oldVersion.
                loader.LoadVersionInfo();
                var targetVersion = loader.VersionInfo.Latest();
                s_log.InfoFormat("Database migrated from version {0} to {1}.", oldVersion, targetVersion);
                return new MigrationInfo(oldVersion, targetVersion);
            }
        }

        /// <summary>
        /// Reverts the migrations above the given version.
        /// </summary>
        public static void DowngradeTo(TargetSystemConfig config, long version)
        {
            using (var services = CreateServices(config))
            using (var scope = services.CreateScope())
            {
                // The loader is not used afterwards, but Setup still loads the version table, so
                // connection or table failures are reported as setup errors before MigrateDown
                // starts.
                var runner = Setup(scope.ServiceProvider, out _);
                Run(() => runner.MigrateDown(version), "Downgrade to version " + version + " failed");
                s_log.InfoFormat("Database downgraded to version {0}.", version);
            }
        }

        private static ServiceProvider CreateServices(TargetSystemConfig config)
        {
            // The null-conditional makes a null config fail here with a setup exception instead of
            // a NullReferenceException on the next lines.
            if (string.IsNullOrEmpty(config?.ConnectionString))
                throw new SqlSetupMigrationException("No connection string for the sql migration.");

            string migrations;
            // Only the migrations in the namespace of the target system's M01_CreateBaseTables
            // class are run; any other target type is rejected before a provider is built.
            switch (config.TargetType)
            {
                case TargetSystemEnum.LISSY:
                    migrations = typeof(LISSY.Migrations.M01_CreateBaseTables).Namespace;
                    break;
                case TargetSystemEnum.Privoria:
                    migrations = typeof(Privoria.Migrations.M01_CreateBaseTables).Namespace;
                    break;
                default:
                    throw new SqlSetupMigrationException($"No sql migrations for the target system {config.TargetType}.");
            }

            // Any DbType whose name contains "orac" in any casing selects the managed Oracle
            // processor; apart from those, only MSSQL passes.
            var oracle = config.DbType.ToString().ToLower().Contains("orac");
            if (!oracle && config.DbType != DbTypeEnum.MSSQL)
                throw new SqlSetupMigrationException($"No sql migrations for the database type {config.DbType}.");

            return new ServiceCollection()
                .AddFluentMigratorCore()
                .ConfigureRunner(rb => (oracle ? rb.AddOracleManaged() : rb.AddSqlServer())
                    .WithGlobalConnectionString(config.ConnectionString)
                    .ScanIn(typeof(SqlMigrationRunner).Assembly).For.Migrations())
                .Configure<TypeFilterOptions>(options =>
                {
                    options.Namespace = migrations;
                    // Migrations in sub-namespaces of the chosen namespace are not picked up.
                    options.NestedNamespaces = false;
                })
                .BuildServiceProvider(false);
        }

        /// <summary>
        /// The runner, connected, with the versions the database holds.
        /// </summary>
        private static IMigrationRunner Setup(IServiceProvider provider, out IVersionLoader loader)
        {
            try
            {
                var runner = provider.GetRequiredService<IMigrationRunner>();
                loader = provider.GetRequiredService<IVersionLoader>();
                loader.LoadVersionInfo();
                return runner;
            }
            catch (Exception ex)
            {
                // Resolution and version loading share one catch, so any failure here becomes a
                // SqlSetupMigrationException carrying the original exception as its inner
                // exception.
                throw new SqlSetupMigrationException("Could not set up the sql migration: " + ex.Message, ex);
            }
        }

        private static void Run(Action migrate, string error)
        {
            try
            {
                migrate();
            }
            catch (Exception ex)
            {
                // The step's text prefixes the inner message, e.g. "Downgrade to version 3 failed:
                // …", and the original exception stays available as the inner exception.
                throw new SqlMigrationException(error + ": " + ex.Message, ex);
            }
        }
    }
}
