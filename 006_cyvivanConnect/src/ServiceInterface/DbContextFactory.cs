using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Creates database contexts over the host's OrmLiteConnectionFactory, its cyvivanConnectState
    /// and the target system settings of its IConfigurationManager. Every call gets a new context.
    /// </summary>
    public class DbContextFactory : IDbContextFactory
    {
        private readonly IAppHost _appHost;

        public DbContextFactory(IAppHost appHost)
        {
            _appHost = appHost;
        }

        public IOrmLiteDbContext CreateDbContext(bool forceNew = false) => CreateDbContext(false, forceNew);

        /// <summary>A read-only context begins no transactions.</summary>
        public IOrmLiteDbContext CreateDbContext(bool readOnly, bool forceNew = false)
        {
            return new DbContext(
                _appHost.TryResolve<OrmLiteConnectionFactory>(),
                _appHost.TryResolve<cyvivanConnectState>(),
                _appHost.TryResolve<IConfigurationManager>()?.Settings?.TargetSystemOptions,
                readOnly);
        }
    }
}
