/*
 * Self-hosts the ServiceStack services over HttpListener and ties their lifetime to a shared
 * cancellation token and a message service. The constructor only stores options. Configure passes
 * those options and the token to ConfigureCyvivanConnectContainer, which returns the message
 * service. Start opens the listener, registers the token for dependency resolution and starts the
 * message service with it, so Configure must have run first. Stop cancels the token, stops the
 * message service and waits a second for requests to halt before shutting the host down.
 */
using Funq;
using ServiceStack;
using ServiceStack.Data;
using ServiceStack.Logging;
using ServiceStack.OrmLite;
using ServiceStack.VirtualPath;
using System;
using System.Data.SqlClient;
using System.Reflection;
using System.Threading;
using cyvivan.Connect.MQ;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect
{
    public class cyvivanConnectSelfHostedAppHost : AppHostHttpListenerBase
    {
        /// <summary>
        /// One shared source: its token goes to the container setup, is registered in Start and is
        /// cancelled in Stop, so every holder sees the same shutdown.
        /// </summary>
        CancellationTokenSource _cts = new CancellationTokenSource();
        private bool _enableMqMessageHandlers;
        private Func<IAppHost, ServiceStack.IO.IVirtualPathProvider> _resourcePathProviderFactory;
        private bool _enableCronJobs;
        ICyvivanConnectMessageService messageService = null;
        ILog log = LogManager.GetLogger(typeof(cyvivanConnectSelfHostedAppHost));
        /// <summary>
        /// Set only at the end of Stop, so any later call returns early.
        /// </summary>
        private bool isStopped = false;

        public cyvivanConnectSelfHostedAppHost(bool enableMqMessageHandlers, Func<IAppHost, ServiceStack.IO.IVirtualPathProvider> resourcePathProviderFactory = null, bool enableCronJobs = true) : base("cyvivan.Connect", typeof(MaintenanceService).Assembly)
        {
            Licensing.RegisterLicense("YOUR_SERVICESTACK_LICENSE_KEY");

            this._enableMqMessageHandlers = enableMqMessageHandlers;
            this._resourcePathProviderFactory = resourcePathProviderFactory;
            this._enableCronJobs = enableCronJobs;
        }

        public override void Configure(Container container)
        {
            messageService = this.ConfigureCyvivanConnectContainer(_cts.Token, container, this._enableMqMessageHandlers, this._resourcePathProviderFactory, _enableCronJobs);
        }

        public override void OnUncaughtException(ServiceStack.Web.IRequest httpReq, ServiceStack.Web.IResponse httpRes, string operationName, Exception ex)
        {
            // Logs the message text when there is one; otherwise logs a generic line with the
            // exception, which may be null.
            if (ex != null && ex.Message.IsNullOrEmpty() == false)
            {
                log.Error("An uncaught exception occured: " + ex.Message, ex);
            }
            else
            {
                log.Error("An uncaught exception occured ", ex);
            }
            base.OnUncaughtException(httpReq, httpRes, operationName, ex);
        }

        public override ServiceStackHost Start(string urlBase)
        {
            // The listener starts before the token is registered and before the message service
            // starts.
            var ret = base.Start(urlBase);
            this.Register<CancellationToken>(_cts.Token);

            this.messageService.Start(_cts.Token);


            if (this._enableMqMessageHandlers)
            {
                cyvivanConnectState holder = this.Resolve<cyvivanConnectState>();
            }
            return ret;
        }

        public override void Stop()
        {
            // Returns early after a completed stop, or when Configure set no message service, so
            // teardown never runs twice or without setup.
            if (this.isStopped || this.messageService == null)
            {
                return;
            }

            log.Info("Stopping cyvivan.Connect.service");
            try
            {
                log.Info("Cancelling pending requests. Wait for 1000ms to halt request.");
                // Cancelling first lets work holding the token see the shutdown before the message
                // service is stopped.
                this._cts.Cancel();
                log.InfoFormat("Stopping message service: {0}", this.messageService);
                this.messageService.Stop();
                log.InfoFormat("Stopping message service {0} succeeded.", this.messageService);
                Thread.Sleep(1000);
                log.Info("Pending requests cancelled.");
            }
            catch (Exception exception)
            {
                // A failure here is only logged, and OnStop and the base shutdown below still run.
                log.Error("Error while cancelling pending requests.", exception);
            }

            this.OnStop();

            base.Stop();
            log.Info("cyvivan.Connect.service stopped.");
            this.isStopped = true;
        }
    }
}
