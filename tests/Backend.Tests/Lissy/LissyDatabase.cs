/*
 * Gives each test a freshly created LISSY database, plus the connection factory, connector state
 * and configuration manager that the LISSY repositories expect. The constructor builds these in
 * dependency order: database config, connection factory, state, settings, then template and script
 * repositories read from embedded resources, and finally the DbContext. Tests write fixture rows
 * through Exec and read results through Scalar on the same context connection that they pass to
 * repositories.
 */
using System;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using ServiceStack.OrmLite;
using ServiceStack.OrmLite.SqlServer;
using ServiceStack.VirtualPath;

namespace Backend.Tests.Lissy
{
    /// <summary>
    /// A fresh, migrated LISSY database dbo (TestDatabases) with a context on it and the settings
    /// and state the LISSY repositories read.
    /// </summary>
    public sealed class LissyDatabase : IDisposable
    {
        public LissyDatabase()
        {
            // Each instance asks TestDatabases for a new database, so tests never see each other's
            // rows.
            Config = TestDatabases.CreateLissy();
            Factory = new OrmLiteConnectionFactory(Config.ConnectionString, new SqlServerOrmLiteDialectProvider());
            State = new cyvivanConnectState { VendorId = "V1", DbType = DbTypeEnum.MSSQL, TargetSystemType = TargetSystemEnum.LISSY };
            // Every option block is instantiated so that repositories reading settings find
            // objects rather than nulls; promotional use is switched off.
            ConfigManager = new ConfigurationManager(null, null, null, null, null)
            {
                Settings = new Settings
                {
                    TargetSystemOptions = Config,
                    GlobalOptions = new GlobalOptions(),
                    BookingOptions = new BookingOptions(),
                    ExportOptions = new ExportOptions(),
                    NotificationOptions = new NotificationOptions(),
                    MandateOptions = new MandateOptions(),
                    UserAccountOptions = new UserAccountOptions { PromotionalUseStrategy = PromotionalUseStrategy.None },
                    LecturerAccountOptions = new LecturerAccountOptions(),
                    CourseRequestOptions = new CourseRequestOptions(),
                    SearchOptions = new SearchOptionsConfig(),
                },
                Shared = new SharedConfiguration(),
                Institution = new Institution { Name = "Volkshochschule Musterstadt" },
            };
            // The templates and scripts embedded in 006, as the service reads them without a program folder.
            var templates = new cyvivanVirtualPathProvider(null, new ResourceVirtualPathProvider(null, typeof(cyvivan.Connect.cyvivanConnectAppHostExtensions)));
            // SQL templates and scripts are loaded from the assembly's embedded resources, so no
            // program folder on disk is needed.
            ConfigManager.SqlTemplates = new FileSystemSqlTemplateRepository(Config, templates);
            ConfigManager.ScriptRepository = new FileSystemScriptRepository(templates);
            // Created last because it needs the factory, the state and the config built above.
            Db = new DbContext(Factory, State, Config);
        }

        public TargetSystemConfig Config { get; }
        public OrmLiteConnectionFactory Factory { get; }
        public cyvivanConnectState State { get; }
        public ConfigurationManager ConfigManager { get; }
        public DbContext Db { get; }

        /// <summary>
        /// Runs raw SQL with an anonymous object for its @ parameters and returns the affected row
        /// count.
        /// </summary>
        public int Exec(string sql, object args = null) => Db.Connection.ExecuteSql(sql, args);

        public T Scalar<T>(string sql, object args = null) => Db.Connection.Scalar<T>(sql, args);

        /// <summary>
        /// Disposing releases only the context.
        /// </summary>
        public void Dispose() => Db.Dispose();
    }
}
