/*
 * Builds a ServiceStack host around a newly created Privoria database for tests that need the
 * plug-in's classes as the container builds them. The constructor prepares the database, a
 * temporary program folder and the ConfigurationManager, then registers the path provider and adds
 * the plug-in. It then calls Init, which runs Configure to register the state, connection, context
 * factory, path provider and dialect helper. Callers take database contexts from CreateDbContext
 * and must Dispose the host, which also deletes the program folder.
 */
using System;
using System.IO;
using cyvivan.Connect.Privoria;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using Funq;
using ServiceStack;
using ServiceStack.OrmLite;
using ServiceStack.OrmLite.Oracle;
using ServiceStack.VirtualPath;

namespace Backend.Tests.Privoria
{
    /// <summary>
    /// A fresh Privoria database (schema and migrations) and an app host that registers what the service's
    /// composition root hands the plug-in (settings, state, connection and context factories, SQL templates of 006
    /// and of a program folder), then adds PrivoriaPlugin.
    /// </summary>
    public sealed class PrivoriaHost : ServiceStackHost
    {
        public TargetSystemConfig Config { get; }
        public ConfigurationManager ConfigurationManager { get; }
        /// <summary>
        /// This is a unique folder under the temp path for each host, so hosts never share template
        /// or script files. It is created in the constructor and deleted in Dispose.
        /// </summary>
        public string ProgramDir { get; } = Path.Combine(Path.GetTempPath(), "cyvivan-privoria-" + Guid.NewGuid().ToString("N"));

        public PrivoriaHost(string database) : base("Privoria tests")
        {
            Config = TestDatabases.CreatePrivoria(database);
            Config.UserId = "WEB";
            Directory.CreateDirectory(ProgramDir);
            // The provider combines the embedded resources of the assembly holding
            // cyvivanConnectAppHostExtensions with the files in ProgramDir.
            var pathProvider = new cyvivanVirtualPathProvider(null,
                new ResourceVirtualPathProvider(null, typeof(cyvivan.Connect.cyvivanConnectAppHostExtensions)),
                new FileSystemVirtualPathProvider(null, ProgramDir));
            // The same path provider backs both the SQL template and the script repositories.
            // Every settings section is a default-constructed options object, and Config serves as
            // the target-system options, so the settings and the host point at one database.
            ConfigurationManager = new ConfigurationManager(null, null, new FileSystemSqlTemplateRepository(Config, pathProvider), null, new FileSystemScriptRepository(pathProvider))
            {
                Settings = new Settings
                {
                    TargetSystemOptions = Config,
                    GlobalOptions = new GlobalOptions(),
                    BookingOptions = new BookingOptions(),
                    SearchOptions = new SearchOptionsConfig(),
                    MandateOptions = new MandateOptions(),
                    NotificationOptions = new NotificationOptions(),
                    ExportOptions = new ExportOptions(),
                    UserAccountOptions = new UserAccountOptions(),
                    LecturerAccountOptions = new LecturerAccountOptions(),
                    CourseRequestOptions = new CourseRequestOptions(),
                    AuditOptions = new AuditOptions(),
                }
            };
            // The path provider is registered directly in the constructor, before the plug-in is
            // added and before Init.
            Container.Register(pathProvider);
            Plugins.Add(new PrivoriaPlugin(ConfigurationManager));
            Init();
        }

        public override void Configure(Container container)
        {
            container.Register<IConfigurationManager>(ConfigurationManager);
            // VendorId V1 matches the vendor part of the GlobalIds that the repository tests
            // build.
            container.Register(new cyvivanConnectState { DbType = Config.DbType, TargetSystemType = Config.TargetType, VendorId = "V1" });
            container.Register(new OrmLiteConnectionFactory(Config.ConnectionString, new OracleOrmLiteDialectProvider(false, true)));
            // One factory instance is registered under both its concrete type and
            // IDbContextFactory, so either lookup returns the same object.
            var dbContextFactory = new DbContextFactory(this);
            container.Register(dbContextFactory);
            container.Register<IDbContextFactory>(dbContextFactory);
            container.Register<IPathProvider>(new PathProvider(ProgramDir));
            container.Register<ISqlDialectHelper>(new OracleSqlDialectHelper());
        }

        public IOrmLiteDbContext CreateDbContext() => Resolve<IDbContextFactory>().CreateDbContext();

        /// <summary>
        /// The host is disposed first, and then the program folder is removed recursively. The
        /// Exists check lets Dispose finish when the folder is already gone.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (Directory.Exists(ProgramDir))
                Directory.Delete(ProgramDir, true);
        }
    }
}
