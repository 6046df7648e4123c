using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Creates the context of the course database; a plug-in whose repositories need their own context (Privoria's
    /// PrivoriaDbContext) registers one in the container.
    /// </summary>
    public delegate DbContext DbContextCreator(OrmLiteConnectionFactory connectionFactory, cyvivanConnectState state, TargetSystemConfig config, bool readOnly);

    /// <summary>
    /// Creates database contexts over the host's OrmLiteConnectionFactory, its cyvivanConnectState
    /// and the target system settings of its IConfigurationManager (through the registered DbContextCreator, if any).
    /// Every call gets a new context.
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
            var create = _appHost.TryResolve<DbContextCreator>() ?? ((factory, state, config, ro) => new DbContext(factory, state, config, ro));
            return create(
                _appHost.TryResolve<OrmLiteConnectionFactory>(),
                _appHost.TryResolve<cyvivanConnectState>(),
                _appHost.TryResolve<IConfigurationManager>()?.Settings?.TargetSystemOptions,
                readOnly);
        }
    }
}
