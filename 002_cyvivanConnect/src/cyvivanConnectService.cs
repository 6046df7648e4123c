/*
 * Wraps a self-hosted ServiceStack app host so a caller can start it on a configured URL, send
 * request DTOs to it, resolve its registered dependencies, and stop and dispose it. Start has to
 * run first, since it creates the host; Execute, Resolve and Stop use that host directly and have
 * no null check.
 */
namespace cyvivan.Connect
{
    using ServiceStack;
    using ServiceStack.Configuration;
    using ServiceStack.Logging;
    using System;


    public class cyvivanConnectService : IDisposable
    {
        ILog log = LogManager.GetLogger(typeof(cyvivanConnectService));

        private cyvivanConnectSelfHostedAppHost appHost;

        public string Url { get; private set; }

        public bool IsStarted { get; private set; }

        public void Start(
            bool enableMqHandlers = true,
            Func<IAppHost, ServiceStack.IO.IVirtualPathProvider> resourcePathProviderFactory = null,
            bool enableCronJobs = true)
        {
            log.InfoFormat("Starting up cyvivan connect service.");
            var appSettings = new AppSettings();
            Url = appSettings.Get("HttpListenTo", "http://localhost:1337/");

            var enableMqServices = appSettings.Get<bool>("MqEnabled", true);

            log.Debug("Starting cyvivanConnectService");
            appHost = new cyvivanConnectSelfHostedAppHost(enableMqServices, resourcePathProviderFactory, enableCronJobs);
            // Init runs before Start so the host is configured before it begins listening.
            appHost.Init();
            appHost.Start(Url);

            IsStarted = true;
            log.InfoFormat("cyvivan connect service started.");
        }

        public object Execute(object requestDto)
        {
            return appHost.ExecuteService(requestDto);
        }

        public T Resolve<T>()
        {
            return appHost.Resolve<T>();
        }

        public void Stop()
        {
            log.Debug("Stopping cyvivanConnectService");
            appHost.Stop();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public void Dispose(bool disposing)
        {
            log.Debug("Disposing cyvivanConnectService");

            // Clearing the field after disposal means later calls, such as the finalizer's, skip
            // the host.
            if (appHost != null)
            {
                appHost.Dispose();
                appHost = null;
            }

            log.Debug("cyvivanConnectService disposed.");
        }

        ~cyvivanConnectService()
        {
            Dispose(false);
        }
    }
}
