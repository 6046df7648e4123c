using System;
using ServiceStack;
using ServiceStack.Logging;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Base of the services: one database context per request (opened on first use, disposed with
    /// the service), the configuration, the runtime state, the notification hub and the session
    /// of the authenticated request. Unset members are resolved from the container.
    /// </summary>
    public abstract class ServiceBase : Service
    {
        /// <summary>The updater in the service folder (the current directory), as a full path: Mono starts a relative one only when it is executable.</summary>
        public static string UPDATER_PATH => System.IO.Path.GetFullPath(System.IO.Path.Combine("Updater", "cyvivan.Connect.Updater.exe"));

        protected static readonly ILog log = LogManager.GetLogger(typeof(ServiceBase));

        private IOrmLiteDbContext _dbContext;
        private IConfigurationManager _configurationManager;
        private cyvivanConnectState _state;
        private INotificationManager _notificationManager;

        public IDbContextFactory DbContextFactory { get; set; }

        public IOrmLiteDbContext DbContext
        {
            get => _dbContext ?? (_dbContext = (DbContextFactory ?? TryResolve<IDbContextFactory>()).CreateDbContext());
            set => _dbContext = value;
        }

        public IConfigurationManager ConfigurationManager
        {
            get => _configurationManager ?? (_configurationManager = TryResolve<IConfigurationManager>());
            set => _configurationManager = value;
        }

        public cyvivanConnectState State
        {
            get => _state ?? (_state = TryResolve<cyvivanConnectState>());
            set => _state = value;
        }

        public INotificationManager NotificationManager
        {
            get => _notificationManager ?? (_notificationManager = TryResolve<INotificationManager>());
            set => _notificationManager = value;
        }

        /// <summary>The session that [AuthenticateUserAccount] checked for this request, if any.</summary>
        public SessionData Session => (Request?.Dto as IAuthenticatedRequest)?.ToSession()
                                      ?? (AuthExtensions.TryGetSessionData(out var session) ? session : null);

        /// <summary>Asks for a valid session (and one of the roles, if given), as [AuthenticateUserAccount] does.</summary>
        protected void CheckAuth(IAuthenticatedRequest request, params UserAccountRole[] roles)
        {
            new AuthenticateUserAccountAttribute(false, roles).Authenticate(request);
        }

        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _dbContext?.Dispose();
                _dbContext = null;
            }
        }
    }
}
